using System;
using System.ComponentModel;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Cloud coverage codes.
	/// </summary>
	public enum CloudCoverage
	{
		/// <summary>
		/// FEW (1 - 2 oktas).
		/// </summary>
		Few,
		/// <summary>
		/// SCATTERED (3 - 4 oktas).
		/// </summary>
		Scattered,
		/// <summary>
		/// Broken (5 - 7 oktas).
		/// </summary>
		Broken,
		/// <summary>
		/// Overcast (8 oktas).
		/// </summary>
		Overcast,

		// Members the application uses that had none here.
		Clear = 4,
		Sparse = 5,
	}

	/// <summary>
	/// Common modifiers.
	/// </summary>
	[Flags]
	public enum CloudCoverageDescription
	{
		/// <summary>
		/// Nothing.
		/// </summary>
		Absent = 0,
		/// <summary>
		/// Cloud-and-visibility OK with no weather to be reported at aerodrome or in its vicinity.
		/// </summary>
		Cavok = 1,
		/// <summary>
		/// No significant cloud with no weather to be reported at aerodrome or in its vicinity.
		/// </summary>
		NoSignificantCloud = 2,
		/// <summary>
		/// No cloud and no weather to be reported at aerodrome or in its vicinity.
		/// </summary>
		SkyClear = 8,

		// Members the application uses that had none here.
		NotAvailable = 4,
	}

	/// <summary>
	/// Enumeration of cloud types.
	/// </summary>
	public enum CloudType
	{
		/// <summary>
		/// Unspecified cloud type.
		/// </summary>
		Unknown,

		// Cumulus family.

		/// <summary>
		/// Cumulus.
		/// </summary>
		Cumulus,
		/// <summary>
		/// Towering cumulus.
		/// </summary>
		ToweringCumulus,

		/// <summary>
		/// Altocumulus.
		/// </summary>
		Altocumulus,

		// Cumulonimbus family.

		/// <summary>
		/// Cumulonimbus.
		/// </summary>
		Cumulonimbus,

		// Cirrus family.

		/// <summary>
		/// Cirrus.
		/// </summary>
		Cirrus,

		/// <summary>
		/// Stratocumulus.
		/// </summary>
		Stratocumulus,
	}

	/// <summary>
	/// Describes points of the horizon.
	/// </summary>
	public enum CompassPoint
	{
		/// <summary>
		/// Members run clockwise from North in 45 degree steps, so value times 45 gives the
		/// bearing; for example SouthWest is 5, and 5 × 45 = 225.
		/// </summary>
		North,
		NorthEast,
		East,
		SouthEast,
		South,
		SouthWest,
		West,
		NorthWest
	}

	/// <summary>
	/// Describes the weather conditions on an overseas route, according to GAFOR.
	/// </summary>
	public enum GaforRouteState : byte
	{
		/// <summary>
		/// Unknown is 0 and is the default for an unset value. The rest run from Closed to Clear in
		/// order of improving conditions, so comparisons by value follow that order.
		/// </summary>
		Unknown,
		Closed,
		Marginal,
		Difficult,
		Open,
		Clear,

		// Members the application uses that had none here.
		Low = 6,
		Medium = 7,
		Normal = 8,
	}

	/// <summary>
	/// Encodes FAA icing intensity values.
	/// </summary>
	public enum IcingIntensity
	{
		/// <summary>
		/// Description text is display text. Only the first three entries start with a capital
		/// letter.
		/// </summary>
		[Description("No icing")]
		None,
		[Description("Light icing")]
		Light,
		[Description("Light icing in cloud")]
		LightInCloud,
		[Description("Light icing in precipitation")]
		LightInPrecipitation,
		/// <summary>
		/// Each strength comes in three forms, plain, in cloud and in precipitation, always in that
		/// order.
		/// </summary>
		[Description("moderate icing")]
		Moderate,
		[Description("moderate icing in cloud")]
		ModerateInCloud,
		[Description("moderate icing in precipitation")]
		ModerateInPrecipitation,
		[Description("severe icing")]
		Severe,
		[Description("severe icing in cloud")]
		SevereInCloud,
		[Description("severe icing in precipitation")]
		SevereInPrecipitation,
	}

#if false // second copies: 003_GarvelixAviation declares MilitaryColorCode (Weather/MetarDecode.cs) and its copy is built
	/// <summary>
	/// Colour codes used for temporary military aerodromes.
	/// </summary>
	public enum MilitaryColorCode
	{
		/// <summary>
		/// NotSpecified is 0, so a default or unset value reads as no colour code.
		/// </summary>
		NotSpecified,
		Black,
		Blue,
		White,
		Green,
		Yellow,
		Amber,
		Red,
	}
#endif

	/// <summary>
	/// Describes the different kinds of runway surface braking action reports.
	/// </summary>
	public enum RunwaySurfaceBrakingConditionsType
	{
		/// <summary>
		/// Coefficient of friction given exactly.
		/// </summary>
		ExactFrictionCoefficient,
		/// <summary>
		/// Poor friction.
		/// </summary>
		Poor, 
		/// <summary>
		/// Medium to poor friction.
		/// </summary>
		MediumPoor,
		/// <summary>
		/// Medium friction.
		/// </summary>
		Medium,
		/// <summary>
		/// Medium to good friction.
		/// </summary>
		MediumGood,
		/// <summary>
		/// Good friction.
		/// </summary>
		Good,
		/// <summary>
		/// Braking action unreliable or not measurable.
		/// </summary>
		UnreliableOrNotMeasurable,
	}

	/// <summary>
	/// Describes the different bands of contamination extent in runway surface reports.
	/// </summary>
	public enum RunwaySurfaceContaminationExtent
	{
		/// <summary>
		/// Values are explicit and not contiguous (1, 2, 5, 9, 10), so they must not be used as
		/// array indices or as a count of bands.
		/// </summary>
		[Description("Less than 10% of runway")]
		PercentLess10 = 1,
		[Description("11% - 25% of runway")]
		Percent11to25 = 2,
		[Description("26% - 50% of runway")]
		Percent26to50 = 5,
		[Description("51% - 100% of runway")]
		Percent51to100 = 9,
		/// <summary>
		/// 10 marks a missing report. RunwaySurfaceDepositType uses the same value for NotReported.
		/// </summary>
		[Description("Not reported")]
		NotReported = 10,
	}

	/// <summary>
	/// Describes the different kinds of runway surface deposit depths.
	/// </summary>
	public enum RunwaySurfaceDepositDepthType
	{
		/// <summary>
		/// Depth is given as less than 1mm.
		/// </summary>
		LessThan1MM,
		/// <summary>
		/// Depth is specified with an exact value.
		/// </summary>
		ExactDepth,
		/// <summary>
		/// Runway not operational.
		/// </summary>
		NotOperational,
		/// <summary>
		/// Deposit is not significant, or not measurable above 1mm.
		/// </summary>
		NotSignificantOrMeasurable,
	}

	/// <summary>
	/// Describes the different runway surface deposit types.
	/// </summary>
	public enum RunwaySurfaceDepositType
	{
		/// <summary>
		/// Values are explicit, 0 to 9 by deposit and 10 for not reported. Keep them fixed when
		/// adding members.
		/// </summary>
		[Description("Clear and dry")]
		ClearAndDry = 0,
		/// <summary>
		/// This is the only member with no Description, so any display relying on that attribute
		/// needs another source of text for it.
		/// </summary>
		Damp = 1,
		[Description("Wet or water patches")]
		WetOrWaterPatches = 2,
		[Description("Rime or frost < 1mm")]
		RimeOrFrostSub1MM = 3,
		[Description("Dry snow")]
		DrySnow = 4,
		[Description("Wet snow")]
		WetSnow = 5,
		[Description("Slush")]
		Slush = 6,
		[Description("Ice")]
		Ice = 7,
		[Description("Compacted or rolled snow")]
		CompactedOrRolledSnow = 8,
		[Description("Frozen ruts or ridges")]
		FrozenRutsOrRidges = 9,
		[Description("Not reported")]
		NotReported = 10,
	}

	/// <summary>
	/// Describes the different trends for changes in runway visual range.
	/// </summary>
	public enum RunwayVisualRangeTendency
	{
		/// <summary>
		/// NoChange is 0, so an unset tendency reads as no change.
		/// </summary>
		NoChange,
		Down,
		Up,
	}

	/// <summary>
	/// Describes the form of a runway visual range value.
	/// </summary>
	public enum RunwayVisualRangeValueQuantifier
	{
		/// <summary>
		/// Value is less than this range.
		/// </summary>
		LessThan,
		/// <summary>
		/// Value is exactly this range.
		/// </summary>
		Exactly,
		/// <summary>
		/// Value is greater than this range.
		/// </summary>
		MoreThan,
	}

	/// <summary>
	/// Describes the different types of periods in a Terminal Area Forecast.
	/// </summary>
	public enum TafPartType
	{
		/// <summary>
		/// Main summary period.
		/// </summary>
		Main,

		/// <summary>
		/// Temporary period.
		/// </summary>
		Temporary,

		/// <summary>
		/// Becoming period.
		/// </summary>
		Becoming,
	}

	/// <summary>
	/// Describes the different intensity levels for weather.
	/// </summary>
	public enum WeatherStrength
	{
        /// <summary>
        /// Members are in order of increasing intensity, so value comparisons follow strength.
        /// </summary>
        Light,
        Moderate,
        Heavy,
	}

	/// <summary>
	/// Describes the different types of weather.
	/// </summary>
	public enum WeatherType
	{
		/// <summary>
		/// Members take their values from their position. Insert new types only at the end to keep
		/// the existing values.
		/// </summary>
		Drizzle,
        /// <summary>
        /// Rain.
        /// </summary>
		Rain,
        /// <summary>
        /// Snow.
        /// </summary>
		Snow,
        /// <summary>
        /// Hail.
        /// </summary>
		Hail,
		/// <summary>
		/// From here on, multi-word members carry a Description with the spaced name. Single-word
		/// names need none.
		/// </summary>
		Squalls,
		[Description("Small Hail")]
		SmallHail,
		[Description("Snow Grains")]
		SnowGrains,
		[Description("Diamond Dust")]
		DiamondDust,
        [Description("Ice Pellets")]
		IcePellets,
		Mist,
		Fog,
		Smoke,
		Haze,
		[Description("Volcanic Ash")]
		VolcanicAsh,
		[Description("Widespread Dust")]
		WidespreadDust,
		Sand,
		Sandstorm,
		Duststorm,
		[Description("Funnel Cloud")]
		FunnelCloud,
		/// <summary>
		/// Showers and Thunderstorm are members in their own right, alongside the precipitation
		/// types.
		/// </summary>
		Showers,
		Thunderstorm,
		[Description("Unknown Precipitation")]
		UnknownPrecipitation,
        [Description("Dust Devil")]
		DustDevil,

		// Members the application uses that had none here.
		DuneSand = 23,
		Precipitation = 24,
		SandBlowing = 25,
		SnowShowersSnow = 26,
	}

	/// <summary>
	/// Describes the different types of weather variants.
	/// </summary>
	public enum WeatherVariant
	{
		/// <summary>
		/// Normal is 0, so an unset variant means no qualifier applies.
		/// </summary>
		Normal,
		/// <summary>
		/// Shallow.
		/// </summary>
		Shallow,
		/// <summary>
		/// Patches.
		/// </summary>
		Patches,
		/// <summary>
		/// Drifting.
		/// </summary>
		Drifting,
		/// <summary>
		/// Blowing.
		/// </summary>
		Blowing,
		/// <summary>
		/// Supercooled.
		/// </summary>
		Supercooled,
		/// <summary>
		/// Partial covering aerodrome.
		/// </summary>
		PartialCoveringAerodrome,

		// Members the application uses that had none here.
		HeavyRain = 7,
		Showers = 8,
		Thunderstorm = 9,
	}

	/// <summary>
	/// Describes the different kinds of wind direction.
	/// </summary>
	public enum WindDirectionType
	{
		/// <summary>
		/// Specified as a variation outside a range.
		/// </summary>
		Specific,

		/// <summary>
		/// Described as too variable to be reported accurately.
		/// </summary>
		Variable,
	}
}
