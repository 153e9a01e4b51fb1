/*
 * Builds the HTML fragments for the country briefing pages: a single country's page and the list
 * of all countries. GenerateHtmlOutput writes a flag and name header, then one bulletin per
 * published AIP that has plates, an online resources bulletin and up to three airfield league
 * tables. Each bulletin is appended to one shared StringBuilder by a helper. Links use "ios:"
 * command URLs that the screen classes handle. The returned HtmlParts bundles the markup with the
 * page's inline CSS, the league table script and the names of the shared stylesheets.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Garvelix.PelroZo.Briefing
{
	internal static class CountriesHtmlOutput
	{
		public static HtmlParts GenerateHtmlOutput(CountryMetadata country, AirfieldPlateContainer plateContainer)
		{
			StringBuilder html = new StringBuilder();
			html.Append(@"<div class=""pageheader"">");
			// The flag is embedded as a base64 PNG data URI, so the page needs no image files; a
			// country without a flag gets a header with only its name.
			if (country.FlagImage != null)
				html.Append(@"<img src=""data:image/png;base64," + Convert.ToBase64String(country.FlagImage) + @""" />");
			html.Append(@"<div class=""textcontainer title"">" + HtmlOutput.HtmlEncode(country.Name) + @"</div>");
			html.AppendLine(@"</div>");

			html.AppendLine(@"<div class=""sections"">");
			// A null Publications collection is treated as empty, so only the other sections are
			// written.
			foreach (CountryAip publication in country.Publications ?? new CountryAip[0])
				AddPublication(html, country, publication, plateContainer);

			AddOnlineResources(html, country.OnlineResources);

			if (country.GeneralAirfieldPopularity != null)
				AddAirfieldLeagueTable(html, country.GeneralAirfieldPopularity, "generalairfields", "Most Popular Airfields", 10, 20, true);

			if (country.InternationalArrivalAirfieldPopularity != null)
				AddAirfieldLeagueTable(html, country.InternationalArrivalAirfieldPopularity, "iaa", "Popular with International Arrivals", 5, 10, false);

			if (country.InternationalDepartureAirfieldPopularity != null)
				AddAirfieldLeagueTable(html, country.InternationalDepartureAirfieldPopularity, "ida", "Popular Foreign Destinations", 5, 10, false);

			html.AppendLine(@"</div>");
			// The script goes in with the CSS because the league tables' "more" links call
			// showMore, which must be on the page.
			return new HtmlParts(country.Name, countriesCss + LeagueTableJavascript, html.ToString())
			{
				EmbeddedStylesheets = new string[] { "general.css", "bulletins.css" }
			};
		}

		private static void AddOnlineResources(StringBuilder html, IReadOnlyCollection<CountryOnlineResource> onlineResources)
		{
			html.AppendLine(@"<div class=""bulletin"" style=""border-top-color: " + "#666666" + @""">");

			html.AppendLine(@"<div class=""bulletinheader"">");
			html.Append(@"<div class=""title"">" + HtmlOutput.HtmlEncode("Online Resources") + "</div>");
			html.AppendLine(@"</div>");

			// With no resources, a fixed invitation is shown instead, so this bulletin appears on
			// every country page.
			if (onlineResources.Count == 0)
				html.Append(@"<div class=""bulletinbody"">Contact us to suggest any official links that you think might be useful.</div>");
			else foreach (CountryOnlineResource resource in onlineResources)
			{
				html.Append(@"<div class=""bulletinbody"">");
				html.Append(@"<a href=""" + resource.LinkHref + @""">" + HtmlOutput.HtmlEncode(resource.LinkTitle) + @"</a><br />");
				if (resource.Description != null)
					html.Append(@"<div class=""description"">" + HtmlOutput.HtmlEncode(resource.Description) + @"</div>");
				html.AppendLine(@"</div>");
			}

			html.AppendLine(@"</div>");
		}

		private static void AddPublication(StringBuilder html, CountryMetadata country, CountryAip publication, AirfieldPlateContainer plateContainer)
		{
			string icao = country.IcaoCode;
			// Plates for this publisher under the German code are filed under "ET", so both the
			// lookup and the section links must use that code.
			if (icao == "ED" && publication.PublisherId == (int)PlatePublisherID.UKMilitaryAIP)
				icao = "ET";

			AirfieldPlateResults results = plateContainer.FindPlates(icao);
			// If the plate container has nothing for the code, the whole bulletin is left out
			// rather than shown empty.
			if (results == null)
				return;

			html.AppendLine(@"<div class=""bulletin"" style=""border-top-color: " + ColorUtility.GetHtmlColor(GetPublicationColor(publication)) + @""">");

			html.AppendLine(@"<div class=""bulletinheader"">");
			html.Append(@"<img src=""" + HtmlOutput.GenerateEmbeddedImageSource(PelroZoGraphicResources.ThirdPartyDocumentsImage) + @""" style=""width: 1.5em"" />");
			html.Append(@"<div class=""textcontainer title"">" + HtmlOutput.HtmlEncode(GetPublicationHeader(publication)) + "</div>");
			html.AppendLine(@"</div>");

			html.AppendLine(@"<div class=""bulletinbody"">");
			// Each link's parameters are icao, publisher id and section, separated by commas;
			// CountryScreen splits them on commas for showAipSection. The publisher id uses the
			// invariant culture so the number has no locale formatting.
			List<string> sections = new List<string>(GetGeneralAipSections(results.Results, icao, publication.PublisherId));
			for (int i = 0; i < sections.Count; i++)
			{
				string section = sections[i];
				html.Append(@"<a href=""ios:showAipSection(" + icao + @"," + publication.PublisherId.ToString(CultureInfo.InvariantCulture) + @"," + section + @")"">");
				html.Append(HtmlOutput.HtmlEncode(GetFriendlyAipSection(section)));
				html.Append(@"</a>");
				// A comma goes between links but not after the last one.
				if (i < sections.Count - 1)
					html.Append(@", ");
			}

			html.AppendLine(@"</div>");
			html.AppendLine(@"</div>");
		}

		private static string GetFriendlyAipSection(string section)
		{
			// Codes not listed here are shown as they are, so a new section still gets a link.
			switch (section)
			{
				case "GEN":
					return "General";
				case "ENR":
					return "Enroute";
				case "AD":
					return "Aerodrome";
				case "AIC":
					return "Circulars";
				case "SUP":
					return "Supplements";
				case "AMDT":
					return "Amendments";
				default:
					return section;
			}
		}

		/// <summary>
		/// Collects the distinct top-level AIP sections for one publisher and country from plate
		/// categories. The dictionary is used only as a set of keys.
		/// </summary>
		private static IEnumerable<string> GetGeneralAipSections(List<AirfieldPlate> plates, string countryCode, int publisherID)
		{
			var sections = new Dictionary<string, bool>();

			foreach (AirfieldPlate plate in plates)
			{
				if (plate.Publisher.ID == publisherID && plate.Category.StartsWith("AIP|" + countryCode + "|"))
				{
					// With a two-letter code the prefix "AIP|XX|" is seven characters long. For
					// example, "AIP|EG|ENR|1.1" becomes "ENR|1.1", and the next step cuts it to
					// "ENR".
					string section = plate.Category.Substring(7);
					if (section.IndexOf('|') != -1)
						section = section.Substring(0, section.IndexOf('|'));

					sections[section] = true;
				}
			}

			// GEN, ENR and AD are placed first in that fixed order and removed from the set. Any
			// other sections follow in the dictionary's enumeration order.
			List<string> generalSections = new List<string>();
			if (sections.ContainsKey("GEN"))
			{
				generalSections.Add("GEN");
				sections.Remove("GEN");
			}
			if (sections.ContainsKey("ENR"))
			{
				generalSections.Add("ENR");
				sections.Remove("ENR");
			}
			if (sections.ContainsKey("AD"))
			{
				generalSections.Add("AD");
				sections.Remove("AD");
			}
			foreach (string section in sections.Keys)
				generalSections.Add(section);

			return generalSections;
		}

		public static Color GetPublicationColor(CountryAip publication)
		{
			// The color is used for the bulletin's top border. Publishers not listed here share
			// the default color.
			switch ((PlatePublisherID)publication.PublisherId)
			{
				case PlatePublisherID.UKMilitaryAIP:
					return Color.FromArgb(255, 100, 11);
				case PlatePublisherID.VFRAIP:
					return Color.FromArgb(95, 183, 73);
				default:
					return Color.FromArgb(101, 156, 239);
			}
		}

		private static string GetPublicationHeader(CountryAip publication)
		{
			switch ((PlatePublisherID)publication.PublisherId)
			{
				case PlatePublisherID.UKCivilianAIP:
					return "Civil AIP";
				case PlatePublisherID.UKMilitaryAIP:
					return "Military AIP";
				case PlatePublisherID.VFRAIP:
					return "VFR AIP";
				default:
					return "AIP";
			}
		}

		/// <summary>
		/// Clicking the ellipsis row swaps classes on every row: the "showmore" row becomes hidden,
		/// and each other row loses its class, so the rows hidden by the CSS appear.
		/// </summary>
		public static string LeagueTableJavascript =
@"<script type='text/javascript'>
            function showMore(tableName)
			{
				var tableElement = document.getElementById(tableName);
				for (var i = 0; i < tableElement.rows.length; i++)
				{
					if (tableElement.rows[i].className == 'showmore')
						tableElement.rows[i].className = 'hidden';
					else
						tableElement.rows[i].className = '';
                }
            }
        </script>
";

		/// <summary>
		/// Writes a ranked table in which the first initialEntries rows are visible and the rows
		/// after them, up to maxEntries, are hidden. For example, with 15 entries, 10 initial and
		/// 20 max, ranks 1–10 are shown, then an ellipsis row, then ranks 11–15 hidden. With
		/// exactly 10 entries no ellipsis row is written.
		/// </summary>
		private static void AddAirfieldLeagueTable(StringBuilder html, CountryAirfieldLeagueTable leagueTable, string tableName, string header, int initialEntries, int maxEntries, bool showMovement)
		{
			html.AppendLine(@"<div class=""bulletin"" style=""border-top-color: " + "#666666" + @""">");

			html.Append(@"<div class=""bulletinheader"">");
			html.Append(@"<div class=""title"">" + HtmlOutput.HtmlEncode(header) + "</div>");
			html.AppendLine(@"</div>");

			// The table id is the tableName passed to showMore, so each table on a page needs a
			// different name.
			html.AppendLine(@"<table class=""leaguetable"" id=""" + tableName + @""">");
			for (int i = 0; i < System.Math.Min(leagueTable.Entries.Length, initialEntries); i++)
			{
				AirfieldLeagueTableEntry entry = leagueTable.Entries[i];
				html.Append(@"<tr>");
				html.Append(@"<td class=""rank"">" + (i + 1).ToString() + "</td>");
				// The airfield's position goes into the link in plain text, and CountryScreen
				// parses it back with EarthPosition.Parse to highlight the airfield.
				html.Append(@"<td><a href=""ios:highlightPosition(" + entry.Position.ToPlainString() + @")"">" + HtmlOutput.HtmlEncode(entry.Name) + "</a></td>");
				AppendMovement(html, entry, showMovement);
				html.AppendLine(@"</tr>");
			}
			if (initialEntries < leagueTable.Entries.Length)
			{
				// An extra empty cell is added only when the movement column exists, so this row
				// has the same number of cells as the data rows.
				html.Append(@"<tr class=""showmore""><td></td><td><a href=""javascript:showMore('" + tableName + @"')"">" + "&bull;&bull;&bull;" + @"</a></td>" + (showMovement ? @"<td></td>" : string.Empty) + @"</tr>");
				for (int i = initialEntries; i < System.Math.Min(leagueTable.Entries.Length, maxEntries); i++)
				{
					AirfieldLeagueTableEntry entry = leagueTable.Entries[i];
					html.Append(@"<tr class=""hidden"">");
					html.Append(@"<td class=""rank"">" + (i + 1).ToString() + "</td>");
					html.Append(@"<td><a href=""ios:highlightPosition(" + entry.Position.ToPlainString() + @")"">" + HtmlOutput.HtmlEncode(entry.Name) + "</a></td>");
					AppendMovement(html, entry, showMovement);
					html.AppendLine(@"</tr>");
				}
			}
			html.AppendLine(@"</table>");

			// The hint is written only for tables with movement figures, since it explains the
			// markers.
			if (showMovement)
			{
				string hint = string.Format("{0} shows relative to 12 months ago", @"&#9650;&#9660;");

				html.AppendLine(@"<div class=""bulletintools hint"">" + hint + "</div>");
			}

			html.AppendLine(@"</div>");
		}

		/// <summary>
		/// When movement is off, no cell is written at all, which keeps the column count in line
		/// with the ellipsis row.
		/// </summary>
		private static void AppendMovement(StringBuilder html, AirfieldLeagueTableEntry entry, bool showMovement)
		{
			if (!showMovement)
				return;

			html.Append(@"<td class=""movement"">");
			// A positive movement shows the up marker with the number. A negative one shows the
			// down marker with the absolute value, so -3 shows as 3. Zero leaves the cell empty.
			if (entry.Movement > 0)
				html.Append(@"<span class=""movementup"">&#9650;" + entry.Movement.ToString() + "</span>");
			else if (entry.Movement < 0)
				html.Append(@"<span class=""movementdown"">&#9660;" + (-entry.Movement).ToString() + "</span>");
			html.Append(@"</td>");
		}

		/// <summary>
		/// The TAF/METAR container and the feedback manager are accepted, but the markup depends
		/// only on the chart loader's country metadata.
		/// </summary>
		public static HtmlParts GenerateListHtmlOutput(ChartLoader chartLoader, TafMetarContainer tafMetarContainer, AirfieldLiveExtendedDataManager feedbackManager)
		{
			StringBuilder html = new StringBuilder();

			List<CountryMetadata> countries = new List<CountryMetadata>();

			foreach (LoadedChartFile loadedChart in chartLoader.GetLoadedCharts())
				countries.AddRange(loadedChart.CountryMetadata);

			// The sort uses string.CompareTo, which is culture-sensitive, so the order follows the
			// current culture's rules.
			countries.Sort(delegate (CountryMetadata s1, CountryMetadata s2) { return s1.Name.CompareTo(s2.Name); });

			html.Append(@"<div class='horizontalbuttonstrip countriescontainer'>");
			foreach (CountryMetadata country in countries)
			{
				// Countries whose WorthShowing is false are left out of the list, though they are
				// still loaded.
				if (country.WorthShowing)
				{
					// The ISO code is wrapped in single quotes, which CountriesListScreen strips
					// by taking two characters after the first one.
					html.Append(@"<a class='button' href=""ios:selectCountry('" + country.IsoCode + @"')"">");
					if (country.FlagImage != null)
						html.Append(@"<img class=""flaginbutton"" src=""data:image/png;base64," + Convert.ToBase64String(country.FlagImage) + @""" />");
					html.Append(HtmlOutput.HtmlEncode(country.Name));
					html.Append(@"</a>");
				}
			}
			html.AppendLine(@"</div>");

			return new HtmlParts("Countries", countriesCss, html.ToString())
			{
				EmbeddedStylesheets = new string[] { "general.css", "buttons.css" }
			};
		}

		/// <summary>
		/// Rows with class "hidden" are given display: none. The league table script depends on
		/// this class to hide and reveal rows.
		/// </summary>
		static string countriesCss =
@"<style>
div.countriescontainer a.button
{
	flex-basis: unset;
}

.movementup
{
	color: #009900;
}

.movementdown
{
	color: #990000;
}

table.leaguetable
{
	width: 100%;
}

table.leaguetable tr.hidden
{
	display: none;
}

table.leaguetable td, table.leaguetable th
{
	padding: 0.25em 0.45em;
}

table.leaguetable td.rank, table.leaguetable td.movement
{
	width: 2em;
}

table.leaguetable tr
{
	background: #ffffff;
}

table.leaguetable tr:nth-child(2n+1)
{
	background: #f8f8f8;
}

img.flaginbutton
{
	margin: 0.25em;
	width: 2em;
}
</style>
";
	}
}
