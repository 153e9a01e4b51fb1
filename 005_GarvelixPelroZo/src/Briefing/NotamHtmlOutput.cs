/*
 * Builds an HTML NOTAM briefing from the current plan. It uses an area briefing when a local
 * flight centre is set and a narrow-route briefing otherwise. It then writes a summary table
 * (route, generation time, validity window, briefing type), one coloured block per warning, and a
 * heading per category with a bordered block for each NOTAM. The result is an HtmlParts with a
 * fixed title, an empty second part and the markup.
 */
using System.Net;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Briefing
{
	internal static class NotamHtmlOutput
	{
		public static HtmlParts GenerateHtmlOutput(PlanningServices planningServices, NotamMappingOptions mappingOptions, NotamBriefingOptions notamBriefingOptions, DataManager dataManager, NotamDownloadManager notamDownloadManager, Journey journey, PlanningPenetrationCalculation penetrationData)
		{
			NotamBriefing briefing;
			// A known centre gives an area brief using the local radius. Otherwise the brief
			// follows the journey and uses the penetration calculation held by planningServices.
			if (planningServices.LocalFlightCentre != Garvelix.Mapping.EarthPosition.Unknown) {
				briefing = NotamBriefing.CreateAreaBrief(planningServices.LocalFlightCentre, planningServices.LocalFlightRadius, dataManager, notamDownloadManager);
			} else {
				briefing = NotamBriefing.CreateNarrowRouteBrief(notamBriefingOptions, dataManager, notamDownloadManager, journey, planningServices.PenetrationCalculation);
			}

			StringBuilder content = new StringBuilder();

			content.AppendLine("<h1>NOTAM Briefing</h1>");
			content.AppendLine("<p><table cellspacing='2' cellpadding='2' border='0'>");
			content.AppendLine("<tr><th style='text-align: left'>Route:</th><td>" + journey.ToString(dataManager.WaypointManager) + "</td></tr>");
			content.AppendLine("<tr><th style='text-align: left'>Generated:</th><td>" + FormattingOptions.Default.FormatDateTime(System.DateTime.UtcNow, false) + "</td></tr>");
			content.AppendLine("<tr><th style='text-align: left'>Validity:</th><td>" + FormattingOptions.Default.FormatDateTime(mappingOptions.MinDate, false) + " - " + FormattingOptions.Default.FormatDateTime(mappingOptions.MaxDate, false) + "</td></tr>");
			content.Append("<tr><th style='text-align: left'>Briefing Type:</th><td>");

			if (planningServices.LocalFlightCentre == Garvelix.Mapping.EarthPosition.Unknown) {
				// Width and height show the full corridor, twice the one-sided proximity.
				// VerticalProximity is also multiplied by 100 before formatting, so 10 gives 2000,
				// and a HorizontalProximity of 5 is shown as 10.
				content.Append("Narrow Route (route width: " + FormattingOptions.Default.FormatDistance(notamBriefingOptions.HorizontalProximity * 2) + ", height: " + FormattingOptions.Default.FormatVerticalDistance(notamBriefingOptions.VerticalProximity * 100 * 2) + ")");
			} else {
				content.Append("Area (radius " + FormattingOptions.Default.FormatDistance(planningServices.LocalFlightRadius) + " around " + FormattingOptions.Default.FormatPosition(planningServices.LocalFlightCentre) + ")");
			}

			content.AppendLine("</td></tr>");
			content.AppendLine("</table></p>");

			if (briefing.Warnings.Count > 0) {
				foreach (PlanningWarning warning in briefing.Warnings) {
					content.Append("<div style='background: " + Drawing.ColorUtility.GetHtmlColor(warning.Colors.Background) + "; color: " + Drawing.ColorUtility.GetHtmlColor(warning.Colors.Text) + "'>");
					content.AppendLine(warning.Text);
					content.AppendLine("</div>");
				}
			}

			foreach (NotamBriefingCategory category in briefing.Categories) {
				content.AppendLine("<h2>" + WebUtility.HtmlEncode(category.Heading) + "</h2>");

				foreach (Notam notam in category.Notams) {
					// Only the colour of the chart renderer's width-6 pen is used, for the left
					// border.
					System.Drawing.Color penColor = ChartRenderer.CreateNotamPen(notam, 6.0f).Color;
					// Order matters here. CRLF is folded to LF before FixNewlines, and encoding
					// runs before LF becomes <br />, so the inserted tags are not escaped.
					string formattedNotamText = notam.ItemE.Replace("\r\n", "\n");
					formattedNotamText = Notam.FixNewlines(formattedNotamText);
					formattedNotamText = WebUtility.HtmlEncode(formattedNotamText);
					formattedNotamText = formattedNotamText.Replace("\n", "<br />");

					content.AppendLine("<p>");
					content.AppendLine("<div style='border-left: 3px solid " + ColorUtility.GetHtmlColor(penColor) + "; padding-left: 4px'>");
					content.AppendLine("<div style='font-weight: bold'>" + WebUtility.HtmlEncode(NotamInterpretation.GetNotamSubject(notam)) + "</div>");
					content.AppendLine("<div style='color: green; font-style: italic'>Effective " + notam.GetFriendlyEffective() + " (" + notam.VerticalGeometry.ToFriendlyVfrString() + ")</div>");
					// The "n0" format shows the radius with no decimals and group separators, so
					// 1234.6 shows as 1,235 in an English culture.
					content.AppendLine("<div style='color: #666666'>Effective Area: " + notam.Radius.ToString("n0") + "nm from " + Garvelix.Aviation.FormattingOptions.Default.FormatPosition(notam.Position) + "</div>");
					content.AppendLine("</div>");

					content.AppendLine("<div class='notamtext'>" + formattedNotamText + "</div>");
					content.AppendLine("</p>");
				}
			}

			return new HtmlParts("SkyDemon NOTAM Briefing", string.Empty, content.ToString());
		}
	}
}
