/*
 * Builds the tools menu for one airfield as a table. PopulateCore assembles the categories in a
 * fixed order, and the frequency and find helpers each add their category only when the airfield
 * has matching data. Click handlers either push a list screen built from the airfield's
 * frequencies or mapped entities, or dismiss popovers and hand off to the planning screen. Each
 * find-list row carries its entity in Tag, and one shared handler reads it back to ask the
 * environment's highlighting service to highlight that entity.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	internal class AirfieldToolsScreen : UI.SimpleTableViewController
	{
		public AirfieldToolsScreen(ApplicationEnvironment environment, PlanningScreen mainScreen, Aviation.Aerodrome airfield)
			: base(environment.Interface)
		{
			this.environment = environment;
			this.mainScreen  = mainScreen;
			this.airfield    = airfield;

			// The title comes from the airfield itself, so every screen built for the same
			// aerodrome shows the same heading.
			Title = Briefing.PlateListScreenBase.GetAirfieldName(airfield);
		}

		/// <summary>
		/// Categories appear in this order: pilot log, frequencies when any exist, find rows when
		/// any apply, then approach information.
		/// </summary>
		protected override UI.TableViewItemSource PopulateCore()
		{
			var categories = new List<TableViewCategory>();

			// Pilot Log
			var items = new List<TableViewItem>();
			items.Add(new TableViewItem(Properties.LanguageStrings.ButtonPilotLog));
			// The handler goes on the row just added, because the row is only reachable through
			// the list by index.
			items[items.Count - 1].Clicked += OnPilotLogClicked;
			categories.Add(new TableViewCategory(null, items));

			AddFrequencies(categories);

			AddFindItems(categories);

			// Approach Information
			items = new List<TableViewItem>();
			items.Add(new TableViewItem(Properties.LanguageStrings.HeadingInformation) { Image = PelroZoGraphicResources.InfoImage });
			items[items.Count - 1].Clicked += OnApproachInformation;
			categories.Add(new TableViewCategory(null, items));

			return new UI.TableViewItemSource(categories);
		}

		private void OnApproachInformation(object sender, System.EventArgs e)
		{
			// On a phone the information screen is pushed onto the navigation stack. Otherwise,
			// popovers are closed so the main screen can show the approach information.
			if (Drawing.ScaledRendering.IsPhone)
			{
				var screen = new Planning.AdminInformationScreen(this.Context,
					this.airfield, this.mainScreen.Environment.FuelPriceManager);
				UserInterfaceHelpers.PushOnStack(screen);
			}
			else
			{
				UserInterfaceHelpers.DismissPopovers();
				this.mainScreen.ShowApproachInfoScreen(this.airfield);
			}
		}

		private void AddFindItems(List<TableViewCategory> categories)
		{
			// An airfield with no mapped entities gets no find category.
			if (this.airfield.MappedEntities.Length == 0)
				return;

			bool taxiways = false;
			bool holds = false;
			bool buildings = false;

			// The else-if chain counts each entity under the first type it matches. A taxiway sets
			// its flag only when its Text is non-empty, so an airfield whose taxiways are all
			// unlabelled gets no taxiway row.
			foreach (var entity in this.airfield.MappedEntities)
			{
				if (entity is Aviation.AirfieldBusiness)
					buildings = true;
				else if (entity is Aviation.AirfieldHold)
					holds = true;
				else if (entity is Aviation.AirfieldTaxiwayCentreline && ((Aviation.AirfieldTaxiwayCentreline)entity).Text.Length != 0)
					taxiways = true;
			}

			// When no flag is set, the method returns here so that no empty category is added.
			if (!taxiways && !holds && !buildings)
				return;

			var items = new List<TableViewItem>();

			if (taxiways)
			{
				items.Add(new TableViewItem("Find Taxiway") { Accessory = TableCellAccessory.RightArrow });
				items[items.Count - 1].Clicked += OnFindTaxiwayClicked;
			}
			if (holds)
			{
				items.Add(new TableViewItem("Find Hold") { Accessory = TableCellAccessory.RightArrow });
				items[items.Count - 1].Clicked += OnFindHoldClicked;
			}
			if (buildings)
			{
				items.Add(new TableViewItem("Find Place") { Accessory = TableCellAccessory.RightArrow });
				items[items.Count - 1].Clicked += OnFindBusinessClicked;
			}
			categories.Add(new TableViewCategory(null, items));
		}

		private void OnFindTaxiwayClicked(object sender, System.EventArgs e)
		{
			var taxiways = new List<Aviation.AirfieldTaxiwayCentreline>(
				from entity in this.airfield.MappedEntities
				where entity is Aviation.AirfieldTaxiwayCentreline
				select (Aviation.AirfieldTaxiwayCentreline)entity);
			// This sorts by Text with string.CompareTo, which uses a culture-sensitive comparison.
			// Unlabelled taxiways are kept through the sort and dropped in the loop below.
			taxiways.Sort(delegate(Aviation.AirfieldTaxiwayCentreline s1, Aviation.AirfieldTaxiwayCentreline s2) {
					return s1.Text.CompareTo(s2.Text); });

			// build list items
			var items = new List<TableViewItem>();
			foreach (var taxiway in taxiways)
			{
				// Skipping empty Text keeps the list in step with the flag in AddFindItems, so no
				// blank rows appear.
				if (taxiway.Text.Length != 0)
				{
					items.Add(new TableViewItem(taxiway.Text));
					items[items.Count - 1].Tag = taxiway;
					items[items.Count - 1].Clicked += OnHighlightEntityClicked;
				}
			}

			var screen = new PredefinedListScreen(this, items) { Title = "Find Taxiway" };
			UserInterfaceHelpers.PushOnStack(screen);
		}

		private void OnHighlightEntityClicked(object sender, System.EventArgs e)
		{
			// The sender is cast to a row because this handler is only attached to find-list rows,
			// and each of those rows has its entity stored in Tag.
			var item = (TableViewItem)sender;

			UserInterfaceHelpers.DismissPopovers();

			var entity = (global::Garvelix.Mapping.Entity)item.Tag;

			// The entity is passed along with the geometry taken from it.
			environment.HighlightingService.RequestHighlight(entity, Garvelix.Mapping.Entity.GetGeometry(entity));
		}

		private void OnFindHoldClicked(object sender, System.EventArgs e)
		{
			var holds = new List<Aviation.AirfieldHold>(
				from entity in this.airfield.MappedEntities
				where entity is Aviation.AirfieldHold
				select (Aviation.AirfieldHold)entity);
			holds.Sort(delegate(Aviation.AirfieldHold s1, Aviation.AirfieldHold s2) {
					return s1.Text.CompareTo(s2.Text); });

			// build list items
			var items = new List<TableViewItem>();
			foreach (var hold in holds)
			{
				// Every hold gets a row here, including any whose Text is empty.
				items.Add(new TableViewItem(hold.Text));
				items[items.Count - 1].Tag = hold;
				items[items.Count - 1].Clicked += OnHighlightEntityClicked;
			}

			var screen = new PredefinedListScreen(this, items) { Title = "Find Hold" };
			UserInterfaceHelpers.PushOnStack(screen);
		}

		private void OnFindBusinessClicked(object sender, System.EventArgs e)
		{
			var businesses = new List<Aviation.AirfieldBusiness>(
				from entity in this.airfield.MappedEntities
				where entity is Aviation.AirfieldBusiness
				select (Aviation.AirfieldBusiness)entity);
			businesses.Sort(delegate(Aviation.AirfieldBusiness s1, Aviation.AirfieldBusiness s2) {
					// Businesses are ordered and labelled by Name, not Text.
					return s1.Name.CompareTo(s2.Name); });

			// build list items
			var items = new List<TableViewItem>();
			foreach (var business in businesses)
			{
				items.Add(new TableViewItem(business.Name));
				items[items.Count - 1].Tag = business;
				items[items.Count - 1].Clicked += OnHighlightEntityClicked;
			}

			var screen = new PredefinedListScreen(this, items) { Title = "Find Business" };
			UserInterfaceHelpers.PushOnStack(screen);
		}

		private void AddFrequencies(List<TableViewCategory> categories)
		{
			if (this.airfield.Frequencies.Count == 0)
				return;

			// Two or fewer frequencies are listed inline under a heading. For example, three
			// frequencies collapse into a single arrow row that opens the full list.
			if (this.airfield.Frequencies.Count <= 2)
			{
				var items = new List<TableViewItem>();
				int count = 0;
				foreach (var radioStation in this.airfield.Frequencies)
				{
					// The label is the Callsign, or the Designation when the Callsign is empty.
					// The "000.000" format pads the value, so 118.5 shows as "118.500" and 12.25
					// shows as "012.250".
					items.Add(new Briefing.TableViewThreeItem(
						radioStation.Callsign.Length != 0 ? radioStation.Callsign : radioStation.Designation,
						radioStation.Qualifier, radioStation.FrequencyMhz.ToString("000.000"), Color.Transparent));
					// The loop stops after the second row is added.
					if (++count == 2)
						break;
				}
				categories.Add(new TableViewCategory(Properties.LanguageStrings.HeadingFrequencies, items));
			}
			else
			{
				var items = new List<TableViewItem>();
				items.Add(new TableViewItem(Properties.LanguageStrings.HeadingFrequencies)
					{
						Accessory = TableCellAccessory.RightArrow,
					});
				items[items.Count - 1].Clicked += OnFrequenciesClicked;
				categories.Add(new TableViewCategory(null, items));
			}
		}

		private void OnFrequenciesClicked(object sender, System.EventArgs e)
		{
			var categories = new List<TableViewCategory>();

			var items = new List<TableViewItem>();
			// Every frequency is listed in a single unheaded category, using the same label and
			// format as the inline rows.
			foreach (var radioStation in this.airfield.Frequencies)
				items.Add(new Briefing.TableViewThreeItem(radioStation.Callsign.Length != 0 ? radioStation.Callsign : radioStation.Designation,
					radioStation.Qualifier, radioStation.FrequencyMhz.ToString("000.000"), Color.Transparent));
			categories.Add(new TableViewCategory(null, items));

			var screen = new PredefinedListScreen(this, categories) { Title = Properties.LanguageStrings.HeadingFrequencies };
			UserInterfaceHelpers.PushOnStack(screen);
		}

		private void OnPilotLogClicked(object sender, System.EventArgs e)
		{
			// Popovers are closed before the planning screen shows the log.
			UserInterfaceHelpers.DismissPopovers();
			this.mainScreen.ShowPilotLog();
		}

		/// <summary>
		/// These fields are set once in the constructor and then read by every handler.
		/// </summary>
		private ApplicationEnvironment environment;
		private PlanningScreen mainScreen;
		private Aviation.Aerodrome airfield;
	}
}
