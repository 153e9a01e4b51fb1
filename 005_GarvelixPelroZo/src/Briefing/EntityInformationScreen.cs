/*
 * Builds and drives an HTML information screen for one map entity (airspace, waypoint, aerodrome,
 * airway, obstruction, wind or GAFOR item, other aircraft) inside a web view. GenerateHtmlParts
 * assembles the page as a stack of sections: key/value details, notes, NOTAM and AUP alterations,
 * then button strips whose links take the form ios:name(args). The base web view turns a tapped
 * link into a command string, and OnWebViewCommand routes it to the matching private action. Most
 * actions close the screen first and then act on the trip, the map or in-flight guidance through
 * the shared ApplicationEnvironment. Wind items also re-render the page whenever forecast data
 * changes while the screen is visible.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Shows one Entity, fixed at construction, and lets the user act on it; the buttons it renders
    /// depend on the entity's runtime type, the navigation state and the context it was opened
    /// from.
    /// </summary>
    class EntityInformationScreen : SimpleWebViewController
    {
        #region Private Fields

        /// <summary>
        /// Shared application services; every action and section generator reaches the trip,
        /// managers and UI through this.
        /// </summary>
        private ApplicationEnvironment environment;
        /// <summary>
        /// Cached from environment.DataManager in the constructor so the section builders can reach
        /// terrain, declination, AUP and NOTAM data directly.
        /// </summary>
        private DataManager dataManager;
        /// <summary>
        /// Where the screen was opened from; it hides the aerial photography button in the
        /// WhatsHereAerialPhotography context and adds a View on map button in the InFlightFind
        /// context.
        /// </summary>
        private EntityInformationContext context;

        #endregion

        #region Private Constants

        /// <summary>
        /// Page-specific CSS passed to HtmlParts alongside the embedded stylesheets; it styles the
        /// div.notes blocks written by AppendNotes.
        /// </summary>
        private static string entityInformationCss = @"
<style>
div.notes
{
	margin: 0.5em;
	line-height: 1.3em;
}
</style>
";

        #endregion

        #region Enums

        /// <summary>
        /// Selects which group of NOTAM fields AddNotamDetails writes: Main gives start, finish and
        /// schedule, and Supplementary gives vertical, horizontal, Q codes and reference.
        /// </summary>
        private enum NotamDetailsType
        {
            Main,
            Supplementary
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the entity and services and sets the window title from the entity's display name;
        /// nothing is rendered until OnAppearing runs.
        /// </summary>
        public EntityInformationScreen(Entity entity, ApplicationEnvironment environment, EntityInformationContext context)
        {
            this.Entity = entity;
            this.environment = environment;
            this.dataManager = environment.DataManager;
            this.context = context;

            this.Title = this.Entity.GetNameForDisplay();
        }

        #endregion

        #region Properties

        public Entity Entity { get; private set; }

        public PlanningScreen LaunchScreen { get; set; }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Routes web view commands to the private actions; each case name matches the href written
        /// by one of the Add* section builders. Unknown commands fall through and do nothing beyond
        /// the base handling.
        /// </summary>
        protected override void OnWebViewCommand(string command, string parameters, PointF point)
        {
            base.OnWebViewCommand(command, parameters, point);

            switch (command)
            {
                case "findDocument":
                    // The plate id was written with invariant formatting in
                    // AddAirspaceAlterations, so parsing with InvariantCulture reads the same
                    // digits back.
                    this.FindDocument(int.Parse(parameters, CultureInfo.InvariantCulture));
                    break;

                case "landHere":
                    this.LandHere();
                    break;

                case "doNotLandHere":
                    this.DoNotLandHere();
                    break;

                case "startNewRoute":
                    this.StartNewRoute();
                    break;

                case "appendToRoute":
                    this.AppendToRoute();
                    break;

                case "setAlternate":
                    this.SetAlternate();
                    break;

                case "insertInRoute":
                    this.InsertInRoute();
                    break;

                case "routeDirect":
                    this.RouteDirect();
                    break;

                case "editUserWaypoint":
                    this.EditUserWaypoint();
                    break;

                case "deleteUserWaypoint":
                    this.DeleteUserWaypoint();
                    break;

                case "aerialPhotography":
                    this.AerialPhotography();
                    break;

                case "measure":
                    this.Measure();
                    break;

                case "trackWaypoint":
                    this.TrackWaypoint();
                    break;

                case "trackRadial":
                    this.TrackRadial();
                    break;

                case "viewOnMap":
                    this.ViewOnMap();
                    break;

                case "airfieldInformation":
                    this.AirfieldInformation();
                    break;

                case "controlOtherAircraft":
                    // The parameter is parsed as an unsigned integer and always wrapped as a
                    // Simulated identifier before being handed on.
                    OtherAircraftIdentifier identifier = new OtherAircraftIdentifier(OtherAircraftIdentifierType.Simulated, uint.Parse(parameters, CultureInfo.InvariantCulture));
                    this.ControlOtherAircraft(identifier);
                    break;

                case "showWebsite":
                    this.ShowWebsite(parameters);
                    break;
            }
        }

        /// <summary>
        /// Closes the screen, then opens the URL passed as the command parameter;
        /// AddAirspaceAlterations builds that URL, including its ident query value.
        /// </summary>
        private void ShowWebsite(string parameters)
        {
            this.Close();
            UserInterfaceServices.Instance.OpenUrl(parameters);
        }

        private void ControlOtherAircraft(OtherAircraftIdentifier identifier)
        {
        }

        /// <summary>
        /// The cast holds because the airfieldInformation button is only emitted for Aerodrome
        /// entities in AddLocationDetailsAndTools.
        /// </summary>
        private void AirfieldInformation()
        {
            this.Close();

            Aerodrome aerodrome = (Aerodrome)this.Entity;
            this.environment.HighlightingService.RequestHighlight(aerodrome);
        }

        /// <summary>
        /// Highlights the entity together with a point geometry at its position. The viewOnMap
        /// button is only offered for waypoints, which this code treats as spot entities.
        /// </summary>
        private void ViewOnMap()
        {
            this.Close();

            SpotEntity entity = (SpotEntity)this.Entity;
            this.environment.HighlightingService.RequestHighlight(entity, new PositionGeometry(entity.Position));
        }

        private void TrackRadial()
        {
        }

        /// <summary>
        /// Hands the waypoint to the course guard as its tracking target; the button only exists in
        /// the navigation section, which is rendered only while navigating.
        /// </summary>
        private void TrackWaypoint()
        {
            this.Close();

            Waypoint waypoint = (Waypoint)this.Entity;
            this.environment.InFlightServices.CourseGuard.SetTrackingWaypoint(waypoint);
        }

        /// <summary>
        /// Converts the entity's world position into a local point using the main map's current
        /// projection, then starts a pending ruler at that point on the map's point-to-point
        /// overlay.
        /// </summary>
        private void Measure()
        {
            this.Close();

            SpotEntity waypoint = (SpotEntity)this.Entity;
            PortableProjection projection = this.environment.Interface.MainScreen.MapController.MapView.EffectiveProjection;
            MapRulerOverlay overlay = this.environment.Interface.MainScreen.MapController.PointToPointOverlay;
            PointF centre = projection.WorldToLocalPlatform(waypoint.Position);
            overlay.StartPendingRuler(centre, false);
        }

        /// <summary>
        /// Builds a map URL centred on the entity, with latitude and longitude formatted to six
        /// decimals in invariant culture; for example 51.5 becomes 51.500000, so the decimal
        /// separator is always a dot whatever the user's locale.
        /// </summary>
        private void AerialPhotography()
        {
            this.Close();

            SpotEntity waypoint = (SpotEntity)this.Entity;
            string url = "http://maps.google.com/?t=k&z=17&ll=" + waypoint.Position.LatitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture) + "," + waypoint.Position.LongitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture);
            UserInterfaceServices.Instance.OpenUrl(url);
        }

        /// <summary>
        /// Closes first, then asks for confirmation; the delete itself runs only in the Yes
        /// callback.
        /// </summary>
        private void DeleteUserWaypoint()
        {
            this.Close();
            UserWaypoint waypoint = (UserWaypoint)this.Entity;

            UserInterfaceServices.Instance.ShowYesNo(string.Format(LanguageStrings.NoticeConfirmDelete, waypoint.FriendlyNameAndIdentifier), delegate
            {
                UserWaypointManager manager = this.environment.DataManager.WaypointManager.UserWaypointManager;
                // The folder is looked up again at confirmation time; if the waypoint no longer
                // belongs to a folder, nothing is deleted.
                UserWaypointFile folder = manager.FindFolder(waypoint);
                if (folder != null)
                    WaypointsScreen2.DeleteWaypointsCore(manager, folder, new List<UserWaypoint> { waypoint });
            });
        }

        private void EditUserWaypoint()
        {
            // User will only have been able to invoke this when not navigating
            this.Close();

            UserWaypoint waypoint = (UserWaypoint)this.Entity;
            // Opens the standalone waypoint editor over the main screen for this user waypoint.
            Navigation.Instruments.WaypointEditor.ShowStandaloneEdit(this.environment, this.environment.Interface.MainScreen, waypoint);
        }

        /// <summary>
        /// Asks in-flight services to route the current trip directly to the waypoint; both the
        /// Take shortcut and the Route direct buttons lead here.
        /// </summary>
        private void RouteDirect()
        {
            this.Close();

            Waypoint waypoint = (Waypoint)this.Entity;
            this.environment.InFlightServices.RouteDirect(this.environment.Trip, waypoint);
        }

        /// <summary>
        /// Finds the leg of the selected journey that the waypoint lies on (tolerance 0) and
        /// inserts a new leg through the waypoint at that leg's index. If no leg contains the
        /// position, nothing changes.
        /// </summary>
        private void InsertInRoute()
        {
            this.Close();

            Waypoint waypoint = (Waypoint)this.Entity;
            RhumbLineLeg leg = CourseGuard.GetNavigatingLeg(this.environment.Trip.SelectedJourney.Legs, waypoint.Position, 0);
            if (leg != null)
            {
                int index = this.environment.Trip.SelectedJourney.Legs.IndexOf(leg);
                this.environment.Trip.SelectedJourney.Legs.Insert(index, new RhumbLineLeg(new Turningpoint(waypoint), leg));
            }
        }

        /// <summary>
        /// Replaces any existing alternate with a single rhumb-line leg to this waypoint; the
        /// button is offered only for aerodromes when not navigating and the journey has legs.
        /// </summary>
        private void SetAlternate()
        {
            this.Close();
            this.environment.Trip.SelectedJourney.Alternate = new RhumbLineLeg(new Turningpoint((Waypoint)this.Entity));
        }

        /// <summary>
        /// Extends the selected journey to the waypoint using the user's planning warning
        /// thresholds; the button appears only once the journey start has a known position.
        /// </summary>
        private void AppendToRoute()
        {
            this.Close();
            RouteCreationServices.ExtendRoute(this.environment.Trip.SelectedJourney, this.environment.DataManager, (Waypoint)this.Entity, this.environment.Options.PlanningWarningThresholdOptions, true);
        }

        /// <summary>
        /// Resets the document through StartAgain before setting the start, so the position lands
        /// on the fresh journey rather than the old one.
        /// </summary>
        private void StartNewRoute()
        {
            this.Close();
            this.environment.DocumentManagement.StartAgain();
            this.environment.Trip.SelectedJourney.Start.SetPosition((Waypoint)this.Entity);
        }

        /// <summary>
        /// Splits the trip into two journeys at the turning point matching this waypoint, but only
        /// if that turning point exists and the journey allows a split there.
        /// </summary>
        private void LandHere()
        {
            this.Close();
            Turningpoint turningpoint = GetTurningpointFromWaypoint(this.environment.Trip.SelectedJourney, (Waypoint)this.Entity);
            if (turningpoint != null && turningpoint.Journey.CanSplitAtTurningpoint(turningpoint))
            {
                turningpoint.Journey.Trip.SplitJourney(turningpoint);
            }
        }

        /// <summary>
        /// The reverse of LandHere: joins the journeys meeting at the matching turning point when
        /// Journey.CanJoinAtTurningpoint permits it.
        /// </summary>
        private void DoNotLandHere()
        {
            this.Close();
            Turningpoint turningpoint = GetTurningpointFromWaypoint(this.environment.Trip.SelectedJourney, (Waypoint)this.Entity);
            if (turningpoint != null && Journey.CanJoinAtTurningpoint(turningpoint))
            {
                turningpoint.Journey.Trip.JoinJourneys(turningpoint);
            }
        }

        /// <summary>
        /// Shows a document (SUP) by plate id in three stages: find the plate record, searching for
        /// it if it is unknown; make sure the PDF is on disk, downloading it if needed; then launch
        /// it. Any failed stage ends the method after at most a message.
        /// </summary>
        private async void FindDocument(int plateId)
        {
            this.Close();

            AirfieldPlate existingPlate = this.environment.PlanningServices.PlateDownloadManager.FindPlate(plateId);
            if (existingPlate == null)
            {
                // An unknown plate is searched for by the country of the FIR that contains the
                // airspace's centre; without a FIR there is nothing to search, so the method
                // quietly returns.
                IcaoEntity fir = this.FindFirFromAirspace((AirspaceEntity)this.Entity);
                if (fir == null)
                    return;

                try
                {
                    // The first two characters of the FIR identifier are used as the country code
                    // for the search.
                    await this.environment.PlanningServices.PlateDownloadManager.PerformSearchByCountry(new IcaoCountry(string.Empty, fir.Identifier.Substring(0, 2)), true);

                    if (fir.Identifier.Substring(0, 2) == "ED") // Germany
                        await this.environment.PlanningServices.PlateDownloadManager.PerformSearchByProduct(new Guid("ebe980f7-fac0-4ada-889b-4115ef2d4394"));
                }
                catch (Exception ex)
                {
                    UserInterfaceServices.Instance.ShowMessage(ex.Message);
                    return;
                }

                // The lookup is repeated after the search; if the plate is still unknown, the
                // method returns without a message.
                existingPlate = this.environment.PlanningServices.PlateDownloadManager.FindPlate(plateId);
                if (existingPlate == null)
                    return;
            }

            // The plate file manager maps the plate to a local path. The file is downloaded only
            // when it is not yet on disk, so a second tap opens the cached copy.
            string platePath = this.environment.PlateFileManager.GetPlateFile(existingPlate);
            if (!File.Exists(platePath))
            {
                try
                {
                    PlateDownloadQuery downloader = new PlateDownloadQuery(existingPlate);
                    await downloader.ExecuteAsync(this.environment.InternetConnectivity, true);
                    // The download goes to a temporary file first and is then saved into the plate
                    // store, which makes platePath valid for ShowPdf.
                    this.environment.PlateFileManager.SavePlateFile(existingPlate, downloader.TempFile);
                }
                catch (HttpStatusCodeException)
                {
                    UserInterfaceServices.Instance.ShowMessage("Your subscription does not include the requested document.");
                    return;
                }
                catch (Exception ex)
                {
                    UserInterfaceServices.Instance.ShowMessage("Failed to download SUP: " + ex.Message);
                    return;
                }
            }

            this.ShowPdf(platePath, existingPlate.Name);
        }

        /// <summary>
        /// Only the path is passed to the PDF launcher.
        /// </summary>
        private void ShowPdf(string pdfPath, string title)
        {
            PlateWebViewController.LaunchPdf(pdfPath);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Subscribes to forecast changes before the first render, so wind items redraw when new
        /// data arrives. OnDisappearing removes the handler under the same condition, and because
        /// Entity is only set in the constructor the two checks always agree.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();

            if (this.Entity is WindDrawnItem)
                this.environment.AtmosphericModelManager.ForecastDataChanged += this.OnDependentItemChanged;

            this.PopulateHtml();
        }

        public override void OnDisappearing()
        {
            if (this.Entity is WindDrawnItem)
                this.environment.AtmosphericModelManager.ForecastDataChanged -= this.OnDependentItemChanged;

            base.OnDisappearing();
        }

        /// <summary>
        /// Any forecast change rebuilds the whole page rather than patching it.
        /// </summary>
        private void OnDependentItemChanged(object sender, ForecastDataEventArgs e)
        {
            this.PopulateHtml();
        }

        /// <summary>
        /// Regenerates the page from the current entity and environment state and loads it into the
        /// web view.
        /// </summary>
        private void PopulateHtml()
        {
            string html = HtmlOutput.CreateHtmlDocument(this.GenerateHtmlParts(), false);
            this.LoadHtmlString(html, true, true);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the body in a fixed order: details, notes, supplementary details, airspace
        /// alterations, navigation and routing tools, other-aircraft controls, user-waypoint tools,
        /// then location details. Each section is added only when it applies to the entity's
        /// runtime type and has content, so one entity can produce several sections.
        /// </summary>
        private HtmlParts GenerateHtmlParts()
        {
            StringBuilder html = new StringBuilder();

            html.AppendLine("<div class=\"sections\">");

            // Main text
            HtmlKeyValueStrip mainTextKv = GenerateEntityDetails(this.Entity, this.environment.DataManager, this.environment.GaforForecastManager, this.environment.AtmosphericModelManager);
            // An empty strip is skipped so the page carries no blank key/value block.
            if (mainTextKv != null && mainTextKv.Entries.Count != 0)
            {
                html.AppendLine(mainTextKv.GenerateHtml());
            }

            // Notes/warnings
            string notes = GenerateEntityNotes(this.Entity, this.environment);
            if (!string.IsNullOrEmpty(notes))
            {
                AppendNotes(html, notes);
            }

            // Supplementary text
            mainTextKv = this.GenerateSupplementaryDetails(this.Entity, this.environment);
            if (mainTextKv != null && mainTextKv.Entries.Count != 0)
            {
                html.AppendLine(mainTextKv.GenerateHtml());
            }

            // Airspace alterations
            AirspaceEntity airspace = this.Entity as AirspaceEntity;
            if (airspace != null)
            {
                this.AddAirspaceAlterations(html, airspace);
            }

            // Routing
            Waypoint waypoint = this.Entity as Waypoint;
            if (waypoint != null)
            {
                // Navigation tools come before routing tools and appear only while navigation is
                // active.
                if (this.environment.InFlightServices.NavigationData.Navigating)
                {
                    this.AddNavigationTools(html, waypoint, this.environment);
                }

                this.AddRoutingTools(html, waypoint, this.environment);
            }

            // Other aircraft tools
            OtherAircraftEntity otherAircraftEntity = this.Entity as OtherAircraftEntity;
            // The simulator check uses the primary GPS device's runtime type, so these controls
            // are added only for aircraft while a GpsSimulator is supplying position.
            if (otherAircraftEntity != null && this.environment.InFlightServices.GpsServices.PrimaryDevice is GpsSimulator)
            {
                this.AddOtherAircraftControls(html, otherAircraftEntity.Aircraft.UniqueIdentifier, this.environment);
            }

            // User waypoint tools
            UserWaypoint userWaypoint = this.Entity as UserWaypoint;
            if (userWaypoint != null)
            {
                UserWaypointManager userWaypointManager = this.environment.DataManager.WaypointManager.UserWaypointManager;
                UserWaypointFile folder = userWaypointManager.FindFolder(userWaypoint);
                // Tools are offered only for user waypoints stored in a folder; DeleteUserWaypoint
                // relies on the same folder lookup.
                if (folder != null)
                    this.AddUserWaypointTools(html, userWaypoint, this.environment);
            }

            // Location details and tools
            SpotEntity spotEntity = this.Entity as SpotEntity;
            if (spotEntity != null && ShouldShowLocationDetails(spotEntity))
            {
                this.AddLocationDetailsAndTools(html, spotEntity, this.environment);
            }

            html.AppendLine("</div>"); // sections

            // The page title comes from the Title set in the constructor, and the three shared
            // stylesheets are referenced by name alongside the inline CSS.
            HtmlParts parts = new HtmlParts(this.Title, entityInformationCss, html.ToString());
            parts.EmbeddedStylesheets = new string[] { "general.css", "pilotlog.css", "buttons.css" };
            return parts;
        }

        /// <summary>
        /// Instrument approach fans get no location section; every other spot entity does.
        /// </summary>
        private static bool ShouldShowLocationDetails(SpotEntity entity)
        {
            if (entity is InstrumentApproachFan)
                return false;

            return true;
        }

        /// <summary>
        /// Writes a Location key/value strip and then a horizontal button strip. Elevation comes
        /// from the first source that applies: aerodrome elevation, then pass elevation, then
        /// terrain lookups.
        /// </summary>
        private void AddLocationDetailsAndTools(StringBuilder html, SpotEntity entity, ApplicationEnvironment environment)
        {
            // Horizontal key/value stuff
            HtmlKeyValueStrip kv;

            // Location details
            kv = new HtmlKeyValueStrip(HtmlKeyValueStripStyle.Horizontal);
            Aerodrome aerodrome = entity as Aerodrome;
            MountainPass pass = entity as MountainPass;
            if (aerodrome != null && aerodrome.HasElevation)
            {
                // Recorded aerodrome elevation is used only when HasElevation is set; an aerodrome
                // without it falls through to the terrain branch below.
                kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelAirfieldElevation, FormattingOptions.Default.FormatVerticalDistance(aerodrome.Elevation)));
            }
            else if (pass != null)
            {
                kv.Entries.Add(new HtmlKeyValue("Pass Elevation", FormattingOptions.Default.FormatVerticalDistance(pass.ElevationFeet)));
            }
            else
            {
                // Elevation
                double maxElevation = this.dataManager.TerrainElevation.GetMaximumElevationFeet(entity.Position);
                if (!double.IsNaN(maxElevation))
                    kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelMaxElevation, FormattingOptions.Default.FormatVerticalDistance(Math.Ceiling(maxElevation))));

                // The SRTM3 value is the elevation at the exact point, shown as it is. Either
                // value is skipped when the lookup returns NaN.
                double minElevation = this.dataManager.TerrainElevation.Srtm3.GetElevationFeet(entity.Position);
                if (!double.IsNaN(minElevation))
                    kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelPreciseElevation, FormattingOptions.Default.FormatVerticalDistance(minElevation)));
            }

            // Magnetic variation (if the position is not an NDB - they're required for NDBs)
            RadioAid radioAid = entity as RadioAid;
            // Declination is computed only when the entity is not a radio aid, or is a radio aid
            // whose declination source is not Specified.
            if (radioAid == null || radioAid.MagneticDeclinationSource != MagneticDeclinationSource.Specified)
            {
                // Declination is evaluated for the current UTC time at zero altitude; the out
                // warning is not used here.
                double decl = this.dataManager.MagneticDeclination.CalculateDeclination(DateTime.UtcNow, (float)entity.Position.LatitudeInDegrees, (float)entity.Position.LongitudeInDegrees, 0, out MagneticDeclinationWarning warning);
                if (!double.IsNaN(decl))
                    kv.Entries.Add(new HtmlKeyValue("Mag Dec.", Math.Abs(decl).ToString("f1") + (decl < 0 ? "W" : "E")));
            }

            // Add location info if we have something
            if (kv.Entries.Count != 0)
            {
                html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.LabelLocation) + "</div>");
                html.AppendLine(kv.GenerateHtml());
            }

            // Horizontal button stuff
            html.AppendLine("<div class=\"horizontalbuttonstrip\">");

            if (this.context != EntityInformationContext.WhatsHereAerialPhotography)
            {
                // Aerial photography
                html.AppendLine("<a class=\"button\" href=\"ios:aerialPhotography()\">" + HtmlOutput.HtmlEncode(LanguageStrings.ButtonAerialPhotography) + "</a>");
            }

            // Measure
            html.AppendLine("<a class=\"button\" href=\"ios:measure()\">" + HtmlOutput.HtmlEncode(LanguageStrings.ButtonMeasureFromHere) + "</a>");

            // Airfield information
            if (entity is Aerodrome)
            {
                html.AppendLine("<a class=\"button\" href=\"ios:airfieldInformation()\">" + HtmlOutput.HtmlEncode(LanguageStrings.OptionAirfieldInformation) + "</a>");
            }

            html.AppendLine("</div>");
        }

        /// <summary>
        /// Writes the User Waypoints section. Delete is always offered, and Edit only when not
        /// navigating.
        /// </summary>
        private void AddUserWaypointTools(StringBuilder html, UserWaypoint userWaypoint, ApplicationEnvironment environment)
        {
            // User waypoint
            html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.WindowUserWaypoints) + "</div>");

            // Horizontal button stuff
            html.AppendLine("<div class=\"horizontalbuttonstrip\">");

            // Edit
            // We can't edit whilst navigating because of SQLite locking issues
            if (!environment.InFlightServices.NavigationData.Navigating)
            {
                html.AppendLine("<a class=\"button\" href=\"ios:editUserWaypoint()\">" + HtmlOutput.HtmlEncode(LanguageStrings.ButtonEdit) + "</a>");
            }

            // Delete
            html.AppendLine("<a class=\"button\" href=\"ios:deleteUserWaypoint()\">" + HtmlOutput.HtmlEncode(LanguageStrings.ButtonDelete) + "</a>");

            html.AppendLine("</div>");
        }

        /// <summary>
        /// Matches by exact position equality rather than identity, and keeps scanning so the last
        /// matching turning point in AllTurningpoints wins. Returns null when none match.
        /// </summary>
        private static Turningpoint GetTurningpointFromWaypoint(Journey journey, Waypoint waypoint)
        {
            Turningpoint theTurningPoint = null;
            foreach (Turningpoint turningpoint in journey.AllTurningpoints)
            {
                if (turningpoint.Position == waypoint.Position)
                {
                    theTurningPoint = turningpoint;
                }
            }
            return theTurningPoint;
        }

        private void AddOtherAircraftControls(StringBuilder html, OtherAircraftIdentifier identifier, ApplicationEnvironment environment)
        {
        }

        /// <summary>
        /// Writes the navigation button strip. Both the first button's labels issue the same
        /// routeDirect command; only the text differs.
        /// </summary>
        private void AddNavigationTools(StringBuilder html, Waypoint waypoint, ApplicationEnvironment environment)
        {
            html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.HeadingNavigation) + "</div>");

            // Horizontal button stuff
            html.AppendLine("<div class=\"horizontalbuttonstrip\">");

            // Route direct / shortcut
            if (NavigationServices.CanTakeShortcut(environment.InFlightServices.CourseGuard, waypoint.Position) || NavigationServices.CanDivertBy(environment.DataManager, environment.InFlightServices.CourseGuard, waypoint.Position))
            {
                html.AppendLine("<a class=\"button\" href=\"ios:routeDirect()\">" + HtmlOutput.HtmlEncode(LanguageStrings.ButtonTakeShortcut) + "</a>");
            }
            else
            {
                html.AppendLine("<a class=\"button\" href=\"ios:routeDirect()\">" + HtmlOutput.HtmlEncode(LanguageStrings.MenuRouteDirect) + "</a>");
            }

            // Track waypoint
            html.AppendLine("<a class=\"button\" href=\"ios:trackWaypoint()\">" + HtmlOutput.HtmlEncode(LanguageStrings.ButtonTrackWaypoint) + "</a>");

            // I know it's in the middle, but having this be position 3 really helps to decrease misclicks
            if (this.context == EntityInformationContext.InFlightFind)
            {
                // Find on map
                html.AppendLine("<a class=\"button\" href=\"ios:viewOnMap()\">" + HtmlOutput.HtmlEncode(LanguageStrings.ButtonViewOnMap) + "</a>");
            }

            html.AppendLine("</div>");
        }

        /// <summary>
        /// Collects buttons in a local builder and appends it to mainHtml only if at least one
        /// button was added, so an empty Routing title and strip are never written.
        /// </summary>
        private void AddRoutingTools(StringBuilder mainHtml, Waypoint waypoint, ApplicationEnvironment environment)
        {
            StringBuilder html = new StringBuilder();
            html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.ButtonRouting) + "</div>");

            // Horizontal button stuff
            html.AppendLine("<div class=\"horizontalbuttonstrip\">");

            // Measured after the title and strip opener, so this length changes only when a button
            // is appended.
            int initialLength = html.Length;

            // Land here/do not land here
            var turningpoint = GetTurningpointFromWaypoint(environment.Trip.SelectedJourney, waypoint);
            if (turningpoint != null)
            {
                // Resolves the turning point's position back to a waypoint; Land here is offered
                // only when it resolves to an aerodrome or user waypoint and the journey can split
                // there.
                Waypoint resolved = environment.DataManager.WaypointManager.ResolveOrFindCloseWaypoint(turningpoint.Position);
                if ((resolved is Aerodrome || resolved is UserWaypoint) && turningpoint.Journey.CanSplitAtTurningpoint(turningpoint))
                    html.AppendLine("<a class=\"button\" href=\"ios:landHere()\">" + HtmlOutput.HtmlEncode(LanguageStrings.MenuLandHere) + "</a>");
                if (Journey.CanJoinAtTurningpoint(turningpoint))
                    html.AppendLine("<a class=\"button\" href=\"ios:doNotLandHere()\">" + HtmlOutput.HtmlEncode(LanguageStrings.MenuDoNotLandHere) + "</a>");
            }

            // Start new route
            if (!environment.InFlightServices.NavigationData.Navigating)
            {
                html.AppendLine("<a class=\"button\" href=\"ios:startNewRoute()\">" + HtmlOutput.HtmlEncode(LanguageStrings.MenuStartNewRoute) + "</a>");
            }

            // Append to route
            if (environment.Trip.SelectedJourney.Start.Position != EarthPosition.Unknown)
            {
                html.AppendLine("<a class=\"button\" href=\"ios:appendToRoute()\">" + HtmlOutput.HtmlEncode(LanguageStrings.MenuAppendToRoute) + "</a>");
            }

            // Set alternate
            if (!environment.InFlightServices.NavigationData.Navigating && environment.Trip.SelectedJourney.Legs.Count != 0 && waypoint is Aerodrome)
            {
                html.AppendLine("<a class=\"button\" href=\"ios:setAlternate()\">" + HtmlOutput.HtmlEncode(LanguageStrings.MenuSetAlternate) + "</a>");
            }

            // Insert in route
            if (CourseGuard.GetNavigatingLeg(environment.Trip.SelectedJourney.Legs, waypoint.Position, 0) != null && turningpoint == null)
            {
                html.AppendLine("<a class=\"button\" href=\"ios:insertInRoute()\">" + HtmlOutput.HtmlEncode(LanguageStrings.MenuInsertInRoute) + "</a>");
            }

            // Did we actually add anything? If not, don't show the buttons
            if (html.Length == initialLength)
                return;

            html.AppendLine("</div>");

            mainHtml.Append(html.ToString());
        }

        /// <summary>
        /// Adds everything that changes or explains an airspace's status: a website button, notices
        /// for NOTAM, TFR or document-based airspace, each NOTAM and AUP alteration, and warnings
        /// when NOTAM or AUP data is missing or stale.
        /// </summary>
        private void AddAirspaceAlterations(StringBuilder html, AirspaceEntity airspace)
        {
            // Phone Action
            if (AirspaceEntity.IsPhoneNumberWebsite(airspace.PhoneContact, out string buttonText, out string url))
            {
                // This one known status URL is swapped for the current API address before the
                // ident is added.
                if (url == "http://data.flightplanner.example/status.aspx?what=airspace")
                    url = InternetConnectivity.GetUrlForApi("Information?what=airspace");

                // The ident is appended as an extra query parameter, so the URL is expected to
                // already contain a query string.
                url += "&ident=" + airspace.Identifier;

                html.AppendLine("<div class=\"verticalbuttonstrip\"><a class=\"button\" href=\"ios:showWebsite(" + url + ")\">" + HtmlOutput.HtmlEncode(buttonText) + "</a></div>");
            }

            // TFR establishment
            NotamExplicitAirspace notamExplicitAirspace = airspace as NotamExplicitAirspace;
            if (notamExplicitAirspace != null)
            {
                string details = string.Format(LanguageStrings.NoticeAirspaceEstablishedByNotamWithTimes, notamExplicitAirspace.Notam.GetFriendlyEffective());
                html.AppendLine("<div class=\"panel infopanel\">" + HtmlOutput.HtmlEncode(details) + "</div>");
                AppendNotes(html, Notam.FixNewlines(notamExplicitAirspace.Notam.ItemE));
            }

            DynamicDataAirspace dynamicAirspace = airspace as DynamicDataAirspace;
            if (dynamicAirspace != null)
            {
                // The TFR cast is taken up front; plate data is checked first, so the TFR notice
                // appears only when the data is not plate data.
                TfrDynamicData tfr = dynamicAirspace.Data as TfrDynamicData;

                if (dynamicAirspace.Data is PlateDynamicData)
                {
                    string details = string.Format(LanguageStrings.NoticeAirspaceEstablishedByDocumentWithTimes, dynamicAirspace.Data.GetFriendlyEffective());
                    html.AppendLine("<div class=\"panel infopanel\">" + HtmlOutput.HtmlEncode(details) + "</div>");
                }
                else if (tfr != null)
                {
                    string details = "This airspace is established by TFR " + tfr.NotamId + ", with validity times " + dynamicAirspace.Data.GetFriendlyEffective() + ".";
                    html.AppendLine("<div class=\"panel infopanel\">" + HtmlOutput.HtmlEncode(details) + "</div>");
                }

                // Plate-backed airspace also gets a Find SUP button whose findDocument argument is
                // the plate id, formatted in invariant culture for OnWebViewCommand to parse.
                if (dynamicAirspace.Data is PlateDynamicData)
                {
                    PlateDynamicData pdata = (PlateDynamicData)dynamicAirspace.Data;
                    html.Append("<div class=\"verticalbuttonstrip\"><a class=\"button\" " +
                        "href=\"ios:findDocument(" + pdata.PlateId.ToString(CultureInfo.InvariantCulture) + ")\">" +
                        "<div class=\"textcontainer\">Find SUP</div></a></div>");
                }
            }

            // NOTAM establishment
            AirspaceAlterations alterations = this.dataManager.AirspaceAlterationsManager.FindAlterations(airspace, true, this.dataManager.NotamManager.MappingOptions);

            int notamCount = 0;
            foreach (Notam notam in (alterations == null) ? new List<Notam>() : alterations.Notams)
            {
                this.AddNotamAlteration(html, airspace, notam);
                notamCount++;
            }

            // If one currently active or has additional changes
            if (airspace.Active == AirspaceActive.Dynamic || notamCount != 0)
            {
                // No NOTAMs downloaded or expired - and does this airspace have a corresponding down?
                IcaoEntity icaoEntity = this.FindFirFromAirspace(airspace);
                DiskFirBriefing fir = (icaoEntity != null) ? this.dataManager.NotamManager.GetPackageForFir(icaoEntity) : null;
                AirspaceEntity firAirspace = (icaoEntity != null) ? this.dataManager.AirspaceManager.GetFlightInformationRegion(icaoEntity) : null;
                // A FIR with no downloaded briefing gets a missing-data warning, named after the
                // FIR airspace when it is known and by ICAO identifier otherwise.
                if (icaoEntity != null && fir == null)
                {
                    string notice = string.Format(LanguageStrings.NoticeNOTAMDownloadNotPresentTemporary, (firAirspace != null) ? firAirspace.Name : icaoEntity.Identifier);
                    html.AppendLine("<div class=\"panel warningpanel\">" + HtmlOutput.HtmlEncode(notice) + "</div>");
                }
                else if (fir != null)
                {
                    // The FIR briefing will return DateTime.Min if there are no NOTAMs at all in it - that's OK
                    if (fir.ValidAt < DateTime.UtcNow.AddHours(-2))
                    {
                        TimeSpan offset = DateTime.UtcNow - fir.ValidAt;
                        string notice = string.Format(LanguageStrings.NoticeNOTAMDownloadNotSupportedTemporaryOld, (firAirspace != null) ? firAirspace.Name : icaoEntity.Identifier, FormattingOptions.Default.FormatTimeSpan(offset));
                        html.AppendLine("<div class=\"panel warningpanel\">" + HtmlOutput.HtmlEncode(notice) + "</div>");
                    }
                }
            }

            int aupCount = 0;
            foreach (AupAirspaceChange aupChange in (alterations == null) ? new List<AupAirspaceChange>() : alterations.AupChanges)
            {
                this.AddAupAlteration(html, airspace, aupChange);
                aupCount++;
            }

            // If one currently active or has additional changes
            if (airspace.Active == AirspaceActive.ByAup || aupCount != 0)
            {
                // If it's not active but we've got other AUPs listed - just say what this says
                if (airspace.Active == AirspaceActive.ByAup && aupCount == 0 && this.DoWeHaveAups())
                {
                    string notice = "There are no known AUP activations of this airspace.";
                    html.AppendLine("<div class=\"panel infopanel\">" + HtmlOutput.HtmlEncode(notice) + "</div>");
                }

                // Possible too old
                if (this.dataManager.AupManager.CurrentAup != null)
                {
                    // AUP data is treated as stale after 30 minutes, and the notice states by how
                    // much.
                    if (this.dataManager.AupManager.ValidTime < DateTime.UtcNow.AddMinutes(-30))
                    {
                        TimeSpan offset = DateTime.UtcNow - this.dataManager.AupManager.ValidTime;
                        string notice = "AUP data is out of date by " + FormattingOptions.Default.FormatTimeSpan(offset);
                        html.AppendLine("<div class=\"panel warningpanel\">" + HtmlOutput.HtmlEncode(notice) + "</div>");
                    }
                }
            }
        }

        /// <summary>
        /// True only when an AUP is loaded and it lists at least one change.
        /// </summary>
        private bool DoWeHaveAups()
        {
            return this.dataManager.AupManager.CurrentAup != null && this.dataManager.AupManager.CurrentAup.Changes.Count() != 0;
        }

        /// <summary>
        /// Writes one vertical strip per AUP change with its effective time and its bottom-to-top
        /// band.
        /// </summary>
        private void AddAupAlteration(StringBuilder html, AirspaceEntity airspace, AupAirspaceChange aupChange)
        {
            html.AppendLine("<div class=\"sectiontitle\">Activated by AUP</div>");

            HtmlKeyValueStrip kv = new HtmlKeyValueStrip(HtmlKeyValueStripStyle.Vertical);
            kv.Entries.Add(new HtmlKeyValue("Effective", aupChange.GetFriendlyEffective()));
            kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelVertical, aupChange.Bottom.ToPlainString() + " - " + aupChange.Top.ToPlainString()));
            html.AppendLine(kv.GenerateHtml());
        }

        /// <summary>
        /// Finds the FIR that contains the airspace's centre point: the geometry is projected to
        /// Mercator, the polygon centroid is taken there and converted back to a world position.
        /// Returns null for dateline-crossing geometry or when no FIR contains the point.
        /// </summary>
        private IcaoEntity FindFirFromAirspace(AirspaceEntity airspace)
        {
            // Some airspaces cross the dateline and a problem arises - we're never going to show Pacific NOTAMs - let's not bother for this edge case
            if (airspace.Geometry.CrossesDateline)
                return null;

            // Middle-middle!
            MercatorProjection projection = new MercatorProjection(96f);
            PointF nowhere = PolygonUtilities.ComputeCentroid(MapDrawingUtilities.ProjectPositions(null, projection, airspace.Geometry));
            EarthPosition pos = projection.LocalToWorldPlatform(nowhere);

            return this.environment.DataManager.AirspaceManager.GetFirFromPoint(pos);
        }

        /// <summary>
        /// Titles the section from the NOTAM's second code pair, for example "Changes by NOTAM"
        /// when the code has no description, then writes the main details, the vertical limits and
        /// the free text.
        /// </summary>
        private void AddNotamAlteration(StringBuilder html, AirspaceEntity airspace, Notam notam)
        {
            string type = NotamInterpretation.GetCode2Description(notam.Code2);

            // Make it more English like for active airspaces
            if (notam.Code2 == "CA")
            {
                // A CA code on airspace that is already active or permanent is retitled
                // Additionally Activated, since the NOTAM adds to an activation rather than
                // starting one.
                if (airspace.Active == AirspaceActive.Active_Known || airspace.Active == AirspaceActive.Active_Unknown || airspace.Active == AirspaceActive.Permanent)
                {
                    type = "Additionally Activated";
                }
            }

            if (type == null)
                type = "Changes";

            string sectionTitle = type + " by NOTAM";
            html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(sectionTitle) + "</div>");

            HtmlKeyValueStrip kv = new HtmlKeyValueStrip(HtmlKeyValueStripStyle.Vertical);
            AddNotamDetails(kv, notam, NotamDetailsType.Main);
            // Vertical limits are rebuilt from the NOTAM's lower and upper flight levels together
            // with its F and G items.
            kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelVertical, AirspaceEntity.FormatFriendlyVerticalGeometry(Notam.CreateNotamVerticalGeometry((int)notam.LowerFlightLevel, (int)notam.UpperFlightLevel, notam.ItemF, notam.ItemG), false, false)));

            html.AppendLine(kv.GenerateHtml());

            string text = Notam.FixNewlines(notam.ItemE);
            AppendNotes(html, text);
        }

        /// <summary>
        /// HTML-encodes the text and wraps it in the notes block styled by entityInformationCss.
        /// </summary>
        private static void AppendNotes(StringBuilder html, string notes)
        {
            html.Append("<div class=\"infoappearance\">");
            html.Append("<div class=\"notes\">" + HtmlOutput.HtmlEncode(notes) + "</div>");
            html.AppendLine("</div>");
        }

        /// <summary>
        /// Picks one note source by precedence: NOTAM text for NOTAM-based airspace, otherwise the
        /// airspace notes unless it is a German listening-squawk area, otherwise the parent
        /// airway's creator note. Returns null when none apply.
        /// </summary>
        public static string GenerateEntityNotes(Entity entity, ApplicationEnvironment environment)
        {
            NotamDefaultAirspace notamBasedEntity = entity as NotamDefaultAirspace;
            if (notamBasedEntity != null)
            {
                return Notam.FixNewlines(notamBasedEntity.Notam.ItemE);
            }

            AirspaceEntity airspaceEntity = entity as AirspaceEntity;
            if (airspaceEntity != null && !airspaceEntity.IsGermanListeningSquawk())
            {
                return airspaceEntity.Notes;
            }

            AirwaySection airwaySection = entity as AirwaySection;
            if (airwaySection != null)
            {
                return airwaySection.Parent.CreatorNote;
            }

            return null;
        }

        /// <summary>
        /// Adds rows for each type the entity matches, so an entity of several types gets rows from
        /// each. GAFOR and wind rows come first; NOTAM-based airspace then returns straight after
        /// its main NOTAM details, skipping every later check.
        /// </summary>
        public static HtmlKeyValueStrip GenerateEntityDetails(Entity entity, DataManager dataManager, GaforForecastManager gaforManager, AtmosphericModelManager atmosphericModel)
        {
            HtmlKeyValueStrip kv = new HtmlKeyValueStrip(HtmlKeyValueStripStyle.Vertical);

            GaforDrawnItem gaforDrawnItem = entity as GaforDrawnItem;
            if (gaforDrawnItem != null)
            {
                AddGaforDetails(kv, gaforDrawnItem, gaforManager);
            }

            WindDrawnItem windDrawnItem = entity as WindDrawnItem;
            if (windDrawnItem != null)
            {
                AddWindDetails(kv, windDrawnItem, atmosphericModel);
            }

            NotamDefaultAirspace notamBasedEntity = entity as NotamDefaultAirspace;
            if (notamBasedEntity != null)
            {
                AddNotamDetails(kv, notamBasedEntity.Notam, NotamDetailsType.Main);
                return kv;
            }

            AirspaceEntity airspaceEntity = entity as AirspaceEntity;
            if (airspaceEntity != null)
            {
                AddAirspaceDetails(kv, airspaceEntity);
            }

            AirwaySection airwaySection = entity as AirwaySection;
            if (airwaySection != null)
            {
                AddAirwayDetails(kv, airwaySection, dataManager);
            }

            InstrumentApproachFan approachFanEntity = entity as InstrumentApproachFan;
            if (approachFanEntity != null)
            {
                // Approach fans name their airfield and its approach frequency, looked up by ICAO;
                // if the airfield is unknown, no rows are added.
                Aerodrome aerodrome = dataManager.WaypointManager.AerodromeManager.FindByIcao(approachFanEntity.Icao);
                if (aerodrome != null)
                {
                    kv.Entries.Add(new HtmlKeyValue("Airfield", aerodrome.Name));
                    RadioStation radioStation = InstrumentApproachFan.FindApproachFrequency(aerodrome);
                    if (radioStation != null)
                    {
                        kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelFrequency, radioStation.ToFriendlyString()));
                    }
                }
            }

            MountainPass mountainPass = entity as MountainPass;
            // A recommended altitude of 0 is treated as not set and gives no Min Alt row.
            if (mountainPass != null && mountainPass.RecommendedAltitudeFeet != 0)
            {
                kv.Entries.Add(new HtmlKeyValue("Min Alt", FormattingOptions.Default.FormatVerticalDistance(mountainPass.RecommendedAltitudeFeet)));
            }

            Waypoint waypoint = entity as Waypoint;
            // The ident row is skipped when it merely repeats the name.
            if (waypoint != null && !string.IsNullOrEmpty(waypoint.Identifier) && waypoint.Identifier != waypoint.Name)
            {
                kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelIdent, waypoint.Identifier));
            }

            RadioAid radioAid = entity as RadioAid;
            if (radioAid != null)
            {
                kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelFrequency, RadioService.FormatFrequency(radioAid.Frequency, true)));
                kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelLocation, radioAid.Location));
                if (!string.IsNullOrEmpty(radioAid.Identifier))
                    kv.Entries.Add(new HtmlKeyValue("Morse", MorseCode.GetMorseForRadioAidIdentifier(radioAid.Identifier)));
            }

            VisualReportingPoint reportingPoint = entity as VisualReportingPoint;
            if (reportingPoint != null)
            {
                // The Name row is added only when the point has both an identifier and a name.
                if (!string.IsNullOrEmpty(reportingPoint.Identifier) && !string.IsNullOrEmpty(reportingPoint.Name))
                {
                    kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelName, reportingPoint.Name));
                }

                IEnumerable<string> associatedIdents = reportingPoint.GetAssociatedEntities();
                foreach (string associatedIdent in associatedIdents)
                {
                    // Each associated ident that is a valid ICAO code and resolves to an aerodrome
                    // is shown as an Airfield; anything else is listed as a raw Association.
                    Aerodrome associated = IcaoEntity.IsValidIdentifier(associatedIdent) ? dataManager.WaypointManager.AerodromeManager.FindByIcao(IcaoEntity.GetIcaoEntity(associatedIdent)) : null;
                    if (associated != null)
                    {
                        kv.Entries.Add(new HtmlKeyValue("Airfield", associated.FriendlyNameAndIdentifier));
                    }
                    else
                    {
                        kv.Entries.Add(new HtmlKeyValue("Association", associatedIdent));
                    }
                }
            }

            Obstruction obstruction = entity as Obstruction;
            if (obstruction != null)
            {
                kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelTop, FormattingOptions.Default.FormatVerticalDistance(obstruction.AltitudeFeet)));
                if (obstruction.Group)
                {
                    kv.Entries.Add(new HtmlKeyValue("Group", "Yes"));
                }

                // For connected obstructions, the max-height label takes its link type from the
                // next link, or from the previous one when there is no next link; the object cast
                // makes the null test a plain reference comparison.
                if (obstruction.IsConnected)
                {
                    if (obstruction.HasHeight)
                    {
                        kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelTowerHeight, FormattingOptions.Default.FormatVerticalDistance(obstruction.HeightFeet)));
                    }
                    if (obstruction.MaxHeightAboveGround != 0)
                    {
                        kv.Entries.Add(new HtmlKeyValue(string.Format(LanguageStrings.LabelMaxHeightOfX, ObstructionLink.GetFriendlyLinkType(((object)obstruction.NextLink != null) ? obstruction.NextLink.Type : obstruction.PreviousLink.Type)), FormattingOptions.Default.FormatVerticalDistance(obstruction.MaxHeightAboveGround)));
                    }
                }
                else if (obstruction.HasHeight)
                {
                    kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelHeight, FormattingOptions.Default.FormatVerticalDistance(obstruction.HeightFeet)));
                }
            }

            OtherAircraftEntity otherAircraftEntity = entity as OtherAircraftEntity;
            if (otherAircraftEntity != null)
            {
                OtherAircraftSighting sighting = otherAircraftEntity.Aircraft.LastSighting;

                if (sighting.DisplayIdentifier.Length != 0)
                {
                    kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelIdentifier, sighting.DisplayIdentifier));
                }

                // Only FLARM and the two ADS-B identifier kinds get a Type row; other kinds omit
                // it.
                switch (sighting.UniqueIdentifier.Type)
                {
                    case OtherAircraftIdentifierType.Flarm:
                        kv.Entries.Add(new HtmlKeyValue("Type", "FLARM"));
                        break;
                    case OtherAircraftIdentifierType.Adsb:
                    case OtherAircraftIdentifierType.AdsbRebroadcast:
                        kv.Entries.Add(new HtmlKeyValue("Type", "ADS-B"));
                        break;
                }

                kv.Entries.Add(new HtmlKeyValue("Hexcode", OtherAircraftIdentifier.FormatHexcode(sighting.UniqueIdentifier.Value)));
                kv.Entries.Add(new HtmlKeyValue("Groundspeed", FormattingOptions.Default.FormatSpeed(sighting.GroundSpeed)));
                kv.Entries.Add(new HtmlKeyValue("Track", FormattingOptions.Default.FormatAngle(sighting.Track)));
                kv.Entries.Add(new HtmlKeyValue("Altitude", FormattingOptions.Default.FormatVerticalDistance(sighting.Altitude)));
            }

            return kv;
        }

        /// <summary>
        /// Writes a surface row, then one row per level from MinimumAltitude to MaximumAltitude
        /// inclusive, stepping by WindDrawnItem.IncreaseAltitude.
        /// </summary>
        private static void AddWindDetails(HtmlKeyValueStrip kv, WindDrawnItem wind, AtmosphericModelManager atmosphericModel)
        {
            AddWindLevelEntry(kv, atmosphericModel, wind.Position, VerticalPosition.Surface);

            // We've got everything required
            // Use a for-loop because we need to change the increment depending upon altitude
            for (int altitude = wind.MinimumAltitude; altitude <= wind.MaximumAltitude; altitude = WindDrawnItem.IncreaseAltitude(altitude))
            {
                // From 18000 ft the level is written as a flight level, altitude/100, so 20000
                // becomes FL200 while 5000 stays as an altitude of 5000 ft.
                VerticalPosition level = (altitude >= 18000) ? VerticalPosition.FlightLevel(altitude / 100) : VerticalPosition.Altitude(altitude);
                AddWindLevelEntry(kv, atmosphericModel, wind.Position, level);
            }
        }

        private static void AddWindLevelEntry(HtmlKeyValueStrip kv, AtmosphericModelManager atmosphericModel, EarthPosition position, VerticalPosition level)
        {
            // Wind is sampled at the time service's effective inspection time, so the rows follow
            // the time the user is inspecting rather than the clock.
            Velocity wind = atmosphericModel.GetWind(atmosphericModel.TimeService.EffectiveInspectionTime, position, level);
            WindDrawnItem item = new WindDrawnItem(atmosphericModel.TimeService.EffectiveInspectionTime, level, position, wind);

            // An invalid velocity shows the not-available text; otherwise direction and speed, for
            // example "270° at 15 kt" depending on the formatting options.
            string txt = (wind == Velocity.Invalid) ? LanguageStrings.StatusNotAvailable : FormattingOptions.Default.FormatAngle(wind.Direction) + " at " + FormattingOptions.Default.FormatSpeed(wind.Speed);
            kv.Entries.Add(new HtmlKeyValue(FormattingOptions.Default.FormatLevel(level, true, true, true), txt));
        }

        /// <summary>
        /// A route GAFOR shows the airway's vertical information, and an area GAFOR the top of its
        /// area as Reference Level; both then list up to the three most recent cached forecast
        /// periods. A missing forecast leaves only the vertical row.
        /// </summary>
        private static void AddGaforDetails(HtmlKeyValueStrip kv, GaforDrawnItem gafor, GaforForecastManager gaforManager)
        {
            GaforRouteForecast forecast;

            if (gafor.Route != null)
            {
                AddAirwayVerticalInformation(kv, gafor.Route);
                forecast = gaforManager.GetCachedForecast(gafor.Route.Parent.Identifier);
            }
            else
            {
                kv.Entries.Add(new HtmlKeyValue("Reference Level", FormattingOptions.Default.FormatLevel(gafor.AirspaceArea.VerticalGeometry.Top, true, true, false)));
                forecast = gaforManager.GetCachedForecast(gafor.AirspaceArea.Identifier);
            }

            if (forecast == null)
                return;

            GaforRouteForecastEntry[] entries = GaforRouteForecast.GetThreeMostRecentForecastEntries(forecast, gafor.EffectiveTime);
            if (entries != null)
            {
                foreach (GaforRouteForecastEntry entry in entries)
                {
                    string description = FormattingOptions.Default.FormatTime(entry.From, false) + "-" + FormattingOptions.Default.FormatTime(entry.To);
                    kv.Entries.Add(new HtmlKeyValue(description, entry.State.ToString()));
                }
            }
        }

        /// <summary>
        /// GAS sections show Reference Level and MEA sections Minimum Altitude, each only when the
        /// bottom level is non-zero; any other type shows its friendly level band when one exists.
        /// </summary>
        public static void AddAirwayVerticalInformation(HtmlKeyValueStrip kv, AirwaySection airwaySection)
        {
            VerticalGeometry airspace = new VerticalGeometry(airwaySection.MinimumLevel, airwaySection.MaximumLevel);
            if (airwaySection.Type == AirwayType.Gas)
            {
                if (airspace.Bottom.Value != 0)
                {
                    kv.Entries.Add(new HtmlKeyValue("Reference Level", FormattingOptions.Default.FormatVerticalDistance(airspace.Bottom.GetAltitude(0))));
                }
            }
            else if (airwaySection.Type == AirwayType.Mea)
            {
                if (airspace.Bottom.Value != 0)
                {
                    kv.Entries.Add(new HtmlKeyValue("Minimum Altitude", FormattingOptions.Default.FormatVerticalDistance(airspace.Bottom.GetAltitude(0))));
                }
            }
            else
            {
                string friendlyLevels = airwaySection.GetFriendlyLevels(true);
                if (friendlyLevels != null)
                {
                    kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelLevel, friendlyLevels));
                }
            }
        }

        /// <summary>
        /// Direction and magnetic track come from the heading between the first and last geometry
        /// points, so intermediate bends do not affect them.
        /// </summary>
        private static void AddAirwayDetails(HtmlKeyValueStrip kv, AirwaySection airwaySection, DataManager dataManager)
        {
            PolylineGeometry geometry = airwaySection.Geometry;

            AddAirwayVerticalInformation(kv, airwaySection);

            if (airwaySection.Direction == AirwayDirection.Forwards)
            {
                double bearing = GreatCircle.CalculateHeading(geometry.Points[0], geometry.Points[geometry.Points.Length - 1]);
                kv.Entries.Add(new HtmlKeyValue("Direction", BearingUtilities.GetCompassPoint(bearing) + " Only"));
            }
            else if (airwaySection.Direction == AirwayDirection.Backwards)
            {
                double bearing = GreatCircle.CalculateHeading(geometry.Points[0], geometry.Points[geometry.Points.Length - 1]);
                kv.Entries.Add(new HtmlKeyValue("Direction", BearingUtilities.GetCompassPoint(bearing - 180) + " Only"));
            }

            // RNAV sections show magnetic tracks as true heading minus declination taken at the
            // first point, for example 100 true with 3 east gives 097; two-way airways show both
            // directions separated by " / ".
            if (airwaySection.Type == AirwayType.Rnav)
            {
                float magVariation = dataManager.MagneticDeclination.CalculateDeclination(DateTime.UtcNow, (float)geometry.Points[0].LatitudeInDegrees, (float)geometry.Points[0].LongitudeInDegrees, 0, out MagneticDeclinationWarning warning);

                string mag = string.Empty;
                if (airwaySection.Direction == AirwayDirection.ForwardsAndBackwards || airwaySection.Direction == AirwayDirection.Forwards)
                {
                    mag += FormattingOptions.Default.FormatAngle(GreatCircle.CalculateHeading(geometry.Points[0], geometry.Points[geometry.Points.Length - 1]) - magVariation);
                }
                if (airwaySection.Direction == AirwayDirection.ForwardsAndBackwards || airwaySection.Direction == AirwayDirection.Backwards)
                {
                    mag += ((mag.Length != 0) ? " / " : string.Empty) + FormattingOptions.Default.FormatAngle(GreatCircle.CalculateHeading(geometry.Points[geometry.Points.Length - 1], geometry.Points[0]) - magVariation);
                }
                kv.Entries.Add(new HtmlKeyValue("Mag Track", mag));
            }
        }

        /// <summary>
        /// Main writes start, finish (Permanent when there is no until date, with "(Estimated)"
        /// added when it is estimated) and the D-item schedule; Supplementary writes vertical and
        /// horizontal extent, Q codes and the reference.
        /// </summary>
        private static void AddNotamDetails(HtmlKeyValueStrip kv, Notam notam, NotamDetailsType type)
        {
            if (type == NotamDetailsType.Main)
            {
                kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelStart, FormattingOptions.Default.FormatDateTime(notam.EffectiveDate)));
                if (!notam.HasUntilDate)
                {
                    kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelFinish, "Permanent"));
                }
                else
                {
                    string until = FormattingOptions.Default.FormatDateTime(notam.UntilDate);
                    if (notam.UntilEstimated)
                        until += " (Estimated)";
                    kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelFinish, until));
                }

                if (!string.IsNullOrEmpty(notam.ItemD))
                {
                    kv.Entries.Add(new HtmlKeyValue("Schedule", notam.ItemD));
                }
            }
            else if (type == NotamDetailsType.Supplementary)
            {
                VerticalGeometry vert = Notam.CreateNotamVerticalGeometry((int)notam.LowerFlightLevel, (int)notam.UpperFlightLevel, notam.ItemF, notam.ItemG);
                kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelVertical, AirspaceEntity.FormatFriendlyVerticalGeometry(vert, false, false)));

                string radius = FormattingOptions.Default.FormatDistance(notam.Radius) + " from " + notam.Position.ToStringDm(CultureInfo.InvariantCulture, 0);
                kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelHorizontal, radius));

                // Joins both code pairs with the traffic, purpose and scope fields into one
                // comma-separated Q Codes value.
                string codes = notam.Code1 + notam.Code2 + ", " + NotamSerialization.FormatTraffic(notam.Traffic) + ", " + NotamSerialization.FormatPurpose(notam.Purpose) + ", " + NotamSerialization.FormatScope(notam.Scope2);
                kv.Entries.Add(new HtmlKeyValue("Q Codes", codes));

                kv.Entries.Add(new HtmlKeyValue("Reference", notam.Identifier.ToString()));
            }
        }

        /// <summary>
        /// Adds vertical limits, any listening-squawk frequency, class, location for danger,
        /// prohibited and Nitra areas, ident, activity, applicability and a plain phone contact,
        /// each only when its value is set.
        /// </summary>
        private static void AddAirspaceDetails(HtmlKeyValueStrip kv, AirspaceEntity airspace)
        {
            kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelVertical, AirspaceEntity.FormatFriendlyVerticalGeometry(airspace.VerticalGeometry, 195, true, true, true)));

            string squawk;
            RadioService radioAid;
            // The UK check comes first, and its frequency row includes the callsign; the German
            // row shows only the frequency.
            if (airspace.IsUKListeningSquawk(out squawk, out radioAid))
            {
                kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelFrequency, radioAid.Callsign + ", " + RadioService.FormatFrequency(radioAid.FrequencyMhz, false)));
                kv.Entries.Add(new HtmlKeyValue("Squawk", squawk));
            }
            else if (airspace.IsGermanListeningSquawk(out squawk, out radioAid))
            {
                kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelFrequency, RadioService.FormatFrequency(radioAid.FrequencyMhz, false)));
                kv.Entries.Add(new HtmlKeyValue("Squawk", squawk));
            }

            if (airspace.Classification != AirspaceClassification.Unknown)
            {
                kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelClass, Obstruction.GetFriendlyEnum(typeof(AirspaceClassification), airspace.Classification)));
            }

            if (airspace.Type == AirspaceType.DangerArea || airspace.Type == AirspaceType.ProhibitedArea || airspace.Type == AirspaceType.Nitra)
            {
                kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelLocation, airspace.Name));
            }

            if (!string.IsNullOrEmpty(airspace.Identifier) && airspace.Type != AirspaceType.Unknown)
            {
                kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelIdent, airspace.Identifier));
            }

            if (airspace.Active != AirspaceActive.Permanent)
            {
                kv.Entries.Add(new HtmlKeyValue("Active", airspace.GetFriendlyActive()));
            }

            // Applicability flags are joined with the current culture's list separator, so with
            // "," Gliders plus NightFlying reads "Gliders,Night Flying".
            if (airspace.Applicability != AirspaceApplicability.Unspecified)
            {
                string applicability = string.Empty;
                if ((airspace.Applicability & AirspaceApplicability.Gliders) == AirspaceApplicability.Gliders)
                {
                    applicability += ((applicability.Length != 0) ? CultureInfo.CurrentCulture.TextInfo.ListSeparator : string.Empty) + "Gliders";
                }
                if ((airspace.Applicability & AirspaceApplicability.Helicopters) == AirspaceApplicability.Helicopters)
                {
                    applicability += ((applicability.Length != 0) ? CultureInfo.CurrentCulture.TextInfo.ListSeparator : string.Empty) + "Helicopters";
                }
                if ((airspace.Applicability & AirspaceApplicability.Microlights) == AirspaceApplicability.Microlights)
                {
                    applicability += ((applicability.Length != 0) ? CultureInfo.CurrentCulture.TextInfo.ListSeparator : string.Empty) + "Microlights";
                }
                if ((airspace.Applicability & AirspaceApplicability.NightFlying) == AirspaceApplicability.NightFlying)
                {
                    applicability += ((applicability.Length != 0) ? CultureInfo.CurrentCulture.TextInfo.ListSeparator : string.Empty) + "Night Flying";
                }
                kv.Entries.Add(new HtmlKeyValue("Applies to", applicability));
            }

            if (airspace.PhoneContact.Length != 0 && !AirspaceEntity.IsPhoneNumberWebsite(airspace.PhoneContact, out string _, out string _))
            {
                kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelTelephone, airspace.PhoneContact));
            }
        }

        /// <summary>
        /// Adds Supplementary NOTAM details only for NOTAM-based airspace; for any other entity it
        /// returns an empty strip, which GenerateHtmlParts skips.
        /// </summary>
        private HtmlKeyValueStrip GenerateSupplementaryDetails(Entity entity, ApplicationEnvironment environment)
        {
            HtmlKeyValueStrip kv = new HtmlKeyValueStrip(HtmlKeyValueStripStyle.Vertical);

            NotamDefaultAirspace notamBasedEntity = entity as NotamDefaultAirspace;
            if (notamBasedEntity != null)
            {
                AddNotamDetails(kv, notamBasedEntity.Notam, NotamDetailsType.Supplementary);
                return kv;
            }

            return kv;
        }

        #endregion
    }
}
