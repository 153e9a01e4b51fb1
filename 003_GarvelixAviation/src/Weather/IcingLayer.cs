/*
 * Parses a six-character icing group into intensity, base and thickness and renders it as readable
 * text.
 */
using System;
using System.Globalization;

namespace Garvelix.Aviation.Weather
{
	public class IcingLayer
	{
		private IcingIntensity intensity;
		private int baseInFeet;
		private int thicknessInFeet;

		private IcingLayer()
		{
		}

		public IcingIntensity Intensity
		{
			get { return this.intensity; }
		}

		public int BaseInFeet
		{
			get { return this.baseInFeet; }
		}

		public int ThicknessInFeet
		{
			get { return this.thicknessInFeet; }
		}

		public static IcingLayer Parse(string icing)
		{
			// The format is '6', an intensity digit, a three-digit base in hundreds of feet and a
			// thickness digit in thousands of feet; '620503' gives intensity 2, base 5000 ft and
			// thickness 3000 ft.
			if (icing.Length != 6 || icing[0] != '6')
				throw new ArgumentException("icing");

			IcingLayer c = new IcingLayer();

			c.intensity = (IcingIntensity)int.Parse(icing.Substring(1, 1), CultureInfo.InvariantCulture);
			c.baseInFeet = int.Parse(icing.Substring(2, 3), CultureInfo.InvariantCulture) * 100;
			c.thicknessInFeet = int.Parse(icing.Substring(5, 1), CultureInfo.InvariantCulture) * 1000;

			return c;
		}

		public override string ToString()
		{
			string info = Obstruction.GetFriendlyEnum(typeof(IcingIntensity), this.Intensity) + " from " + FormattingOptions.Default.FormatVerticalDistance(this.BaseInFeet);

			// A thickness digit of 0 is shown as reaching the cloud top rather than as a zero
			// thickness.
			if (this.ThicknessInFeet == 0)
				info += " to top of cloud";
			else
				info += ", thickness " + FormattingOptions.Default.FormatVerticalDistance(this.ThicknessInFeet);

			return info;
		}
	}
}
