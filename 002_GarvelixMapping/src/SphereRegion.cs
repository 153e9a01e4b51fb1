/*
 * Describes a latitude/longitude box on the globe as a west edge, an eastward longitude span, and
 * north and south latitudes, stored as floats behind double properties. Regions are built from one
 * point, from a set of points, from a centre and radius, or from explicit edges or spans. A set of
 * points is folded in one at a time by AddRangePoint. Regions are merged with Union, widened with
 * InflateNauticalMiles and tested with Contains and IntersectsWith, which leave longitude wrapping
 * to BearingUtilities, so the span may carry the east edge past 180 instead of splitting the box.
 * Sizes are estimated in nautical miles from a fixed circumference, and the text form round-trips
 * through SerializeToString and DeserializeFromString.
 */
namespace Garvelix.Mapping
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	[Serializable]
	public struct SphereRegion
	{
		/// <summary>
		/// Circumference in nautical miles; divided by 360 it gives about 60.11 nm per degree for
		/// the size estimates.
		/// </summary>
		private const double EARTHCIRCUMFERENCENM = 21639d;

		/// <summary>
		/// All four fields zero, which is what IsEmpty tests for.
		/// </summary>
		public static readonly SphereRegion Empty = new SphereRegion();

		/// <summary>
		/// Held as float and exposed as double, so every set through a property rounds to float
		/// precision, and == compares those rounded values.
		/// </summary>
		private float longitudeStart;
		private float furthestNorth;
		/// <summary>
		/// Eastward extent in degrees from longitudeStart; the east edge is start plus span and may
		/// lie past 180.
		/// </summary>
		private float longitudeSpan;
		private float furthestSouth;

		/// <summary>
		/// Bounds the four points reached by going radiusNm from centre at bearings 0, 90, 180 and
		/// 270, passed on to the position-list constructor.
		/// </summary>
		public SphereRegion(EarthPosition centre, double radiusNm) :
			this(
			new EarthPosition[] {
                    GreatCircle.CalculatePosition(centre, 0, radiusNm),
                    GreatCircle.CalculatePosition(centre, 90, radiusNm),
                    GreatCircle.CalculatePosition(centre, 180, radiusNm),
                    GreatCircle.CalculatePosition(centre, 270, radiusNm)
                }
			)
		{
		}
		#region Constructors
		public SphereRegion(IEnumerable<EarthPosition> positions)
		{
			if (positions == null)
				throw new ArgumentNullException("positions");

			// A struct constructor must assign every field before the property setters below may
			// be used on this.
			longitudeStart = 0;
			longitudeSpan = 0;
			furthestNorth = 0;
			furthestSouth = 0;

			bool first = true;
			// The first position seeds a zero-width region and later ones only widen it; an empty
			// sequence leaves all fields zero, equal to Empty.
			foreach (EarthPosition p in positions)
			{
				if (first)
				{
					LongitudeStart = p.LongitudeInDegrees;
					LongitudeSpan = 0;
					FurthestNorth = p.LatitudeInDegrees;
					FurthestSouth = p.LatitudeInDegrees;
					first = false;
				}
				else
				{
					AddRangePoint(p);
				}
			}
		}

		public SphereRegion(EarthPosition position)
		{
			longitudeStart = position.LongitudeInDegrees;
			longitudeSpan = 0;
			furthestNorth = position.LatitudeInDegrees;
			furthestSouth = position.LatitudeInDegrees;
		}

		/// <summary>
		/// West 170 and east 190 give a span of 20.
		/// </summary>
		public static SphereRegion FromWNES(
			double furthestWest, double furthestNorth, double furthestEast, double furthestSouth)
		{
			return new SphereRegion()
			{
				FurthestNorth = furthestNorth,
				FurthestSouth = furthestSouth,
				LongitudeStart = furthestWest,
				LongitudeSpan = furthestEast - furthestWest
			};
		}
		#endregion

		#region Public member
		public bool IsEmpty
		{
			get
			{
				// A region at latitude 0, longitude 0 with zero span reads as empty as well.
				return LongitudeStart == 0 && LongitudeSpan == 0 && FurthestNorth == 0 && FurthestSouth == 0;
			}
		}

		/// <summary>
		/// Specifies whether the region crosses the 180 longitude imaginary line.
		/// </summary>
		public bool CrossesDateline
		{
			get
			{
				// Uses the normalized west edge, so a start of 170 with a span of 20 reaches 190
				// and counts as crossing.
				return BearingUtilities.Normalize180(LongitudeStart) + LongitudeSpan > 180d;
			}
		}

		/// <summary>
		/// Returns an enumeration of intengers representing longitudes that fall within the region's longitude space.
		/// </summary>
		/// <param name="startFloor">true to make the first longitude a floor, and not a ceiling. false to make the first longitude a ceiling and not a floor.</param>
		/// <param name="stopFloor">true to make the last longitude (not included in the enumeration) a floor, and not a ceiling. false to make the last longitude a ceiling and not a floor.</param>
		public IEnumerable<int> GetLongitudeSpread(bool startFloor, bool stopFloor)
		{
			// Start 10.5 and span 2 with startFloor false and stopFloor true give start 11 and
			// stop Floor(12.5) = 12, yielding 11 and 12.
			int start = startFloor ? (int)Math.Floor(LongitudeStart) : (int)Math.Ceiling(LongitudeStart);
			int stop = stopFloor ? (int)Math.Floor(LongitudeStart + LongitudeSpan) : (int)Math.Ceiling(LongitudeStart + LongitudeSpan);

			// Stop is included; each value goes through Normalize180 so a spread past the date
			// line comes back in that function's range.
			for (int i = start; i <= stop; i++)
			{
				int lon = (int)Math.Round(BearingUtilities.Normalize180(i));
				yield return lon;
			}
		}
		#endregion

		#region Properties
		public double LongitudeStart { get { return longitudeStart; } set { longitudeStart = (float)value; } }

		public double LongitudeSpan { get { return longitudeSpan; } set { longitudeSpan = (float)value; } }

		public double FurthestSouth { get { return furthestSouth; } set { furthestSouth = (float)value; } }

		public double FurthestNorth { get { return furthestNorth; } set { furthestNorth = (float)value; } }

		public double FurthestWest { get { return LongitudeStart; } }

		// As FromWNES takes it: past 180 when the region crosses the date line.
		public double FurthestEast { get { return LongitudeStart + LongitudeSpan; } }

		public string SerializeToString()
		{
			// Order is west edge, south, longitude span, latitude span, with six decimals in the
			// invariant culture, which is what DeserializeFromString reads back.
			return LongitudeStart.ToString("f6", CultureInfo.InvariantCulture) + "," +
				FurthestSouth.ToString("f6", CultureInfo.InvariantCulture) + "," +
				LongitudeSpan.ToString("f6", CultureInfo.InvariantCulture) + "," +
				LatitudeSpan.ToString("f6", CultureInfo.InvariantCulture);
		}

		public static SphereRegion DeserializeFromString(string s)
		{
			string[] bits = s.Split(new char[] { ',' });
			// Anything but four comma-separated fields is a FormatException, and double.Parse
			// throws on a field that is not a number.
			if (bits.Length != 4)
				throw new FormatException();

			var lonStart = double.Parse(bits[0], CultureInfo.InvariantCulture);
			var south = double.Parse(bits[1], CultureInfo.InvariantCulture);
			var lonSpan = double.Parse(bits[2], CultureInfo.InvariantCulture);
			var latSpan = double.Parse(bits[3], CultureInfo.InvariantCulture);
			// North is rebuilt as south plus the latitude span.
			return SphereRegion.FromSpan(lonStart, lonSpan, south, south + latSpan);
		}
		#endregion

		#region ToString
		public override string ToString()
		{
			return "Lon " + LongitudeStart.ToString("f6", CultureInfo.InvariantCulture) + " span " + LongitudeSpan.ToString("f6", CultureInfo.InvariantCulture) + ", Lat " + FurthestSouth.ToString("f6", CultureInfo.InvariantCulture) + " - " + FurthestNorth.ToString("f6", CultureInfo.InvariantCulture);
		}
		#endregion


		// Computed properties

		/// <summary>
		/// Gets the latitude span of the sphere region.
		/// </summary>
		public double LatitudeSpan
		{
			get
			{
				return FurthestNorth - FurthestSouth;
			}
		}

		/// <summary>
		/// Gets the centre position of the sphere region.
		/// </summary>
		public EarthPosition Centre
		{
			get
			{
				// Midpoint of start plus half the span, so start 170 with span 30 gives 185 before
				// the wrap below brings it back into range.
				EarthPosition centre = new EarthPosition(
					LongitudeStart + LongitudeSpan / 2,
					(FurthestSouth + FurthestNorth) / 2);
				centre.LongitudeInRadians = EarthPosition.WrapLongitudeRadians(centre.LongitudeInRadians);
				return centre;
			}
		}

		public override int GetHashCode()
		{
			// Uses only the west edge; regions equal under == share it, so equal regions hash
			// alike.
			return LongitudeStart.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if(obj is SphereRegion)
				return (SphereRegion)obj == this;
			return base.Equals(obj);
		}

		public static bool operator ==(SphereRegion left, SphereRegion right)
		{
			// Exact comparison of all four stored float values.
			return left.LongitudeStart == right.LongitudeStart && left.LongitudeSpan == right.LongitudeSpan
				&& left.FurthestNorth == right.FurthestNorth && left.FurthestSouth == right.FurthestSouth;
		}

		public static bool operator !=(SphereRegion left, SphereRegion right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Returns the largest dimension of the region from:
		/// The width.
		/// The height.
		/// </summary>
		public double CalculateApproximateLargestDimensionNm()
		{
			return Math.Max(GetApproximateWidth(), GetApproximateHeight());
		}

		public double GetApproximateHeight()
		{
			var latSpan = FurthestNorth - FurthestSouth;
			// A 2 degree latitude span gives about 2 * 60.11 ≈ 120.2 nm.
			var nmHeight = latSpan /* degree */ * ((double)EARTHCIRCUMFERENCENM / 360.0d /* nm per degree */);
			return nmHeight;
		}

		public double GetApproximateWidth()
		{
			var latSpan = FurthestNorth - FurthestSouth;
			var latMid = FurthestSouth + latSpan / 2;
			// |latMid| / 90 times PI / 2 is the mid latitude in radians, so the factor below is
			// its cosine: span 10 at mid latitude 60 gives 10 * 60.11 * 0.5 ≈ 300.5 nm.
			var relativeLatMid = Math.Abs(latMid) / 90.0d;

			var nmWidth = LongitudeSpan /* degree */* (EARTHCIRCUMFERENCENM / 360.0d) /* nm per degree */*
				Math.Cos(relativeLatMid * Math.PI / 2 /* latitude 0 -> max difference 90 (r-180) */);
			return nmWidth;
		}

		public bool Contains(SphereRegion region)
		{
			// Latitude is checked first; the longitude arcs are then compared by BearingUtilities,
			// which handles wrapping.
			if (region.FurthestSouth < FurthestSouth)
				return false;
			if (region.FurthestNorth > FurthestNorth)
				return false;
			return BearingUtilities.ArcContainsArc(LongitudeStart, LongitudeSpan,
				region.LongitudeStart, region.LongitudeSpan);
		}

		public bool IntersectsWith(SphereRegion region)
		{
			// Touching edges count: a region whose north equals this south passes this check.
			if (region.FurthestNorth < FurthestSouth)
				return false;
			if (region.FurthestSouth > FurthestNorth)
				return false;
			return BearingUtilities.ArcIntersectsArc(LongitudeStart, LongitudeSpan,
				region.LongitudeStart, region.LongitudeSpan);
		}

		public bool Contains(EarthPosition position)
		{
			// The south edge is inclusive and the north edge exclusive.
			if (position.LatitudeInDegrees < FurthestSouth ||
				position.LatitudeInDegrees >= FurthestNorth)
				return false;

			return BearingUtilities.ArcContainsAngle(LongitudeStart, LongitudeSpan, position.LongitudeInDegrees);
		}

		public void AddRangePoint(EarthPosition position)
		{
			// Add vertical spread
			if (position.LatitudeInDegrees < FurthestSouth)
				FurthestSouth = position.LatitudeInDegrees;
			if (position.LatitudeInDegrees > FurthestNorth)
				FurthestNorth = position.LatitudeInDegrees;

			// First
			if (Math.Abs(this.LongitudeStart - position.LongitudeInDegrees) < 90)
			{
				if (position.LongitudeInDegrees < LongitudeStart) // to the west
				{
					// A longitude below -180 is treated as -180 here.
					double diff = LongitudeStart - Math.Max(position.LongitudeInDegrees, -180);
					LongitudeStart -= diff;
					LongitudeSpan += diff;
				}
				if (position.LongitudeInDegrees > LongitudeStart + LongitudeSpan) // to the east
				{
					LongitudeSpan = position.LongitudeInDegrees - LongitudeStart;
				}
			}
			else
			{
				// Farther points are placed by their signed difference from the centre, negative
				// as west and positive as east; a point exactly on the centre changes nothing.
				var center = LongitudeStart + LongitudeSpan / 2;

				var diff = BearingUtilities.GetDifference(center, position.LongitudeInDegrees);

				if (diff < 0)
				{
					// Moves the west edge only if the point lies west of it, normalizing the new
					// start while the span grows by the same amount.
					diff = BearingUtilities.GetDifference(LongitudeStart, position.LongitudeInDegrees);
					if (diff < 0)
					{
						LongitudeStart = BearingUtilities.Normalize180(LongitudeStart + diff);
						LongitudeSpan -= diff;
					}
				}
				else if (diff > 0)
				{
					// Measured from the east edge, so a point already inside leaves the span
					// alone.
					diff = BearingUtilities.GetDifference(LongitudeStart + LongitudeSpan, position.LongitudeInDegrees);
					if (diff > 0)
					{
						LongitudeSpan += diff;
					}
				}
			}
		}

		public static SphereRegion Union(SphereRegion region1, SphereRegion region2)
		{
			SphereRegion result = new SphereRegion();

			// this will always work out
			result.FurthestSouth = Math.Min(region1.FurthestSouth, region2.FurthestSouth);
			result.FurthestNorth = Math.Max(region1.FurthestNorth, region2.FurthestNorth);

			// select the wider region first
			var first = region1.LongitudeSpan > region2.LongitudeSpan ? region1 : region2;
			var second = region1.LongitudeSpan > region2.LongitudeSpan ? region2 : region1;

			// Overlapping arcs: whichever edge of the wider region lies nearer the second region's
			// midpoint is the one extended.
			if (BearingUtilities.ArcIntersectsArc(first.LongitudeStart, first.LongitudeSpan, second.LongitudeStart, second.LongitudeSpan))
			{
				// find the closest joint point. Either add to the beginning or the end of first
				var diffA = BearingUtilities.GetDifference(first.LongitudeStart, second.LongitudeStart + second.LongitudeSpan / 2);
				var diffB = BearingUtilities.GetDifference(first.LongitudeStart + first.LongitudeSpan, second.LongitudeStart + second.LongitudeSpan / 2);

				if (Math.Abs(diffA) < Math.Abs(diffB))
				{
					// How far the second starts west of the first, clamped at zero so a region
					// lying inside adds nothing.
					var span = Math.Max(-BearingUtilities.GetDifference(first.LongitudeStart, second.LongitudeStart), 0);
					result.LongitudeStart = first.LongitudeStart - span;
					result.LongitudeSpan = first.LongitudeSpan + span;

					return Correct(result);
				}
				else
				{
					// How far the second ends east of the first, again clamped at zero.
					var span = Math.Max(BearingUtilities.GetDifference(first.LongitudeStart + first.LongitudeSpan, second.LongitudeStart + second.LongitudeSpan), 0);
					result.LongitudeStart = first.LongitudeStart;
					result.LongitudeSpan = first.LongitudeSpan + span;

					return Correct(result);
				}
			}
			else
			{
				// Disjoint arcs: the gap to the nearer side is bridged and the whole second span
				// added, so a 10 degree gap and a 5 degree second region grow the span by 15.
				var diffA = BearingUtilities.GetDifference(first.LongitudeStart, second.LongitudeStart + second.LongitudeSpan);
				var diffB = BearingUtilities.GetDifference(first.LongitudeStart + first.LongitudeSpan, second.LongitudeStart);

				if (Math.Abs(diffA) < Math.Abs(diffB))
				{
					var span = Math.Abs(diffA) + second.LongitudeSpan;
					result.LongitudeStart = first.LongitudeStart - span;
					result.LongitudeSpan = first.LongitudeSpan + span;

					return Correct(result);
				}
				else
				{
					var span = Math.Abs(diffB) + second.LongitudeSpan;
					result.LongitudeStart = first.LongitudeStart;
					result.LongitudeSpan = first.LongitudeSpan + span;

					return Correct(result);
				}
			}
		}

		/// <summary>
		/// Brings the west edge back with Normalize180 and caps the span at a full 360 degrees.
		/// </summary>
		static SphereRegion Correct(SphereRegion result)
		{
			result.LongitudeStart = BearingUtilities.Normalize180(result.LongitudeStart);
			if (result.LongitudeSpan > 360)
				result.LongitudeSpan = 360;
			return result;
		}

		public SphereRegion InflateNauticalMiles(double distanceNm)
		{
			SphereRegion result = new SphereRegion();

			// 60 nm per degree of latitude, clamped at the poles: 60 nm moves a north edge of 50
			// to 51.
			result.FurthestNorth = Math.Min(this.FurthestNorth + distanceNm / 60, 90);
			result.FurthestSouth = Math.Max(this.FurthestSouth - distanceNm / 60, -90);

			double mostExtremeLatitude;
			// Takes the latitude nearest the equator, or 0 when the region straddles it.
			if (FurthestNorth > 0 && FurthestSouth < 0)
				mostExtremeLatitude = 0;
			else
				mostExtremeLatitude = (Math.Min(Math.Abs(FurthestNorth), Math.Abs(FurthestSouth)));

			var relativeLatMid = Math.Abs(mostExtremeLatitude) / 90.0d;

			// 1 / cos of that latitude in radians: at 40 degrees about 1.305, so 60 nm adds about
			// 1.305 degrees on each side.
			var magicFactor = 1 / Math.Cos(relativeLatMid * Math.PI / 2 /* latitude 0 -> max difference 90 (r-180) */);

			var extraSpan = distanceNm / 60 * magicFactor;

			result.LongitudeStart = BearingUtilities.Normalize180(this.LongitudeStart - extraSpan);
			// The span grows on both sides and is not capped at 360 here.
			result.LongitudeSpan = this.LongitudeSpan + extraSpan * 2;

			return result;
		}

		public static SphereRegion FromSpan(double longitudeStart, double longitudeSpan, double furthestSouth, double furthestNorth)
		{
			return new SphereRegion() { LongitudeStart = longitudeStart, LongitudeSpan = longitudeSpan, FurthestSouth = furthestSouth, FurthestNorth = furthestNorth };
		}
	}
}
