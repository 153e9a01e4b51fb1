/*
 * Builds the HTML for a radio panel. It starts with the QNH of the nearest airfield that has a
 * recent METAR, then adds buttons for current and next FIS frequencies, nearby ATIS, nearby radio
 * navigation aids and the remaining nearby frequencies grouped by category. Frequency buttons are
 * indexed by their position in a list returned through an out parameter, so a tap can be mapped
 * back to its entry; navaid buttons link to a map position instead. If nothing is written at all,
 * an empty page with a message is returned in place of the styled page.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Android.Graphics;
using Garvelix.PelroZo.Mapping;
using System.Globalization;

namespace Garvelix.PelroZo.Briefing
{
	internal static class RadioHtmlOutput
	{
		/// <summary>
		/// Sections are written in a fixed order, and that order also fixes the indices in
		/// resultFrequencies, because each frequency is appended as its button is written.
		/// resultFrequencies is assigned on every path, even when the page comes back empty.
		/// </summary>
		public static HtmlParts GenerateRadioHtmlOutput(DataManager dataManager, NavigationServices navigationServices, TafMetarContainer tafMetarContainer, Journey selectedJourney, out PlogFrequencyDetail[] resultFrequencies)
		{
			StringBuilder html = new StringBuilder();

			List<PlogFrequencyDetail> frequenciesNow, frequenciesFuture, frequenciesNearby, frequenciesAtis;
			LivePlogPreparation.GetCommunicationFrequencies(dataManager, navigationServices, selectedJourney, out frequenciesNow, out frequenciesFuture, out frequenciesAtis, out frequenciesNearby);

			List<PlogFrequencyDetail> frequenciesRadioNavaids = LivePlogPreparation.GetTacticalNavigationFrequencies(dataManager, navigationServices, null);

			Aerodrome nearestAirfield;
			float pressureSetting = FindPressureSetting(dataManager, navigationServices, tafMetarContainer, out nearestAirfield);
			// NaN means no usable pressure. In that case nearestAirfield is null and the section
			// is left out.
			if (!float.IsNaN(pressureSetting))
			{
				html.AppendLine("<div class=\"buttoncategorytitle\">" + HtmlOutput.HtmlEncode("Pressure Setting") + "</div>");
				html.AppendLine("<div class=\"buttons\">");
				html.AppendLine("<table class=\"plain buttonlayout\">");
				html.AppendLine("<tr class=\"partofverticalbuttongroup\">");
				html.AppendLine("<td><div class=\"callsign\">" + HtmlOutput.HtmlEncode(nearestAirfield.FriendlyNameAndIdentifier) + "</div></td>");
				// Spaces in the formatted pressure become non-breaking spaces so the value and its
				// unit stay on one line.
				html.AppendLine("<td><div class=\"frequency\">" + FormattingOptions.Default.FormatPressure(pressureSetting).Replace(" ", "&nbsp;") + "</div></td>");
				html.AppendLine("</tr>");
				html.AppendLine("</table></div>");
			}

			List<PlogFrequencyDetail> resultFrequenciesList = new List<PlogFrequencyDetail>();
			AddFrequencyList(html, LanguageStrings.HeadingFlightInformationNow, frequenciesNow, resultFrequenciesList);
			AddFrequencyList(html, LanguageStrings.HeadingFlightInformationNext, frequenciesFuture, resultFrequenciesList);
			if (frequenciesAtis.Count > 0)
				AddFrequencyList(html, LanguageStrings.HeadingNearbyATIS, frequenciesAtis, resultFrequenciesList);
			// Navaids are written without touching resultFrequenciesList, so they take no index.
			if (frequenciesRadioNavaids.Count > 0)
				AddRadioNavigationAids(html, LanguageStrings.HeadingNearbyRadioNavaids, frequenciesRadioNavaids);
			// Consecutive entries that share a Category form one section; the list is flushed
			// whenever the category changes and once more after the loop. The input is therefore
			// expected to be grouped already: categories A, A, B, A give three sections, A with
			// two entries, B with one, then A with one.
			if (frequenciesNearby.Count > 0)
			{
				string frequencyCategory = string.Empty;
				List<PlogFrequencyDetail> list = new List<PlogFrequencyDetail>();
				foreach (PlogFrequencyDetail frequency in frequenciesNearby)
				{
					if (frequency.Category != frequencyCategory)
					{
						if (list.Count > 0)
							AddFrequencyList(html, frequencyCategory, list, resultFrequenciesList);
						frequencyCategory = frequency.Category;
						// Clearing is harmless because AddFrequencyList copies each entry into
						// resultFrequenciesList rather than keeping this list.
						list.Clear();
					}

					list.Add(frequency);
				}
				if (list.Count > 0)
					AddFrequencyList(html, frequencyCategory, list, resultFrequenciesList);
			}

			resultFrequencies = resultFrequenciesList.ToArray();
			if (html.Length == 0)
				return HtmlParts.GenerateEmpty("There are no nearby airspace or FIS frequencies for you to use.");
			else
			{
				HtmlParts result = new HtmlParts("SkyDemon Radio", radioCss, html.ToString());
				result.EmbeddedStylesheets = new string[] { "general.css", "buttons.css" };
				return result;
			}
		}

		/// <summary>
		/// Each entry's Entity must be a RadioAid or the cast throws. A button shows the aid's map
		/// icon, designation, Morse identifier and frequency. Its link carries the latitude and
		/// longitude in the invariant culture, so a comma decimal separator cannot split the two
		/// arguments.
		/// </summary>
		private static void AddRadioNavigationAids(StringBuilder html, string heading, List<PlogFrequencyDetail> radioAids)
		{
			if (radioAids.Count == 0)
				return;
			
			html.AppendLine("<div class=\"buttoncategorytitle\">" + HtmlOutput.HtmlEncode(heading) + "</div>");
			html.AppendLine("<div class=\"buttons\">");
			foreach (PlogFrequencyDetail details in radioAids)
			{
				RadioAid radioAid = (RadioAid) details.Entity;

				html.AppendLine("<a class=\"button\" href='ios:highlightPosition(" + radioAid.Position.LatitudeInDegrees.ToString(CultureInfo.InvariantCulture) + "," + radioAid.Position.LongitudeInDegrees.ToString(CultureInfo.InvariantCulture) + ")'>");
				html.AppendLine("<table class=\"frequency\">"); // Although this is often displayed in a configuration with 3 buttons inline, we don't want to display overly small text so we use a table for positioning, which will wrap text if the buttons are small
				html.AppendLine("<tr class=\"partofverticalbuttongroup\">");
				System.Drawing.Bitmap radioIcon; 
				html.Append("<td class=\"image\">");
				radioIcon = ExampleMapImages.GetOrCreateEntityImage(radioAid, 64);
				html.Append("<img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(radioIcon) + "\" style=\"width: 1.5em; margin-left: 0.25em\" />");
				html.AppendLine("</td>");
				html.Append("<td>");
				html.Append("<div class=\"callsign\">" + HtmlOutput.HtmlEncode(details.Designation) + "</div>");
				html.Append("<div class=\"notes\">" + HtmlPlogGenerator.FormatMorseHtml(MorseCode.GetMorseForRadioAidIdentifier(radioAid.Identifier)) + "</div>");
				html.AppendLine("</td>");

				html.AppendLine("<td><div class=\"frequency\">" + HtmlOutput.HtmlEncode(details.FormattedFrequency));
				html.AppendLine("</div></td>");
				html.AppendLine("</tr>");
				html.Append("</table>");
				html.Append("</a>");
			}
			html.AppendLine("</div>");
		}

		/// <summary>
		/// Appends each entry to resultFrequenciesList before writing its button, so the index in
		/// the link is the entry's position. For example, with three entries already listed, the
		/// next button links to displayFrequency(3).
		/// </summary>
		private static void AddFrequencyList(StringBuilder html, string heading, List<PlogFrequencyDetail> frequencies, List<PlogFrequencyDetail> resultFrequenciesList)
		{
			if (frequencies.Count == 0)
				return;

			html.AppendLine("<div class=\"buttoncategorytitle\">" + HtmlOutput.HtmlEncode(heading) + "</div>");
			html.AppendLine("<div class=\"buttons\">");
			foreach (PlogFrequencyDetail details in frequencies)
			{
				resultFrequenciesList.Add(details);

				html.AppendLine("<a class=\"button\" href=\"ios:displayFrequency(" + (resultFrequenciesList.Count - 1).ToString(CultureInfo.InvariantCulture) + ")\">");

				html.Append("<table class=\"frequency\" style=\"");
				// A background is written only when a colour is set; otherwise the style attribute
				// stays empty.
				if (details.Color != System.Drawing.Color.Empty)
					html.Append("background: " + ColorUtility.GetHtmlColor(details.Color));
				html.AppendLine("\">");

				html.AppendLine("<tr class=\"partofverticalbuttongroup\">");
				html.Append("<td>");
				html.Append("<div class=\"callsign\">" + HtmlOutput.HtmlEncode(details.Callsign) + "</div>");
				if (details.Designation.Length != 0)
				{
					// The designation text keeps the hue of the button colour, but saturation and
					// value are forced to 255 and 75, giving a stronger, darker shade of the same
					// hue.
					Hsv hsv = ColorUtility.ColorToHsv(details.Color);
					hsv.Value = 75;
					hsv.Saturation = 255;
					System.Drawing.Color color = ColorUtility.HsvToColor(hsv);
					html.Append("<div class=\"notes\" style=\"color: " + ColorUtility.GetHtmlColor(color) + "\">" + HtmlOutput.HtmlEncode(details.Designation) + "</div>");
				}
				html.AppendLine("</td>");

				html.AppendLine("<td><div class=\"frequency\">" + HtmlOutput.HtmlEncode(details.FormattedFrequency));
				if (details.FormattedSquawk != null)
					html.Append("<br />" + HtmlOutput.HtmlEncode(details.FormattedSquawk));
				html.AppendLine("</div></td>");
				html.AppendLine("</tr>");
				html.Append("</table>");
				html.Append("</a>");
			}
			html.AppendLine("</div>");
		}

		/// <summary>
		/// Returns the QNH from the closest aerodrome within 50 of the current position whose
		/// cached METAR was observed in the last 90 minutes and has a QNH, and sets bestAirfield to
		/// that aerodrome. Returns NaN with a null airfield when the position is invalid or nothing
		/// qualifies. For example, fresh METARs at distances 12 and 8 yield the one at 8, and equal
		/// distances keep the first found because the comparison is strict.
		/// </summary>
		private static float FindPressureSetting(DataManager dataManager, NavigationServices navigationServices, TafMetarContainer tafMetarContainer, out Aerodrome bestAirfield)
		{
			bestAirfield = null;

			if (!EarthPosition.IsValid(navigationServices.NavigationData.Position))
				return float.NaN;

			float bestSetting = float.NaN;
			float bestDistance = float.NaN;
			foreach (Aerodrome airfield in dataManager.WaypointManager.AerodromeManager.FindWithin(navigationServices.NavigationData.Position, 50.0))
			{
				Metar metar = (airfield.IcaoEntity != null ? tafMetarContainer.GetCachedMetar(airfield.IcaoEntity) : null);
				if (metar != null)
				{
					if (metar.Observed >= DateTime.UtcNow.AddHours(-1.5) && !float.IsNaN(metar.Decode.Qnh))
					{
						float dist = (float) GreatCircle.CalculateDistance(airfield.Position, navigationServices.NavigationData.Position);
						if (float.IsNaN(bestDistance) || dist < bestDistance)
						{
							bestSetting = metar.Decode.Qnh;
							bestAirfield = airfield;
							bestDistance = dist;
						}
					}
				}
			}
			return bestSetting;
		}

		/// <summary>
		/// Style block passed to HtmlParts along with the body; it sizes the frequency tables, icon
		/// column and text.
		/// </summary>
		private static string radioCss = @"<style type='text/css'>
table.frequency
{
	width: 100%;
}
td.image
{
	width: 2em;
}
div.callsign
{
	font-size: 100%;
	margin: 0.25em;
}
div.notes
{
	font-size: 80%;
	margin: 0.25em;
}
div.frequency
{
	font-size: 130%;
	text-align: right;
	margin-right: 0.3em;
	line-height: 160%; /* Enlarged so we get a minimum height of the button */
}
</style>";
	}
}
