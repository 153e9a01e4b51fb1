/*
 * Holds wind velocities on a regular lat/lon grid and answers point queries by bilinear
 * interpolation. Data arrives as two halves of 16-bit values, directions first and then speeds,
 * both in tenths; the constructor decodes them and Serialize re-encodes them. LatLonGridModel
 * supplies the cell indices and fractions that GetWind blends. CreateSubGrid copies a rectangular
 * window of rows into a smaller grid.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Weather.Forecasts
{
	public class WindGrid
	{
		LatLonGridModel gridModel;
		Velocity[] velocities;

		/// <summary>
		/// Builds only the grid model; callers fill in velocities themselves, as CreateSubGrid
		/// does.
		/// </summary>
		private WindGrid(
			double firstPointLongitude, double firstPointLatitude,
			int longitudePointCount, int latitudePointCount,
			double longitudeIncrement, double latitudeIncrement)
		{
			gridModel = new LatLonGridModel(firstPointLongitude, firstPointLatitude,
				longitudePointCount, latitudePointCount, longitudeIncrement, latitudeIncrement);
		}

		public WindGrid(
			double firstPointLongitude, double firstPointLatitude,
			int longitudePointCount, int latitudePointCount,
			double longitudeIncrement, double latitudeIncrement,
			byte[] data)
			: this(firstPointLongitude, firstPointLatitude,
			longitudePointCount, latitudePointCount, longitudeIncrement, latitudeIncrement)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			// Each point takes four bytes: two for direction and two for speed.
			if ((long)longitudePointCount * latitudePointCount * 4 != data.Length)
				throw new ArgumentException("data");

			int pointCount = longitudePointCount * latitudePointCount;

			short[] directions = new short[pointCount];
			short[] speeds = new short[pointCount];
			Buffer.BlockCopy(data, 0, directions, 0, data.Length / 2);
			Buffer.BlockCopy(data, data.Length / 2, speeds, 0, data.Length / 2);

			velocities = new Velocity[pointCount];
			// short.MinValue in either half marks a missing point. Otherwise, raw values of 2705
			// and 153 decode to direction 270.5 and speed 15.3.
			for (int i = 0; i < pointCount; i++)
				if (directions[i] == short.MinValue || speeds[i] == short.MinValue)
					velocities[i] = Velocity.Invalid;
				else
					velocities[i] = new Velocity(directions[i] / 10.0, speeds[i] / 10.0);
		}

		public WindGrid CreateSubGrid(SphereRegion region)
		{
			// Sizes are truncated toward zero: a region 3 degrees wide and 2 high at increment 0.5
			// gives 6 columns and 4 rows.
			int width = (int)(region.LongitudeSpan / gridModel.LongitudeIncrement);
			int height = (int)((region.FurthestNorth - region.FurthestSouth) / gridModel.LatitudeIncrement);

			WindGrid subGrid = new WindGrid(region.LongitudeStart, region.FurthestSouth, width, height,
				gridModel.LongitudeIncrement, gridModel.LatitudeIncrement);
			subGrid.velocities = new Velocity[width * height];

			// We need to find the origin of the big grid
			int longitudeIndex = (int)((region.LongitudeStart - gridModel.FirstPointLongitude) / gridModel.LongitudeIncrement);
			int latitudeIndex = (int)((region.FurthestSouth - gridModel.FirstPointLatitude) / gridModel.LatitudeIncrement);

			// Suppose the big grid starts at (-10, 40) with 41 columns and the region starts at
			// (2, 44). The copy then starts at row 8, column 24, which is index 8 * 41 + 24 = 352,
			// and each row advances by 41.
			int bigGridIndex = latitudeIndex * gridModel.LongitudePointCount + longitudeIndex;
			int subGridIndex = 0;

			for (int y = 0; y < height; y++)
			{
				Array.Copy(velocities, bigGridIndex, subGrid.velocities, subGridIndex, width);

				bigGridIndex += gridModel.LongitudePointCount;
				subGridIndex += width;
			}

			return subGrid;
		}

		public byte[] Serialize()
		{
			short[] directions = new short[velocities.Length];
			short[] speeds = new short[velocities.Length];

			for (int i = 0; i < velocities.Length; i++)
			{
				if (velocities[i] == Velocity.Invalid)
				{
					directions[i] = short.MinValue;
					speeds[i] = short.MinValue;
				}
				else
				{
					// Convert.ToInt16 rounds to the nearest integer and throws OverflowException
					// outside the short range, for example for a speed above 3276.7.
					directions[i] = Convert.ToInt16(velocities[i].Direction * 10);
					speeds[i] = Convert.ToInt16(velocities[i].Speed * 10);
				}
			}

			int pointCount = gridModel.LongitudePointCount * gridModel.LatitudePointCount;
			byte[] data = new byte[pointCount * 4];

			Buffer.BlockCopy(directions, 0, data, 0, pointCount * 2);
			Buffer.BlockCopy(speeds, 0, data, data.Length / 2, pointCount * 2);

			return data;
		}

		/// <summary>
		/// If only one wind is valid, it is used for both ends, so the result is that wind. Speed
		/// is interpolated linearly, so 10 and 20 at 0.25 give 12.5. Direction moves from wind1 by
		/// that same fraction of the difference reported by BearingUtilities.GetDifference.
		/// </summary>
		public static Velocity InterpolateWinds(Velocity wind1, Velocity wind2, double percentage)
		{
			if (wind1 == Velocity.Invalid && wind2 == Velocity.Invalid)
				return Velocity.Invalid;

			if (wind1 == Velocity.Invalid)
				wind1 = wind2;
			else if (wind2 == Velocity.Invalid)
				wind2 = wind1;

			double directionDifference = BearingUtilities.GetDifference(wind1.Direction, wind2.Direction);
			double direction = wind1.Direction + directionDifference * percentage;
			double speed = wind1.Speed + (wind2.Speed - wind1.Speed) * percentage;

			return new Velocity(direction, speed);
		}

		public Velocity GetWind(EarthPosition position)
		{
			try
			{
				int bottomLeftIndex;
				int topLeftIndex;
				double percentageLeftRight;
				double percentageBottomTop;

				if (!gridModel.GetInterpolationGridIndices(position.LongitudeInDegrees, position.LatitudeInDegrees,
					out bottomLeftIndex, out topLeftIndex, out percentageLeftRight, out percentageBottomTop))
					return Velocity.Invalid;

				Velocity bottomLeftCorner = velocities[bottomLeftIndex];
				Velocity bottomRightCorner;
				// The right neighbour is the next array slot; at the very end of the array, the
				// left corner is reused instead.
				if (bottomLeftIndex < velocities.Length - 1)
					bottomRightCorner = velocities[bottomLeftIndex + 1];
				else
					bottomRightCorner = bottomLeftCorner;

				Velocity topLeftCorner = velocities[topLeftIndex];
				Velocity topRightCorner;
				if (topLeftIndex < velocities.Length - 1)
					topRightCorner = velocities[topLeftIndex + 1];
				else
					topRightCorner = topLeftCorner;

				// Blends horizontally along the bottom and top rows first, then vertically between
				// the two results.
				Velocity bottomWind = InterpolateWinds(bottomLeftCorner, bottomRightCorner, percentageLeftRight);
				Velocity topWind = InterpolateWinds(topLeftCorner, topRightCorner, percentageLeftRight);

				return InterpolateWinds(bottomWind, topWind, percentageBottomTop);
			}
			catch (Exception e)
			{
				throw new Exception("Getting wind at " + position.ToPlainString() + " with grid " + gridModel.ToString(), e);
			}
		}

		/// <summary>
		/// Only the altitudes and flight levels listed below are supported; each maps to a layer
		/// type letter, A or F, and a value string. Any other level or position type throws
		/// NotSupportedException.
		/// </summary>
		public static void GetLayerDetails(VerticalPosition level, out string layerType, out string layerValue)
		{
			if (level.Type == VerticalPositionType.Altitude)
			{
				layerType = "A";
				switch (level.Value)
				{
					case 1000:
						layerValue = "1000";
						break;
					case 2000:
						layerValue = "2000";
						break;
					case 3000:
						layerValue = "3000";
						break;
					case 6000:
						layerValue = "6000";
						break;
					case 9000:
						layerValue = "9000";
						break;
					case 12000:
						layerValue = "12000";
						break;
					case 15000:
						layerValue = "15000";
						break;
					default:
						throw new NotSupportedException();
				}
			}
			else if (level.Type == VerticalPositionType.FlightLevel)
			{
				layerType = "F";

				switch (level.Value)
				{
					case 100:
						layerValue = "100";
						break;
					case 120:
						layerValue = "120";
						break;
					case 140:
						layerValue = "140";
						break;
					case 160:
						layerValue = "160";
						break;
					case 180:
						layerValue = "180";
						break;
					case 200:
						layerValue = "200";
						break;
					case 220:
						layerValue = "220";
						break;
					case 240:
						layerValue = "240";
						break;
					default:
						throw new NotSupportedException();
				}
			}
			else
				throw new NotSupportedException();
		}
	}
}
