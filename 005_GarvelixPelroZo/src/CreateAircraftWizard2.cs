/*
 * Second step of an aircraft-creation wizard: it collects fuel tank, seating, weight and cruise
 * values for a new aircraft, then finalizes that aircraft. The constructor keeps the aircraft's
 * first fuel tank and the first entry of its first cruise profile. PopulateCore binds table fields
 * by property name to those objects, to the aircraft and to this page's own properties. Picking a
 * seating row stores the choice and rebuilds the table. Finish turns the collected values into
 * loading points, climb, descent and glide settings and a weight envelope, registers the aircraft
 * and returns to the management screen.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo
{
	internal class CreateAircraftWizard2 : SimpleTableViewController
	{
		public CreateAircraftWizard2(
			AircraftManagementScreen aircraftManagementScreen,
			AircraftManager aircraftManager,
			Aircraft newAircraft)
		{
			this.aircraftManagementScreen = aircraftManagementScreen;
			this.aircraftManager = aircraftManager;

			this.aircraft = newAircraft;
			
			this.Title = this.aircraft.Name;

			// Only index 0 is used, so the aircraft must have at least one tank; an empty list
			// makes the indexer throw ArgumentOutOfRangeException.
			List<FuelLoadingPoint> fuelTanks = newAircraft.GetFuelTanks();
			this.fuelTank = fuelTanks[0];

			// The profiles are copied into a list so index 0 can be read; an empty sequence throws
			// here as well.
			IList<CruiseProfile> cruiseProfiles = new List<CruiseProfile>(newAircraft.GetCruiseProfiles());
			this.cruiseProfileEntry = cruiseProfiles[0].FirstEntry;
		}
		
		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items = new List<TableViewItem>();

			// The Capacity and DefaultValue fields bind to this wrapper around the tank rather
			// than to the tank itself.
			LoadingPointScreen lps = new LoadingPointScreen(this.aircraft, this.fuelTank);

			FormattingOptions fuelFormat = this.aircraft.CreateFuelFormatting();
			// The unit label depends on FuelMeasurementType: volume units for Volume, mass units
			// otherwise. "{0:f0}" shows whole numbers, so a capacity of 120.6 displays as 121.
			string fuelUnits = "{0:f0} " +
				(this.aircraft.FuelMeasurementType == FuelMeasurementType.Volume ? fuelFormat.GetLiquidVolumeUnits() : fuelFormat.GetMassUnits());

			items.Add(new DoubleBoundTextField(SettingsScreen.TrimColon(LanguageStrings.LabelCapacity), lps, "Capacity", fuelUnits) { ClearsOnFocus = true });
			items.Add(new DoubleBoundTextField("Default Value (Tabs)", lps, "DefaultValue", fuelUnits) { ClearsOnFocus = true });
			
			categories.Add(new TableViewCategory(LanguageStrings.HeadingFuelTank, items) { Footer = LanguageStrings.HelpAircraftWizardFuelTanks });

			items = new List<TableViewItem>();
			AddSeatingItem(items, SeatingConfiguration.OneSeat, this.SeatingConfiguration);
			AddSeatingItem(items, SeatingConfiguration.TwoSeatsTandem, this.SeatingConfiguration);
			AddSeatingItem(items, SeatingConfiguration.TwoSeatsSideBySide, this.SeatingConfiguration);
			AddSeatingItem(items, SeatingConfiguration.FourSeats, this.SeatingConfiguration);
			items.Add(new TableViewBoundSwitchItem("Separate Baggage Area", this, "HasBaggageArea"));
			
			categories.Add(new TableViewCategory("Seating Configuration", items));
			
			items = new List<TableViewItem>();
			// Weights are shown through ConvertMass and parsed back through ConvertMassBack, so
			// the aircraft keeps its own unit while the field shows the display unit with one
			// decimal.
			items.Add(new DoubleBoundTextField(SettingsScreen.TrimColon("Empty Weight"), aircraft, "EmptyWeight", "{0:f1} " + FormattingOptions.Default.GetMassUnits()) { FormatFunction = FormattingOptions.Default.ConvertMass, ParseFunction = FormattingOptions.Default.ConvertMassBack });
			items.Add(new DoubleBoundTextField(SettingsScreen.TrimColon(LanguageStrings.LabelMaximumWeight), aircraft, "MaximumWeight", "{0:f1} " + FormattingOptions.Default.GetMassUnits()) { FormatFunction = FormattingOptions.Default.ConvertMass, ParseFunction = FormattingOptions.Default.ConvertMassBack });

			categories.Add(new TableViewCategory(LanguageStrings.HeadingWeightAndBalance, items));


			items = new List<TableViewItem>();

			string fuelBurnUnits = this.aircraft.FuelMeasurementType == FuelMeasurementType.Volume ? fuelFormat.GetLiquidVolumeUnits() : fuelFormat.GetMassUnits();
			fuelBurnUnits = "{0:f1} " + fuelBurnUnits + "/hr";

			items.Add(new DoubleBoundTextField(SettingsScreen.TrimColon(LanguageStrings.LabelAirspeed), cruiseProfileEntry, "Airspeed", "{0:f0} " + FormattingOptions.Default.GetSpeedUnits()) {
				FormatFunction = FormattingOptions.Default.ConvertSpeed, ParseFunction = FormattingOptions.Default.ConvertSpeedBack, ClearsOnFocus = true
			});
			// This binds to this page's FuelBurn rather than to the entry, so the value passes
			// through the aircraft's fuel conversion in both directions.
			items.Add(new DoubleBoundTextField(SettingsScreen.TrimColon(LanguageStrings.LabelFuelBurn), this, "FuelBurn", fuelBurnUnits) { ClearsOnFocus = true });
			
			categories.Add(new TableViewCategory(SettingsScreen.TrimColon(LanguageStrings.LabelCruise), items));
			

			items = new List<TableViewItem>();
			items.Add(new TableViewItem("Finish") { Accessory = TableCellAccessory.None });
			// The handler is attached to the item just added, which is the only item in the final,
			// untitled category.
			items[items.Count-1].Clicked += new EventHandler(OnNext);

			categories.Add(new TableViewCategory(null, items));

			return new TableViewItemSource(categories);
		}

		/// <summary>
		/// The getter converts the stored burn for display, and the setter converts it back. A NaN
		/// value is ignored, leaving the stored burn unchanged.
		/// </summary>
		public double FuelBurn
		{
			get
			{
				return aircraft.ConvertFuel(this.cruiseProfileEntry.FuelBurn);
			}
			set
			{
				if (!Double.IsNaN(value))
				{
					this.cruiseProfileEntry.FuelBurn = aircraft.ConvertFuelBack(value);
				}
			}
		}

		/// <summary>
		/// The default is FourSeats, so that row carries the checkmark the first time the table is
		/// built.
		/// </summary>
		public SeatingConfiguration SeatingConfiguration { get; set; } = SeatingConfiguration.FourSeats;

		public bool HasBaggageArea { get; set; } = true;

		private void OnNext(Object sender, EventArgs e)
		{
			// This walks backwards so RemoveAt does not shift items not yet visited. It clears
			// every weight point, so pressing Finish again after a failed add does not duplicate
			// seats. Points of other types, such as fuel tanks, stay.
			for (int i = aircraft.LoadingPoints.Count - 1; i >= 0; i--)
			{
				if (aircraft.LoadingPoints[i] is WeightLoadingPoint)
				{
					aircraft.LoadingPoints.RemoveAt(i);
				}
			}

			// Each configuration adds one weight point per seat. A value outside these four cases
			// adds no seats.
			switch (this.SeatingConfiguration)
			{
				case SeatingConfiguration.OneSeat:
					aircraft.LoadingPoints.Add(new WeightLoadingPoint("Pilot", 100, 0, 0));
					break;
				case SeatingConfiguration.TwoSeatsTandem:
					aircraft.LoadingPoints.Add(new WeightLoadingPoint("Pilot", 150.0, 0, 0));
					aircraft.LoadingPoints.Add(new WeightLoadingPoint("Passenger", 50.0, 0, 0));
					break;
				case SeatingConfiguration.TwoSeatsSideBySide:
					aircraft.LoadingPoints.Add(new WeightLoadingPoint("Pilot", 100, 0, 0));
					aircraft.LoadingPoints.Add(new WeightLoadingPoint("Passenger", 100, 0, 0));
					break;
				case SeatingConfiguration.FourSeats:
					aircraft.LoadingPoints.Add(new WeightLoadingPoint("Pilot", 50, 0, 0));
					aircraft.LoadingPoints.Add(new WeightLoadingPoint("Front Passenger", 50, 0, 0));
					aircraft.LoadingPoints.Add(new WeightLoadingPoint("Rear Passenger 1", 150, 0, 0));
					aircraft.LoadingPoints.Add(new WeightLoadingPoint("Rear Passenger 2", 150, 0, 0));
					break;
			}

			if (this.HasBaggageArea)
			{
				aircraft.LoadingPoints.Add(new WeightLoadingPoint("Baggage", 200, 0, 0));
			}

			// Climb and descent reuse the single cruise airspeed and fuel burn, and both climb
			// burns get the same value.
			aircraft.ClimbProfile.IndicatedAirspeed = this.cruiseProfileEntry.Airspeed;
			aircraft.ClimbProfile.FuelBurnSeaLevel = this.cruiseProfileEntry.FuelBurn;
			aircraft.ClimbProfile.FuelBurnServiceCeiling = this.cruiseProfileEntry.FuelBurn;
			aircraft.DescentProfile.IndicatedAirspeed = this.cruiseProfileEntry.Airspeed;
			aircraft.DescentProfile.FuelBurn = this.cruiseProfileEntry.FuelBurn;
			// For example, a cruise airspeed of 110 gives 82.5, which Math.Round's default to-even
			// rounding makes 82.
			aircraft.GlideAirspeed = Math.Round(this.cruiseProfileEntry.Airspeed * 0.75);

			// The four pairs run from empty to maximum weight at 10, then from maximum back to
			// empty at 200, tracing a rectangle between the two entered weights.
			List<KeyValuePair<Double, Double>> cogEnvelope = new List<KeyValuePair<Double, Double>>();
			cogEnvelope.Add(new KeyValuePair<Double, Double>(10, aircraft.EmptyWeight));
			cogEnvelope.Add(new KeyValuePair<Double, Double>(10, aircraft.MaximumWeight));

			cogEnvelope.Add(new KeyValuePair<Double, Double>(200, aircraft.MaximumWeight));
			cogEnvelope.Add(new KeyValuePair<Double, Double>(200, aircraft.EmptyWeight));

			aircraft.WeightCogEnvelope = cogEnvelope;

			// On failure the message is shown and the method returns, so the page stays open and
			// the trip's aircraft is unchanged.
			try
			{
				this.aircraftManager.AddNewAircraft(this.aircraft);
			}
			catch (Exception ex)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
				return;
			}

			// The new aircraft is assigned to the trip only after it was added successfully.
			this.aircraftManagementScreen.Trip.Aircraft = this.aircraft;

			UserInterfaceHelpers.PopTo(this.aircraftManagementScreen);

			UserInterfaceServices.Instance.ShowMessage(String.Format(LanguageStrings.HelpAircraftWizardFinish, LanguageStrings.ButtonEditAircraft));
		}

		private void AddSeatingItem(List<TableViewItem> items, SeatingConfiguration value, SeatingConfiguration currentValue)
		{
			// Tag carries the enum value so the click handler can read it back from the sender.
			TableViewItem item = new TableViewItem(Obstruction.GetFriendlyEnum(typeof(SeatingConfiguration), value)) { Tag = value };
			item.Accessory = (value == currentValue ? TableCellAccessory.Checkmark : TableCellAccessory.None);
			item.Clicked += OnSeatingItemClicked;
			items.Add(item);
		}

		private void OnSeatingItemClicked(Object sender, EventArgs e)
		{
			// Populate rebuilds every category, which moves the checkmark to the chosen row.
			SeatingConfiguration value = (SeatingConfiguration)((TableViewItem)sender).Tag;
			this.SeatingConfiguration = value;
			Populate();
		}

		private AircraftManagementScreen aircraftManagementScreen;
		private AircraftManager aircraftManager;
		private Aircraft aircraft;
		/// <summary>
		/// Set once in the constructor; the fuel fields edit this tank through the
		/// LoadingPointScreen wrapper.
		/// </summary>
		private FuelLoadingPoint fuelTank;
		/// <summary>
		/// Airspeed is bound directly to this entry, and FuelBurn reaches it through the page's
		/// property; OnNext reads both.
		/// </summary>
		private CruiseProfileEntry cruiseProfileEntry;
	}
}
