/*
 * Holds text laid along a polyline with a label type, on base layer 35 (map layer 85).
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class AirfieldLineLabel : AirfieldDetail2D, IAirfieldDetailText
	{
		private string text;
		private LineLabelType labelType;

		public AirfieldLineLabel(PolylineGeometry line, LineLabelType labelType, string text)
			: base(line, AirfieldDetail2DType.LineLabel, 35)
		{
			this.labelType = labelType;
			this.text = text;
		}

		public string Text
		{
			get { return text; }
		}

		public LineLabelType LabelType
		{
			get { return labelType; }
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// Labels are culled above scale 25000, and the inherited test is consulted only below
			// that.
			if (scale > 25000)
				return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
    }
}
