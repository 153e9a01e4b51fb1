/*
 * Holds the airfield's outer boundary on base layer 10 (map layer 60).
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class AirfieldMainPerimeter : AirfieldDetail2D
	{
		public AirfieldMainPerimeter(MultiplePointsGeometry geometry)
			: base(geometry, AirfieldDetail2DType.MainPerimeter, 10)
		{
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// The boundary stays drawn up to scale 250000; above that it is culled without the
			// inherited test.
			if (scale > 250000)
				return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
    }
}
