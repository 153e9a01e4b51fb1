using System;
using System.Collections.Generic;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// The pilot's weather minima and the weather layers shown on the map. The minima grade
	/// reports: a ceiling (lowest broken or overcast base, or vertical visibility) and a
	/// visibility at or above the good values are good, at or above the marginal values
	/// marginal, and below them bad; significant weather or cumulonimbus makes a report bad. A
	/// report is graded by its worst part.
	/// </summary>
	public class WeatherWarningOptions : BufferedOptions
	{
		private CompositeWeatherType compositeType = CompositeWeatherType.None;
		private bool showWind = true;
		private bool showRainfall = true;
		private bool showUatRainfall = true;
		private bool showTafMetar = true;
		private bool showGafor = true;
		private TafMetarSortType sortType = TafMetarSortType.DistanceAlongRoute;
		private float goodHorizontalVisibility = 8000;
		private float marginalHorizontalVisibility = 3000;
		private int goodOvercastBrokenCloudBase = 1500;
		private int marginalOvercastBrokenCloudBase = 800;
		private int goodCloudTops = 8000;
		private DateTime lastShownCompositeIntroduction = DateTime.MinValue;
		private bool decode = true;

		#region Settings

		public CompositeWeatherType CompositeType
		{
			get { return compositeType; }
			set { if (value != compositeType) { compositeType = value; NotifyPropertyChanged(); } }
		}

		public bool ShowWind
		{
			get { return showWind; }
			set { if (value != showWind) { showWind = value; NotifyPropertyChanged(); } }
		}

		public bool ShowRainfall
		{
			get { return showRainfall; }
			set { if (value != showRainfall) { showRainfall = value; NotifyPropertyChanged(); } }
		}

		public bool ShowUatRainfall
		{
			get { return showUatRainfall; }
			set { if (value != showUatRainfall) { showUatRainfall = value; NotifyPropertyChanged(); } }
		}

		public bool ShowTafMetar
		{
			get { return showTafMetar; }
			set { if (value != showTafMetar) { showTafMetar = value; NotifyPropertyChanged(); } }
		}

		public bool ShowGafor
		{
			get { return showGafor; }
			set { if (value != showGafor) { showGafor = value; NotifyPropertyChanged(); } }
		}

		public TafMetarSortType SortType
		{
			get { return sortType; }
			set { if (value != sortType) { sortType = value; NotifyPropertyChanged(); } }
		}

		/// <summary>
		/// Metres.
		/// </summary>
		public float GoodHorizontalVisibility
		{
			get { return goodHorizontalVisibility; }
			set { if (value != goodHorizontalVisibility) { goodHorizontalVisibility = value; NotifyPropertyChanged(); } }
		}

		/// <summary>
		/// Metres.
		/// </summary>
		public float MarginalHorizontalVisibility
		{
			get { return marginalHorizontalVisibility; }
			set { if (value != marginalHorizontalVisibility) { marginalHorizontalVisibility = value; NotifyPropertyChanged(); } }
		}

		/// <summary>
		/// Feet above the aerodrome.
		/// </summary>
		public int GoodOvercastBrokenCloudBase
		{
			get { return goodOvercastBrokenCloudBase; }
			set { if (value != goodOvercastBrokenCloudBase) { goodOvercastBrokenCloudBase = value; NotifyPropertyChanged(); } }
		}

		/// <summary>
		/// Feet above the aerodrome.
		/// </summary>
		public int MarginalOvercastBrokenCloudBase
		{
			get { return marginalOvercastBrokenCloudBase; }
			set { if (value != marginalOvercastBrokenCloudBase) { marginalOvercastBrokenCloudBase = value; NotifyPropertyChanged(); } }
		}

		/// <summary>
		/// The highest cloud tops, in feet, that the pilot will fly above.
		/// </summary>
		public int GoodCloudTops
		{
			get { return goodCloudTops; }
			set { if (value != goodCloudTops) { goodCloudTops = value; NotifyPropertyChanged(); } }
		}

		public DateTime LastShownCompositeIntroduction
		{
			get { return lastShownCompositeIntroduction; }
			set { if (value != lastShownCompositeIntroduction) { lastShownCompositeIntroduction = value; NotifyPropertyChanged(); } }
		}

		/// <summary>
		/// Show reports decoded into plain language rather than as raw text.
		/// </summary>
		public bool Decode
		{
			get { return decode; }
			set { if (value != decode) { decode = value; NotifyPropertyChanged(); } }
		}

		#endregion

		#region Grading

		/// <summary>
		/// Thunderstorms, funnel cloud, squalls, hail, freezing or heavy precipitation, fog, snow,
		/// volcanic ash and sand or dust storms are bad; other precipitation, mist, haze, smoke
		/// and dust are marginal; light drizzle and anything only in the vicinity or recent is
		/// good.
		/// </summary>
		public static VfrConditionsType GetWeatherConditions(WeatherInformation weather)
		{
			if (weather.Recent)
				return VfrConditionsType.Good;

			switch (weather.Type)
			{
				case WeatherType.Thunderstorm:
				case WeatherType.FunnelCloud:
				case WeatherType.Squalls:
				case WeatherType.VolcanicAsh:
				case WeatherType.Sandstorm:
				case WeatherType.Duststorm:
					return VfrConditionsType.Bad;
			}

			if (weather.Vicinity)
				return VfrConditionsType.Good;

			if (weather.Variant == WeatherVariant.Supercooled || weather.Variant == WeatherVariant.Thunderstorm)
				return VfrConditionsType.Bad;

			switch (weather.Type)
			{
				case WeatherType.Hail:
				case WeatherType.SmallHail:
				case WeatherType.IcePellets:
				case WeatherType.Fog:
				case WeatherType.Snow:
				case WeatherType.SnowGrains:
				case WeatherType.SnowShowersSnow:
					return VfrConditionsType.Bad;
				case WeatherType.Drizzle:
					return weather.Strength == WeatherStrength.Light ? VfrConditionsType.Good : VfrConditionsType.Marginal;
				case WeatherType.Rain:
				case WeatherType.Showers:
				case WeatherType.Precipitation:
				case WeatherType.UnknownPrecipitation:
					return weather.Strength == WeatherStrength.Heavy ? VfrConditionsType.Bad : VfrConditionsType.Marginal;
				case WeatherType.Mist:
				case WeatherType.Haze:
				case WeatherType.Smoke:
				case WeatherType.WidespreadDust:
				case WeatherType.Sand:
				case WeatherType.DuneSand:
				case WeatherType.SandBlowing:
				case WeatherType.DustDevil:
					return VfrConditionsType.Marginal;
				default:
					return VfrConditionsType.Good;
			}
		}

		/// <summary>
		/// Cumulonimbus and towering cumulus are bad at any height. A broken or overcast layer is
		/// graded by its base against the ceiling minima; few and scattered layers are good. A
		/// layer with no reported base is unknown.
		/// </summary>
		public static VfrConditionsType GetCloudLayerConditions(WeatherWarningOptions options, CloudInformation cloud)
		{
			if (cloud.Type == CloudType.Cumulonimbus || cloud.Type == CloudType.ToweringCumulus)
				return VfrConditionsType.Bad;
			if (cloud.Coverage != CloudCoverage.Broken && cloud.Coverage != CloudCoverage.Overcast)
				return VfrConditionsType.Good;
			if (!cloud.HasBottom)
				return VfrConditionsType.Unknown;
			return GetCeilingConditions(options, cloud.Bottom);
		}

		public static bool IsBadCloud(WeatherWarningOptions options, CloudInformation cloud)
		{
			return GetCloudLayerConditions(options, cloud) == VfrConditionsType.Bad;
		}

		/// <summary>
		/// Grades the temperature and dewpoint spread, which warns of fog and carburettor icing: 1
		/// degree or less is bad, 3 degrees or less marginal. With no dewpoint there is nothing to
		/// grade and the result is good.
		/// </summary>
		public static VfrConditionsType GetTemperatureConditions(WeatherWarningOptions options, TemperatureInformation temperature)
		{
			VfrConditionsType conditions = GetTemperatureConditionsWithUnknown(options, temperature);
			return conditions == VfrConditionsType.Unknown ? VfrConditionsType.Good : conditions;
		}

		public static VfrConditionsType GetTemperatureConditionsWithUnknown(WeatherWarningOptions options, TemperatureInformation temperature)
		{
			if (temperature == null || !temperature.HasDewpoint)
				return VfrConditionsType.Unknown;
			int spread = temperature.Temperature - temperature.Dewpoint;
			if (spread <= 1)
				return VfrConditionsType.Bad;
			if (spread <= 3)
				return VfrConditionsType.Marginal;
			return VfrConditionsType.Good;
		}

		/// <summary>
		/// CAVOK is good whatever the visibility; no visibility is unknown.
		/// </summary>
		public static VfrConditionsType GetVisibilityConditionsWithUnknown(WeatherWarningOptions options, VisibilityInformation visibility, CloudCoverageDescription cloudCoverage)
		{
			if (cloudCoverage == CloudCoverageDescription.Cavok)
				return VfrConditionsType.Good;
			if (visibility == null)
				return VfrConditionsType.Unknown;
			return GetVisibilityConditions(options, visibility.Value);
		}

		public static VfrConditionsType GetVfrConditions(Metar metar, WeatherWarningOptions options)
		{
			VfrConditionsType conditions = GetVfrConditionsWithUnknown(metar, options);
			return conditions == VfrConditionsType.Unknown ? VfrConditionsType.Good : conditions;
		}

		/// <summary>
		/// Unknown when there is no METAR, or it reports neither a visibility nor CAVOK.
		/// </summary>
		public static VfrConditionsType GetVfrConditionsWithUnknown(Metar metar, WeatherWarningOptions options)
		{
			if (metar == null)
				return VfrConditionsType.Unknown;
			MetarDecode decode = metar.Decode;
			return GetReportConditions(options, decode.PrevailingVisibility, decode.CloudCoverage, decode.CloudLayers, decode.VerticalVisibility, decode.Weather, true);
		}

		public static VfrConditionsType GetVfrConditions(Taf taf, WeatherWarningOptions options)
		{
			VfrConditionsType conditions = GetVfrConditionsForMainTafPartWithUnknown(taf, options);
			return conditions == VfrConditionsType.Unknown ? VfrConditionsType.Good : conditions;
		}

		/// <summary>
		/// Grades the TAF's main forecast, the conditions that hold from its start unless a change
		/// group says otherwise.
		/// </summary>
		public static VfrConditionsType GetVfrConditionsForMainTafPartWithUnknown(Taf taf, WeatherWarningOptions options)
		{
			if (taf == null)
				return VfrConditionsType.Unknown;
			return GetTafPartConditions(options, taf.Decode);
		}

		/// <summary>
		/// Grades the TAF at a time: the forecast part in force then, made worse by any temporary
		/// or probable change at that time. Unknown outside the TAF's period.
		/// </summary>
		public static VfrConditionsType GetVfrConditionsWithUnknown(Taf taf, DateTime time, WeatherWarningOptions options)
		{
			if (taf == null)
				return VfrConditionsType.Unknown;
			List<TafPart> temporaryConditions;
			TafPart part = taf.Decode.GetPart(time, out temporaryConditions);
			if (part == null)
				return VfrConditionsType.Unknown;

			VfrConditionsType conditions = GetTafPartConditions(options, part);
			if (temporaryConditions != null)
			{
				foreach (TafPart temporary in temporaryConditions)
					conditions = Worst(conditions, GetReportConditions(options, temporary.PrevailingVisibility, temporary.CloudCoverage, temporary.CloudLayers, temporary.VerticalVisibility, temporary.Weather, false));
			}
			return conditions;
		}

		private static VfrConditionsType GetTafPartConditions(WeatherWarningOptions options, TafPart part)
		{
			return GetReportConditions(options, part.PrevailingVisibility, part.CloudCoverage, part.CloudLayers, part.VerticalVisibility, part.Weather, true);
		}

		/// <summary>
		/// The worst of the visibility, the ceiling and the weather. A full report with neither a
		/// visibility nor CAVOK cannot be graded and is unknown; a TAF change group gives only
		/// what changes, so each part it gives is graded.
		/// </summary>
		private static VfrConditionsType GetReportConditions(WeatherWarningOptions options, VisibilityInformation visibility, CloudCoverageDescription cloudCoverage,
			ICollection<CloudInformation> cloudLayers, VerticalVisibility verticalVisibility, ICollection<WeatherInformation> weather, bool fullReport)
		{
			VfrConditionsType conditions = GetVisibilityConditionsWithUnknown(options, visibility, cloudCoverage);
			if (conditions == VfrConditionsType.Unknown && fullReport)
				return VfrConditionsType.Unknown;

			// A reported vertical visibility means an obscured sky; it is the ceiling.
			if (verticalVisibility != null && verticalVisibility.VisibilityHundredsOfFeet >= 0)
				conditions = Worst(conditions, GetCeilingConditions(options, verticalVisibility.VisibilityHundredsOfFeet * 100));

			if (cloudLayers != null)
			{
				foreach (CloudInformation cloud in cloudLayers)
				{
					if (cloud != null)
						conditions = Worst(conditions, GetCloudLayerConditions(options, cloud));
				}
			}

			if (weather != null)
			{
				foreach (WeatherInformation item in weather)
					conditions = Worst(conditions, GetWeatherConditions(item));
			}

			return conditions;
		}

		/// <summary>
		/// A reported 9999 means 10 km or more, so it meets a 10 km minimum.
		/// </summary>
		private static VfrConditionsType GetVisibilityConditions(WeatherWarningOptions options, float metres)
		{
			if (metres == 9999)
				metres = 10000;
			if (metres >= options.GoodHorizontalVisibility)
				return VfrConditionsType.Good;
			if (metres >= options.MarginalHorizontalVisibility)
				return VfrConditionsType.Marginal;
			return VfrConditionsType.Bad;
		}

		private static VfrConditionsType GetCeilingConditions(WeatherWarningOptions options, int feet)
		{
			if (feet >= options.GoodOvercastBrokenCloudBase)
				return VfrConditionsType.Good;
			if (feet >= options.MarginalOvercastBrokenCloudBase)
				return VfrConditionsType.Marginal;
			return VfrConditionsType.Bad;
		}

		/// <summary>
		/// Unknown parts do not make a known grade better or worse.
		/// </summary>
		private static VfrConditionsType Worst(VfrConditionsType a, VfrConditionsType b)
		{
			if (a == VfrConditionsType.Unknown)
				return b;
			if (b == VfrConditionsType.Unknown)
				return a;
			return (VfrConditionsType)Math.Max((int)a, (int)b);
		}

		#endregion
	}
}
