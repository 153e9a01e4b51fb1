/*
 * Lets the user move one user waypoint on the map by tapping it to pick it up, panning it to a new
 * place and releasing it. A tap on a waypoint selects it, and the selection is also passed to the
 * airfield explorer. While a waypoint is selected, pans that start on it are claimed, and each
 * move updates a pending world position and redraws. At the end of the pan, the waypoint's file is
 * saved with a new waypoint at the dropped position. A second tap or the end of a pan clears the
 * selection, and drawing shows only the selected waypoint, enlarged and shadowed at its pending
 * position.
 */
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.IO;
using System;

namespace Garvelix.PelroZo.Mapping
{
    // This handles drag-and-drop of user-waypoints in the map view (just one at a time)
    internal class UserWaypointAerialOverlay : MapOverlay
    {
        private AirfieldExplorer airfieldExplorer;
        private DataManager dataManager;
        /// <summary>
        /// The waypoint picked up by a tap; null when nothing is being moved.
        /// </summary>
        private UserWaypoint draggingWaypoint;
        /// <summary>
        /// The pending world position shown while dragging; it is only written to storage when a
        /// pan ends on a valid position.
        /// </summary>
        private EarthPosition draggingWaypointPosition;

        public UserWaypointAerialOverlay(AirfieldExplorer airfieldExplorer, DataManager dataManager)
        {
            this.airfieldExplorer = airfieldExplorer;
            this.dataManager = dataManager;
        }

        private UserWaypoint DraggingWaypoint
        {
            get { return draggingWaypoint; }
            set
            {
                // The explorer's editing waypoint and the map display follow every change of the
                // selection; assigning the same value again does nothing.
                if (value != draggingWaypoint)
                {
                    draggingWaypoint = value;
                    this.airfieldExplorer.EditingUserWaypoint = value;
                    Invalidate();
                }
            }
        }

        public override void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
        {
            if (DraggingWaypoint == null)
                return;

            // The drop point comes from the final touch point, not the last move; a point that
            // maps to no valid earth position leaves the stored waypoint unchanged.
            this.draggingWaypointPosition = this.Projection.LocalToWorldPlatform(finalPoint);

            if (EarthPosition.IsValid(this.draggingWaypointPosition))
            {
                // The waypoint's folder is looked up and its list copied, so the edit replaces one
                // entry by index and the whole list is passed to SaveChanges with the file.
                UserWaypointFile file = this.dataManager.WaypointManager.UserWaypointManager.FindFolder(this.DraggingWaypoint);
                List<UserWaypoint> waypoints = new List<UserWaypoint>(file.Waypoints.Entities);
                int index = waypoints.IndexOf(this.DraggingWaypoint);

                // The replacement keeps the name, identifier and symbol, takes the dropped
                // position, and gets string.Empty as its fourth argument.
                waypoints[index] = new UserWaypoint(
                    this.DraggingWaypoint.Name, this.DraggingWaypoint.Identifier, this.draggingWaypointPosition, string.Empty, this.DraggingWaypoint.Symbol);

                try
                {
                    this.dataManager.WaypointManager.UserWaypointManager.SaveChanges(StorageServices.Instance.WaypointsPath, file, waypoints);
                }
                catch (Exception e)
                {
                    // A failed save is shown to the user instead of propagating, and the selection
                    // is still cleared below.
                    UserInterfaceServices.Instance.ShowErrorMessage(e.Message);
                }
            }

            // Cleared after every pan that ends with a selection, whether saved or not, so each
            // drag needs a fresh tap first.
            DraggingWaypoint = null;
        }

        public override void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
        {
            if (DraggingWaypoint == null)
                return;

            // Only the pending position changes while moving; the stored waypoint keeps its old
            // place until the pan ends.
            this.draggingWaypointPosition = this.Projection.LocalToWorldPlatform(currentPoint);

            Invalidate();
        }

        private UserWaypoint GetUserWaypointAt(PointF point)
        {
            // Hit-tests the map view and takes the first user waypoint in result order, skipping
            // other entity kinds under the point.
            HitTestResult result = airfieldExplorer.MapView.HitTest(point, true);

            foreach (EntityRenderResult renderResult in result.EntityResults)
            {
                UserWaypoint waypoint = renderResult.Entity as UserWaypoint;

                if (waypoint != null)
                    return waypoint;
            }

            return null;
        }

        public override void TouchPanStarted(PointF startPoint)
        {
            // Resets the pending position to the point where the pan began.
            this.draggingWaypointPosition = this.Projection.LocalToWorldPlatform(startPoint);

            Invalidate();
        }

        public override void TouchTap(PointF point)
        {
            // A tap while a waypoint is selected drops the selection without saving. Otherwise the
            // tap selects the user waypoint under it, if there is one, and starts the pending
            // position at that waypoint's stored place.
            if (DraggingWaypoint != null)
                DraggingWaypoint = null;
            else
            {
                DraggingWaypoint = GetUserWaypointAt(point);
                this.draggingWaypointPosition = DraggingWaypoint != null ? DraggingWaypoint.Position : EarthPosition.Unknown;
            }

            Invalidate();
        }

        public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
        {
            if (type == MapGestureType.Pan && DraggingWaypoint != null)
            {
                // A pan is claimed only if it starts inside the area EnsureHitTestSize gives for a
                // 1 by 1 rectangle at the waypoint's stored screen position.
                PointF locationPoint = this.Projection.WorldToLocalPlatform(DraggingWaypoint.Position);

                RectangleF hitTestRect = new RectangleF(locationPoint.X, locationPoint.Y, 1, 1);

                return ScaledRendering.EnsureHitTestSize(hitTestRect).Contains(location);
            }
           
            if (type == MapGestureType.Tap)
            {
                // Any tap is claimed while a waypoint is selected, so it can deselect it;
                // otherwise only taps over a user waypoint are claimed.
                if (DraggingWaypoint != null)
                    return true;

                return GetUserWaypointAt(location) != null;
            }

            return false;
        }

        protected override internal void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
        {
            if (DraggingWaypoint == null)
                return;

            LabelContext labelContext = new LabelContext(FontSizing.GetNormalFontSize(SdFontSize.Medium));

            UserWaypoint waypoint = this.DraggingWaypoint;

            // Compute waypoint size
            int waypointSize = (int)SpotEntityRendering.GetWaypointSize(waypoint, e.Projection.Scale);

            // Make dragging waypoint larger
            if (waypoint == this.DraggingWaypoint)
                waypointSize *= 2;

            // The symbol is centred on the pending position, converted to screen pixels and
            // rounded; e.g. a size of 16 doubled to 32 at point (100, 80) fills the square from
            // (84, 64) to (116, 96).
            Point location = e.Projection.WorldToLocalPlatform(waypoint == this.DraggingWaypoint ? this.draggingWaypointPosition : waypoint.Position).Round();
            Rectangle rectangle = new Rectangle(location.X - waypointSize / 2, location.Y - waypointSize / 2, waypointSize, waypointSize);

            // The shadow is offset 3 mm right and down with a 0.75 mm blur in scaled units, and is
            // cleared after the symbol so later drawing is unaffected.
            int shadowSize = (int)ScaledRendering.MM(3);
            float shadowRadius = ScaledRendering.MMPrecise(0.75F);
            Color shadowColor = Color.FromArgb(128, 0, 0, 0);

            context.Paint.SetShadowLayer(shadowRadius, shadowSize, shadowSize, shadowColor.ToAndroidColor());

            // Render symbol
            SpotEntityRendering.DrawWaypointSymbol(e.Context, waypoint, rectangle, e.Projection.Rotation, ChartRenderer.Current);

            context.Paint.ClearShadowLayer();
        }
    }
}
