// See http://en.wikipedia.org/wiki/Density_altitude
// See http://en.wikipedia.org/wiki/Barometric_formula
using System;

namespace Garvelix.Aviation
{
	public static class Altimetry
	{
		/// <summary>Temperature at sea level in Kelvin.</summary>
		public const double TemperatureSeaLevel = 288.15;

		/// <summary>Pressure at sea level in hPa.</summary>
		public const double PressureSeaLevel = 1013.25;

		/// <summary>Gravity acceleration at sea level in meters per second squared.</summary>
		public const double GravityAcceleration = 9.80665;

		/// <summary>Real gas constant of dry air in joules per kilogram per kelvin.</summary>
		public const double RealGasConstantAir = 287.04;
		
		/// <summary>Convert a calibrated airspeed into a true airspeed based on a known density altitude.</summary>
		public static double CalibratedAirspeedToTrueAirspeed(double cas, double densityAltitude)
		{
			// This is the standard density-ratio factor; at 0 feet it is 1, so the two speeds are
			// equal.
			var numerator = Math.Pow(1.0 - (6.8755856 * Math.Pow(10.0, -6.0) * densityAltitude), 2.12794);
			return cas / numerator;
		}

		/// <summary>Convert a true speed into a calibrated airspeed based on a known density altitude.</summary>
		public static double TrueAirspeedToCalibratedAirspeed(double tas, double densityAltitude)
		{
			var denominator = Math.Pow(1.0 - (6.8755856 * Math.Pow(10.0, -6.0) * densityAltitude), 2.12794);
			return tas * denominator;
		}

		/// <summary>Convert an altitude in feet (98, i.e. may be between 0 and 99, enter as 9800) into a pressure in hPa.</summary>
		public static double ConvertImperialFlightLevelToPressure(int flightLevel)
		{
			if(flightLevel < 0) throw new ArgumentOutOfRangeException("flightLevel");
			var altitude = flightLevel * 100;
			return ConvertAltitudeToPressure(altitude);
		}

		/// <summary>Convert an atltitude in feet to a pressure in hPa.</summary>
		public static double ConvertAltitudeToPressure(double altitudeFeet)
		{
			// 1 foot is 0.3048 metres.
			var altitude = altitudeFeet * 0.30480;

			//we switch formula above 36000 feet (11000 meters) since the model is invalid above this altitude
			if(altitudeFeet > 36000)
			{
				// This is the isothermal stratosphere model above the tropopause, where the
				// pressure is 226.32 hPa at 11000 metres.
				var exponent = -0.00015769559454148903 * (altitude - 11000.0);
				var result = 226.32 * Math.Exp(exponent);
				return result;
			}
			
			//for altitudes below 11000 meters
			var alt2 = Math.Pow(1.0 - (0.0065 * altitude / TemperatureSeaLevel), 5.2561) * PressureSeaLevel;
			return alt2;
		}

		/// <summary>Convert a pressure in hPa to an altitude in feet rounded to the nearest 500 feet.</summary>
		public static int ConvertPressureToImperialFlightLevel(double pressure)
		{
			// 262 hPa is about 32,000 feet, so only pressures from there down to sea level are
			// accepted.
			if(pressure < 262.0 || pressure > PressureSeaLevel)
				throw new ArgumentOutOfRangeException("pressure");

			var temp = pressure / PressureSeaLevel;
			temp = Math.Pow(temp, 0.19026);
			temp = 1.0 - temp;
			temp = temp / 0.0065;
			temp = temp * TemperatureSeaLevel;

			// temp is already in metres, so dividing by 0.3048 gives feet despite the variable
			// name.
			var metres = temp / 0.3048;
			// Rounded to 500 feet, for example 5,240 feet becomes 5,000.
			var result5 = (int)Math.Round(metres/500.0) * 500;
			return result5;
		}

		/// <summary>Convert an actual altitude in feet (1000) given an atmospheric reference pressure in hectoPascal into a pressure altitude in feet.</summary>
		public static float ConvertAltitudeToPressureAltitude(float altitudeFeet, float pressureHg)
		{
			// The reference pressure is in hPa despite the parameter name; 1013.25 gives a
			// pressure altitude equal to the input altitude.
			var pressureAltitudeFeet = pressureHg / 1013.25f;
			pressureAltitudeFeet = (float)Math.Pow(pressureAltitudeFeet, 0.190284f);
			pressureAltitudeFeet = 1.0f - pressureAltitudeFeet;
			pressureAltitudeFeet *= 145366.45f;
			return pressureAltitudeFeet + altitudeFeet;
		}

		/// <summary>
		/// The standard (ISA) temperature change in degrees Celsius over a rise of the given number of
		/// feet: 1.9812 degrees per 1000 feet, as in ConvertPressureAltitudeToDensityAltitude.
		/// </summary>
		public static double EstimateTemperatureDifference(double elevationDifferenceFeet)
		{
			return 0.0019812 * elevationDifferenceFeet;
		}

		/// <summary>Convert a pressure altitude in feet (1000) plus a temperature in degrees Celsius (30.0) into a density altitude in feet.</summary>
		public static float ConvertPressureAltitudeToDensityAltitude(float pressureAltitudeFeet, float temperatureDegreesC)
		{
			// This is the ISA temperature in Celsius at the pressure altitude, dropping 1.9812
			// degrees per 1000 feet.
			var formula = 15.0f - (0.0019812f * pressureAltitudeFeet);
			formula = formula + 273.15f;

			var kelvin2 = temperatureDegreesC + 273.15f;
			var densityAltitude = pressureAltitudeFeet + ((formula / 0.0019812f) * (1.0f - (float)Math.Pow(formula / kelvin2, 0.234969f)));
			return densityAltitude;
		}
	}
}
