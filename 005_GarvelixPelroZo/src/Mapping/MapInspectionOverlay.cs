using System;
using System.Collections.Generic;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
    internal class MapInspectionOverlay : MapOverlay
    {
        #region Fields

        private ApplicationEnvironment environment;
        private PlanningScreen mainScreen;

        #endregion

        #region Construction

        public MapInspectionOverlay(ApplicationEnvironment environment, PlanningScreen mainScreen)
        {
            this.environment = environment;
            this.mainScreen = mainScreen;
            Layer = 10;
        }

        #endregion

        /// <summary>
        /// This overlay draws nothing; it only handles long presses.
        /// </summary>
        protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
        {
        }

        /// <summary>
        /// A long press is the touch form of the desktop right-click; it is taken when no overlay
        /// above this one wants it.
        /// </summary>
        public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
        {
            return type == MapGestureType.LongPress;
        }

        public override void TouchLongPress(PointF point)
        {
            ShowContextMenu(point);
        }

        protected virtual void ShowContextMenu(PointF point)
        {
            EarthPosition position = Projection.LocalToWorldPlatform(point);

            if (!EarthPosition.IsValid(position)) return;
	        WhatsHereContext context = WhatsHereContext.MainMap;
	        Android.Views.View parent = Map;

            // With no map or no hit results there is nothing to describe, so no popup is shown.
            MapHitTestResults hitTestResults = Map == null ? null : Map.HitTest(point, true);
            if (hitTestResults == null) return;
	        WhatsHere pointWhatsHere = WhatsHere.FromHitTestResults(hitTestResults, position, true, environment.DataManager, context);

			if (pointWhatsHere == null) return;
			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedWhatsHere);

            var ratio = ScaledRendering.MinimumScreenSizeInches;

            // Prefer a real waypoint found at the point; the generic position waypoint is only a
            // fallback.
            Waypoint quickTrackWaypoint = FindWaypointFromWhatsHereSections(pointWhatsHere.Sections);
            QuickTrackView quickTrackView = null;
            // Quick track is offered only when the aircraft has a valid position, otherwise it
            // stays null.
            if (EarthPosition.IsValid(environment.InFlightServices.NavigationData.Position))
            {
                if(quickTrackWaypoint == null)
                {
                    quickTrackWaypoint = new WhatsHereGenericPositionWaypoint(position, FormattingOptions.Default.FormatPosition(position));
                }
                // No waypoint found at the point, so base it on the position itself
                quickTrackView = new QuickTrackView(
                    environment.InFlightServices.NavigationData,
                    environment.Options.InstrumentOptions,
                    environment.DataManager.MagneticDeclination,
                    quickTrackWaypoint,
                    environment.AtmosphericModelManager
                    );
                quickTrackView.Clicked += OnQuickTrackClicked;
            }

            // Airspace part of what's here
            WhatsHereAirspace airspaceWhatsHere = new WhatsHereAirspace(environment.DataManager, position, 
                environment.InFlightServices.NavigationData.Altitude,
                environment.Options.MappingOptions);
            // Below 4 inches of screen, or with no airspace within about 100 mm, the airspace part
            // is dropped and disposed.
            if (ratio < 4 || !airspaceWhatsHere.HasAirspaceOnscreen((int)ScaledRendering.MM(100f)))
            {
                // Do not show the airspace part if there is no airspace to show or the screen is really small
                airspaceWhatsHere.Dispose();
                airspaceWhatsHere = null;
            }
            // The menu part
            WhatsHereMenu whatsHereMenu = new WhatsHereMenu(pointWhatsHere, environment) { LaunchScreen = mainScreen };


            // The airspace part and the quick-track view may each be null here.
#if __ANDROID__
            // The Android form of WhatsHereScreen is WhatsHereScreenLayout, shown in a popup view
            // titled as the menu.
            DisplayViewGroup content = new DisplayViewGroup(Map.Context) { Content = new WhatsHereScreenLayout(airspaceWhatsHere, whatsHereMenu, quickTrackView), Title = whatsHereMenu.Title };
#else
            WhatsHereScreen content = new WhatsHereScreen(airspaceWhatsHere, whatsHereMenu, quickTrackView);
#endif
            UserInterfaceHelpers.LaunchInPopup(content, parent, new RectangleF(point.X, point.Y, 1, 1), true);
        }

        private void OnQuickTrackClicked(object sender, EventArgs e)
        {
            QuickTrackView quickTrack = (QuickTrackView)sender;
            // Close the popup before changing the course guard's tracking waypoint.
            UserInterfaceHelpers.DismissPopovers();
            environment.InFlightServices.CourseGuard.SetTrackingWaypoint(quickTrack.Waypoint);
        }

        private Waypoint FindWaypointFromWhatsHereSections(List<WhatsHereSection> sections)
        {
            foreach (WhatsHereSection section in sections)
            {
                foreach (WhatsHereItem whatsHereItem in section.Items)
                {
                    Waypoint waypoint = whatsHereItem.Item as Waypoint;
                    // Generic position waypoints are skipped, so only real waypoints are returned.
                    if (waypoint != null && !(waypoint is WhatsHereGenericPositionWaypoint)) return waypoint;
                }
            }
            // Returns null when no item is a waypoint.
            return null;
        }
    }
}
