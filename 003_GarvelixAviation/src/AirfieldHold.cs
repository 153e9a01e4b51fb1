/*
 * Holds a hold line drawn along a polyline, with a text label, a hold type and a label flip flag;
 * the type and flag can be packed into one byte and read back.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class AirfieldHold : AirfieldDetail2D, IAirfieldDetailText
	{
		private string text;
		private AirfieldHoldType holdType;
		private bool flipLabel;

		public AirfieldHold(PolylineGeometry geometry, AirfieldHoldType holdType, bool flipLabel, string text)
			: base (geometry, AirfieldDetail2DType.Hold, 36)
		{
			this.holdType = holdType;
			this.flipLabel = flipLabel;
			this.text = text;
		}

		public AirfieldHold(PolylineGeometry geometry, byte typeFlip, string text)
			: base(geometry, AirfieldDetail2DType.Hold, 36)
		{
			AirfieldHold.ParseTypeFlip(typeFlip, out this.holdType, out this.flipLabel);
			this.text = text;
		}

		public static byte FormatTypeFlip(AirfieldHoldType holdType, bool flipLabel)
		{
			// The top bit holds the flip flag and the rest holds the type, so the type must stay
			// below 128. For example, type 3 with the flip set gives 3 + 128 = 131.
			byte typeFlip = (byte)holdType;
			if (flipLabel)
				typeFlip += 128;
			return typeFlip;
		}

		public static void ParseTypeFlip(byte typeFlip, out AirfieldHoldType holdType, out bool flipLabel)
		{
			flipLabel = false;
			// Reverses the packing: 131 gives flip true and type 3, while 3 gives flip false and
			// type 3.
			if (typeFlip >= 128)
			{
				flipLabel = true;
				typeFlip -= 128;
			}
			holdType = (AirfieldHoldType)typeFlip;
		}

		public AirfieldHoldType HoldType
		{
			get { return holdType; }
		}

		public bool FlipLabel
		{
			get { return flipLabel; }
		}

		public string Text
		{
			get { return text; }
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// Hold lines are culled above scale 25000 before the inherited test runs.
			if (scale > 25000)
				return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}
}
