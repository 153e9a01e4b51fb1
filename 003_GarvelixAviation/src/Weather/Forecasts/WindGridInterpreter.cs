/*
 * Packs wind direction and speed into single bytes for grid storage and unpacks them again, with
 * 255 meaning no data in both cases.
 */
using System;

using Garvelix.Mapping;

namespace Garvelix.Aviation.Weather.Forecasts
{
	public static class WindGridInterpreter
	{
		public static byte ConvertDirectionToByte(float direction)
		{
			if (float.IsNaN(direction))
				return 255;

			direction = (float)BearingUtilities.Normalize(direction);
			// 0–360 degrees map onto 0–254; 90 gives 63.5, which Math.Round makes 64, and that
			// decodes to about 90.7.
			return (byte)Math.Round(direction / 360 * 254);
		}

		public static float ConvertDirectionFromByte(byte direction)
		{
			if (direction == 255)
				return float.NaN;			// no data here, invalid

			return (float)direction / 254 * 360;
		}

		public static byte ConvertSpeedToByte(float speed)
		{
			if (float.IsNaN(speed))
				return 255;

			if (speed > 120)
				return 120;

			return (byte)Math.Round(speed);
		}

		public static float ConvertSpeedFromByte(byte speed)
		{
			if (speed == 255)
				return float.NaN;

			if (speed == 120)
				return 120;

			return speed;
		}
	}
}
