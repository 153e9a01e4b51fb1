/*
 * Shows a checklist of a bundle as HTML and lets the user step to the previous or next checklist
 * in the bundle's sorted order. The Checklist property is the one place that switches checklists.
 * It updates the title, enables or disables the two toolbar buttons from the index, and reloads
 * the page. Commands from the page change check state on the model. Checking an item can reset its
 * section when that section auto-resets and is complete.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Checklists;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// A screen which renders a checklist
	/// </summary>
	class ChecklistScreen : SimpleWebViewController
	{
		private ChecklistListScreen parentScreen;
		private List<Checklist> allChecklists;

		private Checklist checklist;
		private TableViewButton previousButton;
		private TableViewButton nextButton;

		/// <summary>
		/// Initializes a new instance of the <see cref="ChecklistScreen"/> class.
		/// </summary>
		/// <param name="parentScreen">The parent screen.</param>
		/// <param name="bundle">The bundle.</param>
		/// <param name="checklist">The checklist.</param>
		public ChecklistScreen(ChecklistListScreen parentScreen, ChecklistBundle bundle, Checklist checklist)
		{
			this.parentScreen = parentScreen;

			// Built before Checklist is set below, because the setter looks up the index in this
			// list.
			this.allChecklists = new List<Checklist>(ChecklistHtmlOutput.GetAllSortedChecklists(bundle));

			nextButton = new TableViewButton(LanguageStrings.ButtonNext, OnNextButtonClick)
			{ Alignment = ToolBarButtonAlignment.Right};
			previousButton = new TableViewButton(LanguageStrings.ButtonPrevious, OnPreviousButtonClick) 
			{ Alignment = ToolBarButtonAlignment.Right };


			ToolBar.AddButton(nextButton.GetToolBarButton(Context));
			ToolBar.AddButton(previousButton.GetToolBarButton(Context));

			// Assigned last because the setter uses both buttons and the list. The field starts
			// null, so this always counts as a change and loads the page.
			Checklist = checklist;
		}


		private void OnPreviousButtonClick(object sender, EventArgs e)
		{
			int current = allChecklists.IndexOf(checklist);
			// The setter disables the previous button at index 0, so this index stays at zero or
			// above while the button can be used.
			Checklist = allChecklists[current - 1];
		}


		private void OnNextButtonClick(object sender, EventArgs e)
		{
			int current = allChecklists.IndexOf(checklist);
			Checklist = allChecklists[current + 1];
		}


		/// <summary>
		/// Gets or sets the current checklist
		/// </summary>
		/// <value>The checklist.</value>
		public Checklist Checklist
		{
			get
			{

				return this.checklist;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				// Assigning the same checklist again does nothing, not even a reload.
				if (this.checklist != value)
				{
					this.checklist = value;
					Title = this.checklist.Name;

					int current = allChecklists.IndexOf(checklist);

					// With three checklists, index 0 enables only Next, index 2 only Previous, and
					// index 1 both. If the checklist is not in the list, IndexOf gives -1.
					// Previous is then disabled, and Next leads to the first checklist.
					previousButton.Enabled = current > 0;
					nextButton.Enabled = current < allChecklists.Count - 1;

					RefreshBrowser(false, false);
				}
			}
		}


		protected override void OnWebViewCommand(string command, string parameters, PointF point)
		{
			switch (command)
			{
				case "itemChecked":
					{
						// Parameters is a path resolved within the current checklist, and anything
						// that is not a check item is ignored. Only resetAll reloads the page
						// here. Checking, unchecking and section resets change the model without a
						// reload.
						ChecklistCheckItem checkItem = ChecklistItemsEditorScreen.GetItemFromPath(checklist, parameters) as ChecklistCheckItem;
						if (checkItem != null)
							ItemChecked(checkItem);

						break;
					}
				case "itemUnchecked":
					{
						ChecklistCheckItem checkItem = ChecklistItemsEditorScreen.GetItemFromPath(checklist, parameters) as ChecklistCheckItem;
						if (checkItem != null)
							checkItem.Checked = false;

						break;
					}
				case "sectionHeaderClicked":
					{
						// Parsed with the invariant culture so the page's index string reads the
						// same under any device locale.
						int index = int.Parse (parameters, CultureInfo.InvariantCulture);
						ChecklistSection section = checklist.GetSection(index);
						if (section != null)
							SectionHeaderClicked(section);
							
						break;
					}
				case "resetAll":
					{
						checklist.Reset();
						RefreshBrowser(false, false);
						break;
					}
			}
		}


		private void SectionHeaderClicked(ChecklistSection section)
		{
			section.Reset();
		}


		private void ItemChecked(ChecklistCheckItem check)
		{
			check.Checked = true;

			ChecklistSection section = GetSectionFromItem(check);

			// A section is reset only when the item just checked leaves it complete, and only if
			// it auto-resets.
			if (section.AutoReset && section.IsCompleted())
			{
				section.Reset();
			}
		}


		private ChecklistSection GetSectionFromItem(ChecklistCheckItem check)
		{
			foreach (ChecklistSection section in checklist.Sections)
			{
				if (section.Contains(check))
					return section;
			}

			return null;
		}


		/// <summary>
		/// Called when the view is just about to appear.
		/// </summary>
		public override void OnAppearing()
		{
			base.OnAppearing();
			RefreshBrowser(false, false);
		}


		/// <summary>
		/// Refreshes the browser contents.
		/// </summary>
		/// <param name="shouldSaveScrollPosition">if set to <c>true</c> [should save scroll position].</param>
		/// <param name="shouldRestoreScrollPosition">if set to <c>true</c> [should restore scroll position].</param>
		private void RefreshBrowser(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
		{
			HtmlParts generator = ChecklistHtmlOutput.GenerateChecklistHtmlOutput(checklist, ChecklistDisplayMode.Viewer, false, false);

			string output = HtmlOutput.CreateHtmlDocument(generator, false);

			LoadHtmlString(output, shouldSaveScrollPosition, shouldRestoreScrollPosition);
		}


	}
}
