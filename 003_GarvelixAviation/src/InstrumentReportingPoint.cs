/*
 * An instrument reporting point whose name and identifier are the same string. It is culled at any
 * map scale above 1,000,000 before the base culling rules are consulted.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class InstrumentReportingPoint : ReportingPoint
	{
		public const int SCALETHRESHOLD = 1000000;
		private InstrumentReportingPoint(string identifier, EarthPosition position)
			: base(identifier, identifier, position)
		{
		}
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			if(scale > 1000000)
				return true;

			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}
}
