using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// The NOTAM briefing page of the NOTAM screen and the airfield page. Each NOTAM gets links to
	/// show it on the map, to its details and to hide it; the hidden NOTAMs of a heading are
	/// folded into one line that opens them as a group (revealHidden with the group's index),
	/// where each can be unhidden.
	/// </summary>
	internal static class NotamHtmlOutput2
	{
		/// <summary>
		/// The briefing for an airfield when one is given; otherwise an area brief around the
		/// local flight centre when one is set, or a narrow route brief along the journey.
		/// </summary>
		public static HtmlParts GenerateHtmlOutput(Aerodrome airfield, PlanningServices planningServices, NotamMappingOptions mappingOptions, NotamBriefingOptions notamBriefingOptions,
			NotamDownloadManager notamDownloadManager, Journey journey, bool allowHiding, bool scrollToTop, out List<Notam[]> hiddenGroups)
		{
			DataManager dataManager = planningServices.DataManager;
			NotamBriefing briefing;
			if (airfield != null)
				briefing = NotamBriefing.CreateAerodromeBriefing(dataManager, notamDownloadManager, airfield);
			else if (planningServices.LocalFlightCentre != Garvelix.Mapping.EarthPosition.Unknown)
				briefing = NotamBriefing.CreateAreaBrief(planningServices.LocalFlightCentre, planningServices.LocalFlightRadius, dataManager, notamDownloadManager);
			else
				briefing = NotamBriefing.CreateNarrowRouteBrief(notamBriefingOptions, dataManager, notamDownloadManager, journey, planningServices.PenetrationCalculation);

			hiddenGroups = new List<Notam[]>();
			StringBuilder html = new StringBuilder();

			foreach (PlanningWarning warning in briefing.Warnings)
			{
				html.Append("<div class=\"warning\" style=\"background: " + ColorUtility.GetHtmlColor(warning.Colors.Background) + "; color: " + ColorUtility.GetHtmlColor(warning.Colors.Text) + "; padding: 1mm; margin-bottom: 1mm\">");
				html.Append(HtmlOutput.HtmlEncode(warning.Text));
				html.AppendLine("</div>");
			}

			foreach (NotamBriefingCategory category in briefing.Categories)
			{
				html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(category.Heading) + "</div>");

				List<Notam> hidden = new List<Notam>();
				foreach (Notam notam in category.Notams)
				{
					if (allowHiding && dataManager.NotamManager.IsNotamHidden(notam))
					{
						hidden.Add(notam);
						continue;
					}
					AppendNotam(html, notam, allowHiding ? "hide" : null, allowHiding ? "Hide" : null);
				}

				if (hidden.Count != 0)
				{
					html.AppendLine("<div class=\"hiddennotams\"><a href=\"ios:revealHidden(" + hiddenGroups.Count.ToString(CultureInfo.InvariantCulture) + ")\">"
						+ hidden.Count.ToString(CultureInfo.InvariantCulture) + (hidden.Count == 1 ? " hidden NOTAM" : " hidden NOTAMs") + "</a></div>");
					hiddenGroups.Add(hidden.ToArray());
				}
			}

			if (briefing.Categories.Count == 0 && briefing.Warnings.Count == 0)
				html.AppendLine("<div class=\"empty\">There are no NOTAMs to show.</div>");

			return new HtmlParts("NOTAM Briefing", scrollToTop ? ScrollToTopScript : string.Empty, html.ToString()) { EmbeddedStylesheets = new string[] { "general.css" } };
		}

		/// <summary>
		/// One group of hidden NOTAMs, each with a link to unhide it, under a link back to the
		/// list.
		/// </summary>
		public static HtmlParts GenerateHiddenNotamView(PlanningServices planningServices, Notam[] hiddenGroup, bool scrollToTop)
		{
			StringBuilder html = new StringBuilder();
			html.AppendLine("<div class=\"backtolist\"><a href=\"ios:backToList()\">&lsaquo; Back to the NOTAM list</a></div>");
			html.AppendLine("<div class=\"sectiontitle\">Hidden NOTAMs</div>");
			foreach (Notam notam in hiddenGroup)
				AppendNotam(html, notam, "unhide", "Unhide");

			return new HtmlParts("Hidden NOTAMs", scrollToTop ? ScrollToTopScript : string.Empty, html.ToString()) { EmbeddedStylesheets = new string[] { "general.css" } };
		}

		private const string ScrollToTopScript = "<script>window.addEventListener('load', function() { window.scrollTo(0, 0); });</script>";

		/// <summary>
		/// A NOTAM's card: its subject, when it is in force and at what levels, its text with the
		/// coordinates made into map links, and its links. A NOTAM without an identifier cannot be
		/// found again from a link, so it gets none.
		/// </summary>
		private static void AppendNotam(StringBuilder html, Notam notam, string actionCommand, string actionText)
		{
			html.AppendLine("<div class=\"notam\" style=\"margin-bottom: 2mm\">");
			html.AppendLine("<div style=\"font-weight: bold\">" + HtmlOutput.HtmlEncode(NotamInterpretation.GetNotamSubject(notam)) + "</div>");
			html.AppendLine("<div style=\"color: green; font-style: italic\">" + HtmlOutput.HtmlEncode("Effective " + notam.GetFriendlyEffective() + " (" + notam.VerticalGeometry.ToFriendlyVfrString() + ")") + "</div>");

			string text = Notam.FixNewlines(notam.ItemE.Replace("\r\n", "\n"));
			string countryCode = notam.Fir != null ? notam.Fir.Identifier.Substring(0, 2) : string.Empty;
			html.AppendLine("<div class=\"notamtext\">" + WeatherHtmlOutput.InjectHyperlinksIntoSigmetBody(countryCode, text).Replace("\n", "<br />") + "</div>");

			if (!notam.Identifier.IsEmpty)
			{
				string parameters = GetNotamParameters(notam.Identifier);
				html.Append("<div class=\"inlinebuttons\">");
				html.Append("<a class=\"inlinebutton\" href=\"ios:viewOnMap(" + parameters + ")\">View on Map</a>");
				html.Append("<a class=\"inlinebutton\" href=\"ios:showDetails(" + parameters + ")\">Details</a>");
				if (actionCommand != null)
					html.Append("<a class=\"inlinebutton\" href=\"ios:" + actionCommand + "(" + parameters + ")\">" + actionText + "</a>");
				html.AppendLine("</div>");
			}
			html.AppendLine("</div>");
		}

		/// <summary>
		/// "office,series,year,number", as NotamHtmlOutputInteraction.FindNotamFromParameters
		/// reads it.
		/// </summary>
		private static string GetNotamParameters(NotamIdentifier identifier)
		{
			return identifier.NotamOffice.Identifier + "," + identifier.Series + "," + identifier.Year.ToString(CultureInfo.InvariantCulture) + "," + identifier.Number.ToString(CultureInfo.InvariantCulture);
		}
	}
}
