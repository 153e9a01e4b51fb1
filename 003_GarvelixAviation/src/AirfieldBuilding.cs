/*
 * Holds a building outline on base layer 30, reported as map layer 80.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldBuilding : AirfieldDetail2D
    {
        public AirfieldBuilding(MultiplePointsGeometry geometry)
			: base(geometry, AirfieldDetail2DType.Building, 30)
		{
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// Buildings are culled at any scale above 100000; below that, the inherited test
			// decides.
			if (scale > 100000)
				return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
    }
}
