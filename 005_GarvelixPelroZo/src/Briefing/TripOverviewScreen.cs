/*
 * Shows a generated HTML overview of every journey in the current trip and acts on commands sent
 * from the page: show a journey, open its fuel plan, or load fuel left from the previous journey.
 * Commands name a journey as "index,count", and the pair is checked against the current journey
 * list. While the screen is shown, it listens for fuel result changes on each journey and queues a
 * single HTML rebuild for any burst of them. OnAppearing and OnDisappearing must run in pairs so
 * the handlers added are removed again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using Garvelix.PelroZo.UI;
using Garvelix.Aviation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using System.Threading;

namespace Garvelix.PelroZo.Briefing
{
    internal class TripOverviewScreen : SimpleWebViewController
    {
        public TripOverviewScreen(ApplicationEnvironment environment)
        {
            this.environment = environment;
            this.Title = LanguageStrings.WindowTripOverview;
        }

        /// <summary>
        /// Commands other than the three handled here, and parameters that do not resolve to a
        /// journey, are ignored.
        /// </summary>
        protected override void OnWebViewCommand(string command, string parameters, PointF point)
        {
            if (command == "showJourney")
            {
                Journey journey = this.GetJourneyFromParameters(parameters);
                if (journey != null)
                {
                    this.ShowJourney(journey);
                }
            }
            else if (command == "fuelPlan")
            {
                Journey journey = this.GetJourneyFromParameters(parameters);
                if (journey != null)
                {
                    this.ShowFuelPlan(journey, point);
                }
            }
            else if (command == "useRemainingFuel")
            {
                Journey journey = this.GetJourneyFromParameters(parameters);
                if (journey != null)
                {
                    this.UseRemainingFuel(journey);
                }
            }
        }

        /// <summary>
        /// Sets the aircraft's first fuel tank to the fuel left at the end of the journey before
        /// this one, rounded down. For example, 37.8 left loads 37.
        /// </summary>
        private void UseRemainingFuel(Journey journey)
        {
            FuelLoadingPoint fuelTank = journey.Trip.Aircraft.GetFuelTanks()[0];

            List<Journey> legs = new List<Journey>(environment.Trip.Journeys);
            int journeyIndex = legs.IndexOf(journey);

            double remainingFuelLastLeg = Math.Floor(legs[journeyIndex - 1].WeightBalanceFuel.GetRemainingFuel());

            journey.WeightBalanceFuel.SetLoadingPointValue(fuelTank, remainingFuelLastLeg);
        }

        private void ShowFuelPlan(Journey journey, PointF point)
        {
            using (FuelWindow window = new FuelWindow(journey))
            {
                window.ShowDialog();
            }
        }

        private void ShowJourney(Journey journey)
        {
            // The screen is popped before the journey is selected, so the map zoom happens with
            // the overview no longer shown.
            UserInterfaceHelpers.PopFromStack();
            this.environment.Trip.SelectedJourney = journey;
            this.environment.Interface.MapController.ZoomToRoute();
        }

        /// <summary>
        /// Parses "index,count", for example "2,5" gives the third journey when the trip still has
        /// five. A count that no longer matches, or an index past the end, returns null. Text that
        /// is not a number makes int.Parse throw.
        /// </summary>
        private Journey GetJourneyFromParameters(string parametersString)
        {
            string[] parameters = parametersString.Split(',');
            if (parameters.Length != 2)
            {
                return null;
            }

            int legIndex = int.Parse(parameters[0], CultureInfo.InvariantCulture);
            int legCount = int.Parse(parameters[1], CultureInfo.InvariantCulture);

            List<Journey> legs = new List<Journey>(this.environment.Trip.Journeys);

            if (legCount != legs.Count || legIndex > legs.Count - 1)
            {
                return null;
            }

            return legs[legIndex];
        }

        #region Implementation

        /// <summary>
        /// Subscribes to each journey present now, then draws the page without saving or restoring
        /// scroll position.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();

            // Listen to changes in data.
            foreach (Journey leg in environment.Trip.Journeys)
            {
                leg.WeightBalanceFuel.FuelResultsChanged += this.OnDependentItemChanged;
            }
            
            this.RefreshBrowser(false, false);
        }

        public override void OnDisappearing()
        {
            foreach (Journey leg in environment.Trip.Journeys)
            {
                leg.WeightBalanceFuel.FuelResultsChanged -= this.OnDependentItemChanged;
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// The flag lets only one refresh wait at a time. Posting to the current synchronization
        /// context runs the refresh later on that context, and the refresh keeps the scroll
        /// position.
        /// </summary>
        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            if (this.pendingUpdate)
            {
                return;
            }

            this.pendingUpdate = true;
            SynchronizationContext.Current.Post(delegate
            {
                this.pendingUpdate = false;
                this.RefreshBrowser(true, true);
            }, null);
        }

        /// <summary>
        /// The generator's last argument is true only when the scroll position is not being saved,
        /// as on the first draw from OnAppearing. The window title is taken from the generated
        /// parts.
        /// </summary>
        private void RefreshBrowser(bool saveScrollPosition, bool restoreScrollPosition)
        {
            HtmlParts htmlParts = TripOverviewHtmlOutput.GenerateTripOverview(
                this.environment.Trip,
                this.environment.PlanningServices,
                !saveScrollPosition);

            string html = HtmlOutput.CreateHtmlDocument(htmlParts, false);

            this.Title = htmlParts.Title;
            this.LoadHtmlString(html, saveScrollPosition, restoreScrollPosition);
        }

        private ApplicationEnvironment environment;
        private bool pendingUpdate;

        #endregion
    }
}
