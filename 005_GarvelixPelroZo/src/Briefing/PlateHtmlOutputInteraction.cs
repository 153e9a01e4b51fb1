/*
 * Drives an HTML plate list for one airfield, keeping the chosen flight phase and runway. Browser
 * commands change that selection or delete a cached plate. Refresh requests go out through
 * ShouldRefreshBrowser so the host can call GenerateHtml again. GenerateHtml records the plates it
 * rendered so GetPlate can map a page index back to a plate. Hook must run before commands or
 * rendering need the environment, and Unhook removes the three subscriptions it adds.
 */
using System;
using System.Globalization;

using Garvelix.Aviation;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Briefing
{
    internal class PlateHtmlOutputInteraction
    {
        private Aerodrome airfield;
        private ApplicationEnvironment environment;
        private FlightPhase phase;
        private string selectedRunwayIdentifier;
        private AirfieldPlate[] resultPlates;

        public PlateHtmlOutputInteraction(Aerodrome airfield, FlightPhase phase, string selectedRunwayIdentifier)
        {
            this.airfield = airfield;
            this.phase = phase;
            this.selectedRunwayIdentifier = selectedRunwayIdentifier;
        }

        public event EventHandler<HtmlRefreshEventArgs> ShouldRefreshBrowser;
        protected virtual void OnShouldRefreshBrowser(HtmlRefreshEventArgs e)
        {
            if (ShouldRefreshBrowser != null)
                ShouldRefreshBrowser(this, e);
        }

        public FlightPhase Phase
        {
            get { return phase; }
        }

        public string SelectedRunwayIdentifier
        {
            get { return selectedRunwayIdentifier; }
        }

        /// <summary>
        /// Returns null for an out-of-range index, or before GenerateHtml has filled the array.
        /// </summary>
        public AirfieldPlate GetPlate(int index)
        {
            if (resultPlates != null && index >= 0 && index < resultPlates.Length)
                return resultPlates[index];
            return null;
        }

        public void Hook(ApplicationEnvironment environment)
        {
            this.environment = environment;
            environment.PlanningServices.PlateDownloadManager.PlateAvailabilityChanged += new EventHandler(OnDependentItemChanged);
            environment.PlateFileManager.DownloadedPlatesChanged += new EventHandler(OnDependentItemChanged);
            environment.Licensing.LicensesChanged += new EventHandler(OnDependentItemChanged);
        }

        public void Unhook()
        {
            // Removing a new delegate works because delegates to the same method on the same
            // instance compare equal.
            environment.PlanningServices.PlateDownloadManager.PlateAvailabilityChanged -= new EventHandler(OnDependentItemChanged);
            environment.PlateFileManager.DownloadedPlatesChanged -= new EventHandler(OnDependentItemChanged);
            environment.Licensing.LicensesChanged -= new EventHandler(OnDependentItemChanged);
            this.environment = null;
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            // Data changes keep the scroll position, whereas selection commands below reset it.
            RequestRefresh(true, true);
        }

        private void RequestRefresh(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
        {
            this.OnShouldRefreshBrowser(new HtmlRefreshEventArgs(shouldSaveScrollPosition, shouldRestoreScrollPosition));
        }

        public void HandleBrowserCommand(string command, string parameters)
        {
            switch (command) {
                case "selectRunway":
                    // An empty parameter string clears the runway selection.
                    this.selectedRunwayIdentifier = parameters.Length > 0 ? parameters : null;
                    this.RequestRefresh(false, false);
                    break;
                case "selectPhase":
                    FlightPhase newPhase = (FlightPhase)int.Parse(parameters, CultureInfo.InvariantCulture);
                    // Choosing the current phase again toggles it off: with phase 2 selected, "2"
                    // sets it to Unspecified, while "3" selects 3. A non-numeric parameter makes
                    // int.Parse throw.
                    phase = newPhase == phase ? FlightPhase.Unspecified : newPhase;
                    this.RequestRefresh(false, false);
                    break;
                case "deletePlate":
                    int plateID = int.Parse(parameters, CultureInfo.InvariantCulture);
                    AirfieldPlate plate = environment.PlanningServices.PlateDownloadManager.FindPlate(plateID);
                    // No refresh is requested here; a successful delete raises
                    // DownloadedPlatesChanged, which reaches OnDependentItemChanged while hooked.
                    if (plate != null)
                        environment.PlateFileManager.DeletePlateFile(plate);
                    break;
            }
        }

        public string GenerateHtml()
        {
            // Reset first; the generator fills it through the out argument with the plates shown,
            // in page order.
            this.resultPlates = null;
            return HtmlOutput.CreateHtmlDocument(PlateHtmlOutput.GeneratePlatesHtmlOutput(this.airfield, this.phase, this.selectedRunwayIdentifier, this.environment, out this.resultPlates), false);
        }
    }
}
