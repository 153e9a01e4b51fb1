using System;
using System.Collections.Generic;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Describes a condition that is valid for a specific time period.
	/// </summary>
	public class TafPart
	{
		/// <summary>
		/// One forecast period with its decoded groups; the main part also holds the bulletin's
		/// validity.
		/// </summary>
		private TafPartType type;

		private List<CloudInformation> cloudLayers;
		private List<WeatherInformation> weatherInformation;
		private VisibilityInformation prevailingVisibility;
		private List<VisibilityInformation> visibilityInformation;
		private List<IcingLayer> icingLayers;
		private VerticalVisibility verticalVisibility;

		private WindInformation wind;

		private CloudCoverageDescription cloudCoverage;
		private bool noSignificantWeather;

		/// <summary>
		/// MinValue marks a period not set by the bulletin.
		/// </summary>
		private DateTime fromDate = DateTime.MinValue;
		private DateTime toDate = DateTime.MinValue;
		private int probability = 100;
		/// <summary>
		/// NaN means no pressure group was decoded.
		/// </summary>
		private float pressure = float.NaN;

		internal TafPart(TafPartType type)
		{
			this.type = type;
			cloudLayers = new List<CloudInformation>();
			icingLayers = new List<IcingLayer>();
			weatherInformation = new List<WeatherInformation>();
			visibilityInformation = new List<VisibilityInformation>();
		}

		/// <summary>
		/// Gets a value indicating whether weather conditions with significance to aviation are not anticipated in the airport vicinity during the period of the forecast. If True, the body of thie condition is restricted to clouds and visibility.
		/// </summary>
		public bool NoSignificantWeather
		{
			get { return noSignificantWeather; }
			internal set { noSignificantWeather = value; }
		}

		/// <summary>
		/// Gets the visibility of the vertical sky in hundreds of feet and whether it is culmulonimbus or not.
		/// </summary>
		public VerticalVisibility VerticalVisibility
		{
			get { return verticalVisibility; }
			internal set { verticalVisibility = value; }
		}

		/// <summary>
		/// Gets the temperature information, if the current report type includes this class, or a null reference if it does not.
		/// </summary>
		public TemperatureInformation TemperatureInformation
		{
			// Always null; this part type never carries temperature.
			get { return null; }
		}

		/// <summary>
		/// Gets the cloud coverage and related information for the specific time.
		/// </summary>
		public CloudCoverageDescription CloudCoverage
		{
			get { return cloudCoverage; }
			internal set { cloudCoverage = value; }
		}

		/// <summary>
		/// Gets the reference pressure, in millibars.
		/// </summary>
		public float Pressure
		{
			get { return pressure; }
			internal set { pressure = value; }
		}

		/// <summary>
		/// Gets the wind information contained in the report, or a null reference if the report does not contain
		/// wind information.
		/// </summary>
		public WindInformation Wind
		{
			get { return wind; }
			internal set { wind = value; }
		}

		/// <summary>
		/// Gets a collection of characterizations of the layers covered by icing. If <c>null</c> is returned,
		/// no layers covered by icing described. If an empty collection is returned, the report has a malformed
		/// icing layer entry.
		/// </summary>
		public ICollection<IcingLayer> IcingLayers
		{
			// Never null; the list is created with the part and is empty when no icing group
			// occurs.
			get { return icingLayers; }
		}

		/// <summary>
		/// Gets the successive cloud layers, each a cloud group in the report.
		/// </summary>
		public ICollection<CloudInformation> CloudLayers
		{
			get { return cloudLayers; }
		}

		/// <summary>
		/// Gets the successive weather information, each a weather group in the report.
		/// </summary>
		public ICollection<WeatherInformation> Weather
		{
			get { return weatherInformation; }
		}

		/// <summary>
		/// Gets the prevailing visibility on the airport.
		/// </summary>
		public VisibilityInformation PrevailingVisibility
		{
			get { return prevailingVisibility; }
			internal set { prevailingVisibility = value; }
		}

		/// <summary>
		/// Gets the various visibility conditions, including, e.g., the prevailing visibility, at all
		/// locations around the airport.
		/// </summary>
		public List<VisibilityInformation> Visibility
		{
			get { return visibilityInformation; }
		}

		/// <summary>
		/// Gets the starting time of the time period for which this forecast is valid.
		/// </summary>
		public DateTime FromDate
		{
			get { return fromDate; }
			// Setting an Unspecified DateTime throws InvalidOperationException.
			internal set
			{
				// Unspecified kinds are rejected so every stored period has an explicit kind,
				// which the parser sets to UTC.
				if (value.Kind == DateTimeKind.Unspecified)
					throw new InvalidOperationException();
				fromDate = value;
			}
		}

		/// <summary>
		/// Gets the end time of the time period for which this forecast is valid.
		/// </summary>
		public DateTime ToDate
		{
			get { return toDate; }
			internal set
			{
				if (value.Kind == DateTimeKind.Unspecified)
					throw new InvalidOperationException();
				toDate = value;
			}
		}

		/// <summary>
		/// Gets the expected probability of the conditions defined in this forecast. Values range between 0 (no probability) and 100 (certain).
		/// </summary>
		public int Probability
		{
			get { return probability; }
			internal set { probability = value; }
		}

		/// <summary>
		/// Gets the type of condition described by this object.
		/// </summary>
		public TafPartType Type
		{
			get { return type; }
		}
	}
}
