/*
 * Builds the table menu of actions for one waypoint and carries them out. PopulateCore groups
 * items into categories, and which items appear depends on several things: whether navigation is
 * active, which screen launched the menu, the context, the waypoint's type and the optional
 * turningpoint. Each item's Clicked event is wired to a handler here. Most handlers close this
 * screen first and then act on the shared environment: the trip, in-flight services, data manager
 * or main screen. The fields are set once in the constructor, so the items reflect state at
 * populate time; the split and join handlers check their condition again before acting.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Navigation.Instruments;

namespace Garvelix.PelroZo.Planning
{
    /// <summary>
    /// Implements UI for tools related to a waypoint. This is the contents of the full screen
    /// waypoint tools screen, and also the contents of the airfield explorer/chart cell submenu.
    /// </summary>
    internal class WaypointToolsScreen : SimpleTableViewController
    {
        /// <summary>
        /// Shared services root; every handler reaches the trip, data manager, options, in-flight
        /// services and main screen through it.
        /// </summary>
        private readonly ApplicationEnvironment environment;
        /// <summary>
        /// Screen that opened this menu. Its concrete type decides whether Zoom To and Aerial
        /// Photography appear and which map the ruler is placed on. It is also handed to the
        /// waypoint editor.
        /// </summary>
        private readonly View launchScreen;
        /// <summary>
        /// PlanningEdit hides View On Map, and InFlightFind adds the airfield information item for
        /// aerodromes.
        /// </summary>
        private readonly WaypointToolsScreenContext context;
        private readonly Waypoint waypoint;
        /// <summary>
        /// May be null, in which case the Land Here and Do Not Land Here items are never added, so
        /// their handlers only run with a non-null value.
        /// </summary>
        private readonly Turningpoint turningpoint;

        public WaypointToolsScreen(ApplicationEnvironment environment, View launchScreen, WaypointToolsScreenContext context, Waypoint waypoint, Turningpoint turningpoint, DismissType dismissType)
        {
            this.environment = environment;
            this.launchScreen = launchScreen;
            this.context = context;
            this.waypoint = waypoint;
            this.turningpoint = turningpoint;
            this.DismissType = dismissType;
            // The title shows the waypoint's friendly name and identifier.
            this.Title = waypoint.FriendlyNameAndIdentifier;
        }

        /// <summary>
        /// Null whenever the launching screen is not an AirfieldExplorer.
        /// </summary>
        private AirfieldExplorer LaunchedFromAirfieldExplorer
        {
            get { return launchScreen as AirfieldExplorer; }
        }

        /// <summary>
        /// Categories come out in this order: an unheaded Zoom To group, Navigation, Route, User
        /// Waypoints, Information. Route and Information are always added and never empty, because
        /// Append To Route and Measure From Here are unconditional.
        /// </summary>
        protected override TableViewItemSource PopulateCore()
        {
            List<TableViewCategory> categories = new List<TableViewCategory>();

			// Both tests are required: the zoom screen is built from the explorer and casts the
			// waypoint to Aerodrome.
			if (this.waypoint is Aerodrome && this.LaunchedFromAirfieldExplorer != null)
			{
				List<TableViewItem> viewInBigMap = new List<TableViewItem>();
				viewInBigMap.Add(new TableViewItem("Zoom To") { Accessory = TableCellAccessory.RightArrow });
				// Every item here follows the same pattern of adding the item, then attaching the
				// handler to the last element of the list.
				viewInBigMap[viewInBigMap.Count - 1].Clicked += this.OnZoomToAirfieldClicked;
                categories.Add(new TableViewCategory(null, viewInBigMap));
            }

            // Show the navigation options?
            if (environment.InFlightServices.NavigationData.Navigating)
            {
                // This group exists only while navigating.
                List<TableViewItem> navigation = new List<TableViewItem>();
                navigation.Add(new TableViewItem("Track Waypoint"));
                navigation[navigation.Count - 1].Clicked += this.OnTrackWaypoint;
                // Track Radial appears only when the advanced tools option enables it.
                if (environment.Options.AdvancedToolsOptions.ShowTrackRadial)
                {
                    navigation.Add(new TableViewItem("Track Radial") { Accessory = TableCellAccessory.RightArrow });
                    navigation[navigation.Count - 1].Clicked += this.OnTrackRadial;
                }
                // View On Map is left out when editing a plan.
                if (this.context != WaypointToolsScreenContext.PlanningEdit)
                {
                    navigation.Add(new TableViewItem(LanguageStrings.ButtonViewOnMap));
                    navigation[navigation.Count - 1].Clicked += this.OnViewOnMap;
                }

                categories.Add(new TableViewCategory(LanguageStrings.HeadingNavigation, navigation));
            }

            // Navigation/flight planning options.
            List<TableViewItem> routeEdit = new List<TableViewItem>();

            if (this.turningpoint != null)
            {
                // The turningpoint's position is resolved back to a waypoint, and only aerodromes
                // and user waypoints may become a landing point for splitting the journey.
                Waypoint turningPointWaypoint = environment.DataManager.WaypointManager.ResolveOrFindCloseWaypoint(this.turningpoint.Position);
                if ((turningPointWaypoint is Aerodrome || turningPointWaypoint is UserWaypoint)
                    && this.turningpoint.Journey.CanSplitAtTurningpoint(this.turningpoint)) // this is a turningpoint where a split can be done
                {
                    routeEdit.Add(new TableViewItem(LanguageStrings.MenuLandHere));
                    routeEdit[routeEdit.Count - 1].Clicked += this.OnSplitAtTurningpoint;
                }

                // Checked independently of the split test, so a turningpoint that is already a
                // split point offers Do Not Land Here to rejoin the journeys.
                if (Journey.CanJoinAtTurningpoint(this.turningpoint)) // This is a split point glue both journeys back together
                {
                    routeEdit.Add(new TableViewItem(LanguageStrings.MenuDoNotLandHere));
                    routeEdit[routeEdit.Count - 1].Clicked += this.OnJoinAtTurningpoint;
                }
            }

            // Offered only when not navigating; its handler calls DocumentManagement.StartAgain
            // before setting the start.
            if (!environment.InFlightServices.NavigationData.Navigating)
            {
                routeEdit.Add(new TableViewItem(LanguageStrings.MenuStartNewRoute));
                routeEdit[routeEdit.Count - 1].Clicked += this.OnStartNewRoute;
            }

            routeEdit.Add(new TableViewItem(LanguageStrings.MenuAppendToRoute));
            // Shown but disabled while the selected journey's start position is still
            // EarthPosition.Unknown.
            routeEdit[routeEdit.Count - 1].IsEnabled = environment.Trip.SelectedJourney.Start.Position != EarthPosition.Unknown;
            routeEdit[routeEdit.Count - 1].Clicked += this.OnAppendToRoute;

            // Set Alternate needs an aerodrome, at least one leg in the journey and no active
            // navigation.
            if (!environment.InFlightServices.NavigationData.Navigating && environment.Trip.SelectedJourney.Legs.Count > 0 && this.waypoint is Aerodrome)
            {
                routeEdit.Add(new TableViewItem(LanguageStrings.MenuSetAlternate));
                routeEdit[routeEdit.Count - 1].Clicked += this.OnSetAlternate;
            }

            // Looks up the leg that the waypoint's position relates to; OnInsertInRoute repeats
            // this lookup at click time.
            RhumbLineLeg navigatingLeg = CourseGuard.GetNavigatingLeg(environment.Trip.SelectedJourney.Legs, this.waypoint.Position, float.NaN);
            // Insert is skipped when a turningpoint already lies within 0.1 of the waypoint, so an
            // existing point is not added twice.
            if (navigatingLeg != null
                && FindTurningpointAt(this.waypoint.Position) == null)
            {
                // The detail text names the start and finish of the found leg.
                string text = string.Format(LanguageStrings.HeadingBetweenXAndY, environment.DataManager.WaypointManager.GetPositionName(navigatingLeg.Start), environment.DataManager.WaypointManager.GetPositionName(navigatingLeg.Finish));
                routeEdit.Add(new TableViewDetailItem(LanguageStrings.MenuInsertInRoute, text));
                routeEdit[routeEdit.Count - 1].Clicked += this.OnInsertInRoute;
            }

            if (environment.InFlightServices.NavigationData.Navigating)
            {
                // Only the label differs between these branches; both items use OnRouteDirect.
                if (NavigationServices.CanTakeShortcut(environment.InFlightServices.CourseGuard, this.waypoint.Position)
                    || NavigationServices.CanDivertBy(environment.DataManager, environment.InFlightServices.CourseGuard, this.waypoint.Position))
                {
                    routeEdit.Add(new TableViewItem(LanguageStrings.ButtonTakeShortcut));
                }
                else
                {
                    routeEdit.Add(new TableViewItem(LanguageStrings.MenuRouteDirect));
                }

                routeEdit[routeEdit.Count - 1].Clicked += this.OnRouteDirect;
            }

            // The route label passes through SettingsScreen.TrimColon before becoming the category
            // heading.
            categories.Add(new TableViewCategory(SettingsScreen.TrimColon(LanguageStrings.LabelRoute), routeEdit));

            // User waypoint edit options. User waypoints art special in that they may be edited.
            // Because of this, we allow duplication, which creates a copy of the waypoint in the user waypoints editor where
            // it may be edited.

            UserWaypoint userWaypoint = this.waypoint as UserWaypoint;
            // A non-null folder marks a user waypoint held by the user waypoint manager; the
            // delete handler looks the folder up again when the user confirms.
            if (userWaypoint != null && environment.DataManager.WaypointManager.UserWaypointManager.FindFolder(userWaypoint) != null) // This is one of our user waypoints
            {
                List<TableViewItem> userWpEdit = new List<TableViewItem>();

                // Edit is hidden while navigating, while Delete is always offered in this group.
                if (!environment.InFlightServices.NavigationData.Navigating)
                {
                    userWpEdit.Add(new TableViewItem(LanguageStrings.ButtonEdit));
                    userWpEdit[userWpEdit.Count - 1].Clicked += this.OnEditUserWaypoint;
                }

                userWpEdit.Add(new TableViewItem(LanguageStrings.ButtonDelete));
                userWpEdit[userWpEdit.Count - 1].Clicked += this.OnDeleteUserWaypoint;

                categories.Add(new TableViewCategory(LanguageStrings.WindowUserWaypoints, userWpEdit));
            }

            // Various information and tool options.
            List<TableViewItem> toolsInformationOptions = new List<TableViewItem>();

            // Aerodromes and mountain passes get no elevation row. A NaN result means no terrain
            // elevation is available, and then the row is omitted.
            if (!(this.waypoint is Aerodrome) && !(this.waypoint is MountainPass))
            {
                float elevation = environment.DataManager.TerrainElevation.GetPreciseElevationFeet(this.waypoint.Position);
                if (!float.IsNaN(elevation))
                {
                    // Value1 layout shows the formatted elevation as a value beside the heading.
                    var item = new TableViewDetailItem(
                        LanguageStrings.HeadingElevation,
                        FormattingOptions.Default.FormatVerticalDistance((double)elevation))
                    { Style = TableCellLayout.Value1 };

                    toolsInformationOptions.Add(item);
                }
            }

            // Airfield information is offered only for aerodromes found in flight.
            if (this.waypoint is Aerodrome && this.context == WaypointToolsScreenContext.InFlightFind)
            {
                toolsInformationOptions.Add(new TableViewItem(LanguageStrings.OptionAirfieldInformation));
                toolsInformationOptions[toolsInformationOptions.Count - 1].Clicked += this.OnAirfieldInformation;
            }

            toolsInformationOptions.Add(new TableViewItem(LanguageStrings.ButtonMeasureFromHere));
            toolsInformationOptions[toolsInformationOptions.Count - 1].Clicked += this.OnExtendRuler;
            // Aerial photography is only offered when launched from the planning screen.
            if (this.launchScreen is PlanningScreen)
            {
                toolsInformationOptions.Add(new TableViewItem(LanguageStrings.ButtonAerialPhotography));
                toolsInformationOptions[toolsInformationOptions.Count - 1].Clicked += this.OnAerialPhotographyClicked;
            }

            // Non-aerodromes get extra information rows appended by EntityInformationScreen;
            // aerodromes rely on the airfield information item instead.
            if (!(this.waypoint is Aerodrome))
            {
                EntityInformationScreen.PopulateItemsWithInformation(toolsInformationOptions, this.waypoint, environment.DataManager);
            }

            categories.Add(new TableViewCategory(LanguageStrings.HeadingInformation, toolsInformationOptions));
            return new TableViewItemSource(categories);
        }

        /// <summary>
        /// Closes this menu before the main screen launches the airfield page for this waypoint.
        /// </summary>
        private void OnAirfieldInformation(object sender, EventArgs e)
        {
            this.Close();
            environment.Interface.MainScreen.LaunchFeature(MajorFeature.ShowAirfieldPage, this.waypoint);
        }

        private void OnViewOnMap(object sender, EventArgs e)
        {
            this.Close();
            // Highlights the waypoint using a point geometry at its position.
            environment.HighlightingService.RequestHighlight(this.waypoint, new PositionGeometry(this.waypoint.Position));
        }

        /// <summary>
        /// Linear scan of every turningpoint in the selected journey; returns the first within 0.1
        /// distance of the position, or null if there is none.
        /// </summary>
        private Turningpoint FindTurningpointAt(EarthPosition position)
        {
            foreach (Turningpoint turningpoint in environment.Trip.SelectedJourney.AllTurningpoints)
            {
                if (GreatCircle.CalculateDistance(turningpoint.Position, position) < 0.1)
                {
                    return turningpoint;
                }
            }

            return null;
        }

		private void OnZoomToAirfieldClicked(object sender, EventArgs e)
		{
			// Pushes the zoom screen on the stack without closing, passing on this screen's
			// DismissType. The cast holds because the item only exists for an Aerodrome launched
			// from an airfield explorer.
			UserInterfaceHelpers.PushOnStack(new AirfieldExplorerZoomToScreen(this.LaunchedFromAirfieldExplorer, (Aerodrome)this.waypoint)
			{
				DismissType = this.DismissType
			});
		}


        private void OnDeleteUserWaypoint(object sender, EventArgs e)
        {
            // Closes before asking, so the yes/no prompt stands on its own; nothing is deleted
            // unless the user confirms.
            this.Close();
            UserWaypoint userWaypoint = (UserWaypoint)this.waypoint;

            // Ask the user to confirm
            UserInterfaceServices.Instance.ShowYesNo(
                string.Format(LanguageStrings.NoticeConfirmDelete, userWaypoint.FriendlyNameAndIdentifier),
                () =>
                {
                    Garvelix.Aviation.Managers.UserWaypointManager userWpManager = environment.DataManager.WaypointManager.UserWaypointManager;
                    Garvelix.Aviation.Managers.UserWaypointFile folder = userWpManager.FindFolder(userWaypoint);

                    // If the waypoint no longer has a folder at confirmation time, the callback
                    // does nothing.
                    if (folder != null)
                    {
                        // The bulk delete routine is reused by wrapping the single waypoint in a
                        // list.
                        WaypointsScreen2.DeleteWaypointsCore(userWpManager, folder, new List<UserWaypoint>(new UserWaypoint[] {userWaypoint}));
                    }
                });
        }

        private void OnEditUserWaypoint(object sender, EventArgs e)
        {
            this.Close();
            UserWaypoint userWaypoint = (UserWaypoint)this.waypoint;
            // The standalone editor is opened on the screen that launched this menu.
            WaypointEditor.ShowStandaloneEdit(environment, this.launchScreen, userWaypoint);
        }

        private void OnExtendRuler(object sender, EventArgs e)
        {
            this.Close();

            // The ruler goes on the explorer's own map when launched from there, otherwise on the
            // main map's point-to-point overlay.
            AirfieldExplorer airfieldExplorer = this.LaunchedFromAirfieldExplorer;
            PortableProjection projection;
            MapRulerOverlay rulerOverlay;
            if (airfieldExplorer != null)
            {
                // The explorer's map supplies a freshly created projection; the main map supplies
                // its effective projection.
                projection = airfieldExplorer.MapView.CreateProjection();
                rulerOverlay = airfieldExplorer.RulerOverlay;
            }
            else
            {
                projection = environment.Interface.MainScreen.MapController.MapView.EffectiveProjection;
                rulerOverlay = environment.Interface.MainScreen.MapController.PointToPointOverlay;
            }

            // Converts the waypoint's earth position to a point in the chosen map's local
            // coordinates, where the pending ruler starts.
            System.Drawing.PointF point = projection.WorldToLocalPlatform(this.waypoint.Position);
            rulerOverlay.StartPendingRuler(point, false);
        }

        private void OnJoinAtTurningpoint(object sender, EventArgs e)
        {
            this.Close();

            // Checks the condition again, because the trip may have changed since the menu was
            // populated.
            if (Garvelix.Aviation.Journey.CanJoinAtTurningpoint(this.turningpoint))
            {
                this.turningpoint.Journey.Trip.JoinJourneys(this.turningpoint);
            }
        }

        private void OnSplitAtTurningpoint(object sender, EventArgs e)
        {
            this.Close();

            // Same check again before the split, for the same reason.
            if (this.turningpoint.Journey.CanSplitAtTurningpoint(this.turningpoint))
            {
                this.turningpoint.Journey.Trip.SplitJourney(this.turningpoint);
            }
        }

        private void OnTrackRadial(object sender, EventArgs e)
        {
            // Pushes the radial screen without closing, sharing the course guard and DismissType.
            UserInterfaceHelpers.PushOnStack(new TrackRadialScreen(this.waypoint, environment.InFlightServices.CourseGuard)
            {
                DismissType = this.DismissType
            });
        }

        private void OnTrackWaypoint(object sender, EventArgs e)
        {
            this.Close();
            environment.InFlightServices.CourseGuard.SetTrackingWaypoint(this.waypoint);
        }

        private void OnSetAlternate(object sender, EventArgs e)
        {
            this.Close();
            // Replaces any existing alternate with a leg built from a single turningpoint at this
            // waypoint.
            environment.Trip.SelectedJourney.Alternate = new RhumbLineLeg(new Turningpoint(this.waypoint));
        }

		private void OnAerialPhotographyClicked(object sender, EventArgs e)
		{
			this.Close();
			Aerodrome aerodrome = this.waypoint as Aerodrome;
			// Aerodromes use their clipping region. Any other waypoint gets a region from a single
			// point, which has no width or height.
			SphereRegion bounds = aerodrome != null ? aerodrome.AreaClippingRegion : new SphereRegion(this.waypoint.Position);

			// Ensure that the region has a size.
			const double minDimension = 0.2159827213822894;
			// A too-narrow region is widened by adding points minDimension/2 west of its west edge
			// and east of its east edge, both at the centre latitude. For a zero-width point
			// region this adds half on each side, about minDimension in total.
			if (bounds.GetApproximateWidth() < minDimension)
			{
				bounds.AddRangePoint(GreatCircle.CalculatePosition(new EarthPosition(bounds.LongitudeStart, (double)bounds.Centre.LatitudeInDegrees), 270D, minDimension / 2D));
				bounds.AddRangePoint(GreatCircle.CalculatePosition(new EarthPosition(bounds.LongitudeStart + bounds.LongitudeSpan, (double)bounds.Centre.LatitudeInDegrees), 90D, minDimension / 2D));
			}
			// Height is padded the same way, adding points north of the northern edge and south of
			// the southern edge along the centre longitude.
			if (bounds.GetApproximateHeight() < minDimension)
			{
				bounds.AddRangePoint(GreatCircle.CalculatePosition(new EarthPosition((double)bounds.Centre.LongitudeInDegrees, bounds.FurthestNorth), 0D, minDimension / 2D));
				bounds.AddRangePoint(GreatCircle.CalculatePosition(new EarthPosition((double)bounds.Centre.LongitudeInDegrees, bounds.FurthestSouth), 180D, minDimension / 2D));
			}

			// Show the aerial photography.
			environment.Interface.MainScreen.ShowAerialPhotography(bounds, true);
		}

        private void OnStartNewRoute(object sender, EventArgs e)
        {
            this.Close();
            // The document is restarted before the new journey's start is set to this waypoint.
            environment.DocumentManagement.StartAgain();
            environment.Trip.SelectedJourney.Start.SetPosition(this.waypoint);
        }

        private void OnAppendToRoute(object sender, EventArgs e)
        {
            this.Close();
            // Extends the selected journey to this waypoint, applying the planning warning
            // threshold options.
            RouteCreationServices.ExtendRoute(environment.Trip.SelectedJourney, environment.DataManager, this.waypoint, environment.Options.PlanningWarningThresholdOptions, true);
        }

        private void OnInsertInRoute(object sender, EventArgs e)
        {
            this.Close();
            // The leg is found again at click time rather than kept from population.
            RhumbLineLeg navigatingLeg = CourseGuard.GetNavigatingLeg(environment.Trip.SelectedJourney.Legs, this.waypoint.Position, float.NaN);

            if (navigatingLeg != null)
            {
                // The new leg starts at this waypoint and is inserted at the found leg's index, so
                // it comes before that leg in the list.
                var index = environment.Trip.SelectedJourney.Legs.IndexOf(navigatingLeg);
                environment.Trip.SelectedJourney.Legs.Insert(index, new RhumbLineLeg(new Turningpoint(this.waypoint), navigatingLeg));
            }
        }

        private void OnRouteDirect(object sender, EventArgs e)
        {
            this.Close();
            // Hands the trip and waypoint to in-flight services for the direct routing.
            environment.InFlightServices.RouteDirect(environment.Trip, this.waypoint);
        }
    }
}
