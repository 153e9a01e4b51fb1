/*
 * Identifies one 300×300-pixel terrain tile in a Mercator projection's local pixel space. It
 * records the tile's grid position, the projection's PixelsPerMile and Scale, and the earth region
 * the tile covers.
 */
namespace Garvelix.PelroZo.Mapping
{
	using System.Drawing;
	using Garvelix.Mapping;

	internal struct TerrainTileAddress
	{
		public int X;
		public int Y;
		public double PixelsPerMile;
		public double Scale;

		public SphereRegion Region;

		public static TerrainTileAddress CreateForProjection( MercatorProjection projection, int x, int y )
		{
			TerrainTileAddress address = new TerrainTileAddress();
			address.X = x;
			address.Y = y;
			address.PixelsPerMile = projection.PixelsPerMile;
			address.Scale = projection.Scale;

			// Tile (x, y) spans local pixels x*300 to x*300+300. For example, tile (2, 1) covers
			// (600, 300) to (900, 600).
			EarthPosition nw = projection.LocalToWorldCore( new PointF( (float) x * 300, (float) y * 300 ) );
			EarthPosition se = projection.LocalToWorldCore( new PointF( (float) x * 300 + 300, (float) y * 300 + 300 ) );

			address.Region = new SphereRegion( nw );
			address.Region.AddRangePoint( se );

			return address;
		}

		public override string ToString()
		{
			return this.X.ToString() + ", " + this.Y.ToString() + ", " + this.PixelsPerMile.ToString() + ", " + this.Scale.ToString();
		}

		public override int GetHashCode()
		{
			// Consistent with ==, because equal addresses share X and Y.
			return this.X ^ this.Y;
		}

		public override bool Equals( object obj )
		{
			if ( obj is TerrainTileAddress )
			{
				return (TerrainTileAddress) obj == this;
			}
			else
			{
				return base.Equals( obj );
			}
		}

		public static bool operator == ( TerrainTileAddress left, TerrainTileAddress right )
		{
			// Scale and Region are ignored, so two tiles are equal when their grid position and
			// PixelsPerMile match.
			return left.X == right.X && left.Y == right.Y && left.PixelsPerMile == right.PixelsPerMile;
		}

		public static bool operator != ( TerrainTileAddress left, TerrainTileAddress right )
		{
			return !(left == right);
		}
	}
}
