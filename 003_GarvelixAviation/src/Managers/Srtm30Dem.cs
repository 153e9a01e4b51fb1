using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers;

/// <summary>
/// A 9 by 3 grid of 40 by 50 degree tiles, opened lazily. Tile access is serialised by syncRoot
/// because tiles share seek positions and buffers.
/// </summary>
public class Srtm30Dem : TerrainElevationDemBase
{
	/// <summary>
	/// 6000 * 4800 samples * 2 bytes; files of any other length are treated as absent.
	/// </summary>
	public const int FILELENGTH = 57600000;

	private TerrainElevationProvider fileManager;
	private ArrayCache<short> shortArrayCache;

	private Srtm30Tile[] tiles;
	private bool[] absentTiles;

	private object syncRoot = new object();

	public Srtm30Dem(TerrainElevationProvider fileManager, ArrayCache<short> shortArrayCache)
	{
		this.fileManager = fileManager;
		this.shortArrayCache = shortArrayCache;

		this.tiles = new Srtm30Tile[27];
		this.absentTiles = new bool[27];
	}

	public float GetMaximumElevationMetres(SphereRegion region)
	{
		float max = float.NaN;
		lock (this.syncRoot)
		{
			foreach (int tileAddress in GetTileAddressesFromRegion(region))
			{
				Srtm30Tile tile = this.GetTile(tileAddress);
				if (tile != null)
				{
					float tileMax = tile.GetMaximumElevationMetres(region);

					// Tiles without data (NaN) do not override results from other tiles.
					if (!float.IsNaN(tileMax) && (tileMax > max || float.IsNaN(max)))
						max = tileMax;
				}
			}
		}
		return max;
	}

	public float GetMaximumElevationFeet(Garvelix.Mapping.SphereRegion region)
	{
		return GetMaximumElevationMetres(region) * 3.28084f;
	}

	/// <summary>
	/// This closes all tiles and sets the lock, so that tiles can't be reopened so long as it's suspended. Remember to dispose the object once finished.
	/// </summary>
	public IDisposable CloseAllTilesAndSuspend()
	{
		// The lock is taken before closing, so no lookup can reopen a tile until the returned
		// object is disposed.
		DisposableLock result = new DisposableLock(syncRoot);
		CloseAllTiles();
		return result;
	}

	private void CloseAllTiles()
	{
		for (int i = 0; i < tiles.Length; i++)
		{
			if (this.tiles[i] == null)
				continue;
			try
			{
				this.tiles[i].Stream.Dispose();
			}
			catch
			{
				// Ignore errors.
			}
			finally
			{
				this.tiles[i] = null;
			}
		}
		// Absence flags are cleared as well, so files added while suspended are found afterwards.
		for (int i = 0; i < this.absentTiles.Length; i++)
			// Allow tiles to be reloaded.
			this.absentTiles[i] = false;
	}

	public static IEnumerable<int> GetTileAddressesFromRegion(SphereRegion region)
	{
		// Snaps longitude down to a 40-degree column edge; for example 75.3 gives (255 / 40) * 40
		// - 180 = 60.
		int tileXStart = ((int)((region.LongitudeStart + 180D) / 40D)) * 40 - 180;
		int tileXFinish = ((int)((region.LongitudeStart + region.LongitudeSpan + 180D) / 40D)) * 40 - 180;
		// A region ending exactly at 180 degrees would name a tenth column; it is kept in the last
		// one, starting at 140.
		if (tileXFinish == 180 && region.LongitudeStart + region.LongitudeSpan <= 180) tileXFinish = 140;
		// Row tops are 90, 40 and -10; anything further south is clamped to the -10 row.
		int tileYStart = Math.Max(90 - ((int)(90 - region.FurthestNorth) / 50) * 50, -10);
		int tileYFinish = Math.Max(90 - ((int)(90 - region.FurthestSouth) / 50) * 50, -10);

		for (int tileX = tileXStart; tileX <= tileXFinish; tileX += 40)
		{
			for (int tileY = tileYStart; tileY >= tileYFinish; tileY -= 50)
			{
				int address = Srtm30Dem.GetTileAddress(new EarthPosition(tileX, tileY));
				yield return address;
			}
		}
	}

	public Srtm30CachedBlock CacheBlock(SphereRegion region)
	{
		// The caller owns the block and must dispose it to return the rented arrays.
		Srtm30CachedBlock result = new Srtm30CachedBlock(this.shortArrayCache);
		lock (syncRoot)
		{
			foreach (int tileAddress in GetTileAddressesFromRegion(region))
			{
				Srtm30Tile tile = GetTile(tileAddress);
				result.SetTile(tileAddress, tile != null ? tile.CacheBlock(region) : null);
			}
		}

		return result;
	}

	public override double GetInterpolatedElevationMetres(EarthPosition position)
	{
		int address = GetTileAddress(position);
		if (address == -1)
			return double.NaN;

		lock (syncRoot)
		{
			var tile = this.GetTile(address);

			if (tile != null)
				return tile.GetInterpolatedElevationMetres(position);

			return double.NaN;
		}
	}

	public override double GetElevationMetres(Garvelix.Mapping.EarthPosition position)
	{
		int address = Srtm30Dem.GetTileAddress(position);
		if (address == -1)
			return double.NaN;

		lock (syncRoot)
		{
			Srtm30Tile tile = GetTile(address);

			if (tile != null)
				return tile.GetElevationMetres(position);

			return double.NaN;
		}
	}

	public static int GetTileAddress(Garvelix.Mapping.EarthPosition position)
	{
		// Get the tileX by taking the current longitude, adding 180 (to make the result 0-based), dividing by 40 (to obtain the matching 
		// starting column), and then taking the modulus of that and 9 (because we don't want to use more than 9 columns).
		int tileX = (int)(position.LongitudeInDegrees + 180) / 40 % 9;
		if (tileX < 0)
			return -1;

		// Get the tileY by subtracting the current latitude from 90 and dividing by 50 (to obtain the matching starting row).
		// Only 3 rows exist, each 50 degrees tall.
		int tileY = (int)(90 - position.LatitudeInDegrees) / 50;
		// Rows 0 to 2 cover latitudes 90 down to -60; positions outside that range have no tile.
		if (tileY < 0 || tileY > 2)
			return -1;

		// Now we map the tileX and tileY coordinates to the correct X and Y indexes in the tile arrays. These can be translated directly into 
		// world coordinates by following the algorithms above in reverse (given that they are already positive integers).
		return tileX * 3 + tileY;
	}

	public static void GetTileCoordinates(int tileAddress, out int tileX, out int tileY)
	{
		int x = tileAddress / 3;
		int y = tileAddress % 3;
		tileX = x * 40 - 180;
		tileY = 90 - y * 50;
	}

	public static string GetTileName(int tileX, int tileY)
	{
		// For example (-20, 40) gives "W020N40".
		return (tileX < 0 ? "W" : "E") + Math.Abs(tileX).ToString("000") + (tileY < 0 ? "S" : "N") + Math.Abs(tileY).ToString("00");
	}

	private Srtm30Tile GetTile(int tileAddress)
	{
		Srtm30Tile tile = this.tiles[tileAddress];
		if (tile != null)
			return tile;

		// A remembered miss avoids repeated file system checks until CloseAllTiles resets the
		// flags.
		if (this.absentTiles[tileAddress])
			return null;

		// Find the coordinates of this tile address.
		int tileX;
		int tileY;
		GetTileCoordinates(tileAddress, out tileX, out tileY);

		// Construct the file name.
		string tileName = GetTileName(tileX, tileY);

		string filePath = Path.Combine(fileManager.Path, tileName + ".DEM");

		// Check the file length before accessing the file. If it is bad, don't attempt to access it since this will slow things down quite a bit for nonexistent files, which there are a lot of.
		if (!File.Exists(filePath) || new FileInfo(filePath).Length != FILELENGTH)
		{
			// Remember to avoid this tile from now on.
			this.absentTiles[tileAddress] = true;
			return null;
		}

		try
		{
			Stream file = File.OpenRead(filePath);
			if (file == null)
				return null;

			tile = new Srtm30Tile(file, tileX, tileY, this.shortArrayCache);

			// Only add it to the tiles if it is valid. Now we do not need to always check the file length.
			this.tiles[tileAddress] = tile;
			return tile;
		}
		catch
		{
			// Open failures are not recorded as absent, so the file is tried again on the next
			// lookup.
			return null;
		}
	}

}

/// <summary>
/// Per-tile cached windows indexed by tile address; a null entry yields NaN.
/// </summary>
public class Srtm30CachedBlock : IDisposable
{
	private ArrayCache<short> shortArrayCache;

	private Srtm30Tile.Srtm30CachedTile[] tiles;

	internal Srtm30CachedBlock(ArrayCache<short> shortArrayCache)
	{
		this.shortArrayCache = shortArrayCache;
		this.tiles = new Srtm30Tile.Srtm30CachedTile[27];
	}

	internal void SetTile(int address, Srtm30Tile.Srtm30CachedTile cachedTile)
	{
		this.tiles[address] = cachedTile;
	}

	public double GetElevationMetres(Garvelix.Mapping.EarthPosition position)
	{
		int tileAddress = Srtm30Dem.GetTileAddress(position);
		if (tileAddress == -1)
			return double.NaN;

		var tile = this.tiles[tileAddress];

		return tile != null ? tile.GetElevationMetres(position) : double.NaN;
	}

	public double GetInterpolatedElevationMetres(Garvelix.Mapping.EarthPosition position)
	{
		int tileAddress = Srtm30Dem.GetTileAddress(position);
		if (tileAddress == -1)
			return double.NaN;

		var tile = this.tiles[tileAddress];

		return tile != null ? tile.GetInterpolatedElevationMetres(position) : double.NaN;
	}

	public double GetElevationFeet(Garvelix.Mapping.EarthPosition position)
	{
		double metres = GetElevationMetres(position);
		if (!double.IsNaN(metres))
			metres *= 3.2808399;
		return metres;
	}

	public double GetInterpolatedElevationFeet(Garvelix.Mapping.EarthPosition position)
	{
		double metres = GetInterpolatedElevationMetres(position);
		if (!double.IsNaN(metres))
			metres *= 3.2808399;
		return metres;
	}

	public void Dispose()
	{
		// Rented arrays are returned, but the entries stay referenced, so the block must not be
		// used after disposal.
		foreach (Srtm30Tile.Srtm30CachedTile item in this.tiles)
		{
			if (item == null)
				continue;
			shortArrayCache.Return(item.RowData);
		}
	}
}
