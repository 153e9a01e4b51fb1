/*
 * Builds the popup menu for one waypoint on the planning screen and carries out the chosen action.
 * PopulateCore assembles up to three categories (navigation, route and information), adding each
 * item only when the current position, the selected journey or the optional turning point makes it
 * applicable, and wires each item's Clicked event to a handler. The handlers work on the trip,
 * data manager, navigation services and main screen given to the constructor, and most of them
 * dismiss the popover when done. A non-null turning point adds the land-here and do-not-land-here
 * items and suppresses route insertion.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.UI;

using Environment = Garvelix.PelroZo.ApplicationEnvironment;

namespace Garvelix.PelroZo.Planning
{
	internal class WaypointTableView : SimpleTableViewController
	{
		PlanningScreen mainScreen;
		DataManager dataManager;

		Trip trip;

		Waypoint waypoint;
		/// <summary>
		/// Null when the menu is for a waypoint that is not a point of a journey; when set,
		/// PopulateCore offers splitting and joining at it and omits the insert item.
		/// </summary>
		Turningpoint turningpoint;

		NavigationServices navigationServices;

		bool abbreviated;

		public WaypointTableView(PlanningScreen mainScreen, DataManager dataManager, Trip trip, Waypoint waypoint, Turningpoint turningpoint, NavigationServices navigationServices) : base (mainScreen.Context)
		{
			this.mainScreen = mainScreen;
			this.dataManager = dataManager;
			this.trip = trip;
			this.waypoint = waypoint;
			this.turningpoint = turningpoint;
			this.navigationServices = navigationServices;

			Aerodrome aerodrome = waypoint as Aerodrome;
			// Aerodromes show their friendly name with identifier; every other waypoint uses its
			// terse text form.
			this.Title = aerodrome != null ? aerodrome.FriendlyNameAndIdentifier : waypoint.ToString(EntityInformationFormattingType.Terse);
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();

			List<TableViewItem> items;

			// The navigation category is left out entirely while the navigation position is
			// unknown, so neither tracking item can be chosen without a position.
			if (navigationServices.NavigationData.Position != EarthPosition.Unknown)
			{
				items = new List<TableViewItem>();

				items.Add(new TableViewItem("Track Waypoint"));
				// Each handler is attached through items[items.Count - 1], which is the item added
				// just before it.
				items[items.Count - 1].Clicked += OnTrackWaypoint;

				if (mainScreen.Environment.Options.AdvancedToolsOptions.ShowTrackRadial)
				{
					items.Add(new TableViewItem("Track Radial") { Accessory = TableCellAccessory.RightArrow});
					items[items.Count - 1].Clicked += OnTrackRadial;
				}

				categories.Add(new TableViewCategory (Properties.LanguageStrings.HeadingNavigation, items));
			}

			items = new List<TableViewItem>();

			if (turningpoint != null)
			{
				// The turning point's position is resolved to a known or nearby waypoint, and
				// landing is offered only when that waypoint is an aerodrome or user waypoint and
				// the journey allows a split at this point.
				Waypoint intersectedWaypoint = this.dataManager.WaypointManager.ResolveOrFindCloseWaypoint(this.turningpoint.Position);
				if ((intersectedWaypoint is Aerodrome || intersectedWaypoint is UserWaypoint)
					&& turningpoint.Journey.CanSplitAtTurningpoint(turningpoint))
				{
					items.Add(new TableViewItem (Properties.LanguageStrings.MenuLandHere));
					items[items.Count - 1].Clicked += OnSplitAtTurningpoint;
				}

				if (Journey.CanJoinAtTurningpoint(turningpoint))
				{
					items.Add(new TableViewItem (Properties.LanguageStrings.MenuDoNotLandHere));
					items[items.Count - 1].Clicked += OnJoinAtTurningpoint;
				}
			}

			items.Add(new TableViewItem(Properties.LanguageStrings.MenuStartNewRoute));
			items[items.Count - 1].Clicked += OnStartNewRoute;

			items.Add(new TableViewItem(Properties.LanguageStrings.MenuAppendToRoute));
			// The append item stays visible but disabled while the selected journey's start
			// position is unknown.
			items[items.Count - 1].IsEnabled = trip.SelectedJourney.Start.Position != EarthPosition.Unknown;
			items[items.Count - 1].Clicked += OnAppendToRoute;

			// Setting an alternate needs an aerodrome and a journey with at least one leg.
			if (trip.SelectedJourney.Legs.Count != 0 && waypoint is Aerodrome)
			{
				items.Add(new TableViewItem(Properties.LanguageStrings.MenuSetAlternate));
				items[items.Count - 1].Clicked += OnSetAlternate;
			}

			// OnInsertInRoute repeats this lookup with the same arguments at click time, so the
			// two calls must stay in step; a null leg means the insert item is not offered.
			RhumbLineLeg leg = CourseGuard.GetNavigatingLeg(trip.SelectedJourney.Legs, waypoint.Position, 0f);
			if (leg != null && turningpoint == null)
			{
				string k = "Between " + this.dataManager.WaypointManager.GetPositionName(leg.Start.Position)
				+ " and " + this.dataManager.WaypointManager.GetPositionName(leg.Finish.Position);
				items.Add(new TableViewDetailItem(Properties.LanguageStrings.MenuInsertInRoute, k));
				items[items.Count - 1].Clicked += OnInsertInRoute;
			}

			if (navigationServices.NavigationData.Position != EarthPosition.Unknown)
			{
				items.Add(new TableViewItem(Properties.LanguageStrings.MenuRouteDirect));
				items[items.Count - 1].Clicked += OnRouteDirect;
			}

			categories.Add(new TableViewCategory (SettingsScreen.TrimColon(Properties.LanguageStrings.LabelRoute), items));

			items = new List<TableViewItem>();

			items.Add(new TableViewItem("Measure from Here"));
			items[items.Count - 1].Clicked += OnExtendRuler;

			items.Add (new TableViewItem (Properties.LanguageStrings.ButtonAerialPhotography));
			items [items.Count - 1].Clicked += OnAerialPhotographyClicked;

			// Aerodromes get no extra information rows; for other waypoints
			// EntityInformationScreen appends its rows to this same list, after the ruler and
			// photography items.
			if (!(waypoint is Aerodrome))
			{
				EntityInformationScreen.PopulateItemsWithInformation(items, waypoint, this.dataManager);
			}

			categories.Add(new TableViewCategory (Properties.LanguageStrings.HeadingInformation, items));

			return new TableViewItemSource(categories);
		}

		void OnExtendRuler(object sender, System.EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			// The waypoint is projected into the map view's local coordinates so the ruler starts
			// at its on-screen point.
			var point = mainScreen.MapController.MapView.EffectiveProjection.WorldToLocalPlatform(waypoint.Position);
			this.mainScreen.MapController.PointToPointOverlay.StartPendingRuler(point, false);
		}

		void OnJoinAtTurningpoint(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();

			// The join condition is checked again at click time rather than trusted from when the
			// menu was built.
			if (Journey.CanJoinAtTurningpoint(turningpoint))
			{
				turningpoint.Journey.Trip.JoinJourneys(turningpoint);
			}
		}

		void OnSplitAtTurningpoint(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();

			if (turningpoint.Journey.CanSplitAtTurningpoint(turningpoint))
			{
				turningpoint.Journey.Trip.SplitJourney(turningpoint);
			}
		}

		void OnTrackRadial(object sender, EventArgs e)
		{
			UserInterfaceHelpers.PushOnStack(new TrackRadialScreen(this.waypoint, this.mainScreen.Environment.InFlightServices.CourseGuard));
		}

		void OnTrackWaypoint(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			this.mainScreen.Environment.InFlightServices.CourseGuard.SetTrackingWaypoint(this.waypoint);
		}

		void OnSetAlternate(object sender, EventArgs e)
		{
			// Any previous alternate is replaced by a leg built from a turning point at the
			// waypoint's position.
			trip.SelectedJourney.Alternate = new RhumbLineLeg(new Turningpoint(waypoint.Position));
			UserInterfaceHelpers.DismissPopovers();
		}


		void OnAerialPhotographyClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			Aerodrome aerodrome = waypoint as Aerodrome;
			// An aerodrome starts from its clipping area; any other waypoint starts from a region
			// built from its position alone.
			SphereRegion area = aerodrome != null ? aerodrome.AreaClippingRegion : new SphereRegion(waypoint.Position);
			EarthClippingRegion bounds = new EarthClippingRegion(area.FurthestWest, area.FurthestNorth, area.FurthestEast, area.FurthestSouth);

			// Ensure both dimensions are greater than 0.2159827213822894

			double minLength = 0.2159827213822894;

			// A dimension below the minimum grows by half the minimum on each side, so by the full
			// minimum in total; a width of 0.1, for example, becomes about 0.1 + 0.216 = 0.316.
			if (bounds.GetApproximateWidth() < minLength)
			{
				bounds.InflateWest(minLength / 2);
				bounds.InflateEast(minLength / 2);
			}

			if (bounds.GetApproximateHeight() < minLength)
			{
				bounds.InflateNorth(minLength / 2);
				bounds.InflateSouth(minLength / 2);
			}

			mainScreen.ShowAerialPhotography(SphereRegion.FromWNES(bounds.FurthestWest, bounds.FurthestNorth, bounds.FurthestEast, bounds.FurthestSouth), false);
		}

		void OnStartNewRoute(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();

			// The document is reset before the start position is written, so the waypoint becomes
			// the start of the fresh route.
			mainScreen.Environment.DocumentManagement.StartAgain();
			trip.SelectedJourney.Start.Position = waypoint.Position;
		}

		void OnAppendToRoute(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();

			RouteCreationServices.ExtendRoute(trip.SelectedJourney, this.dataManager, this.waypoint, mainScreen.Environment.Options.PlanningWarningThresholdOptions, true);
		}

		void OnInsertInRoute(object sender, EventArgs e)
		{
			RhumbLineLeg containingLeg = CourseGuard.GetNavigatingLeg(trip.SelectedJourney.Legs, waypoint.Position, 0f);
			if (containingLeg != null)
			{
				// The new leg goes in at the containing leg's index, ahead of it, and is built
				// from a turning point at the waypoint together with that containing leg.
				int index = trip.SelectedJourney.Legs.IndexOf(containingLeg);
				trip.SelectedJourney.Legs.Insert(index, new RhumbLineLeg(new Turningpoint(waypoint.Position), containingLeg));
			}

			UserInterfaceHelpers.DismissPopovers();
		}

		void OnRouteDirect(object sender, EventArgs e)
		{
			this.navigationServices.RouteDirect(this.trip, this.waypoint);
			UserInterfaceHelpers.DismissPopovers();
		}
	}
}
