/*
 * Holds a taxiway centreline polyline with a text label, on base layer 31 (map layer 81).
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class AirfieldTaxiwayCentreline : AirfieldDetail2D, IAirfieldDetailText
	{
		private string text;

		public AirfieldTaxiwayCentreline(PolylineGeometry geometry, string text)
			: base(geometry, AirfieldDetail2DType.TaxiwayCentreline, 31)
		{
			this.text = text;
		}

		public string Text
		{
			get { return text; }
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// Centrelines are culled above scale 25000; only below that does the inherited test
			// decide.
			if (scale > 25000)
				return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}
}
