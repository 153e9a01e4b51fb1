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
			List<TableViewItem> items = AircraftEditorScreen.AddIdentityAndFuelItems(this, aircraft, typeSelector, categories);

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
