using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// First page of the create-aircraft wizard: the aircraft's name, registration, symbol and
	/// fuel. Next opens the second page, which asks for the fuel tank, seating, weights and cruise.
	/// </summary>
	internal class CreateAircraftWizard1 : SimpleTableViewController
	{
		/// <summary>
		/// Made the way the desktop program makes an aircraft from scratch. It comes with one fuel
		/// tank and one cruise profile, which the second page needs; its seats and balance
		/// envelope are replaced there.
		/// </summary>
		public static Aircraft CreateNewAircraft()
		{
			return Aircraft.CreatePA28("New Aircraft");
		}

		public CreateAircraftWizard1(
			AircraftManagementScreen aircraftManagementScreen,
			AircraftManager aircraftManager,
			Aircraft newAircraft,
			bool allowFastJet)
		{
			this.aircraftManagementScreen = aircraftManagementScreen;
			this.aircraftManager = aircraftManager;

			this.aircraft = newAircraft;

			this.Title = LanguageStrings.ButtonAddAircraft;

			// The fast-jet symbol is offered only when the display options enable it.
			this.typeSelector = new AircraftTypeSelector(allowFastJet);
			this.typeSelector.SymbolType = this.aircraft.AirframeType;
			this.typeSelector.SymbolTypeChanged += OnSymbolTypeChanged;
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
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
			items.Add(new TableViewControlHostItem(this.typeSelector));

			categories.Add(new TableViewCategory(SettingsScreen.TrimColon(LanguageStrings.LabelSymbol), items));

			items = new List<TableViewItem>();

			object[] fuelTypes = new object[] { FuelType.AvGas100LL, FuelType.AvGasUL91, FuelType.Mogas, FuelType.JetA, FuelType.MoDiesel, FuelType.Electricity };
			string[] fuelNames = new string[fuelTypes.Length];
			for (int i = 0; i < fuelTypes.Length; i++)
			{
				fuelNames[i] = WeightBalanceFuel.GetFriendlyFuelType((FuelType)fuelTypes[i]);
			}
			items.Add(new TableViewEnumItem2(this, SettingsScreen.TrimColon(LanguageStrings.LabelFuelType), aircraft, "FuelType", fuelTypes, fuelNames));
			// The second page shows the tank and fuel burn in volume or mass units by this choice.
			items.Add(new TableViewEnumItem2(this, "Fuel Measured By", aircraft, "FuelMeasurementType", FuelMeasurementType.Volume, FuelMeasurementType.Weight));

			categories.Add(new TableViewCategory(LanguageStrings.HeadingFuel, items));

			items = new List<TableViewItem>();
			items.Add(new TableViewItem(LanguageStrings.ButtonNext) { Accessory = TableCellAccessory.RightArrow });
			items[items.Count-1].Clicked += new EventHandler(OnNext);

			categories.Add(new TableViewCategory(null, items));

			return new TableViewItemSource(categories);
		}

		private void OnSymbolTypeChanged(Object sender, EventArgs e)
		{
			this.aircraft.AirframeType = this.typeSelector.SymbolType;
		}

		private void OnNext(Object sender, EventArgs e)
		{
			UserInterfaceHelpers.PushOnStack(new CreateAircraftWizard2(this.aircraftManagementScreen, this.aircraftManager, this.aircraft));
		}

		private AircraftManagementScreen aircraftManagementScreen;
		private AircraftManager aircraftManager;
		private Aircraft aircraft;
		private AircraftTypeSelector typeSelector;
	}
}
