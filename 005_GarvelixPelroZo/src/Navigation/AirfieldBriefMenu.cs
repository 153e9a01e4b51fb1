/*
 * Builds the menu for one aerodrome and sends each tapped row to an action. PopulateCore always
 * starts with an information row. It then adds ground search rows when the aerodrome is the
 * nearest one reported by the ground situation service, or approach rows when it is the centreline
 * plotter's implicit airfield. Each row carries its target in Tag, and the matching click handler
 * casts that back. The handler then pushes a list or approach screen, asks the highlighting
 * service to show a map entity, or changes the plotter's approach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	class AirfieldBriefMenu : SimpleTableViewController
	{
		ApplicationEnvironment environment;
		PlanningScreen mainScreen;
		Aerodrome airfield;
		
		public AirfieldBriefMenu (ApplicationEnvironment environment, PlanningScreen mainScreen, Aerodrome airfield)
		{
			this.environment = environment;
			this.mainScreen = mainScreen;
			this.airfield = airfield;
			Title = airfield.FriendlyNameAndIdentifier;
		}
		
		protected override TableViewItemSource PopulateCore ()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items;
			
			items = new List<TableViewItem>();
			// The information row goes in its own untitled category, so it is the first section
			// whichever later branch runs.
			items.Add(new TableViewItem(LanguageStrings.HeadingInformation) {
				Image = PelroZoGraphicResources.InfoImage
			});
			items[items.Count - 1].Clicked += this.OnApproachInformation;
			categories.Add (new TableViewCategory(null, items));
			
			// The ground branch is tested first, so an aerodrome that is both the nearest airfield
			// and the plotter's implicit airfield gets only ground search rows. An aerodrome that
			// is neither gets only the information row.
			if (environment.InFlightServices.GroundSituationService.NearestAirfield == airfield)
			{
				this.AddGroundFindItems(categories);
			}
			else if (environment.InFlightServices.ExtendedCentrelinePlotter.ImplicitAirfield == airfield)
			{
				this.AddApproachFindItems(categories);
				// While an explicit approach is active, a single cancel row replaces the visual
				// and instrument runway lists. The approach is then cleared in OnCancelApproach.
				if (environment.InFlightServices.ExtendedCentrelinePlotter.IsExplicitApproach)
				{
					items = new List<TableViewItem>();
					items.Add (new TableViewItem("Cancel Current Approach"));
					items[items.Count - 1].Clicked += this.OnCancelApproach;
					categories.Add (new TableViewCategory(null, items));
				}
				else
				{
					AddVisualApproachItems (categories);
					AddInstrumentApproachItems (categories);
				}
			}
			
			return new TableViewItemSource(categories);
		}
		
		void AddInstrumentApproachItems (List<TableViewCategory> categories)
		{
			List<TableViewItem> items;
			// With IFR off, the section offers only a switch. Its handler turns the option on and
			// calls Populate, after which this method reaches the runway list below.
			if (!environment.Options.PlanningOptions.Ifr)
			{
				items = new List<TableViewItem>();
				items.Add(new TableViewItem("Enable IFR Features"));
				items[items.Count - 1].Clicked += this.OnEnableIfrFeaturesClicked;
				categories.Add(new TableViewCategory("Make Instrument Approach", items));
				return;
			}
			
			// Runway identifiers come from the plate download manager, so a row appears only for
			// an identifier that both the plates and the aerodrome's runway ends know.
			string[] runwayIdentifiers = PlateHtmlOutput.GetRunwayIdentifiers(environment.PlanningServices.PlateDownloadManager, airfield);
			if (runwayIdentifiers.Length != 0)
			{
				items = new List<TableViewItem>();
				foreach (string identifier in runwayIdentifiers)
				{
					RunwayEnd runwayEnd = null;
					// The loop does not stop on a match, so if two ends share the identifier the
					// last one is used. Identifiers with no matching end produce no row.
					foreach (RunwayEnd end in airfield.RunwayEnds)
					{
						if (end.Identifier == identifier)
						{
							runwayEnd = end;
						}
					}
					
					if (runwayEnd != null)
					{
						items.Add(new TableViewItem(string.Format(LanguageStrings.LabelRunwayX, identifier)) {
							Tag = new RunwayAtAirfield(airfield, runwayEnd),
							Accessory = TableCellAccessory.RightArrow
						});
						items[items.Count - 1].Clicked += this.OnInstrumentRunwayClicked;
					}
				}
				
				// The section is left out when none of the plate identifiers matched a runway end.
				if (items.Count != 0)
				{
					categories.Add(new TableViewCategory("Make Instrument Approach", items));
				}
			}
		}
		
		void OnInstrumentRunwayClicked (object sender, EventArgs e)
		{
			RunwayAtAirfield runway = (RunwayAtAirfield) ((TableViewItem) sender).Tag;
			UserInterfaceHelpers.PushOnStack(new InstrumentApproachScreen(environment, runway));
		}
		
		void OnEnableIfrFeaturesClicked (object sender, EventArgs e)
		{
			environment.Options.PlanningOptions.Ifr = true;
			this.Populate();
		}
		
		void AddVisualApproachItems (List<TableViewCategory> categories)
		{
			if (airfield.Runways.Length == 0)
			{
				return;
			}
			
			List<TableViewItem> items = new List<TableViewItem>();
			// Each runway can yield two rows, one per end. An end is offered only when its true
			// bearing is not NaN, and the far end also needs a non-empty identifier. Both rows
			// show the same surface and length detail.
			foreach (Runway runway in airfield.Runways)
			{
				if (!Double.IsNaN(runway.BaseEnd.GetTrueBearing()))
				{
					items.Add(
						new TableViewDetailItem(
							string.Format(LanguageStrings.LabelRunwayX, 
							              runway.BaseEnd.Identifier),
							GetRunwayDetail(runway)
						)
						{ 
							Tag = new RunwayAtAirfield(airfield, runway.BaseEnd),
							Style = TableCellLayout.Value1
						}
					);
					items[items.Count - 1].Clicked += this.OnApproachRunwaySelected;
				}
				if (runway.FarEnd.Identifier.Length != 0 && !Double.IsNaN(runway.FarEnd.GetTrueBearing()))
				{
					items.Add(
						new TableViewDetailItem(
							string.Format(LanguageStrings.LabelRunwayX, 
							              runway.FarEnd.Identifier),
							GetRunwayDetail(runway)
						)
						{ 
							Tag = new RunwayAtAirfield(airfield, runway.FarEnd),
							Style = TableCellLayout.Value1
						}
					);
					items[items.Count - 1].Clicked += this.OnApproachRunwaySelected;
				}
			}
			
			// The category is added even if every end was skipped, which leaves an empty section.
			categories.Add (new TableViewCategory("Make Visual Approach", items));
		}

		string GetRunwayDetail (Runway runway)
		{
			// Joins the surface and the length in metres with the current culture's list
			// separator. For example, a surface printing as Grass, a separator of "," and a length
			// of 800 give "Grass, 800m".
			return runway.SurfaceType.ToString() + System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator + " " + runway.Length.ToString() + "m";
		}
		
		void OnCancelApproach (object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			environment.InFlightServices.ExtendedCentrelinePlotter.ClearExplicitApproach();
		}
		
		void OnApproachRunwaySelected (object sender, EventArgs e)
		{
			RunwayAtAirfield runway = (RunwayAtAirfield) ((TableViewItem) sender).Tag;
			UserInterfaceHelpers.PushOnStack(new VisualApproachScreen(environment, runway));
		}
		
		void OnApproachInformation (object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			mainScreen.Environment.HighlightingService.RequestHighlight(typeof(AirfieldsListScreen));
			mainScreen.Environment.HighlightingService.RequestHighlight(this.airfield);
		}
		
		void AddApproachFindItems (List<TableViewCategory> categories)
		{
			// The list constructor copies the aerodrome's reporting points, so RemoveAll does not
			// touch the source. Only circuit and joining points are kept, and when none are left
			// no category is added.
			List<VisualReportingPoint> validVrps = new List<VisualReportingPoint>(airfield.GetVisualReportingPoints(environment.DataManager.WaypointManager.VisualReportingPointManager));
			validVrps.RemoveAll(vrp => !IsSuitableVrpType(vrp.Type));
			if (validVrps.Count == 0)
			{
				return;
			}
			
			List<TableViewItem> items = new List<TableViewItem>();
			if (validVrps.Count != 0)
			{
				// The filtered list itself is stored in Tag and handed to OnFindVrpClicked.
				items.Add(new TableViewItem("Find VRP")
				          { 
					Accessory = TableCellAccessory.RightArrow,
					Tag = validVrps
				});
				items[items.Count - 1].Clicked += this.OnFindVrpClicked;
			}
			
			categories.Add(new TableViewCategory(null, items));
		}
		
		bool IsSuitableVrpType (ReportingPointType type)
		{
			if (type == ReportingPointType.Circuit || type == ReportingPointType.Joining)
			{
				return true;
			}
			return false;
		}
		
		void OnFindVrpClicked (object sender, EventArgs e)
		{
			List<VisualReportingPoint> vrps = (List<VisualReportingPoint>) ((TableViewItem) sender).Tag;
			
			// Sorting changes the list held by the menu row in place, so a second tap finds it
			// already in name order.
			vrps.Sort((s1, s2) => s1.Name.CompareTo(s2.Name));
			
			List<TableViewItem> items = new List<TableViewItem>();
			foreach (VisualReportingPoint vrp in vrps)
			{
				items.Add(new TableViewItem(vrp.FriendlyNameAndIdentifier)
				{
					Tag = vrp,
					Image = ExampleMapImages.GetImageForTableView(vrp, IdealImageHeight)
				});
				items[items.Count - 1].Clicked += this.OnHighlightEntityClicked;
			}
			
			UserInterfaceHelpers.PushOnStack(new UI.PredefinedListScreen(items) { Title = "Find VRP" });
		}
		
		void AddGroundFindItems (List<TableViewCategory> categories)
		{
			if (airfield.MappedEntities.Length == 0)
			{
				return;
			}
			
			bool hasTaxiways = false;
			bool hasHolds = false;
			bool hasBusinesses = false;
			// Each entity is classified by the first type in this chain that matches. Holds and
			// taxiways count only when their Text is non-empty, because the find lists label rows
			// with that text. Any business counts.
			foreach (var entity in airfield.MappedEntities)
			{
				if (entity is AirfieldBusiness)
				{
					hasBusinesses = true;
				}
				else if (entity is AirfieldHold && ((AirfieldHold) entity).Text.Length != 0)
				{
					hasHolds = true;
				}
				else if (entity is AirfieldTaxiwayCentreline && ((AirfieldTaxiwayCentreline) entity).Text.Length != 0)
				{
					hasTaxiways = true;
				}
			}
			
			// If nothing searchable was found, no category is added, even though mapped entities
			// exist.
			if (!hasTaxiways && !hasHolds && !hasBusinesses)
			{
				return;
			}
			
			List<TableViewItem> items;
			
			items = new List<TableViewItem>();
			if (hasTaxiways)
			{
				items.Add(new TableViewItem("Find Taxiway") { Accessory = TableCellAccessory.RightArrow });
				items[items.Count - 1].Clicked += this.OnFindTaxiwayClicked;
			}
			if (hasHolds)
			{
				items.Add(new TableViewItem("Find Hold") { Accessory = TableCellAccessory.RightArrow });
				items[items.Count - 1].Clicked += this.OnFindHoldClicked;
			}
			if (hasBusinesses)
			{
				items.Add(new TableViewItem("Find Place") { Accessory = TableCellAccessory.RightArrow });
				items[items.Count - 1].Clicked += this.OnFindBusinessClicked;
			}
			
			categories.Add(new TableViewCategory(null, items));
		}
		
		void OnFindTaxiwayClicked (object sender, EventArgs e)
		{
			// Collects every taxiway centreline and sorts them by Text with the default string
			// comparison. Unlabelled ones are skipped below, so each row has a visible label.
			List<AirfieldTaxiwayCentreline> taxiways = new List<AirfieldTaxiwayCentreline> (
				from entity in airfield.MappedEntities
				where entity is AirfieldTaxiwayCentreline
				select (AirfieldTaxiwayCentreline) entity
			);
			
			taxiways.Sort((s1, s2) => s1.Text.CompareTo(s2.Text));
			
			List<TableViewItem> items = new List<TableViewItem>();
			foreach (AirfieldTaxiwayCentreline taxiwayEntity in taxiways)
			{
				if (taxiwayEntity.Text.Length != 0)
				{
					items.Add(new TableViewItem(taxiwayEntity.Text));
					items[items.Count - 1].Tag = taxiwayEntity;
					items[items.Count - 1].Clicked += this.OnHighlightEntityClicked;
				}
			}
			
			UserInterfaceHelpers.PushOnStack(new UI.PredefinedListScreen(items) { Title = "Find Taxiway" });
		}
		
		void OnHighlightEntityClicked (Object sender, EventArgs e)
		{
			TableViewItem item = (TableViewItem) sender;
			
			UserInterfaceHelpers.DismissPopovers();
			
			Garvelix.Mapping.Entity entity = (Garvelix.Mapping.Entity) item.Tag;
			Garvelix.Mapping.GeometryEntity geometryEntity = entity as Garvelix.Mapping.GeometryEntity;
			Garvelix.Mapping.SpotEntity spotEntity = entity as Garvelix.Mapping.SpotEntity;
			
			// Geometry entities are highlighted with their own geometry, and spot entities with a
			// point built from their position. An entity of neither kind is ignored.
			if (geometryEntity != null)
			{
				environment.HighlightingService.RequestHighlight(entity, geometryEntity.Geometry);
			}
			else if (spotEntity != null)
			{
				environment.HighlightingService.RequestHighlight(entity, new Garvelix.Mapping.PositionGeometry(spotEntity.Position));
			}
		}
		
		void OnFindHoldClicked (object sender, EventArgs e)
		{
			List<AirfieldHold> holds = new List<AirfieldHold>(
				from entity in airfield.MappedEntities
				where entity is AirfieldHold
				select (AirfieldHold) entity
			);
			
			// This follows the taxiway list: holds are sorted by Text, then those with empty Text
			// are dropped.
			holds.Sort ((s1, s2) => s1.Text.CompareTo(s2.Text));
			
			List<TableViewItem> items = new List<TableViewItem> ();
			foreach (AirfieldHold holdEntity in holds)
			{
				if (holdEntity.Text.Length != 0)
				{
					items.Add(new TableViewItem(holdEntity.Text));
					items [items.Count - 1].Tag = holdEntity;
					items [items.Count - 1].Clicked += this.OnHighlightEntityClicked;
				}
			}
			
			UserInterfaceHelpers.PushOnStack(new UI.PredefinedListScreen(items){ Title = "Find Hold" });
		}
		
		void OnFindBusinessClicked (object sender, EventArgs e)
		{
			List<AirfieldBusiness> businesses = new List<AirfieldBusiness>(
				from entity in airfield.MappedEntities
				where entity is AirfieldBusiness
				select (AirfieldBusiness) entity
			);
			
			businesses.Sort ((s1, s2) => s1.Name.CompareTo(s2.Name));
			
			List<TableViewItem> items = new List<TableViewItem>();
			// Businesses are listed by Name and none are filtered out, which matches the ground
			// check that counts any business.
			foreach (AirfieldBusiness businessEntity in businesses)
			{
				items.Add(new TableViewItem(businessEntity.Name));
				items[items.Count - 1].Tag = businessEntity;
				items[items.Count - 1].Clicked += this.OnHighlightEntityClicked;
			}
			
			UserInterfaceHelpers.PushOnStack(new UI.PredefinedListScreen(items) { Title = "Find Business" });
		}
	}
}
