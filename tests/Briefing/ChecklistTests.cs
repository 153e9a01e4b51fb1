/*
 * Exercises the checklist model and its HTML rendering. Bundles built from the generic checklists
 * are sorted and grouped by flight phase. Sections and items are ticked, reset, looked up by index
 * and moved, and checklists are compared and cloned. A checklist attached to an aircraft is saved
 * to a temporary folder and loaded again. Each test builds its own objects, so tests share no
 * state apart from the folder the last test creates and removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Checklists;
using Garvelix.PelroZo.Planning;
using Xunit;

namespace GarvelixPelroZo.Tests.Briefing
{
    public class ChecklistTests
    {
        /// <summary>
        /// Adds the five generic checklists in the reverse of their flight-phase order, so the sort
        /// checked below cannot pass just by keeping insertion order.
        /// </summary>
        static ChecklistBundle GenericBundle()
        {
            var bundle = new ChecklistBundle();
            bundle.AddChecklist(Checklist.CreateGenericEmergency());
            bundle.AddChecklist(Checklist.CreateGenericArrival());
            bundle.AddChecklist(Checklist.CreateGenericCruise());
            bundle.AddChecklist(Checklist.CreateGenericStart());
            bundle.AddChecklist(Checklist.CreateGenericPreflightInspection());
            return bundle;
        }

        [Fact]
        public void ChecklistsAreWorkedThroughInFlightPhaseOrder()
        {
            var sorted = ChecklistHtmlOutput.GetAllSortedChecklists(GenericBundle()).ToList();

            // Every generic checklist is listed, the cruise one included, from preflight to emergency.
            Assert.Equal(new[] { "Preflight Inspection", "Start and Takeoff", "Cruise", "Arrival", "Engine Failure" }, sorted.Select(c => c.Name));

            // Renders the preflight checklist in viewer mode. The test expects the first item of
            // the first section to carry the path "0,0" and expects no edit links on the page.
            string page = ChecklistHtmlOutput.GenerateChecklistHtmlOutput(sorted[0], ChecklistDisplayMode.Viewer, false, false).BodyPart;
            Assert.Contains("data-path=\"0,0\"", page);
            Assert.Contains("Documents", page);
            Assert.DoesNotContain("ios:editItem", page);

            // A phase with no checklist gives no group rather than an empty one.
            Assert.Null(ChecklistHtmlOutput.GetChecklistsInPhase(new ChecklistBundle(), ChecklistFlightPhase.Emergency));
            // Each group is read at index 0, which relies on groups never being empty. The four
            // non-emergency generic checklists are expected to fall into four separate groups.
            Assert.Equal(4, ChecklistHtmlOutput.GetChecklistGroups(GenericBundle()).Count(g => g[0].FlightPhase != ChecklistFlightPhase.Emergency));
        }

        [Fact]
        public void AnAutoResetSectionClearsWhenItsLastItemIsTicked()
        {
            var checklist = Checklist.CreateGenericCruise();
            var section = checklist.GetSection(0);
            section.AutoReset = true;
            // Cast throws if any item of the first cruise section is not a check item, so the test
            // relies on that section holding only check items.
            var items = section.Items.Cast<ChecklistCheckItem>().ToList();

            foreach (var item in items)
                item.Checked = true;
            Assert.True(section.IsCompleted());
            section.Reset();
            Assert.DoesNotContain(items, i => i.Checked);

            // With one of several items ticked, the section is not completed. The checklist-wide
            // Reset is then expected to clear ticks inside its sections too.
            items[0].Checked = true;
            Assert.False(section.IsCompleted());
            checklist.Reset();
            Assert.False(items[0].Checked);
        }

        [Fact]
        public void StalePathsFromThePageAreIgnoredAndMovesStayInRange()
        {
            var checklist = Checklist.CreateGenericStart();
            Assert.Null(checklist.GetSection(-1));
            Assert.Null(checklist.GetSection(checklist.SectionCount));
            Assert.Null(checklist.GetSection(0).GetItem(99));

            // Moving the first section up or the last item down leaves it where it is.
            var first = checklist.GetSection(0);
            checklist.RemoveSection(first);
            // After removal, the first section is re-added at index -1. The test expects that
            // index to be clamped to 0 rather than rejected.
            checklist.AddSection(first, -1);
            Assert.Equal(0, checklist.GetSectionIndex(first));

            var section = checklist.GetSection(1);
            var last = section.GetItem(section.Count - 1);
            section.RemoveItem(last);
            // Once the item is removed, Count + 1 lies two past the end. For a four-item section,
            // removal leaves 3 items, insertion at 4 lands at index 3, and that is Count - 1 of
            // the restored four.
            section.AddItem(last, section.Count + 1);
            Assert.Equal(section.Count - 1, section.GetItemIndex(last));
        }

        [Fact]
        public void AnUneditedNewChecklistMatchesAndACopyIsUnticked()
        {
            var a = Checklist.CreateGenericArrival();
            var b = Checklist.CreateGenericArrival();
            // CompareTo here returns a bool for matching content, not an ordering. Two freshly
            // created arrival checklists match.
            Assert.True(a.CompareTo(b));

            ((ChecklistCheckItem)a.GetSection(0).GetItem(0)).Checked = true;
            var copy = a.Clone();
            // The clone matches its source even though only the source has a tick. So ticks are
            // not part of the comparison and are not carried into the copy, while a changed
            // response text does break the match.
            Assert.True(copy.CompareTo(a));
            Assert.False(((ChecklistCheckItem)copy.GetSection(0).GetItem(0)).Checked);

            ((ChecklistCheckItem)b.GetSection(0).GetItem(0)).Response = "Off";
            Assert.False(a.CompareTo(b));

            var bundle = new ChecklistBundle();
            bundle.AddChecklist(a);
            Assert.Same(a, bundle.FindByName("Arrival"));
            // Name lookup is case-sensitive: the lower-case name finds nothing.
            Assert.Null(bundle.FindByName("arrival"));
        }

        [Fact]
        public void AChecklistSavedWithTheAircraftIsThereWhenTheLibraryIsLoadedAgain()
        {
            // A new GUID in "N" form (32 hex digits, no hyphens) keeps each run's folder unique.
            string folder = Path.Combine(Path.GetTempPath(), "checklist-aircraft-" + Guid.NewGuid().ToString("N"));
            try
            {
                var library = new AircraftManager(folder);
                // BeginInitialLoad is static and its result is handed to EndInitialLoad. The
                // library is used only after both calls, here on an empty folder.
                library.EndInitialLoad(AircraftManager.BeginInitialLoad(folder));
                AircraftFile file = library.AddNewAircraft(Aircraft.CreatePA28("Warrior"));
                var checklist = Checklist.CreateGenericStart();
                // Changing a header and an auto-reset flag gives the saved checklist content that
                // differs from a freshly created generic one.
                checklist.GetSection(0).HeaderText = "Parked";
                checklist.GetSection(1).AutoReset = true;
                file.Aircraft.Checklists.AddChecklist(checklist);
                library.SaveChanges(file);

                // A second manager on the same folder can only see what SaveChanges wrote to disk.
                // Exactly one valid aircraft with exactly one checklist is expected.
                var reloaded = new AircraftManager(folder);
                reloaded.EndInitialLoad(AircraftManager.BeginInitialLoad(folder));
                Checklist loaded = Assert.Single(Assert.Single(reloaded.ValidAircraft).Checklists);
                Assert.True(checklist.CompareTo(loaded));
            }
            finally
            {
                // Runs even when an assertion fails, removing the folder and everything saved in
                // it.
                Directory.Delete(folder, true);
            }
        }
    }
}
