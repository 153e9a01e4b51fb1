/*
 * Tracks radar rainfall tiles cached as PNG files and maps geographic regions onto a grid of
 * 5-by-5-degree tiles. Tile metadata comes only from file names, parsed by RadarTile.FromFile.
 * NotifyCacheFolderContentsChanged rescans the folder and deletes files six hours old or older. It
 * keeps one tile per timestamp and position, preferring the newer model run, and drops entries
 * whose file has vanished. It raises TileAvailabilityChanged only when the list actually changed.
 * Because the constructor already runs a scan, handlers attached afterwards do not see the first
 * change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo.Briefing
{
	internal class RainfallDataManager
	{
		public RainfallDataManager()
		{
			cacheFolder = Path.Combine(StorageServices.Instance.CachePath, "RainfallCache");
			tiles = new List<RadarTile>();

			NotifyCacheFolderContentsChanged();
		}

		protected virtual void OnTileAvailabilityChanged(EventArgs e)
		{
			var handler = TileAvailabilityChanged;
			if (handler != null)
				handler(this, e);
		}

		public event EventHandler TileAvailabilityChanged;

		private static bool ShouldCachedTileBeDeleted(TimeSpan age)
		{
			// A tile stamped in the future has a negative age and is kept.
			return age.TotalHours >= 6;
		}

		public const int LONSPAN = 5;
		public const int LATSPAN = 5;

		public static DateTime GetTimestampFromTime(DateTime time)
		{
			var result = time;
			result = result.Date;
			// This snaps down to a 5-minute step; for example, 14:37:50 is 877.8 minutes into the
			// day, which gives 175 steps, or 14:35. The kind is then set to UTC without
			// converting, so the input is expected to be UTC already.
			var offset = (int) ((time - time.Date).TotalMinutes/5);
			result = result.AddMinutes(offset*5);
			result = DateTime.SpecifyKind(result, DateTimeKind.Utc);
			return result;
		}

		public static IEnumerable<Point> GetTilePositionsFromPosition(EarthPosition position)
		{
			// The position is wrapped in a SphereRegion of size 75 and resolved through the region
			// lookup.
			return GetTilePositionsFromRegion(new SphereRegion(position, 75d));
		}

		public static IEnumerable<Point> GetTilePositionsFromRegion(SphereRegion clippingRegion)
		{
			// Check that the cache covers the area being rendered.
			if (clippingRegion.LongitudeStart + clippingRegion.LongitudeSpan < -20
				|| clippingRegion.LongitudeStart > 50
				|| clippingRegion.FurthestSouth > 70
				|| clippingRegion.FurthestNorth < 35)
				yield break;

			// Check the corners of the clipping region.
			int startLon = (int)Math.Floor(clippingRegion.LongitudeStart / LONSPAN) * LONSPAN;
			// Each bound is floored to the lower corner of its 5-degree cell; for example, a start
			// of 7.3 with a span of 10 gives 5 and 15, and latitudes 46.2 to 55.9 give 45 and 55,
			// which yields 3 by 3 = 9 tile points.
			int finishLon = (int)Math.Floor((clippingRegion.LongitudeStart + clippingRegion.LongitudeSpan) / LONSPAN) * LONSPAN;
			int startLat = (int)Math.Floor(clippingRegion.FurthestSouth / LATSPAN) * LATSPAN;
			int finishLat = (int)Math.Floor(clippingRegion.FurthestNorth / LATSPAN) * LATSPAN;

			// Clamp the region to the bounds of the cache
			startLon = Math.Max(startLon, -20);
			// These limits are cell corners, so the last cell at 65 latitude still covers up to
			// 70.
			finishLon = Math.Min(finishLon, 45);
			startLat = Math.Max(startLat, 35);
			finishLat = Math.Min(finishLat, 65);

			for (int lon = startLon; lon <= finishLon; lon += LONSPAN)
			{
				// BODGE to work around the use of signed longitudes.
				// This makes it work correctly when the map is straddling the +-180 longitude.
				int fixedLon = (int)Math.Round(BearingUtilities.Normalize180(lon));
				for (int lat = startLat; lat <= finishLat; lat += LATSPAN)
					yield return new Point(fixedLon, lat);
			}
		}

		public string CacheFolder { get { return cacheFolder; } }
		public IEnumerable<RadarTile> AllTiles { get { return tiles; } }

		/// <summary>
		/// This is a linear scan for an exact match on both timestamp and position, and it returns
		/// null when no tile is found.
		/// </summary>
		public RadarTile GetTileForTimestamp(DateTime timestamp, Point tilePosition)
		{
			foreach (var tile in tiles)
				if (tile.Timestamp == timestamp && tile.Position == tilePosition)
					return tile;
			return null;
		}

		public void NotifyCacheFolderContentsChanged()
		{
			bool tilesChanged = false;
			// When the folder is missing, the scan sees no files and can only prune tiles that no
			// longer exist.
			var directories = FileSystem.DirectoryExists(CacheFolder) ? FileSystem.GetFiles(CacheFolder, "*.png") : new string[0];
			foreach (var file in directories)
			{
				// Files whose names do not parse are skipped and left on disk.
				var tile = RadarTile.FromFile(file);
				if (tile == null)
					continue;

				if (ShouldCachedTileBeDeleted(DateTime.UtcNow - tile.Timestamp))
				{
					FileSystem.TryDeleteFile(file);
					continue;
				}

				var existingTile = GetTileForTimestamp(tile.Timestamp, tile.Position);
				if (existingTile == null)
				{
					tiles.Add(tile);
					tilesChanged = true;
				}
				else if (existingTile.Model < tile.Model)
				{
					// A tile from a newer model run replaces the existing one; an equal or older
					// model keeps the existing tile.
					tiles.Remove(existingTile);
					tiles.Add(tile);
					tilesChanged = true;
				}
			}

			// The loop runs backwards so that RemoveAt does not shift entries that have not been
			// checked yet.
			for (int i = tiles.Count - 1; i >= 0; i--)
				if (!FileSystem.FileExists(tiles[i].File))
				{
					tiles.RemoveAt(i);
					tilesChanged = true;
				}

			if (tilesChanged)
				OnTileAvailabilityChanged(EventArgs.Empty);
		}

		private string cacheFolder;
		private List<RadarTile> tiles;

		public static readonly SphereRegion CoveredRegion = SphereRegion.FromSpan(-20, 70, 35, 70);
	}

	internal class RadarTile
	{
		public RadarTile(string file, bool actual, DateTime model, DateTime timestamp, Point position)
		{
			this.file = file;
			this.actual = actual;
			this.model = model;
			this.timestamp = timestamp;
			this.position = position;
		}

		public static RadarTile FromFile(string file)
		{
			// The file name must split on underscores into seven fields: type, timestamp, model,
			// longitude, latitude, longitude span and latitude span.
			var parts = Path.GetFileNameWithoutExtension(file).Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != 7)
				return null;

			// Type is accurate (A) or forecast (F)
			var isAccurate = parts[0] == "A";

			// UTC format yyyyMMddHHmm.
			DateTime timestamp;
			if (!DateTime.TryParseExact(parts[1], "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out timestamp))
				return null;
			timestamp = DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);

			// UTC format yyyyMMddHHmm.
			DateTime model;
			if (!DateTime.TryParseExact(parts[2], "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out model))
				return null;
			model = DateTime.SpecifyKind(model, DateTimeKind.Utc);

			// Find the file's position in the grid of tiles.
			int lonIndex, latIndex, lonSpan, latSpan;
			if (!int.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out lonIndex)
				|| !int.TryParse(parts[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out latIndex)
				|| !int.TryParse(parts[5], NumberStyles.Integer, CultureInfo.InvariantCulture, out lonSpan)
				|| !int.TryParse(parts[6], NumberStyles.Integer, CultureInfo.InvariantCulture, out latSpan))
				return null;

			// For now, assume the only tile order we'll ever see is 5-degree-per-tile.
			if (lonSpan != RainfallDataManager.LONSPAN || latSpan != RainfallDataManager.LATSPAN)
				return null;

			// The two index fields become Position unchanged, and GetTileForTimestamp compares
			// that Position directly to the point it is given.
			return new RadarTile(file, isAccurate, model, timestamp, new Point(lonIndex, latIndex));
		}

		public string File { get { return file; } }
		public bool Actual { get { return actual; } }
		public DateTime Model { get { return model; } }
		public DateTime Timestamp { get { return timestamp; } }
		public Point Position { get { return position; } }

		private string file;
		private bool actual;
		private DateTime model;
		private DateTime timestamp;
		private Point position;
	}
}
