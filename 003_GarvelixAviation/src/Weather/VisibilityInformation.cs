using System;
using System.Globalization;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Describes a visibility condition observed somewhere around the location of observation, e.g.,
	/// the airport.
	/// </summary>
	public class VisibilityInformation
	{
		private CompassPoint direction;
		private bool directionSpecified;
		private float value;

		internal VisibilityInformation() { }

		/// <summary>
		/// Gets the visibility in metres.
		/// </summary>
		public float Value
		{
			get { return value; }
			internal set { this.value = value; }
		}

		/// <summary>
		/// Gets the direction downtrend from the location of observation, for which the value of the
		/// visibility applies.
		/// </summary>
		public CompassPoint Direction
		{
			get { return direction; }
			internal set { direction = value; }
		}

		/// <summary>
		/// Gets a value which describes whether or not Direction has been specified.
		/// </summary>
		public bool DirectionSpecified
		{
			get { return directionSpecified; }
			internal set { directionSpecified = value; }
		}

		/// <summary>
		/// Decodes a string describing visibility information.
		/// </summary>
		/// <param name="visibilityData">The information describing the visibility.</param>
		/// <exception cref="System.ArgumentNullException"><c>visibilityData</c> is <c>null</c>.</exception>
		/// <exception cref="FormatException"><c>visibilityData</c> is malformed.</exception>
		/// <returns></returns>
		public static VisibilityInformation Parse(string visibilityData)
		{
			if (visibilityData == null)
				throw new ArgumentNullException("visibilityData");

			if (visibilityData.EndsWith("KM", StringComparison.InvariantCultureIgnoreCase))
			{
				visibilityData = visibilityData.Substring(0, visibilityData.Length - 2);
				int n = int.Parse(visibilityData, CultureInfo.InvariantCulture);
				// "nKM" gives whole kilometres as metres, e.g. 5KM is 5000.
				return new VisibilityInformation { value = n * 1000 };
			}
			else if (visibilityData.EndsWith("SM"))
			{
				VisibilityInformation r = new VisibilityInformation();
				if (visibilityData.StartsWith("P"))
					r.value = 9999; // i.e. 10 km or more
				else if (visibilityData.IndexOf('/') != -1)
				{
					visibilityData = visibilityData.Substring(0, visibilityData.Length - 2);
					int numerator = int.Parse(visibilityData.Substring(0, visibilityData.IndexOf('/')), CultureInfo.InvariantCulture);
					int denominator = int.Parse(visibilityData.Substring(visibilityData.IndexOf('/') + 1), CultureInfo.InvariantCulture);
					// Statute-mile fractions are converted at 1609.344 m per mile, e.g. 1/2SM
					// gives about 804.7.
					r.value = (float)numerator / (float)denominator * 1609.344f;
				}
				else
					r.value = float.Parse(visibilityData.Substring(0, visibilityData.Length - 2), CultureInfo.InvariantCulture) * 1609.344f;
				return r;
			}
			else
			{
				if (visibilityData.EndsWith("NDV"))
					visibilityData = visibilityData.Substring(0, visibilityData.Length - 3);

				// Fewer than four digits cannot form a metre value and throws ArgumentException.
				if (visibilityData.Length < 4)
					throw new ArgumentException("visibilityData");

				float visibility = float.Parse(visibilityData.Substring(0, 4), CultureInfo.InvariantCulture);

				visibilityData = visibilityData.Substring(4);

				VisibilityInformation info = new VisibilityInformation();
				info.value = visibility;

				if (visibilityData.Length != 0)
				{
					info.directionSpecified = true;

					switch (visibilityData)
					{
						case "N": info.direction = CompassPoint.North; break;
						case "E": info.direction = CompassPoint.East; break;
						case "S": info.direction = CompassPoint.South; break;
						case "W": info.direction = CompassPoint.West; break;
						case "NE": info.direction = CompassPoint.NorthEast; break;
						case "SE": info.direction = CompassPoint.SouthEast; break;
						case "NW": info.direction = CompassPoint.NorthWest; break;
						case "SW": info.direction = CompassPoint.SouthWest; break;
						// NDV is stripped earlier; any other unknown suffix leaves the direction
						// unspecified.
						default: info.directionSpecified = false; break;
					}
				}

				return info;
			}
		}
	}
}
