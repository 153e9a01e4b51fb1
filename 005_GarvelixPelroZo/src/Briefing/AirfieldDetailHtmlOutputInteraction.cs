/*
 * Drives the HTML page that shows details of one aerodrome and acts on commands sent back from
 * that page. Hook stores the environment and points one handler at plate, licensing, weather,
 * options and feedback change events. It also queues bulletins for nearby aerodromes and the
 * containing FIR, starts plate and feedback downloads for the airfield, and starts a 30-second
 * timer; Unhook reverses all of this. Each change, and each timer tick that finds the page at
 * least five minutes old, raises ShouldRefreshBrowser, which the host answers by calling
 * GenerateHtml. A static helper searches a product by code and opens its "Aerodromes" plate on the
 * calling screen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
    class AirfieldDetailHtmlOutputInteraction
    {
        Aerodrome airfield;
        ApplicationEnvironment environment;
        IndependentTimer updateTimer;
        /// <summary>
        /// Set at the start of each GenerateHtml; until the first call it holds DateTime.MinValue,
        /// so the first timer tick always requests a refresh.
        /// </summary>
        DateTime lastGeneratedTime;

        /// <summary>
        /// Starts with an empty delegate, so the event can be raised when nothing else has
        /// subscribed.
        /// </summary>
        public event EventHandler<HtmlRefreshEventArgs> ShouldRefreshBrowser = delegate { };

        public AirfieldDetailHtmlOutputInteraction(Aerodrome airfield)
        {
            this.airfield = airfield;
        }

        protected virtual void OnShouldRefreshBrowser(HtmlRefreshEventArgs e)
        {
            if (ShouldRefreshBrowser != null) ShouldRefreshBrowser(this, e);
        }

        public void Hook(ApplicationEnvironment environment)
        {
            this.environment = environment;
            environment.PlanningServices.PlateDownloadManager.PlateAvailabilityChanged += OnDependentItemChanged;
            environment.PlateFileManager.DownloadedPlatesChanged += OnDependentItemChanged;
            environment.Options.PlateFilteringOptions.OptionsChanged += OnDependentItemChanged;
            environment.Licensing.LicensesChanged += OnDependentItemChanged;
            environment.TafMetarContainer.MetarCacheChanged += OnDependentItemChanged;
            environment.TafMetarContainer.TafCacheChanged += OnDependentItemChanged;
            environment.Options.PlanningOptions.OptionsChanged += OnDependentItemChanged;
            environment.AirfieldExtendedFeedbackManager.DataChanged += OnDependentItemChanged;
            environment.AirfieldFeedbackManager.DataChanged += OnDependentItemChanged;

            var icaos = new List<IcaoEntity>();
            // Aerodromes without an ICAO entity are skipped, so the temporary list can be empty.
            foreach (Aerodrome af in environment.DataManager.WaypointManager.AerodromeManager.FindWithin(airfield.Position, 20d))
                if (af.IcaoEntity != null) icaos.Add(af.IcaoEntity);
            environment.BulletinDownloadManager.SetTemporaryAirfields(icaos);

            // Set only when the position lies in a FIR; otherwise the temporary FIR list is not
            // touched.
            IcaoEntity fir = environment.DataManager.AirspaceManager.GetFirFromPoint(airfield.Position);
            if (fir != null) environment.BulletinDownloadManager.SetTemporaryFirs(new[] { fir });

            environment.PlanningServices.PlateDownloadManager.TriggerIndividualDownload(airfield);
            environment.AirfieldExtendedFeedbackDownloader.TriggerIndividualDownload(airfield, false);

            // Ticks every 30 seconds, but OnUpdateTimerTick refreshes only once the page is five
            // minutes old, so weather gets redrawn even when no change event arrives.
            updateTimer = new IndependentTimer(TimeSpan.FromSeconds(30));
            updateTimer.Tick += OnUpdateTimerTick;
            updateTimer.Start();
        }

        /// <summary>
        /// Must follow Hook, because it uses environment and updateTimer. Both are null before Hook
        /// and after an earlier Unhook, so a second call throws.
        /// </summary>
        public void Unhook()
        {
            environment.PlanningServices.PlateDownloadManager.PlateAvailabilityChanged -= OnDependentItemChanged;
            environment.PlateFileManager.DownloadedPlatesChanged -= OnDependentItemChanged;
            environment.Options.PlateFilteringOptions.OptionsChanged -= OnDependentItemChanged;
            environment.Licensing.LicensesChanged -= OnDependentItemChanged;
            environment.TafMetarContainer.MetarCacheChanged -= OnDependentItemChanged;
            environment.TafMetarContainer.TafCacheChanged -= OnDependentItemChanged;
            environment.Options.PlanningOptions.OptionsChanged -= OnDependentItemChanged;
            environment.AirfieldExtendedFeedbackManager.DataChanged -= OnDependentItemChanged;
            environment.AirfieldFeedbackManager.DataChanged -= OnDependentItemChanged;

            updateTimer.Tick -= OnUpdateTimerTick;
            updateTimer.Stop();
            updateTimer.Dispose();
            updateTimer = null;

            environment = null;
        }

        void OnUpdateTimerTick(object sender, EventArgs e)
        {
            // For example, a page generated at 10:00:00 is not refreshed by a tick at 10:04:30 but
            // is refreshed by the tick at 10:05:00 or later.
            if (DateTime.UtcNow >= lastGeneratedTime.AddMinutes(5))
                RequestRefresh(true);
        }

        void OnDependentItemChanged(object sender, EventArgs e)
        {
            RequestRefresh(true);
        }

        /// <summary>
        /// Passes the scroll flag through and always sets the second HtmlRefreshEventArgs flag to
        /// true.
        /// </summary>
        void RequestRefresh(bool shouldSaveScrollPosition)
        {
            OnShouldRefreshBrowser(new HtmlRefreshEventArgs(shouldSaveScrollPosition, true));
        }

        /// <summary>
        /// Unknown commands are ignored. Both branches read environment, so commands work only
        /// between Hook and Unhook.
        /// </summary>
        public void HandleBrowserCommand(string command, string parameters)
        {
            switch (command)
            {
                case "deletePlate":
                    // The parameter is the plate id as an invariant integer, and a non-numeric
                    // value makes int.Parse throw. An id with no matching plate does nothing.
                    int plateId = int.Parse(parameters, NumberFormatInfo.InvariantInfo);
                    AirfieldPlate plate = environment.PlanningServices.PlateDownloadManager.FindPlate(plateId);
                    if (plate != null)
                        environment.PlateFileManager.DeletePlateFile(plate);
                    break;
                case "sendFrequency":
                    // Malformed parameters give null, and then nothing is highlighted.
                    RadioService rs = ParseRadioServiceFromParameters(parameters);
                    if (rs != null)
                        environment.HighlightingService.RequestHighlight(rs);
                    break;
            }
        }

        /// <summary>
        /// Expects a frequency, a comma, then a quoted name. For example, "118.5,%20'Tower'"
        /// becomes "118.5, 'Tower'"; the comma is at index 5, the frequency is 118.5 and the name
        /// is Tower. Only %20 is decoded, and any failed step returns null.
        /// </summary>
        public static RadioService ParseRadioServiceFromParameters(string parameters)
        {
            parameters = parameters.Replace("%20", " ");
            int comma = parameters.IndexOf(',');
            if (comma == -1) return null;

            decimal freq;
            // The invariant culture makes '.' the decimal separator whatever the device locale;
            // NumberStyles.Float also accepts surrounding spaces, a leading sign and an exponent.
            if (!decimal.TryParse(parameters.Substring(0, comma), System.Globalization.NumberStyles.Float, NumberFormatInfo.InvariantInfo, out freq)) return null;

            var name = parameters.Substring(comma + 1).Trim();
            // The name must start and end with a single quote, and only that outer pair is
            // stripped.
            if (name[0] != '\'' || name[name.Length - 1] != '\'') return null;
            name = name.Substring(1, name.Length - 2);

            return new RadioService(null, name, freq);
        }

        /// <summary>
        /// Reuses cached results for the product code or searches for them, then opens the plate
        /// named "Aerodromes" on the calling screen at the given point. Being async void, it
        /// returns to the caller at the first await and reports failures only through messages.
        /// </summary>
        public static async void FindGermanTextualInformation(ApplicationEnvironment environment, string icao, System.Drawing.PointF point, AirfieldScreen parentController)
        {
            Guid dfsProductCode = new Guid("EBE980F7-FAC0-4ADA-889B-4115EF2D4394");
            AirfieldPlateResults results = environment.PlanningServices.PlateDownloadManager.FindPlates(dfsProductCode);
            // Searches again when no results are cached or their ValidityTime is more than a day
            // old. For example, results valid until yesterday 09:00 and checked today at 10:00
            // trigger a new search.
            if (results == null || results.ValidityTime < DateTime.UtcNow.AddDays(-1))
            {
                try
                {
                    await environment.PlanningServices.PlateDownloadManager.PerformSearchByProduct(dfsProductCode);
                }
                catch (Exception ex)
                {
                    // The screen may have left during the await, so the error is shown only if the
                    // screen is still on screen. In either case the method stops.
                    if (parentController.IsHookedOnscreen)
                        UserInterfaceServices.Instance.ShowMessage(ex.Message);
                    return;
                }
                results = environment.PlanningServices.PlateDownloadManager.FindPlates(dfsProductCode);
                // A search that completes but still leaves nothing cached ends quietly.
                if (results == null) return;
            }
            // Takes the first plate whose name is exactly "Aerodromes". The error message below is
            // shown whether or not the screen is still on screen.
            AirfieldPlate aerodromesPlate = results.Results.Where(p => p.Name == "Aerodromes").FirstOrDefault();
            if (aerodromesPlate == null)
            {
                UserInterfaceServices.Instance.ShowErrorMessage("Failed to find Aerodromes document in product.");
                return;
            }
            // Checked again because the screen may have closed while the search ran.
            if (parentController.IsHookedOnscreen)
                parentController.UserClickedPlate(aerodromesPlate, false, point);
        }

        public string GenerateHtml()
        {
            // The timestamp is taken before generation, so the five-minute staleness check counts
            // from when the page was requested.
            lastGeneratedTime = DateTime.UtcNow;
            HtmlParts parts = AirfieldHtmlOutput.GenerateDetailHtmlOutput(airfield, environment);
            parts.NoBorder = true;
            return HtmlOutput.CreateHtmlDocument(parts, false);
        }
    }
}
