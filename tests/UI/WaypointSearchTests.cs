/*
 * Tests that the waypoint text box picks user waypoints from typed text and writes a waypoint's
 * name when one is chosen. WithUserWaypoints builds a data manager in a fresh temporary directory
 * with one folder holding the given waypoints, and each test points a text box at that manager.
 * Its Host runs all work at once, so the waypoints are searchable as soon as the manager is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.UI
{
    public class WaypointSearchTests
    {
        class Host : IDataManagerHost
        {
            public void EnqueueOperation(Action operation) { operation(); }
            public bool RunOnUIThread(Action action) { action(); return true; }
            public bool CanLoadData(Garvelix.Aviation.Loaders.ChartFileEmbeddedFile file) { return true; }
        }

        // A data manager with no charts and one folder of user waypoints.
        internal static DataManager WithUserWaypoints(params UserWaypoint[] waypoints)
        {
            string directory = Path.Combine(Path.GetTempPath(), "ui-search-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            var dataManager = new DataManager(new Host(), directory, directory, directory);
            dataManager.WaypointManager.UserWaypointManager.UserWaypointVisibilityOptions = new Garvelix.PelroZo.UserWaypointVisibilityOptions();
            var folder = dataManager.WaypointManager.UserWaypointManager.AddNewFolder(directory, "Strips");
            // The waypoints are written to the folder in the order given.
            dataManager.WaypointManager.UserWaypointManager.SaveChanges(directory, folder, new List<UserWaypoint>(waypoints));
            return dataManager;
        }

        [Fact]
        public void TypingAFieldNameOrItsIdentifierPicksTheFieldAndOtherTextClearsIt()
        {
            var strip = new UserWaypoint("Home Strip", "HMST", new EarthPosition(-1.5, 51.2));
            var dataManager = WithUserWaypoints(strip, new UserWaypoint("Farm", "", new EarthPosition(-1.0, 51.0)));
            // Aerodrome mode still finds user waypoints here, since this data manager has no
            // charts.
            using (var box = new WaypointTextBox { SelectionMode = WaypointTextBoxSelectionMode.Aerodromes, WaypointManager = dataManager.WaypointManager })
            {
                int changes = 0;
                box.WaypointChanged += (s, e) => changes++;

                // Both the "Name (IDENT)" form and the name alone match. Matching ignores case, as
                // the lowercase "home strip" below shows.
                box.Text = "Home Strip (HMST)";
                Assert.Same(strip, box.Waypoint);
                // The typed text stays as typed.
                Assert.Equal("Home Strip (HMST)", box.Text);

                box.Text = "home strip";
                Assert.Same(strip, box.Waypoint);

                box.Text = "Nowhere";
                Assert.Null(box.Waypoint);
                // Only two changes are counted: the first match and the clearing. Typing "home
                // strip" picks the same waypoint again and raises no event.
                Assert.Equal(2, changes);
            }
        }

        [Fact]
        public void AnIdentifierBeatsANameAndChoosingAWaypointWritesItsName()
        {
            // "FARM" is one waypoint's name and the other's identifier: the identifier wins.
            var named = new UserWaypoint("FARM", "", new EarthPosition(-1.0, 51.0));
            var identified = new UserWaypoint("Upper Farm", "FARM", new EarthPosition(-1.1, 51.1));
            var dataManager = WithUserWaypoints(named, identified);
            using (var box = new WaypointTextBox { WaypointManager = dataManager.WaypointManager })
            {
                box.Text = "farm";
                // "farm" matches one waypoint's identifier and the other's name, ignoring case;
                // the identifier match is chosen.
                Assert.Same(identified, box.Waypoint);

                // Setting the waypoint writes its name as the text, even when the waypoint has no
                // identifier. Setting null writes an empty string.
                box.Waypoint = named;
                Assert.Equal("FARM", box.Text);
                box.Waypoint = null;
                Assert.Equal(string.Empty, box.Text);
            }
        }
    }
}
