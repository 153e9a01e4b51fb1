using System;
using System.Globalization;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// This singleton class provides options for the way that values should be formatted when being presented to the user.
	/// </summary>
	/// <remarks>
	/// The key requirement here is for the display code to not need to know about the underlying formats.  So by getting 
	/// the options out of a common class and allowing the user to reconfigure these options, we allow dynamic setting of 
	/// the various common units for display.
	/// </remarks>
	public class FormattingOptions
	{
		/// <summary>
		/// Default singleton instance.
		/// </summary>
		private static FormattingOptions _default;

		/// <summary>
		/// Distance measurement units.
		/// </summary>
		private DistanceType distanceType = DistanceType.NauticalMiles;
		/// <summary>
		/// Indicates the unit of speed.
		/// </summary>
		/// <remarks>
		/// If not set, uses the unit of distance.
		/// </remarks>
		private SpeedType speedType = (SpeedType)(-1);
		/// <summary>
		/// Determines the units for the measurement of length.
		/// </summary>
		private LengthType lengthType = LengthType.Metres;
		/// <summary>
		/// Determines the units for measurement of liquid volumes.
		/// </summary>
		private LiquidVolumeType liquidVolumeType = LiquidVolumeType.Litres;
		/// <summary>
		/// Determines the units for measurement of vertical distances.
		/// </summary>
		private VerticalDistanceType verticalDistanceType = VerticalDistanceType.Feet;
		/// <summary>
		/// Determines the type of mass to use in measurement.
		/// </summary>
		private MassType massType = MassType.Kilograms;
		/// <summary>
		/// Determines the type of position that will be used for presentation and entry.
		/// </summary>
		private PositionType positionType = PositionType.Dms;
		/// <summary>
		/// Selects the type of pressure to use.
		/// </summary>
		private PressureType pressureType = PressureType.Hpa;
		/// <summary>
		/// Controls the display of visibility.
		/// </summary>
		private VisibilityType visibilityType = VisibilityType.Metres;

		/// <summary>
		/// Indicates if we are displaying local time, or UTC.
		/// </summary>
		private bool showLocalTime = false;
		/// <summary>
		/// A custom string that determines formatting of dates, when not using a friendly format.
		/// </summary>
		/// <see cref="System.Globalization.DateTimeFormatInfo"/>
		private string customDateFormat = "dd MMM yyyy";

		/// <summary>
		/// Triggered when the options are changed.
		/// </summary>
		public event EventHandler OptionsChanged;

		/// <summary>
		/// Gets the default singleton instance.
		/// </summary>
		public static FormattingOptions Default
		{
			get
			{
				// The lazy creation has no lock, so two threads reading Default at once could each
				// create an instance and one set of listeners would be lost.
				if (_default == null)
					_default = new FormattingOptions();
				return _default;
			}
		}

		public FormattingOptions()
		{
			// The field already defaults to false and the setter returns early on an unchanged
			// value, so this never raises OptionsChanged.
			ShowLocalTime = false;
		}

		/// <summary>
		/// Formats a currency amount appropriately.
		/// </summary>
		/// <param name="value">The amount.</param>
		/// <returns>The formatted string.</returns>
		public string FormatCurrency(decimal value)
		{
			// The "c" format takes its symbol from the current culture, not from any currency
			// attached to the amount.
			return value.ToString("c");
		}

		/// <summary>
		/// The country code as provided by CurrentRegion, if known.
		/// </summary>
		public static string CountryCode
		{
			get
			{
				// RegionInfo.CurrentRegion is derived from the current culture, so this follows
				// whatever culture the thread runs under.
				if (RegionInfo.CurrentRegion != null)
					return RegionInfo.CurrentRegion.TwoLetterISORegionName;
				return null;
			}
		}

		/// <summary>
		/// Raises the OptionsChanged event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnOptionsChanged(EventArgs e)
		{
			if (this.OptionsChanged != null)
				this.OptionsChanged(this, e);
		}

		public string FormatWindVector(Velocity velocity)
		{
			// The direction is normalised before formatting and the speed goes through the user's
			// speed unit; for example 275 degrees at 12 knots with km/h selected gives "275/22".
			return BearingUtilities.Normalize(velocity.Direction).ToString("000") + "/" + ConvertSpeed(velocity.Speed).ToString("00");
		}

		/// <summary>
		/// Gets or sets the preferred method of position presentation.
		/// </summary>
		public PositionType PositionType
		{
			get { return positionType; }
			set
			{
				if (value == positionType)
					return;

				this.positionType = value;
				OnOptionsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Renders a position according to the user's preferred position format.
		/// </summary>
		/// <param name="position">The position to format.</param>
		/// <returns>The formatted string.</returns>
		public string FormatPosition(EarthPosition position)
		{
			switch (PositionType)
			{
				case PositionType.Dms:
					// Seconds shown with no decimals, while the Dm form keeps two decimal places
					// of minutes.
					return position.ToStringDms(CultureInfo.CurrentCulture, 0);
				case PositionType.Dm:
					return position.ToStringDm(CultureInfo.CurrentCulture, 2);
				case PositionType.Degrees:
					// The list separator of the culture goes between latitude and longitude, so
					// cultures that use a comma as the decimal mark get a separator that is not a
					// comma.
					return position.LatitudeInDegrees.ToString("f3", CultureInfo.CurrentCulture) + CultureInfo.CurrentCulture.TextInfo.ListSeparator + position.LongitudeInDegrees.ToString("f3", CultureInfo.CurrentCulture);
				default:
					// Any PositionType value outside the three handled here throws rather than
					// falling back to a default form.
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Gets or sets the desired pressure unit type.
		/// </summary>
		public PressureType PressureType
		{
			get { return pressureType; }
			set
			{
				if (value == pressureType)
					return;

				this.pressureType = value;
				OnOptionsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets a string describing the pressure units in current use.
		/// </summary>
		public string GetPressureUnits()
		{
			// Every value other than Inches is treated as hectopascals.
			if (pressureType == PressureType.Inches)
				return "Hg";
			return "hPa";
		}

		/// <summary>
		/// Renders a pressure using the currently active configuration.
		/// </summary>
		/// <param name="pressureHPa">The pressure in Hectopascals.</param>
		/// <returns>The display string.</returns>
		public string FormatPressure(float pressureHPa)
		{
			return FormatPressure(pressureHPa, true);
		}

		/// <summary>
		/// Renders a pressure using the currently active configuration.
		/// </summary>
		/// <param name="pressureHPa">The pressure in Hectopascals.</param>
		/// <param name="units">Indicates whether the units name should be included.</param>
		/// <returns>The display string.</returns>
		public string FormatPressure(float pressureHPa, bool units)
		{
			float pressure = ConvertPressure(pressureHPa);
			string unitString = units ? " " + GetPressureUnits() : String.Empty;
			// Inches need two decimals to be useful, for example 1013 hPa shows as "29.91 Hg",
			// while hectopascals are shown as whole numbers.
			if (PressureType == PressureType.Inches)
				return pressure.ToString("f2") + unitString;
			else
				return pressure.ToString("f0") + unitString;
		}

		/// <summary>
		/// Converts from a pressure in Hectopascals to the active display representation.
		/// </summary>
		/// <param name="pressureHPa">The pressure in Hectopascals.</param>
		/// <returns>The pressure in the active display range.</returns>
		public float ConvertPressure(float pressureHPa)
		{
			if (PressureType == PressureType.Inches)
				return pressureHPa  / 33.8637f;
			else
				return pressureHPa;
		}

		/// <summary>
		/// Converts a display value into a pressure in Hectopascals.
		/// </summary>
		/// <param name="displayValue">The value based on the active display units.</param>
		/// <returns>The correspoding value in Hectopascals.</returns>
		public float ConvertPressureBack(float displayValue)
		{
			if (PressureType == PressureType.Inches)
				displayValue *= 33.8637f;
			return displayValue;
		}

		/// <summary>
		/// Converts a value assumed to be in the display format to pressure in Hectopascals.
		/// </summary>
		/// <param name="input">The input string.</param>
		/// <returns>The pressure in Hectopascals.</returns>
		public float ConvertPressureBack(string input)
		{
			string unitString = GetPressureUnits();
			// The suffix match is ordinal and case-sensitive and only strips the unit currently
			// selected; any other suffix makes the parse fail and NaN is returned.
			if (input.EndsWith(unitString))
				input = input.Substring(0, input.Length - unitString.Length);
			double value;
			// Parsing uses the current culture, so the decimal mark must match the one shown by
			// the Format methods.
			if (TryParseDouble(input, out value))
				return ConvertPressureBack((float)value);
			else 
				return float.NaN;
		}

		/// <summary>
		/// Gets or sets the desired visibility unit type.
		/// </summary>
		public VisibilityType VisibilityType
		{
			get { return visibilityType; }
			set
			{
				if (value == visibilityType)
					return;

				this.visibilityType = value;
				OnOptionsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets a string describing the visibility units in current use.
		/// </summary>
		public string GetVisibilityUnits()
		{
			// Every value other than StatuteMiles is treated as metres.
			if (visibilityType == VisibilityType.StatuteMiles)
				return "mi";
			return "m";
		}

		/// <summary>
		/// Renders a visibility using the currently active configuration.
		/// </summary>
		/// <param name="visibilityMetres">The visibility in metres.</param>
		/// <returns>The display string.</returns>
		public string FormatVisibility(float visibilityMetres)
		{
			return FormatVisibility(visibilityMetres, true);
		}

		/// <summary>
		/// Renders a visibility using the currently active configuration.
		/// </summary>
		/// <param name="visibilityMetres">The visibility in metres.</param>
		/// <param name="units">Indicates whether the units name should be included.</param>
		/// <returns>The display string.</returns>
		public string FormatVisibility(float visibilityMetres, bool units)
		{
			float visibility = ConvertVisibility(visibilityMetres);
			string unitString = units ? " " + GetVisibilityUnits() : String.Empty;
			// Miles keep two decimals, for example 5000 m shows as "3.11 mi"; metres are whole
			// numbers.
			if (VisibilityType == VisibilityType.StatuteMiles)
				return visibility.ToString("f2") + unitString;
			else
				return visibility.ToString("f0") + unitString;
		}

		/// <summary>
		/// Converts from a visibility in metres to the active display representation.
		/// </summary>
		/// <param name="visibilityMetres">The visibility in metres.</param>
		/// <returns>The visibility in the active display range.</returns>
		public float ConvertVisibility(float visibilityMetres)
		{
			if (VisibilityType == VisibilityType.StatuteMiles)
				return visibilityMetres / 1609.344f;
			else
				return visibilityMetres;
		}

		/// <summary>
		/// Converts a display value into a visibility in metres.
		/// </summary>
		/// <param name="displayValue">The value based on the active display units.</param>
		/// <returns>The correspoding value in metres.</returns>
		public float ConvertVisibilityBack(float displayValue)
		{
			if (VisibilityType == VisibilityType.StatuteMiles)
				displayValue *= 1609.344f;
			return displayValue;
		}

		/// <summary>
		/// Converts a value assumed to be in the display format to visibility in metres.
		/// </summary>
		/// <param name="input">The input string.</param>
		/// <returns>The visibility in metres.</returns>
		public float ConvertVisibilityBack(string input)
		{
			string unitString = GetVisibilityUnits();
			if (input.EndsWith(unitString))
				input = input.Substring(0, input.Length - unitString.Length);
			double value;
			if (TryParseDouble(input, out value))
				return ConvertVisibilityBack((float)value);
			else 
				return float.NaN;
		}

		/// <summary>
		/// Gets or sets the type of mass to use in measurement.
		/// </summary>
		public MassType MassType
		{
			get { return massType; }
			set
			{
				if (value == massType)
					return;

				this.massType = value;
				OnOptionsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets a string describing the mass units in current use.
		/// </summary>
		public string GetMassUnits()
		{
			// Every value other than Kilograms is reported as pounds, while ConvertMass only
			// converts for Pounds itself.
			if (this.MassType == MassType.Kilograms)
				return "kg";
			return "lb";
		}

		/// <summary>
		/// Renders mass in according to the current settings.
		/// </summary>
		/// <param name="mass">The mass to format.</param>
		/// <returns>The formatted string.</returns>
		public string FormatMass(double mass)
		{
			return FormatMass(mass, true);
		}

		/// <summary>
		/// Renders mass in according to the current settings.
		/// </summary>
		/// <param name="mass">The mass to format.</param>
		/// <param name="units">Indiates whether the units should be rendered.</param>
		/// <returns>The formatted string.</returns>
		public string FormatMass(double mass, bool units)
		{
			mass = ConvertMass(mass);
			string unitString = units ? " " + GetMassUnits() : String.Empty;
			return mass.ToString("f1") + unitString;
		}

		/// <summary>
		/// Converts a mass into the currently displayed units.
		/// </summary>
		/// <param name="mass">The mass in kilograms.</param>
		/// <returns>The converted mass.</returns>
		public double ConvertMass(double mass)
		{
			if (this.MassType == MassType.Pounds)
				return mass / 0.45359237;
			else
				return mass;
		}
	
		/// <summary>
		/// Converts mass back from the user's selected display mass type to kilograms.
		/// </summary>
		/// <param name="input">The input mass.</param>
		/// <returns>The mass in the base unit.</returns>
		public double ConvertMassBack(double input)
		{
			if (this.MassType == MassType.Pounds)
				input *= 0.45359237;
			return input;
		}

		/// <summary>
		/// Converts a mass with an optional unit suffix into kilograms.
		/// </summary>
		/// <param name="input">The input string.</param>
		/// <returns>The converted mass.</returns>
		public double ConvertMassBack(string input)
		{
			// Detect a trailing unit suffix to see what kind of conversion we need to do.
			if (input.EndsWith("lb", StringComparison.InvariantCultureIgnoreCase))
			{
				input = input.Substring(0, input.Length - 2).Trim();
				double value;
				if (TryParseDouble(input, out value))
					return value * 0.45359237;
				else
					return double.NaN;

			}
			else if (input.EndsWith("kg", StringComparison.InvariantCultureIgnoreCase))
			{
				input = input.Substring(0, input.Length - 2).Trim();
				double value;
				if (TryParseDouble(input, out value))
					return value;
				else
					return double.NaN;
			}
			else
			{
				double value;
				// With no suffix, the number is taken to be in the currently selected mass unit.
				if (TryParseDouble(input, out value))
					return ConvertMassBack(value);
				else
					return double.NaN;
			}
		}

		/// <summary>
		/// Gets or sets the type of liquid volume units to be used.
		/// </summary>
		public LiquidVolumeType LiquidVolumeType
		{
			get { return liquidVolumeType; }
			set
			{
				if (value == liquidVolumeType)
					return;

				this.liquidVolumeType = value;
				OnOptionsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets a string describing the liquid volume units in current use.
		/// </summary>
		public string GetLiquidVolumeUnits()
		{
			// Both gallon types share the "gal" label, so the string alone does not say which
			// gallon is meant.
			if (this.LiquidVolumeType == LiquidVolumeType.Litres)
				return "ltr";
			return "gal";
		}

		/// <summary>
		/// Renders liquid volume in according to the current settings.
		/// </summary>
		/// <param name="volume">The volume to format.</param>
		/// <returns>The formatted string.</returns>
		public string FormatLiquidVolume(double volume)
		{
			return FormatLiquidVolume(volume, true);
		}

		/// <summary>
		/// Renders liquid volumein according to the current settings.
		/// </summary>
		/// <param name="volume">The volume to format.</param>
		/// <param name="units">Indiates whether the units should be rendered.</param>
		/// <returns>The formatted string.</returns>
		public string FormatLiquidVolume(double volume, bool units)
		{
			volume = ConvertLiquidVolume(volume);
			string unitString = units ? " " + GetLiquidVolumeUnits() : String.Empty;
			return volume.ToString("f1") + unitString;
		}

		/// <summary>
		/// Converts a liquid volume into the currently displayed units.
		/// </summary>
		/// <param name="volume">The liquid volume in litres.</param>
		/// <returns>The converted volume.</returns>
		public double ConvertLiquidVolume(double volume)
		{
			if (this.LiquidVolumeType == LiquidVolumeType.USGallons)
				return volume * 0.264172052;
			else if (this.LiquidVolumeType == LiquidVolumeType.ImperialGallons)
				return volume * 0.219969157;
			else if (this.LiquidVolumeType == LiquidVolumeType.Litres)
				return volume;
			else
				throw new NotSupportedException();
		}

		/// <summary>
		/// Converts liquid volume back from the user's selected display liquidVolume type to litres.
		/// </summary>
		/// <param name="input">The input volume.</param>
		/// <returns>The volume in the base unit.</returns>
		public double ConvertLiquidVolumeBack(double input)
		{
			// Unknown types fall through unchanged here instead of throwing as ConvertLiquidVolume
			// does.
			if (this.LiquidVolumeType == LiquidVolumeType.USGallons)
				input /= 0.264172052;
			else if (this.LiquidVolumeType == LiquidVolumeType.ImperialGallons)
				input /= 0.219969157;
			return input;
		}

		/// <summary>
		/// Converts a volume in the current display liquidVolume unit, with an optional unit suffix, into litres.
		/// </summary>
		/// <param name="input">The input string.</param>
		/// <returns>The converted volume.</returns>
		public double ConvertLiquidVolumeBack(string input)
		{
			string unitString = GetLiquidVolumeUnits();
			// With litres selected the suffix is "ltr", so an input ending in "l" or "L" fails to
			// parse and gives NaN.
			if (input.EndsWith(unitString))
				input = input.Substring(0, input.Length - unitString.Length);

			double value;
			if (TryParseDouble(input, out value))
				return ConvertLiquidVolumeBack(value);
			else
				return double.NaN;
		}

		/// <summary>
		/// Gets a string describing the speed units in current use.
		/// </summary>
		public string GetSpeedUnits()
		{
			// This reads the SpeedType property, so an unset speed type follows the distance unit.
			if (this.SpeedType == SpeedType.Knots)
				return "kt";
			else if (this.SpeedType == SpeedType.MilesPerHour)
				return "mph";
			else
				return "kph";
		}

		/// <summary>
		/// Converts a speed into the currently displayed units.
		/// </summary>
		/// <param name="speedInKnots">The speed in nautical knots.</param>
		/// <returns>The converted speed.</returns>
		public double ConvertSpeed(double speedInKnots)
		{
			if (this.SpeedType == SpeedType.MilesPerHour)
				speedInKnots /= 0.868976242;
			else if (this.SpeedType == SpeedType.KilometresPerHour)
				speedInKnots /= 0.539956803;
			return speedInKnots;
		}

		/// <summary>
		/// Converts speed back from the user's selected display speed type to knots.
		/// </summary>
		/// <param name="speedInConvertedUnits">The input speed.</param>
		/// <returns>The speed in the base unit.</returns>
		public double ConvertSpeedBack(double speedInConvertedUnits)
		{
			if (this.SpeedType == SpeedType.MilesPerHour)
				speedInConvertedUnits *= 0.868976242;
			else if (this.SpeedType == SpeedType.KilometresPerHour)
				speedInConvertedUnits *= 0.539956803;
			return speedInConvertedUnits;
		}

		/// <summary>
		/// Renders speed in according to the current settings.
		/// </summary>
		/// <param name="speed">The speed to format.</param>
		/// <returns>The formatted string.</returns>
		public string FormatSpeed(double speed)
		{
			return FormatSpeed(speed, true);
		}

		/// <summary>
		/// Renders speed in according to the current settings.
		/// </summary>
		/// <param name="speed">The speed to format.</param>
		/// <param name="units">Indiates whether the units should be rendered.</param>
		/// <returns>The formatted string.</returns>
		public string FormatSpeed(double speed, bool units)
		{
			speed = ConvertSpeed(speed);
			string unitString = units ? " " + GetSpeedUnits() : String.Empty;
			// Below 9.95 one decimal is kept; values from 9.95 upward would round to "10.0", so
			// they switch to whole numbers.
			if (speed < 9.95)
				return speed.ToString("n1") + unitString;
			else
				return speed.ToString("n0") + unitString;
		}

		/// <summary>
		/// Renders speed in according to the current settings, with a set number of decimals.
		/// </summary>
		/// <param name="speed">The speed to format.</param>
		/// <param name="includeSuffix">Indiates whether the units should be rendered.</param>
		/// <param name="decimals">The decimals to show; Auto keeps the rule of FormatSpeed(speed, units).</param>
		/// <returns>The formatted string.</returns>
		public string FormatSpeed(double speed, bool includeSuffix, UnitFormatDecimals decimals)
		{
			if (decimals == UnitFormatDecimals.Auto)
				return FormatSpeed(speed, includeSuffix);

			string unitString = includeSuffix ? " " + GetSpeedUnits() : String.Empty;
			return ConvertSpeed(speed).ToString(decimals == UnitFormatDecimals.One ? "n1" : "n0") + unitString;
		}

		/// <summary>
		/// Converts a speed in the current display speed unit, with an optional unit suffix, into knots.
		/// </summary>
		/// <param name="input">The input string.</param>
		/// <returns>The converted speed.</returns>
		public double ConvertSpeedBack(string input)
		{
			string unitString = GetSpeedUnits();
			if (input.EndsWith(unitString))
				input = input.Substring(0, input.Length - unitString.Length);

			double value;
			if (TryParseDouble(input, out value))
			{
				value = ConvertSpeedBack(value);
				return value;
			}
			else
				return double.NaN;
		}
		
		/// <summary>
		/// Gets a string describing the length units in current use.
		/// </summary>
		public string GetLengthUnits()
		{
			// Every value other than Metres is treated as feet.
			if (this.LengthType == LengthType.Metres)
				return "m";
			else
				return "ft";
		}

		/// <summary>
		/// Renders length in according to the current settings.
		/// </summary>
		/// <param name="lengthMetres">The length to format in metres.</param>
		/// <returns>The formatted string.</returns>
		public string FormatLength(double lengthMetres)
		{
			return FormatLength(lengthMetres, true);
		}

		/// <summary>
		/// Renders length in according to the current settings.
		/// </summary>
		/// <param name="lengthMetres">The length to format in metres.</param>
		/// <param name="units">Indicates whether the units should be rendered.</param>
		/// <returns>The formatted string.</returns>
		public string FormatLength(double lengthMetres, bool units)
		{
			double length = ConvertLength(lengthMetres);
			string unitString = units ? " " + GetLengthUnits() : String.Empty;
			return length.ToString("n0") + unitString;
		}

		/// <summary>
		/// Converts a length into the currently displayed units.
		/// </summary>
		/// <param name="lengthMetres">The length in metres.</param>
		/// <returns>The converted length.</returns>
		public double ConvertLength(double lengthMetres)
		{
			if (this.LengthType == LengthType.Feet)
				lengthMetres /= 0.3048;
			return lengthMetres;
		}

		/// <summary>
		/// Converts length back from the user's selected display length type to metres.
		/// </summary>
		/// <param name="input">The input length.</param>
		/// <returns>The length in the base unit.</returns>
		public double ConvertLengthBack(double input)
		{
			if (this.LengthType == LengthType.Feet)
				input *= 0.3048;
			return input;
		}

		/// <summary>
		/// Gets a string describing the distance units in current use.
		/// </summary>
		public string GetDistanceUnits()
		{
			if (this.DistanceType == DistanceType.NauticalMiles)
				return "nm";
			else if (this.DistanceType == DistanceType.StatuteMiles)
				return "mi";
			else
				return "km";
		}

		/// <summary>
		/// Renders distance in according to the current settings.
		/// </summary>
		/// <param name="distance">The distance to format.</param>
		/// <returns>The formatted string.</returns>
		public string FormatDistance(double distance)
		{
			return FormatDistance(distance, true);
		}

		/// <summary>
		/// Converts a distance into the currently displayed units.
		/// </summary>
		/// <param name="distance">The distance in nautical miles.</param>
		/// <returns>The converted distance.</returns>
		public double ConvertDistance(double distance)
		{
			// Distances are held in nautical miles and use the same factors as speeds, so 10 nm
			// shows as about 11.5 mi or 18.5 km.
			if (this.DistanceType == DistanceType.StatuteMiles)
				distance /= 0.868976242;
			else if (this.DistanceType == DistanceType.Kilometres)
				distance /= 0.539956803;
			return distance;
		}

		/// <summary>
		/// Renders distance in according to the current settings.
		/// </summary>
		/// <param name="distance">The distance to format.</param>
		/// <param name="units">Indiates whether the units should be rendered.</param>
		/// <returns>The formatted string.</returns>
		public string FormatDistance(double distance, bool units)
		{
			distance = ConvertDistance(distance);
			string unitString = units ? " " + GetDistanceUnits() : String.Empty;
			// The same 9.95 threshold as FormatSpeed keeps one decimal only while the rounded
			// value stays below 10.
			if (distance < 9.95)
				return distance.ToString("n1") + unitString;
			else
				return distance.ToString("n0") + unitString;
		}

		/// <summary>
		/// Converts a distance value back from the user's selected display distance type to nautical miles.
		/// </summary>
		/// <param name="input">The distance value in the user's units.</param>
		/// <returns>The distance in nautical miles.</returns>
		public double ConvertDistanceBack(double input)
		{
			if (this.DistanceType == DistanceType.StatuteMiles)
				input *= 0.868976242;
			else if (this.DistanceType == DistanceType.Kilometres)
				input *= 0.539956803;
			return input;
		}

		/// <summary>
		/// Converts a distance value in the current display distance unit, with an optional unit suffix, into nautical miles.
		/// </summary>
		/// <param name="input">The input string.</param>
		/// <returns>The converted distance.</returns>
		public double ConvertDistanceBack(string input)
		{
			string unitString = GetDistanceUnits();
			if (input.EndsWith(unitString))
				input = input.Substring(0, input.Length - unitString.Length);

			double value;
			if (TryParseDouble(input, out value))
				return ConvertDistanceBack(value);
			else
				return double.NaN;
		}

		/// <summary>
		/// Gets or sets the length measurement unit.
		/// </summary>
		public LengthType LengthType
		{
			get { return lengthType; }
			set
			{
				if (value == lengthType)
					return;

				this.lengthType = value;
				OnOptionsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the custom string that can be used to format dates.
		/// </summary>
		/// <see cref="System.Globalization.DateTimeFormatInfo"/>
		public string CustomDateFormat
		{
			get { return customDateFormat; }
			set
			{
				// Setting the same string again raises no event, in line with the other setters.
				if (value != customDateFormat)
				{
					this.customDateFormat = value;
					OnOptionsChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Formats a TimeSpan appropriately.
		/// </summary>
		/// <param name="elapsed">The duration of the span.</param>
		/// <returns>The formatted string.</returns>
		public string FormatTimeSpan(TimeSpan elapsed)
		{
			return FormatTimeSpan(elapsed, true);
		}

		/// <summary>
		/// Formats a TimeSpan appropriately.
		/// </summary>
		/// <param name="elapsed">The duration of the span.</param>
		/// <param name="verbose">Indicates whether to show more verbose units.</param>
		/// <returns>The formatted string.</returns>
		public string FormatTimeSpan(TimeSpan elapsed, bool verbose)
		{
			if (verbose)
			{
				// Hours are cast, not rounded, so 1 h 59 min shows as "1 hr 59 m"; Minutes is the
				// leftover after whole hours.
				if (elapsed.TotalHours >= 1)
					return ((int)elapsed.TotalHours).ToString() + " hr " + elapsed.Minutes.ToString("n0") + " m";
				else if (elapsed.TotalMinutes >= 1)
					return elapsed.TotalMinutes.ToString("n0") + " min";
				else
					return elapsed.TotalSeconds.ToString("n0") + " sec";
			}
			else
			{
				if (elapsed.TotalHours >= 1)
					return ((int)elapsed.TotalHours).ToString() + "h " + elapsed.Minutes.ToString("n0") + "m";
				else if (elapsed.TotalMinutes >= 1)
					return elapsed.TotalMinutes.ToString("n0") + "m";
				else
					return elapsed.TotalSeconds.ToString("n0") + "s";
			}

		}

		/// <summary>
		/// Converts a DateTime instance intended for presentation back to UTC.
		/// </summary>
		/// <param name="dateTime">The date time from presentation.</param>
		/// <returns>The date time in UTC form.</returns>
		public DateTime ConvertDateTimeBack(DateTime dateTime)
		{
			// Illogical DateTime settings wil get translated.
			dateTime = DateTime.SpecifyKind(dateTime, ShowLocalTime ? DateTimeKind.Local : DateTimeKind.Utc);

			if (dateTime.Kind == DateTimeKind.Local)
				dateTime = dateTime.ToUniversalTime();
			return dateTime;
		}

		/// <summary>
		/// Converts a DateTime instance to the presentation timezone.
		/// </summary>
		/// <param name="dateTime">The UTC based instance.</param>
		/// <returns>The instance converted to the active presentation timezone.</returns>
		public DateTime ConvertDateTime(DateTime dateTime)
		{
			// Unspecified kinds fall through unchanged, so callers must pass UTC or Local values
			// to get a conversion.
			if (dateTime.Kind == DateTimeKind.Utc && ShowLocalTime)
				return dateTime.ToLocalTime();
			else if (dateTime.Kind == DateTimeKind.Local && !ShowLocalTime)
				return dateTime.ToUniversalTime();

			return dateTime;
		}

		/// <summary>
		/// Gets a string describing the time units in current use.
		/// </summary>
		public string GetTimeUnits()
		{
			if (ShowLocalTime)
				return "L";
			else
				return "Z";
		}

		/// <summary>
		/// Renders a time.
		/// </summary>
		/// <param name="time">The time to render.</param>
		/// <returns>The formatted string.</returns>
		public string FormatTime(DateTime time)
		{
			return FormatTime(time, true);
		}

		/// <summary>
		/// Renders a time.
		/// </summary>
		/// <param name="time">The time to render.</param>
		/// <param name="units">Indiates whether the units should be rendered.</param>
		/// <returns>The formatted string.</returns>
		public string FormatTime(DateTime time, bool units)
		{
			// MinValue and MaxValue are treated as unset sentinels and shown as "ERROR" rather
			// than converted, which could also overflow.
			if ((time == DateTime.MinValue) || (time == DateTime.MaxValue))
				return "ERROR";

			time = ConvertDateTime(time);
			string unitString = units ? " " + GetTimeUnits() : String.Empty;
			return time.ToString("HH:mm") + unitString;
		}

		/// <summary>
		/// Formats a date appropriately.
		/// </summary>
		/// <param name="dateTime">The UTC based date to format.</param>
		/// <param name="friendly">Indicates whether to use friendly (but non-standard) forms.</param>
		/// <returns>The formatted string.</returns>
		public string FormatDate(DateTime dateTime, bool friendly)
		{
			if ((dateTime == DateTime.MinValue) || (dateTime == DateTime.MaxValue))
				return "ERROR";

			DateTime convertedDateTime = ConvertDateTime(dateTime);

			string dateString;
			try
			{
				// The friendly words apply only when showing local time, and compare the local
				// date of the input with today's local date.
				if (friendly && ShowLocalTime && dateTime.ToLocalTime().Date == DateTime.Now.Date)
					dateString = "Today";
				else if (friendly && ShowLocalTime && dateTime.ToLocalTime().Date == DateTime.Now.Date.AddDays(1))
					dateString = "Tomorrow";
				else if (friendly && ShowLocalTime && dateTime.ToLocalTime().Date == DateTime.Now.Date.AddDays(-1))
					dateString = "Yesterday";
				else if (customDateFormat != null && customDateFormat.Length > 0)
					dateString = convertedDateTime.ToString(customDateFormat);
				else
					dateString = convertedDateTime.ToShortDateString();
			}
			catch
			{
				dateString = convertedDateTime.ToShortDateString();
			}

			return dateString;
		}

		/// <summary>
		/// Formats a date and time together.
		/// </summary>
		/// <param name="dateTime">The UTC based date to format.</param>
		/// <returns>The formatted string.</returns>
		public string FormatDateTime(DateTime dateTime)
		{
			return FormatDateTime(dateTime, false);
		}

		/// <summary>
		/// Formats a date and time together.
		/// </summary>
		/// <param name="dateTime">The UTC based date to format.</param>
		/// <param name="friendly">Indicates whether to use friendly (but non-standard) forms.</param>
		/// <returns>The formatted string.</returns>
		public string FormatDateTime(DateTime dateTime, bool friendly)
		{
			return FormatDateTime(dateTime, friendly, true);
		}

		/// <summary>
		/// Formats a date and time together.
		/// </summary>
		/// <param name="dateTime">The UTC based date to format.</param>
		/// <param name="friendly">Indicates whether to use friendly (but non-standard) forms.</param>
		/// <param name="units">Indicates whether the time's unit suffix is rendered, for example
		/// "12 Mar 2024 14:05 Z".</param>
		/// <returns>The formatted string.</returns>
		public string FormatDateTime(DateTime dateTime, bool friendly, bool units)
		{
			return FormatDate(dateTime, friendly) + " " + FormatTime(dateTime, units);
		}

		/// <summary>
		/// Indicates whether to show times in the local time zone, or UTC.
		/// </summary>
		public bool ShowLocalTime
		{
			get { return showLocalTime; }
			set
			{
				if (value == showLocalTime)
					return;

				this.showLocalTime = value;
				OnOptionsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Formats an altitude value.
		/// </summary>
		/// <param name="level">The altitude to format.</param>
		/// <param name="units">Indicates whether to show units.</param>
		public string FormatLevel(VerticalPosition level, bool units = false)
		{
			return FormatLevel(level, units, false, false);
		}

		/// <summary>
		/// Formats an altitude value.
		/// </summary>
		/// <param name="level">The altitude to format.</param>
		/// <param name="units">Indicates whether to show units.</param>
		/// <param name="thousandsSeparator">Indicates whether to use the thousands separator.</param>
		/// <param name="friendly">Indicates whether to write the surface, sea level and unlimited
		/// out in words, as VerticalPosition.ToString does, rather than as SFC, MSL and UNL.</param>
		public string FormatLevel(VerticalPosition level, bool units, bool thousandsSeparator, bool friendly = false)
		{
			// Sentinel levels are tested before the numeric types, so their Value is never
			// formatted.
			if (level == VerticalPosition.Invalid)
				return String.Empty;
			else if (level == VerticalPosition.SeaLevel)
				return friendly ? "Sea Level" : "MSL";
			else if (level == VerticalPosition.Surface)
				return friendly ? "Surface" : "SFC";
			else if (level == VerticalPosition.Unlimited)
				return friendly ? "Unlimited" : "UNL";
			else if (level.Type == VerticalPositionType.Altitude)
				return FormatVerticalDistance(level.Value, units, thousandsSeparator);
			else if (level.Type == VerticalPositionType.FlightLevel)
			{
				// Flight level 0 is shown as the surface rather than "FL00".
				if (level.Value == 0)
					return friendly ? "Surface" : "SFC";
				else
					return "FL" + level.Value.ToString("00");
			}
			else
				return FormatVerticalDistance(level.Value, units, thousandsSeparator) + " AGL";
		}

		/// <summary>
		/// Gets or sets the vertical distance units.
		/// </summary>
		public VerticalDistanceType VerticalDistanceType
		{
			get { return verticalDistanceType; }
			set
			{
				if (value == verticalDistanceType)
					return;

				this.verticalDistanceType = value;
				OnOptionsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets a string describing the vertical distances in current use.
		/// </summary>
		public string GetVerticalDistanceUnits()
		{
			if (this.VerticalDistanceType == VerticalDistanceType.Feet)
				return "ft";
			else
				return "m";
		}

		/// <summary>
		/// Converts a vertical position from feet (ref) to the currently displayed units.
		/// </summary>
		/// <param name="distanceInFeet">The distance in feet.</param>
		/// <returns>The converted distance.</returns>
		public double ConvertVerticalDistance(double distanceInFeet)
		{
			if (this.VerticalDistanceType == VerticalDistanceType.Metres)
				distanceInFeet *= 0.3048;
			return distanceInFeet;
		}

		/// <summary>
		/// Converts a vertical position back from the user's selected display alt type to feet.
		/// </summary>
		/// <param name="distanceInConvertedUnits">The input position.</param>
		/// <returns>The position in the base unit.</returns>
		public double ConvertVerticalDistanceBack(double distanceInConvertedUnits)
		{
			if (this.VerticalDistanceType == VerticalDistanceType.Metres)
				distanceInConvertedUnits /= 0.3048;
			return distanceInConvertedUnits;
		}

		/// <summary>
		/// Renders a vertical position in according to the current settings.
		/// </summary>
		/// <param name="distanceFeet">The position to format.</param>
		/// <returns>The formatted string.</returns>
		public string FormatVerticalDistance(double distanceFeet)
		{
			return FormatVerticalDistance(distanceFeet, true);
		}

		/// <summary>
		/// Renders a vertical position in according to the current settings.
		/// </summary>
		/// <param name="distanceFeet">The position to format.</param>
		/// <param name="units">Indiates whether the units should be rendered.</param>
		/// <returns>The formatted string.</returns>
		public string FormatVerticalDistance(double distanceFeet, bool units)
		{
			return FormatVerticalDistance(distanceFeet, units, true);
		}

		/// <summary>
		/// Renders a vertical position in according to the current settings.
		/// </summary>
		/// <param name="distanceFeet">The position to format.</param>
		/// <param name="units">Indiates whether the units should be rendered.</param>
		/// <param name="thousandsSeparator">Indicates whehter to use the thousands separator.</param>
		/// <returns>The formatted string.</returns>
		public string FormatVerticalDistance(double distanceFeet, bool units, bool thousandsSeparator)
		{
			// Metres are always labelled, even when the caller asks for no units, so a bare number
			// always means feet.
			if (this.VerticalDistanceType == VerticalDistanceType.Metres)
				units = true;

			distanceFeet = ConvertVerticalDistance(distanceFeet);
			// Metres are written with no space, for example "1500m"; feet get a space, as in
			// "5,000 ft".
			string unitString = units ? ((this.VerticalDistanceType == VerticalDistanceType.Metres) ? String.Empty : " ") + GetVerticalDistanceUnits() : String.Empty;
			return distanceFeet.ToString(thousandsSeparator ? "n0" : "f0") + unitString;
		}

		/// <summary>
		/// Renders a temperature in degrees Celsius, as weather reports give it.
		/// </summary>
		/// <param name="celsius">The temperature to format.</param>
		/// <param name="units">Indicates whether the units should be rendered.</param>
		/// <returns>The formatted string.</returns>
		public string FormatTemperature(float celsius, bool units)
		{
			return celsius.ToString("f0") + (units ? "\u00b0C" : String.Empty);
		}

		/// <summary>
		/// Converts a vertical distance value with a known unit suffix into feet.
		/// </summary>
		/// <param name="input">The input string.</param>
		/// <returns>The converted distance.</returns>
		public double ConvertVerticalDistanceBack(string input)
		{
			string unitString = GetVerticalDistanceUnits();
			if (input.EndsWith(unitString))
				input = input.Substring(0, input.Length - unitString.Length);

			double value;
			if (TryParseDouble(input, out value))
			{
				value = ConvertVerticalDistanceBack(value);
				return value;
			}
			else
				return double.NaN;
		}

		/// <summary>
		/// Safely parses a double
		/// </summary>
		/// <param name="input">The input string</param>
		/// <param name="result">The parsed result</param>
		/// <returns>Whether the parse was successful.</returns>
		private bool TryParseDouble(string input, out double result)
		{
			// Uses the current culture and number styles, so thousands separators written by "n0"
			// are accepted again on input.
			return double.TryParse(input, out result);
		}

		/// <summary>
		/// Gets or sets the speed measurement unit for non-airspeed speeds.
		/// </summary>
		public SpeedType SpeedType
		{
			get
			{
				// -1 is the unset marker, meaning the speed unit follows the distance unit, so a
				// change of DistanceType changes the speed unit too.
				if (speedType == (SpeedType)(-1))
				{
					switch (this.DistanceType)
					{
						case DistanceType.Kilometres:
							return Aviation.SpeedType.KilometresPerHour;
						// The default label shares the knots branch so unknown distance types map
						// to knots.
						default:
						case DistanceType.NauticalMiles:
							return Aviation.SpeedType.Knots;
						case DistanceType.StatuteMiles:
							return Aviation.SpeedType.MilesPerHour;
					}
				}
				return speedType;
			}
			set
			{
				// Comparison is with the raw field, so setting the value that is currently derived
				// still stores it and fixes the speed unit.
				if (value == speedType)
					return;

				this.speedType = value;
				OnOptionsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the distance measurement unit.
		/// </summary>
		public DistanceType DistanceType
		{
			get { return distanceType; }
			set
			{
				if (value == distanceType)
					return;

				this.distanceType = value;
				OnOptionsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Formats an angle
		/// </summary>
		/// <param name="angle">The angle (0-360)</param>
		/// <returns>The formatted angle</returns>
		public string FormatAngle(double angle)
		{
			return FormatAngle(angle, true);
		}

		/// <summary>
		/// Formats an angle
		/// </summary>
		/// <param name="angle">The angle (0-360)</param>
		/// <param name="units">Indicates whether to include units</param>
		/// <returns>The formatted angle</returns>
		public string FormatAngle(double angle, bool units)
		{
			// Negative angles are wrapped up into range first, because % in C# keeps the sign of
			// the dividend; for example -30 gives "330°".
			while (angle < 0)
				angle += 360;
			angle %= 360;
			string unitString = units ? "°" : String.Empty;
			// "000" rounds, so 359.6 shows as "360" and not "000".
			return angle.ToString("000") + unitString;
		}
	}
}
