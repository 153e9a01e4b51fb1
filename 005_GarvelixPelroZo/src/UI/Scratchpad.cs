/*
 * Shows one page of a multi-page scratchpad, with toolbar buttons to step back, step forward and
 * clear the page. The page store is a static ScratchpadData created once from a Scratchpad folder
 * under the documents path, so every Scratchpad instance shares the same pages. Moving forward
 * from the last page appends a new page. When the view disappears, the index of the shown page is
 * kept in a static field so the next instance reopens there.
 */
using System;
using System.IO;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Navigation.Instruments;

namespace Garvelix.PelroZo.UI
{
	class Scratchpad : DisplayViewGroup
	{
		static ScratchpadData scratchpadData;
		/// <summary>
		/// Survives between instances; the constructor clamps it to the last page, so an index of 4
		/// with 3 pages opens index 2.
		/// </summary>
		static int lastPageIndex;

		ToolBarButton clearButton;
		ToolBarButton nextButton;
		ToolBarButton previousButton;
		ScratchpadPageView pageView;

		static Scratchpad()
		{
			scratchpadData = new ScratchpadData(Path.Combine(StorageServices.Instance.DocumentsPath, "Scratchpad"));
		}

		public Scratchpad()
		{
			Title = LanguageStrings.WindowScratchpad;

			nextButton = new ToolBarButton(ScaledRendering.IsPhone ? LanguageStrings.ButtonNext : LanguageStrings.ButtonNextPage, OnNextPageButtonClick) { Alignment = ToolBarButtonAlignment.Right };
			nextButton.ForeColor = SkyDemonColorTable.BlueButtonColor;
			ToolBar.AddView(nextButton);

			previousButton = new ToolBarButton(ScaledRendering.IsPhone ? LanguageStrings.ButtonPrevious : LanguageStrings.ButtonPreviousPage, OnPreviousPageButtonClick) { Alignment = ToolBarButtonAlignment.Right };
			previousButton.ForeColor = SkyDemonColorTable.BlueButtonColor;
			ToolBar.AddView(previousButton);

			clearButton = new ToolBarButton(LanguageStrings.ButtonClear, OnClearButtonClick) { Alignment = ToolBarButtonAlignment.Right };
			clearButton.ForeColor = SkyDemonColorTable.RedButtonColor;
			ToolBar.AddView(clearButton);

			KeepScreenOn = true;

			pageView = new ScratchpadPageView(Context, scratchpadData.Pages[Math.Min(lastPageIndex, scratchpadData.Pages.Count - 1)]);
			Content = pageView;
			// The buttons must exist before this call, because UpdateTitle sets their Enabled
			// state.
			UpdateTitle();
		}

		ScratchpadPage CurrentPage
		{
			get
			{
				return ((ScratchpadPageView)Content).Page;
			}
			// Swaps the page shown by the existing view rather than building a new view, then
			// refreshes the title and button states.
			set
			{
				((ScratchpadPageView)Content).Page = value;
				UpdateTitle();
			}
		}

		void UpdateTitle()
		{
			int currentPage = scratchpadData.Pages.IndexOf(CurrentPage);
			if (scratchpadData.Pages.Count > 1)
			{
				Title = LanguageStrings.WindowScratchpad + " " + (currentPage + 1).ToString();
			}
			else
			{
				Title = LanguageStrings.WindowScratchpad;
			}

			previousButton.Enabled = currentPage > 0;
			// Next stays enabled on the last page because pressing it there adds a page.
			nextButton.Enabled = true;
		}

		void OnPreviousPageButtonClick(object sender, EventArgs e)
		{
			int currentPage = scratchpadData.Pages.IndexOf(CurrentPage);
			if (currentPage == 0)
			{
				return;
			}

			currentPage--;

			CurrentPage = scratchpadData.Pages[currentPage];
		}

		void OnNextPageButtonClick(object sender, EventArgs e)
		{
			int currentPage = scratchpadData.Pages.IndexOf(CurrentPage);

			if (currentPage == scratchpadData.Pages.Count - 1)
			{
				scratchpadData.AddNewPage();
			}

			currentPage++;

			CurrentPage = scratchpadData.Pages[currentPage];
		}

		void OnClearButtonClick(object sender, EventArgs e)
		{
			((ScratchpadPageView)Content).ClearData();
		}

		public override void OnDisappearing()
		{
			// Saves the position for the next instance, then unloads this page's data before the
			// base class handles the event.
			lastPageIndex = scratchpadData.Pages.IndexOf(CurrentPage);
			CurrentPage.UnloadData();
			base.OnDisappearing();
		}
	}
}
