using System;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Contains temperature data.
	/// </summary>
	public class TemperatureInformation
	{
		/// <summary>
		/// Creates a new instance of TemperatureInformation.
		/// </summary>
		/// <param name="temperature"></param>
		/// <param name="dewpoint"></param>
		public TemperatureInformation(int temperature, int dewpoint)
		{
			this.temperature = temperature;
			this.dewpoint = dewpoint;
		}

		/// <summary>
		/// Specifies a regular expression that matches temperature information.
		/// </summary>
		public static readonly string Regex = @"(M?[0-9]{2})/((M?[0-9]{2})|//)";

		private int temperature;
		private int dewpoint;

		/// <summary>
		/// Creates a TemperatureInformation instance from a temperature information string.
		/// </summary>
		/// <param name="temperatureData"></param>
		/// <returns></returns>
		public static TemperatureInformation Parse(string temperatureData)
		{
			if (temperatureData == null)
				throw new ArgumentNullException("temperatureData");

			string tempText = temperatureData.Substring(0, temperatureData.IndexOf('/'));
			int temperature = ParseValueCore(tempText);

			string dewpointText = temperatureData.Substring(temperatureData.IndexOf('/') + 1);
			// int.MinValue marks a missing dewpoint; HasDewpoint tests for it.
			int dewpoint = int.MinValue;

			// "//" or an empty text after the slash means the dewpoint was not reported.
			if (dewpointText.Length != 0 && dewpointText != "//")
				dewpoint = ParseValueCore(dewpointText);

			return new TemperatureInformation(temperature, dewpoint);
		}

		/// <summary>
		/// A leading M marks a negative value, e.g. "M05" gives -5.
		/// </summary>
		private static int ParseValueCore(string value)
		{
			bool negative = false;

			if (value.StartsWith("M"))
			{
				negative = true;
				value = value.Substring(1);
			}

			int result = int.Parse(value);

			if (negative)
				result = -result;

			return result;
		}

		/// <summary>
		/// Gets a value indicating whether the temperature information includes the dewpoint.
		/// </summary>
		public bool HasDewpoint
		{
			get { return dewpoint != int.MinValue; }
		}

		/// <summary>
		/// Calculates relative humidity from temperature and dewpoint. Note that the
		/// temperature and dewpoints are expected to be non-negative on the Celsius
		/// scale, e.g. that the temperatures have been adjusted for water standing
		/// temperature 0 degrees.
		/// </summary>
		/// <param name="temperature">The temperature, in Celsius.</param>
		/// <param name="dewpoint">The dewpoint, in Celsius.</param>
		/// <returns></returns>
		public static double CalculateHumidity(double temperature, double dewpoint)
		{
			// Magnus-type formula for vapour pressure in hPa; the ratio is a fraction, not a
			// percentage. E.g. 20 °C and 10 °C give about 0.53.
			double saturationVaporPressure = 6.11 * Math.Pow(10, 7.5 * temperature / (237.7 + temperature));
			double vaporPressure = 6.11 * Math.Pow(10, 7.5 * dewpoint / (237.7 + dewpoint));
			return vaporPressure / saturationVaporPressure;
		}

		/// <summary>
		/// Gets the relative humidity, or <c>NaN</c> if the information does not contain
		/// a dewpoint.
		/// </summary>
		public double RelativeHumidity
		{
			get
			{
				if (HasDewpoint)
					return CalculateHumidity(Temperature, Dewpoint);
				else
					return double.NaN;
			}
		}

		/// <summary>
		/// Gets the temperature reported in degrees of Celsius.
		/// </summary>
		public int Temperature
		{
			get { return temperature; }
		}

		/// <summary>
		/// Gets the dewpoint reported in degrees of Celsius.
		/// </summary>
		public int Dewpoint
		{
			get { return dewpoint; }
		}
	}
}
