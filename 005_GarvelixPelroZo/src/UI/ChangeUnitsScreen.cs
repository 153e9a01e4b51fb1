/*
 * Presents the unit settings as four choice sections, each row bound by property name to a field
 * of the shared FormattingOptions. For every setting, a values array and a texts array are built
 * in parallel, so the text at position i labels the value at position i. Time is handled
 * separately. Its row shows the current choice and opens ChangeTimeUnitsScreen, which lists UTC
 * and local time, writes the tapped one into the same options object and pops itself off the
 * stack. The static helpers turn a unit value into its label and throw NotSupportedException for
 * any value outside their cases.
 */
using Android.Content;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.UI
{
	internal class ChangeUnitsScreen : SimpleTableViewController
	{
		private FormattingOptions options;
		private ChangeTimeUnitsScreen changeTimeUnitsScreen;

		public ChangeUnitsScreen(FormattingOptions options)
		{
			this.options = options;
			Title = LanguageStrings.WindowChangeUnits;
		}

		protected override TableViewItemSource PopulateCore()
		{
			var items = new System.Collections.Generic.List<TableViewCategory>();
			var subitems = new System.Collections.Generic.List<TableViewItem>();
			TableViewEnumItem2 backItem; TableViewItem i;
			// Later reassignments of vals and texts create new arrays, which leaves the arrays
			// already handed to earlier rows untouched.
			object[] vals = new object[] { DistanceType.NauticalMiles, DistanceType.StatuteMiles, DistanceType.Kilometres };
			string[] texts = new string[] { GetFriendlyDistancesText(DistanceType.NauticalMiles), GetFriendlyDistancesText(DistanceType.StatuteMiles), GetFriendlyDistancesText(DistanceType.Kilometres) };
			// The row binds to options.DistanceType by name; using nameof keeps that name in step
			// if the property is renamed.
			subitems.Add(new TableViewEnumItem2(this, SettingsScreen.TrimColon(LanguageStrings.LabelDistances), options, nameof(options.DistanceType), vals, texts));

			vals = new object[] { SpeedType.Knots, SpeedType.MilesPerHour, SpeedType.KilometresPerHour };
			texts = new string[] { GetFriendlySpeedsText(SpeedType.Knots), GetFriendlySpeedsText(SpeedType.MilesPerHour), GetFriendlySpeedsText(SpeedType.KilometresPerHour) };
			subitems.Add(new TableViewEnumItem2(this, SettingsScreen.TrimColon(LanguageStrings.LabelSpeeds), options, nameof(options.SpeedType), vals, texts));
			items.Add(new(null, subitems));

			subitems = new();
			vals = new object[] { PositionType.Dms, PositionType.Dm, PositionType.Degrees };
			texts = new string[] { GetFriendlyPositionText(PositionType.Dms), GetFriendlyPositionText(PositionType.Dm), GetFriendlyPositionText(PositionType.Degrees) };
			backItem = new TableViewEnumItem2(this, SettingsScreen.TrimColon(LanguageStrings.LabelPosition), options, nameof(options.PositionType), vals, texts);
			subitems.Add(backItem);
			// The detail text is computed from ShowLocalTime when the table is populated, for
			// example the UTC label while ShowLocalTime is false.
			i = new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelTime), GetFriendlyTimeText(options.ShowLocalTime)) { Style = TableCellLayout.Value1, Accessory = TableCellAccessory.RightArrow };
			// Tapping opens the separate time screen instead of offering an inline choice.
			i.Clicked += (sender, e) => { ShowChangeTimeUnitsScreen(); };
			subitems.Add(i);
			items.Add(new(null, subitems));

			subitems = new();
			vals = new object[] { MassType.Kilograms, MassType.Pounds };
			texts = new string[] { LanguageStrings.OptionKilograms, LanguageStrings.OptionPounds };
			backItem = new TableViewEnumItem2(this, SettingsScreen.TrimColon(LanguageStrings.LabelWeight), options, nameof(options.MassType), vals, texts);
			subitems.Add(backItem);

			vals = new object[] { LiquidVolumeType.Litres, LiquidVolumeType.ImperialGallons, LiquidVolumeType.USGallons };
			texts = new string[] { GetFriendlyLiquidVolumeText(LiquidVolumeType.Litres), GetFriendlyLiquidVolumeText(LiquidVolumeType.ImperialGallons), GetFriendlyLiquidVolumeText(LiquidVolumeType.USGallons) };
			backItem = new TableViewEnumItem2(this, SettingsScreen.TrimColon(LanguageStrings.LabelFuelVolume), options, nameof(options.LiquidVolumeType), vals, texts);
			subitems.Add(backItem);

			vals = new object[] { PressureType.Hpa, PressureType.Inches };
			// Pressure labels are the enum member names from ToString, unlike the other rows,
			// which use language strings or fixed text.
			texts = new string[] { vals[0].ToString(), vals[1].ToString() };
			backItem = new TableViewEnumItem2(this, SettingsScreen.TrimColon(LanguageStrings.LabelPressure), options, nameof(options.PressureType), vals, texts);
			subitems.Add(backItem);

			vals = new object[] { VisibilityType.Metres, VisibilityType.StatuteMiles };
			texts = new string[] { LanguageStrings.ButtonMetres, LanguageStrings.ButtonStatuteMiles };
			backItem = new TableViewEnumItem2(this, SettingsScreen.TrimColon(LanguageStrings.LabelVisibility), options, nameof(options.VisibilityType), vals, texts);
			subitems.Add(backItem);

			vals = new object[] { LengthType.Metres, LengthType.Feet };
			texts = new string[] { LanguageStrings.ButtonMetres, LanguageStrings.ButtonFeet };
			// Runway length uses HeadingRunwayLength as it stands, without TrimColon.
			backItem = new TableViewEnumItem2(this, LanguageStrings.HeadingRunwayLength, options, nameof(options.LengthType), vals, texts);
			subitems.Add(backItem);
			items.Add(new(null, subitems));

			subitems = new();
			vals = new object[] { VerticalDistanceType.Feet, VerticalDistanceType.Metres };
			// Altitude labels are fixed English strings rather than language strings.
			texts = new string[] { "Feet", "Metres (beta)" };
			backItem = new TableViewEnumItem2(this, "Altitudes", options, nameof(options.VerticalDistanceType), vals, texts);
			subitems.Add(backItem);
			items.Add(new(null, subitems));

			return new(items);
		}

		private void ShowChangeTimeUnitsScreen()
		{
			// A new time screen is created on each tap and stored in the field, replacing any
			// earlier one. It gets this screen's Context and the same options object, so its
			// change is seen here.
			changeTimeUnitsScreen = new ChangeTimeUnitsScreen(Context, options);
			UserInterfaceHelpers.PushOnStack(changeTimeUnitsScreen);
		}

		public static string GetFriendlyLiquidVolumeText(LiquidVolumeType type)
		{
			switch (type) {
				case LiquidVolumeType.ImperialGallons:
					return "Imperial Gallons";
				case LiquidVolumeType.USGallons:
					return "US Gallons";
				case LiquidVolumeType.Litres:
					return "Litres";
				default:
					// Any LiquidVolumeType without a case here, including an integer cast to the
					// enum, throws instead of returning text.
					throw new System.NotSupportedException();
			}
		}

		/// <summary>
		/// true maps to the local-time label and false to the UTC label. The same mapping labels
		/// the detail row and both rows of the time screen.
		/// </summary>
		public static string GetFriendlyTimeText(bool showLocalTime)
		{
			if (showLocalTime)
				return LanguageStrings.OptionTimeLocal;
			else
				return LanguageStrings.OptionTimeUniversalUTC;
		}

		public static string GetFriendlyPositionText(PositionType positionType)
		{
			switch (positionType) {
				case PositionType.Dms:
					return LanguageStrings.OptionDegreesMinutesSeconds;
				case PositionType.Dm:
					return LanguageStrings.OptionDegreesMinutes;
				case PositionType.Degrees:
					return LanguageStrings.OptionDegrees;
				default:
					throw new System.NotSupportedException();
			}
		}

		public static string GetFriendlyDistancesText(DistanceType distanceType)
		{
			switch (distanceType) {
				case DistanceType.NauticalMiles:
					return "Nautical Miles (nm)";
				case DistanceType.StatuteMiles:
					return "Statute Miles (mi)";
				case DistanceType.Kilometres:
					return "Kilometres (km)";
				default:
					throw new System.NotSupportedException();
			}
		}

		public static string GetFriendlySpeedsText(SpeedType speedType)
		{
			switch (speedType) {
				case SpeedType.Knots:
					return "Knots (kt)";
				case SpeedType.MilesPerHour:
					return "Miles per Hour (mph)";
				case SpeedType.KilometresPerHour:
					return "Kilometres per Hour (kmph)";
				default:
					throw new System.NotSupportedException();
			}
		}
	}

	internal class ChangeTimeUnitsScreen : SimpleTableViewController
	{
		private FormattingOptions options;

		/// <summary>
		/// Unlike ChangeUnitsScreen, this screen passes an explicit Context to its base class.
		/// </summary>
		public ChangeTimeUnitsScreen(Context context, FormattingOptions options) : base(context)
		{
			this.options = options;
			Title = SettingsScreen.TrimColon(LanguageStrings.LabelTime);
		}

		protected override TableViewItemSource PopulateCore()
		{
			System.Collections.Generic.List<TableViewItem> items = new System.Collections.Generic.List<TableViewItem>();
			// UTC (false) is added before local time (true), which fixes the row order.
			AddOption(items, false);
			AddOption(items, true);
			return new TableViewItemSource(items);
		}

		/// <summary>
		/// Adds one row for the given value and checks it when that value equals the current
		/// setting. Tapping stores the captured option value and pops this screen.
		/// </summary>
		private void AddOption(System.Collections.Generic.List<TableViewItem> items, bool option)
		{
			var i = new TableViewItem(ChangeUnitsScreen.GetFriendlyTimeText(option));
			if (options.ShowLocalTime == option)
				i.Accessory = TableCellAccessory.Checkmark;
			i.Clicked += (a, b) => {
				options.ShowLocalTime = option;
				UserInterfaceHelpers.PopFromStack();
			};
			items.Add(i);
		}
	}
}
