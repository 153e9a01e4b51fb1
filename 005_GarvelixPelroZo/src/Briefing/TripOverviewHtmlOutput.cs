/*
 * Builds the HTML body of a trip overview: one shared pilot-log header, then for each journey in
 * trip order a title, an optional flight-model warning, header key/values, action links, waypoints
 * and, if needed, a refuelling warning. Action links use ios: URLs that carry the journey index
 * and the journey count. The selected journey is wrapped in a div with id selectedjourney, and the
 * embedded script scrolls to that div on page load. The script is returned only when initial is
 * true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Garvelix.Aviation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Outputs trip overview HTML.
    /// </summary>
    internal static class TripOverviewHtmlOutput
    {
        /// <summary>
        /// Generate all HTML and Javacript for the trip overview.
        /// </summary>
        public static HtmlParts GenerateTripOverview(
            Trip trip,
            PlanningServices planningServices,
            bool initial)
        {
            // The Use Remaining Fuel link is offered only for aircraft with exactly one fuel tank.
            bool aircraftHasOneTankOnly = trip.Aircraft.GetFuelTanks().Count == 1;

            StringBuilder builder = new StringBuilder();

            PilotLogHeader header = PilotLogHeader.CreateOverview(trip, planningServices);
            PilotLogHtmlOutput.AppendHeader(builder, header);

            // The copy gives index access, so each leg can look back at the previous leg and ahead
            // at the next one, and the same index goes into the link arguments.
            List<Journey> legs = new List<Journey>(trip.Journeys);

            for (int i = 0; i < legs.Count; i++)
            {
                Journey journey = legs[i];

                // This opening div is matched by the closing div at the end of the loop body, so
                // the whole section of the selected leg sits inside the element the script scrolls
                // to.
                if (journey == trip.SelectedJourney)
                {
                    builder.AppendLine("<div id=\"selectedjourney\">");
                }

                PilotLog pilotLog = PilotLog.CreateInsideTripOverview(journey, planningServices);

                builder.AppendLine("<div class=\"tripoverviewsectortitle\">" + HtmlOutput.HtmlEncode(pilotLog.Header.Title) + "</div>");

                // A null Model still produces the rest of the section, with a serious warning
                // panel placed above it.
                if (journey.Model == null)
                {
                    builder.AppendLine("<div class=\"panel seriouswarningpanel\">" + HtmlOutput.HtmlEncode(LanguageStrings.NoticeFlightModelFailed) + "</div>");
                }

                builder.AppendLine("<div class=\"headerkeyvalues\" style=\"justify-content: start; align-items: end\">");

                foreach (PilotLogHeaderEntry entry in pilotLog.Header.Entries)
                {
                    PilotLogHtmlOutput.AppendHeaderKeyValue(builder, entry.Key, entry.Value, entry.Warning);
                }

                // The empty flex-grow div pushes the inline buttons to the far end of the
                // key/value row.
                builder.AppendLine("<div style=\"flex-grow: 1\"></div>");

                builder.Append("<div class=\"inlinebuttons\">");
                // Index and count are written with the invariant culture so the numbers in the URL
                // never pick up locale formatting. For example, the third of four legs gives
                // showJourney(2,4).
                builder.Append("<a class=\"inlinebutton\" href=\"ios:showJourney(" + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + legs.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")\">Go to Flight</a>");
                builder.Append("<a class=\"inlinebutton\" href=\"ios:fuelPlan(" + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + legs.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")\">Fuel Plan</a>");

                // Both conditions are always evaluated here because the operator is the
                // non-short-circuit &, but the previous leg is read only inside, once i > 0 is
                // known to hold.
                if (i > 0 & aircraftHasOneTankOnly)
                {
                    // The previous leg's remaining fuel is floored before the comparison. For
                    // example, 42.7 left becomes 42, which still meets a minimum of 42.
                    if (Math.Floor(legs[i - 1].WeightBalanceFuel.GetRemainingFuel()) >= journey.WeightBalanceFuel.FuelResults.MinimumFuel)
                    {
                        builder.Append("<a class=\"inlinebutton\" href=\"ios:useRemainingFuel(" + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + legs.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")\">Use Remaining Fuel</a>");
                    }
                }

                builder.AppendLine("</div>");

                builder.AppendLine("</div>");

                if (pilotLog.Waypoints != null)
                {
                    PilotLogHtmlOutput.AppendWaypoints(builder, pilotLog.Waypoints);
                }

                Journey nextJourney = (i < legs.Count - 1) ? legs[i + 1] : null;

                if (nextJourney != null)
                {
                    double remainingFuelInTanks = journey.WeightBalanceFuel.GetRemainingFuel();
                    double fuelRequiredForNextLeg = nextJourney.WeightBalanceFuel.GetTotalPlannedFuel();

                    // For example, 30.4 remaining against 45 planned gives an extra of
                    // Math.Ceiling(14.6) = 15, and the warning text then names both 15 and 45.
                    if (remainingFuelInTanks < fuelRequiredForNextLeg)
                    {
                        double extra = Math.Ceiling(fuelRequiredForNextLeg - remainingFuelInTanks);
                        builder.AppendLine("<div class=\"panel warningpanel\">You need to add around " + trip.Aircraft.FormatFuel(extra) + " of fuel at this location so " + trip.Aircraft.FormatFuel(fuelRequiredForNextLeg) + " is available for the next flight.</div>");
                    }
                }

                if (journey == trip.SelectedJourney)
                {
                    builder.AppendLine("</div>");
                }
            }

            // Later regenerations pass initial as false, so the page is rebuilt without the script
            // and does not scroll again.
            return new HtmlParts(header.Title, initial ? TripOverviewScript : null, builder.ToString())
            {
                EmbeddedStylesheets = new string[] { "general.css", "pilotlog.css" }
            };
        }

        private static string TripOverviewScript = @"
<script>
	window.addEventListener('load', showSelectedJourney, false);
	
	function showSelectedJourney(e)
	{
		var selectedJourneyElement = document.getElementById('selectedjourney');
		if (!selectedJourneyElement)
			return;
        selectedJourneyElement.scrollIntoView({
            behavior: 'smooth',
            block: 'center',
            inline: 'center'
        });
	}
</script>
";
    }
}
