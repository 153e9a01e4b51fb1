/*
 * Shows one checklist as editable HTML in a web view and turns commands sent from the page into
 * edits on that checklist, its sections and its items, then re-renders the page. All handlers work
 * on the shared checklist, the bundle that holds it and the aircraft manager given to the
 * constructor. Item commands carry a "section,item" path and section commands a single section
 * index, both parsed as invariant-culture integers. Moving the checklist reorders it among the
 * bundle's checklists of the same flight phase and then sets the hosting form's result to Retry.
 * Copying clones the checklist onto another aircraft under a unique name and saves that aircraft's
 * file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;

using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Checklists;

namespace Garvelix.PelroZo.Planning
{
    internal class ChecklistItemsEditorScreen : Garvelix.PelroZo.UI.SimpleWebViewController, Garvelix.PelroZo.UI.IDesiredPCWindowSize
    {
        Checklist checklist;
        ChecklistBundle bundle;
        AircraftManager aircraftManager;

        public ChecklistItemsEditorScreen(Checklist checklist, ChecklistBundle bundle, AircraftManager aircraftManager)
        {
            this.checklist = checklist;
            this.bundle = bundle;
            this.aircraftManager = aircraftManager;

            this.Title = "Edit Checklist";
        }

        public override Size GetDesiredFloatingSize(UI.WindowShowMethod showMethod)
        {
            return new Size((int)ScaledRendering.MM(150), (int)ScaledRendering.MM(200));
        }

        /// <summary>
        /// Builds a context menu at the page point, one entry per valid aircraft, with the Aircraft
        /// stored in each entry's Tag so OnAircraftSelected can get it back from the clicked item;
        /// with no valid aircraft the menu has no entries.
        /// </summary>
        void CopyToAircraft(PointF point)
        {
            ContextMenuStrip menu = new ContextMenuStrip();

            foreach (Aircraft targetAircraft in aircraftManager.ValidAircraft)
            {
                ToolStripMenuItem menuItem = new ToolStripMenuItem(targetAircraft.Name);
                menuItem.Tag = targetAircraft;
                menuItem.Click += new EventHandler(OnAircraftSelected);
                menu.Items.Add(menuItem);
            }

            menu.Show(WebView, System.Drawing.Point.Round(point));
            menu.Capture = true;
        }

        private void OnAircraftSelected(object sender, EventArgs e)
        {
            Aircraft targetAircraft = (Aircraft)((ToolStripMenuItem)sender).Tag;
            CopyToAircraft(targetAircraft);
        }

        /// <summary>
        /// Copies the checklist to the chosen aircraft and saves only that aircraft's file; if
        /// saving throws, the error is shown and the screen stays open, with the clone already
        /// added to the target's checklists.
        /// </summary>
        void CopyToAircraft(Aircraft targetAircraft)
        {
            AircraftFile targetAircraftFile = aircraftManager.FindFileForAircraft(targetAircraft);
            if (targetAircraftFile == null)
            {
                // Shouldn't happen, but better safe than sorry.
                return;
            }

            // Find an appropriate name for the checklist, renaming it if it
            // would otherwise be a duplicate.
            int attempt = 1;
            String checklistName = null;
            // The first try uses the plain name and later tries add a counter: if "Before Start"
            // and "Before Start (2)" both exist, attempts 1 and 2 fail and the copy is named
            // "Before Start (3)".
            while (true)
            {
                checklistName = checklist.Name;
                if (attempt > 1)
                {
                    checklistName += " (" + attempt.ToString(CultureInfo.InvariantCulture) + ")";
                }

                if (targetAircraft.Checklists.FindByName(checklistName) == null)
                {
                    break;
                }
                else
                {
                    ++attempt;
                }
            }

            // Create the new checklist.
            Checklist targetChecklist = checklist.Clone();
            targetChecklist.Name = checklistName;
            targetAircraft.Checklists.AddChecklist(targetChecklist);

            try
            {
                // Save the aircraft
                aircraftManager.SaveChanges(targetAircraftFile);
            }
            catch (Exception ex)
            {
                UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
                return;
            }

            UserInterfaceServices.Instance.ShowMessage("This checklist has been copied to " + targetAircraft.ToString() + ".");
            Close();
        }

        /// <summary>
        /// Dispatches page commands by name, and unknown commands fall through to the empty
        /// default; int.Parse throws on a parameter that is not an integer.
        /// </summary>
        protected override void OnWebViewCommand(string command, string parameters, PointF point)
        {
            switch (command)
            {
            // A checklist move is followed by CommitChecklistMove, whereas section and item edits
            // only re-render this page.
            case "moveChecklistUp":
                MoveChecklist(true);
                CommitChecklistMove();
                break;
            case "moveChecklistDown":
                MoveChecklist(false);
                CommitChecklistMove();
                break;
            case "insertItem":
                InsertItem(parameters);
                break;
            case "editItem":
                // The "as" cast yields null for items that are not check items, so editItem
                // ignores them.
                ChecklistCheckItem editCheckItem = GetItemFromPath(checklist, parameters) as ChecklistCheckItem;
                if (editCheckItem != null)
                {
                    EditItem(editCheckItem);
                }
                break;
            case "deleteItem":
                ChecklistSection deleteItemSection;
                ChecklistItemBase deleteItem = GetItemFromPath(checklist, parameters, out deleteItemSection);
                if (deleteItem != null)
                {
                    DeleteItem(deleteItemSection, deleteItem);
                }
                break;
            case "moveSectionUp":
                {
                    ChecklistSection moveUpSection = checklist.GetSection(int.Parse(parameters, CultureInfo.InvariantCulture));
                    if (moveUpSection != null)
                    {
                        MoveSectionUp(moveUpSection);
                    }
                } break;
            case "moveSectionDown":
                {
                    ChecklistSection moveDownSection = checklist.GetSection(int.Parse(parameters, CultureInfo.InvariantCulture));
                    if (moveDownSection != null)
                    {
                        MoveSectionDown(moveDownSection);
                    }
                } break;
            case "moveItemUp":
                {
                    ChecklistSection itemSection;
                    ChecklistItemBase item = GetItemFromPath(checklist, parameters, out itemSection);
                    if (item != null)
                    {
                        MoveItemUp(itemSection, item);
                    }
                } break;
            case "moveItemDown":
                {
                    ChecklistSection itemSection;
                    ChecklistItemBase item = GetItemFromPath(checklist, parameters, out itemSection);
                    if (item != null)
                    {
                        MoveItemDown(itemSection, item);
                    }
                } break;
            case "addSection":
                AddSection();
                break;
            case "editSection":
                {
                    ChecklistSection editSection = checklist.GetSection(int.Parse(parameters, CultureInfo.InvariantCulture));
                    if (editSection != null)
                    {
                        EditSection(editSection);
                    }
                } break;
            case "deleteSection":
                {
                    ChecklistSection deleteSection = checklist.GetSection(int.Parse(parameters, CultureInfo.InvariantCulture));
                    if (deleteSection != null)
                    {
                        DeleteSection(deleteSection);
                    }
                }  break;
            case "editProperties":
                EditProperties();
                break;
            case "copyToAircraft":
                CopyToAircraft(point);
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Setting DialogResult on a modal form ends its ShowDialog call, so the opener receives
        /// Retry after a checklist move; without a hosting form nothing happens.
        /// </summary>
        private void CommitChecklistMove()
        {
            Form form = FindForm();
            if (form != null)
            {
                form.DialogResult = DialogResult.Retry;
            }
        }

        public static ChecklistItemBase GetItemFromPath(Checklist checklist, string path)
        {
            ChecklistSection section;
            return GetItemFromPath(checklist, path, out section);
        }

        /// <summary>
        /// Splits a path such as "2,5" into section 2 and item 5; any other comma count returns
        /// null with section null, and a missing section also returns null.
        /// </summary>
        public static ChecklistItemBase GetItemFromPath(Checklist checklist, string path, out ChecklistSection section)
        {
            String[] components = path.Split(new char[] {','});
            if (components.Length != 2)
            {
                section = null;
                return null;
            }
            
            int sectionNumber = int.Parse(components[0], CultureInfo.InvariantCulture);
            int itemNumber = int.Parse(components[1], CultureInfo.InvariantCulture);
            section = checklist.GetSection(sectionNumber);
            return section == null ? null : section.GetItem(itemNumber);
        }

        /// <summary>
        /// Finds the neighbouring checklist in the same flight phase, then moves this checklist to
        /// that neighbour's position in the whole bundle, so checklists of other phases keep their
        /// order relative to each other.
        /// </summary>
        void MoveChecklist(bool up)
        {
            List<Checklist> ownPhase = new List<Checklist>(ChecklistHtmlOutput.GetChecklistsInPhase(bundle, checklist.FlightPhase));
            int index = ownPhase.IndexOf(checklist);
            if (index == -1)
            {
                // Looks like our Checklist object isn't part of our bundle.
                return;
            }
            // The bundle indices are read from this copy before RemoveChecklist runs: with the
            // bundle [A taxi, B takeoff, C taxi], moving C up gives the phase list [A, C],
            // neighbour A and a newIndex of 0.
            List<Checklist> checklists = new List<Checklist>(bundle);

            int newIndex = -1;

            if (up && index > 0)
            {
                Checklist nextUpChecklist = ownPhase[index - 1];
                newIndex = checklists.IndexOf(nextUpChecklist);
            }
            else if (!up && index < ownPhase.Count - 1)
            {
                Checklist nextDownChecklist = ownPhase[index + 1];
                newIndex = checklists.IndexOf(nextDownChecklist);
            }

            // newIndex stays -1 when the checklist is already first (moving up) or last (moving
            // down) in its phase, and then the bundle is left alone.
            if (newIndex != -1)
            {
                bundle.RemoveChecklist(checklist);
                bundle.AddChecklist(checklist, newIndex);
            }
        }

        private void EditProperties()
        {
            using (ChecklistEditor editor = new ChecklistEditor(checklist))
            {
                if (editor.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    RefreshBrowser();
                }
            }
        }

        /// <summary>
        /// Does nothing when the section is already last, and re-renders only when it moves.
        /// </summary>
        private void MoveSectionDown(ChecklistSection section)
        {
            int sectionIndex = checklist.GetSectionIndex(section);
            if (sectionIndex < checklist.SectionCount - 1)
            {
                checklist.RemoveSection(section);
                checklist.AddSection(section, sectionIndex + 1);
                RefreshBrowser();
            }
        }

        /// <summary>
        /// Removes the section and reinserts it one index lower, then re-renders.
        /// </summary>
        private void MoveSectionUp(ChecklistSection section)
        {
            int sectionIndex = checklist.GetSectionIndex(section);
            checklist.RemoveSection(section);
            checklist.AddSection(section, sectionIndex - 1);
            RefreshBrowser();
        }

        /// <summary>
        /// Reinserts the item one index higher within its section, using the index read before
        /// removal.
        /// </summary>
        private void MoveItemDown(ChecklistSection section, ChecklistItemBase item)
        {
            int itemIndex = section.GetItemIndex(item);
            section.RemoveItem(item);
            section.AddItem(item, itemIndex + 1);
            RefreshBrowser();
        }

        private void MoveItemUp(ChecklistSection section, ChecklistItemBase item)
        {
            int itemIndex = section.GetItemIndex(item);
            section.RemoveItem(item);
            section.AddItem(item, itemIndex - 1);
            RefreshBrowser();
        }

        /// <summary>
        /// The section editor is built from the checklist, and the page re-renders only when the
        /// dialog returns OK.
        /// </summary>
        private void AddSection()
        {
            using (ChecklistSectionEditor sectionEditor = new ChecklistSectionEditor(checklist))
            {
                if (sectionEditor.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    RefreshBrowser();
                }
            }
        }

        private void EditSection(ChecklistSection section)
        {
            using (ChecklistSectionEditor sectionEditor = new ChecklistSectionEditor(section))
            {
                if (sectionEditor.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    RefreshBrowser();
                }
            }
        }

        /// <summary>
        /// The section is removed only inside the Yes callback, so the page keeps its old state
        /// when the user answers No.
        /// </summary>
        private void DeleteSection(ChecklistSection section)
        {
            string message = "Are you sure you wish to delete this entire section?";
            UserInterfaceServices.Instance.ShowYesNo(message, () =>
            {
                checklist.RemoveSection(section);
                RefreshBrowser();
            });
        }

        /// <summary>
        /// Parameters give the section and the position where the new check item goes, and both are
        /// passed on to the item editor.
        /// </summary>
        private void InsertItem(String parameters)
        {
            String[] components = parameters.Split(new char[] { ',' });
            if (components.Length != 2)
            {
                // Debug.Fail only reports in debug builds; in any build the method then returns
                // without opening an editor.
                System.Diagnostics.Debug.Fail("Unexpected insert item command");
                return;
            }

            int sectionIndex = int.Parse(components[0], CultureInfo.InvariantCulture);
            int itemIndex = int.Parse(components[1], CultureInfo.InvariantCulture);

            using (ChecklistCheckItemEditor checkItemEditor = new ChecklistCheckItemEditor(checklist.GetSection(sectionIndex), itemIndex))
            {
                if (checkItemEditor.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    RefreshBrowser();
                }
            }
        }

        private void EditItem(ChecklistCheckItem check)
        {
            using (ChecklistCheckItemEditor checkItemEditor = new ChecklistCheckItemEditor(check))
            {
                if (checkItemEditor.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    RefreshBrowser();
                }
            }
        }

        /// <summary>
        /// Items are removed straight away, with no confirmation.
        /// </summary>
        private void DeleteItem(ChecklistSection section, ChecklistItemBase item)
        {
            section.RemoveItem(item);
            RefreshBrowser();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            RefreshBrowser(true, true);
        }

        private void RefreshBrowser()
        {
            RefreshBrowser(true, true);
        }

        /// <summary>
        /// hasPrevChecklist and hasNextChecklist are passed to the HTML generator in editor mode:
        /// with the phase list [A, B, C], B gets both true, A gets only next, and a checklist
        /// missing from the list gets both false.
        /// </summary>
        private void RefreshBrowser(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
        {
            List<Checklist> ownPhase = new List<Checklist>(ChecklistHtmlOutput.GetChecklistsInPhase(bundle, checklist.FlightPhase));

            bool hasPrevChecklist = ownPhase.Count > 1 && ownPhase.IndexOf(checklist) > 0;
            bool hasNextChecklist = ownPhase.Count > 1 && ownPhase.IndexOf(checklist) != -1 && ownPhase.IndexOf(checklist) < ownPhase.Count - 1;

            string html = HtmlOutput.CreateHtmlDocument(ChecklistHtmlOutput.GenerateChecklistHtmlOutput(checklist, ChecklistDisplayMode.Editor, hasPrevChecklist, hasNextChecklist), false);
            LoadHtmlString(html, shouldSaveScrollPosition, shouldRestoreScrollPosition);
        }
    }
}
