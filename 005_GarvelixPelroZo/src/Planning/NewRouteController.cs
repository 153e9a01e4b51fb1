/*
 * Walks the user through starting a new route in two finder dialogs: first a takeoff airfield,
 * then either a landing airfield or a local-flight radius. Go fills the first finder's default
 * lists with the home airfield and up to five nearby aerodromes. It also starts a background
 * thread that gathers aerodromes from recent flight logs into a shared list guarded by a lock.
 * Choosing the start stores it and opens a second finder with home, local distances, recent
 * destinations and favourites. A finish opens NewRouteAToBScreen; a distance creates a local
 * flight around the stored start.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Locations;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.Content;

using Garvelix.Aviation;
using Garvelix.Mapping;

using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
	internal class NewRouteController
	{
		public NewRouteController(ApplicationEnvironment environment)
		{
			this.environment = environment;
			// The list is created once and never replaced, so it serves as a stable lock object
			// for both the background thread and the UI code.
			this.recentDestinations = new List<Aerodrome>();
		}
		public ApplicationEnvironment Environment
		{
			get
			{
				return this.environment;
			}
		}

		public void Go(View parent)
		{
			var categories = new List<TableViewCategory>();

			// The home row appears only when a home position is set and something resolves at or
			// near it. Its click uses the captured waypoint, while Tag holds only the position.
			if (this.environment.Options.PlanningOptions.HomeAirfieldPosition != EarthPosition.Unknown)
			{
				Waypoint homeWaypoint = this.environment.DataManager.WaypointManager.ResolveOrFindCloseWaypoint(this.environment.Options.PlanningOptions.HomeAirfieldPosition);
				if (homeWaypoint != null)
				{
					var items = new List<TableViewItem>();
					WaypointTableViewItem item = new WaypointTableViewItem(homeWaypoint, this.environment.DataManager) { Accessory = TableCellAccessory.RightArrow };
					item.Tag = homeWaypoint.Position;
					item.Clicked += (sender, e) => this.SelectStartWaypoint(homeWaypoint);
					items.Add(item);

					string trimmedHomeAirfieldHeading = SettingsScreen.TrimColon(LanguageStrings.LabelHomeAirfield);
					categories.Add(new TableViewCategory(trimmedHomeAirfieldHeading, items));
				}
			}

			EarthPosition position = this.GetCurrentPosition();
			if (position != EarthPosition.Unknown)
			{
				// FindWithin is given radius 10 around the fix, in whatever units it uses. The
				// result is copied into a list so it can be sorted in place.
				List<Aerodrome> airfields = new List<Aerodrome>(this.environment.DataManager.WaypointManager.AerodromeManager.FindWithin(position, 10));
				if (airfields.Count > 0)
				{
					var items = new List<TableViewItem>();
					// Sorts nearest first by great-circle distance from the fix. For example,
					// aerodromes at distances 7, 2 and 4 become 2, 4, 7, and the loop then keeps
					// at most the first five.
					airfields.Sort((s1, s2) =>
					{
						Double d1 = GreatCircle.CalculateDistance(position, s1.Position);
						Double d2 = GreatCircle.CalculateDistance(position, s2.Position);
						return d1.CompareTo(d2);
					});
					for (int i = 0; i < Math.Min(5, airfields.Count); i++)
					{
						WaypointTableViewItem item = new WaypointTableViewItem(airfields[i], this.environment.DataManager) { Accessory = TableCellAccessory.RightArrow };
						item.Tag = airfields[i];
						// The aerodrome is read back from the clicked row's Tag rather than from
						// airfields[i], because the lambda would capture the shared loop counter
						// and see its final value. Here, therefore, Tag must hold the Waypoint
						// itself, not a position as on the other rows.
						item.Clicked += (sender, e) => this.SelectStartWaypoint((Waypoint)((WaypointTableViewItem)sender).Tag);
						items.Add(item);
					}

					string trimmedNearbyAirfieldsHeading = SettingsScreen.TrimColon(LanguageStrings.HeadingNearbyAirfields);
					categories.Add(new TableViewCategory(trimmedNearbyAirfieldsHeading, items));
				}
			}

			// The finder is modal, cancel closes it, and the categories built above are shown as
			// its default items before any search.
			this.startWaypointFinder = new WaypointFinder(this.environment.DataManager, this.environment.PostCodeSearch, WaypointFinderDismissType.Modal);
			this.startWaypointFinder.AirfieldMode = true;
			this.startWaypointFinder.WaypointSelected += (sender, e) => this.SelectStartWaypoint(e.Waypoint);
			this.startWaypointFinder.CancelSelected += (sender, e) => UserInterfaceHelpers.CloseModal();
			this.startWaypointFinder.Title = LanguageStrings.WindowFindTakeoffAirfield;
			this.startWaypointFinder.DefaultItems = categories;

			// Recent destinations are gathered on a background thread while the finder is shown.
			// SelectStartWaypoint sees whatever has been collected so far, so a quick pick may
			// show a partial or empty list.
			Thread thread = new Thread(this.FindRecentDestinations);
			thread.IsBackground = true;
			thread.Start();

			this.startWaypointFinder.ShowDialog();
		}

		/// <summary>
		/// Runs on the background thread. Logs that fail to deserialize are skipped silently. Each
		/// log's flights are processed under the lock, so SelectStartWaypoint never enumerates the
		/// list while it is being changed. Both ends of every flight are mapped to their nearest
		/// waypoint, and only aerodromes not yet in the list are added. The order therefore follows
		/// first appearance, with a flight's start before its stop.
		/// </summary>
		private void FindRecentDestinations()
		{
			foreach (String filePath in LogsScreen.GetRecentFlights())
			{
				SavedFlightLog log = null;
				try
				{
					log = FlightLogSerialization.Deserialize(filePath, false);
				}
				catch
				{

				}
				if (log != null)
				{
					lock (this.recentDestinations)
					{
						foreach (FlightLogFlight flight in log.Flights)
						{
							// The as-cast yields null for a waypoint that is not an aerodrome, and
							// the null check then drops it.
							Aerodrome start = FlightLogSerialization.FindNearestWaypointForFlightLogFilename(this.environment.DataManager.WaypointManager, flight.StartPosition, this.environment.Options.MappingOptions.CurrentMappingOptions.HelicopterThingsEnabled) as Aerodrome;
							if (start != null && !this.recentDestinations.Contains(start))
							{
								this.recentDestinations.Add(start);
							}
							Aerodrome end = FlightLogSerialization.FindNearestWaypointForFlightLogFilename(this.environment.DataManager.WaypointManager, flight.StopPosition, this.environment.Options.MappingOptions.CurrentMappingOptions.HelicopterThingsEnabled) as Aerodrome;
							if (end != null && !this.recentDestinations.Contains(end))
							{
								this.recentDestinations.Add(end);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns Unknown when fine location permission is missing, there is no location manager,
		/// there is no fix, or the coordinates are NaN. The last GPS fix is preferred and the
		/// network fix is the fallback. Any exception is logged and reduced to Unknown, so the
		/// finder still opens, just without a nearby list.
		/// </summary>
		private EarthPosition GetCurrentPosition()
		{
			try
			{
				if (ContextCompat.CheckSelfPermission(UserInterfaceHelpers.CurrentActivity, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
				{
					return EarthPosition.Unknown;
				}

				LocationManager locationManager = (LocationManager)this.environment.Interface.GetSystemService(Context.LocationService);
				if (locationManager != null)
				{
#pragma warning disable CA1416
					Android.Locations.Location fix = locationManager.GetLastKnownLocation(LocationManager.GpsProvider);
					if (fix == null)
					{
						fix = locationManager.GetLastKnownLocation(LocationManager.NetworkProvider);
					}
#pragma warning restore CA1416
					if (fix != null && !(Double.IsNaN(fix.Latitude) || Double.IsNaN(fix.Longitude)))
					{
						// The EarthPosition constructor takes longitude before latitude.
						return new EarthPosition(fix.Longitude, fix.Latitude);
					}
				}
				return EarthPosition.Unknown;
			}
			catch (Exception x)
			{
				CrashReporter.LogException(x, "Getting Location for New Route Window");
			}
			return EarthPosition.Unknown;
		}
		private void SelectStartWaypoint(Waypoint startWaypoint)
		{
			if (startWaypoint == null)
			{
				throw new ArgumentNullException("startWaypoint");
			}
			// Stored because the finish and local-distance handlers later read it.
			this.startWaypoint = startWaypoint;

			var categories = new List<TableViewCategory>();

			// Home is offered as a destination only when its position differs from the chosen
			// start.
			if (this.environment.Options.PlanningOptions.HomeAirfieldPosition != EarthPosition.Unknown &&
				this.environment.Options.PlanningOptions.HomeAirfieldPosition != startWaypoint.Position)
			{
				Waypoint homeWaypoint = this.environment.DataManager.WaypointManager.ResolveOrFindCloseWaypoint(this.environment.Options.PlanningOptions.HomeAirfieldPosition);
				if (homeWaypoint != null)
				{
					var items = new List<TableViewItem>();
					WaypointTableViewItem item = new WaypointTableViewItem(homeWaypoint, this.environment.DataManager) { Accessory = TableCellAccessory.RightArrow };
					item.Tag = homeWaypoint.Position;
					item.Clicked += (sender, e) => this.SelectFinishWaypoint(homeWaypoint);
					items.Add(item);

					string trimmedHomeAirfieldHeading = SettingsScreen.TrimColon(LanguageStrings.LabelHomeAirfield);
					categories.Add(new TableViewCategory(trimmedHomeAirfieldHeading, items));
				}
			}

			// Find how far they want the local flight to be
			List<MultiItem> options = new List<MultiItem>();
			// Each value is taken in display units and converted back with ConvertDistanceBack.
			// The label formats that converted value and Tag keeps it, so choosing the 25 item
			// passes the internal equivalent of 25 display units as the radius.
			int[] distancesToTest = new int[] { 5, 10, 25, 50, 100 };
			foreach (int distance in distancesToTest)
			{
				Double localDistance = FormattingOptions.Default.ConvertDistanceBack((Double)distance);
				options.Add(new MultiItem(FormattingOptions.Default.FormatDistance(localDistance)) { Tag = localDistance });
			}
			MultiItemSelector localDistanceOptions = new MultiItemSelector(options.ToArray(), MultiSelectorBehavior.SelectOne);
			localDistanceOptions.DesiredHeight = (int)ScaledRendering.MM(10.0f);
			localDistanceOptions.FontSizeMultiplier = 1.0f;
			// Nothing is preselected, so SelectionChanged first fires when the user picks a
			// distance.
			localDistanceOptions.SelectedItem = null;
			localDistanceOptions.SelectionChanged += this.OnLocalDistanceSelected;

			List<TableViewItem> localCategoryItems = new List<TableViewItem>();
			localCategoryItems.Add(new TableViewControlHostItem(localDistanceOptions));

			categories.Add(new TableViewCategory("Create Local Flight from " + this.environment.DataManager.WaypointManager.GetPositionName(startWaypoint.Position) + ", flying within", localCategoryItems));

			// The lock keeps this read from overlapping additions made by the background thread.
			// Entries at the start position are skipped, and the category is added only if any
			// rows remain.
			lock (this.recentDestinations)
			{
				if (this.recentDestinations.Count > 0)
				{
					var items = new List<TableViewItem>();
					foreach (Aerodrome airfield in this.recentDestinations)
					{
						if (airfield.Position != startWaypoint.Position)
						{
							WaypointTableViewItem item = new WaypointTableViewItem(airfield, this.environment.DataManager) { Accessory = TableCellAccessory.RightArrow };
							item.Tag = airfield.Position;
							// A foreach gives each iteration its own airfield variable, so
							// capturing it directly here is correct.
							item.Clicked += (sender, e) => this.SelectFinishWaypoint(airfield);
							items.Add(item);
						}
					}
					if (items.Count > 0)
					{
						categories.Add(new TableViewCategory(LanguageStrings.HeadingRecentDestinations, items));
					}
				}
			}


			// Favourite airfields are resolved through the aerodrome manager, and the category
			// appears only when at least one of them resolves.
			var favoritesAirfields = new List<Aerodrome>(this.environment.Options.FavouriteAirfieldOptions.Airfields.GetResolvedAirfields(this.environment.DataManager.WaypointManager.AerodromeManager));
			if (favoritesAirfields.Count > 0)
			{
				var items = new List<TableViewItem>();
				foreach (Aerodrome airfield in favoritesAirfields)
				{
					WaypointTableViewItem item = new WaypointTableViewItem(airfield, this.environment.DataManager) { Accessory = TableCellAccessory.RightArrow, Tag = airfield.Position };
					item.Clicked += (sender, e) => this.SelectFinishWaypoint(airfield);
					items.Add(item);
				}

				categories.Add(new TableViewCategory(LanguageStrings.HeadingFavourites, items));
			}
			this.finishWaypointFinder = new WaypointFinder(this.environment.DataManager, this.environment.PostCodeSearch, WaypointFinderDismissType.Modal);
			this.finishWaypointFinder.AirfieldMode = true;
			this.finishWaypointFinder.WaypointSelected += (sender, e) => this.SelectFinishWaypoint(e.Waypoint);
			this.finishWaypointFinder.Title = LanguageStrings.WindowFindLandingAirfield;
			this.finishWaypointFinder.CancelSelected += (sender, e) => UserInterfaceHelpers.CloseModal();
			this.finishWaypointFinder.DefaultItems = categories;
			
			this.finishWaypointFinder.ShowDialog();
		}
		private void OnLocalDistanceSelected(Object sender, EventArgs e)
		{
			// SelectStartWaypoint set each Tag to the converted Double, so unboxing it as Double
			// matches.
			Double distance = (Double)(((MultiItemSelector)sender).SelectedItem.Tag);

			this.CreateLocalFlight(this.startWaypoint.Position, distance);
		}
		/// <summary>
		/// Opens the A-to-B form with no alternate, the trip's current aircraft, an empty route and
		/// editing off, shown modally over the main screen.
		/// </summary>
		public void SelectFinishWaypoint(Waypoint waypoint)
		{
			if (waypoint == null)
			{
				throw new ArgumentNullException("waypoint");
			}
			this.finishWaypoint = waypoint;

			this.aToBScreen = new NewRouteAToBScreen(
				this.environment,
				this.startWaypoint,
				this.finishWaypoint,
				EarthPosition.Unknown,
				this.environment.Trip.Aircraft,
				String.Empty,
				false);
			UserInterfaceHelpers.LaunchModally(this.aToBScreen, this.environment.Interface.MainScreen, true);
		}

		public void CreateLocalFlight(EarthPosition startPosition, Double radius)
		{
			// The finder modal is closed first; then a local flight is created around
			// startPosition using the radius converted from display units.
			UserInterfaceHelpers.CloseModal();

			RouteCreationServices.CreateLocalFlight(
				this.environment.DocumentManagement,
				this.environment.PlanningServices,
				this.environment.HighlightingService,
				startPosition,
				radius);
		}

		private ApplicationEnvironment environment;
		private Waypoint startWaypoint;
		private Waypoint finishWaypoint;
		private List<Aerodrome> recentDestinations;

		private WaypointFinder startWaypointFinder;
		private WaypointFinder finishWaypointFinder;
		private NewRouteAToBScreen aToBScreen;
	}
}
