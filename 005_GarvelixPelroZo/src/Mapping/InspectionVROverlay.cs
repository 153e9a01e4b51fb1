/*
 * Handles a long press on the virtual radar chart by building a What's Here menu for the touched
 * point and showing it in a popup. The point's chart X is read as a distance along the route,
 * which gives both the earth position and the distance added to the menu title. When in flight
 * with a usable speed, the title also gets an estimated time to the point.
 */
using System;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    internal class InspectionVROverlay : VirtualRadarOverlay
    {
        #region Fields

        private ApplicationEnvironment environment;

        #endregion

        #region Construction

        public InspectionVROverlay(ApplicationEnvironment environment)
        {
            this.environment = environment;         
        }

        #endregion

        private void ShowInspectionMenu(PointF point)
        {
			// Only the X coordinate is used, read as a distance along the route; Y does not affect
			// the position.
			EarthPosition position = VirtualRadar.Results.Parameters.GetPosition(VirtualRadar.LocalToWorldCore(point).X);

            if (!EarthPosition.IsValid(position)) return;
			WhatsHere pointWhatsHere = WhatsHere.FromHitTestResults(
                VirtualRadar.HitTest(point, true), position, true, environment.DataManager,
                WhatsHereContext.VirtualRadar);

			if (pointWhatsHere == null) return;
			WhatsHereMenu whatsHereMenu = new WhatsHereMenu(pointWhatsHere, environment);

            // If the chart is control of a PlannedRouteParameters object, we can calculate the distance
            // along the route for the point and add it to the title
	        double distance = VirtualRadar.LocalToWorldCore(point).X;
            var plannedRoute = VirtualRadar.Results.Parameters as Garvelix.PelroZo.Planning.PlannedRouteParameters;
            var inFlight = VirtualRadar.Results.Parameters as InFlightParameters;
            if (plannedRoute != null)
            {
                // The chart begins with a buffer before the route, so it is removed to measure
                // from the route start.
                distance -= plannedRoute.StartBufferDistance;
            }
            else if (inFlight != null)
            {
                distance -= inFlight.StartBufferDistance;
                // When both positions are known, the great-circle gap between the aircraft and the
                // parameters' position is also removed, giving distance ahead of the aircraft.
                if (environment.InFlightServices.NavigationData.Position != EarthPosition.Unknown && inFlight.Position != EarthPosition.Unknown)
                {
                    distance -= GreatCircle.CalculateDistance(environment.InFlightServices.NavigationData.Position, inFlight.Position);
                }
            }
            // Points at or before the start keep the plain title.
            if (distance > 0)
            {
                var distanceStr = FormattingOptions.Default.FormatDistance(distance);
                if (inFlight != null && environment.InFlightServices.NavigationData.Speed > 1)
                {
                    // Speed is treated as distance units per hour: 60 units at speed 120 gives 30
                    // minutes. The check above skips speeds of 1 or less, avoiding division by
                    // zero.
                    var eet = TimeSpan.FromHours(distance / environment.InFlightServices.NavigationData.Speed);
                    distanceStr = distanceStr + ", " + FormattingOptions.Default.FormatTimeSpan(eet);
                }
                whatsHereMenu.Title = whatsHereMenu.Title + " (" + distanceStr + ")";
            }

			try
			{
				// Calculate the actual location for the popup
				PointF adjustedPoint = new PointF(point.X + VirtualRadar.LeftMargin - VirtualRadar.XOffset, point.Y);

				// The popup is placed in control coordinates, so the left margin is added and the
				// scroll offset subtracted.
				UserInterfaceHelpers.LaunchInPopup(whatsHereMenu, VirtualRadar,
					new RectangleF(adjustedPoint.X, adjustedPoint.Y, 1, 1), true);
			}
			catch(Exception exc)
			{
				// The coordinates and margins are added to the message to help trace popup
				// placement failures.
				throw new Exception("Failed to show popup at " + point.X + ", " + point.Y + ", " + VirtualRadar.LeftMargin + ", " + VirtualRadar.XOffset, exc);
			}
        }

		#region VirtualRadarOverlay Overrides

		/// <summary>
		/// A long press is the touch form of the desktop right-click; the point arrives already in
		/// chart space.
		/// </summary>
		public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
			return type == MapGestureType.LongPress;
		}

		public override void TouchLongPress(PointF point)
		{
			ShowInspectionMenu(point);
		}

		#endregion
	}
}
