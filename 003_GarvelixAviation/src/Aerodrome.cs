using System;
using System.Collections.Generic;
using System.Globalization;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Encapsulates an airfield, whether a civil airport or disused grass strip or anything in between.
	/// </summary>
	public class Aerodrome : WaypointWithIdentifier
	{
		/// <summary>
		/// Shared by every instance, so delay loads for all aerodromes run one at a time, not only
		/// per airfield.
		/// </summary>
		static object sync = new object();

		// Threshold values at which the airfield no longer needs to be displayed at a certain due to it being too small a feature to be shown at this
		// scale, but looking beyond that, where it would be too small a feature to be distinguished from surrounding airfields
		public const int SHORTRUNWAYSCALETHRESHOLD = 500000;
		public const int MEDIUMRUNWAYSCALETHRESHOLD = 1000000;
		public const int LONGRUNWAYSCALETHRESHOLD = 2000000;
		public const int VLONGRUNWAYSCALETHRESHOLD = 3000000;

		private IcaoEntity icaoEntity;

		string telephone = string.Empty, email = string.Empty;

		string circuits = string.Empty;

		private uint flags;

		string openingHours = string.Empty;
		string localIdentifier = string.Empty;
		private Garvelix.Mapping.SphereRegion areaClippingRegion;
		string url = string.Empty;
		System.DateTime lastUpdated;

		Runway[] runways;

		RadioStation[] frequencies;

		AirfieldFuel[] fuel;

		Garvelix.Mapping.Entity[] mappedEntities;

		ChartFileEmbeddedFile delayLoadSourceFile;
		/// <summary>
		/// Packs two 24-bit offsets: bits 0–23 hold the base offset and bits 24–47 the mapped
		/// entity offset.
		/// </summary>
		ulong delayLoadOffsets;

		public Aerodrome(string name, EarthPosition position, IcaoEntity icaoEntity, string localIdentifier)
			: base(name, icaoEntity != null ? icaoEntity.Identifier : localIdentifier, position)
		{
			this.LocalIdentifier = localIdentifier;
			this.IcaoEntity = icaoEntity;

			this.areaClippingRegion = new SphereRegion(position);

			this.Availability = AirfieldAvailability.Unknown;
		}

		internal ChartFileEmbeddedFile DelayLoadSourceFile
		{
			get { return delayLoadSourceFile; }
			set { delayLoadSourceFile = value; }
		}

		internal uint DelayLoadBaseOffset
		{
			get { return (uint)(delayLoadOffsets & 0xFFFFFF); }
			// The value is ORed in as given, so it must stay below 0x1000000 to leave the mapped
			// entity offset intact.
			set { delayLoadOffsets = (delayLoadOffsets & 0xFFFFFFFFFF000000) | value; }
		}

		internal uint DelayLoadMappedEntityOffset
		{
			get
			{
				// Example: 0x000123000456 reads back 0x123 here and 0x456 as the base offset.
				return (uint)((delayLoadOffsets & 0xFFFFFF000000) >> 24);
			}
			set
			{
				// Bits 0–23 and 48–63 are kept; the value must stay below 0x1000000 or it reaches
				// the top 16 bits.
				delayLoadOffsets = (delayLoadOffsets & 0xFFFF000000FFFFFF) | ((ulong)value << 24);
			}
		}

		public override int MapLayer
		{
			get
			{
				switch (TrafficType)
				{
					case AirfieldPrimaryTrafficType.Disused:
						return 110;
					case AirfieldPrimaryTrafficType.MicrolightSite:
					case AirfieldPrimaryTrafficType.SeaplaneBase:
					case AirfieldPrimaryTrafficType.BallooningSite:
						return 140;
					case AirfieldPrimaryTrafficType.GlidingSite:
						return 141;
					case AirfieldPrimaryTrafficType.Heliport:
						return 142;
					case AirfieldPrimaryTrafficType.Airfield:
						return 143;
					default:
						return base.MapLayer;
				}
			}
		}

		/// <summary>
		/// Returns all visual reporting points associated with this navaid.
		/// </summary>
		public IEnumerable<VisualReportingPoint> GetVisualReportingPoints(VisualReportingPointManager manager)
		{
			// Matching is by ICAO identifier only, so an aerodrome with only a local identifier
			// yields nothing.
			if (IcaoEntity == null)
			{
				yield break;
			}
			foreach (VisualReportingPoint vrp in manager)
			{
				if (vrp.Type == ReportingPointType.VisualReportingPoint ||
					vrp.Type == ReportingPointType.HelicopterReportingPoint)
				{
					foreach (string associatedEntity in vrp.GetAssociatedEntities())
					{
						// A point that lists this identifier more than once is yielded once per
						// listing.
						if (associatedEntity == IcaoEntity.Identifier)
							yield return vrp;
					}
				}
			}
		}

		public override string FriendlyNameAndIdentifier
		{
			get
			{
				string retVal = Name;
				// The ICAO identifier wins over the local one; with neither set the name is
				// returned alone.
				if (IcaoEntity != null)
					retVal = IcaoEntity.Identifier + " " + retVal;
				else if (LocalIdentifier.Length > 0)
					retVal = LocalIdentifier + " " + retVal;
				return retVal;
			}
		}

		/// <summary>
		/// The landing fee, operator and remarks. The aerodrome data files do not store them (the
		/// loaders write them empty), so they are empty strings.
		/// </summary>
		public string LandingFee
		{
			get { return string.Empty; }
		}

		public string Operator
		{
			get { return string.Empty; }
		}

		public string Remarks
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Further published information; the aerodrome data files carry none, so it is empty.
		/// </summary>
		public AerodromeMetadata Metadata
		{
			get { return AerodromeMetadata.Empty; }
		}

		/// <summary>The drawn circuits of this aerodrome; alternateType includes orientation-only circuits.</summary>
		public IEnumerable<AirfieldTrafficGuidance> GetLateralCircuits(bool alternateType)
		{
			return AirfieldTrafficGuidance.GetLateralCircuits(this, alternateType);
		}

		/// <summary>The drawn circuits for a runway end; alternateType includes orientation-only circuits.</summary>
		public IEnumerable<AirfieldTrafficGuidance> GetLateralCircuitsForRunway(RunwayEnd runway, bool alternateType)
		{
			return AirfieldTrafficGuidance.GetLateralCircuitsForRunway(this, runway, alternateType);
		}

		/// <summary>The drawn circuits for either end of a runway, each once.</summary>
		public IEnumerable<AirfieldTrafficGuidance> GetLateralCircuitsForRunway(Runway runway, bool alternateType)
		{
			return System.Linq.Enumerable.Union(GetLateralCircuitsForRunway(runway.BaseEnd, alternateType), GetLateralCircuitsForRunway(runway.FarEnd, alternateType));
		}

		/// <summary>
		/// Returns the date that this aerodrome's data was last verified.
		/// </summary>
		public System.DateTime LastUpdated
		{
			get { return lastUpdated; }
			set { lastUpdated = value; }
		}

		/// <summary>
		/// Gets or sets the URL for this aerodrome's website.
		/// </summary>
		public string Url
		{
			get
			{
				// Only the getter triggers the delay load; setting the value does not.
				this.EnsureDelayLoadedData();
				return url;
			}
			set
			{
				this.url = value;
			}
		}

		/// <summary>
		/// Gets or sets the local identifier by which this airfield is known.
		/// </summary>
		public string LocalIdentifier
		{
			get { return localIdentifier; }
			set { localIdentifier = value; }
		}

		/// <summary>
		/// Gets or sets the ICAO entity corresponding to this aerodrome. Null if one has not been assigned.
		/// </summary>
		public IcaoEntity IcaoEntity
		{
			get { return icaoEntity; }
			set { icaoEntity = value; }
		}

		/// <summary>
		/// Gets or sets the availability of this aerodrome.
		/// </summary>
		public AirfieldAvailability Availability
		{
			// Flag layout: bits 0–1 availability, 2–5 facility type, 6–9 traffic type, 10–27
			// elevation. Setters OR values in unmasked, so each enum value must fit its field.
			get { return (AirfieldAvailability)(flags & 0x3); }
			set { flags = (flags & ~(uint)0x3) | (((uint)value)); }
		}

		/// <summary>
		/// Gets or sets the the level of fuel facilities provided at this aerodrome.
		/// </summary>
		public AirfieldFacilityType FacilityType
		{
			get { return (AirfieldFacilityType)((flags >> 2) & 0xF); }
			set { flags = (flags & ~((uint)0xF << 2)) | (((uint)value << 2)); }
		}

		/// <summary>
		/// Gets or sets the type of this aerodrome.
		/// </summary>
		public AirfieldPrimaryTrafficType TrafficType
		{
			get { return (AirfieldPrimaryTrafficType)((flags >> 6) & 0xF); }
			set { flags = (flags & ~((uint)0xF << 6)) | (((uint)value << 6)); }
		}

		/// <summary>
		/// Gets or sets the opening hours of this aerodrome (if known)
		/// </summary>
		public string OpeningHours
		{
			get
			{
				EnsureDelayLoadedData();
				return openingHours;
			}
			set { openingHours = value; }
		}

		/// <summary>
		/// Gets or sets the regular circuit procedures for an aerodrome if they exist.
		/// </summary>
		public string Circuits
		{
			get { return circuits; }
			set { circuits = value; }
		}

		/// <summary>
		/// Gets or sets the public email contact at this airfield.
		/// </summary>
		public string Email
		{
			get
			{
				EnsureDelayLoadedData(); return email;
			}
			set { email = value; }
		}

		/// <summary>
		/// Gets or sets the public telephone contact at this airfield.
		/// </summary>

		public string Telephone
		{
			get
			{
				EnsureDelayLoadedData();
				return this.telephone;
			}
			set { telephone = value; }
		}

		public string GetFriendlyElevation()
		{
			string retVal = "Unknown";

			if (HasElevation)
			{
				string upBitForQnh = "hPa";

				int qnh = (int)Math.Round(1013.25 - Altimetry.ConvertAltitudeToPressure(this.Elevation));
				retVal = FormattingOptions.Default.FormatVerticalDistance(this.Elevation) + " (" + qnh.ToString(CultureInfo.CurrentCulture) + " " + upBitForQnh + ")";
			}
			return retVal;
		}

		/// <summary>
		/// Gets or sets the airfield elevation in feet.
		/// </summary>
		public float Elevation
		{
			get
			{
				// Elevation is stored as (feet + 200) × 10 in the 18-bit field, and all ones
				// (262143) marks it unknown. Example: 1250.5 ft is stored as 14505.
				if ((this.flags & 0x0FFFFC00u) == 0x0FFFFC00u)
					return float.NaN;
				else
				{
					uint value = (flags & 0x0FFFFC00u) >> 10;
					float elevation = ((float)value) / 10.0f - 200.0f;
					return elevation;
				}
			}
			set
			{
				if (float.IsNaN(value))
				{
					flags = (flags & ~0x0FFFFC00u) | 0x0FFFFC00u;
				}
				else
				{
					// The range -200 to 24000 encodes to 0–242000, which fits in 18 bits and stays
					// below the unknown marker.
					if (value < -200 || value > 24000)
						throw new ArgumentOutOfRangeException();
					value = value + 200;

					// Rounds to the nearest tenth of a foot.
					int iValue = (int)Math.Round(value * 10);
					iValue = iValue << 10;

					flags = (flags & ~0x0FFFFC00u) | ((uint)iValue);
				}
			}
		}

		public bool HasElevation
		{
			get { return ((this.flags & 0x0FFFFC00u) != 0x0FFFFC00u); }
		}

		public override string GetNameForDisplay()
		{
			return Name + " " + FriendlyType;
		}

		public double GetElevation(TerrainElevationProvider terrainElevation)
		{
			// Falls back to the terrain height at the aerodrome position when no elevation is
			// recorded.
			return HasElevation ? Elevation : TerrainElevationProvider.SimplifyElevation(terrainElevation.GetPreciseElevationFeet(Position));
		}

		public IEnumerable<RunwayEnd> RunwayEnds
		{
			get
			{
				foreach (Runway r in Runways)
				{
					yield return r.BaseEnd;
					// Only runways with a far identifier yield a far end.
					if (r.FarIdentifier.Length > 0)
						yield return r.FarEnd;
				}
			}
		}

		/// <summary>
		/// Gets or sets a list of available fuel types and the conditions to obtain them.
		/// </summary>
		public AirfieldFuel[] Fuel
		{
			get
			{
				// An empty array replaces null so callers never get null; the setter rejects null
				// instead.
				if (fuel == null)
					fuel = new AirfieldFuel[0];
				return fuel;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				this.fuel = value;
			}
		}

		/// <summary>
		/// The active runways nominally associated with this aerodrome.
		/// </summary>
		public Runway[] Runways
		{
			get
			{
				if (runways == null)
					runways = new Runway[0];
				return runways;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				runways = value;
				foreach (Runway runway in runways)
					runway.Airfield = this;
				// Array.Sort reorders the caller's array in place, longest first; LongestRunway
				// depends on that order.
				if (runways.Length > 1)
					Array.Sort(
						runways,
						delegate (Runway r1, Runway r2) { return r2.Length.CompareTo(r1.Length); });
			}
		}

		/// <summary>
		/// The radio frequencies available at this aerodrome, as a list (the same as RadioServices).
		/// </summary>
		public IList<RadioStation> Frequencies
		{
			get { return RadioServices; }
		}

		/// <summary>
		/// The radio frequencies available at this aerodrome.
		/// </summary>
		public RadioStation[] RadioServices
		{
			get
			{
				if (frequencies == null)
					frequencies = new RadioStation[0];
				return frequencies;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				frequencies = value;
			}
		}

		private void EnsureDelayLoadedData()
		{
			// The lock is held for the whole load. The source file is cleared only after the
			// loader returns, so each aerodrome loads once; if the loader throws, the next access
			// tries again.
			lock (sync)
			{
				if (this.DelayLoadSourceFile != null)
				{
					AerodromeLoader.DelayLoadAirfieldInformation(this, this.DelayLoadSourceFile);
					this.DelayLoadSourceFile = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the list of 'off-site' facilities provided at an airfield, such as geographical features and
		/// geometry.
		/// </summary>
		public Garvelix.Mapping.Entity[] MappedEntities
		{
			get
			{
				// Loads first so that entities from the source file are present before the null
				// check.
				EnsureDelayLoadedData();

				if (mappedEntities == null)
					mappedEntities = new Garvelix.Mapping.Entity[0];
				return mappedEntities;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				mappedEntities = value;
			}
		}

		public override string FriendlyType
		{
			get
			{
				switch (this.TrafficType)
				{
					case AirfieldPrimaryTrafficType.Disused:
						return "Disused Airfield";
					case AirfieldPrimaryTrafficType.Airfield:
						return "Airfield";
					case AirfieldPrimaryTrafficType.Heliport:
						return "Heliport";
					case AirfieldPrimaryTrafficType.SeaplaneBase:
						return "Seaplane Base";
					case AirfieldPrimaryTrafficType.MicrolightSite:
						return "Microlight Site";
					case AirfieldPrimaryTrafficType.GlidingSite:
						return "Gliding Site";
					case AirfieldPrimaryTrafficType.BallooningSite:
						return "Ballooning Site";
					default:
						return this.TrafficType.ToString();
				}
			}
		}

		protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
		{
			base.GetInformation(information, serviceProvider);

			// Disused airfields get no elevation line. Terrain height appears only when
			// serviceProvider is a DataManager and the terrain value is not NaN.
			if (this.TrafficType != AirfieldPrimaryTrafficType.Disused)
			{
				if (this.HasElevation)
					information.Add(new KeyValuePair<string, string>("Elevation", FormattingOptions.Default.FormatVerticalDistance(this.Elevation)));
				else
				{
					var m = serviceProvider as DataManager;
					if (m != null)
					{
						float te = m.TerrainElevation.GetPreciseElevationFeet(this.Position);
						if (!float.IsNaN(te))
							information.Add(new KeyValuePair<string, string>("Terrain Elevation", FormattingOptions.Default.FormatVerticalDistance(te)));
					}
				}
			}

		}

		/// <summary>Tests the specified frequencies for duplication.</summary>
		public static bool HasDuplicateFrequencies(IList<RadioStation> frequencies, out RadioStation r)
		{
			// Each pair is compared once, so the cost is quadratic in the count. Callsigns ignore
			// case, radius is not compared, and r is the earlier entry of the first matching pair.
			for (int n = 0; n < frequencies.Count; ++n)
			{
				RadioStation ww = frequencies[n];
				for (int i = n + 1; i < frequencies.Count; ++i)
				{
					RadioStation ww1 = frequencies[i];
					if (StringComparer.InvariantCultureIgnoreCase.Compare(ww.Callsign, ww1.Callsign) == 0 &&
						ww.FrequencyMhz == ww1.FrequencyMhz &&
						ww.Designation == ww1.Designation &&
						ww.Qualifier == ww1.Qualifier)
					{
						r = ww;
						return true;
					}
				}
			}
			r = null;
			return false;
		}

		public override bool IsInside(SphereRegion clippingRegion)
		{
			return clippingRegion.IntersectsWith(this.areaClippingRegion);
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			if (base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm))
				return true;

			// Disused aerodromes and those without runways drop out beyond scale 500000.
			if (TrafficType == AirfieldPrimaryTrafficType.Disused || this.LongestRunway == null)
				return (scale > SHORTRUNWAYSCALETHRESHOLD);

			// A longest runway with a known surface other than asphalt drops out beyond 1000000,
			// whatever its length.
			if (LongestRunway.SurfaceType != RunwaySurfaceType.Unknown && LongestRunway.SurfaceType != RunwaySurfaceType.Asphalt && scale > MEDIUMRUNWAYSCALETHRESHOLD)
				return true;

			float shortThreshold;
			float mediumThreshold;
			float longThreshold;


			// For airfields we had more detail on, display the airfield for longer
			if (this.IcaoEntity != null)
			{
				shortThreshold = 500;
				mediumThreshold = 800;
				longThreshold = 1200;
			}
			else
			{
				shortThreshold = 600;
				mediumThreshold = 1000;
				longThreshold = 1600;
			}

			// Example: a runway of length 550 stays visible up to 1000000 with an ICAO entity but
			// only up to 500000 without one, because the length bands are lower for ICAO
			// aerodromes.
			if (LongestRunway.Length < shortThreshold)
				return (scale > SHORTRUNWAYSCALETHRESHOLD);
			if (LongestRunway.Length < mediumThreshold)
				return (scale > MEDIUMRUNWAYSCALETHRESHOLD);
			if (LongestRunway.Length < longThreshold)
				return (scale > LONGRUNWAYSCALETHRESHOLD);
			return (scale > VLONGRUNWAYSCALETHRESHOLD);
		}

		public Runway LongestRunway
		{
			get
			{
				// Reads the field, not Runways, so it never allocates. Index 0 is the longest only
				// because the setter sorts.
				return (runways != null && runways.Length > 0) ? runways[0] : null;
			}
		}

		public SphereRegion AreaClippingRegion
		{
			get
			{
				return areaClippingRegion;
			}
			internal set
			{
				areaClippingRegion = value;
			}
		}

		public SphereRegion GroundClippingRegion
		{
			get
			{
				return CreateClippingRegion(false);
			}
		}

		private SphereRegion CreateClippingRegion(bool includeArea)
		{
			SphereRegion retVal = new SphereRegion(Position);
			foreach (Runway r in Runways)
			{
				// Both thresholds are needed to place the runway. End positions are added only
				// where a threshold is displaced.
				if (EarthPosition.IsValid(r.BaseThresholdPosition) &&
					EarthPosition.IsValid(r.FarThresholdPosition))
				{

					retVal.AddRangePoint(r.BaseThresholdPosition);
					retVal.AddRangePoint(r.FarThresholdPosition);
					if (r.BaseThresholdDisplacement != 0)
						retVal.AddRangePoint(r.BaseEndPosition);
					if (r.FarThresholdDisplacement != 0)
						retVal.AddRangePoint(r.FarEndPosition);
				}
				else
				{
					// Without threshold positions, four points at the runway's length to the
					// north, east, south and west stand in for it. Dividing by 1852 treats Length
					// as metres, so 926 gives 0.5 nm.
					foreach (double bearing in new double[] { 0, 90, 180, 270 })
						retVal.AddRangePoint(GreatCircle.CalculatePosition(Position, bearing, r.Length / 1852.0));
				}
			}

			// Reads the field, so building the region does not trigger the delay load; entities
			// not yet loaded are left out.
			if (mappedEntities != null)
			{
				foreach (Entity e in mappedEntities)
				{
					GeometryEntity g = e as GeometryEntity;
					SpotEntity s = e as SpotEntity;
					if (g != null)
					{
						// Every geometry entity here must be an AirfieldDetail2D, or the cast
						// throws.
						AirfieldDetail2D d = (AirfieldDetail2D)e;
						// Traffic guidance and noise-sensitive areas count only toward the area
						// region, not the ground region.
						if (includeArea || (d.Type != AirfieldDetail2DType.TrafficGuidance && d.Type != AirfieldDetail2DType.NoiseSensitiveArea))
							retVal = SphereRegion.Union(retVal, g.Geometry.ClippingRegion);
					}
					else if (s != null)
						retVal.AddRangePoint(s.Position);
				}
			}
			return retVal;
		}

		public void UpdateClippingRegion()
		{
			// areaClippingRegion holds only the position until this runs, so IsInside ignores
			// later runway or entity changes until it is called again.
			this.areaClippingRegion = this.CreateClippingRegion(true);
		}

		public bool HasMappedGroundFeatures()
		{
			// Requires every runway end to have a known threshold and at least one detail other
			// than traffic guidance or the main perimeter. Reading MappedEntities triggers the
			// delay load.
			if (Runways.Length == 0)
				return false;
			foreach (var runwayEnd in this.RunwayEnds)
			{
				if (runwayEnd.ThresholdPosition == EarthPosition.Unknown)
					return false;
			}
			foreach (var entity in this.MappedEntities)
			{
				if (entity is AirfieldDetail2D && !(entity is AirfieldTrafficGuidance) && !(entity is AirfieldMainPerimeter))
					return true;
			}
			return false;
		}
	}
}
