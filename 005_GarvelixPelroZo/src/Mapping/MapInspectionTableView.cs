/*
 * Builds the "what's here" popup from a map hit test. PopulateFrom sorts the hits into waypoints,
 * the first route leg found, and other information objects, and stores the resulting categories;
 * PopulateCore later hands them to the table view, so PopulateFrom has to run first. If a
 * turningpoint is among the hits, it is kept and enables a remove button. If no waypoint was hit,
 * a waypoint built from the tapped position is listed, along with a create-waypoint item. Clicking
 * an item either pushes a detail screen onto the stack or opens a modal editor.
 */
using System;
using System.Collections.Generic;

using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// A popup list of objects at the selected map position
	/// </summary>
	internal class MapInspectionTableView : SimpleTableViewController
	{
		private PlanningScreen mainScreen;
		private Trip trip;

		private DataManager dataManager;
		private NavigationServices navigationServices;
		private MapHighlightingService highlightingService;

		/// <summary>
		/// Set by PopulateFrom to the first turningpoint in the hit results;
		/// OnRemoveWaypointPressed deletes it and WaypointSelected passes it on. It is only
		/// assigned while null, so a later PopulateFrom call on the same instance keeps the earlier
		/// turningpoint.
		/// </summary>
		private Turningpoint turningpoint;

		private TableViewButton removeWaypointItem;
		private List<TableViewCategory> categories;

		private Aerodrome singleAerodrome;
		/// <summary>
		/// Stays Unknown unless no waypoint was hit; then it holds the tapped position, which both
		/// adds the create-waypoint row and seeds the WaypointEditor.
		/// </summary>
		private EarthPosition createWaypointPosition = EarthPosition.Unknown;

		private WaypointTableView waypointTableView;
		private EntityInformationScreen entityInformationScreen;

		public MapInspectionTableView(PlanningScreen mainScreen, Trip trip, DataManager dataManager, NavigationServices navigationServices, MapHighlightingService highlightingService)
			: base(mainScreen.Context)
		{
			this.mainScreen = mainScreen;
			this.trip = trip;
			this.dataManager = dataManager;
			this.navigationServices = navigationServices;
			this.highlightingService = highlightingService;

			Title = LanguageStrings.HeadingWhatsHere;

			this.removeWaypointItem = new TableViewButton(LanguageStrings.ButtonRemoveWaypoint, OnRemoveWaypointPressed);
			this.removeWaypointItem.Color = SkyDemonColorTable.RedButtonColor;
		}

		protected internal override void OnAppeared()
		{
			base.OnAppeared();
		}

		void OnCreateWaypointClick(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			WaypointEditor editor = new WaypointEditor(Context, dataManager.WaypointManager.UserWaypointManager, createWaypointPosition);
			UserInterfaceHelpers.LaunchModally(editor, mainScreen, true);
		}

		private void WaypointSelected(Waypoint waypoint)
		{
			this.waypointTableView = new WaypointTableView(this.mainScreen, this.dataManager, trip, waypoint, turningpoint, this.navigationServices);
			UserInterfaceHelpers.PushOnStack(this.waypointTableView);
		}

		/// <summary>
		/// Dispatches on runtime type: an entity is highlighted on non-phone layouts and opens an
		/// information screen, while a TAF or METAR opens a weather bulletin. Any other object does
		/// nothing.
		/// </summary>
		private void InformationSelected(object o)
		{
			Entity entity = o as Entity;
			if (entity != null)
			{
				if (!ScaledRendering.IsPhone)
				{
					var highlightingService = mainScreen.Environment.HighlightingService;
					var args = new HighlightRequestedEventArgs(entity, new Geometry[] { entity.Geometry });
					// Highlights the entity without scrolling or zooming the map under the popup.
					args.ZoomAndScrollMap = false;
					highlightingService.RequestHighlight(args);
				}
				this.entityInformationScreen = new EntityInformationScreen(Context, dataManager, entity);
				UserInterfaceHelpers.PushOnStack(this.entityInformationScreen);
				return;
			}

			Taf taf = o as Taf;
			if (taf != null)
			{
				WeatherBulletinScreen weatherViewer = new WeatherBulletinScreen(Context, taf, dataManager, mainScreen.Environment.Options.WeatherWarningOptions);
				UserInterfaceHelpers.PushOnStack(weatherViewer);
				return;
			}

			Metar metar = o as Metar;
			if (metar != null)
			{
				WeatherBulletinScreen weatherViewer = new WeatherBulletinScreen(Context, metar, dataManager, mainScreen.Environment.Options.WeatherWarningOptions);
				UserInterfaceHelpers.PushOnStack(weatherViewer);
				return;
			}
		}

		/// <summary>
		/// A leg that is not attached to a journey is ignored, and the popover stays open.
		/// </summary>
		private void LegSelected(RhumbLineLeg leg)
		{
			Journey journey = leg.Journey;
			if (journey == null)
				return;

			UserInterfaceHelpers.DismissPopovers();

			var tableView = new Planning.LegPropertiesTableView(Context, leg, dataManager.WaypointManager);
			UserInterfaceHelpers.LaunchModally(tableView, mainScreen, true);
		}

		private void OnRemoveWaypointPressed(object sender, EventArgs e)
		{
			// A turningpoint that is no longer in a journey cannot be deleted, so this returns
			// before dismissing popovers.
			Journey journey = turningpoint.Journey;
			if (journey == null)
				return;

			UserInterfaceHelpers.DismissPopovers();

			journey.DeleteTurningpoint(turningpoint, true);
		}

		/// <summary>
		/// Returns true when at least one category was built. This also changes the caller's
		/// results.OverlayResults, because turningpoints and legs are removed from it.
		/// </summary>
		public bool PopulateFrom(MapHitTestResults results, EarthPosition position)
		{
			List<object> others;

			{
				// Early part of method extracts the turningpoint or leg if found, and splits the waypoints from other overlays
				RhumbLineLeg leg = null;
				for (int i = 0; i < results.OverlayResults.Count; i++)
				{
					if (results.OverlayResults[i] is Turningpoint)
					{
						if (this.turningpoint == null)
							this.turningpoint = (Turningpoint)results.OverlayResults[i];

						// Removing while looping forward needs i-- so the item shifted into index
						// i is still checked. For example, with [T, L, X], removing T at 0 moves L
						// to 0, and i-- followed by i++ revisits index 0.
						results.OverlayResults.RemoveAt(i);
						i--;
					}
					else if (results.OverlayResults[i] is RhumbLineLeg)
					{
						if (leg == null)
							leg = (RhumbLineLeg)results.OverlayResults[i];

						results.OverlayResults.RemoveAt(i);
						i--;
					}
				}

				LeftButton = (this.turningpoint != null) ? this.removeWaypointItem : null;

				List<Waypoint> waypoints = new List<Waypoint>();
				others = new List<object>();

				foreach (EntityRenderResult entityResults in results.EntityResults)
				{
					if (entityResults.Entity is Waypoint)
						waypoints.Add((Waypoint)entityResults.Entity);
					else
						others.Add(entityResults.Entity);
				}

				// Overlays left after that removal join the non-waypoint entities in the
				// information section.
				others.AddRange(results.OverlayResults);

				// An empty hit still yields one row: a waypoint named with the position's plain
				// string.
				if (waypoints.Count == 0)
				{
					createWaypointPosition = position;
					waypoints.Add(new Waypoint(position.ToPlainString(), String.Empty, position));
				}

				// Leaves singleAerodrome holding the aerodrome when it is the only one among the
				// waypoints; a second aerodrome clears it and stops the scan.
				foreach (Waypoint waypoint in waypoints)
				{
					Aerodrome aerodrome = waypoint as Aerodrome;
					if (aerodrome != null)
					{
						if (singleAerodrome == null)
						{
							singleAerodrome = aerodrome;
						}
						else
						{
							singleAerodrome = null;
							break;
						}
					}
				}

				this.categories = new List<TableViewCategory>();
				List<TableViewItem> items = new List<TableViewItem>();

				foreach (Waypoint waypoint in waypoints)
				{
					WaypointTableViewItem waypointItem = new WaypointTableViewItem(waypoint, this.dataManager.WaypointManager);
					waypointItem.Accessory = TableCellAccessory.RightArrow;
					// The handler reads the waypoint from the sender rather than capturing the
					// loop variable.
					waypointItem.Clicked += delegate(object sender, EventArgs e) 
					{
						WaypointSelected(((WaypointTableViewItem)sender).Waypoint);
					};
					items.Add(waypointItem);
				}

				// The create row appears only in the no-waypoint case above, after the row for the
				// position waypoint.
				if (createWaypointPosition != EarthPosition.Unknown)
				{
					items.Add(new TableViewItem(LanguageStrings.ButtonCreateWaypointHere));
					items[items.Count - 1].Clicked += OnCreateWaypointClick;
				}

				if (items.Count != 0)
					this.categories.Add(new TableViewCategory(LanguageStrings.HeadingWaypoints, items));

				if (leg != null)
				{
					items = new List<TableViewItem>();

					// Row text joins the position names of the leg's start and finish with a dash.
					string text = this.dataManager.WaypointManager.GetPositionName(leg.Start.Position) + " - " + this.dataManager.WaypointManager.GetPositionName(leg.Finish.Position);

					items.Add(new TableViewItem(text));
					// The lambda captures the local leg, which is assigned at most once per call.
					items[items.Count - 1].Clicked += delegate(object sender, EventArgs e) { LegSelected(leg); };

					categories.Add(new TableViewCategory(LanguageStrings.WindowLegProperties, items));
				}
			}

			if (others.Count != 0)
			{
				List<TableViewItem> items = new List<TableViewItem>();

				foreach (object other in others)
				{
					InspectionTableViewItem inspectionitem = new InspectionTableViewItem(other, this.dataManager);
					// Only entities, TAFs and METARs get an arrow and a click handler, matching
					// the types InformationSelected handles; other objects are shown as plain
					// rows.
					if (other is Entity || other is Taf || other is Metar)
					{
						inspectionitem.Accessory = TableCellAccessory.RightArrow;
						inspectionitem.Clicked += delegate(object sender, EventArgs e) 
						{
							InformationSelected(((InspectionTableViewItem)sender).Object);
						};
					}

					items.Add(inspectionitem);
				}

				this.categories.Add(new TableViewCategory(LanguageStrings.HeadingInformation, items));
			}

			return this.categories.Count != 0;
		}

		/// <summary>
		/// Wraps the categories built by PopulateFrom; before that call the field is still null.
		/// </summary>
		protected override TableViewItemSource PopulateCore()
		{
			return new TableViewItemSource(this.categories);
		}
	}
}
