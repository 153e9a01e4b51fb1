/*
 * Describes a regular longitude/latitude grid stored one latitude row after another, and maps
 * positions to indices into such a flat array. GetInterpolationGridIndices finds the cell around a
 * point and the point's fractional position within it. GetGridIndex then turns the cell's
 * left-hand corners into array indices.
 */
using System;

namespace Garvelix.Aviation.Weather.Forecasts
{
	internal class LatLonGridModel
	{
		double firstPointLongitude;
		double firstPointLatitude;

		int longitudePointCount;
		int latitudePointCount;

		double longitudeIncrement;
		double latitudeIncrement;

		double lastPointLongitude;
		double lastPointLatitude;

		public LatLonGridModel(double firstPointLongitude, double firstPointLatitude,
			int longitudePointCount, int latitudePointCount,
			double longitudeIncrement, double latitudeIncrement)
		{
			if (double.IsNaN(firstPointLongitude))
				throw new ArgumentNullException("firstPointLongitude");
			if (double.IsNaN(firstPointLatitude))
				throw new ArgumentNullException("firstPointLatitude");
			if (latitudePointCount <= 0)
				throw new ArgumentException("latitudePointCount");
			if (longitudePointCount <= 0)
				throw new ArgumentException("longitudePointCount");

			this.firstPointLongitude = firstPointLongitude;
			this.firstPointLatitude = firstPointLatitude;

			this.longitudePointCount = longitudePointCount;
			this.latitudePointCount = latitudePointCount;

			this.longitudeIncrement = longitudeIncrement;
			this.latitudeIncrement = latitudeIncrement;

			// These are the coordinates of the final column and row. For example, with a first
			// longitude of -10, 41 points and an increment of 0.5, the last longitude is 10.
			lastPointLongitude = firstPointLongitude + (longitudePointCount - 1) * longitudeIncrement;
			lastPointLatitude = firstPointLatitude + (latitudePointCount - 1) * latitudeIncrement;
		}

		public override string ToString()
		{
			return "FPLat " + firstPointLatitude + ", FPLon " + FirstPointLongitude +
				", LonPC " + longitudePointCount + ", LatPC " + latitudePointCount +
				", LonInc " + LongitudeIncrement + ", LatInc " + latitudeIncrement;
		}

		public double FirstPointLongitude { get { return firstPointLongitude; } }
		public double FirstPointLatitude { get { return firstPointLatitude; } }

		public int LongitudePointCount { get { return longitudePointCount; } }
		public int LatitudePointCount { get { return latitudePointCount; } }

		public double LongitudeIncrement { get { return longitudeIncrement; } }
		public double LatitudeIncrement { get { return latitudeIncrement; } }

		public bool GetInterpolationGridIndices(double longitude, double latitude,
			out int bottomLeftIndex, out int topLeftIndex,
			out double percentageLeftRight, out double percentageBottomTop)
		{
			// Rounding to six decimals absorbs floating-point noise, so a point lying on a grid
			// line falls into the cell that starts there.
			latitude = Math.Round(latitude, 6);
			longitude = Math.Round(longitude, 6);

			bottomLeftIndex = int.MinValue;
			topLeftIndex = int.MinValue;
			percentageLeftRight = double.NaN;
			percentageBottomTop = double.NaN;

			// Cell edges are multiples of the increment counted from -180, and from -90 for
			// latitude below. With increment 0.5 and longitude 3.2, floor(183.2 / 0.5) = 366, so
			// the left edge is 3.0, the right edge 3.5 and the fraction 0.4.
			double leftLongitude = Math.Floor((longitude + 180.0) / longitudeIncrement) * longitudeIncrement - 180.0;
			double rightLongitude = leftLongitude + longitudeIncrement;
			percentageLeftRight = (longitude - leftLongitude) / (rightLongitude - leftLongitude);
			if (leftLongitude < firstPointLongitude)
				return false;
			if (leftLongitude >= lastPointLongitude + longitudeIncrement)
				return false;
			// At or past the last column there is no right neighbour, so the fraction is set to
			// zero and all the weight goes to the left column.
			if (longitude >= lastPointLongitude)
			{
				rightLongitude = lastPointLongitude;
				percentageLeftRight = 0;
			}

			double bottomLatitude = Math.Floor((latitude + 90.0) / latitudeIncrement) * latitudeIncrement - 90.0;
			double topLatitude = bottomLatitude + latitudeIncrement;
			percentageBottomTop = (latitude - bottomLatitude) / (topLatitude - bottomLatitude);
			if (bottomLatitude < firstPointLatitude)
				return false;
			if (bottomLatitude >= lastPointLatitude + latitudeIncrement)
				return false;
			// The top row is handled the same way: the fraction becomes 0, so only the bottom row
			// counts.
			if (latitude >= lastPointLatitude)
			{
				topLatitude = lastPointLatitude;
				percentageBottomTop = 0;
			}

			// Continuing the example with first point (-10, 40), 41 columns and latitude 45.3: the
			// bottom edge is 45.0, giving row (45.0 - 40) / 0.5 = 10 and column (3.0 + 10) / 0.5 =
			// 26. The bottom-left index is therefore 10 * 41 + 26 = 436, and the top-left is 477.
			bottomLeftIndex = GetGridIndex(leftLongitude, bottomLatitude);
			topLeftIndex = GetGridIndex(leftLongitude, topLatitude);
			return true;
		}

		/// <summary>
		/// Returns int.MinValue for a point outside the grid. Otherwise it rounds the offsets from
		/// the first point to whole steps and returns row * LongitudePointCount + column.
		/// </summary>
		public int GetGridIndex(double longitude, double latitude)
		{
			if (longitude < firstPointLongitude)
				return int.MinValue;
			if (longitude >= lastPointLongitude + longitudeIncrement)
				return int.MinValue;
			if (latitude < firstPointLatitude)
				return int.MinValue;
			if (latitude > lastPointLatitude)
				return int.MinValue;

			longitude -= firstPointLongitude;
			latitude -= firstPointLatitude;

			int longitudeIndex = (int)Math.Round(longitude / longitudeIncrement, 6);
			int latitudeIndex = (int)Math.Round(latitude / latitudeIncrement, 6);

			int gridIndex = latitudeIndex * longitudePointCount + longitudeIndex;
			return gridIndex;
		}
	}
}
