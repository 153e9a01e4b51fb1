/*
 * Builds the "what's here" list for a map position from user waypoints, other waypoints and
 * airfields supplied by the caller. User waypoints and plain waypoints share the first section,
 * and airfields get a second section. Tapping a user waypoint pushes an Edit/Delete menu, tapping
 * an airfield pushes a zoom screen for it, and plain waypoints have no tap action. When all three
 * lists are empty, the only row offers to create a user waypoint at the stored position. The
 * static CreateUserWaypointMenu builds that Edit/Delete menu and can be called without a screen
 * instance.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Waypoint = Garvelix.Aviation.Waypoint;

namespace Garvelix.PelroZo.Briefing
{
    internal class AerialWhatsHereScreen : SimpleTableViewController
    {
        /// <summary>
        /// These collaborators and lists are kept by reference from the constructor, and
        /// PopulateCore reads them each time it runs.
        /// </summary>
        private AirfieldExplorer airfieldExplorer;
        private EarthPosition position;
        private List<UserWaypoint> userWaypoints;
        private List<Waypoint> waypoints;
        private List<Aerodrome> airfields;

        public AerialWhatsHereScreen(AirfieldExplorer airfieldExplorer, EarthPosition position,
            List<UserWaypoint> userWaypoints, List<Waypoint> waypoints, List<Aerodrome> airfields)
        {
            this.airfieldExplorer = airfieldExplorer;
            this.position = position;
            this.userWaypoints = userWaypoints;
            this.waypoints = waypoints;
            this.airfields = airfields;

            this.Title = LanguageStrings.HeadingWhatsHere;
        }

        protected override TableViewItemSource PopulateCore()
        {
            var categories = new List<TableViewCategory>();
            var items = new List<TableViewItem>();

            foreach (UserWaypoint userWaypoint in this.userWaypoints)
            {
                // User waypoint rows get a right arrow and a click handler because they lead on to
                // the Edit/Delete menu.
                items.Add(new WaypointTableViewItem(userWaypoint, this.airfieldExplorer.DataManager) { Accessory = TableCellAccessory.RightArrow });
                // The handler goes on the row just added, found as the last element of the list.
                items[items.Count - 1].Clicked += this.OnUserWaypointClicked;
            }

            foreach (Waypoint waypoint in this.waypoints)
            {
                // Plain waypoints get neither an accessory nor a handler, so tapping them does
                // nothing.
                items.Add(new WaypointTableViewItem(waypoint, this.airfieldExplorer.DataManager));
            }

            // The create row appears only when all three lists are empty. Airfields are counted
            // here even though they fill the second section, so the row is not offered when only
            // airfields are present.
            if (this.userWaypoints.Count == 0 && this.airfields.Count == 0 && this.waypoints.Count == 0)
            {
                items.Add(new TableViewItem(LanguageStrings.WindowCreateUserWaypoint));
                items[items.Count - 1].Clicked += this.OnCreateUserWaypointClicked;
            }

            // An empty first section is left out, so a position with only airfields yields just
            // the airfield section.
            if (items.Count != 0)
            {
                categories.Add(new TableViewCategory(null, items));
            }

            // A fresh list makes the airfields a separate section with no header.
            items = new List<TableViewItem>();
            foreach (Aerodrome airfield in this.airfields)
            {
                items.Add(new WaypointTableViewItem(airfield, this.airfieldExplorer.DataManager) { Accessory = TableCellAccessory.RightArrow });
                items[items.Count - 1].Clicked += this.OnAirfieldClicked;
            }

            if (items.Count != 0)
            {
                categories.Add(new TableViewCategory(null, items));
            }

            return new TableViewItemSource(categories);
        }

        private void OnAirfieldClicked(object sender, EventArgs e)
        {
            // The sender is the row that was clicked. Only airfield rows carry this handler, so
            // its Waypoint can be cast to Aerodrome.
            WaypointTableViewItem wtvi = (WaypointTableViewItem)sender;
            UserInterfaceHelpers.PushOnStack(new AirfieldExplorerZoomToScreen(
                this.airfieldExplorer, (Aerodrome)wtvi.Waypoint));
        }

        private void OnCreateUserWaypointClicked(object sender, EventArgs e)
        {
            // Popovers are dismissed before the explorer creates the waypoint at the position
            // given to the constructor.
            UserInterfaceHelpers.DismissPopovers();
            this.airfieldExplorer.CreateUserWaypoint(this.position);
        }

        private void OnUserWaypointClicked(object sender, EventArgs e)
        {
            WaypointTableViewItem wtvi = (WaypointTableViewItem)sender;
            UserInterfaceHelpers.PushOnStack(CreateUserWaypointMenu(this.airfieldExplorer,
                (UserWaypoint)wtvi.Waypoint));
        }

        /// <summary>
        /// The lambdas capture the explorer and the waypoint, so the returned menu works on its
        /// own. Tag also holds the waypoint, but the handlers use the captured value.
        /// </summary>
        public static SimpleTableViewController CreateUserWaypointMenu(
            AirfieldExplorer airfieldExplorer,
            UserWaypoint userWaypoint)
        {
            var categories = new List<TableViewCategory>();
            var items = new List<TableViewItem>();

            items.Add(new TableViewItem(LanguageStrings.ButtonEdit) { Tag = userWaypoint });
            items[items.Count - 1].Clicked += (o, e) => OnEditUserWaypoint(airfieldExplorer, userWaypoint);

            items.Add(new TableViewItem(LanguageStrings.ButtonDelete) { Tag = userWaypoint });
            items[items.Count - 1].Clicked += (o, e) => OnDeleteUserWaypoint(airfieldExplorer, userWaypoint);

            categories.Add(new TableViewCategory(null, items));
            // The menu is titled with the waypoint's name.
            return new PredefinedListScreen(categories) { Title = userWaypoint.Name };
        }

        private static void OnDeleteUserWaypoint(AirfieldExplorer airfieldExplorer, UserWaypoint userWaypoint)
        {
            UserInterfaceHelpers.DismissPopovers();
            airfieldExplorer.DeleteUserWaypoint(userWaypoint);
        }

        private static void OnEditUserWaypoint(AirfieldExplorer airfieldExplorer, UserWaypoint userWaypoint)
        {
            UserInterfaceHelpers.DismissPopovers();
            airfieldExplorer.EditUserWaypoint(userWaypoint);
        }
    }
}
