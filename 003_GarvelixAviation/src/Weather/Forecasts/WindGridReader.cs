using Garvelix.Mapping;

namespace Garvelix.Aviation.Weather.Forecasts
{
	/// <summary>
	/// Reads wind from a RawDataGrid, using channel 3 for direction and channel 4 for speed.
	/// </summary>
	public class WindGridReader
	{
		private RawDataGrid grid;
		private int directionOffset;
		private int speedOffset;

		public WindGridReader(RawDataGrid grid)
		{
			this.grid = grid;

			this.directionOffset = grid.GetChannelOffset(3);
			this.speedOffset = grid.GetChannelOffset(4);

		}

		/// <summary>
		/// Gets the wind velocity at the specified position, either by spatial interpolation or direct look.
		/// </summary>
		/// <param name="position">The position to examine.</param>
		/// <param name="interpolateSpatially">Whether or not to interpolate spatially, or to just sample from a grid point.</param>
		/// <param name="outOfBounds">Whether or not the sample was outside the bounds of the loaded data set.</param>
		/// <returns>The interpolated windspeed.</returns>
		public Velocity GetWind(EarthPosition position, bool interpolateSpatially, out bool outOfBounds)
		{
			// A grid that lacks either channel is reported as out of bounds for every position.
			if (this.directionOffset == -1 || this.speedOffset == -1)
			{
				outOfBounds = true;
				return Velocity.Invalid;
			}

			if (interpolateSpatially)
			{
				int directionV00, directionV01, directionV10, directionV11;
				double h, v;

				if (!grid.GetInterpolationValues(position, this.directionOffset, out directionV00, out directionV01, out directionV10, out directionV11, out h, out v))
				{
					outOfBounds = true;
					return Velocity.Invalid;
				}

				int speedV00, speedV01, speedV10, speedV11;

				if (!grid.GetInterpolationValues(position, this.speedOffset, out speedV00, out speedV01, out speedV10, out speedV11, out h, out v))
				{
					outOfBounds = true;
					return Velocity.Invalid;
				}

				// The out-parameter order of GetInterpolationValues is top-left, bottom-left,
				// top-right, bottom-right, so the V01 values are the top row and the V10 values
				// are bottom-right.
				Velocity topLeftWind = GetVelocityFromRaw(directionV01, speedV01);
				Velocity topRightWind = GetVelocityFromRaw(directionV11, speedV11);

				// A missing right-hand sample falls back to the left one. A missing left-hand one
				// is left to InterpolateWinds.
				if (topRightWind == Velocity.Invalid)
					topRightWind = topLeftWind;

				Velocity topWind = InterpolateWinds(topLeftWind, topRightWind, h);

				Velocity bottomLeftWind = GetVelocityFromRaw(directionV00, speedV00);
				Velocity bottomRightWind = GetVelocityFromRaw(directionV10, speedV10);

				if (bottomRightWind == Velocity.Invalid)
					bottomRightWind = bottomLeftWind;

				Velocity bottomWind = InterpolateWinds(bottomLeftWind, bottomRightWind, h);

				outOfBounds = false;
				// v runs from the top wind toward the bottom wind.
				return InterpolateWinds(topWind, bottomWind, v);
			}
			else
			{
				int windDirection = grid.GetValue(position, this.directionOffset);
				int windSpeed = grid.GetValue(position, this.speedOffset);

				// A missing-data byte (255) is not reported as out of bounds, but it still yields
				// Velocity.Invalid.
				outOfBounds = windDirection == int.MinValue || windSpeed == int.MinValue;
				return GetVelocityFromRaw(windDirection, windSpeed);
			}
		}

		/// <summary>
		/// Transforms the raw bytes from the grid data into an object velocity.
		/// </summary>
		/// <param name="directionRaw">The raw direction from the grid, where 255 is unknown.</param>
		/// <param name="speedRaw">The raw speed from the grid, where 255 is unknown.</param>
		/// <returns>The velocity object.</returns>
		public static Velocity GetVelocityFromRaw(int directionRaw, int speedRaw)
		{
			if (directionRaw == int.MinValue || speedRaw == int.MinValue)
				return Velocity.Invalid;

			// The casts keep only the low byte. Grid values are single bytes anyway.
			float direction = WindGridInterpreter.ConvertDirectionFromByte((byte)directionRaw);
			float speed = WindGridInterpreter.ConvertSpeedFromByte((byte)speedRaw);

			if (float.IsNaN(direction) || float.IsNaN(speed))
				return Velocity.Invalid;

			return new Velocity(direction, speed);
		}

		/// <summary>
		/// Interpolates between two wind velocities by the given percentage.
		/// </summary>
		/// <param name="wind1">The first wind velocity.</param>
		/// <param name="wind2">The second wind velocity.</param>
		/// <param name="percentage">The percentage along the two winds to project.</param>
		/// <returns>The windspeed between the two winds.</returns>
		public static Velocity InterpolateWinds(Velocity wind1, Velocity wind2, double percentage)
		{
			// If exactly one wind is invalid, the other is returned unchanged.
			if (wind1 == Velocity.Invalid && wind2 == Velocity.Invalid)
				return Velocity.Invalid;

			if (wind1 == Velocity.Invalid)
				wind1 = wind2;
			else if (wind2 == Velocity.Invalid)
				wind2 = wind1;

			// The direction moves along the signed bearing difference from BearingUtilities, so it
			// is not a plain average of the two angles. The result is not normalised here.
			double directionDifference = BearingUtilities.GetDifference(wind1.Direction, wind2.Direction);
			double newDirection = wind1.Direction + directionDifference * percentage;
			double speedDifference = wind2.Speed - wind1.Speed;
			double newSpeed = wind1.Speed + speedDifference * percentage;

			return new Velocity(newDirection, newSpeed);
		}
	}
}
