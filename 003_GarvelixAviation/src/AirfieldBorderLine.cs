/*
 * Holds a polyline border together with a surface border type; its base layer of 14 is reported as
 * map layer 64 once the base class adds 50.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class AirfieldBorderLine : AirfieldDetail2D, IAirfieldDetailBorder
	{
		private AirfieldSurfaceBorderType border;

		public AirfieldBorderLine(PolylineGeometry line, AirfieldSurfaceBorderType border)
			: base(line, AirfieldDetail2DType.BorderLine, 14)
		{
			this.border = border;
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// At scales above 25000 the line is culled outright, and the inherited test is never
			// consulted.
			if (scale > 25000)
				return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		public AirfieldSurfaceBorderType Border
		{
			get { return border; }
		}
    }
}
