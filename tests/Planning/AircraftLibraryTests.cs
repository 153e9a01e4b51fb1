/*
 * Checks the aircraft library that keeps each aircraft as one file in a folder: what is added
 * survives a reload, file names follow the aircraft and take a number when a name is already used,
 * duplicates are deleted while the aircraft in use is kept, and a refresh picks up files changed
 * on disk. The last test checks that an airspeed typed into the cruise profile editor is saved.
 * xUnit makes a new instance for each test, so each test gets its own temporary folder, and
 * Dispose deletes it.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Planning;
using GarvelixPelroZo.Tests.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Planning
{
    public class AircraftLibraryTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps each test instance's folder separate from any other.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "plan-aircraft-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Deletes the folder and everything in it, if the test created it.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        AircraftManager LoadLibrary()
        {
            var manager = new AircraftManager(folder);
            // A library is usable only after BeginInitialLoad's result is passed to
            // EndInitialLoad; each call reads the folder afresh.
            manager.EndInitialLoad(AircraftManager.BeginInitialLoad(folder));
            return manager;
        }

        static Aircraft CreateAircraft(string name, string registration)
        {
            Aircraft aircraft = Aircraft.CreatePA28(name);
            aircraft.Registration = registration;
            return aircraft;
        }

        [Fact]
        public void AnAircraftAddedToTheLibraryIsThereWhenTheLibraryIsLoadedAgain()
        {
            AircraftManager library = LoadLibrary();
            library.AddNewAircraft(CreateAircraft("Warrior", "G-ABCD"));

            // A second, separately loaded library sees only what reached disk.
            Aircraft loaded = Assert.Single(LoadLibrary().ValidAircraft);
            Assert.Equal("Warrior", loaded.Name);
            Assert.Equal("G-ABCD", loaded.Registration);
            Assert.True(File.Exists(Path.Combine(folder, AircraftManager.GetIdealFiletitle(loaded) + AircraftManager.Extension)));
        }

        [Fact]
        public void FilesAreNamedAfterTheAircraftNumberedWhenTakenAndRenamedWhenTheAircraftIs()
        {
            AircraftManager library = LoadLibrary();
            AircraftFile first = library.AddNewAircraft(CreateAircraft("Warrior", "G-ABCD"));
            AircraftFile second = library.AddNewAircraft(CreateAircraft("Warrior", "G-ABCD"));
            // Adding the same name and registration again gives the second file the first file's
            // title plus " 2".
            Assert.Equal(Path.GetFileNameWithoutExtension(first.File) + " 2", Path.GetFileNameWithoutExtension(second.File));

            // A copy gets " (copy)" on its name, so its own file.
            AircraftFile copy = library.Duplicate(first.Aircraft);
            Assert.Equal("Warrior (copy)", copy.Aircraft.Name);
            Assert.Equal(3, library.ValidAircraft.Count());

            first.Aircraft.Registration = "G-WXYZ";
            // After a changed registration, SaveChanges moves the file to the new ideal title, and
            // the file exists under that name.
            library.SaveChanges(first);
            Assert.Equal(AircraftManager.GetIdealFiletitle(first.Aircraft), Path.GetFileNameWithoutExtension(first.File));
            Assert.True(File.Exists(first.File));
        }

        [Fact]
        public void DuplicatesAreDeletedKeepingTheAircraftInUse()
        {
            AircraftManager library = LoadLibrary();
            library.AddNewAircraft(CreateAircraft("Warrior", "G-ABCD"));
            AircraftFile inUse = library.AddNewAircraft(CreateAircraft("Warrior", "G-ABCD"));
            library.AddNewAircraft(CreateAircraft("Archer", "G-EFGH"));

            // With two identical Warriors, the one passed in is kept and the other is deleted,
            // together with its file.
            library.DeleteDuplicates(inUse.Aircraft);

            Assert.Equal(2, library.ValidAircraft.Count());
            Assert.True(library.Contains(inUse.Aircraft));
            Assert.Equal(2, Directory.GetFiles(folder, "*" + AircraftManager.Extension).Length);
        }

        [Fact]
        public void DuplicatesWhoseNamesDifferOnlyInCaseAreBothKeptAndTheSearchEnds()
        {
            AircraftFile first = LoadLibrary().AddNewAircraft(CreateAircraft("Warrior", "G-ABCD"));
            // Lowercases the first file's name on disk, so the next identical aircraft gets a file
            // whose name differs from it only in case.
            File.Move(first.File, Path.Combine(folder, Path.GetFileName(first.File).ToLowerInvariant()));
            AircraftManager library = LoadLibrary();
            library.AddNewAircraft(CreateAircraft("Warrior", "G-ABCD"));

            // Runs on a task with a 10 s limit, so a duplicate search that never ends fails
            // instead of hanging; both files are kept.
            Assert.True(System.Threading.Tasks.Task.Run(() => library.DeleteDuplicates(null)).Wait(10000));
            Assert.Equal(2, library.ValidAircraft.Count());
        }

        [Fact]
        public void RefreshingFromDiskPicksUpFilesAddedAndDeletedOutsideTheLibrary()
        {
            AircraftManager library = LoadLibrary();
            AircraftFile kept = library.AddNewAircraft(CreateAircraft("Warrior", "G-ABCD"));
            AircraftFile deleted = library.AddNewAircraft(CreateAircraft("Archer", "G-EFGH"));

            // Another copy of the program (or a sync) adds one file and deletes another.
            LoadLibrary().AddNewAircraft(CreateAircraft("Cub", "G-IJKL"));
            File.Delete(deleted.File);
            library.RefreshFromDisk();

            Assert.Equal(new[] { "Cub", "Warrior" }, library.ValidAircraft.Select(a => a.Name).OrderBy(n => n).ToArray());
            Assert.True(library.Contains(kept.Aircraft));
            // RefreshFromDisk on a library whose initial load never ran throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new AircraftManager(folder).RefreshFromDisk());
        }

        [Fact]
        public void AnAirspeedTypedInAPowerSettingsEditorIsThereWhenTheLibraryIsLoadedAgain()
        {
            AircraftManager library = LoadLibrary();
            AircraftFile file = library.AddNewAircraft(CreateAircraft("Warrior", "G-ABCD"));
            var fast = new CruiseProfile("Fast cruise", AirspeedType.Indicated, new[] { new CruiseProfileEntry(VerticalPosition.Altitude(1000), 100, 30d) });
            file.Aircraft.AddPerformanceProfile(fast);

            var editor = new CruiseProfileEditorScreen(new Activity(), file.Aircraft, fast, false);
            editor.Populate();
            // Finds the editor's airspeed text field by its label.
            var airspeed = SettingsTests.Item<TableViewBoundTextFieldItem>(editor, SettingsScreen.TrimColon(LanguageStrings.LabelAirspeed));
            airspeed.Control.RequestFocus();
            airspeed.Control.Text = "125";
            // Focus, then text, then loss of focus, in that order, as the field sees typing; the
            // test expects the value to be committed by then, before SaveChanges writes the file.
            airspeed.Control.ClearFocus();
            library.SaveChanges(file);

            Aircraft loaded = Assert.Single(LoadLibrary().ValidAircraft);
            Assert.Equal(125, loaded.GetCruiseProfiles().Single(p => p.Text == "Fast cruise").FirstEntry.Airspeed);
        }
    }
}
