/*
 * Shows an aerodrome's instrument plates in a web view. A PlateHtmlOutputInteraction is created
 * and hooked each time the screen appears; it produces the HTML and raises refresh requests. On
 * disappearing, its phase and selected runway are copied back so the next appearance resumes with
 * them, and then it is unhooked and discarded.
 */
using System;
using Garvelix.Mapping;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using System.Drawing;

namespace Garvelix.PelroZo.Briefing
{
	internal class AirfieldDocumentsScreen : PlateWebViewController
	{
		private AirfieldScreen parent;
		private ApplicationEnvironment environment;
		private Aerodrome airfield;
		private FlightPhase phase;
		private string selectedRunwayIdentifier;
		private PlateHtmlOutputInteraction html;

		public AirfieldDocumentsScreen(AirfieldScreen parent, ApplicationEnvironment environment, Aerodrome airfield, FlightPhase phase) : base(environment)
		{
            this.parent = parent;
            this.environment = environment;
			this.airfield = airfield;
			this.phase = phase;
			Title = LanguageStrings.WindowInstrumentPlates;
		}

		#region Event Handling

		public override void OnAppearing()
		{
			if (html == null)
			{
				html = new PlateHtmlOutputInteraction(airfield, phase, selectedRunwayIdentifier);
				html.Hook(environment);
				html.ShouldRefreshBrowser += new EventHandler<HtmlRefreshEventArgs>(ShouldRefreshBrowser);
			}
			// The first load never saves a scroll position but asks to restore one.
			RefreshBrowser(false, true);
		}
		public override void OnDisappeared()
		{
			if (html != null)
			{
				this.phase = html.Phase;
				this.selectedRunwayIdentifier = html.SelectedRunwayIdentifier;
				html.Unhook();
				// Unsubscribing with a new delegate works because delegates to the same method and
				// target compare equal.
				html.ShouldRefreshBrowser -= new EventHandler<HtmlRefreshEventArgs>(ShouldRefreshBrowser);
				html = null;
			}
		}
		protected override void OnWebViewCommand(string command, string parameters, PointF point)
		{
			// "launchPlate2" goes to the base class. Any other command uses html, which is
			// non-null only between OnAppearing and OnDisappeared.
			if (command == "launchPlate2")
			{
				base.OnWebViewCommand(command, parameters, point);
				return;
			}

			html.HandleBrowserCommand(command, parameters);
		}
		private void ShouldRefreshBrowser(object sender, HtmlRefreshEventArgs e)
		{
			RefreshBrowser(e.ShouldSaveScrollPosition, e.ShouldRestoreScrollPosition);
		}
		private void RefreshBrowser(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
		{
			string html = this.html.GenerateHtml();
			LoadHtmlString(html, shouldSaveScrollPosition, shouldRestoreScrollPosition);
		}

		#endregion Event Handling
	}
}
