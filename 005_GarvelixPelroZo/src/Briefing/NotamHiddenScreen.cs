/*
 * Shows the NOTAMs hidden from the briefing in a vertical scrolling list under an instruction
 * banner. Rows are rebuilt from the screen's own copy of the list when it appears and after each
 * swipe, and cleared when it disappears. Swiping a row left removes it here and asks the parent
 * briefing screen to unhide it. Tapping a row's view button asks the parent to highlight that
 * NOTAM. Once the last one is gone, the screen pops itself.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;
using Math = System.Math;
using Android.Views;
using Android.Graphics;

namespace Garvelix.PelroZo.Briefing
{
	internal class NotamHiddenScreen : DisplayViewGroup
	{
		private NotamBriefingScreen parent;
		private List<Notam> notams;

		private ScrollView scrollView;
		private LinearLayout layout;

		private ToolBarButton buttonBack;
		
		public NotamHiddenScreen(NotamBriefingScreen parent, IEnumerable<Notam> notams)
			: base(parent.Context)
		{
			this.parent = parent;
			// Copying the sequence means removals here leave the caller's sequence untouched.
			this.notams = new List<Notam>(notams);
			
			SetBackgroundColor(Android.Graphics.Color.White);

			this.scrollView = new CustomScrollView(Context);
			this.scrollView.HorizontalScrollBarEnabled = false;
			Content = this.scrollView;

			this.layout = new LinearLayout(Context);
			this.layout.Orientation = Android.Widget.Orientation.Vertical;

			this.scrollView.AddView(this.layout);

			Title = "Hidden";
			// Only the third colour of this palette is used, and the names passed in are empty.
			this.ToolBar.BackgroundColor = SlidingViewDelegate.CreatePurple(string.Empty, string.Empty).Color3;
			this.buttonBack = new ToolBarButton("Back", OnBackClicked);
			this.ToolBar.AddView(this.buttonBack);
		}

		/// <summary>
		/// The cast throws if the view's parent is not a NavigationController.
		/// </summary>
		private void OnBackClicked(object sender, EventArgs e)
		{
			((NavigationController)Parent).Pop();
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			PopulateTable();
		}

		public override void OnDisappeared()
		{
			NotamBriefingScreen.ClearTable(this.layout);

			base.OnDisappeared();
		}

		private void PopulateTable()
		{
			// Clearing first lets this run repeatedly without duplicating rows.
			NotamBriefingScreen.ClearTable(this.layout);

			PlanningWarningView warningView = new PlanningWarningView(Context, new PlanningWarning(Guid.NewGuid(), "Slide NOTAM to the left to return them to the briefing and to the map.", SkyDemonColorTable.WhitePlanningWarningColors));
			this.layout.AddView(warningView);

			foreach (var notam in this.notams) {
				// Each row allows only a left swipe and shows the view button.
				NotamView nv = new NotamView(notam, NotamSwipeMode.AllowSwipeLeft, true);
				nv.UserRequestedView += (sender, e) => {
					this.parent.NotifyNotamRequiresHighlight(((NotamView)sender).Notam);
				};
				nv.UserSwiped += (sender, e) => {
					OnUserSwipedNotam(((NotamView)sender).Notam);
				};

				this.layout.AddView(nv);
			}
		}

		private void OnUserSwipedNotam(Notam notam)
		{
			this.notams.Remove(notam);
			this.parent.RequestNotamUnhide(notam);

			// With rows remaining, the whole table is rebuilt rather than the single row removed.
			// With none left, the screen closes by the same path as the Back button.
			if (this.notams.Count == 0) {
				OnBackClicked(this.buttonBack, EventArgs.Empty);
			} else {
				PopulateTable();
			}
		}
	}
}
