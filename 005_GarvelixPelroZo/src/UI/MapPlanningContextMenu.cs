/*
 * Builds and handles the right-click menu shown over the map. The map's MouseMove event keeps the
 * last pointer position. When the menu opens, that point is hit-tested and converted to an earth
 * position, and every item is rebuilt from scratch. Turning points and legs that were hit become
 * journey commands, and hit entities become waypoint menus. When no waypoint was hit, a made-up
 * waypoint at the clicked position is used instead, and a chart print command is added at the end.
 * Each command item carries its target in Tag, and its click handler casts the Tag back and acts
 * on it through the application environment.
 */
namespace Garvelix.PelroZo.UI
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Garvelix.Aviation;
    using Garvelix.Aviation.Managers;
    using Garvelix.Mapping;
    using Garvelix.PelroZo.IO;
    using Garvelix.PelroZo.Drawing;
    using Garvelix.PelroZo.Mapping;
    using Garvelix.PelroZo.Navigation;
    using Garvelix.PelroZo.Planning;
    using Garvelix.PelroZo.Properties;

    /// <summary>
    /// This context menu appears over the map.
    /// </summary>
    internal class MapPlanningContextMenu : ContextMenuStrip
    {
        private frmMain mainForm;
        private ApplicationEnvironment environment;
        /// <summary>
        /// Client coordinates on the map view at the last mouse move over it, so the menu works on
        /// where the pointer last was on the map, not on where the menu itself appears.
        /// </summary>
        private Point LastMousePoint;
        private MapView mapView;

        public MapPlanningContextMenu(frmMain mainForm, ApplicationEnvironment environment, MapView mapView)
        {
            this.mainForm = mainForm;
            this.environment = environment;
            this.mapView = mapView;
            // Gives the strip an item before its first opening; PopulateFrom clears the items on
            // every opening.
            this.Items.Add("placeholder");

            // Subscribing here keeps LastMousePoint current; the map view then holds a reference
            // to this menu through the handler.
            mapView.MouseMove += this.OnMapMouseMove;
        }

        void OnMapMouseMove(object sender, MouseEventArgs e)
        {
            this.LastMousePoint = new Point(e.X, e.Y);
        }
       
        protected override void OnOpening(CancelEventArgs e)
        {
            base.OnOpening(e);
            MapHitTestResults mapHitTestResults = mapView.HitTest(LastMousePoint, true);
            
            // The same local point is projected to a world position, used for the made-up waypoint
            // and for the create-waypoint command.
            EarthPosition worldMousePoint = mapView.Projection.LocalToWorldPlatform(this.LastMousePoint);

            this.PopulateFrom(mapHitTestResults, worldMousePoint);
        }

        /// <summary>
        /// Populate the MapPlanningContextMenu with the results of a hit test on the map.
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        public bool PopulateFrom(MapHitTestResults results, EarthPosition position)
        {
            // Items from the previous opening are dropped so the menu always reflects the current
            // hit test.
            this.Items.Clear();

            // Journey stuff
            Turningpoint firstTurningpoint = null;
            RhumbLineLeg firstLeg = null;
            // Turning points and legs are removed from results.OverlayResults in place, keeping
            // only the first of each; the caller's results object is changed. The i-- after
            // RemoveAt makes the next pass read the element that shifted into slot i. For example,
            // [point a, leg b, x]: i=0 removes a, then i=0 again sees b and removes it, then x at
            // i=0 stays.
            for (int i = 0; i < results.OverlayResults.Count; i++)
            {
                if (results.OverlayResults[i] is Turningpoint)
                {
                    if (firstTurningpoint == null)
                    {
                        firstTurningpoint = (Turningpoint) results.OverlayResults[i];
                    }
                    results.OverlayResults.RemoveAt(i);
                    i--;
                }
                else if (results.OverlayResults[i] is RhumbLineLeg)
                {
                    if (firstLeg == null)
                    {
                        firstLeg = (RhumbLineLeg) results.OverlayResults[i];
                    }
                    results.OverlayResults.RemoveAt(i);
                    i--;
                }
            }

            // Remove Turningpoint
            if (firstTurningpoint != null)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(LanguageStrings.ButtonRemoveWaypoint, null, this.OnRemoveTurningpoint);
                item.Tag = firstTurningpoint;
                this.Items.Add(item);

                // Rename is offered only when no waypoint resolves at or close to the turning
                // point's position.
                Waypoint resolvedWaypoint = this.environment.DataManager.WaypointManager.ResolveOrFindCloseWaypoint(firstTurningpoint.Position);
                if (resolvedWaypoint == null)
                {
                    item = new ToolStripMenuItem(LanguageStrings.ButtonRenameTurningPoint, null, this.OnRenameTurningpoint);
                    item.Tag = firstTurningpoint;
                    this.Items.Add(item);
                }

                // A reminder needs a route both finishing and starting here, so it is only offered
                // at an intermediate turning point.
                if (firstTurningpoint.RouteFinishingAt != null && firstTurningpoint.RouteStartingFrom != null)
                {
                    item = new ToolStripMenuItem(LanguageStrings.ButtonReminderAtTurningPoint, null, this.OnReminderAtTurningpoint);
                    item.Tag = firstTurningpoint;
                    this.Items.Add(item);
                }

                // If the turning point corresponds to a waypoint then we can split the journey if the iJourney is of form:
                // [MainLeg] [Turningpoint] "" and so on until the end...
                resolvedWaypoint = this.environment.DataManager.WaypointManager.ResolveWaypoint(firstTurningpoint.Position);
                // Uses the exact ResolveWaypoint result; splitting is offered only when that is an
                // aerodrome or user waypoint and the journey itself allows a split there.
                if ((resolvedWaypoint is Aerodrome || resolvedWaypoint is UserWaypoint) && firstTurningpoint.Journey.CanSplitAtTurningpoint(firstTurningpoint))
                {
                    item = new ToolStripMenuItem(LanguageStrings.MenuLandHere, null, this.OnSplitAtTurningpoint);
                    item.Tag = firstTurningpoint;
                    this.Items.Add(item);
                }

                // If this turning point divides two journeys with an "end" and a "start" label, then I we should join at it:
                if (Journey.CanJoinAtTurningpoint(firstTurningpoint))
                {
                    item = new ToolStripMenuItem(LanguageStrings.MenuDoNotLandHere, null, this.OnJoinAtTurningpoint);
                    item.Tag = firstTurningpoint;
                    this.Items.Add(item);
                }
            }

            // Waypoint stuff
            List<Waypoint> waypoints = new List<Waypoint>();
            List<object> others = new List<object>();
            foreach (EntityRenderResult entityRenderResult in results.EntityResults)
            {
                if (entityRenderResult.Entity is Waypoint)
                {
                    waypoints.Add((Waypoint) entityRenderResult.Entity);
                }
                else
                {
                    others.Add(entityRenderResult.Entity);
                }
            }

            // Add other items
            others.AddRange(results.OverlayResults);

            // Add waypoint menu
            EarthPosition worldPosition = EarthPosition.Unknown;
            // With no waypoint hit, a waypoint named by the position's plain string is made, and
            // worldPosition is set, which also turns on the create-waypoint command below.
            if (waypoints.Count == 0)
            {
                worldPosition = position;
                waypoints.Add(new Waypoint(position.ToPlainString(), position));
            }

            if (waypoints.Count != 0)
            {
                // The separator is added only after existing items, so the menu never starts with
                // one.
                if (this.Items.Count != 0)
                {
                    this.Items.Add(new ToolStripSeparator());
                }
                // A single waypoint with worldPosition still Unknown came from the hit test, so
                // its submenu is flattened into this menu; a made-up waypoint takes the other
                // branch and stays a submenu.
                if (waypoints.Count == 1 && worldPosition == EarthPosition.Unknown)
                {
                    // This explodes a single waypoint menu into this menu
                    WaypointMenu waypointMenuItems = new WaypointMenu(this.environment, waypoints[0]);
                    // The drop-down items are copied to an array and the drop-down cleared before
                    // adding, so adding them here does not change the collection being read.
                    ToolStripItem[] newItems = new ToolStripItem[waypointMenuItems.DropDownItems.Count];

                    waypointMenuItems.DropDownItems.CopyTo(newItems, 0);
                    waypointMenuItems.DropDownItems.Clear();

                    this.Items.AddRange(newItems);
                }
                else if (waypoints.Count != 0)
                {
                    // This presents a list of waypoints as overlapping
                    foreach (Waypoint waypoint in waypoints)
                    {
                        WaypointMenu waypointMenu = new WaypointMenu(this.environment, waypoint);
                        this.Items.Add(waypointMenu);
                    }
                }
            }

            // Only the made-up position case gets this command, since worldPosition stays Unknown
            // when a real waypoint was hit.
            if (worldPosition != EarthPosition.Unknown)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(LanguageStrings.ButtonCreateWaypointHere, null, this.OnCreateWaypoint);
                item.Tag = worldPosition;
                this.Items.Add(item);
            }

            // Leg properties
            if (firstLeg != null)
            {
                if (this.Items.Count != 0)
                {
                    this.Items.Add(new ToolStripSeparator());
                }
                this.Items.Add(new ToolStripMenuItem(LanguageStrings.WindowLegProperties, null, this.OnLegProperties) { Tag = firstLeg });
            }
            
            if (this.Items.Count != 0)
            {
                this.Items.Add(new ToolStripSeparator());
            }
            // The print command is always the last item, so the menu is never empty and
            // PopulateFrom returns true in every case.
            this.Items.Add(new ToolStripMenuItem("Print Current Chart", null, OnPrintCurrentChart));

            return true;
        }

        private void OnCreateWaypoint(object sender, EventArgs e)
        {
            EarthPosition worldPosition = (EarthPosition)((ToolStripMenuItem)sender).Tag;

            UserWaypointManager manager = this.environment.DataManager.WaypointManager.UserWaypointManager;
            // If the user waypoint manager did not load, the command does nothing and shows no
            // message.
            if (!manager.SuccessfullyLoaded)
                return;

            // A user waypoint folder must exist for the dialog to choose from; otherwise the user
            // is told and nothing is created.
            if (UserWaypointShell.GetMostRecentlyUpdatedWaypointFolder(manager) == null)
            {
                UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeWaypointFolderRequired);
                return;
            }

            UserWaypointFile file;
            UserWaypoint waypoint;
            using (frmCreateWaypoint form = frmCreateWaypoint.CreateDialogForCreation(this.environment, worldPosition))
            {
                form.EnableFolderSelection = true;
                if (form.ShowDialog(this.environment.Interface) != DialogResult.OK)
                {
                    return;
                }

                file = form.SelectedFolder;
                waypoint = form.CreateUserWaypoint();
            }

            // The folder's current waypoints are copied into a new list with the new one appended,
            // and the whole list is passed to SaveChanges.
            List<UserWaypoint> userWaypoints = new List<UserWaypoint>(file.Waypoints.Entities);
            userWaypoints.Add(waypoint);

            try
            {
                manager.SaveChanges(StorageServices.Instance.WaypointsPath, file, userWaypoints);
            }
            catch (Exception ex)
            {
                // A failed save is shown as an error message and not rethrown, so the menu click
                // does not raise an exception.
                UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
            }
        }

        private void OnJoinAtTurningpoint(object sender, EventArgs e)
        {
            Turningpoint turningpoint = (Turningpoint)((ToolStripMenuItem)sender).Tag;
            
            // The join condition is checked again at click time, so a journey changed after the
            // menu was built is joined only if it still can be.
            if (Journey.CanJoinAtTurningpoint(turningpoint))
            {
                turningpoint.Journey.Trip.JoinJourneys(turningpoint);
            }
        }

        private void OnSplitAtTurningpoint(object sender, EventArgs e)
        {
            Turningpoint turningpoint = (Turningpoint) ((ToolStripMenuItem) sender).Tag;

            // The split condition is likewise checked again before the trip is split.
            if (turningpoint.Journey.CanSplitAtTurningpoint(turningpoint))
            {
                turningpoint.Journey.Trip.SplitJourney(turningpoint);
            }

        }

        private void OnRenameTurningpoint(object sender, EventArgs e)
        {
            Turningpoint turningpoint = (Turningpoint) ((ToolStripMenuItem) sender).Tag;
            using (RenameTurningPointWindow form = new RenameTurningPointWindow(turningpoint))
            {
                // These dialogs take mainForm as owner, while the create and leg dialogs use
                // environment.Interface.
                form.ShowDialog(this.mainForm);
            }
        }

        private void OnReminderAtTurningpoint(object sender, EventArgs e)
        {
            Turningpoint turningpoint = (Turningpoint) ((ToolStripMenuItem) sender).Tag;
            using (ReminderAtTurningpointWindow form = new ReminderAtTurningpointWindow(turningpoint))
            {
                form.ShowDialog(this.mainForm);
            }
        }

        private void OnRemoveTurningpoint(object sender, EventArgs e)
        {
            Turningpoint turningpoint = (Turningpoint) ((ToolStripMenuItem) sender).Tag;
            turningpoint.Journey.DeleteTurningpoint(turningpoint, true);
        }

        private void OnLegProperties(object sender, EventArgs e)
        {
            using (LegPropertiesWindow window = new LegPropertiesWindow((RhumbLineLeg) ((ToolStripMenuItem) sender).Tag, this.environment.DataManager.WaypointManager))
            {
                window.ShowDialog(this.environment.Interface);
            }
        }

        private void OnPrintCurrentChart(object sender, EventArgs e)
        {
            // The printer is centred on the map controller's current projection centre and scale,
            // not on the clicked point.
            PointChartPrinter printer = new PointChartPrinter(this.environment.Licensing.DeviceLogin,
                this.environment.Interface.MapController.MapView.Projection.CentrePoint, this.environment.Interface.MapController.MapView.Projection.Scale,
                this.environment.DataManager, this.environment.Options, null, null, this.environment.TerrainTileDiskCache);

            using (PrintCentreWindow window = new PrintCentreWindow(this.environment, new MultiPrintDocument(new SkyDemonPrintDocument[] { printer }, false), "Print Chart", PrintCentreMode.AdHoc))
            {
                // The main form configures the print window before it is shown modally.
                this.mainForm.ConfigurePrintCentre(window);
                window.ShowDialog(this.mainForm);
            }
        }
    }
}
