/*
 * Reads SRTM30 elevation tiles from .DEM files under the provider's path, opening each file the
 * first time it is needed and keeping its stream open. Tiles sit in 27 slots of 40° longitude by
 * 50° latitude. Files that are missing or the wrong length are flagged so they are not probed
 * again. Every tile access runs under syncRoot. CloseAllTilesAndSuspend closes all streams, clears
 * the flags, and returns a DisposableLock built on syncRoot.
 */
namespace Garvelix.Aviation.Managers
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Garvelix.Mapping;

	public class Srtm30Dem : TerrainElevationDemBase
	{
		/// <summary>
		/// 4800 columns × 6000 rows × 2 bytes per sample.
		/// </summary>
		public const int FILELENGTH = 57600000;	// Precise length of an SRTM30 tile.

		private TerrainElevationProvider fileManager;
		
		private Srtm30Tile[] tiles;
		private bool[] absentTiles;
		private object syncRoot = new object();

		public Srtm30Dem(TerrainElevationProvider fileManager)
		{
			this.fileManager = fileManager;
			this.tiles = new Srtm30Tile[27];
			this.absentTiles = new bool[27];
		}

		public float GetMaximumElevationMetres(SphereRegion region)
		{
			float maximumArea = float.NaN;

			lock (syncRoot)
			{
				foreach (int address in GetTileAddressesFromRegion(region))
				{
					Srtm30Tile tile = GetTile(address);

					if (tile != null)
					{
						float area = tile.GetMaximumElevationMetres(region);
						
						if (!float.IsNaN(area))
						{
							// The first non-NaN tile maximum replaces the NaN start; tiles without
							// data leave it unchanged.
							if (area > maximumArea || float.IsNaN(maximumArea))
							{
								maximumArea = area;
							}
						}
					}
				}
			}

			return maximumArea;
		}

		public float GetMaximumElevationFeet(SphereRegion region)
		{
			// A NaN maximum stays NaN after conversion.
			return GetMaximumElevationMetres(region) * 3.28084f;
		}

		public IDisposable CloseAllTilesAndSuspend()
		{
			DisposableLock m = new DisposableLock(syncRoot);
			CloseAllTiles();
			return m;
		}

		private void CloseAllTiles()
		{
			for (int i = 0; i < tiles.Length; i++)
			{
				if (tiles[i] != null)
				{
					try
					{
						// Dispose errors are swallowed so the remaining streams are still closed.
						tiles[i].Stream.Dispose();
					}
					catch
					{
					}

					tiles[i] = null;
				}
			}

			// Clearing the flags lets files added since then be found on the next access.
			for (int j = 0; j < absentTiles.Length; j++)
			{
				absentTiles[j] = false;
			}
		}

		public static IEnumerable<int> GetTileAddressesFromRegion(SphereRegion region)
		{
			// get the tile address for each of the tiles specified by the region

			int tileXStart = (int)((region.LongitudeStart + 180) / 40) * 40 - 180;
			// Example: LongitudeStart 5 and span 1 give (185 / 40) × 40 − 180 = −20 for both start
			// and finish, which is a single tile column.
			int tileXFinish = (int)((region.LongitudeStart + region.LongitudeSpan + 180) / 40) * 40 - 180;

			if (tileXFinish == 180 && region.LongitudeStart + region.LongitudeSpan <= 180)
			{
				// The region ends on the antimeridian, so stop at the eastern-most column of tiles.

				tileXFinish = 140;
			}

			// Tile rows have northern edges at 90, 40 and −10. FurthestNorth 51.5 gives 90 − (38 /
			// 50) × 50 = 90. FurthestSouth −60 gives −60, which is clamped to the bottom row at
			// −10.
			int tileYStart = Math.Max(90 - (int)(90 - region.FurthestNorth) / 50 * 50, -10);
			int tileYFinish = Math.Max(90 - (int)(90 - region.FurthestSouth) / 50 * 50, -10);

			for (int tileX = tileXStart; tileX <= tileXFinish; tileX += 40)
			{
				for (int tileY = tileYStart; tileY >= tileYFinish; tileY -= 50)
				{
					int address = GetTileAddress(new EarthPosition((double)tileX, (double)tileY));

					yield return address;
				}
			}
		}

		public Srtm30CachedBlock CacheBlock(SphereRegion region)
		{
			Srtm30CachedBlock result = new Srtm30CachedBlock();

			// Figure out the tiles the region covers, call CacheBlock on each of the tiles, and asssign to Cachedblock

			lock (syncRoot)
			{
				foreach (int address in GetTileAddressesFromRegion(region))
				{
					Srtm30Tile tile = GetTile(address);
					// A null slot records that the tile has no data, so the block answers NaN
					// there.
					result.SetTile(address, tile != null ? tile.CacheBlock(region) : null);
				}
			}

			return result;
		}

		public override double GetInterpolatedElevationMetres(EarthPosition position)
		{
			int address = GetTileAddress(position);

			if (address == -1)
			{
				return double.NaN;
			}

			lock (syncRoot)
			{
				Srtm30Tile tile = GetTile(address);

				if (tile != null)
				{
					return tile.GetInterpolatedElevationMetres(position);
				}

				return double.NaN;
			}
		}

		public override double GetElevationMetres(EarthPosition position)
		{
			int address = GetTileAddress(position);

			if (address == -1)
			{
				return double.NaN;
			}

			lock (syncRoot)
			{
				Srtm30Tile tile = GetTile(address);

				if (tile != null)
				{
					return tile.GetElevationMetres(position);
				}

				return double.NaN;
			}
		}

		public static int GetTileAddress(EarthPosition position)
		{
			// Example: longitude 3.4 and latitude 51.3 give x = 183 / 40 = 4 and y = 38 / 50 = 0,
			// so the address is 12. The % 9 folds longitude 180 back to column 0.
			int x = (int)(position.LongitudeInDegrees + 180) / 40 % 9;

			if (x < 0)
			{
				return -1;
			}

			int y = (int)(90 - position.LatitudeInDegrees) / 50;

			// A latitude at or south of 60°S gives y = 3 and returns −1.
			if (y < 0 || y > 2)
			{
				return -1;
			}

			int result = x * 3 + y;

			return result;
		}

		public static void GetTileCoordinates(int tileAddress, out int tileX, out int tileY)
		{
			// Example: address 12 gives 4 and 0, so the tile's corner is at −20, 90.
			int row = tileAddress / 3;
			int column = tileAddress % 3;

			tileX = row * 40 - 180;
			tileY = 90 - column * 50;
		}

		public static string GetTileName(int tileX, int tileY)
		{
			// Example: −20, 90 gives W020N90.
			return (tileX < 0 ? "W" : "E") + Math.Abs(tileX).ToString("000") + (tileY < 0 ? "S" : "N") + Math.Abs(tileY).ToString("00");
		}

		private Srtm30Tile GetTile(int tileAddress)
		{
			Srtm30Tile tile = tiles[tileAddress];

			if (tile != null)
			{
				return tile;
			}

			if (absentTiles[tileAddress])
			{
				return null;
			}

			int tileX;
			int tileY;

			GetTileCoordinates(tileAddress, out tileX, out tileY);

			string tileName = GetTileName(tileX, tileY);

			string fileName = Path.Combine(fileManager.Path, tileName + ".DEM");

			// A file with the wrong length is treated as absent.
			if (!File.Exists(fileName) || new FileInfo(fileName).Length != FILELENGTH)
			{
				absentTiles[tileAddress] = true;
				return null;
			}

			try
			{
				Stream stream = File.OpenRead(fileName);

				if (stream == null)
				{
					return null;
				}
	
				tile = new Srtm30Tile(stream, tileX, tileY);
	
				tiles[tileAddress] = tile;
	
				return tile;
			}
			catch
			{
				return null;
			}
		}
	}
}
