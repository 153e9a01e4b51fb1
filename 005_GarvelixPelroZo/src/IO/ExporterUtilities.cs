using System.Globalization;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// Position handling shared by the route file formats.
	/// </summary>
	internal static partial class ExporterUtilities
	{
		/// <summary>
		/// Degrees and decimal minutes to three places, latitude first, e.g. "N5130.500 W00112.250".
		/// </summary>
		public static string ConvertPositionToDecimalMinutes(EarthPosition position)
		{
			return position.ToStringDm(CultureInfo.InvariantCulture, 3);
		}
	}
}
