/*
 * Builds a direct-to list and turns the user's choice into a new route. The list holds the home
 * airfield in its own category when it is at least 5 nm away, then up to 15 airfields along the
 * selected journey, nearest first. Distances, bearings and sorting use the position captured at
 * construction. Tapping a row either takes a shortcut or routes directly to the waypoint. The Find
 * button opens a modal waypoint finder, and its selection is routed directly.
 */
using System;
using System.Collections.Generic;

using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.UI;
using LanguageStrings = Garvelix.PelroZo.Properties.LanguageStrings;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// A direct-to menu.
	/// </summary>
	internal class DirectToMenu : SimpleTableViewController
	{
		private PlanningScreen mainScreen;
		private Trip trip;
		private WaypointManager waypointManager;
		private PostCodeSearch postCodeSearch;
		private NavigationServices navigationServices;
		private NavigationOptions navigationOptions;

		private TableViewButton findButton;
		/// <summary>
		/// Taken once in the constructor and never refreshed, so every row's distance, bearing and
		/// sort order describes where the aircraft was when the menu was built.
		/// </summary>
		private EarthPosition currentPosition;
		private WaypointFinder waypointFinder;

		public DirectToMenu(PlanningScreen mainScreen, Trip trip, WaypointManager waypointManager, PostCodeSearch postCodeSearch, NavigationServices navigationServices, NavigationOptions navigationOptions)
		{
			this.mainScreen = mainScreen;
			this.trip = trip;
			this.waypointManager = waypointManager;
			this.postCodeSearch = postCodeSearch;
			this.navigationServices = navigationServices;
			this.navigationOptions = navigationOptions;
			this.Title = LanguageStrings.WindowDirectTo;

			this.findButton = new TableViewButton(LanguageStrings.ButtonFind, this.OnFindButtonClick);
			this.RightButton = findButton;

			this.currentPosition = navigationServices.NavigationData.Position;
		}

		// Events

		private void OnFindButtonClick(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			// Unhooks the previous finder before replacing it, so an earlier dialog cannot still
			// route this trip.
			if (waypointFinder != null)
				waypointFinder.WaypointSelected -= this.OnWaypointSelected;

			waypointFinder = new WaypointFinder(mainScreen.Environment.DataManager, postCodeSearch, WaypointFinderDismissType.Modal);
			waypointFinder.SetNavigationData(
				mainScreen.Environment.InFlightServices.NavigationData);

			waypointFinder.Title = LanguageStrings.WindowDirectTo;
			waypointFinder.WaypointSelected += this.OnWaypointSelected;
			waypointFinder.ShowDialog();
		}

		private void OnWaypointSelected(object sender, WaypointFinderEventArgs e)
		{
			// A finder result may carry only a position. In that case an unnamed user waypoint is
			// built at that position so it can still be routed.
			this.navigationServices.RouteDirect(trip, e.Waypoint ?? new UserWaypoint(string.Empty, string.Empty, e.Position));
		}

		// Content

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			this.PopulateWithNearbyAirfields(categories);
			return new TableViewItemSource(categories);
		}

		private void PopulateWithNearbyAirfields(List<TableViewCategory> categories)
		{
			// Home airfield

			EarthPosition homePosition = mainScreen.Environment.Options.PlanningOptions.HomeAirfieldPosition;
			// Uses the live navigation position rather than the stored snapshot. Both positions
			// must be known before any distance is taken.
			if (this.navigationServices.NavigationData.Position != EarthPosition.Unknown && homePosition != EarthPosition.Unknown)
			{
				// The home airfield is offered only when it is at least 5 nm from the live
				// position.
				if (GreatCircle.CalculateDistance(this.navigationServices.NavigationData.Position, homePosition) >= 5) // 5nm
				{
					// Anything that resolves near the home position but is not an aerodrome is
					// dropped.
					Aerodrome home = mainScreen.Environment.DataManager.WaypointManager.ResolveOrFindCloseWaypoint(homePosition) as Aerodrome;
					if (home != null)
					{
						List<TableViewItem> items = new List<TableViewItem>();
						AddItem(items, home);
						categories.Add(new TableViewCategory(null, items));
					}
				}
			}

			// Find all airfields along the route, sort by distance from present and add those closest to us.
			List<Aerodrome> airfields = new List<Aerodrome>(this.navigationServices.GetRouteDirectTargets(this.trip.SelectedJourney, this.waypointManager));
			// Microlights keep every candidate. Other aircraft lose airfields that have no known
			// runway or whose longest runway is shorter than the aircraft's minimum runway length.
			if (this.trip.Aircraft.AirframeType != AircraftSymbolType.Microlight)
			{
				// Iterates backwards so that RemoveAt does not shift entries that have not been
				// checked yet.
				for (int index = airfields.Count - 1; index >= 0; index--)
				{
					Aerodrome airfield = airfields[index];
					if (airfield.LongestRunway == null || airfield.LongestRunway.Length < this.trip.Aircraft.MinimumRunwayLengthMetres)
						airfields.RemoveAt(index);
				}
			}

			// Sorts ascending by great-circle distance from the snapshot position, so an airfield
			// 3 units away comes before one 12 units away.
			airfields.Sort(delegate(Aerodrome s1, Aerodrome s2)
				{
					return GreatCircle.CalculateDistance(this.currentPosition, s1.Position).CompareTo(
						   GreatCircle.CalculateDistance(this.currentPosition, s2.Position));
				});

			// List of airfields is now ordered by distance for present position.
			// Remove the rest.

			while (airfields.Count >= 16)
				airfields.RemoveAt(15);

			// Add them in their natural order (by proximity).
			List<TableViewItem> fields = new List<TableViewItem>();
			foreach (Aerodrome airfield in airfields)
			{
				AddItem(fields, airfield);				
			}
			categories.Add(new TableViewCategory(null, fields));
		}

		private TableViewItem AddItem(List<TableViewItem> items, Waypoint waypoint)
		{
			WaypointTableViewItem item = new WaypointTableViewItem(waypoint, mainScreen.Environment.DataManager);
			
			string detail = string.Empty;

			// Length and surface of runway.

			Aerodrome airfield = waypoint as Aerodrome;
			if (airfield != null && airfield.LongestRunway != null)
			{
				// For an aerodrome, the detail begins with the longest runway's formatted length
				// and its surface type. Other waypoints start with an empty detail.
				detail = FormattingOptions.Default.FormatLength(airfield.LongestRunway.Length) + ", " + 
					airfield.LongestRunway.SurfaceType.ToString();
			}

			// Distance and heading from present position.

			if (detail.Length > 0) detail += ", ";
			// Appends the distance and compass point from the snapshot position, giving for
			// example length, surface, distance and direction separated by commas.
			detail += FormattingOptions.Default.FormatDistance(GreatCircle.CalculateDistance(this.currentPosition, waypoint.Position));
			detail += " " + BearingUtilities.GetCompassPoint(GreatCircle.CalculateHeading(this.currentPosition, waypoint.Position));

			item.Detail = detail;
			// Stores the position in the tag so that the click handler can rebuild the target
			// without holding the waypoint.
			item.Tag = waypoint.Position;
			item.Clicked += this.OnItemSelected;
			items.Add(item);

			return item;
		}

		private void OnItemSelected(object sender, EventArgs e)
		{
			EarthPosition position = (EarthPosition)((TableViewItem)sender).Tag;
			DirectTo(position);
		}

		private void DirectTo(EarthPosition position)
		{
			UserInterfaceHelpers.DismissPopovers();

			// When the course guard allows it, a shortcut is taken to the position. Otherwise the
			// position is resolved to a known waypoint, or wrapped in an unnamed user waypoint,
			// and routed directly.
			if (NavigationServices.CanTakeShortcut(this.navigationServices.CourseGuard, position))
				this.navigationServices.TakeShortcut(position);
			else
				this.navigationServices.RouteDirect(trip, waypointManager.ResolveWaypoint(position) ?? new UserWaypoint(string.Empty, string.Empty, position));
		}
	}
}
