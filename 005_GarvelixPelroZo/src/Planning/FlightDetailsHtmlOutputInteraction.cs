/*
 * Connects a flight-details HTML view to the application: it listens to trip, options, planning
 * and warning events and asks the host to re-render through ShouldRefreshBrowser, and it carries
 * out commands sent back from the page. Hook must be called before anything else, and Unhook
 * removes each subscription Hook made. GenerateHtml builds the page and also stores the warnings
 * list that later "viewpw" commands index into, so a command refers to the most recently generated
 * output.
 */
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using System;
using System.Collections.Generic;
using System.Globalization;
namespace Garvelix.PelroZo.Planning
{
    internal class FlightDetailsHtmlOutputInteraction
    {
        private ApplicationEnvironment environment;
        private Journey selectedJourney;

        private List<PlanningWarning> warningsLookup;

        public event EventHandler<HtmlRefreshEventArgs> ShouldRefreshBrowser;
        protected virtual void OnShouldRefreshBrowser(HtmlRefreshEventArgs e)
        {
            if (ShouldRefreshBrowser != null)
                ShouldRefreshBrowser(this, e);
        }

        public FlightDetailsHtmlOutputInteraction()
        {
        }

        /// <summary>
        /// Moves the weight, balance and fuel results subscription to the new journey so only the
        /// current journey's results trigger refreshes; setting null just detaches.
        /// </summary>
        private Journey SelectedJourney
        {
            get
            {
                return selectedJourney;
            }
            set
            {
                if (value != selectedJourney)
                {
                    if (selectedJourney != null)
                        selectedJourney.WeightBalanceFuel.ResultsChanged -= this.OnDependentItemChanged;

                    selectedJourney = value;
                    if (selectedJourney != null)
                        selectedJourney.WeightBalanceFuel.ResultsChanged += this.OnDependentItemChanged;
                }
            }
        }

        /// <summary>
        /// Switches the results subscription before refreshing, so the new journey is the one
        /// watched.
        /// </summary>
        private void OnSelectedJourneyChanged(object sender, RouteChangeEventArgs e)
        {
            SelectedJourney = environment.Trip.SelectedJourney;
            OnDependentItemChanged(sender, e);
        }

        public void Hook(ApplicationEnvironment environment)
        {
            this.environment = environment;

            SelectedJourney = environment.Trip.SelectedJourney;
            environment.Trip.SelectedJourneyChanged += this.OnSelectedJourneyChanged;
            environment.Options.FormattingOptions.OptionsChanged += this.OnDependentItemChanged;
            environment.Trip.AircraftPropertiesChanged += this.OnDependentItemChanged;
            environment.Options.PlanningOptions.OptionsChanged += this.OnDependentItemChanged;
            environment.PlanningServices.LocalFlightChanged += this.OnDependentItemChanged;
            environment.PlanningServices.PlanningWarningService.WarningsChanged += this.OnDependentItemChanged;
        }

        /// <summary>
        /// Mirrors Hook, detaches from the journey by setting it to null and clears environment, so
        /// a later command or GenerateHtml needs another Hook first.
        /// </summary>
        public void Unhook()
        {
            environment.Trip.SelectedJourneyChanged -= this.OnSelectedJourneyChanged;
            environment.Options.FormattingOptions.OptionsChanged -= this.OnDependentItemChanged;
            environment.Trip.AircraftPropertiesChanged -= this.OnDependentItemChanged;
            environment.Options.PlanningOptions.OptionsChanged -= this.OnDependentItemChanged;
            environment.PlanningServices.LocalFlightChanged -= this.OnDependentItemChanged;
            environment.PlanningServices.PlanningWarningService.WarningsChanged -= this.OnDependentItemChanged;

            SelectedJourney = null;
            environment = null;
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            // A selected journey that no longer belongs to a trip produces no refresh; with no
            // journey at all the refresh still goes ahead.
            if (SelectedJourney != null && SelectedJourney.Trip == null)
                return;

            RequestRefresh(true);
        }

        private void RequestRefresh(bool shouldSaveScrollPosition)
        {
            // Every refresh asks to keep the scroll position, and the second flag is always true
            // here.
            OnShouldRefreshBrowser(new HtmlRefreshEventArgs(shouldSaveScrollPosition, true));
        }

        public void HandleBrowserCommand(string command, string parameters)
        {
            if (command == "viewpw")
            {
                // The index refers to warningsLookup as filled by the most recent GenerateHtml.
                int warningsIndex = int.Parse(parameters, CultureInfo.InvariantCulture);
                warningsLookup[warningsIndex].PerformAction(environment);
                return;
            }

            if (command == "disableWeekendView")
            {
                environment.Options.MappingOptions.WeekendView = false;
                return;
            }

            if (command != "highlightPosition")
                return;

            // Parameters are "lon,lat" in invariant culture; example "-1.25, 51.75" gives lon
            // -1.25 and lat 51.75. EarthPosition takes latitude first, the reverse of the incoming
            // order, and the point is highlighted, then centred on.
            string lonString = parameters.Substring(0, parameters.IndexOf(",")).Trim();
            string latString = parameters.Substring(parameters.IndexOf(',') + 1).Trim();

            double lon = double.Parse(lonString, CultureInfo.InvariantCulture);
            double lat = double.Parse(latString, CultureInfo.InvariantCulture);

            environment.HighlightingService.RequestHighlight(null, new PositionGeometry(new EarthPosition(lat, lon)));
            environment.MapCentering.CallForCenter(new EarthPosition(lat, lon), 1d);
        }

        public string GenerateHtml()
        {
            return HtmlOutput.CreateHtmlDocument(FlightDetailsHtmlOutput.GenerateHtmlOutput(environment, SelectedJourney, out warningsLookup), false);
        }
    }
}
