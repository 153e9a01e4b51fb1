/*
 * Builds the heading block of a pilot log: a title plus labelled values kept in the order they
 * were added. Four factories cover a whole-trip overview, a single-journey overview, the planning
 * sheet and the in-flight navigation view. The private constructor means instances come only from
 * these factories. Each factory appends entries to a list and freezes it into an array.
 * DateTime.MinValue is treated throughout as an unset time, which either skips an entry or leaves
 * its value blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Briefing
{
    internal class PilotLogHeader
    {
        /// <summary>
        /// Fixed once built; the array order is the order in which the factory added the entries.
        /// </summary>
        public PilotLogHeaderEntry[] Entries { get; private set; }
        public string Title { get; private set; }

        private PilotLogHeader(string title, PilotLogHeaderEntry[] entries)
        {
            this.Title = title;
            this.Entries = entries;
        }

        /// <summary>
        /// Uses the selected journey's title, falling back to the localized pilot log window name
        /// when that title is null or empty.
        /// </summary>
        public static string GetPilotLogTitle(PlanningServices planningServices)
        {
            string title = planningServices.SelectedJourneyTitle;
            if (string.IsNullOrEmpty(title))
            {
                title = PelroZo.Properties.LanguageStrings.WindowPilotLog;
            }
            return title;
        }

        /// <summary>
        /// Adds nothing when the registration is empty; otherwise the type, if present, is appended
        /// in brackets, so registration R1 with type T1 gives "R1 (T1)".
        /// </summary>
        private static void AddAircraft(List<PilotLogHeaderEntry> entries, Aircraft aircraft)
        {
            if (aircraft.Registration.Length > 0)
            {
                string value = aircraft.Registration;
                if (aircraft.Type.Length > 0)
                {
                    value += " (" + aircraft.Type + ")";
                }
                entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelAircraft, value));
            }
        }

        /// <summary>
        /// Totals distance, flight time and cruise fuel burn across all of the trip's journeys.
        /// </summary>
        public static PilotLogHeader CreateOverview(Trip trip, PlanningServices planningServices)
        {
            List<PilotLogHeaderEntry> entries = new List<PilotLogHeaderEntry>();
            AddAircraft(entries, trip.Aircraft);
            double dist = 0;
            foreach (var j in trip.Journeys)
            {
                dist += j.TotalDistance;
            }
            entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelDistance, FormattingOptions.Default.FormatDistance(dist)));
            TimeSpan time = TimeSpan.Zero;
            bool hasError = false;
            // A single journey without a model turns the time entry into an ERR warning instead of
            // showing a partial sum.
            foreach (var j in trip.Journeys)
            {
                if (j.Model != null)
                {
                    time += j.Model.TotalTime;
                }
                else
                {
                    hasError = true;
                }
            }
            if (hasError)
            {
                entries.Add(new PilotLogHeaderEntry(FlightLogPrinter.TrimColon(LanguageStrings.LabelTime), "ERR") { Warning = true });
            }
            else
            {
                entries.Add(new PilotLogHeaderEntry(FlightLogPrinter.TrimColon(LanguageStrings.LabelTime), FormattingOptions.Default.FormatTimeSpan(time)));
            }
            double fuel = 0;
            foreach (var j in trip.Journeys)
            {
                fuel += j.WeightBalanceFuel.FuelResults.CruiseFuel;
            }
            entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelFuelBurn, trip.Aircraft.FormatFuel(fuel)));
            return new PilotLogHeader(GetPilotLogTitle(planningServices), entries.ToArray());
        }

        /// <summary>
        /// Summarizes one journey, titled with the journey's own text form rather than the selected
        /// journey title.
        /// </summary>
        public static PilotLogHeader CreateOverview(Journey journey, WaypointManager waypointManager)
        {
            List<PilotLogHeaderEntry> entries = new List<PilotLogHeaderEntry>();
            // Required fuel is omitted for a journey without legs.
            if (journey.Legs.Count > 0)
            {
                entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelFuelRequired, journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.MinimumFuel)));
            }
            double nil;
            // The planned-fuel warning compares the out value, not the returned total, against the
            // minimum fuel.
            double total = journey.WeightBalanceFuel.GetTotalPlannedFuel(out nil);
            bool warning = nil < journey.WeightBalanceFuel.FuelResults.MinimumFuel;
            entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelFuelPlanned, journey.Trip.Aircraft.FormatFuel(total)) { Warning = warning });
            entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelFuelBurn, journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.CruiseFuel)));
            if (journey.TakeoffTime != DateTime.MinValue)
            {
                entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelPlannedTakeoff, FormattingOptions.Default.FormatDateTime(journey.TakeoffTime, false)));
            }
            return new PilotLogHeader(journey.ToString(waypointManager), entries.ToArray());
        }

        /// <summary>
        /// Planning sheet: aircraft, pilot, an optional fuel block, planned takeoff, then six time
        /// slots left blank.
        /// </summary>
        public static PilotLogHeader CreatePlanning(PlanningServices planningServices)
        {
            var entries = new List<PilotLogHeaderEntry>();
            var journey = planningServices.Trip.SelectedJourney;
            AddAircraft(entries, journey.Trip.Aircraft);
            string pilotName = planningServices.GetPilotName();
            if (!string.IsNullOrEmpty(pilotName))
            {
                entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelPilot, pilotName));
            }
            // The fuel block needs all three conditions: the ShowFuelPlan option, computed fuel
            // results and an aircraft with fuel tanks.
            if (planningServices.Options.PlogGenerationOptions.ShowFuelPlan && planningServices.Trip.SelectedJourney.WeightBalanceFuel.FuelResults != null && planningServices.Trip.Aircraft.HasFuelTanks)
            {
                if (planningServices.Trip.SelectedJourney.Legs.Count > 0)
                {
                    entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelFuelRequired, planningServices.Trip.Aircraft.FormatFuel(planningServices.Trip.SelectedJourney.WeightBalanceFuel.FuelResults.MinimumFuel)));
                }
                double nil;
                double total = planningServices.Trip.SelectedJourney.WeightBalanceFuel.GetTotalPlannedFuel(out nil);
                bool warning = nil < planningServices.Trip.SelectedJourney.WeightBalanceFuel.FuelResults.MinimumFuel;
                entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelFuelPlanned, planningServices.Trip.SelectedJourney.Trip.Aircraft.FormatFuel(total)) { Warning = warning });

                // Endurance is derived from the total planned fuel at the journey's cruise profile
                // and level.
                var endurance = Garvelix.Aviation.WeightBalanceFuel.CalculateEndurance(planningServices.Trip.SelectedJourney.CruiseProfile, total, planningServices.Trip.SelectedJourney.Level, planningServices.Trip.SelectedJourney.WeightBalanceFuel.FuelResults);
                entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelEndurance, FormattingOptions.Default.FormatTimeSpan(endurance, false)));
            }
            if (planningServices.Trip.SelectedJourney.TakeoffTime != DateTime.MinValue)
            {
                entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelPlannedTakeoff, FormattingOptions.Default.FormatDateTime(planningServices.Trip.SelectedJourney.TakeoffTime, false)));
            }
            // These always appear with empty values, in the order engine start, off blocks,
            // takeoff, landing, on blocks, engine stop.
            entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelEngineStart, string.Empty));
            entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelOffBlocks, string.Empty));
            entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelTakeoff, string.Empty));
            entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelLanding, string.Empty));
            entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelOnBlocks, string.Empty));
            entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelEngineStop, string.Empty));
            return new PilotLogHeader(GetPilotLogTitle(planningServices), entries.ToArray());
        }

        /// <summary>
        /// Navigation view built from the journey logger's display log; without a log only the
        /// title is produced.
        /// </summary>
        public static PilotLogHeader CreateNavigation(NavigationServices navigationServices)
        {
            var entries = new List<PilotLogHeaderEntry>();
            var log = navigationServices.JourneyLogger.DisplayLog;
            if (log != null)
            {
                // Engine start and stop appear as a pair once either time is recorded, with the
                // missing one blank; the blocks times below follow the same rule.
                if (log.EngineOnTime != DateTime.MinValue || log.EngineOffTime != DateTime.MinValue)
                {
                    entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelEngineStart, FormatTimeOrBlank(log.EngineOnTime)));
                }
                if (log.OffBlocksTime != DateTime.MinValue || log.OnBlocksTime != DateTime.MinValue)
                {
                    entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelOffBlocks, FormatTimeOrBlank(log.OffBlocksTime)));
                }
                // Takeoff is always listed, blank until a takeoff time is recorded.
                entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelTakeoff, log.TakeoffTime != DateTime.MinValue ? FormattingOptions.Default.FormatTime(log.TakeoffTime, true) : string.Empty));
                if (log.LandingTime != DateTime.MinValue)
                {
                    entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelLanding, FormatTimeOrBlank(log.LandingTime)));
                }
                // Flight time runs to the landing time, or to DateTime.UtcNow while no landing is
                // logged, so it changes each time the header is rebuilt; takeoff 10:00 with now
                // 11:30 gives 1:30.
                if (log.TakeoffTime != DateTime.MinValue)
                {
                    DateTime endTime = log.LandingTime != DateTime.MinValue ? log.LandingTime : DateTime.UtcNow;
                    TimeSpan duration = endTime - log.TakeoffTime;
                    entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelFlightTime, FormattingOptions.Default.FormatTimeSpan(duration, false)));
                }
                if (log.OffBlocksTime != DateTime.MinValue || log.OnBlocksTime != DateTime.MinValue)
                {
                    entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelOnBlocks, FormatTimeOrBlank(log.OnBlocksTime)));
                }
                if (log.EngineOnTime != DateTime.MinValue || log.EngineOffTime != DateTime.MinValue)
                {
                    entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelEngineStop, FormatTimeOrBlank(log.EngineOffTime)));
                }
                entries.Add(new PilotLogHeaderEntry(LanguageStrings.LabelDistance, FormattingOptions.Default.FormatDistance(log.TotalDistance)));
            }
            return new PilotLogHeader(GetPilotLogTitle(navigationServices.PlanningServices), entries.ToArray());
        }

        /// <summary>
        /// Blank for the unset MinValue, otherwise formatted with the same flag the takeoff entry
        /// uses.
        /// </summary>
        private static string FormatTimeOrBlank(DateTime time)
        {
            if (time == DateTime.MinValue)
            {
                return string.Empty;
            }
            return FormattingOptions.Default.FormatTime(time, true);
        }
    }
}
