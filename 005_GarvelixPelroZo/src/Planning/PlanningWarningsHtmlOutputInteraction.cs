/*
 * Connects the planning warning service to an HTML view. Hook subscribes to WarningsChanged, and
 * every change raises ShouldRefreshBrowser, asking to keep the scroll position. GenerateHtml
 * builds the document and refills warningsLookup, which the "viewpw" command indexes. Hook must
 * run before GenerateHtml or any command, because both read the environment.
 */
using System;
using System.Collections.Generic;
using Garvelix.PelroZo.Briefing;
using Garvelix.Mapping;
using System.Globalization;

namespace Garvelix.PelroZo.Planning
{
	internal class PlanningWarningsHtmlOutputInteraction
	{
		ApplicationEnvironment environment;
		/// <summary>
		/// Filled by the most recent GenerateHtml. A "viewpw" index refers to positions in that
		/// list.
		/// </summary>
		List<PlanningWarning> warningsLookup;

		public event EventHandler<HtmlRefreshEventArgs> ShouldRefreshBrowser;

		protected virtual void OnShouldRefreshBrowser(HtmlRefreshEventArgs e)
		{
			if (ShouldRefreshBrowser != null)
				ShouldRefreshBrowser(this, e);
		}

	  	public void Hook(ApplicationEnvironment environment)
		{
			this.environment = environment;
			environment.PlanningServices.PlanningWarningService.WarningsChanged += OnDependentItemChanged;
		}
		 
		public void Unhook()
		{
			environment.PlanningServices.PlanningWarningService.WarningsChanged -= OnDependentItemChanged;
			// Once unhooked, the environment is cleared, so Hook must be called again before any
			// further use.
			environment = null;
		}

		void OnDependentItemChanged(object sender, EventArgs e)
		{
			RequestRefresh(true);
		}

		void RequestRefresh(bool shouldSaveScrollPosition)
		{
			OnShouldRefreshBrowser(new HtmlRefreshEventArgs(shouldSaveScrollPosition, true));
		}

		public void HandleBrowserCommand(string command, string parameters)
		{
			if (command == "viewpw")
			{
				// The parameter is a decimal index into warningsLookup, parsed with the invariant
				// culture.
				var index = int.Parse(parameters, CultureInfo.InvariantCulture);
				warningsLookup[index].PerformAction(environment);
			}
			else if (command == "highlightPosition")
			{
				// Expects "a,b". The first value becomes the second EarthPosition argument. For
				// example, "12.5, 48.1" gives EarthPosition(48.1, 12.5). Invariant culture keeps
				// '.' as the decimal separator on any device locale.
				string first = parameters.Substring(0, parameters.IndexOf(",")).Trim();
				string second = parameters.Substring(parameters.IndexOf(',') + 1).Trim();
				double firstValue = double.Parse(first, CultureInfo.InvariantCulture);
				double secondValue = double.Parse(second, CultureInfo.InvariantCulture);
				environment.HighlightingService.RequestHighlight(null, new PositionGeometry(new EarthPosition(secondValue, firstValue)));
			}
			else if (command == "disableWeekendView")
			{
				// Unrecognised commands fall through and are ignored.
				environment.Options.MappingOptions.WeekendView = false;
			}
		}

		public string GenerateHtml()
		{
			var parts = FlightDetailsHtmlOutput.GenerateWarningsOnlyHtmlOutput(environment, out warningsLookup);
			parts.NoBorder = true;
			return HtmlOutput.CreateHtmlDocument(parts, false);
		}
	}
}
