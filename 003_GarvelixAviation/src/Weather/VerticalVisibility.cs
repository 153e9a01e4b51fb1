using System;
using System.Globalization;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Describes what visibility the pilot has vertically, e.g., above his aircraft, during a specific
	/// time interval.
	/// </summary>
	public class VerticalVisibility
	{
		internal static VerticalVisibility Parse(string part)
		{
			// Drops the "VV" prefix; a CB or TCU suffix is removed and not kept.
			part = part.Substring(2);

			if (part.EndsWith("CB"))
				part = part.Substring(0, part.Length - 2);

			if (part.EndsWith("TCU"))
				part = part.Substring(0, part.Length - 3);

			// "///" leaves the value at -1.
			return part == "///" ?
				new VerticalVisibility() :
				new VerticalVisibility { VisibilityHundredsOfFeet = int.Parse(part, CultureInfo.InvariantCulture) };
		}

		/// <summary>
		/// Gets the visibility, measured in hundreds of feet, or <c>-1</c> if the
		/// value could not be decoded.
		/// </summary>
		public int VisibilityHundredsOfFeet = -1;
	}
}
