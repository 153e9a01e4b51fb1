using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// Edits an aircraft of the library, as the desktop AircraftPropertiesWindow does: its name,
	/// registration, symbol, fuel and weights are edited here, and its fuel tanks, loading points,
	/// power settings, equipment and checklists on the screens this one opens. Every edit goes
	/// straight into the aircraft; Save Changes adds it to the library when asked to, saves its
	/// file and closes the editor.
	/// </summary>
	internal class AircraftEditorScreen : SimpleTableViewController
	{
		private AircraftManager aircraftManager;
		private Aircraft aircraft;
		private bool addToLibraryOnCompletion;
		private AircraftTypeSelector typeSelector;
		private TableViewButton saveButton;

		public AircraftEditorScreen(AircraftManager aircraftManager, Aircraft aircraft, bool addToLibraryOnCompletion, bool allowFastJet)
		{
			this.aircraftManager = aircraftManager;
			this.aircraft = aircraft;
			this.addToLibraryOnCompletion = addToLibraryOnCompletion;

			Title = aircraft.Name;

			// The fast-jet symbol is offered only when the display options enable it.
			this.typeSelector = new AircraftTypeSelector(allowFastJet);
			this.typeSelector.SymbolType = this.aircraft.AirframeType;
			this.typeSelector.SymbolTypeChanged += OnSymbolTypeChanged;

			this.saveButton = new TableViewButton(LanguageStrings.ButtonSaveChanges, OnSaveButtonClick) { Color = PelroZoColorTable.GreenButtonColor };
			RightButton = this.saveButton;
		}

		private void OnSymbolTypeChanged(object sender, EventArgs e)
		{
			this.aircraft.AirframeType = this.typeSelector.SymbolType;
		}

		/// <summary>
		/// Completes the edit the way the desktop window's OK does: a failure shows the error and
		/// keeps the editor open, with the edits already on the aircraft. An aircraft with no file
		/// is not saved, yet the editor still closes.
		/// </summary>
		private void OnSaveButtonClick(object sender, EventArgs e)
		{
			try
			{
				if (this.addToLibraryOnCompletion)
				{
					this.aircraftManager.AddNewAircraft(this.aircraft);
					// Added once: a later press only saves the file.
					this.addToLibraryOnCompletion = false;
				}

				AircraftFile file = this.aircraftManager.FindFileForAircraft(this.aircraft);
				if (file != null)
				{
					this.aircraftManager.SaveChanges(file);
				}
			}
			catch (Exception ex)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
				return;
			}

			UserInterfaceHelpers.PopFromStack();
		}

		private void AddDetailItem(List<TableViewItem> items, string text, Func<DisplayViewGroup> createScreen)
		{
			items.Add(new TableViewItem(text) { Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += delegate { UserInterfaceHelpers.PushOnStack(createScreen()); };
		}

		/// <summary>
		/// The aircraft's name and registration, its symbol, then its fuel type and how its fuel is
		/// measured; these fuel items are returned for the caller to add to.
		/// </summary>
		internal static List<TableViewItem> AddIdentityAndFuelItems(SimpleTableViewController screen, Aircraft aircraft, AircraftTypeSelector typeSelector, List<TableViewCategory> categories)
		{
			List<TableViewItem> items = new List<TableViewItem>();

			items.Add(new TableViewBoundTextFieldItem(SettingsScreen.TrimColon(LanguageStrings.LabelName), aircraft, "Name")
			{
				InputType = Android.Text.InputTypes.TextFlagCapWords
			});
			items.Add(new TableViewBoundTextFieldItem("Registration", aircraft, "Registration")
			{
				MakeUppercase = true
			});

			categories.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			items.Add(new TableViewControlHostItem(typeSelector));

			categories.Add(new TableViewCategory(SettingsScreen.TrimColon(LanguageStrings.LabelSymbol), items));

			items = new List<TableViewItem>();

			object[] fuelTypes = new object[] { FuelType.AvGas100LL, FuelType.AvGasUL91, FuelType.Mogas, FuelType.JetA, FuelType.MoDiesel, FuelType.Electricity };
			string[] fuelNames = new string[fuelTypes.Length];
			for (int i = 0; i < fuelTypes.Length; i++)
			{
				fuelNames[i] = WeightBalanceFuel.GetFriendlyFuelType((FuelType)fuelTypes[i]);
			}
			items.Add(new TableViewEnumItem2(screen, SettingsScreen.TrimColon(LanguageStrings.LabelFuelType), aircraft, "FuelType", fuelTypes, fuelNames));
			// The tanks and fuel burn are shown in volume or mass units by this choice.
			items.Add(new TableViewEnumItem2(screen, "Fuel Measured By", aircraft, "FuelMeasurementType", FuelMeasurementType.Volume, FuelMeasurementType.Weight));
			return items;
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items = AddIdentityAndFuelItems(this, aircraft, typeSelector, categories);

			// Taxi and landing fuel are stored in base units and shown in the aircraft's fuel units.
			string fuelUnits = "{0:f1} " + aircraft.GetFuelUnits();
			items.Add(new DoubleBoundTextField(SettingsScreen.TrimColon(LanguageStrings.LabelTaxiTakeoff), aircraft, "TaxiFuel", fuelUnits) { FormatFunction = aircraft.ConvertFuel, ParseFunction = aircraft.ConvertFuelBack, ClearsOnFocus = true });
			items.Add(new DoubleBoundTextField(SettingsScreen.TrimColon(LanguageStrings.LabelLanding), aircraft, "LandingFuel", fuelUnits) { FormatFunction = aircraft.ConvertFuel, ParseFunction = aircraft.ConvertFuelBack, ClearsOnFocus = true });
			AddDetailItem(items, LanguageStrings.HeadingFuelTanks, () => new LoadingPointsListScreen(aircraft, true));

			categories.Add(new TableViewCategory(LanguageStrings.HeadingFuel, items));

			items = new List<TableViewItem>();
			items.Add(new DoubleBoundTextField(SettingsScreen.TrimColon("Empty Weight"), aircraft, "EmptyWeight", "{0:f1} " + FormattingOptions.Default.GetMassUnits()) { FormatFunction = FormattingOptions.Default.ConvertMass, ParseFunction = FormattingOptions.Default.ConvertMassBack });
			items.Add(new DoubleBoundTextField(SettingsScreen.TrimColon(LanguageStrings.LabelMaximumWeight), aircraft, "MaximumWeight", "{0:f1} " + FormattingOptions.Default.GetMassUnits()) { FormatFunction = FormattingOptions.Default.ConvertMass, ParseFunction = FormattingOptions.Default.ConvertMassBack });
			AddDetailItem(items, SettingsScreen.TrimColon(LanguageStrings.LabelLoadingPoints), () => new LoadingPointsListScreen(aircraft, false));

			categories.Add(new TableViewCategory(LanguageStrings.HeadingWeightAndBalance, items));

			items = new List<TableViewItem>();
			AddDetailItem(items, LanguageStrings.HeadingPowerSettings, () => new CruiseProfilesEditorScreen(Context, aircraft));
			AddDetailItem(items, LanguageStrings.WindowAircraftEquipmentEditor, () => new EquipmentEditorScreen(aircraft.EquipmentListCna, aircraft.EquipmentListSurv, aircraft));
			AddDetailItem(items, "Checklists", () => new ChecklistBundleEditorScreen(aircraftManager, aircraft));

			categories.Add(new TableViewCategory(null, items));

			return new TableViewItemSource(categories);
		}
	}
}
