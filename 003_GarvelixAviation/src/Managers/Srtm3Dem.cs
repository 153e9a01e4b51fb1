/*
 * Answers terrain elevation queries from a folder of SRTM 3-arc-second .HGT tiles, one file per
 * whole-degree cell, with each file named from the cell's southwest corner. A position becomes an
 * integer tile address, the address becomes a file name, and the opened tile is kept in a
 * dictionary keyed by address; cells whose file is absent or the wrong size are stored as null.
 * Lookups fetch and read tiles inside lock (syncRoot). CacheBlock copies the tiles a region
 * touches into a Srtm3CachedBlock, which answers lookups with no lock and no file access, and
 * whose Dispose hands its row arrays back to the shared ArrayCache. A static table answers whether
 * a tile exists anywhere, without touching disk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Provides a Digital Elevation Model reader for a local source of SRTM 3-arc-second tiles.
	/// </summary>
	public class Srtm3Dem : TerrainElevationDemBase
	{
		/// <summary>
		/// Byte size an .HGT file must have. GetTile treats a file of any other size exactly like a
		/// missing one and stores null for its address.
		/// </summary>
		public const int FILELENGTH = 2884802;
		/// <summary>
		/// Appended to the tile name to build the file path, so a tile name of N51W004 opens
		/// N51W004.HGT. On a case-sensitive file system the file name on disk must match this case.
		/// </summary>
		public static readonly string EXTENSION = ".HGT";

		/// <summary>
		/// Guards the tiles dictionary and every read of an open tile. Tile reads go through the
		/// tile's file stream, so two reads must not overlap.
		/// </summary>
		private object syncRoot = new object();

		/// <summary>
		/// Supplies the directory, through its Path, in which tile files are looked up.
		/// </summary>
		private TerrainElevationProvider fileManager;
		/// <summary>
		/// Passed to every Srtm3Tile and Srtm3CachedBlock, so cached row arrays are shared across
		/// all blocks and are handed back to it on dispose.
		/// </summary>
		private ArrayCache<short> shortArrayCache;

		/// <summary>
		/// Keyed by the address from GetTileAddress. A null value is a remembered miss, so a
		/// missing file is checked on disk only once until CloseAllTilesAndSuspend clears the
		/// dictionary.
		/// </summary>
		private Dictionary<int, Srtm3Tile> tiles;

		public Srtm3Dem(TerrainElevationProvider fileManager, ArrayCache<short> shortArrayCache) : base()
		{
			this.fileManager = fileManager;
			this.shortArrayCache = shortArrayCache;

			this.tiles = new Dictionary<int, Srtm3Tile>();
		}

		/// <summary>
		/// The returned DisposableLock is built on syncRoot, the same object tile lookups lock on,
		/// so the caller holds it for as long as lookups must stay suspended. Clearing the
		/// dictionary also drops remembered misses, so files added to the folder meanwhile are
		/// found by the next lookup.
		/// </summary>
		public IDisposable CloseAllTilesAndSuspend()
		{
			DisposableLock theLock = new DisposableLock(this.syncRoot);

			foreach (Srtm3Tile tile in this.tiles.Values)
			{
				// Null entries are remembered misses and have no tile to dispose.
				if (tile == null) continue;

				// Exceptions from Dispose are swallowed, so one failing tile does not stop the
				// others from closing or the dictionary from being cleared.
				try
				{
					tile.Dispose();
				}
				catch {}
			}
			this.tiles.Clear();

			return theLock;
		}

		/// <summary>
		/// Lazily yields the address of every whole-degree tile the region overlaps, walking
		/// longitude in the outer loop and latitude in the inner loop. Each integer pair is turned
		/// into an address by GetTileAddress.
		/// </summary>
		public static IEnumerable<int> GetTileAddressesFromRegion(SphereRegion region)
		{
			// Shifting by 180 first makes the value non-negative, so the int cast truncates to the
			// floor. For example, -3.5 becomes 176.5, then 176, then -4.
			int tileXStart = (int)(region.LongitudeStart + 180.0) - 180;
			// The finish is exclusive and uses the ceiling of the eastern edge. A start of 10.2
			// with a span of 1.5 ends at 11.7, which gives 12, so tiles 10 and 11 are yielded. An
			// edge lying exactly on a degree adds no extra tile.
			int tileXFinish = (int)Math.Ceiling(region.LongitudeStart + region.LongitudeSpan + 180.0) - 180;
			if (tileXFinish == 180) tileXFinish = 179;

			// Latitude uses the same floor and ceiling rule: a region from 45.3 to 46.8 yields
			// tile rows 45 and 46.
			int tileYStart = (int)(region.FurthestSouth + 90.0) - 90;
			int tileYFinish = (int)Math.Ceiling(region.FurthestNorth + 90.0) - 90;

			for (int tileX = tileXStart; tileX < tileXFinish; tileX++)
			{
				for (int tileY = tileYStart; tileY < tileYFinish; tileY++)
				{
					int address = GetTileAddress(new EarthPosition(tileX, tileY));

					yield return address;
				}
			}
		}

		/// <summary>
		/// The caller owns the returned block and should dispose it to return its arrays. Tiles
		/// whose file is missing add nothing, so lookups there return NaN from the block.
		/// </summary>
		public Srtm3CachedBlock CacheBlock(SphereRegion region)
		{
			Srtm3CachedBlock cache = new Srtm3CachedBlock(this.shortArrayCache);

			foreach (int tileAddress in GetTileAddressesFromRegion(region))
			{
				Srtm3Tile tile;

				// The lock is held while the tile is fetched and read, so no lookup or close runs
				// on its stream meanwhile.
				lock (this.syncRoot)
				{
					// The lock is taken once per tile rather than around the whole loop, so other
					// lookups can run between tiles.
					tile = this.GetTile(tileAddress);

					if (tile != null)
						cache.SetTile(tileAddress, tile.CacheBlock(region));
				}
			}

			return cache;
		}

		/// <summary>
		/// Floors both coordinates to the tile's southwest corner, so -3.5 checks longitude -4,
		/// which matches the tile GetTileAddress would pick.
		/// </summary>
		public static bool DoesTileExistI(EarthPosition position)
		{
			int longitude = (int)Math.Floor(position.LongitudeInDegrees);
			int latitude = (int)Math.Floor(position.LatitudeInDegrees);
			return Srtm3Dem.DoesTileExist(longitude, latitude);
		}
		/// <summary>
		/// Answers from the static tileExistence table only, not from the disk. IsTileInstalled is
		/// the check for a file actually being present.
		/// </summary>
		public static bool DoesTileExist(int longitude, int latitude)
		{
			// The table's first row is latitude -72, so the index is latitude + 72. Anything south
			// of that row or past the last row counts as no tile.
			if (latitude < -72) return false;
			latitude += 72;
			if (latitude > tileExistence.Length - 1) return false;

			short[] segments = tileExistence[latitude];
			// Rows left unset in the static constructor are null and mean no tile at any longitude
			// in that latitude.
			if (segments == null) return false;

			// Each (start, length) pair covers longitudes from start up to start + length - 1. A
			// pair of -72 and 6 covers -72 through -67, and -66 falls outside it.
			for (int i = 0; i < segments.Length; i += 2)
			{
				int start = segments[i];
				int length = segments[i + 1];
				if (longitude >= start && longitude < start + length)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Unlike DoesTileExist, this goes to the disk through GetTile. A successful check
		/// therefore also opens the tile and keeps it cached.
		/// </summary>
		public bool IsTileInstalled(EarthPosition position)
		{
			int tileAddress = GetTileAddress(position);
			if (tileAddress == -1) return false;

			lock (this.syncRoot)
			{
				Srtm3Tile tile = this.GetTile(tileAddress);

				return tile != null;
			}
		}

		/// <summary>
		/// NaN is returned both for a position that cannot be addressed and for a tile with no
		/// usable file. Callers test with double.IsNaN instead of catching exceptions.
		/// </summary>
		public override double GetInterpolatedElevationMetres(EarthPosition position)
		{
			int tileAddress = GetTileAddress(position);
			if (tileAddress == -1) return double.NaN;

			lock (this.syncRoot)
			{
				Srtm3Tile tile = this.GetTile(tileAddress);
				if (tile != null)
					return tile.GetInterpolatedElevationMetres(position);
				else
					return double.NaN;
			}
		}
		/// <summary>
		/// Same lookup path as GetInterpolatedElevationMetres, but it calls the tile's
		/// uninterpolated GetElevationMetres.
		/// </summary>
		public override double GetElevationMetres(EarthPosition position)
		{
			int tileAddress = GetTileAddress(position);
			if (tileAddress == -1) return double.NaN;

			lock (this.syncRoot)
			{
				Srtm3Tile tile = this.GetTile(tileAddress);
				if (tile != null)
					return tile.GetElevationMetres(position);
				else
					return double.NaN;
			}
		}

		/// <summary>
		/// Address = tileX * 180 + tileY, with tileX running from 0 at -180 longitude and tileY
		/// from 0 at -90 latitude. For longitude -3.5 and latitude 51.2, (int)176.5 = 176 and
		/// (int)141.2 = 141, so the address is 176 * 180 + 141 = 31821. The % 360 folds longitude
		/// 180 back onto tileX 0, the same column as -180.
		/// </summary>
		public static int GetTileAddress(EarthPosition position)
		{
			int tileX = (int)(position.LongitudeInDegrees + 180f) % 360;
			// The int cast truncates toward zero, so only a longitude below -181 produces a
			// negative value here.
			if (tileX < 0) return -1;

			int tileY = (int)(position.LatitudeInDegrees + 90f);
			if (tileY < 0 || tileY > 180) return -1;

			return tileX * 180 + tileY;
		}
		/// <summary>
		/// Inverts GetTileAddress. Address 31821 gives 31821 / 180 = 176 and 31821 % 180 = 141,
		/// which become tileX -4 and tileY 51.
		/// </summary>
		public static void GetTileCoordinates(int tileAddress, out int tileX, out int tileY)
		{
			tileX = tileAddress / 180;
			tileY = tileAddress % 180;

			tileX = tileX - 180; // now a range of -180 to 179
			tileY = tileY - 90; // now a range of -90 to 89
		}
		/// <summary>
		/// Expects a seven-character base name such as S34E151, giving latitude -34 and longitude
		/// 151. The directory and any extension are stripped first.
		/// </summary>
		public static bool ParseFilename(string filename, out int latitudeSW, out int longitudeSW)
		{
			latitudeSW = 0;
			longitudeSW = 0;
			filename = Path.GetFileNameWithoutExtension(filename);

			// On a false return the out values may already hold part of a parse, so callers should
			// use them only when the result is true.
			if (filename.Length != 7) return false;

			if (!int.TryParse(filename.Substring(1, 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out latitudeSW) ||
				!int.TryParse(filename.Substring(4, 3), NumberStyles.Integer, CultureInfo.InvariantCulture, out longitudeSW))
				return false;

			// Only S and W flip the sign. Any other letter in those positions is read as north or
			// east.
			if (filename[0] == 'S') latitudeSW = -latitudeSW;
			if (filename[3] == 'W') longitudeSW = -longitudeSW;

			return true;
		}
		/// <summary>
		/// Zero-pads latitude to two digits and longitude to three, with the letter taken from the
		/// sign. tileX -4 and tileY 51 give N51W004, and tileY 0 gives N00.
		/// </summary>
		public static string GetTileName(int tileX, int tileY)
		{
			string tileName;

			tileName = (tileY < 0 ? "S" : "N") + Math.Abs(tileY).ToString("00") + (tileX < 0 ? "W" : "E") + Math.Abs(tileX).ToString("000");

			return tileName;
		}

		/// <summary>
		/// Callers must hold syncRoot, because this reads and writes the tiles dictionary. A cached
		/// entry, including a null miss, is returned without touching the disk.
		/// </summary>
		private Srtm3Tile GetTile(int tileAddress)
		{
			Srtm3Tile tile;

			if (this.tiles.TryGetValue(tileAddress, out tile))
				return tile;


			GetTileCoordinates(tileAddress, out int tileX, out int tileY);

			string tileName = Srtm3Dem.GetTileName(tileX, tileY);
			// The file is looked for directly in the provider's folder, with no subfolders.
			string filepath = Path.Combine(this.fileManager.Path, tileName + EXTENSION);

			FileStream fileStream;

			if (!File.Exists(filepath) || new FileInfo(filepath).Length != FILELENGTH)
			{
				// Storing null makes later calls for this address return at once without checking
				// the disk again.
				this.tiles[tileAddress] = null;
				return null;
			}

			try
			{
				fileStream = File.OpenRead(filepath);
				if (fileStream == null) return null;

				// The stream is handed to the tile and is not closed here. It stays open while the
				// tile is in the dictionary, and CloseAllTilesAndSuspend disposes the tiles.
				tile = new Srtm3Tile(fileStream, tileX, tileY, this.shortArrayCache);

				this.tiles[tileAddress] = tile;
			}
			catch { return null; }

			return tile;
		}

		/// <summary>
		/// One row per whole-degree latitude from -72 upward, indexed by latitude + 72. Each row is
		/// a flat run of (start longitude, length) pairs read by DoesTileExist.
		/// </summary>
		private static short[][] tileExistence = new short[156][];

		/// <summary>
		/// Fills the rows of tileExistence once, before the class is first used. Rows that are
		/// never assigned stay null, and DoesTileExist reads a null row as no tile.
		/// </summary>
		static Srtm3Dem()
		{
			// The first value is a longitude start, the second value is the longitude length.

			tileExistence[0] = new short[] { -96, 1 };
			tileExistence[3] = new short[] { -91, 1 };
			tileExistence[4] = new short[] { 164, 1 };
			tileExistence[5] = new short[] { 162, 2 };
			tileExistence[11] = new short[] { -47, 3 };
			tileExistence[12] = new short[] { -28, 2 };
			tileExistence[13] = new short[] { -27, 1 };
			tileExistence[14] = new short[] { -27, 1 };
			tileExistence[15] = new short[] { -29, 2 };
			tileExistence[16] = new short[] { -72, 6, -35, 1, 158, 1 };
			tileExistence[17] = new short[] { -74, 11, -39, 4, 3, 1, 158, 1 };
			tileExistence[18] = new short[] { -75, 8, -39, 2, 72, 2 };
			tileExistence[19] = new short[] { -76, 8, -62, 4, 73, 1, 168, 2 };
			tileExistence[20] = new short[] { -76, 8, -62, 5 };
			tileExistence[21] = new short[] { -76, 9, -62, 1, 68, 1, 165, 2 };
			tileExistence[22] = new short[] { -76, 9, 68, 3, 178, 1 };
			tileExistence[23] = new short[] { -76, 11, 68, 2, 166, 1 };
			tileExistence[24] = new short[] { -76, 11, 167, 2, 179, 1 };
			tileExistence[25] = new short[] { -76, 10, 37, 2, 50, 3, 166, 5 };
			tileExistence[26] = new short[] { -76, 11, 50, 1, 166, 6 };
			tileExistence[27] = new short[] { -177, 2, -76, 11, 167, 5 };
			tileExistence[28] = new short[] { -177, 2, -75, 11, 145, 4, 168, 6 };
			tileExistence[29] = new short[] { -78, 1, -75, 12, 145, 4, 170, 5 };
			tileExistence[30] = new short[] { -75, 13, 144, 5, 171, 6 };
			tileExistence[31] = new short[] { -74, 12, -11, 2, 143, 6, 172, 5 };
			tileExistence[32] = new short[] { -74, 13, 143, 2, 146, 3, 173, 6 };
			tileExistence[33] = new short[] { -74, 17, 77, 1, 140, 8, 174, 5 };
			tileExistence[34] = new short[] { -74, 18, -13, 1, 77, 1, 139, 12, 174, 5 };
			tileExistence[35] = new short[] { -74, 18, 136, 2, 139, 12, 173, 4 };
			tileExistence[36] = new short[] { -73, 16, 116, 3, 135, 16, 173, 3 };
			tileExistence[37] = new short[] { -73, 20, 18, 8, 114, 10, 134, 18, 172, 2 };
			tileExistence[38] = new short[] { -81, 1, -79, 1, -72, 20, 17, 11, 114, 11, 134, 18 };
			tileExistence[39] = new short[] { -72, 21, 17, 13, 115, 14, 132, 21 };
			tileExistence[40] = new short[] { -179, 1, -72, 22, 17, 14, 115, 39, 159, 1 };
			tileExistence[41] = new short[] { -179, 1, -72, 22, 17, 14, 114, 40 };
			tileExistence[42] = new short[] { -178, 1, -72, 23, 16, 16, 114, 40, 167, 1 };
			tileExistence[43] = new short[] { -72, 24, 15, 18, 113, 41, 167, 1 };
			tileExistence[44] = new short[] { -145, 2, -110, 1, -72, 24, 15, 18, 113, 41 };
			tileExistence[45] = new short[] { -106, 1, -81, 2, -71, 23, 14, 19, 113, 41 };
			tileExistence[46] = new short[] { -131, 1, -71, 24, 14, 21, 44, 4, 112, 42 };
			tileExistence[47] = new short[] { -129, 1, -125, 1, -71, 26, 14, 22, 43, 5, 113, 41 };
			tileExistence[48] = new short[] { -150, 1, -148, 1, -138, 1, -136, 2, -131, 1, -71, 30, 14, 22, 43, 5, 113, 40, 155, 1 };
			tileExistence[49] = new short[] { -177, 1, -153, 2, -139, 1, -137, 1, -135, 1, -71, 31, 14, 22, 43, 6, 113, 38, 152, 1, 155, 1, 165, 4, 171, 2 };
			tileExistence[50] = new short[] { -179, 1, -176, 2, -160, 1, -158, 1, -155, 1, -141, 3, -137, 2, -71, 31, 13, 23, 43, 6, 55, 1, 113, 43, 158, 1, 164, 5 };
			tileExistence[51] = new short[] { -179, 1, -176, 2, -159, 2, -144, 1, -140, 2, -71, 31, -30, 2, 13, 23, 43, 6, 55, 1, 57, 1, 115, 36, 154, 1, 163, 5, 169, 1 };
			tileExistence[52] = new short[] { -180, 2, -176, 2, -159, 2, -146, 2, -142, 4, -71, 32, 12, 24, 44, 6, 57, 1, 63, 1, 118, 31, 158, 1, 163, 1, 169, 2, 177, 3 };
			tileExistence[53] = new short[] { -180, 2, -175, 1, -164, 1, -160, 1, -143, 7, -71, 32, 11, 27, 43, 7, 121, 26, 162, 2, 168, 2, 177, 3 };
			tileExistence[54] = new short[] { -180, 2, -151, 3, -146, 6, -139, 1, -73, 35, 11, 29, 42, 8, 118, 2, 122, 25, 148, 1, 155, 1, 168, 1, 176, 4 };
			tileExistence[55] = new short[] { -180, 1, -155, 6, -147, 7, -75, 37, -6, 1, 11, 30, 43, 8, 59, 1, 122, 25, 149, 2, 167, 2, 177, 3 };
			tileExistence[56] = new short[] { -180, 1, -176, 1, -174, 1, -155, 1, -149, 5, -143, 1, -141, 1, -76, 38, -6, 1, 11, 30, 45, 6, 54, 1, 123, 15, 141, 5, 166, 3 };
			tileExistence[57] = new short[] { -179, 2, -172, 4, -149, 5, -142, 1, -139, 1, -77, 39, 12, 29, 47, 4, 124, 13, 141, 5, 166, 3 };
			tileExistence[58] = new short[] { -177, 1, -173, 2, -164, 1, -77, 39, 12, 29, 45, 1, 47, 4, 125, 3, 129, 8, 141, 4, 166, 2 };
			tileExistence[59] = new short[] { -78, 41, 12, 29, 43, 3, 48, 2, 96, 1, 130, 7, 141, 3, 168, 1, 176, 2 };
			tileExistence[60] = new short[] { -172, 1, -166, 1, -152, 1, -78, 41, 13, 28, 43, 1, 47, 1, 49, 1, 96, 1, 122, 1, 130, 7, 141, 4, 151, 4, 159, 2, 166, 1, 169, 2 };
			tileExistence[61] = new short[] { -166, 1, -162, 2, -151, 1, -140, 2, -79, 43, 13, 28, 47, 1, 51, 1, 56, 1, 105, 1, 119, 6, 132, 2, 141, 3, 147, 7, 161, 2, 165, 2, 179, 1 };
			tileExistence[62] = new short[] { -172, 1, -162, 1, -159, 2, -151, 1, -141, 3, -79, 44, 12, 28, 46, 2, 50, 2, 116, 5, 123, 4, 140, 5, 146, 8, 158, 4, 167, 1, 179, 1 };
			tileExistence[63] = new short[] { -173, 1, -159, 2, -141, 2, -80, 46, 13, 27, 110, 22, 137, 7, 145, 8, 156, 6, 178, 2 };
			tileExistence[64] = new short[] { -141, 1, -80, 46, -15, 1, 12, 28, 52, 1, 56, 1, 72, 1, 105, 11, 117, 2, 120, 4, 125, 7, 134, 1, 137, 11, 155, 6, 177, 2 };
			tileExistence[65] = new short[] { -82, 48, 12, 28, 52, 2, 71, 1, 105, 12, 118, 5, 124, 1, 126, 1, 129, 4, 134, 1, 138, 14, 154, 4, 176, 2 };
			tileExistence[66] = new short[] { -156, 1, -82, 47, 11, 29, 53, 1, 55, 1, 71, 2, 102, 7, 110, 1, 112, 1, 114, 1, 117, 8, 127, 1, 130, 5, 137, 16, 154, 2, 159, 1, 176, 1 };
			tileExistence[67] = new short[] { -175, 1, -173, 2, -155, 1, -82, 46, 11, 29, 53, 1, 55, 1, 101, 5, 114, 3, 119, 5, 129, 18, 149, 9, 159, 1 };
			tileExistence[68] = new short[] { -175, 1, -172, 2, -155, 1, -81, 43, -34, 2, 10, 31, 55, 1, 100, 9, 110, 14, 125, 20, 150, 5 };
			tileExistence[69] = new short[] { -172, 1, -82, 43, 9, 33, 99, 10, 110, 33, 145, 8, 175, 2 };
			tileExistence[70] = new short[] { -92, 3, -82, 38, 5, 1, 8, 35, 98, 9, 108, 10, 119, 21, 142, 9, 174, 3 };
			tileExistence[71] = new short[] { -161, 1, -92, 3, -81, 35, 6, 1, 8, 35, 73, 1, 97, 9, 109, 9, 119, 5, 127, 10, 145, 1, 166, 1, 169, 1, 174, 1 };
			tileExistence[72] = new short[] { -177, 1, -92, 3, -81, 32, 6, 1, 9, 35, 72, 2, 97, 8, 106, 19, 126, 6, 134, 1, 172, 2 };
			tileExistence[73] = new short[] { -158, 1, -93, 2, -80, 31, 7, 1, 9, 37, 73, 1, 97, 8, 106, 17, 124, 5, 131, 1, 154, 1, 172, 2 };
			tileExistence[74] = new short[] { -158, 1, -79, 29, 9, 38, 72, 2, 95, 15, 111, 8, 125, 1, 127, 2, 131, 1, 173, 1 };
			tileExistence[75] = new short[] { -160, 1, -82, 1, -79, 29, 8, 40, 72, 2, 95, 9, 105, 4, 112, 6, 125, 2, 131, 1, 154, 1, 172, 2 };
			tileExistence[76] = new short[] { -161, 1, -82, 1, -78, 27, -10, 5, -3, 2, 5, 44, 72, 2, 95, 4, 100, 4, 107, 2, 113, 8, 125, 3, 131, 2, 168, 1 };
			tileExistence[77] = new short[] { -163, 1, -88, 1, -78, 26, -11, 13, 4, 45, 72, 2, 80, 1, 94, 4, 100, 4, 114, 8, 124, 3, 132, 1, 153, 1, 157, 1, 162, 2, 168, 2, 172, 1 };
			tileExistence[78] = new short[] { -163, 1, -78, 23, -12, 62, 72, 2, 79, 3, 93, 1, 95, 1, 99, 4, 115, 4, 120, 7, 134, 1, 143, 1, 149, 1, 151, 2, 157, 4, 169, 1, 171, 2 };
			tileExistence[79] = new short[] { -83, 25, -14, 64, 72, 2, 79, 3, 93, 1, 98, 3, 113, 1, 116, 3, 121, 6, 134, 1, 143, 5, 149, 1, 151, 2, 155, 1, 157, 2, 168, 1, 171, 1 };
			tileExistence[80] = new short[] { -84, 25, -14, 65, 73, 1, 76, 6, 92, 2, 97, 4, 104, 3, 111, 1, 116, 3, 122, 5, 134, 1, 137, 1, 140, 1, 144, 1, 146, 2, 149, 4, 154, 1, 165, 4, 170, 2 };
			tileExistence[81] = new short[] { -86, 26, -15, 66, 76, 5, 92, 1, 97, 4, 102, 5, 109, 1, 117, 10, 138, 3, 145, 1, 160, 1, 165, 3, 169, 2 };
			tileExistence[82] = new short[] { -110, 1, -86, 3, -76, 16, -16, 68, 72, 2, 75, 5, 92, 1, 97, 3, 102, 7, 114, 2, 118, 9, 139, 1, 165, 2, 168, 3 };
			tileExistence[83] = new short[] { -87, 4, -75, 9, -65, 2, -62, 2, -17, 61, 47, 5, 72, 2, 75, 5, 92, 2, 97, 3, 102, 8, 114, 2, 119, 7, 162, 1, 165, 3, 169, 1 };
			tileExistence[84] = new short[] { -88, 7, -73, 5, -62, 1, -17, 63, 52, 3, 74, 7, 92, 2, 97, 13, 119, 7, 170, 1 };
			tileExistence[85] = new short[] { -92, 9, -82, 2, -62, 3, -17, 66, 74, 7, 92, 3, 97, 13, 120, 5, 144, 1 };
			tileExistence[86] = new short[] { -93, 11, -81, 1, -62, 2, -25, 2, -18, 69, 74, 7, 93, 1, 97, 13, 120, 5, 145, 1, 168, 2 };
			tileExistence[87] = new short[] { -98, 3, -94, 11, -64, 1, -62, 1, -25, 3, -18, 71, 73, 9, 94, 2, 97, 13, 111, 1, 119, 4, 145, 1 };
			tileExistence[88] = new short[] { -170, 1, -101, 16, -63, 2, -26, 2, -23, 1, -17, 73, 73, 10, 94, 15, 111, 2, 119, 4, 145, 2 };
			tileExistence[89] = new short[] { -103, 16, -84, 1, -78, 3, -72, 1, -68, 7, -26, 2, -17, 57, 41, 16, 73, 11, 94, 14, 120, 3, 145, 1 };
			tileExistence[90] = new short[] { -156, 1, -115, 1, -112, 2, -105, 18, -79, 17, -17, 56, 40, 18, 72, 13, 93, 14, 108, 3, 120, 3, 145, 1 };
			tileExistence[91] = new short[] { -157, 3, -111, 1, -106, 11, -92, 5, -82, 3, -78, 10, -17, 75, 72, 15, 92, 15, 108, 4, 121, 2, 145, 1, 166, 1 };
			tileExistence[92] = new short[] { -158, 3, -106, 10, -93, 7, -80, 8, -18, 56, 39, 20, 70, 18, 92, 16, 109, 2, 116, 1, 121, 2, 136, 1, 144, 2 };
			tileExistence[93] = new short[] { -161, 5, -107, 10, -91, 5, -85, 10, -74, 3, -18, 78, 69, 46, 120, 2 };
			tileExistence[94] = new short[] { -161, 2, -111, 2, -107, 10, -92, 1, -90, 1, -85, 8, -76, 4, -17, 54, 38, 22, 68, 49, 120, 2 };
			tileExistence[95] = new short[] { -167, 1, -165, 1, -162, 1, -111, 2, -108, 11, -84, 5, -78, 5, -17, 53, 38, 22, 67, 51, 119, 3 };
			tileExistence[96] = new short[] { -116, 1, -113, 16, -83, 9, -16, 52, 37, 21, 66, 60, 131, 1, 141, 1, 153, 1 };
			tileExistence[97] = new short[] { -172, 1, -113, 16, -82, 6, -15, 50, 36, 17, 54, 66, 121, 4, 131, 1, 141, 1 };
			tileExistence[98] = new short[] { -174, 1, -115, 4, -110, 13, -83, 7, -15, 67, 53, 68, 126, 3, 142, 1 };
			tileExistence[99] = new short[] { -176, 1, -116, 20, -83, 3, -79, 2, -19, 4, -14, 136, 127, 3, 140, 1, 142, 1 };
			tileExistence[100] = new short[] { -179, 2, -119, 1, -116, 21, -90, 1, -83, 3, -19, 68, 50, 73, 128, 3 };
			tileExistence[101] = new short[] { -119, 1, -116, 28, -86, 6, -14, 1, -11, 134, 129, 1, 140, 1 };
			tileExistence[102] = new short[] { -117, 36, -17, 2, -10, 133, 129, 3, 140, 1 };
			tileExistence[103] = new short[] { -117, 37, -10, 28, 19, 103, 128, 4, 139, 2 };
			tileExistence[104] = new short[] { -119, 40, -65, 1, -18, 2, -10, 26, 19, 6, 34, 88, 128, 6, 139, 1 };
			tileExistence[105] = new short[] { -121, 44, -17, 1, -9, 21, 35, 86, 126, 1, 128, 9, 138, 2 };
			tileExistence[106] = new short[] { -121, 45, -7, 19, 23, 4, 32, 89, 125, 15 };
			tileExistence[107] = new short[] { -122, 47, -7, 20, 14, 1, 23, 5, 32, 89, 125, 5, 132, 9 };
			tileExistence[108] = new short[] { -123, 48, -26, 1, -9, 8, 0, 13, 14, 2, 21, 102, 125, 5, 132, 2, 135, 6 };
			tileExistence[109] = new short[] { -124, 49, -26, 2, -9, 9, 6, 11, 20, 103, 124, 8, 136, 6 };
			tileExistence[110] = new short[] { -124, 50, -29, 2, -10, 12, 8, 2, 12, 6, 20, 99, 120, 2, 124, 5, 138, 4 };
			tileExistence[111] = new short[] { -125, 51, -32, 1, -29, 2, -10, 15, 8, 2, 15, 105, 121, 8, 139, 4 };
			tileExistence[112] = new short[] { -125, 53, -9, 10, 3, 2, 8, 2, 12, 118, 139, 3 };
			tileExistence[113] = new short[] { -125, 56, -9, 13, 8, 2, 11, 7, 19, 112, 139, 3, 143, 1 };
			tileExistence[114] = new short[] { -125, 55, -10, 14, 6, 1, 8, 21, 33, 3, 40, 95, 139, 7 };
			tileExistence[115] = new short[] { -125, 57, -67, 3, -61, 2, -10, 24, 15, 14, 39, 97, 140, 7 };
			tileExistence[116] = new short[] { -125, 64, -60, 1, -2, 32, 33, 3, 37, 100, 141, 7 };
			tileExistence[117] = new short[] { -125, 66, -2, 33, 32, 106, 140, 3, 147, 4 };
			tileExistence[118] = new short[] { -125, 66, -57, 5, -3, 142, 141, 3, 149, 4 };
			tileExistence[119] = new short[] { -125, 73, -5, 145, 141, 3, 152, 2 };
			tileExistence[120] = new short[] { -126, 62, -60, 8, -6, 149, 144, 1, 153, 2 };
			tileExistence[121] = new short[] { -128, 67, -59, 6, -7, 2, -3, 144, 142, 3, 154, 2 };
			tileExistence[122] = new short[] { -130, 75, -6, 147, 142, 2, 154, 3 };
			tileExistence[123] = new short[] { -180, 5, -132, 2, -129, 74, -11, 4, -6, 150, 156, 3, 177, 3 };
			tileExistence[124] = new short[] { -177, 9, -133, 78, -11, 13, 4, 140, 156, 3, 172, 4, 177, 3 };
			tileExistence[125] = new short[] { -170, 4, -134, 79, -11, 12, 4, 140, 155, 6, 172, 1 };
			tileExistence[126] = new short[] { -167, 8, -134, 78, -11, 11, 7, 134, 142, 1, 155, 8, 166, 3 };
			tileExistence[127] = new short[] { -164, 6, -157, 2, -135, 53, -81, 23, -9, 8, 8, 8, 20, 119, 155, 8, 165, 2 };
			tileExistence[128] = new short[] { -170, 1, -162, 6, -155, 2, -136, 49, -81, 21, -8, 6, 8, 9, 18, 1, 20, 119, 143, 1, 155, 9 };
			tileExistence[129] = new short[] { -171, 1, -159, 7, -137, 48, -80, 19, -14, 1, -9, 8, 6, 14, 21, 120, 156, 8 };
			tileExistence[130] = new short[] { -163, 12, -139, 47, -81, 1, -79, 17, -8, 6, 5, 15, 21, 122, 150, 3, 157, 8 };
			tileExistence[131] = new short[] { -168, 22, -145, 2, -142, 48, -81, 13, -66, 3, -46, 3, -7, 6, 4, 152, 159, 8, 170, 1 };
			tileExistence[132] = new short[] { -174, 2, -168, 74, -79, 12, -66, 2, -49, 7, -3, 3, 4, 154, 159, 14 };
			tileExistence[133] = new short[] { -167, 75, -81, 12, -67, 3, -50, 8, -8, 2, 4, 15, 21, 155 };
			tileExistence[134] = new short[] { -170, 1, -167, 77, -84, 21, -51, 10, -8, 2, 4, 176 };
			tileExistence[135] = new short[] { -172, 4, -165, 85, -79, 3, -74, 11, -52, 12, -25, 12, 7, 173 };
			tileExistence[136] = new short[] { -180, 1, -176, 4, -169, 1, -167, 87, -79, 16, -53, 15, -25, 12, 9, 13, 23, 157 };
			tileExistence[137] = new short[] { -180, 97, -79, 18, -54, 19, -25, 12, 10, 28, 39, 141 };
			tileExistence[138] = new short[] { -180, 11, -167, 86, -75, 14, -54, 21, -25, 12, 11, 169 };
			tileExistence[139] = new short[] { -180, 8, -166, 85, -78, 17, -54, 22, 11, 31, 43, 137 };
			tileExistence[140] = new short[] { -180, 4, -167, 103, -54, 30, 12, 28, 43, 4, 48, 132 };
			tileExistence[141] = new short[] { -164, 27, -136, 70, -55, 33, 15, 22, 48, 3, 58, 122 };
			tileExistence[142] = new short[] { -180, 2, -163, 21, -132, 8, -119, 19, -97, 30, -56, 35, -10, 2, 18, 14, 52, 9, 66, 97, 168, 1, 170, 2, 178, 2 };
			tileExistence[143] = new short[] { -180, 3, -176, 1, -158, 4, -127, 23, -101, 9, -91, 21, -56, 36, -9, 2, 23, 6, 51, 6, 66, 87, 154, 4, 178, 2 };
			tileExistence[144] = new short[] { -126, 22, -103, 29, -57, 36, 51, 7, 68, 5, 74, 56, 139, 11 };
			tileExistence[145] = new short[] { -125, 13, -111, 1, -109, 5, -103, 27, -58, 38, 53, 6, 69, 3, 74, 3, 78, 43, 122, 8, 135, 2, 139, 5 };
			tileExistence[146] = new short[] { -126, 20, -101, 22, -59, 42, 18, 2, 54, 7, 79, 1, 82, 32, 135, 9, 147, 4 };
			tileExistence[147] = new short[] { -123, 45, -68, 4, -62, 45, 55, 12, 81, 3, 86, 28, 135, 16 };
			tileExistence[148] = new short[] { -124, 47, -74, 56, 15, 3, 21, 2, 24, 2, 59, 11, 88, 2, 91, 23, 137, 6, 148, 2, 152, 1 };
			tileExistence[149] = new short[] { -121, 12, -107, 14, -92, 17, -73, 56, 13, 6, 20, 6, 67, 1, 82, 2, 88, 5, 95, 2, 99, 10 };
			tileExistence[150] = new short[] { -116, 7, -106, 89, 10, 14, 26, 5, 93, 1, 95, 13 };
			tileExistence[151] = new short[] { -106, 8, -97, 80, -16, 1, 10, 18, 30, 1, 49, 3, 58, 2, 76, 2, 90, 15 };
			tileExistence[152] = new short[] { -101, 3, -97, 84, 14, 1, 16, 13, 31, 3, 36, 1, 44, 22, 79, 2, 90, 10 };
			tileExistence[153] = new short[] { -96, 85, 50, 2, 54, 12, 90, 2, 93, 4 };
			tileExistence[154] = new short[] { -89, 72 };
			tileExistence[155] = new short[] { -78, 10, -48, 25 };
		}
	}

	/// <summary>
	/// Holds in-memory copies of the tiles one region touches, keyed by the same addresses as
	/// Srtm3Dem. Its lookups take no lock and open no files. Dispose hands each tile's RowData back
	/// to the shared ArrayCache, so the block should not be queried after it is disposed.
	/// </summary>
	public class Srtm3CachedBlock : IDisposable
	{
		private ArrayCache<short> shortArrayCache;

		private Dictionary<int, Srtm3Tile.Srtm3CachedTile> tiles;

		internal Srtm3CachedBlock(ArrayCache<short> shortArrayCache)
		{
			this.shortArrayCache = shortArrayCache;

			this.tiles = new Dictionary<int, Srtm3Tile.Srtm3CachedTile>();
		}

		/// <summary>
		/// Null results, from tiles that produced no cached copy, are dropped. A lookup at that
		/// address then finds nothing and returns NaN.
		/// </summary>
		internal void SetTile(int address, Srtm3Tile.Srtm3CachedTile cachedTile)
		{
			if (cachedTile != null)
				this.tiles[address] = cachedTile;
		}

		/// <summary>
		/// Returns NaN for any position whose tile was not cached, whether it lies outside the
		/// region passed to CacheBlock or its file was missing.
		/// </summary>
		public double GetElevationMetres(EarthPosition position)
		{
			int tileAddress = Srtm3Dem.GetTileAddress(position);
			if (tileAddress == -1) return double.NaN;

			if (this.tiles.TryGetValue(tileAddress, out Srtm3Tile.Srtm3CachedTile tile))
				return tile.GetElevationMetres(position);
			else
				return double.NaN;
		}
		public double GetInterpolatedElevationMetres(EarthPosition position)
		{
			int tileAddress = Srtm3Dem.GetTileAddress(position);
			if (tileAddress == -1) return double.NaN;

			if (this.tiles.TryGetValue(tileAddress, out Srtm3Tile.Srtm3CachedTile tile))
				return tile.GetInterpolatedElevationMetres(position);
			else
				return double.NaN;
		}
		/// <summary>
		/// Multiplies by 3.2808399 feet per metre, so 1000 m gives 3280.8399 ft. NaN is passed
		/// through unchanged.
		/// </summary>
		public double GetElevationFeet(EarthPosition position)
		{
			double elevation = this.GetElevationMetres(position);
			if (!double.IsNaN(elevation))
				elevation *= 3.2808399;
			return elevation;
		}
		public double GetInterpolatedElevationFeet(EarthPosition position)
		{
			double elevation = this.GetInterpolatedElevationMetres(position);
			if (!double.IsNaN(elevation))
				elevation *= 3.2808399;
			return elevation;
		}

		/// <summary>
		/// The dictionary is left as it is, so a lookup made after Dispose would read arrays that
		/// are already back in the cache.
		/// </summary>
		public void Dispose()
		{
			foreach (var tile in this.tiles.Values)
			{
				if (tile == null) continue;
				this.shortArrayCache.Return(tile.RowData);
			}
		}
	}
}
