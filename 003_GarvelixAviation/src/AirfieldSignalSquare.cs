/*
 * Holds a signal square outline on base layer 13 (map layer 63), which the base class factory
 * creates; it is culled above scale 50000.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class AirfieldSignalSquare : AirfieldDetail2D
	{
		public AirfieldSignalSquare(MultiplePointsGeometry geometry)
			: base(geometry, AirfieldDetail2DType.SignalSquare, 13)
		{
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			if (scale > 50000)
				return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
    }
}
