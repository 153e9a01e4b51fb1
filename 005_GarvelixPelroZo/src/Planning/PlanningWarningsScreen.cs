/*
 * Shows the planning warnings in a web view. Each time the screen appears it makes and hooks a
 * PlanningWarningsHtmlOutputInteraction, if none exists, and loads its HTML. When it disappears it
 * unhooks and drops that object. While none exists, web commands are ignored.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Garvelix.Mapping;
using PointF = System.Drawing.PointF;

namespace Garvelix.PelroZo.Planning
{
	internal class PlanningWarningsScreen : SimpleWebViewController
	{
		ApplicationEnvironment environment;
		PlanningScreen mainScreen;
		PlanningWarningsHtmlOutputInteraction html;

		public PlanningWarningsScreen(ApplicationEnvironment environment, PlanningScreen mainScreen)
		{
			this.environment = environment;
			this.mainScreen = mainScreen;
			this.Title = LanguageStrings.MenuWarnings;
		}

		protected override void OnWebViewCommand(string command, string parameters, PointF point)
		{
			if (html == null)
				return;
			html.HandleBrowserCommand(command, parameters);
		}

		/// <summary>
		/// The first load neither saves nor restores scroll. Refreshes driven by warning changes
		/// arrive through ShouldRefreshBrowser with both flags set.
		/// </summary>
		public override void OnAppearing()
		{
			if (html == null)
			{
				html = new PlanningWarningsHtmlOutputInteraction();
				html.Hook(environment);
				html.ShouldRefreshBrowser += ShouldRefreshBrowser;
			}

			RefreshBrowser(false, false);
		}

		public override void OnDisappeared()
		{
			if (html != null)
			{
				// Unhook runs before the reference is cleared, so the warning-service subscription
				// does not outlive the screen's visible period.
				html.Unhook();
				html.ShouldRefreshBrowser -= ShouldRefreshBrowser;
				html = null;
			}
		}

		private void ShouldRefreshBrowser(object sender, HtmlRefreshEventArgs e)
		{
			RefreshBrowser(e.ShouldSaveScrollPosition, e.ShouldRestoreScrollPosition);
		}

		private void RefreshBrowser(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
		{
			// Regenerating also refreshes the warning list that later "viewpw" commands index.
			var content = html.GenerateHtml();
			LoadHtmlString(content, shouldSaveScrollPosition, shouldRestoreScrollPosition);
		}
	}
}
