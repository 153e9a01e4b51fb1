namespace Garvelix.Aviation.Weather.Forecasts
{
	/// <summary>
	/// Types of model epoch files.
	/// </summary>
	public enum ModelEpochFileType
	{
		/// <summary>
		/// Wind forecast record.
		/// </summary>
		Wind,
	}

	/// <summary>
	/// Enumeration of known PredictWind channel types.
	/// </summary>
	public enum WeatherChannelType : byte
	{
		/// <summary>
		/// Visibility in metres.
		/// </summary>
		VisibilityMetres,
		/// <summary>
		/// Ceiling in feet above ground level.
		/// </summary>
		CeilingFeetAgl,
		/// <summary>
		/// Cloud tops in feet above mean sea level.
		/// </summary>
		CloudTopsFeetAmsl,
		/// <summary>
		/// Wind direction in true degrees.
		/// </summary>
		WindDirection,
		/// <summary>
		/// Wind speed in knots.
		/// </summary>
		WindSpeed,
		/// <summary>
		/// Height in feet amsl of the 0C isotherm.
		/// </summary>
		HeightZeroDegreeIsotherm,
	}
}
