/*
 * Holds a noise sensitive area outline on base layer 32 (map layer 82), culled above scale 100000.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class AirfieldNoiseSensitiveArea : AirfieldDetail2D
	{
		/// <summary>
		/// This field is set from outside; when it is non-null, the airfield's name is appended to
		/// the display name.
		/// </summary>
		public Aerodrome LastDrawnAirfield;
		
		public AirfieldNoiseSensitiveArea(MultiplePointsGeometry geometry)
			: base(geometry, AirfieldDetail2DType.NoiseSensitiveArea, 32)
		{
		}

		public override string GetNameForDisplay()
		{
			// With an airfield named X this gives "Noise Sensitive Area for X"; with none set,
			// only the bare phrase is returned.
			string value = "Noise Sensitive Area";
			if (LastDrawnAirfield != null)
				value += " for " + LastDrawnAirfield.Name;
			return value;
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			if (scale > 100000)
				return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}
}
