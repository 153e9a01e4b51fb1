using System;
using System.Collections.Generic;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Describes a point of geography, wholly self-contained and representing a show-
	/// stopping piece of geographical text.
	/// </summary>
	public abstract class PointGeography : SpotEntity
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="PointGeography"/> class.
		/// </summary>
		/// <param name="position">The spherical point.</param>
		protected PointGeography(EarthPosition position) : base(position) { }
	}

	/// <summary>
	/// Describes the area of an instrument approach fan used in conjunction with an
	/// instrument-only airfield.
	/// </summary>
	public class InstrumentApproachFan : PointGeography
	{
		private IcaoEntity icao;
		private byte angle;
		private EarthPosition endPosition;

		/// <summary>
		/// Initialises a new instance of the <see cref="InstrumentApproachFan"/> class.
		/// </summary>
		/// <param name="position">The spherical position.</param>
		/// <param name="icao">The ICAO entity of the airfield.</param>
		/// <param name="angleInHalfDegrees">The angle subtended in half bearing.</param>
		public InstrumentApproachFan(EarthPosition position, IcaoEntity icao, byte angleInHalfDegrees)
			: base(position)
		{
			this.icao = icao;
			angle = angleInHalfDegrees;
			// The end point lies 8 nautical miles from the position along the reciprocal of the
			// approach angle, the same length as LENGTHNM.
			endPosition = GreatCircle.CalculatePosition(position, AngleInDegrees - 180, 8d);
		}

		/// <summary>
		/// Gets the ICAO entity representing the airfield.
		/// </summary>
		public IcaoEntity Icao
		{
			get { return icao; }
		}

		/// <summary>
		/// Gets the angle and orientation of the approach track.
		/// </summary>
		public int AngleInDegrees
		{
			// Stored in half degrees so that a byte can hold a full turn; 255 gives 510 degrees.
			get { return angle * 2; }
		}

		/// <summary>
		/// Gets the 'end point' of the approach track.
		/// </summary>
		public EarthPosition EndPosition
		{
			get { return endPosition; }
		}

		/// <summary>
		/// Length of approach in nautical miles.
		/// </summary>
		public static int LENGTHNM = 8;

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>
		/// True if this entity should be culled, otherwise false.
		/// </returns>
		/// <remarks>
		/// This method only tests for detail level and scale. The inside status of the
		/// clipping region is tested by IsInside(ClippingRegion) instead.
		/// </remarks>
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// Fans are shown only between 1:100,000 and 1:500,000.
			if (scale > 500000 || scale < 100000) return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		/// <summary>
		/// Returns this shape's actual inside status of the specified clipping region. That
		/// is to say, is _any part_ of this shape within the clipping region.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <returns>True if this entity is inside the clipping region or has parts inside
		/// it, otherwise false.</returns>
		public override bool IsInside(SphereRegion clippingRegion)
		{
			// Only the two end points are tested, so a region that crosses only the middle of the
			// track counts as outside.
			return clippingRegion.Contains(Position) || clippingRegion.Contains(EndPosition);
		}

		/// <summary>
		/// Gets the information available about this entity.
		/// </summary>
		/// <param name="information">The list of key->value pairs to append self
		/// information to.</param>
		/// <param name="serviceProvider">A service provider that can offer additional
		/// information about the entity.</param>
		protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
		{
			base.GetInformation(information, serviceProvider);
			// Airfield and radio details are added only when the service provider is a
			// DataManager.
			DataManager info = serviceProvider as DataManager;
			if (info != null)
			{
				Aerodrome airfield = info.WaypointManager.AerodromeManager.FindByIcao(Icao);
				if (airfield != null)
				{
					information.Add(new KeyValuePair<string, string>("Airfield", ((Entity)airfield).Name));
					RadioStation approach = FindApproachFrequency(airfield);
					if (approach != null)
						information.Add(new KeyValuePair<string, string>("Radio", approach.ToFriendlyString()));
				}
			}
		}

		/// <summary>
		/// Each designation is searched in its own pass, so an APP station wins even if a RAD
		/// station comes before it in the list.
		/// </summary>
		internal static RadioStation FindApproachFrequency(Aerodrome airfield)
		{
			// Approach has highest precedence over RAD etc
			foreach (RadioStation station in airfield.RadioServices)
			{
				if (station.Designation == "APP") return station;
			}
			foreach (RadioStation station in airfield.RadioServices)
			{
				if (station.Designation == "RAD") return station;
			}
			foreach (RadioStation station in airfield.RadioServices)
			{
				if (station.Designation == "AFIS") return station;
			}
			return null;
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer { get { return 125; } }

		/// <summary>
		/// Gets the name of the instrument approach track.
		/// </summary>
		public override string Name { get { return "Instrument Approach Track"; } }
	}

	/// <summary>
	/// Describes a point of interest.
	/// </summary>
	public class PointOfInterest : PointGeography
	{
		private PoiType type;
		private string name;

		/// <summary>
		/// Initialises a new instance of the <see cref="PointOfInterest"/> class.
		/// </summary>
		/// <param name="position">The spherical position of the point.</param>
		/// <param name="type">The type of point of interest.</param>
		/// <param name="name">The name of the waypoint.</param>
		public PointOfInterest(EarthPosition position, PoiType type, string name)
			: base(position)
		{
			this.type = type;
			this.name = name;
		}

		/// <summary>
		/// Converts the <see cref="PointOfInterest"/> into a printable text format.
		/// </summary>
		/// <returns>
		/// A string describing the point of interest.
		/// </returns>
		public override string GetNameForDisplay()
		{
			// An unnamed point of interest shows the friendly name of its type.
			if (Name.Length != 0) return Name;
			else return Obstruction.GetFriendlyEnum(typeof(PoiType), Type);
		}

		/// <summary>
		/// Gets the specified point of interest type.
		/// </summary>
		public PoiType Type
		{
			get { return type; }
		}

		/// <summary>
		/// Gets the name of the point of interest.
		/// </summary>
		public override string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer { get { return 60; } }

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>
		/// True if this entity should be culled, otherwise false.
		/// </returns>
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// This general 1:500,000 limit applies before the tighter limits set per type.
			if (scale > 500000) return true;
			switch (Type)
			{
				case PoiType.StatelyHome:
					if (scale > 250000) return true;
					break;
				case PoiType.Castle:
				case PoiType.RaceTrack:
				case PoiType.Monument:
					if (scale > 350000) return true;
					break;
			}
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}

	/// <summary>
	/// Describes a place name within a section of the geography.
	/// </summary>
	public class NamePoint : PointGeography
	{
		private SceneryLabelType type;
		private string name;

		/// <summary>
		/// Initialises a new instance of the <see cref="NamePoint"/> class.
		/// </summary>
		/// <param name="position">The spherical position of the place name.</param>
		/// <param name="type">The type of place name.</param>
		/// <param name="name">The name of the place name.</param>
		public NamePoint(EarthPosition position, SceneryLabelType type, string name) : base(position)
		{
			this.type = type;
			this.name = name;
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer
		{
			get { return 60; }
		}

		/// <summary>
		/// Gets the type of place name.
		/// </summary>
		public SceneryLabelType Type
		{
			get { return type; }
		}

		/// <summary>
		/// Gets the name of the place name.
		/// </summary>
		public override string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>True if this entity should be culled, otherwise false.</returns>
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// Unlike NameLine, there is no 1:50,000 lower limit, so point labels stay visible
			// however far the map is zoomed in.
			if (scale > NameLine.GetScaleLimitForLabelInclusion(type)) return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}

	/// <summary>
	/// Describes a geographic road label.
	/// </summary>
	public class RoadLabel : PointGeography
	{
		private RoadType type;
		private string label;
		private byte halfAngle;

		/// <summary>
		/// Initialises a new instance of the <see cref="RoadLabel"/> class.
		/// </summary>
		/// <param name="position">The spherical position of the place name.</param>
		/// <param name="type">The type of road.</param>
		/// <param name="label">The label to display on the road.</param>
		public RoadLabel(EarthPosition position, RoadType type, string label) : this(position, type, label, 0) { }
		
		/// <summary>
		/// Initialises a new instance of the <see cref="RoadLabel"/> class.
		/// </summary>
		/// <param name="position">The spherical position of the place name.</param>
		/// <param name="type">The type of road.</param>
		/// <param name="label">The label to display on the road.</param>
		/// <param name="halfAngle">The angle of the place name in half-degree units.</param>
		public RoadLabel(EarthPosition position, RoadType type, string label, byte halfAngle) : base(position)
		{
			this.type = type;
			this.label = label;
			this.halfAngle = halfAngle;
		}

		/// <summary>
		/// Gets the half-angle from a specified angle in degrees.
		/// </summary>
		/// <param name="angle">The angle.</param>
		/// <returns>The specified angle divided by two as a byte.</returns>
		public static byte GetHalfAngle(float angle)
		{
			// The angle is normalized before being halved and cast; example: 271 degrees gives
			// 135, which reads back as 270, so odd degrees are lost.
			return (byte) (Garvelix.Mapping.BearingUtilities.Normalize(angle) / 2);
		}

		/// <summary>
		/// Gets the angle of the road label, in degrees.
		/// </summary>
		public int AngleInDegrees
		{
			get { return halfAngle * 2; }
		}

		/// <summary>
		/// Gets the road type.
		/// </summary>
		public RoadType Type
		{
			get { return type; }
		}

		/// <summary>
		/// Gets the road label.
		/// </summary>
		public string Label
		{
			get { return label; }
		}

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>True if this entity should be culled, otherwise false.</returns>
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// Road types not listed here never have their labels hidden by scale.
			switch (Type)
			{
				case RoadType.Motorway:
					if (scale > 500000) return true;
					break;
				case RoadType.Trunk:
					if (scale > 350000) return true;
					break;
				case RoadType.Primary:
					if (scale > 250000) return true;
					break;
				case RoadType.Secondary:
					if (scale > 100000) return true;
					break;
			}
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer
		{
			get { return 70; }
		}
	}
	
	/// <summary>
	/// Describes a mountain pass as a special type of waypoint.
	/// </summary>
	public class MountainPass : Waypoint
	{
		private string name;
		private short elevationFeet;
		private short recommendedAltitudeFeet;
		/// <summary>
		/// The value 255 marks a pass with no known angle.
		/// </summary>
		private byte angleInHalfDegrees;

		/// <summary>
		/// Initialises a new instance of the <see cref="MountainPass"/> class.
		/// </summary>
		/// <param name="position">The spherical position.</param>
		/// <param name="name">The name.</param>
		/// <param name="elevationFeet">The elevation.</param>
		/// <param name="recommendedAltitudeFeet">The recommended altitude.</param>
		/// <param name="angleInHalfDegrees">The angle, split into segments of half-
		/// degrees.</param>
		public MountainPass(EarthPosition position, string name, short elevationFeet, short recommendedAltitudeFeet, byte angleInHalfDegrees)
			: base(name, position)
		{
			this.name = name;
			this.elevationFeet = elevationFeet;
			this.recommendedAltitudeFeet = recommendedAltitudeFeet;
			this.angleInHalfDegrees = angleInHalfDegrees;
		}

		/// <summary>
		/// Gets the display name of a mountain pass, with 'Pass' appended to the
		/// name.
		/// </summary>
		/// <returns>The display name of the mountain pass, including special suffix.</returns>
		public override string GetNameForDisplay()
		{
			return Name + " Pass";
		}

		/// <summary>
		/// Gets the friendly type of a mountain pass, which is 'Mountain Pass'.
		/// </summary>
		public override string FriendlyType
		{
			get { return "Mountain Pass"; }
		}

		/// <summary>
		/// Gets the information available about this entity.
		/// </summary>
		/// <param name="information">The list of key->value pairs to append self
		/// information to.</param>
		/// <param name="serviceProvider">A service provider that can offer additional
		/// information about the entity.</param>
		protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
		{
			base.GetInformation(information, serviceProvider);
			information.Add(new KeyValuePair<string, string>("Elevation", FormattingOptions.Default.FormatVerticalDistance(ElevationFeet)));
			// A recommended altitude of zero is treated as not given and left out.
			if (RecommendedAltitudeFeet != 0)
				information.Add(new KeyValuePair<string, string>("Min Alt", FormattingOptions.Default.FormatVerticalDistance(RecommendedAltitudeFeet)));
		}

		/// <summary>
		/// Gets the name of this special type of mountain pass.
		/// </summary>
		public override string Name { get { return name; } }
		/// <summary>
		/// Gets the elevation of the waypoint in feet.
		/// </summary>
		public short ElevationFeet { get { return elevationFeet; } }
		/// <summary>
		/// Gets the recommended altitude of the waypoint in feet.
		/// </summary>
		public short RecommendedAltitudeFeet { get { return recommendedAltitudeFeet; } }
		/// <summary>
		/// Gets a value indicating whether this mountain pass has an angle of orientation.
		/// </summary>
		public bool HasAngle { get { return !(angleInHalfDegrees == 255); } }
		/// <summary>
		/// Gets the angle of this mountain pass in degrees, if an angle of orientation is
		/// known.
		/// </summary>
		public short AngleInDegrees { get { return (short) (angleInHalfDegrees * 2); } }

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>True if this entity should be culled, otherwise false.</returns>
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			if (scale > 750000) return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer
		{
			get { return 70; }
		}
	}

	/// <summary>
	/// Describes a road or tunnel entrance.
	/// </summary>
	public class TunnelEntrance : PointGeography
	{
		private TunnelEntranceType type;
		private byte angle;

		/// <summary>
		/// Initialises a new instance of the <see cref="TunnelEntrance"/> class.
		/// </summary>
		/// <param name="position">The spherical point.</param>
		/// <param name="type">The type of tunnel entrance.</param>
		/// <param name="angleInHalfDegrees">The angle, split into segments of half-degrees
		/// </param>
		public TunnelEntrance(EarthPosition position, TunnelEntranceType type, byte angleInHalfDegrees)
			: base(position)
		{
			angle = angleInHalfDegrees;
			this.type = type;
		}

		/// <summary>
		/// Gets the type of tunnel entrance being displayed.
		/// </summary>
		public TunnelEntranceType Type { get { return type; } }
		/// <summary>
		/// Gets the angle of the entrance.
		/// </summary>
		public int AngleInDegrees { get { return angle * 2; } }

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>True if this entity should be culled, otherwise false.</returns>
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			if (scale > 500000) return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer
		{
			get { return 70; }
		}
	}
}
