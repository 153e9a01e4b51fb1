/*
 * Builds an Android table form whose rows are bound to the fields of a FlightPlan, plus one row
 * bound to this screen's own ExtraAddresses property. Bound fields are passed as property-name
 * strings. Every change to the plan or to the addresses re-runs one validation pass. That pass
 * sets the header text and enables Continue only when no row has an error, the plan reports itself
 * complete, the extra addresses parse and credits remain. Continue copies the addresses into the
 * submission and pushes the addressing screen. Row clicks push sub-screens built by static
 * helpers, and TimeSpanItem edits TimeSpan properties as a stepper in minutes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// Form screen for a single flight plan; the plan, submission and options passed to the
	/// constructor are edited in place rather than copied here.
	/// </summary>
	class FlightPlanFormScreen : SimpleTableViewController
	{
		private FlightPlan flightPlan;
		private string journeyDescription;
		private FlightplanSubmission submission;
		/// <summary>
		/// Receives the plan's values as defaults each time this screen disappears.
		/// </summary>
		private FlightPlanGenerationOptions generationOptions;
		/// <summary>
		/// Credits available to the user; Continue stays disabled while this is zero or less, even
		/// when every field is valid.
		/// </summary>
		private int creditCount;
		/// <summary>
		/// Stored already uppercased; starts empty, which counts as a valid empty address list.
		/// </summary>
		private string extraAddresses = string.Empty;

		public FlightPlanFormScreen(FlightPlan flightPlan, string journeyDescription, FlightplanSubmission submission, FlightPlanGenerationOptions generationOptions, int creditCount)
		{
			this.journeyDescription = journeyDescription;
			this.submission = submission;
			this.flightPlan = flightPlan;
			this.generationOptions = generationOptions;
			this.creditCount = creditCount;
			Title = LanguageStrings.WindowFlightplanForm;
			// Speed is forced to knots because the speed stepper in PopulateCore shows its value
			// with a "kt" suffix.
			flightPlan.CruisingSpeedType = CruisingSpeedType.Knots;
			flightPlan.Changed += new System.EventHandler(OnFlightPlanChanged);
			RightButton = new TableViewButton(LanguageStrings.ButtonContinue, OnNextButtonClick);
			// Starts disabled; only UpdateNextButton can enable it, and it first runs in
			// OnAppearing.
			RightButton.Enabled = false;
		}

		/// <summary>
		/// Skipped while hidden because UpdateNextButton writes to creditsLabel, which does not
		/// exist until OnAppearing first creates it.
		/// </summary>
		private void OnFlightPlanChanged(object sender, EventArgs e)
		{
			if (displaying)
				UpdateNextButton();
		}

		private FlightPlanAddressingScreen flightplanAddressingScreen;
		/// <summary>
		/// True between OnAppearing and OnDisappeared; gates change handling.
		/// </summary>
		private bool displaying;

		/// <summary>
		/// Runs the checks in a fixed order, and the first failure supplies the header message. For
		/// example, with every field valid, the plan complete, the addresses valid and creditCount
		/// 0, the label shows the credit count but Continue stays off.
		/// </summary>
		private void UpdateNextButton()
		{
			bool validInput = true;
			// With no item source yet, nothing has been validated, so the input counts as invalid.
			if (Source != null)
			{
				foreach (TableViewCategory category in Source.Categories)
					foreach (TableViewItem item in category.Items)
						if (item.HasError)
							validInput = false;
			}
			else
				validInput = false;

			// Disabled up front so that every failing branch below leaves it off; only the final
			// branch can turn it back on.
			RightButton.Enabled = false;

			string credits;
            // The empty branch after IsCompleteAndReady is deliberate: that call has already
            // written its own reason into credits through the out parameter.
            if (!validInput)
				credits = "Please complete any invalid input fields.";
			else if (!flightPlan.IsCompleteAndReady(out credits))
				;
			else if (GetExtraAddresses(ExtraAddresses) == null)
				credits = "Extra addresses must be valid AFTN addresses.";
			else
			{
				credits = String.Format(LanguageStrings.LabelCreditCount, creditCount.ToString());
				RightButton.Enabled = creditCount > 0;
			}
			creditsLabel.Text = credits;
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			displaying = true;

			// The label is built only once, so returning to this screen from a pushed sub-screen
			// reuses the existing header.
			if (HeaderView == null)
			{
				// Set-up credits label view
				var numpad = UIElementSize.StandardPadding * 2;
				creditsLabel = new TextView(Context);
				creditsLabel.Text = LanguageStrings.StatusRequestingCreditCount;
				creditsLabel.Gravity = GravityFlags.Center;
				creditsLabel.SetPadding(numpad, numpad, numpad, numpad);
				creditsLabel.SetTextColor(Color.Argb(255, 96, 96, 96));
				creditsLabel.SetShadowLayer(1f, 0f, -1f, Color.White);
				creditsLabel.SetTextSize(ComplexUnitType.Dip, 15f);
				HeaderView = creditsLabel;
			}
			// Called on every appearance, so the button and label reflect any edits made on
			// sub-screens while this screen was covered.
			UpdateNextButton();
		}

		public override void OnDisappeared()
		{
			base.OnDisappeared();
			// Each time the screen disappears, including when it leaves the stack, the current
			// plan values are handed to the generation options.
			displaying = false;
			// Pass defaults back
			generationOptions.RecordDefaults(flightPlan);
		}

		private void OnNextButtonClick(object sender, EventArgs e)
		{
			// Pending edits are committed first so that a final change can update the button state
			// before it is checked again below.
			CommitEdits();
			if (!RightButton.Enabled)
				return;
			// Transfer extra addresses to submission
			submission.ExtraAddresses = GetExtraAddresses(ExtraAddresses);
			flightplanAddressingScreen = new FlightPlanAddressingScreen(submission, journeyDescription);
			UserInterfaceHelpers.PushOnStack(flightplanAddressingScreen);
		}

		private TextView creditsLabel;
		private AircraftEquipmentList equipmentListCna;
		private AircraftEquipmentList equipmentListSurv;
		private EquipmentEditorScreen equipmentEditorScreen;

		/// <summary>
		/// Builds the categories in display order. Each row is bound by a property-name string, so
		/// those names must match members of flightPlan, or of this class for the last row.
		/// </summary>
		protected override TableViewItemSource PopulateCore()
		{
			var categories = new List<TableViewCategory>();

			TableViewBoundTextFieldItem textField;
			var items = new List<TableViewItem>();

			// Aircraft category
			textField = new TableViewBoundTextFieldItem(SettingsScreen.TrimColon(LanguageStrings.LabelIdentification), flightPlan, "AircraftIdentification");
			textField.MakeUppercase = true;
			items.Add(textField);
			// The number-of-aircraft stepper has no practical bounds; unlike speed and level, its
			// range is not limited here.
			items.Add(new TableViewBoundStepperItem(LanguageStrings.LabelNumberFormationsOnly, Double.MinValue, Double.MaxValue, 1, flightPlan, "NumberOfAircraft"));
			items.Add(new TableViewEnumItem2(this, LanguageStrings.LabelFlightType, flightPlan, "FlightType", FlightType.Scheduled, FlightType.Tactical, FlightType.Exercise, FlightType.NonScheduled, FlightType.Vfr));
			textField = new TableViewBoundTextFieldItem(LanguageStrings.LabelIcaoAircraftType, flightPlan, "AircraftType");
			textField.MakeUppercase = true;
			items.Add(textField);
			// Summarises both equipment strings for the detail row. For example, Equipment1 "SDG"
			// and Equipment2 "C" give "SDG, C" in a culture whose list separator is a comma. An
			// empty Equipment1, or an Equipment2 of "N", shows the none label instead.
			string existingEquipment = (flightPlan.Equipment1.Length > 0 ? flightPlan.Equipment1 : LanguageStrings.DataNone)
				+ CultureInfo.CurrentCulture.TextInfo.ListSeparator + " " +
				(flightPlan.Equipment2 == "N" ? LanguageStrings.DataNone : flightPlan.Equipment2);
			items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelEquipment), existingEquipment) { Style = TableCellLayout.Value1, Accessory = TableCellAccessory.RightArrow });
			// The click handler is attached to the item just added, which is the last one in the
			// list.
			items[items.Count - 1].Clicked += new EventHandler(OnEquipmentClick);
			categories.Add(new TableViewCategory(LanguageStrings.HeadingFlightplanAircraft, items));

			// Departure category
			items = new List<TableViewItem>();
			textField = new TableViewBoundTextFieldItem(SettingsScreen.TrimColon(LanguageStrings.LabelDepartingFrom), flightPlan, "DepartureAerodromeIdentifier");
			textField.MakeUppercase = true;
			items.Add(textField);
			items.Add(new TableViewBoundDateTimeItem(SettingsScreen.TrimColon(LanguageStrings.LabelDepartureTime), flightPlan, "DepartureTime") { Style = TableCellLayout.Value1 });
			// The range of 1 to 9999 matches the knots unit set in the constructor.
			items.Add(new TableViewBoundStepperItem(SettingsScreen.TrimColon(LanguageStrings.LabelCruisingSpeed), 1, 9999, 1, flightPlan, "CruisingSpeedValue") { FormatString = "{0} kt" });
            var levels = new object[] { CruisingLevelType.Vfr, CruisingLevelType.Altitude, CruisingLevelType.FlightLevel };
			var names = new[] { GetFriendlyCruisingLevel(CruisingLevelType.Vfr), GetFriendlyCruisingLevel(CruisingLevelType.Altitude), GetFriendlyCruisingLevel(CruisingLevelType.FlightLevel) };
			items.Add(new TableViewEnumItem2(this, SettingsScreen.TrimColon(LanguageStrings.LabelCruisingLevel), flightPlan, "CruisingLevelType", levels, names));
			// The level stepper is added only for non-VFR levels, with labels that state the unit.
			// For example, an altitude of 85 means 8,500 feet, per the "hundreds of feet" label.
			if (flightPlan.CruisingLevelType != CruisingLevelType.Vfr)
			{
				var name = GetFriendlyCruisingLevel(flightPlan.CruisingLevelType);
				if (flightPlan.CruisingLevelType == CruisingLevelType.Altitude)
					name = "Altitude (hundreds of feet)";
				else if (flightPlan.CruisingLevelType == CruisingLevelType.FlightLevel)
					name = "Flight Level";
				// 0 to 999 covers three-digit level values such as flight level 350.
				items.Add(new TableViewBoundStepperItem(name, 0, 999, 1, flightPlan, "CruisingLevelValue"));
			}
			categories.Add(new TableViewCategory(LanguageStrings.HeadingDeparture, items));

			// Route category
			items = new List<TableViewItem>();
			// Route is a multi-line free-text box about 20 mm tall. The cap-characters flag asks
			// the keyboard for capitals.
			items.Add(new TableViewBoundTextViewItem(ScaledRendering.MM(20), flightPlan, "Route"));
			(items[items.Count - 1] as TableViewBoundTextViewItem).InputType |= InputTypes.TextFlagMultiLine | InputTypes.TextFlagCapCharacters;
			categories.Add(new TableViewCategory(SettingsScreen.TrimColon(LanguageStrings.LabelRoute), items) { Footer = "Do not enter remarks into the Route field, only ICAO route designators" });

			// Destination category
			items = new List<TableViewItem>();
			textField = new TableViewBoundTextFieldItem(SettingsScreen.TrimColon(LanguageStrings.LabelDestination), flightPlan, "DestinationAerodromeIdentifier");
			textField.MakeUppercase = true;
			items.Add(textField);
			// Enroute time is edited in minutes from 1 to 5999, so the longest allowed value is 99
			// hours 59 minutes.
			items.Add(new TimeSpanItem(SettingsScreen.TrimColon(LanguageStrings.LabelTimeEnroute), 1, 5999, 1, flightPlan, "EstimatedEnrouteTime") { Style = TableCellLayout.Value1 });
			textField = new TableViewBoundTextFieldItem(SettingsScreen.TrimColon(LanguageStrings.LabelAlternate1), flightPlan, "AlternateAerodrome1Identifier");
			textField.MakeUppercase = true;
			items.Add(textField);
			textField = new TableViewBoundTextFieldItem(SettingsScreen.TrimColon(LanguageStrings.LabelAlternate2), flightPlan, "AlternateAerodrome2Identifier");
			textField.MakeUppercase = true;
			items.Add(textField);
			categories.Add(new TableViewCategory(LanguageStrings.HeadingArrival, items));

			// Extra information
			items = new List<TableViewItem>();
			items.Add(new TableViewBoundTextViewItem(ScaledRendering.MM(20), flightPlan, "Other"));
			(items[items.Count - 1] as TableViewBoundTextViewItem).InputType |= InputTypes.TextFlagMultiLine | InputTypes.TextFlagCapCharacters;
			categories.Add(new TableViewCategory(LanguageStrings.HeadingExtraInformation, items));

			// Supplementary category
			items = new List<TableViewItem>();
			// Endurance uses the same minute range as enroute time.
			items.Add(new TimeSpanItem(SettingsScreen.TrimColon(LanguageStrings.LabelEndurance), 1, 5999, 1, flightPlan, "Endurance") { Style = TableCellLayout.Value1 });
			items.Add(new TableViewBoundStepperItem(SettingsScreen.TrimColon(LanguageStrings.LabelPeopleOnBoard), 1, 99, 1, flightPlan, "PersonsOnBoard"));
			items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.HeadingFlightplanEmergencyRadio), GetFriendlyEmergencyRadio(flightPlan.EmergencyRadio)) { Style = TableCellLayout.Value1, Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += new System.EventHandler(OnEmergencyRadioClicked);
			items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.HeadingFlightplanSurvivalEquipment), GetFriendlySurvivalEquipment(flightPlan.SurvivalEquipment)) { Style = TableCellLayout.Value1, Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += new System.EventHandler(OnSurvivalEquipmentClicked);
			items.Add(new TableViewDetailItem(SettingsScreen.TrimColon("Life Jackets & Dinghies"), GetFriendlyLifeJacketsAndDinghies(flightPlan.LifeJackets, flightPlan.Dinghies)) { Style = TableCellLayout.Value1, Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += new System.EventHandler(OnLifeJacketsDinghiesClicked);
			textField = new TableViewBoundTextFieldItem(SettingsScreen.TrimColon(LanguageStrings.LabelFlightplanAircraftColourMarkings), flightPlan, "AircraftColourAndMarkings");
			textField.MakeUppercase = true;
			items.Add(textField);
			textField = new TableViewBoundTextFieldItem(SettingsScreen.TrimColon(LanguageStrings.LabelFlightplanSafetyRemarks), flightPlan, "Remarks");
			textField.MakeUppercase = true;
			items.Add(textField);
			textField = new TableViewBoundTextFieldItem(SettingsScreen.TrimColon(LanguageStrings.LabelFlightplanPilotInCommand), flightPlan, "PilotInCommand");
			textField.MakeUppercase = true;
			items.Add(textField);
			categories.Add(new TableViewCategory(LanguageStrings.HeadingFlightplanSupplementaryDetails, items));

			// Extra Addresses
			items = new List<TableViewItem>();
			// Bound to this screen rather than the plan, so edits go through the ExtraAddresses
			// setter and its validation.
			items.Add(new TableViewBoundTextViewItem(ScaledRendering.MM(20), this, "ExtraAddresses"));
			(items[items.Count - 1] as TableViewBoundTextViewItem).InputType |= InputTypes.TextFlagMultiLine | InputTypes.TextFlagCapCharacters;
			categories.Add(new TableViewCategory(LanguageStrings.HeadingExtraAddresses, items));

			return new TableViewItemSource(categories);
		}

		/// <summary>
		/// Builds a standalone editor whose switches and steppers are bound directly to the given
		/// lifeJackets and dinghies objects.
		/// </summary>
		public static SimpleTableViewController CreateLifeJacketsDinghiesScreen(LifeJackets lifeJackets, Dinghies dinghies)
		{
			var categories = new List<TableViewCategory>();
			var items = new List<TableViewItem>();

			items.Add(new TableViewBoundSwitchItem("Life Jackets Carried", lifeJackets, "General"));
			items.Add(new TableViewBoundSwitchItem("Equipped with Light(s)", lifeJackets, "Light"));
			items.Add(new TableViewBoundSwitchItem("Fluorescent", lifeJackets, "Fluorescent"));
			items.Add(new TableViewBoundSwitchItem("Equipped with UHF Radio", lifeJackets, "Uhf"));
			items.Add(new TableViewBoundSwitchItem("Equipped with VHF Radio", lifeJackets, "Vhf"));
			categories.Add(new TableViewCategory(LanguageStrings.HeadingFlightplanLifeJackets, items));

			items = new List<TableViewItem>();

			// Dinghy number and capacity steppers are unbounded, like the aircraft count.
			items.Add(new TableViewBoundStepperItem(SettingsScreen.TrimColon(LanguageStrings.LabelNumber), Double.MinValue, Double.MaxValue, 1, dinghies, "Number"));
			items.Add(new TableViewBoundStepperItem(SettingsScreen.TrimColon(LanguageStrings.LabelCapacity), Double.MinValue, Double.MaxValue, 1, dinghies, "Capacity"));
			items.Add(new TableViewBoundSwitchItem(SettingsScreen.TrimColon(LanguageStrings.LabelCovered), dinghies, "Cover"));
			var field = new TableViewBoundTextFieldItem(SettingsScreen.TrimColon(LanguageStrings.LabelColour), dinghies, "Colour");
			field.MakeUppercase = true;
			items.Add(field);
			categories.Add(new TableViewCategory(LanguageStrings.HeadingFlightplanDinghies, items));

			return new PredefinedListScreen(categories) { Title = "Life Jackets & Dinghies" };
		}

		private void OnLifeJacketsDinghiesClicked(object sender, EventArgs e)
		{
			// Passes the plan's own LifeJackets and Dinghies values into the sub-screen.
			UserInterfaceHelpers.PushOnStack(CreateLifeJacketsDinghiesScreen(flightPlan.LifeJackets, flightPlan.Dinghies));
		}

		public static SimpleTableViewController CreateSurvivalEquipmentScreen(SurvivalEquipment survivalEquipment)
		{
			var categories = new List<TableViewCategory>();
			var items = new List<TableViewItem>();

			items.Add(new TableViewBoundSwitchItem("Polar", survivalEquipment, "Polar"));
			items.Add(new TableViewBoundSwitchItem("Desert", survivalEquipment, "Desert"));
			items.Add(new TableViewBoundSwitchItem("Maritime", survivalEquipment, "Maritime"));
			items.Add(new TableViewBoundSwitchItem("Jungle", survivalEquipment, "Jungle"));
			categories.Add(new TableViewCategory(null, items));

			return new PredefinedListScreen(categories) { Title = LanguageStrings.HeadingFlightplanSurvivalEquipment };
		}

		private void OnSurvivalEquipmentClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.PushOnStack(CreateSurvivalEquipmentScreen(flightPlan.SurvivalEquipment));
		}

		public static SimpleTableViewController CreateEmergencyRadioScreen(EmergencyRadio emergencyRadio)
		{
			var categories = new List<TableViewCategory>();
			var items = new List<TableViewItem>();

			items.Add(new TableViewBoundSwitchItem("UHF", emergencyRadio, "Uhf"));
			items.Add(new TableViewBoundSwitchItem("VHF", emergencyRadio, "Vhf"));
			// The switch is labelled "ELT", but it is bound to the property named Elba.
			items.Add(new TableViewBoundSwitchItem("ELT", emergencyRadio, "Elba"));
			categories.Add(new TableViewCategory(null, items));

			return new PredefinedListScreen(categories) { Title = LanguageStrings.HeadingFlightplanEmergencyRadio };
		}

		private void OnEmergencyRadioClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.PushOnStack(CreateEmergencyRadioScreen(flightPlan.EmergencyRadio));
		}

		/// <summary>
		/// Maps every level type to display text, including Metric and StandardLevel, which the
		/// form itself never offers. Any other value throws NotSupportedException.
		/// </summary>
		public static string GetFriendlyCruisingLevel(CruisingLevelType type)
		{
			switch (type)
			{
				case CruisingLevelType.Vfr:
					return "VFR";
				case CruisingLevelType.Altitude:
					return "Altitude";
				case CruisingLevelType.FlightLevel:
					return "Flight Level";
				case CruisingLevelType.Metric:
					return "Metric";
				case CruisingLevelType.StandardLevel:
					return "Standard Level";
				default:
					throw new NotSupportedException();
			}
		}

		public static string GetFriendlyLifeJacketsAndDinghies(LifeJackets lifeJackets, Dinghies dinghies)
		{
			// For example, life jackets with General and Uhf set plus one yellow dinghy give "Yes,
			// UHF, 1, (YELLOW)" where the list separator is a comma.
			return GetFriendlyLifeJackets(lifeJackets) + CultureInfo.CurrentCulture.TextInfo.ListSeparator + " " + GetFriendlyDinghies(dinghies);
		}

		/// <summary>
		/// A count of zero or less shows the none label and ignores the colour. For example, Number
		/// 2 with Colour "RED" gives "2, (RED)" where the list separator is a comma.
		/// </summary>
		public static string GetFriendlyDinghies(Dinghies value)
		{
			string s;
			if (value.Number > 0)
			{
				s = value.Number.ToString(CultureInfo.CurrentCulture);
				if (value.Colour.Length > 0)
					s += CultureInfo.CurrentCulture.TextInfo.ListSeparator + " (" + value.Colour + ")";
			}
			else s = LanguageStrings.DataNone;
			return s;
		}

		/// <summary>
		/// Lists each flag that is set, in a fixed order; General shows as "Yes". For example,
		/// General and Vhf give "Yes, VHF", and no flags give the none label.
		/// </summary>
		public static string GetFriendlyLifeJackets(LifeJackets value)
		{
			string s = string.Empty;
			AddBoolean(ref s, value.General, "Yes");
			AddBoolean(ref s, value.Light, "Light");
			AddBoolean(ref s, value.Fluorescent, "Fluorescent");
			AddBoolean(ref s, value.Uhf, "UHF");
			AddBoolean(ref s, value.Vhf, "VHF");
			if (s.Length == 0)
				s = LanguageStrings.DataNone;
			return s;
		}

		/// <summary>
		/// Same pattern as the life-jacket summary; for example, Desert and Jungle give "Desert,
		/// Jungle".
		/// </summary>
		public static string GetFriendlySurvivalEquipment(SurvivalEquipment value)
		{
			string s = string.Empty;
			AddBoolean(ref s, value.Polar, "Polar");
			AddBoolean(ref s, value.Desert, "Desert");
			AddBoolean(ref s, value.Maritime, "Maritime");
			AddBoolean(ref s, value.Jungle, "Jungle");
			if (s.Length == 0)
				s = LanguageStrings.DataNone;
			return s;
		}

		/// <summary>
		/// For example, Uhf and Elba set give "UHF, ELT".
		/// </summary>
		public static string GetFriendlyEmergencyRadio(EmergencyRadio value)
		{
			string s = string.Empty;
			AddBoolean(ref s, value.Uhf, "UHF");
			AddBoolean(ref s, value.Vhf, "VHF");
			AddBoolean(ref s, value.Elba, "ELT");
			if (s.Length == 0)
				s = LanguageStrings.DataNone;
			return s;
		}

		/// <summary>
		/// Appends the text only when the flag is set, and puts the separator only between items,
		/// so the result never starts with one.
		/// </summary>
		private static void AddBoolean(ref string s, bool value, string friendly)
		{
			if (value)
			{
				if (s.Length > 0)
					s += CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ";
				s += friendly;
			}
		}

		/// <summary>
		/// Fresh lists are parsed from the plan's current strings each time, so the editor always
		/// opens on the plan's present equipment.
		/// </summary>
		private void OnEquipmentClick(object sender, EventArgs e)
		{
			// Equipment
			equipmentListCna = new AircraftEquipmentList();
			equipmentListSurv = new AircraftEquipmentList();
			// Converts S as standard equipment to LOV
			string equipment1 = flightPlan.Equipment1;
			// Replace converts every "S" in the string. For example, "SDG" becomes "LOVDG" before
			// it is parsed.
			if (equipment1.IndexOf("S") != -1)
				equipment1 = equipment1.Replace("S", "LOV");
			// Parse the CNA equipment
			AircraftEquipmentList.Parse(equipmentListCna, equipment1, AircraftEquipmentList.CommunicationNavigationApproach);
			// Parse the surveillance equipment
			AircraftEquipmentList.Parse(equipmentListSurv, flightPlan.Equipment2, AircraftEquipmentList.Surveillance);

			// Create a new equipment editor
			equipmentEditorScreen = new EquipmentEditorScreen(equipmentListCna, equipmentListSurv, null);
			// The event handler for when the equipment changes
			equipmentEditorScreen.SelectedEquipmentChanged += new EventHandler(OnSelectedEquipmentChanged);
			// The handler above writes each selection change back to the plan, so no explicit save
			// is needed when the editor closes.
			UserInterfaceHelpers.PushOnStack(equipmentEditorScreen);
		}

		// Called as the selected equipment changes.
		private void OnSelectedEquipmentChanged(object sender, EventArgs e)
		{
			// Get the E1 equipment text.
			string cnaText = AircraftEquipmentList.GetCnaText(equipmentListCna);
			// Get the E2 equipment text.
			string survText = AircraftEquipmentList.GetSurvText(equipmentListSurv);
			// Write the lists back to the flightplan.
			flightPlan.Equipment1 = cnaText;
			// Both strings are regenerated from the lists, so a plan that held "S" now stores its
			// expanded letters.
			flightPlan.Equipment2 = survText;
		}

		/// <summary>
		/// The setter stores the text and refreshes the button before it validates. An invalid
		/// value therefore stays stored, keeps Continue disabled, and is also reported to the
		/// caller as an ArgumentException.
		/// </summary>
		public string ExtraAddresses
		{
			get { return extraAddresses; }
			set
			{
				// Compared with the uppercased stored text, so retyping the same addresses in
				// lower case still counts as a change.
				if (value != extraAddresses)
				{
					extraAddresses = value.ToUpperInvariant();
					UpdateNextButton();
					// The raw value is checked here, but only its length matters. For example,
					// "egllzpzx abc" is stored as "EGLLZPZX ABC", and "abc" has 3 characters, so
					// it throws.
					if (GetExtraAddresses(value) == null)
						throw new ArgumentException();
				}
			}
		}

		// Parse the given extra addresses which are space separated and return a string[].  Return
		// null for an error.
		private string[] GetExtraAddresses(string value)
		{
			// Only the space character separates addresses, and runs of spaces are dropped. An
			// empty string yields an empty array, not null, so having no extra addresses is valid.
			string[] addresses = value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string address in addresses)
				if (address.Length != 8)
					return null;
			return addresses;
		}
	}

	/// <summary>
	/// Lets the minute-based stepper edit a TimeSpan property. The minimum, maximum and increment
	/// are all in minutes.
	/// </summary>
	class TimeSpanItem : TableViewBoundStepperItem
	{
		public TimeSpanItem(string text, int minimumMinutes, int maximumMinutes, int incrementMinutes, object classInstance, string propertyName)
			: base(text, minimumMinutes, maximumMinutes, incrementMinutes, classInstance, propertyName)
		{
		}

		protected override double GetValueForEditor(object propertyValue)
		{
			// Convert.ToInt32 rounds to the nearest whole minute, with halves going to the even
			// number. For example, 1 hour 30 minutes gives 90, and 90.5 minutes also gives 90.
			return Convert.ToInt32(((TimeSpan)propertyValue).TotalMinutes);
		}

		protected override void PushValueFromEditor(double value)
		{
			// Converts the stepper's minute count back to a TimeSpan before storing it; for
			// example, 125 becomes 2 hours 5 minutes.
			TimeSpan ts = TimeSpan.FromMinutes(value);
			CurrentValue = ts;
		}

		protected override string FormatEditorValue(double editorValue)
		{
			TimeSpan ts = TimeSpan.FromMinutes(editorValue);
			// The displayed text comes from the default formatting options, not from a format
			// string on this item.
			return FormattingOptions.Default.FormatTimeSpan(ts);
		}
	}
}
