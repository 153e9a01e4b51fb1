/*
 * Tests for user waypoint folders: saving a waypoint, moving an edited one, importing a GPX file
 * after the user confirms, keeping editor text across navigation, and keeping temporary folders
 * out of use. Most tests build a fresh data manager in a unique temporary directory through
 * Manager, so no state is shared between them. The GPX test instead runs inside the briefing
 * route's UI and uses its data manager and waypoint path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.UI
{
    public class UserWaypointTests
    {
        /// <summary>
        /// Runs every queued operation and UI-thread action at once on the caller's thread, so the
        /// manager's work has finished by the time each call returns and the tests need no waiting.
        /// </summary>
        class Host : IDataManagerHost
        {
            public void EnqueueOperation(Action operation) { operation(); }
            public bool RunOnUIThread(Action action) { action(); return true; }
            public bool CanLoadData(Garvelix.Aviation.Loaders.ChartFileEmbeddedFile file) { return true; }
        }

        /// <summary>
        /// The same new directory is passed for all three data manager paths, and a GUID in its
        /// name keeps concurrent tests apart. Visibility options are set before any folder is used.
        /// </summary>
        static UserWaypointManager Manager(out string directory)
        {
            StorageServices.Initialize(new Activity());
            directory = Path.Combine(Path.GetTempPath(), "ui-userwpt-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            var manager = new DataManager(new Host(), directory, directory, directory).WaypointManager.UserWaypointManager;
            manager.UserWaypointVisibilityOptions = new UserWaypointVisibilityOptions();
            return manager;
        }

        [Fact]
        public void AWaypointIsSavedToItsFolderAndAnEditedOneMovesWithItsFolder()
        {
            string directory;
            var manager = Manager(out directory);
            var strips = manager.AddNewFolder(directory, "Strips");
            var farms = manager.AddNewFolder(directory, "Farms");

            var created = new UserWaypoint("Manor Farm", "MNRF", new EarthPosition(-1.5, 51.2));
            // A null original means the waypoint is added as new rather than replacing one.
            Assert.True(UserWaypointShell.AddOrEditWaypoint(manager, null, strips, created));
            Assert.Equal(new[] { "Manor Farm" }, strips.Waypoints.Entities.Select(w => w.Name));
            // The folder on disk holds it too.
            Assert.Single(UserWaypointManager.ImportFromGpx(File.OpenRead(strips.File)));

            var renamed = new UserWaypoint("Manor Farm Strip", "MNRF", created.Position);
            // Passing the created waypoint as the original and another folder as the target
            // removes it from its old folder and stores the renamed copy in the new one.
            Assert.True(UserWaypointShell.AddOrEditWaypoint(manager, created, farms, renamed));
            Assert.Empty(strips.Waypoints.Entities);
            Assert.Equal(new[] { "Manor Farm Strip" }, farms.Waypoints.Entities.Select(w => w.Name));
        }

        [Fact]
        public void WaypointsOfAGpxFileHandedToTheProgramGoIntoTheNewestFolderOnceTheUserAgrees()
        {
            Briefing.BriefingRoute.Run(ui =>
            {
                var manager = ui.Environment.DataManager.WaypointManager.UserWaypointManager;
                // The manager loads asynchronously inside the running UI, so folders are added
                // only after it reports success.
                Assert.True(ui.RunUntil(() => manager.SuccessfullyLoaded));
                var folder = manager.AddNewFolder(StorageServices.Instance.WaypointsPath, "Imports");
                string gpx = Path.Combine(Path.GetTempPath(), "ui-import-" + Guid.NewGuid().ToString("N") + ".gpx");
                // Two waypoints in file order, MILL then BARN; the final assertion expects that
                // same order in the folder.
                File.WriteAllText(gpx, "<gpx><wpt lat=\"51.5\" lon=\"-1.25\"><name>MILL</name></wpt><wpt lat=\"51.6\" lon=\"-1.3\"><name>BARN</name></wpt></gpx>");
                try
                {
                    ui.Environment.LoadExternalFile(gpx);
                    AlertDialog question = null;
                    // The import waits for the user, so the test polls until an alert with the
                    // confirmation text is shown and keeps it.
                    Assert.True(ui.RunUntil(() => (question = HelpTests.ShownAlert(m => m == LanguageStrings.NoticeConfirmImportWaypoints)) != null));
                    // The dialog's view tree is read through the non-public Decor property of
                    // Dialog, so the Yes button can be found and clicked like a real tap.
                    var decor = (Android.Views.View)typeof(Dialog).GetProperty("Decor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(question);
                    Find(decor, "Yes").PerformClick();
                    // The import is waited for until the just-created folder, the newest one,
                    // holds both waypoints.
                    Assert.True(ui.RunUntil(() => folder.Waypoints.Entities.Count() == 2));
                    Assert.Equal(new[] { "MILL", "BARN" }, folder.Waypoints.Entities.Select(w => w.Name));
                }
                finally
                {
                    File.Delete(gpx);
                    // Removes both the temporary GPX file and the added folder even when an
                    // assertion fails, leaving the shared waypoint path unchanged for other tests.
                    manager.DeleteFile(StorageServices.Instance.WaypointsPath, folder);
                }
            });
        }

        /// <summary>
        /// Depth-first search of the view tree for a button whose text matches exactly. It returns
        /// the first match in child order, or null when none exists or the view has no children.
        /// </summary>
        static Android.Widget.Button Find(Android.Views.View view, string text)
        {
            if (view is Android.Widget.Button button && button.Text == text)
                return button;
            var group = view as Android.Views.ViewGroup;
            for (int i = 0; group != null && i < group.ChildCount; i++)
            {
                var found = Find(group.GetChildAt(i), text);
                if (found != null)
                    return found;
            }
            return null;
        }

        [Fact]
        public void AnIdentifierTypedInTheWaypointEditorIsKeptWhenAScreenOpenedFromItIsClosed()
        {
            string directory;
            var manager = Manager(out directory);
            var folder = manager.AddNewFolder(directory, "Strips");
            var activity = new Activity();
            Activity previous = UserInterfaceHelpers.CurrentActivity;
            // The editor's UI helpers work against the current activity, so a fresh one is
            // installed here. The finally block restores the previous one for later tests.
            UserInterfaceHelpers.Initialize(activity);
            try
            {
                var waypoint = new UserWaypoint("Manor Farm", "", new EarthPosition(-1.5, 51.2));
                UserWaypointShell.AddOrEditWaypoint(manager, null, folder, waypoint);
                var editor = new Garvelix.PelroZo.Navigation.Instruments.WaypointEditor(manager, waypoint, null);
                var stack = new NavigationController(new DisplayViewGroup(activity));
                stack.OnAppearing();
                stack.Push(editor, false);
                string label = SettingsScreen.TrimColon(LanguageStrings.LabelIdentifier);
                // Types an identifier into the editor's identifier row without saving it, so only
                // the editor's own state holds the value.
                SettingsTests.Item<TableViewTextFieldItem>(editor, label).Control.Text = "MNRF";
                // The symbol and folder rows open a screen over the editor; back shows the editor again.
                stack.Push(new DisplayViewGroup(activity), false);
                // Pushing another screen and popping it back mimics opening and closing the symbol
                // or folder screen. The editor must come back showing the unsaved text.
                stack.Pop(false);
                Assert.Equal("MNRF", SettingsTests.Item<TableViewTextFieldItem>(editor, label).Control.Text);
            }
            finally
            {
                UserInterfaceHelpers.Initialize(previous);
            }
        }

        [Fact]
        public void TemporaryFoldersTakeNoNewWaypointsAndAreNeverTheDefault()
        {
            string directory;
            var manager = Manager(out directory);
            // With no folders at all there is no default folder, and null is returned.
            Assert.Null(UserWaypointShell.GetMostRecentlyUpdatedWaypointFolder(manager));

            var strips = manager.AddNewFolder(directory, "Strips");
            var dropped = manager.AddNewFolder(directory, UserWaypointManager.DroppedWaypointsFileTitle);
            var legacy = manager.AddNewFolder(directory, UserWaypointManager.LegacyWaypointsFileTitle);
            // Writes to the dropped folder last, so it is the most recently updated folder on
            // disk.
            UserWaypointShell.AddOrEditWaypoint(manager, null, dropped, new UserWaypoint("Waypoint 01", "", new EarthPosition(0, 51)));

            Assert.True(UserWaypointShell.IsTemporaryWaypointFolder(dropped));
            Assert.True(UserWaypointShell.IsTemporaryWaypointFolder(legacy));
            Assert.False(UserWaypointShell.CanUserCreateWaypointsIn(dropped));
            Assert.True(UserWaypointShell.CanUserCreateWaypointsIn(strips));
            // The dropped folder was written last, but the user's folder is the default.
            Assert.Same(strips, UserWaypointShell.GetMostRecentlyUpdatedWaypointFolder(manager));
        }
    }
}
