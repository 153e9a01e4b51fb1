/*
 * Builds an HTML pilot log for the selected journey, split into a CSS header part and a body part
 * that are returned together as HtmlParts. The constructor decides the mode: live navigation
 * services are kept only while the GPS device is open, and when they are absent the generator
 * produces a planning sheet. A planning sheet has a title block and times/fuel grid; a live sheet
 * has a statistics strip and live frequency lists instead. Both modes share one PlogPreparation,
 * which supplies the waypoint table cells and the frequency lists that the Append methods turn
 * into HTML. The frequency lists are laid out in columns sized from the page width.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Garvelix.Aviation;
using Garvelix.PelroZo.Analysis;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Bitmap = Android.Graphics.Bitmap;
using Double = System.Double;
using Single = System.Single;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Writes each section into a StringBuilder in a fixed order. The instance fields set by the
    /// constructor decide which sections appear, so the same instance can be asked for the plan
    /// again.
    /// </summary>
    class HtmlPlogGenerator
    {
        /// <summary>
        /// Source of the selected journey, its title, the pilot name, the local flight centre and
        /// the data manager.
        /// </summary>
        private PlanningServices planningServices;
        private DataManager dataManager;

        /// <summary>
        /// Null means planning mode. This covers both a null argument and a GPS device that is not
        /// open, and every live-only branch tests for null.
        /// </summary>
        private NavigationServices navigationServices;
        private PlogGenerationOptions options;
        /// <summary>
        /// Page size in millimetres. Only the width is read, to pick the number of frequency
        /// columns. NaN or zero width falls back to two columns.
        /// </summary>
        private SizeF pageSizeMM;
        /// <summary>
        /// Shared preparation object that produces waypoint rows and frequency lists for every
        /// section, so its state must be gathered before those lists are read.
        /// </summary>
        private PlogPreparation pp;

        public HtmlPlogGenerator(PlanningServices planningServices, NavigationServices navigationServices, PlogGenerationOptions options, SizeF pageSizeMM)
        {
            this.planningServices = planningServices;
            dataManager = planningServices.DataManager;
            this.navigationServices = navigationServices != null && navigationServices.GpsServices.IsDeviceOpen ? navigationServices : null;
            this.options = options;
            this.pageSizeMM = pageSizeMM;

            // pp receives the navigationServices argument exactly as passed, without the GPS-open
            // filter applied to the field above. EmitHtml asks it for HTML-ready cell text, which
            // AppendWaypoints inserts without further encoding.
            pp = new PlogPreparation(planningServices, navigationServices, options) { EmitHtml = true };
        }

        /// <summary>
        /// Builds the style header and body in section order: title block (planning only), live
        /// statistics (live only), waypoint table, then frequencies. If the journey has no legs and
        /// no local flight centre is set, it returns only the title with empty header and body.
        /// </summary>
        public HtmlParts GenerateFlightPlan()
        {
            // Starts with empty header and body so the early return still yields a usable, titled
            // result.
            HtmlParts result = new HtmlParts(planningServices.SelectedJourneyTitle, string.Empty, string.Empty);

            // Need at least a local centre, or some legs.
            if (planningServices.Trip.SelectedJourney.Legs.Count == 0 &&
                   planningServices.LocalFlightCentre == EarthPosition.Unknown)
            {
                return result;
            }

            // Header part carries only CSS for the waypoint and frequency tables. The class names
            // it styles are the ones written by AppendWaypoints and the frequency list methods.
            System.Text.StringBuilder h = new System.Text.StringBuilder();
            h.AppendLine(
"<style type='text/css'>\r\ntable.waypoints { margin-top: 2mm; margin-bottom: 2mm }\r\ntable.waypoints td { padding: 1mm }\r\ntable.waypoints tr { border-bottom: 1px solid #E6E6E6 }\r\ntable.frequencies td { padding: 1mm }\r\n</style>");

            System.Text.StringBuilder s = new System.Text.StringBuilder();

            // Title, aircraft, pilot and times block is written only when planning, since a live
            // sheet shows recorded times instead.
            if (navigationServices == null)
            {
                Journey journey = planningServices.Trip.SelectedJourney;

                s.AppendLine("<table cellspacing='0' cellpadding='0' border='0' width='100%'><tr valign='top'>");

                s.AppendLine("<td>");
                s.AppendLine("<h1>" + HtmlOutput.HtmlEncode(planningServices.SelectedJourneyTitle) + "</h1>");
                s.AppendLine("<p>");

                // The aircraft line appears only when a registration is set. The type is added in
                // brackets only if it is also non-empty, e.g. a registration with type "C172"
                // gives the registration followed by "(C172)".
                if (journey != null && journey.Trip.Aircraft.Registration.Length != 0)
                {
                    s.Append(LanguageStrings.LabelAircraft);
                    s.Append(" " + HtmlOutput.HtmlEncode(journey.Trip.Aircraft.Registration));
                    if (journey.Trip.Aircraft.Type.Length != 0)
                    {
                        s.Append(" (" + HtmlOutput.HtmlEncode(journey.Trip.Aircraft.Type) + ")");
                    }
                    s.AppendLine("<br />");
                }

                string pilotName = planningServices.GetPilotName();
                if (pilotName != null && pilotName.Length != 0)
                {
                    s.Append(LanguageStrings.LabelPilot);
                    s.Append(" " + HtmlOutput.HtmlEncode(pilotName));
                    s.Append("<br />");
                }

                // DateTime.MinValue marks an unset takeoff time. The landing time is derived
                // rather than stored: takeoff 09:30 plus a total time of 1 h 15 gives 10:45.
                if (journey != null && journey.TakeoffTime != DateTime.MinValue)
                {
                    s.AppendLine(LanguageStrings.LabelTime + " " + FormattingOptions.Default.FormatDateTime(journey.TakeoffTime, false) + "<br />");
                    s.AppendLine(LanguageStrings.LabelLandingAt + " " + FormattingOptions.Default.FormatDateTime(journey.TakeoffTime + journey.TotalTime, false) + "<br />");
                }

                s.AppendLine("</p>");
                s.AppendLine("</td>");

                // The right-hand cell holds the times and fuel grid, so it sits beside the title
                // block in the same table row.
                s.AppendLine("<td align='right'>");
                AppendTimesAndFuel(s);
                s.AppendLine("</td>");

                s.AppendLine("</tr></table>");
            }

            bool journeyStarted = navigationServices != null;
            if (journeyStarted)
            {
                // Display a summary block of live over-flight statistics.
                AppendLiveJourneyStatistics(s);
            }

            // With no legs, for example a local flight around the centre only, the waypoint table
            // is skipped entirely.
            if (planningServices.Trip.SelectedJourney.Legs.Count != 0)
            {
                AppendWaypoints(s, planningServices.Trip.SelectedJourney);
            }

            // Gathering runs even when frequencies are hidden. It comes before the append methods
            // that read pp's frequency lists.
            pp.GatherFrequencies();
            if (options.ShowFrequencies)
            {
                // Live mode shows planned plus position-dependent frequency groups, while planning
                // mode shows only the planned lists.
                if (navigationServices != null)
                {
                    AppendNavigationFrequencies(s);
                }
                else
                {
                    AppendPlanningFrequencies(s);
                }
            }

            result.HeaderPart = h.ToString();
            result.BodyPart = s.ToString();
            return result;
        }

        /// <summary>
        /// Removes a single trailing colon so that label strings can serve as column headings:
        /// "Takeoff:" becomes "Takeoff", and "A::" becomes "A:". A string without a colon is
        /// returned unchanged.
        /// </summary>
        public static string TrimColon(string s)
        {
            if (s.EndsWith(":"))
            {
                s = s.Substring(0, s.Length - 1);
            }
            return s;
        }

        /// <summary>
        /// Writes one table with a header row of eight event names and one data row from the
        /// journey logger's display log. Nothing is written when there is no display log. Each
        /// event time equal to DateTime.MinValue counts as not yet recorded and leaves its cell
        /// empty, but keeps the live background.
        /// </summary>
        private void AppendLiveJourneyStatistics(System.Text.StringBuilder html)
        {
            RecordingFlightLog log = navigationServices.JourneyLogger.DisplayLog;
            if (log == null)
            {
                return;
            }

            html.AppendLine("<p><table class='livejourneystatistics' cellspacing='0' cellpadding='3' border='1' width='100%' style='border: 0.33mm solid black;'>");

            html.AppendLine("<tr>");
            html.AppendLine("<th>" + TrimColon("Engine Start") + "</th>");
            html.AppendLine("<th>" + TrimColon("Off Blocks") + "</th>");
            html.AppendLine("<th>" + TrimColon(LanguageStrings.LabelTakeoff) + "</th>");
            html.AppendLine("<th>" + TrimColon(LanguageStrings.LabelLanding) + "</th>");
            html.AppendLine("<th>" + TrimColon(LanguageStrings.LabelFlightTime) + "</th>");
            html.AppendLine("<th>" + TrimColon("On Blocks") + "</th>");
            html.AppendLine("<th>" + TrimColon("Engine Stop") + "</th>");
            html.AppendLine("<th>" + TrimColon(LanguageStrings.LabelDistance) + "</th>");
            html.AppendLine("</tr>");

            html.AppendLine("<tr>");
            html.Append("<td style='background: " + PlogPreparation.LiveBackground.GetHtmlColor() + "'>");
            if (log.EngineOnTime != DateTime.MinValue)
            {
                html.Append(FormattingOptions.Default.FormatTime(log.EngineOnTime, true));
            }
            html.AppendLine("</td>");

            html.Append("<td style='background: " + PlogPreparation.LiveBackground.GetHtmlColor() + "'>");
            if (log.OffBlocksTime != DateTime.MinValue)
            {
                html.Append(FormattingOptions.Default.FormatTime(log.OffBlocksTime, true));
            }
            html.AppendLine("</td>");

            html.Append("<td style='background: " + PlogPreparation.LiveBackground.GetHtmlColor() + "'>");
            if (log.TakeoffTime != DateTime.MinValue)
            {
                html.Append(FormattingOptions.Default.FormatTime(log.TakeoffTime, true));
            }
            html.AppendLine("</td>");

            html.Append("<td style='background: " + PlogPreparation.LiveBackground.GetHtmlColor() + "'>");
            if (log.LandingTime != DateTime.MinValue)
            {
                html.Append(FormattingOptions.Default.FormatTime(log.LandingTime, true));
            }
            html.AppendLine("</td>");

            html.Append("<td style='background: " + PlogPreparation.LiveBackground.GetHtmlColor() + "'>");
            // Flight time counts from takeoff to the current UTC time while airborne, and switches
            // to landing minus takeoff once a landing is logged. Takeoff at 10:00 and landing at
            // 11:25 gives "85 min". The "n0" format rounds to whole minutes.
            if (log.TakeoffTime != DateTime.MinValue)
            {
                TimeSpan flownTime = DateTime.UtcNow - log.TakeoffTime;
                if (log.LandingTime != DateTime.MinValue)
                {
                    flownTime = log.LandingTime - log.TakeoffTime;
                }
                html.Append(flownTime.TotalMinutes.ToString("n0") + " min");
            }
            html.AppendLine("</td>");

            html.Append("<td style='background: " + PlogPreparation.LiveBackground.GetHtmlColor() + "'>");
            if (log.OnBlocksTime != DateTime.MinValue)
            {
                html.Append(FormattingOptions.Default.FormatTime(log.OnBlocksTime, true));
            }
            html.AppendLine("</td>");

            html.Append("<td style='background: " + PlogPreparation.LiveBackground.GetHtmlColor() + "'>");
            if (log.EngineOffTime != DateTime.MinValue)
            {
                html.Append(FormattingOptions.Default.FormatTime(log.EngineOffTime, true));
            }
            html.AppendLine("</td>");

            html.Append("<td style='background: " + PlogPreparation.LiveBackground.GetHtmlColor() + "'>");
            // Distance is always filled, unlike the time cells, because it is not guarded by a
            // MinValue check.
            html.Append(FormattingOptions.Default.FormatDistance(log.TotalDistance));
            html.AppendLine("</td>");

            html.AppendLine("</tr>");
            html.AppendLine("</table></p>");
        }

        /// <summary>
        /// Describes a position for display. It resolves the position to a waypoint or a nearby
        /// one. An aerodrome gives its ICAO identifier (if any), name, elevation and a pressure
        /// figure. Any other waypoint gives just its name, and no waypoint at all gives the
        /// formatted position.
        /// </summary>
        public static string GetAerodromeInformation(Garvelix.Aviation.Managers.WaypointManager waypointManager, EarthPosition position)
        {
            string info = null;
            Garvelix.Aviation.Waypoint waypoint = waypointManager.ResolveOrFindCloseWaypoint(position);
            if (waypoint != null)
            {
                Garvelix.Aviation.Aerodrome aerodrome = waypoint as Garvelix.Aviation.Aerodrome;
                if (aerodrome != null)
                {
                    info = aerodrome.Name;
                    if (aerodrome.IcaoEntity != null)
                    {
                        info = aerodrome.IcaoEntity.Identifier + " " + info;
                    }
                    // A NaN elevation means the elevation is unknown, so both the elevation and
                    // the pressure text are left off.
                    if (!Single.IsNaN(aerodrome.Elevation))
                    {
                        info += ", " + FormattingOptions.Default.FormatVerticalDistance(aerodrome.Elevation);
                        // The hPa figure is the standard-atmosphere 1013.25 hPa minus what
                        // ConvertAltitudeToPressure returns for the elevation. It is rounded to a
                        // whole number by "n0".
                        Single pressure = (1013.25f - (Single)Altimetry.ConvertAltitudeToPressure(aerodrome.Elevation));
                        info += ", " + pressure.ToString("n0") + " hPa";
                    }
                }
                else
                {
                    info = waypoint.Name;
                }
            }
            else
            {
                info = FormattingOptions.Default.FormatPosition(position);
            }
            return info;
        }

        /// <summary>
        /// Writes a three-row grid of labelled event cells, each followed by an empty 50-wide cell:
        /// Startup/Brakes Off, Takeoff/Landing, Brakes On/Shutdown. A third pair is added on each
        /// row only when fuel is shown: required fuel, planned fuel and endurance.
        /// </summary>
        private void AppendTimesAndFuel(System.Text.StringBuilder s)
        {
            Journey journey = planningServices.Trip.SelectedJourney;
            // The fuel column needs the option switched on, fuel results computed and an aircraft
            // with fuel tanks. If any is missing, every row stays at four cells.
            bool showFuel = options.ShowFuelPlan && journey.WeightBalanceFuel.FuelResults != null &&
                journey.Trip.Aircraft.HasFuelTanks;

            s.AppendLine("<table width='100%' cellspacing='0' cellpadding='4' border='1' class='timesfuel'>");

            s.Append("<tr>");
            s.Append("<th style='background: " + PlogPreparation.ImportantBackground.GetHtmlColor() + "'>Startup</th>");
            s.Append("<td class='blank' width='50'>&nbsp;</td>");
            s.Append("<th style='background: " + PlogPreparation.ImportantBackground.GetHtmlColor() + "'>Brakes Off</th>");
            s.Append("<td class='blank' width='50'>&nbsp;</td>");
            if (showFuel)
            {
                s.Append("<th style='background: " + PlogPreparation.ImportantBackground.GetHtmlColor() + "'>" + LanguageStrings.LabelFuelRequired + "</th>");
                // Minimum fuel is shown only when there are legs. Without legs the cell is empty.
                s.Append("<td class='blank' width='50'>" +
                    (journey.Legs.Count != 0
                    ? journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.MinimumFuel)
                    : string.Empty) + "</td>");
            }
            s.AppendLine("</tr>");

            s.Append("<tr>");
            s.Append("<th style='background: " + PlogPreparation.ImportantBackground.GetHtmlColor() + "'>" + TrimColon(LanguageStrings.LabelTakeoff) + "</th>");
            s.Append("<td class='blank' width='50'>&nbsp;</td>");
            s.Append("<th style='background: " + PlogPreparation.ImportantBackground.GetHtmlColor() + "'>" + TrimColon(LanguageStrings.LabelLanding) + "</th>");
            s.Append("<td class='blank' width='50'>&nbsp;</td>");
            if (showFuel)
            {
                double total, usable;
                // The displayed value is the total planned fuel, but the warning compares the
                // usable part against minimum fuel. With usable 80 against a minimum of 95, the
                // cell turns red with white text even if the total exceeds 95.
                total = journey.WeightBalanceFuel.GetTotalPlannedFuel(out usable);
                s.Append("<th style='background: " + PlogPreparation.ImportantBackground.GetHtmlColor() + "'>" + LanguageStrings.LabelFuelPlanned + "</th>");
                if (usable < journey.WeightBalanceFuel.FuelResults.MinimumFuel)
                {
                    s.Append("<td class='blank' style='background: red; color: white;'>");
                }
                else
                {
                    s.Append("<td class='blank'>");
                }
                s.Append(journey.Trip.Aircraft.FormatFuel(total) + "</td>");
            }
            s.AppendLine("</tr>");

            s.Append("<tr>");
            s.Append("<th style='background: " + PlogPreparation.ImportantBackground.GetHtmlColor() + "'>Brakes On</th>");
            s.Append("<td class='blank' width='50'>&nbsp;</td>");
            s.Append("<th style='background: " + PlogPreparation.ImportantBackground.GetHtmlColor() + "'>Shutdown</th>");
            s.Append("<td class='blank' width='50'>&nbsp;</td>");
            if (showFuel)
            {
                double total, usable;
                total = journey.WeightBalanceFuel.GetTotalPlannedFuel(out usable);
                // Endurance is derived from the total planned fuel, using the journey's cruise
                // profile and level together with the fuel results.
                TimeSpan endurance = WeightBalanceFuel.CalculateEndurance(journey.CruiseProfile, total, journey.Level, journey.WeightBalanceFuel.FuelResults);
                s.Append("<th style='background: " + PlogPreparation.ImportantBackground.GetHtmlColor() + "'>" + TrimColon(LanguageStrings.LabelEndurance) + "</th>");
                s.Append("<td class='blank' width='50'>" + FormattingOptions.Default.FormatTimeSpan(endurance) + "</td>");
            }
            s.AppendLine("</tr>");

            s.AppendLine("</table>");
        }

        /// <summary>
        /// In planning mode the lists are written without headings: communication frequencies
        /// first, then radio aids. The column count is the page width divided by 60 mm and floored,
        /// but at least one. A 210 mm width gives 3 columns, 50 mm gives 1, and NaN or 0 keeps the
        /// default of 2.
        /// </summary>
        private void AppendPlanningFrequencies(System.Text.StringBuilder s)
        {
            int columns = 2;
            if (!float.IsNaN(pageSizeMM.Width) && pageSizeMM.Width != 0)
            {
                columns = Math.Max((int)Math.Floor(pageSizeMM.Width / 60f), 1);
            }

            if (pp.AllPlannedFrequencies.Count != 0)
            {
                AppendCommunicationFrequencyList(s, columns, pp.AllPlannedFrequencies);
            }

            if (pp.RadioAidFrequencies.Count != 0)
            {
                AppendNavigationFrequencyList(s, columns, pp.RadioAidFrequencies, null);
            }
        }

        /// <summary>
        /// In live mode up to six headed groups are written in a fixed order: planned
        /// communications, planned radio aids, flight information now, next airport, nearby
        /// airfields, and nearby radio aids. Any group with no entries is skipped along with its
        /// heading. The column count is worked out the same way as in AppendPlanningFrequencies.
        /// </summary>
        private void AppendNavigationFrequencies(System.Text.StringBuilder s)
        {
            int columns = 2;
            if (!Single.IsNaN(pageSizeMM.Width) && pageSizeMM.Width != 0)
            {
                columns = Math.Max((int)Math.Floor(pageSizeMM.Width / 60f), 1);
            }

            List<PlogFrequencyDetail> flightInfoNow, airport, approach, nearby;
            // The journey is passed on only when no local flight centre is set. A local flight
            // gets null, so the frequency lookup is not tied to the planned route.
            Journey journey = planningServices.LocalFlightCentre == EarthPosition.Unknown ? planningServices.Trip.SelectedJourney : null;
            LivePlogPreparation.GetCommunicationFrequencies(dataManager, navigationServices, journey,
                out flightInfoNow, out airport, out approach, out nearby);

            if (pp.PlannedDefiniteFrequencies.Count != 0)
            {
                s.AppendLine("<h4>" + HtmlOutput.HtmlEncode("Planned Communication Frequencies") + "</h4>");
                AppendCommunicationFrequencyList(s, columns, pp.PlannedDefiniteFrequencies);
            }

            List<PlogFrequencyDetail> plannedBeacons = LivePlogPreparation.GetPlannedNavigationFrequencies(dataManager, pp);
            if (plannedBeacons.Count != 0)
            {
                s.AppendLine("<h4>" + HtmlOutput.HtmlEncode("Planned Radio Navigation Aids") + "</h4>");
                // The radio aid lists receive the navigation services so that each beacon can show
                // live from/to bearings.
                AppendNavigationFrequencyList(s, columns, plannedBeacons, navigationServices);
            }

            if (flightInfoNow.Count != 0)
            {
                s.AppendLine("<h4>" + HtmlOutput.HtmlEncode(LanguageStrings.HeadingFlightInformationNow) + "</h4>");
                AppendCommunicationFrequencyList(s, columns, flightInfoNow);
            }

            if (airport.Count != 0)
            {
                s.AppendLine("<h4>" + HtmlOutput.HtmlEncode(LanguageStrings.HeadingFlightInformationNext) + "</h4>");
                AppendCommunicationFrequencyList(s, columns, airport);
            }

            if (nearby.Count != 0)
            {
                s.AppendLine("<h4>" + HtmlOutput.HtmlEncode(LanguageStrings.HeadingNearbyAirfields) + "</h4>");
                AppendCommunicationFrequencyList(s, columns, nearby);
            }

            List<PlogFrequencyDetail> nearbyBeacons = LivePlogPreparation.GetTacticalNavigationFrequencies(dataManager, navigationServices, pp);
            if (nearbyBeacons.Count != 0)
            {
                s.AppendLine("<h4>" + HtmlOutput.HtmlEncode("Nearby Radio Navigation Aids") + "</h4>");
                AppendNavigationFrequencyList(s, columns, nearbyBeacons, navigationServices);
            }
        }

        /// <summary>
        /// Counts the table rows a communication list will produce, matching what the row callback
        /// in AppendCommunicationFrequencyList writes. That means one heading row each time the
        /// category changes from the previous entry, one row per entry, and one extra row per
        /// squawk. Entries with categories A, A, B and one squawk give 2 + 3 + 1 = 6.
        /// </summary>
        private static int CountFrequencyRows(IEnumerable<PlogFrequencyDetail> entries)
        {
            string currentCategory = string.Empty;
            int rows = 0;

            foreach (PlogFrequencyDetail f in entries)
            {
                if (f.Category != currentCategory)
                {
                    rows++;
                    currentCategory = f.Category;
                }

                rows++;

                if (f.FormattedSquawk != null)
                {
                    rows++;
                }
            }

            return rows;
        }

        /// <summary>
        /// Lays entries out through CreateDynamicColumnTable, which gets the precomputed row total
        /// plus three callbacks: one opens an inner table, one closes it, and one writes the next
        /// entry. The entry callback returns how many rows it drew, or -1 after the last entry.
        /// currentRow and currentCategory are captured by that callback and carry over between
        /// calls.
        /// </summary>
        private static void AppendCommunicationFrequencyList(System.Text.StringBuilder s, int columns, IList<PlogFrequencyDetail> frequencies)
        {
            s.AppendLine("<table cellspacing='0' cellpadding='4' border='0' width='100%'>");

            int rows = CountFrequencyRows(frequencies);

            int currentRow = 0;
            string currentCategory = string.Empty;
            HtmlOutput.CreateDynamicColumnTable(s, columns, rows,
                delegate()
                {
                    s.AppendLine("<table class='frequencies' width='100%'>");
                },
                delegate()
                {
                    s.AppendLine("</table>");
                },
                delegate()
                {
                    int rowsDrawn = 0;

                    PlogFrequencyDetail entry = frequencies[currentRow];
                    if (entry.Category != currentCategory)
                    {
                        // The heading row repeats only when the category changes, so entries must
                        // arrive grouped by category for each category to get a single heading.
                        s.AppendLine("<tr style='background: " + PlogPreparation.GetFrequencyCategoryColor(entry.Entity).GetHtmlColor() + "'><td colspan='2' style='font-weight: bold'>" + HtmlOutput.HtmlEncode(entry.Category) + "</td></tr>");
                        currentCategory = entry.Category;
                        rowsDrawn++;
                    }

                    s.Append("<tr");
                    if (entry.OriginalRadioService != null)
                    {
                        // Quotes and backslashes are stripped from the callsign because it is
                        // placed inside a single-quoted script string that is itself within a
                        // double-quoted onclick attribute.
                        string callsign = HtmlOutput.HtmlEncode(entry.OriginalRadioService.Callsign.Replace("'", string.Empty).Replace("\"", string.Empty).Replace("\\", string.Empty));
                        // The frequency is formatted with the invariant culture so the script
                        // always receives a dot decimal, e.g. 118.5 rather than 118,5, whatever
                        // the device locale.
                        s.Append(" onclick=\"window.location.href='ios:sendFrequency(" + entry.OriginalRadioService.FrequencyMhz.ToString(CultureInfo.InvariantCulture) + ", \\'" + callsign + "\\')'\"");
                    }
                    s.AppendLine(">");
                    s.Append("<td>" + HtmlOutput.HtmlEncode(entry.Callsign) + "</td><td align='right'>" + entry.FormattedFrequency + "</td>");
                    s.AppendLine("</tr>");
                    if (entry.FormattedSquawk != null)
                    {
                        s.AppendLine("<tr><td>Squawk</td><td align='right'>" + HtmlOutput.HtmlEncode(entry.FormattedSquawk) + "</td></tr>");
                        rowsDrawn++;
                    }

                    currentRow++;
                    rowsDrawn++;

                    // The returned count covers the optional heading, the entry and the optional
                    // squawk row, in line with CountFrequencyRows.
                    return (currentRow == frequencies.Count) ? -1 : rowsDrawn;
                });

            s.AppendLine("</table>");
        }

        /// <summary>
        /// Writes one table row per entry, which is why the plain entry count serves as the row
        /// total. The row callback always returns 1, or -1 after the last entry. Radio aids also
        /// get an embedded 32-pixel icon, their Morse identifier and, when a live position exists,
        /// magnetic bearings.
        /// </summary>
        private static void AppendNavigationFrequencyList(System.Text.StringBuilder s, int columns, IList<PlogFrequencyDetail> frequencies,
            NavigationServices navigationServices)
        {
            s.AppendLine("<table cellspacing='0' cellpadding='4' border='0' width='100%'>");

            int currentRow = 0;
            HtmlOutput.CreateDynamicColumnTable(s, columns, frequencies.Count,
                delegate()
                {
                    s.AppendLine("<table class='frequencies' width='100%'>");
                },
                delegate()
                {
                    s.AppendLine("</table>");
                },
                delegate()
                {
                    PlogFrequencyDetail entry = frequencies[currentRow];

                    string airframeImg = string.Empty;
                    RadioAid radioAid = entry.Entity as RadioAid;
                    if (radioAid != null)
                    {
                        System.Drawing.Bitmap image = ExampleMapImages.GetOrCreateEntityImage(radioAid, 32);
                        airframeImg = "<img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(image) + "\" style='width: 6mm; padding-right: 1mm; vertical-align: middle; margin-bottom: .25em' />";
                    }

                    s.AppendLine("<tr>");
                    s.AppendLine("<td width='6mm' valign='top'>" + airframeImg + "</td>");
                    s.Append("<td>" + entry.Designation + "<br />");
                    if (radioAid != null)
                    {
                        s.Append(FormatMorseHtml(MorseCode.GetMorseForRadioAidIdentifier(radioAid.Identifier)) + "<br />");
                        if (navigationServices != null && navigationServices.NavigationData.Position != EarthPosition.Unknown)
                        {
                            // The great-circle heading from the aid to the aircraft, minus the
                            // aid's magnetic declination, gives the magnetic radial the aircraft
                            // is on. "To" is the reciprocal. A heading of 100° with a declination
                            // of 3° gives From 097°M and To 277°M after normalising.
                            double headingTo = GreatCircle.CalculateHeading(radioAid.Position, navigationServices.NavigationData.Position) - radioAid.MagneticDeclination;
                            s.Append("From: " + FormattingOptions.Default.FormatAngle(BearingUtilities.Normalize(headingTo), true) + "M" + ", To: " + FormattingOptions.Default.FormatAngle(BearingUtilities.Normalize(headingTo + 180d), true) + "M<br />");
                        }
                    }
                    s.AppendLine("</td>");
                    s.Append("<td align='right'><div>" + HtmlOutput.HtmlEncode(entry.FormattedFrequency) + "</div>");
                    s.AppendLine("</td>");
                    s.AppendLine("</tr>");

                    currentRow++;
                    return (currentRow == frequencies.Count) ? -1 : 1;
                });

            s.AppendLine("</table>");
        }

        /// <summary>
        /// Turns space-separated Morse text into HTML with wider letter gaps, bullet dots and
        /// padded dashes. The replacements run in the order shown, and spaces are replaced first so
        /// that the spaces in the dash span's style attribute are not turned into &amp;nbsp;.
        /// </summary>
        public static string FormatMorseHtml(string morse)
        {
            return morse
                // Input string is space-separated by letter, so...
                // Proportional spacing between each letter.
                .Replace(" ", "&nbsp;&nbsp;&nbsp;")
                // Smaller top bullet for dots to distinguish from a hyphen beneath.
                .Replace("·", "&#8226;")
                // Spacing either side of dashes to mimic flow as is seen on radio aid diagrams.
                .Replace("-", "<span style='padding-left: 0.5mm; padding-right: 0.5mm'>&#8211</span>");
        }

        /// <summary>
        /// Writes the rows produced by pp.CreateWaypointCells as an HTML table, copying each row's
        /// minimum height and background and each cell's span, colour, size, weight, background and
        /// centring. In live mode the row of the leg being flown gets a blue border, and its first
        /// cell gets a progress bar.
        /// </summary>
        private void AppendWaypoints(System.Text.StringBuilder s, Journey journey)
        {
            s.AppendLine("<table width='100%' class='waypoints'>");

            TableRow[] tr = pp.CreateWaypointCells(true, true);

            for (int rowIndex = 0; rowIndex < tr.Length; rowIndex++)
            {
                TableRow r = tr[rowIndex];
                RhumbLineLeg currentLeg = null;
                // Row 0 comes before the legs, so leg k of the journey corresponds to row k + 1.
                // The active leg is the CourseGuard course only when it is one of this journey's
                // legs.
                if (navigationServices != null && navigationServices.CourseGuard.Course != null &&
                    journey.Legs.IndexOf(navigationServices.CourseGuard.Course) != -1 &&
                    journey.Legs.IndexOf(navigationServices.CourseGuard.Course) == rowIndex - 1)
                {
                    currentLeg = navigationServices.CourseGuard.Course;
                }

                TableCell[] cells = tr[rowIndex].Cells;

                s.Append("<tr style='");
                if (r.MinHeight != 0)
                {
                    // The minimum height is given in pixels and converted to millimetres: 48 px at
                    // 96 DPI gives 48 / 96 × 25.4 = 12.7 mm.
                    s.Append("min-height: " + (r.MinHeight / (float)ScaledRendering.DotsPerInch * 25.4).ToString("f1") + "mm; ");
                }
                if (r.BackColor.A != 0)
                {
                    s.Append("background-color: " + r.BackColor.GetHtmlColor() + "; ");
                }

                if (currentLeg != null)
                {
                    s.Append("border: 1.5mm solid " + ColorUtility.Blue.GetHtmlColor() + "; ");
                }
                s.AppendLine("'>");

                int cellIndex = 0;
                foreach (TableCell c in cells)
                {
                    s.Append("<td");
                    if (c.ColumnSpan != 1)
                    {
                        s.Append(" colspan=\"" + c.ColumnSpan.ToString(CultureInfo.InvariantCulture) + "\"");
                    }
                    s.Append(" style='color: " + c.ForeColor.GetHtmlColor() + ";");
                    if (c.FontSizeMultiplier != 1.0f)
                    {
                        // The font multiplier becomes a percentage, e.g. 1.25 gives "125%". A
                        // multiplier of exactly 1 adds nothing.
                        s.Append("font-size: " + (c.FontSizeMultiplier * 100f).ToString("f0") + "%;");
                    }
                    if (c.Bold)
                    {
                        s.Append("font-weight: bold;");
                    }
                    // A cell's own background takes priority, so the progress bar appears only
                    // when the first cell of the active leg row has a fully transparent
                    // background.
                    if (c.BackColor.A != 0)
                    {
                        s.Append("background: " + c.BackColor.GetHtmlColor() + ";");
                    }
                    else if (currentLeg != null && cellIndex == 0)
                    {
                        // A NaN progress leaves the cell without a bar.
                        float percentage = LivePlogPreparation.GetRouteProgressPercentage(currentLeg, navigationServices.NavigationData, 10);
                        if (!float.IsNaN(percentage))
                        {
                            s.Append(CreateProgressBarBackgroundStyle(percentage));
                        }
                    }
                    if (c.HorizontalAlignment == TextHAlign.Center)
                    {
                        s.Append("text-align: center;");
                    }
                    s.Append("'>");
                    // The cell text is appended without encoding, since pp was created with
                    // EmitHtml set.
                    s.Append(c.Text);
                    s.AppendLine(rowIndex == 0 && cellIndex != 0 ? "</th>" : "</td>");
                    cellIndex++;
                }

                s.AppendLine("</tr>");
            }

            s.AppendLine("</table>");
        }

        /// <summary>
        /// Draws a 100×32 bitmap in which the progress fraction sets the width of a vertical green
        /// gradient. A 1-pixel solid green marker is drawn at the gradient's edge. The bitmap is
        /// embedded as the CSS background, stretched over the whole cell, and disposed once
        /// encoded. A fraction of 0.4 fills 40 px and puts the marker at x = 40.
        /// </summary>
        private string CreateProgressBarBackgroundStyle(float percentage)
        {
            Color green = ColorUtility.FromArgb(76, 255, 0);
            // The two gradient colours are green mixed with white by the factors 0.9 and 0.7,
            // giving two pale tints of the marker colour.
            Color gradient1 = ColorUtility.InterpolateColors(green, ColorUtility.White, 0.9f);
            Color gradient2 = ColorUtility.InterpolateColors(green, ColorUtility.White, 0.7f);

            using (System.Drawing.Bitmap i = ExampleMapImages.CreateExampleImage(100, 32, delegate(DrawingContext context, Rectangle bounds)
                    {
                        context.DrawVerticalGradient(new RectangleF(0, 0, percentage * 100, 32), new Color[] { gradient1, gradient2 }, new Single[] { 0f, 1f });
                        context.DrawRectangle(new RectangleF((Int32)(percentage * 100f), 0f, 1f, 32f), new PelroZoSolidBrush(green), null);
                    }))
            {
                return "background: url(" + HtmlOutput.GenerateEmbeddedImageSource(i) + ") no-repeat; background-size: 100% 100%; border-right: 1px solid #E6E6E6";
            }
        }

        /// <summary>
        /// Exposes the options passed to the constructor, which decide whether frequencies and the
        /// fuel plan are shown.
        /// </summary>
        public PlogGenerationOptions Options
        {
            get { return options; }
        }
    }
}
