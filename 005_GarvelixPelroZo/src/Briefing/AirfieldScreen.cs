/*
 * Shows one airfield's information page as HTML in a web view and keeps it current while the
 * screen is visible. OnAppearing subscribes to plate, licensing, weather, options and feedback
 * change events and starts a 30-second timer. It also queues downloads for this airfield and sets
 * the nearby airfields and FIR for bulletin downloads; OnDisappeared detaches the same handlers
 * and stops the timer. Each change event calls RefreshBrowser, which rebuilds the whole page from
 * AirfieldHtmlOutput. Links in the page come back as commands to OnWebViewCommand, which pushes
 * other screens, opens URLs, deletes files or requests map highlights. The pin button builds a
 * popup list that toggles the airfield in favourites or in the selected journey's route.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using ToolBarButton = Garvelix.PelroZo.UI.ToolBarButton;

namespace Garvelix.PelroZo.Briefing {
    /// <summary>
    /// Provides an information page for a single airfield.
    /// </summary>
    internal class AirfieldScreen : PlateWebViewController {

        // Data members.
        private ApplicationEnvironment environment;
        
        /// <summary>
        /// Subject of the screen, set once in the constructor and used by every command, refresh
        /// and pin action.
        /// </summary>
        private Aerodrome airfield;

        // UI elements
        private ToolBarButton buttonPin;
        /// <summary>
        /// Opens PlateFilteringScreen on the shared plate filtering options.
        /// </summary>
        private ToolBarButton buttonFiltering;
        private TableViewItem menuPinFavourites;
        private TableViewItem menuPinRoute;

        /// <summary>
        /// Time of the last OnDisappeared. Still DateTime.MinValue before the first close, so the
        /// first appearance never restores scroll position.
        /// </summary>
        private DateTime lastClosed;
        /// <summary>
        /// Set at the start of every RefreshBrowser call. The timer compares against it, so a
        /// refresh from any path postpones the next timed one.
        /// </summary>
        private DateTime lastRefreshed;
        /// <summary>
        /// A new timer is created in each OnAppearing and stopped in OnDisappeared.
        /// </summary>
        private IndependentTimer updateTimer;
        /// <summary>
        /// True from the end of OnAppearing until OnDisappeared. FindGermanTextualInformation
        /// checks it after its await so it only shows messages or opens plates while the screen is
        /// visible.
        /// </summary>
        private bool isAppearing;

        /// <summary>
        /// Initialises an instance of AirfieldScreen, giving it a reference to the application environment and the airfield that will be the subject of the screen.
        /// </summary>
        /// <param name="environment">The current application environment.</param>
        /// <param name="airfield">The target airfield.</param>
        public AirfieldScreen(ApplicationEnvironment environment, Aerodrome airfield)
            : base(environment) {

            this.environment = environment;
            this.airfield = airfield;

            // Tool bar
            buttonPin = new ToolBarButton("Pin", OnPinBeforePopup);

            // This text is always overwritten in OnPinBeforePopup before the item is shown.
            menuPinFavourites = new TableViewItem("blah");
            menuPinFavourites.Clicked += OnPinFavouritesActivate;

            menuPinRoute = new TableViewItem("blah");
            menuPinRoute.Clicked += OnPinRouteActivate;

            buttonFiltering = new ToolBarButton(LanguageStrings.ButtonFiltering, null);
            buttonFiltering.Alignment = ToolBarButtonAlignment.Right;
            // The filter icon is read from an embedded resource in the assembly that holds
            // PelroZoGraphicResources.
            buttonFiltering.Image = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.filter.png"));

            buttonFiltering.Click += OnFilteringButtonActivate;

            ToolBar.AddButton(buttonPin);
            ToolBar.AddButton(buttonFiltering);
            
            // The title combines the airfield's friendly name and its identifier.
            Title = airfield.FriendlyNameAndIdentifier;
        }

        public override void OnAppeared() {
            base.OnAppeared();
            // Recorded each time the screen is shown, not only when it first appears.
            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedAirfieldsTab);
        }

        /// <summary>
        /// Menu texts are set each time the pin button opens its list, since favourites and the
        /// route can change while the screen is open.
        /// </summary>
        private void OnPinBeforePopup(Object sender, EventArgs e) {
            // Labels are chosen from current membership, so the same item reads as pin or unpin
            // depending on the favourites list at the moment of opening.
            if (environment.Options.FavouriteAirfieldOptions.Airfields.Contains(airfield)) {
                menuPinFavourites.Text = "Unpin from Favourites";
            } else {
                menuPinFavourites.Text = "Pin to Favourites";
            }

            List<TableViewItem> items = new List<TableViewItem> { menuPinFavourites };
            // The route item is only offered when route pinning is available for this airfield,
            // though its text below is still set either way.
            if (environment.PlanningServices.IsRoutePinningAvailable(airfield))
                items.Add(menuPinRoute);

            // Membership is checked against the currently selected journey, so switching journeys
            // can change this label.
            if (environment.Trip.SelectedJourney.ReferencedAirfields.Contains(airfield)) {
                menuPinRoute.Text = "Unpin from Route";
            } else {
                menuPinRoute.Text = Properties.LanguageStrings.ButtonPinToRoute;
            }

            UserInterfaceHelpers.LaunchInPopup(new UI.PredefinedListScreen(items), buttonPin, false);
        }

        /// <summary>
        /// Toggles the airfield in the selected journey's referenced airfields. Only adding
        /// navigates back; removing leaves this screen open.
        /// </summary>
        private void OnPinRouteActivate(Object sender, EventArgs e) {
            UserInterfaceHelpers.DismissPopovers();
            if (environment.Trip.SelectedJourney.ReferencedAirfields.Contains(airfield)) {
                environment.Trip.SelectedJourney.ReferencedAirfields.RemoveAirfield(airfield);
            } else {
                environment.Trip.SelectedJourney.ReferencedAirfields.AddAirfield(airfield);
                GoBack();
            }
        }

        /// <summary>
        /// Same toggle pattern as the route item: removing keeps the screen, while adding pins and
        /// then leaves through GoBack.
        /// </summary>
        private void OnPinFavouritesActivate(Object sender, EventArgs e) {
            UserInterfaceHelpers.DismissPopovers();
            if (environment.Options.FavouriteAirfieldOptions.Airfields.Contains(airfield)) {
                environment.Options.FavouriteAirfieldOptions.Airfields.RemoveAirfield(airfield);
            }
            else {
                environment.Options.FavouriteAirfieldOptions.Airfields.AddAirfield(airfield);
                GoBack();
            }
        }

        /// <summary>
        /// Pops only when hosted in a NavigationController that is currently displaying this
        /// screen. If another screen has been pushed on top, or the parent is something else,
        /// nothing happens.
        /// </summary>
        private void GoBack() {
            NavigationController navigationController = Parent as NavigationController;
            if (navigationController != null && navigationController.DisplayingView == this) {
                navigationController.Pop();
            }
        }

        /// <summary>
        /// Whether the app with the given package name is installed on the device.
        /// </summary>
        public static bool IsPackageInstalled(string packageName, Android.Content.PM.PackageManager packageManager) {
            // GetPackageInfo throws NameNotFoundException for a package that is not installed;
            // that case becomes false, while any other exception propagates to the caller.
            try {
                packageManager.GetPackageInfo(packageName, Android.Content.PM.PackageInfoFlags.Activities);
                return true;
            }
            catch (Android.Content.PM.PackageManager.NameNotFoundException) {
                return false;
            }
        }

        private void OnFilteringButtonActivate(Object sender, EventArgs e) {
            // The filtering screen edits the same options object whose OptionsChanged event
            // refreshes this page while it is subscribed.
            UserInterfaceHelpers.PushOnStack(new PlateFilteringScreen(environment.Options.PlateFilteringOptions));
        }

        public override void OnAppearing() {
            base.OnAppearing();

            // Every handler attached here must be detached in OnDisappeared. A handler left
            // attached would keep regenerating the HTML of a hidden screen on each event.
            environment.PlanningServices.PlateDownloadManager.PlateAvailabilityChanged += OnDependentItemChanged;
            environment.PlateFileManager.DownloadedPlatesChanged += OnDependentItemChanged;

            environment.Options.PlateFilteringOptions.OptionsChanged += OnDependentItemChanged;
            environment.Licensing.LicensesChanged += OnDependentItemChanged;
            environment.TafMetarContainer.MetarCacheChanged += OnDependentItemChanged;
            environment.TafMetarContainer.TafCacheChanged += OnDependentItemChanged;

            environment.Options.PlanningOptions.OptionsChanged += OnDependentItemChanged;

            environment.AirfieldExtendedFeedbackManager.DataChanged += OnDependentItemChanged;
            environment.AirfieldFeedbackManager.DataChanged += OnDependentItemChanged;

            // Collects the ICAO entities of aerodromes found by FindWithin around this airfield's
            // position with radius 20. Aerodromes without an ICAO entity are skipped, so a list
            // with none of them is still passed on.
            List<IcaoEntity> temporaryAirfields = new List<IcaoEntity>();
            foreach (Aerodrome thisAirfield in environment.DataManager.WaypointManager.AerodromeManager.FindWithin(airfield.Position, 20)) {
                IcaoEntity icaoEntity = thisAirfield.IcaoEntity;
                if (icaoEntity != null) {
                    temporaryAirfields.Add(icaoEntity);
                }
            }
            environment.BulletinDownloadManager.SetTemporaryAirfields(temporaryAirfields);

            // If no FIR contains the position, SetTemporaryFirs is not called and whatever FIRs
            // were set before remain.
            IcaoEntity firIcaoEntity = environment.DataManager.AirspaceManager.GetFirFromPoint(airfield.Position);
            if (firIcaoEntity != null) {
                environment.BulletinDownloadManager.SetTemporaryFirs(new IcaoEntity[] { firIcaoEntity });
            }

            // Plate and extended feedback downloads are requested on every appearance, not only
            // the first.
            environment.PlanningServices.PlateDownloadManager.TriggerIndividualDownload(airfield);

            environment.AirfieldExtendedFeedbackDownloader.TriggerIndividualDownload(airfield, false);

            // Ticks every 30 seconds; OnUpdateTimerTick decides whether a refresh is actually due.
            updateTimer = new IndependentTimer(TimeSpan.FromSeconds(30), OnUpdateTimerTick);
            updateTimer.Start();

            // Scroll position is restored only if the screen reappears within a minute of closing.
            // For example, closed at 10:00:00 and reopened at 10:00:45 restores it; reopened at
            // 10:01:30 starts at the top.
            RefreshBrowser(false, (DateTime.UtcNow < lastClosed.AddMinutes(1)));
            // Set after the first refresh, so the flag only reads true once the page has been
            // loaded.
            isAppearing = true;
        }

        public override void OnDisappeared() {
            environment.PlanningServices.PlateDownloadManager.PlateAvailabilityChanged -= OnDependentItemChanged;
            environment.PlateFileManager.DownloadedPlatesChanged -= OnDependentItemChanged;

            environment.Options.PlateFilteringOptions.OptionsChanged -= OnDependentItemChanged;
            environment.Licensing.LicensesChanged -= OnDependentItemChanged;
            environment.TafMetarContainer.MetarCacheChanged -= OnDependentItemChanged;
            environment.TafMetarContainer.TafCacheChanged -= OnDependentItemChanged;

            environment.Options.PlanningOptions.OptionsChanged -= OnDependentItemChanged;

            environment.AirfieldExtendedFeedbackManager.DataChanged -= OnDependentItemChanged;
            environment.AirfieldFeedbackManager.DataChanged -= OnDependentItemChanged;

            // OnAppearing must have run before this, since updateTimer is only created there.
            updateTimer.Stop();

            // Recorded for the one-minute scroll restore check in the next OnAppearing.
            lastClosed = DateTime.UtcNow;
            isAppearing = false;

            base.OnDisappeared();
        }

        private void OnUpdateTimerTick(Object sender, EventArgs e) {
            // With ticks every 30 seconds, a refresh at 0:00 followed by an event-driven refresh
            // at 3:00 moves the next timed refresh to the first tick at or after 8:00.
            if (DateTime.UtcNow >= lastRefreshed.AddMinutes(5)) {
                RefreshBrowser(true, true);
            }
        }

        private void OnDependentItemChanged(Object sender, EventArgs e) {
            // Every subscribed event rebuilds the whole page and keeps the reader's scroll
            // position.
            RefreshBrowser(true, true);
        }

        /// <summary>
        /// Commands not listed here are ignored; only "launchPlate2" is forwarded to the base
        /// controller.
        /// </summary>
        protected override void OnWebViewCommand(string command, string parameters, PointF point) {
            switch (command) {
                case "findGermanTextualInformation":
                    FindGermanTextualInformation(environment, parameters, point, this);
                    break;

                case "showLocation":
                    environment.HighlightingService.RequestHighlight(airfield, new PositionGeometry(airfield.Position));
                    break;

                case "aerialPhotography":
                    // Coordinates are formatted with six decimals in invariant culture, so a
                    // latitude of 51.5 becomes 51.500000 with a dot even on locales that use a
                    // comma.
                    string url = "http://maps.google.com/?t=k&z=17&ll=" + airfield.Position.LatitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture) +
                        "," + airfield.Position.LongitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture);
                    UserInterfaceServices.Instance.OpenUrl(url);
                    break;

                case "aerialPhotography3D":
                    AerialPhotography3D(point);
                    break;

                case "sendFeedback":
                    SendFeedback();
                    break;

                case "pilotNotes":
                    PilotNotes();
                    break;

                case "approachInformation":
                    ApproachInformation();
                    break;

                case "adminInformation":
                    AdminInformation();
                    break;

                case "feesFuelFacilities":
                    FeesFuelFacilities();
                    break;

                case "metar":
                    Metar();
                    break;

                case "taf":
                    Taf();
                    break;

                case "notam":
                    Notam();
                    break;

                case "launchPlate2":
                    base.OnWebViewCommand(command, parameters, point);
                    break;

                case "skyDemonPlate":
                    SkyDemonPlate();
                    break;

                case "showUserDocument": {
                        // The parameter is treated as a file name under the user documents folder.
                        PlateWebViewController.LaunchPdf(Path.Combine(StorageServices.Instance.DocumentsPath, parameters));
                    }
                    break;

                case "deleteUserDocument": {
                        FileSystem.DeleteFile(Path.Combine(StorageServices.Instance.DocumentsPath, parameters));
                        // Refreshes explicitly so the deleted document drops out of the page.
                        RefreshBrowser(true, true);
                    }
                    break;

                case "showInstrumentPlates":
                    InstrumentPlates();
                    break;

                case "deletePlate": {
                        // The parameter must be an integer product code; non-numeric text throws
                        // from Int32.Parse. An unknown code finds no plate and nothing is deleted.
                        int productCode = Int32.Parse(parameters, CultureInfo.InvariantCulture);
                        AirfieldPlate plate = environment.PlanningServices.PlateDownloadManager.FindPlate(productCode);
                        if (plate != null) {
                            environment.PlateFileManager.DeletePlateFile(plate);
                        }
                    }
                    break;

                case "sendFrequency": {
                        string friendlyName;
						// A map highlight is only requested when the parameters parse to a radio
						// service.
						RadioService radioService = PilotLogHtmlOutput.ParseRadioServiceFromParameters(parameters, out friendlyName);
                        if (radioService != null) {
                            environment.HighlightingService.RequestHighlight(radioService);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds KML for a 3D view of the airfield and opens it from a temporary file, anchored to
        /// the tapped point in the web view.
        /// </summary>
        private void AerialPhotography3D(PointF point) {
            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedAerialPhotography3D);

            // Generate the KML.
            string kmlText = AirfieldHtmlOutput.Generate3DViewKml(Airfield, environment.DataManager);

            AirfieldHtmlOutput.LaunchTemporaryKmlFile(kmlText, WebView, point);
        }

        private void InstrumentPlates() {
            // The phase is Unspecified unless a GPS device is open. With one open, it is Approach
            // while flying and Departure otherwise, and AirfieldDocumentsScreen receives that
            // value.
            FlightPhase flightPhase = FlightPhase.Unspecified;
            if (environment.InFlightServices.GpsServices.IsDeviceOpen) {
                if (environment.InFlightServices.SituationService.Situation == FlightSituation.Flying) {
                    flightPhase = FlightPhase.Approach;
                } else {
                    flightPhase = FlightPhase.Departure;
                }
            }

            AirfieldDocumentsScreen screen = new AirfieldDocumentsScreen(this, environment, airfield, flightPhase);
            PushScreen(screen);
        }

        private void Metar() {
            Garvelix.Aviation.Weather.Metar metar = environment.TafMetarContainer.FindBestMetar(airfield, environment.DataManager.WaypointManager.AerodromeManager);
            // When no METAR is found, the command silently does nothing; Taf below behaves the
            // same.
            if (metar == null) {
                return;
            }

            TafMetarBulletinScreen screen = new TafMetarBulletinScreen(environment.DataManager, environment.Options.WeatherWarningOptions, metar);
            PushScreen(screen);
        }

        private void Taf() {
            Garvelix.Aviation.Weather.Taf taf = environment.TafMetarContainer.FindBestTaf(airfield, environment.DataManager.WaypointManager.AerodromeManager);
            if (taf == null) {
                return;
            }

            TafMetarBulletinScreen screen = new TafMetarBulletinScreen(environment.DataManager, environment.Options.WeatherWarningOptions, taf);
            PushScreen(screen);
        }

        private void Notam() {
            NotamBriefingScreen screen = new NotamBriefingScreen(environment, airfield);
            PushScreen(screen);
        }

        private void FeesFuelFacilities() {
            // Needs a connection: offline, the user gets a notice and no usage is recorded.
            if (!environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable) {
                UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNoInternetConnection);
                return;
            }

            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedFeesFuelFacilities);

            // The airfield is identified to the server by its position packed into a long. The lvt
            // argument is the integer value of the default liquid volume type.
            string url = InternetConnectivity.GetUrlForApi("AirfieldFeedbackUI/" + EarthPosition.ConvertToLong(airfield.Position).ToString(CultureInfo.InvariantCulture) + "?lvt=" + ((int)FormattingOptions.Default.LiquidVolumeType).ToString(CultureInfo.InvariantCulture));
            ServerPageBrowser screen = new ServerPageBrowser(environment, false, url);
            PushScreen(screen);
        }

        private void PilotNotes() {
            if (!environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable) {
                UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNoInternetConnection);
                return;
            }

            // Notes are marked read only after the connectivity check, so an offline tap leaves
            // them unread.
            environment.AirfieldExtendedFeedbackDownloader.NotifyClientSideNotesRead(airfield);

            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.PilotNotes);

            string url = InternetConnectivity.GetUrlForApi("PilotNotes/" + EarthPosition.ConvertToLong(airfield.Position).ToString(CultureInfo.InvariantCulture));
            ServerPageBrowser screen = new ServerPageBrowser(environment, true, url);
            // Unlike the fees page, which is pushed onto this screen's stack, pilot notes open
            // modally over this screen.
            UserInterfaceHelpers.LaunchModally(screen, this, true);
        }

        /// <summary>
        /// Static so feedback can be sent for any airfield without an AirfieldScreen; the modal is
        /// launched over the main screen, not over this page.
        /// </summary>
        public static void ShowSendFeedback(ApplicationEnvironment environment, Aerodrome airfield) {
            if (!environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable) {
                UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNoInternetConnection);
                return;
            }

            SendAirfieldFeedbackScreen screen = new SendAirfieldFeedbackScreen(airfield, environment);
            UserInterfaceHelpers.LaunchModally(screen, environment.Interface.MainScreen, true);
        }

        private void SendFeedback() {
            ShowSendFeedback(environment, airfield);
        }

        private void ApproachInformation() {
            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedApproachInformation);

            ApproachInformationScreen screen = new ApproachInformationScreen(environment, airfield);
            PushScreen(screen);
        }

        private void AdminInformation() {
            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedAdminInformation);

            AdminInformationScreen screen = new AdminInformationScreen(environment, airfield);
            PushScreen(screen);
        }

        private void SkyDemonPlate() {
            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedSkyDemonPlate);

            // The printer gets the airfield, data, feedback, options, device login and terrain
            // cache it needs to render the information sheet.
            AirfieldPrinter airfieldPrinter = new AirfieldPrinter(airfield, environment.DataManager, environment.AirfieldFeedbackManager, environment.Options, environment.Licensing.DeviceLogin, environment.TerrainTileDiskCache);

            // The print window is configured before ShowDialog and disposed by the using block
            // once the dialog closes.
            using (PrintCentreWindow printers = new PrintCentreWindow(environment, new MultiPrintDocument(new SkyDemonPrintDocument[] { airfieldPrinter }, true), "Airfield Information", PrintCentreMode.AdHoc)) {
                environment.Interface.ConfigurePrintCentre(printers);
                printers.ShowDialog();
            }
        }

        /// <summary>
        /// Passes the event's save and restore flags straight to RefreshBrowser.
        /// </summary>
        private void OnShouldRefreshBrowser(Object sender, HtmlRefreshEventArgs e) {
            RefreshBrowser(e.ShouldSaveScrollPosition, e.ShouldRestoreScrollPosition);
        }

        /// <summary>
        /// The timestamp is taken first, so the five-minute timer counts from when a refresh was
        /// requested.
        /// </summary>
        private void RefreshBrowser(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition) {
            lastRefreshed = DateTime.UtcNow;

            // Get the output
            HtmlParts parts = AirfieldHtmlOutput.GenerateDetailHtmlOutput(airfield, environment);
            // The page is drawn without a border before being wrapped into a full HTML document.
            parts.NoBorder = true;
            string html = HtmlOutput.CreateHtmlDocument(parts, false);

            // Send it to the webbrowser
            LoadHtmlString(html, shouldSaveScrollPosition, shouldRestoreScrollPosition);
        }

        /// <summary>
        /// Gets the target airfield.
        /// </summary>
        public Aerodrome Airfield {
            get {
                return airfield;
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. Search failures are caught inside and
        /// shown as messages only while the screen is visible.
        /// </summary>
        public static async void FindGermanTextualInformation(ApplicationEnvironment environment, string icao, PointF point, AirfieldScreen parentController) {
            Guid dfsProductCode = new Guid("EBE980F7-FAC0-4ADA-889B-4115EF2D4394");
            AirfieldPlateResults results = environment.PlanningServices.PlateDownloadManager.FindPlates(dfsProductCode);

            // Cached results are reused unless they are missing or their validity time is more
            // than a day old. For example, results valid until 30 hours ago trigger a new search.
            if (results == null || results.ValidityTime < DateTime.UtcNow.AddDays(-1)) { // This check on the validity time is a bit naughty, given that we don't know the service it's from, but we're trying to save unnecessary queries given the heavily nested structure of the data.
                // Go off and find the results.
                try {
                    await environment.PlanningServices.PlateDownloadManager.PerformSearchByProduct(dfsProductCode);
                } catch (Exception ex) {
                    // The screen may have disappeared during the await, so the error is shown only
                    // if it is still visible.
                    if (parentController.isAppearing) {
                        UserInterfaceServices.Instance.ShowMessage(ex.Message);
                    }
                    return;
                }
                // Results are read again after the search; if there are still none, the method
                // returns without telling the user.
                results = environment.PlanningServices.PlateDownloadManager.FindPlates(dfsProductCode);
                if (results == null) {
                    return;
                }
            }

            // Takes the first plate named exactly "Aerodromes"; if none exists, an error is shown
            // whether or not the screen is visible.
            AirfieldPlate documentGroup = (from p in results.Results where p.Name == "Aerodromes" select p).FirstOrDefault();
            if (documentGroup == null) {
                UserInterfaceServices.Instance.ShowErrorMessage("Failed to find Aerodromes document in product.");
                return;
            }

            // The plate opens at the tapped point only if the screen is still visible after any
            // search.
            if (parentController.isAppearing) {
                parentController.UserClickedPlate(documentGroup, false, point);
            }
        }
    }
}
