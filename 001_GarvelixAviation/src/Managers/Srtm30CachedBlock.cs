/*
 * Answers elevation queries from tile rows cached in memory for one region. Tiles are held in the
 * same 27 slots that Srtm30Dem.GetTileAddress produces. A position outside the grid, or one whose
 * tile had no data, gives NaN. The feet variants multiply the metre result by 3.2808399 and pass
 * NaN through.
 */
namespace Garvelix.Aviation.Managers
{
	using Garvelix.Mapping;

	public class Srtm30CachedBlock
	{
		private Srtm30Tile.Srtm30CachedTile[] tiles;

		internal Srtm30CachedBlock()
		{
			// 27 slots: 9 longitude columns × 3 latitude rows.
			tiles = new Srtm30Tile.Srtm30CachedTile[27];
		}

		internal void SetTile(int address, Srtm30Tile.Srtm30CachedTile cachedTile)
		{
			tiles[address] = cachedTile;
		}

		public double GetElevationMetres(EarthPosition position)
		{
			int address = Srtm30Dem.GetTileAddress(position);

			if (address == -1)
			{
				return double.NaN;
			}

			Srtm30Tile.Srtm30CachedTile tile = tiles[address];

			if (tile == null)
			{
				return double.NaN;
			}

			return tile.GetElevationMetres(position);
		}

		public double GetInterpolatedElevationMetres(EarthPosition position)
		{
			int address = Srtm30Dem.GetTileAddress(position);

			if (address == -1)
			{
				return double.NaN;
			}
			
			Srtm30Tile.Srtm30CachedTile tile = tiles[address];

			if (tile == null)
			{
				return double.NaN;
			}

			return tile.GetInterpolatedElevationMetres(position);
		}

		public double GetElevationFeet(EarthPosition position)
		{
			double result = GetElevationMetres(position);

			if (!double.IsNaN(result))
			{
				result *= 3.2808399;
			}

			return result;
		}

		public double GetInterpolatedElevationFeet(EarthPosition position)
		{
			double result = GetInterpolatedElevationMetres(position);

			if (!double.IsNaN(result))
			{
				result *= 3.2808399;
			}

			return result;
		}
	}
}
