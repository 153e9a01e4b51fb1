/*
 * Keeps a latitude and longitude bounding box in degrees and provides ways to build it, grow it,
 * test it against points or other boxes, and store it as text. Several constructors and the
 * inflate methods work through AddRangePoint, which only ever pushes an edge outward. GreatCircle
 * is used for positions and distances measured in nautical miles. Union, Inflate and the Inflate*
 * methods change this instance in place.
 */
using System;
using System.Globalization;

#nullable enable
namespace Garvelix.Mapping {
	[System.Serializable]
	public class EarthClippingRegion {
		/// <summary>
		/// The edges are stored as float, so every setter rounds the value it is given to float
		/// precision.
		/// </summary>
		private float furthestWest = 0;
		private float furthestNorth = 0;
		private float furthestEast = 0;
		private float furthestSouth = 0;

		public EarthClippingRegion(double furthestWest, double furthestNorth, double furthestEast, double furthestSouth) {
			this.FurthestWest = furthestWest;
			this.FurthestNorth = furthestNorth;
			this.FurthestEast = furthestEast;
			this.FurthestSouth = furthestSouth;
		}

		/// <summary>
		/// Projects points due north, east, south and west of the centre at the radius, then takes
		/// the bounding box of those four points.
		/// </summary>
		public EarthClippingRegion(EarthPosition centre, double radiusNm)
			: this(new EarthPosition[] {
				GreatCircle.CalculatePosition(centre, 0, radiusNm),
				GreatCircle.CalculatePosition(centre, 90, radiusNm),
				GreatCircle.CalculatePosition(centre, 180, radiusNm),
				GreatCircle.CalculatePosition(centre, 270, radiusNm)
			}) {
		}

		/// <summary>
		/// Width and Height are spans in degrees, not distances.
		/// </summary>
		public double Width {
			get {
				return FurthestEast - FurthestWest;
			}
		}

		public double Height {
			get {
				return FurthestNorth - FurthestSouth;
			}
		}

		public double FurthestWest {
			get {
				return furthestWest;
			}
			set {
				furthestWest = (float) value;
			}
		}

		public double FurthestEast {
			get {
				return furthestEast;
			}
			set {
				furthestEast = (float) value;
			}
		}

		public double FurthestSouth {
			get {
				return furthestSouth;
			}
			set {
				furthestSouth = (float) value;
			}
		}

		public double FurthestNorth {
			get {
				return furthestNorth;
			}
			set {
				furthestNorth = (float) value;
			}
		}

		public override string ToString() {
			// Writes the edges as west, north, east, south with six decimals in invariant culture,
			// which is the order and format Parse reads back.
			return FurthestWest.ToString("f6", System.Globalization.CultureInfo.InvariantCulture) + "," + FurthestNorth.ToString("f6", System.Globalization.CultureInfo.InvariantCulture) + "," + FurthestEast.ToString("f6", System.Globalization.CultureInfo.InvariantCulture) + "," + FurthestSouth.ToString("f6", System.Globalization.CultureInfo.InvariantCulture);
		}

		public static EarthClippingRegion Parse(string value) {
			if (value == null) throw new ArgumentNullException("value");

			string[] split = value.Split(',');
			// Anything other than exactly four comma-separated fields is rejected, and
			// double.Parse throws on a field it cannot read.
			if (split.Length != 4) throw new ArgumentException("value");
			return new EarthClippingRegion(double.Parse(split[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(split[1], System.Globalization.CultureInfo.InvariantCulture), double.Parse(split[2], System.Globalization.CultureInfo.InvariantCulture), double.Parse(split[3], System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Starts as the zero-size box at the first position, then widens it with each later
		/// position.
		/// </summary>
		public EarthClippingRegion(EarthPosition[] positions) {
			if ((positions == null) || (positions.Length == 0))
				throw new InvalidOperationException();

			FurthestWest = positions[0].LongitudeInDegrees;
			FurthestEast = positions[0].LongitudeInDegrees;
			FurthestNorth = positions[0].LatitudeInDegrees;
			FurthestSouth = positions[0].LatitudeInDegrees;

			for (int i = 1; i < positions.Length; i++) {
				AddRangePoint(positions[i]);
			}
		}

		public EarthClippingRegion(EarthPosition position) {
			FurthestWest = position.LongitudeInDegrees;
			FurthestEast = position.LongitudeInDegrees;
			FurthestNorth = position.LatitudeInDegrees;
			FurthestSouth = position.LatitudeInDegrees;
		}

		public static bool AreEqual(EarthClippingRegion region1, EarthClippingRegion region2) {
			// Compares the stored values after float rounding, so two inputs that round to the
			// same floats are treated as equal.
			return (region1.FurthestWest == region2.FurthestWest) &&
				(region1.FurthestNorth == region2.FurthestNorth) &&
				(region1.FurthestEast == region2.FurthestEast) &&
				(region1.FurthestSouth == region2.FurthestSouth);
		}

		public double CalculateApproximateLargestDimensionNm() {
			double LatSpanDeg = FurthestNorth - FurthestSouth;
			// Converts degrees to nautical miles at 60.108333 nm per degree.
			double LatSpanNm = LatSpanDeg * 60.108333333333334;

			double LonSpanDeg = FurthestEast - FurthestWest;
			// This is the centre latitude as a fraction of 90, so the cosine below equals the
			// cosine of the centre latitude. For example, at a centre latitude of 60 the cosine is
			// 0.5, so a 10 degree longitude span gives about 300.5 nm and a 2 degree latitude span
			// gives about 120.2 nm; the method returns 300.5.
			double MaxAbsLat = Math.Abs(FurthestSouth + LatSpanDeg / 2) / 90d;
			double LonSpanNm = LonSpanDeg * 60.108333333333334 * Math.Cos(MaxAbsLat * Math.PI / 2);

			return Math.Max(LatSpanNm, LonSpanNm);
		}

		/// <summary>
		/// Gets an approximate height (latitude dimension) in nautical miles.
		/// </summary>
		/// <returns>Height in nautical miles.</returns>
		public double GetApproximateHeight() {
			// Measures along the meridian through the middle of the box.
			double longitude = (FurthestWest + FurthestEast) / 2;
			return GreatCircle.CalculateDistance(new EarthPosition(longitude, FurthestNorth), new EarthPosition(longitude, FurthestSouth));
		}

		/// <summary>
		/// Gets an approximate width (longitude dimension) in nautical miles.
		/// </summary>
		/// <returns>Width in nautical miles.</returns>
		public double GetApproximateWidth() {
			double latitude = (FurthestNorth + FurthestSouth) / 2;
			return GreatCircle.CalculateDistance(new EarthPosition(FurthestWest, latitude), new EarthPosition(FurthestEast, latitude));
		}

		public bool Contains(EarthClippingRegion region) {
			// Edges that touch count as contained.
			return (
				region.FurthestWest >= FurthestWest &&
				region.FurthestNorth <= FurthestNorth &&
				region.FurthestEast <= FurthestEast &&
				region.FurthestSouth >= FurthestSouth
			);
		}

		public bool IntersectsWith(EarthClippingRegion region) {
			// Boxes that only share an edge still count as intersecting.
			return (
				region.FurthestEast >= FurthestWest &&
				region.FurthestSouth <= FurthestNorth &&
				region.FurthestWest <= FurthestEast &&
				region.FurthestNorth >= FurthestSouth
			);
		}

		public bool Contains(EarthPosition position) {
			// The test is half-open: west and south edges are included but east and north edges
			// are not, so a point on a shared edge belongs to only one of two boxes that sit side
			// by side.
			return (
				position.LongitudeInDegrees >= FurthestWest &&
				position.LongitudeInDegrees < FurthestEast &&
				position.LatitudeInDegrees >= FurthestSouth &&
				position.LatitudeInDegrees < FurthestNorth
			);
		}

		public bool ContainsInclusive(EarthPosition position) {
			return (
				position.LongitudeInDegrees >= FurthestWest &&
				position.LongitudeInDegrees <= FurthestEast &&
				position.LatitudeInDegrees >= FurthestSouth &&
				position.LatitudeInDegrees <= FurthestNorth
			);
		}

		public EarthClippingRegion Clone() {
			// Float to double to float is exact, so the copy has the same stored values.
			return new EarthClippingRegion(FurthestWest, FurthestNorth, FurthestEast, FurthestSouth);
		}

		public void AddRangePoint(EarthPosition position) {
			// Each edge moves only outward, so a point already inside leaves the box unchanged.
			if (position.LongitudeInDegrees < FurthestWest) {
				FurthestWest = position.LongitudeInDegrees;
			}

			if (position.LatitudeInDegrees > FurthestNorth) {
				FurthestNorth = position.LatitudeInDegrees;
			}

			if (position.LongitudeInDegrees > FurthestEast) {
				FurthestEast = position.LongitudeInDegrees;
			}

			if (position.LatitudeInDegrees < FurthestSouth) {
				FurthestSouth = position.LatitudeInDegrees;
			}
		}

		public void InflateWest(double distanceNm) {
			// Projects from the middle of the west edge, on bearing 270, then grows the box to
			// take in that point.
			AddRangePoint(GreatCircle.CalculatePosition(new EarthPosition(FurthestWest, (FurthestSouth + FurthestNorth) / 2), 270, distanceNm));
		}

		public void InflateEast(double distanceNm) {
			AddRangePoint(GreatCircle.CalculatePosition(new EarthPosition(FurthestEast, (FurthestSouth + FurthestNorth) / 2), 90, distanceNm));
		}

		public void InflateNorth(double distanceNm) {
			AddRangePoint(GreatCircle.CalculatePosition(new EarthPosition((FurthestWest + FurthestEast) / 2, FurthestNorth), 0, distanceNm));
		}

		public void InflateSouth(double distanceNm) {
			AddRangePoint(GreatCircle.CalculatePosition(new EarthPosition((FurthestWest + FurthestEast) / 2, FurthestSouth), 180, distanceNm));
		}

		public void InflatePrecise(double distanceNm) {
			// Each step reads the edges the step before it left, so the north and south midpoints
			// use the already widened longitudes.
			InflateWest(distanceNm);
			InflateEast(distanceNm);
			InflateNorth(distanceNm);
			InflateSouth(distanceNm);
		}

		public EarthClippingRegion Inflate(double distance) {
			// Treats distance as nautical miles at 60 per degree on both axes, for example 30 nm
			// moves each edge 0.5 degrees; longitude is not corrected for latitude.
			FurthestWest -= distance / 60;
			FurthestNorth += distance / 60;
			FurthestEast += distance / 60;
			FurthestSouth -= distance / 60;
			return this;
		}

		/// <summary>
		/// Extends this EarthClippingRegion to the union of itself with another.
		/// </summary>
		/// <param name="region">The EarthClippingRegion to be unioned with.</param>
		/// <returns>This EarthClippingRegion, now covering both regions.</returns>
		public EarthClippingRegion Union(EarthClippingRegion region) {
			this.FurthestWest = Math.Min(this.FurthestWest, region.FurthestWest);
			this.FurthestSouth = Math.Min(this.FurthestSouth, region.FurthestSouth);
			this.FurthestEast = Math.Max(this.FurthestEast, region.FurthestEast);
			this.FurthestNorth = Math.Max(this.FurthestNorth, region.FurthestNorth);
			return this;
		}
	}
}
