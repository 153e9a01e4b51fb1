/*
 * Shows the current aircraft's checklists as an HTML list in a web view, and opens one when the
 * page sends a selectChecklist command. The list is regenerated when the screen appears and
 * whenever the trip's aircraft changes. The change subscription is held only between OnAppearing
 * and OnDisappeared. Opened checklists are pushed onto the parent navigation controller, which is
 * cached so that push and pop still work when Parent is null.
 */
#region Using directives

using System;
using System.Globalization;

using Garvelix.Aviation;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Checklists;

using Android.Views;

#endregion

namespace Garvelix.PelroZo.Briefing
{
	class ChecklistListScreen : SimpleWebViewController
	{
		ApplicationEnvironment environment;
		NavigationController nav;

		public ChecklistListScreen(ApplicationEnvironment environment)
		{
			this.environment = environment;
			this.Title = LanguageStrings.WindowChecklists;
		}

		public Aircraft Aircraft
		{
			get { return this.environment.Trip.Aircraft; }
		}

		protected override void OnWebViewCommand(string command, string parameters, System.Drawing.PointF point)
		{
			if (command == "selectChecklist")
			{
				// The checklist index is read from the second comma-separated field. Indexes
				// outside the bundle, and null entries, open nothing.
				string[] commandParams = parameters.Split(',');
				ChecklistBundle checklists = this.Aircraft.Checklists;
				int index = Int32.Parse((string)commandParams[1], CultureInfo.InvariantCulture);
				if (index < 0 || index >= checklists.Count)
					return;
				Checklist checklist = checklists[index];
				if (checklist != null)
					PushChecklist(checklists, checklist);
			}
		}

		private void PushChecklist(ChecklistBundle bundle, Checklist checklist)
		{
			ChecklistScreen screen = new ChecklistScreen(this, bundle, checklist);
			this.PushScreen(screen);
		}

		public void PushScreen(View screen)
		{
			// When Parent is set it is cached in nav, so a later call made while Parent is null
			// falls back to the last controller seen.
			NavigationController nav2 = (NavigationController)this.Parent;
			if (nav2 == null)
				nav2 = this.nav;
			else
				this.nav = nav2;
			nav2.Push(screen);
		}

		/// <summary>
		/// Pop the screen off the stack model.
		/// </summary>
		public void PopScreen()
		{
			NavigationController nav2 = (NavigationController)this.Parent;
			if (nav2 == null)
				nav2 = this.nav;
			else
				this.nav = nav2;
			nav2.Pop();
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedChecklists);
			// The handler is removed again in OnDisappeared, so the trip only refreshes this
			// screen while it is showing.
			this.environment.Trip.AircraftChanged += this.OnDependentItemChanged;
			// The first load neither saves nor restores the scroll position. Refreshes after an
			// aircraft change keep the user's place.
			this.RefreshBrowser(false, false);
		}

		public override void OnDisappeared()
		{
			this.environment.Trip.AircraftChanged -= this.OnDependentItemChanged;
			base.OnDisappeared();
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			this.RefreshBrowser(true, true);
		}

		private void RefreshBrowser(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
		{
			string html = HtmlOutput.CreateHtmlDocument(ChecklistHtmlOutput.GenerateListHtmlOutput(this.Aircraft), false);
			this.LoadHtmlString(html, shouldSaveScrollPosition, shouldRestoreScrollPosition);
		}
	}
}
