using System;

namespace Garvelix.Aviation
{
#if false // second copies: 003_GarvelixAviation declares these enums and its copies are built
	/// <summary>
	/// Describes the different types of obstructions in the SkyData database.
	/// </summary>
	public enum ObstructionType : byte
	{
		/// <summary>
		/// Building.
		/// </summary>
		[System.ComponentModel.Description("Building")]
		Building,
		/// <summary>
		/// Bridge.
		/// </summary>
		[System.ComponentModel.Description("Bridge")]
		Bridge,
		/// <summary>
		/// Cathedral.
		/// </summary>
		[System.ComponentModel.Description("Cathedral")]
		Cathedral,
		/// <summary>
		/// Chimney.
		/// </summary>
		[System.ComponentModel.Description("Chimney")]
		Chimney,
		/// <summary>
		/// Cooling Tower.
		/// </summary>
		[System.ComponentModel.Description("Cooling Tower")]
		CoolingTower,
		/// <summary>
		/// Crane.
		/// </summary>
		[System.ComponentModel.Description("Crane")]
		Crane,
		/// <summary>
		/// Gas flare and/or vent.
		/// </summary>
		[System.ComponentModel.Description("Gas Flare")]
		GasFlare,
		/// <summary>
		/// Mining equipment.
		/// </summary>
		[System.ComponentModel.Description("Mining")]
		Mining,
		/// <summary>
		/// Refinery.
		/// </summary>
		[System.ComponentModel.Description("Refinery")]
		Refinery,
		/// <summary>
		/// Unspecified industrial installation.
		/// </summary>
		[System.ComponentModel.Description("Industrial")]
		Industrial,
		/// <summary>
		/// High tension power line pylon.
		/// </summary>
		[System.ComponentModel.Description("HighTensionPylon")]
		HighTensionPylon,
		/// <summary>
		/// Communications antenna, including TV transmission.
		/// </summary>
		[System.ComponentModel.Description("Antenna")]
		Antenna,
		/// <summary>
		/// Wind Turbine.
		/// </summary>
		[System.ComponentModel.Description("Wind Turbine")]
		Turbine,
		/// <summary>
		/// Landfill site.
		/// </summary>
		[System.ComponentModel.Description("Waste")]
		Waste,
		/// <summary>
		/// Castle, Church, Convent, etc.
		/// </summary>
		[System.ComponentModel.Description("Place of Worship")]
		PlaceOfWorship,
		/// <summary>
		/// Lighthouse.
		/// </summary>
		[System.ComponentModel.Description("Lighthouse")]
		Lighthouse,
		/// <summary>
		/// Cableway or overhead tramway.
		/// </summary>
		[System.ComponentModel.Description("Cableway")]
		Cableway,
		/// <summary>
		/// Unknown.
		/// </summary>
		[System.ComponentModel.Description("Unknown")]
		Unknown,
		/// <summary>
		/// Power Line.
		/// </summary>
		[System.ComponentModel.Description("Power Line")]
		PowerLine,
		/// <summary>
		/// Phone Line.
		/// </summary>
		[System.ComponentModel.Description("Phone Line")]
		PhoneLine,
		/// <summary>
		/// Offshore Platform.
		/// </summary>
		[System.ComponentModel.Description("Offshore Platform")]
		OffshorePlatform,
	}

	/// <summary>
	/// Specifies the side that a procedure requires you to pass a fix.
	/// </summary>
	public enum PassingSide
	{
		/// <summary>
		/// Pass on the left.
		/// </summary>
		Left,
		/// <summary>
		/// Pass on the right.
		/// </summary>
		Right,
	}

	/// <summary>
	/// Describes the type of a point of interest.
	/// </summary>
	public enum PoiType : byte
	{
		/// <summary>
		/// A lighthouse.
		/// </summary>
		Lighthouse,
		/// <summary>
		/// A castle.
		/// </summary>
		Castle,
		/// <summary>
		/// A race track.
		/// </summary>
		RaceTrack,
		/// <summary>
		/// A stately home.
		/// </summary>
		StatelyHome,
		/// <summary>
		/// A monument.
		/// </summary>
		Monument,
	}

	/// <summary>
	/// Determines the format of text coordinate readouts.
	/// </summary>
	public enum PositionType
	{
		/// <summary>
		/// Degrees/Minutes/Seconds with hemisphere tag.
		/// </summary>
		Dms,
		/// <summary>
		/// Degrees/Minutes with hemisphere tag.
		/// </summary>
		Dm,
		/// <summary>
		/// Decimal degrees.
		/// </summary>
		Degrees,
	}

	/// <summary>
	/// Specifies units of pressure.
	/// </summary>
	public enum PressureType
	{
		/// <summary>
		/// Hectopascals.
		/// </summary>
		Hpa,
		/// <summary>
		/// Inches of mercury.
		/// </summary>
		Inches
	}

	/// <summary>
	/// Specifies types of radio navigation aid.
	/// </summary>
	public enum RadioAidType
	{
		/// <summary>
		/// Very high frequency omnidirectional range (VOR).
		/// </summary>
		Vor,
		/// <summary>
		/// Non-directional beacon (NDB).
		/// </summary>
		Ndb,
		/// <summary>
		/// Distance measuring equipment (DME).
		/// </summary>
		Dme,
		/// <summary>
		/// VHF omni-directional range with DME (VORDME).
		/// </summary>
		VorDme,
		/// <summary>
		/// Locator.
		/// </summary>
		Locator,
		/// <summary>
		/// Tactical air navigation (TACAN).
		/// </summary>
		Tacan,
		/// <summary>
		/// VHF omnidirectional range with TACAN (VORTAC).
		/// </summary>
		VorTac,
		/// <summary>
		/// Instrument approach fan (Magenta lines on Sigmet maps).
		/// </summary>
		InstrumentApproachFan,
		/// <summary>
		/// Instrument landing system (ILS) facility.
		/// </summary>
		Ils,
	}

	/// <summary>
	/// Enumeration of railway track attributes.
	/// </summary>
	[Flags]
	public enum RailwayFlags
	{
		/// <summary>
		/// No special attributes.
		/// </summary>
		Default = 0x00,
		/// <summary>
		/// Track is disused.
		/// </summary>
		Disused = 0x01,
		/// <summary>
		/// Double track.
		/// </summary>
		Double = 0x02,
		/// <summary>
		/// Track is within a tunnel.
		/// </summary>
		Tunnel = 0x04,
	}
#endif

	/// <summary>
	/// Describes the different types of rivers which can be included or excluded from the globe and map views.
	/// </summary>
	public enum RiverType : byte
	{
		/// <summary>
		/// Small or le to 500,000
		/// </summary>
		SmallLE500K,
		/// <summary>
		/// Medium or le to 750,000
		/// </summary>
		MediumLE750K,
		/// <summary>
		/// Large or le to 1,000,000
		/// </summary>
		LargeLE1M,
		/// <summary>
		/// Canal.
		/// </summary>
		Canal,
		/// <summary>
		/// Tiny or le to 350,000
		/// </summary>
		TinyLE350K,
		/// <summary>
		/// Tiny or le to 250,000
		/// </summary>
		TinyLE250K,

		// Members the application uses that had none here.
		Creek = 6,
		Ditch = 7,
		Lock = 8,
		Spring = 9,
		Stream = 10,
	}

	/// <summary>
	/// Describes the different types of road which can be included or excluded from the globe and map views.
	/// </summary>
	public enum RoadType : byte
	{
		/// <summary>
		/// Motorway.
		/// </summary>
		Motorway,
		/// <summary>
		/// Trunk road.
		/// </summary>
		Trunk,
		/// <summary>
		/// Primary road.
		/// </summary>
		Primary,
		/// <summary>
		/// Secondary road.
		/// </summary>
		Secondary,
		/// <summary>
		/// Major tunnel.
		/// </summary>
		Tunnel,
		/// <summary>
		/// Slip road.
		/// </summary>
		SlipRoad,
		/// <summary>
		/// Local road or alternative.
		/// </summary>
		Local,

		// Members the application uses that had none here.
		Arterial = 7,
		Boulevard = 8,
		EnvironmentallySignificantRoute = 9,
		Expressway = 10,
		Expressway_Multilane_UIA = 11,
		Expressway_Twinway_UIA = 12,
		Highway = 13,
		MPSTrack = 14,
		MainPedestrianPathway = 15,
		MajorArterial = 16,
		Road = 17,
		RoadTiny = 18,
		Type4 = 19,
	}

	/// <summary>
	/// Identifies the type of change to a route.
	/// </summary>
	public enum RouteChangeType
	{
		/// <summary>
		/// A fix has been moved.
		/// </summary>
		Geography,
		/// <summary>
		/// An weather condition has been specified or changed.
		/// </summary>
		Conditions,

		// Members the application uses that had none here.
		Attributes = 2,
		FlightLeg = 3,
		JourneyReplaced = 4,
		Update = 5,
	}

	/// <summary>
	/// Describes the accuracy of a runway in an airfield, heliport or seaplane base.
	/// </summary>
	public enum RunwayAccuracy : byte
	{
		/// <summary>
		/// Members take implicit values from their position, so inserting or reordering one
		/// renumbers all that follow, including any stored byte values.
		/// </summary>
		Unknown,
		Official,
		AerialSurvey,
		Reported,
	}

	/// <summary>
	/// Describes the different types of runway surface.
	/// </summary>
	public enum RunwaySurfaceType : byte
	{
		/// <summary>
		/// Concrete.
		/// </summary>
		Concrete,
		/// <summary>
		/// Asphalt.
		/// </summary>
		Asphalt,
		/// <summary>
		/// Gravel/coral/pebbles/humus.
		/// </summary>
		Gravel,
		/// <summary>
		/// Water.
		/// </summary>
		Water,
		/// <summary>
		/// Grass.
		/// </summary>
		Grass,
		/// <summary>
		/// Ice.
		/// </summary>
		Ice,
		/// <summary>
		/// Metal.
		/// </summary>
		Metal,
		/// <summary>
		/// Sand.
		/// </summary>
		Sand,
		/// <summary>
		/// Unknown.
		/// </summary>
		Unknown,
		/// <summary>
		/// Snow.
		/// </summary>
		Snow,
		/// <summary>
		/// Hard-packed earth.
		/// </summary>
		Earth,
		/// <summary>
		/// Mixed surface.
		/// </summary>
		Mixed,

		// Members the application uses that had none here.
		Paved = 12,
		Undefined = 13,
	}

	/// <summary>
	/// Describes the different types of scenery label.
	/// </summary>
	public enum SceneryLabelType : byte
	{
		/// <summary>
		/// Landscape label 1.
		/// </summary>
		Landscape1,
		/// <summary>
		/// Landscape label 2.
		/// </summary>
		Landscape2,
		/// <summary>
		/// Landscape label 3.
		/// </summary>
		Landscape3,
		/// <summary>
		/// Landscape label 4.
		/// </summary>
		Landscape4,
		/// <summary>
		/// Landscape label 5.
		/// </summary>
		Landscape5,
		/// <summary>
		/// Landscape label 6.
		/// </summary>
		Landscape6,
		/// <summary>
		/// Waterscape label 1.
		/// </summary>
		Waterscape1,
		/// <summary>
		/// Waterscape label 2.
		/// </summary>
		Waterscape2,
		/// <summary>
		/// Waterscape label 3.
		/// </summary>
		Waterscape3,
		/// <summary>
		/// Waterscape label 4.
		/// </summary>
		Waterscape4,
		/// <summary>
		/// Waterscape label 5.
		/// </summary>
		Waterscape5,
		/// <summary>
		/// Waterscape label 6.
		/// </summary>
		Waterscape6,
		/// <summary>
		/// River label type 1.
		/// </summary>
		River1,
		/// <summary>
		/// River label type 2.
		/// </summary>
		River2,
		/// <summary>
		/// River label type 3.
		/// </summary>
		River3,
		/// <summary>
		/// Mountain summit.
		/// </summary>
		MountainSummit,
		/// <summary>
		/// Country.
		/// </summary>
		Country,

		// Members the application uses that had none here.
		AreaLabel0 = 17,
		AreaLabel5 = 18,
		Blue1 = 19,
		Blue6 = 20,
		Blue7 = 21,
		Blue9 = 22,
		BoundaryLine = 23,
		GlidingSectorCentreLine = 24,
		GlidingSectorGliderLaunch = 25,
		GlidingSectorLaunchSpot = 26,
		Hydro = 27,
		LgslGR2 = 28,
		Lights = 29,
		MilitaryTrainingArea = 30,
		TPI = 31,
	}

	/// <summary>
	/// Parameterless callback with no return value.
	/// </summary>
	public delegate void SkyDemonAction();

	/// <summary>
	/// Specifies speed units.
	/// </summary>
	public enum SpeedType
	{
		/// <summary>
		/// Knots (nautical miles per hour).
		/// </summary>
		Knots,
		/// <summary>
		/// Statute miles per hour.
		/// </summary>
		MilesPerHour,
		/// <summary>
		/// Kilometres per hour.
		/// </summary>
		KilometresPerHour,

		// Members the application uses that had none here.
		UKMph = 3,
	}

	/// <summary>
	/// Describes the different types of spot elevation.
	/// </summary>
	public enum SpotElevationType : byte
	{
		/// <summary>
		/// Elevation was measured on the ground.
		/// </summary>
		Surveyed,
		/// <summary>
		/// Elevation was derived from height above sea level data.
		/// </summary>
		Derived,
	}

#if false // second copies: 003_GarvelixAviation declares TerrainClipping (NotamEnums.cs) and its copy is built
	/// <summary>
	/// Describes the different types of clipping used by stereoscopic terrain patches in the globe and map views.
	/// </summary>
	public enum TerrainClipping : byte
	{
		/// <summary>
		/// Clip in the locak view only.
		/// </summary>
		LocalViewOnly,
		/// <summary>
		/// Clip in the world view only.
		/// </summary>
		WorldViewOnly,
		/// <summary>
		/// Clip in both local and world views.
		/// </summary>
		AllViews,
	}
#endif

	/// <summary>
	/// Describes standard times which may be associated with files.
	/// </summary>
	public enum TimeReferenceSystem
	{
		/// <summary>
		/// UTC time.
		/// </summary>
		UTC,
		/// <summary>
		/// UTC time with D-code parenthetical offset.
		/// </summary>
		UTCW,
	}

	/// <summary>
	/// Determines the method of determining dates in a daylight saving time system.
	/// </summary>
	public enum TimesheetDateType
	{
		/// <summary>
		/// Dates are specified explicitly.
		/// </summary>
		Explicit,
		/// <summary>
		/// Daylight saving time starts on the last Sunday of March.
		/// </summary>
		StartOfDaylightSavings,
		/// <summary>
		/// Daylight saving time ends on the last Sunday of October.
		/// </summary>
		EndOfDaylightSavings,
	}

	/// <summary>
	/// Determines the method of determining times in a daylight saving time system.
	/// </summary>
	public enum TimesheetTimeType
	{
		/// <summary>
		/// Times are specified explicitly.
		/// </summary>
		Explicit,
		/// <summary>
		/// Times are relative to the time of sunrise.
		/// </summary>
		RelativeToSunrise,
		/// <summary>
		/// Times are relative to the time of sunset.
		/// </summary>
		RelativeToSunset,
	}

	/// <summary>
	/// Describes the importance of towns shown on the map.
	/// </summary>
	public enum TownImportance : byte
	{
		/// <summary>
		/// Display the town at or below 2,000,000.
		/// </summary>
		ShowBelow2Mil = 1,
		/// <summary>
		/// Display the town at or below 1,000,000.
		/// </summary>
		ShowBelow1Mil = ShowBelow2Mil + 1,
		/// <summary>
		/// Display the town at or below 750,000.
		/// </summary>
		ShowBelow750k = ShowBelow1Mil + 1,
		/// <summary>
		/// Display the town at or below 500,000.
		/// </summary>
		ShowBelow500k = ShowBelow750k + 1,
		/// <summary>
		/// Display the town at or below 350,000.
		/// </summary>
		ShowBelow350k = ShowBelow500k + 1,
		/// <summary>
		/// Display the town at or below 250,000.
		/// </summary>
		ShowBelow250k = ShowBelow350k + 1,
		/// <summary>
		/// Display the town at or below 100,000.
		/// </summary>
		ShowBelow100k = ShowBelow250k + 1,

		// Members the application uses that had none here.
		Capital = 8,
		Large = 9,
		Major = 10,
		MajorVillage = 11,
		Minor = 12,
		Regional = 13,
		Town = 14,
		TownCrossroads = 15,
		Village = 16,
	}

	/// <summary>
	/// Describes types of tunnel entrance.
	/// </summary>
	public enum TunnelEntranceType : byte
	{
		/// <summary>
		/// Railway tunnel entrance.
		/// </summary>
		Railway,
		/// <summary>
		/// Road tunnel entrance.
		/// </summary>
		Road,

		// Members the application uses that had none here.
		Main = 2,
	}

	/// <summary>
	/// Symbols which can be used in user waypoints.
	/// </summary>
	public enum UserWaypointSymbol
	{
		/// <summary>
		/// Values come from declaration order, so new symbols belong at the end to keep existing
		/// values for saved waypoints stable.
		/// </summary>
		Circle,
		Square,
		Diamond,

		/// <summary>
		/// Crosses follow the three outline shapes, so the cross values start at 3.
		/// </summary>
		CrossHorizontal,
		CrossDiagonal,

		/// <summary>
		/// Dots run in the same colour order as the flags below, so a colour sits at the same
		/// offset within each group.
		/// </summary>
		BlueDot,
		RedDot,
		GreenDot,
		WhiteDot,
		YellowDot,
		PurpleDot,
		OrangeDot,

		/// <summary>
		/// Flags repeat the dot colour order, so a flag is its matching dot plus 7.
		/// </summary>
		BlueFlag,
		RedFlag,
		GreenFlag,
		WhiteFlag,
		YellowFlag,
		PurpleFlag,
		OrangeFlag,

		// Members the application uses that had none here.
		Bank = 19,
		BlueFlagOutline = 20,
		Cone = 21,
		Dot = 22,
		GreenFlagOutline = 23,
		OrangeFlagOutline = 24,
		PinkDot = 25,
		PinkFlagOutline = 26,
		Pole = 27,
		Priority = 28,
		RedCrossInCircle = 29,
		RedCrossInCircleOutline = 30,
		RedCrossInSquare = 31,
		RedDiamondOutline = 32,
		RedFlagOutline = 33,
		RedSquareOutline = 34,
		View = 35,
		WhiteFlagOutline = 36,
		YellowFlagOutline = 37,
		White2Arrows = 38,
	}

	/// <summary>
	/// Determines the units of vertical distance.
	/// </summary>
	public enum VerticalDistanceType
	{
		/// <summary>
		/// Feet.
		/// </summary>
		Feet,
		/// <summary>
		/// Metres.
		/// </summary>
		Metres,
	}

	/// <summary>
	/// Describes vertical navigation labels.
	/// </summary>
	public enum VerticalNavigationLabelType
	{
		/// <summary>
		/// No vertical navigation label.
		/// </summary>
		None,
		/// <summary>
		/// Top of climb.
		/// </summary>
		TopOfClimb,
		/// <summary>
		/// Top of descent
		/// </summary>
		TopOfDescent,
		/// <summary>
		/// Bottom of climb
		/// </summary>
		BottomOfClimb,
		/// <summary>
		/// Bottom of descent
		/// </summary>
		BottomOfDescent
	}

	/// <summary>
	/// Determines the units of visibility.
	/// </summary>
	public enum VisibilityType
	{
		/// <summary>
		/// Metres.
		/// </summary>
		Metres,
		/// <summary>
		/// Statute miles.
		/// </summary>
		StatuteMiles,

		// Members the application uses that had none here.
		RunwayVisualRangeMiles = 2,
	}

	/// <summary>
	/// Describes the category of wake turbulence for aircraft and pilots.
	/// </summary>
	public enum WakeTurbulenceCategory
	{
		/// <summary>
		/// Light (7,000kg or less).
		/// </summary>
		Light,
		/// <summary>
		/// Medium (between 7,000kg and 136,000kg).
		/// </summary>
		Medium,
		/// <summary>
		/// Heavy (136,000kg and above).
		/// </summary>
		Heavy,
		/// <summary>
		/// "Jumbo".
		/// </summary>
		Jumbo,

		// Members the application uses that had none here.
		Unspecified = 4,
	}

	/// <summary>
	/// Enumerates the type of a waypoint.
	/// </summary>
	[Flags()]
	public enum WaypointFlags : byte
	{
		/// <summary>
		/// No special attributes.
		/// </summary>
		None = 0,
		/// <summary>
		/// Mandatory; departure from the fix must be direct.
		/// </summary>
		Mandatory = 1,
	}

	/// <summary>
	/// Weight and balance standard.
	/// </summary>
	public enum WeightBalanceType
	{
		/// <summary>
		/// Simple (arm/weight lookup).
		/// </summary>
		Simple,
		/// <summary>
		/// Standard (moment weight station).
		/// </summary>
		Standard,
		/// <summary>
		/// Helicopter (BHB).
		/// </summary>
		Helicopter,
	}
}
