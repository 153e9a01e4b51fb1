/*
 * Holds a surface area with a surface type, on base layer 11 (map layer 61) by default. Subclasses
 * pass their own detail type and layer through the protected constructor, and they share the
 * surface field and the cull above scale 100000.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class AirfieldSurfaceDetail : AirfieldDetail2D, IAirfieldDetailSurface
	{
		private AirfieldSurfaceType surface;

		public AirfieldSurfaceDetail(MultiplePointsGeometry geometry, AirfieldSurfaceType surface)
			: this(geometry, surface, AirfieldDetail2DType.Surface, 11)
		{
			this.surface = surface;
		}

		/// <summary>
		/// The bordered surface uses this constructor to keep the surface handling while changing
		/// the type and layer.
		/// </summary>
		protected AirfieldSurfaceDetail(MultiplePointsGeometry geometry, AirfieldSurfaceType surface, AirfieldDetail2DType type, int mapLayer)
			: base(geometry, type, mapLayer)
		{
			this.surface = surface;
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// Any scale above 100000 culls the surface before the inherited test.
			if (scale > 100000)
				return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		public AirfieldSurfaceType Surface
		{
			get { return surface; }
		}
    }
}
