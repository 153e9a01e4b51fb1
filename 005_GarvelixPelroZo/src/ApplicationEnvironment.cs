/*
 * Creates and wires the planning application's services, then reacts to their events and to files
 * opened from outside. The constructor builds each service in the order of its dependencies and
 * subscribes to data-manager, queue and GPS events before any loading can start. Go attaches the
 * main activity and starts the settings and initial chart load; the background-load handlers then
 * restore saved state, start the status service, open any auto-load route and release the bulletin
 * manager, marshalled onto the UI thread through EnqueueOperation. SetMapController must follow
 * once a map view exists, because the terrain and plate auto-downloaders are only created there.
 * LoadExternalFile routes an incoming file by its extension into documents, logs, aircraft,
 * waypoints or the route editor.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using LanguageStrings = Garvelix.PelroZo.Properties.LanguageStrings;
using SigmetContainer = Garvelix.PelroZo.Briefing.SigmetContainer;

namespace Garvelix.PelroZo {
	/// <summary>
	/// Composition root for the planning application: builds every service once in the constructor
	/// and exposes each through a read-only property. Most services are created before Go is
	/// called, so handlers must not touch Interface until the main activity is attached.
	/// </summary>
	internal partial class ApplicationEnvironment : IDataManagerHost {
		/// <summary>
		/// Path opened by OnPostBackgroundLoad once background loading ends; null means nothing is
		/// opened automatically.
		/// </summary>
		private string autoLoadRoute;
		private StateSerialization stateSerialization;
		private LicensingService licensing;
		private DataManager dataManager;
		private Options options;

		/// <summary>
		/// Static so RegisterFeatureUseInPeriod can be called without an instance; it stays null
		/// until the first environment is constructed, and each later construction replaces it.
		/// </summary>
		private static UsageStatisticsManager usageStatisticsManager;

		private PostCodeSearch postCodeSearch;
		private InternetConnectivity connectivity;
		private ConnectivityQueue connectivityQueue;
		private InternetUsageManager internetUsageManager;
		private IdleFileDownloader idleFileDownloader;
		private InactivityService inactivityService;
		private StatusService statusService;
		private WeatherTimeService timeService;
		private AtmosphericModelManager atmosphericModelManager;
		private AtmosphericModelDownloader atmosphericModelDownloader;
		private RainfallDataManager rainfallDataManager;
		private RainfallDownloader rainfallDownloader;
		private CompositeTileManager compositeTileManager;
		private CompositeDownloader compositeDownloader;
		private PlateFileManager plateFileManager;
		/// <summary>
		/// Null from construction until Go is called, so every member that dereferences Interface
		/// depends on Go having run.
		/// </summary>
		private Activity1 @interface;
		private Trip trip;
		private DocumentManagement documentManagement;
		private UndoManager undoManager;
		private AircraftManager aircraftManager;
		private TafMetarContainer tafMetarContainer;
		private BulletinDownloadManager bulletinDownloadManager;
		private SigmetContainer sigmetContainer;
		private GaforForecastManager gaforForecastManager;
		private NotamDownloadManager notamDownloadManager;
		private MapHighlightingService highlightingService;
		private NavigationServices inFlightServices;
		private PlanningServices planningServices;
		
		private AirfieldLiveDataManager airfieldFeedbackManager;
		private AirfieldLiveExtendedDataManager airfieldExtendedFeedbackManager;
		private AirfieldFeedbackService airfieldFeedbackService;
		private AirfieldExtendedFeedbackDownloader airfieldExtendedFeedbackDownloader;
		private FuelPriceManager fuelPriceManager;
		private FuelDownloader fuelDownloader;
		private CloudStorage cloudStorage;

		private PlateOverlay plateOverlay;

		private MapCenteringService mapCentering;
		private PointToPointInspector pointToPointInspector;

		/// <summary>
		/// Stays null until SetMapController runs, because it needs the map view.
		/// </summary>
		private TerrainDownloader terrainDownloader;
		/// <summary>
		/// Also stays null until SetMapController runs.
		/// </summary>
		private PlateAutoDownloader plateAutoDownloader;

		private SelectiveGeographyLoader selectiveGeographyLoader;

		private DynamicDataManager dynamicDataManager;
		private AupService aupService;
		private GaforService gaforService;
		private SigmetService sigmetService;
		private TafMetarService tafMetarService;

		private TerrainTileDiskCache terrainTileDiskCache;

		private CrashReporter crashReporter;


		/// <summary>
		/// Filled by AddMiscEntities at the end of the constructor; the same list is handed to the
		/// map data and exposed through Monsters.
		/// </summary>
		private List<Monster> monsters;


		/// <summary>
		/// The order of these steps follows the constructor arguments: each service is built after
		/// the services it takes, so moving a line above one of its inputs would pass null.
		/// </summary>
		public ApplicationEnvironment(InternetConnectionMonitor internetConnectionMonitor) {
			// Options comes first because several of its sub-option objects are handed to the data
			// manager, connectivity and navigation services below.
			options = new Options();

			dataManager = new DataManager(this, StorageServices.Instance.PackagedResourcesPath, StorageServices.Instance.ChartsPath, StorageServices.Instance.CustomDataPath);
			// These handlers are attached before Go triggers the initial chart load, so the pre-
			// and post-load steps cannot be missed.
			dataManager.PreBackgroundLoad += OnPreBackgroundLoad;
			dataManager.PostBackgroundLoad += OnPostBackgroundLoad;
			dataManager.ChartsChanged += OnChartsChanged;
			dataManager.NotamManager.MappingOptions = options.NotamMappingOptions;
			dataManager.WaypointManager.UserWaypointManager.UserWaypointVisibilityOptions = options.UserWaypointVisibilityOptions;

			// The airfield background entity enters the map data before the other entities.
			dataManager.MapData.AddEntitiesCore(new Entity[] { new AirfieldBackgroundEntity() });

			options.MappingOptions.InitializeTerrainElevationCache(dataManager.TerrainElevation);

			// Licensing must exist before connectivity, which takes it.
			licensing = new LicensingService(StorageServices.Instance.LicenseFile);
			connectivity = new InternetConnectivity(ProductName, ProductVersion.ToString(), licensing, internetConnectionMonitor);
			connectivity.ProxyServerOptions = options.RegistrationOptions;
			// The connectivity queue is the shared download channel for most of the downloaders,
			// services, crash reporter and usage statistics created below.
			connectivityQueue = new ConnectivityQueue(this, connectivity);
			// Every finished queue job passes through OnPreviewJobFinished, which handles token
			// failures and in-flight usage.
			connectivityQueue.PreviewJobFinished += OnPreviewJobFinished;
			internetUsageManager = new InternetUsageManager(connectivityQueue, options.CommunicationOptions);

			// A single time service is shared by the atmospheric model manager and the rainfall
			// and composite downloaders.
			timeService = new WeatherTimeService();
			atmosphericModelManager = new AtmosphericModelManager(timeService);
			rainfallDataManager = new RainfallDataManager();
			rainfallDownloader = new RainfallDownloader(rainfallDataManager, connectivityQueue, timeService);
			compositeTileManager = new CompositeTileManager();
			compositeDownloader = new CompositeDownloader(compositeTileManager, connectivityQueue, timeService);

			tafMetarContainer = new TafMetarContainer();
			sigmetContainer = new SigmetContainer();
			gaforForecastManager = new GaforForecastManager(dataManager.AirwayManager, dataManager.AirspaceManager);

			// The bulletin download manager feeds the dynamic data, AUP, GAFOR, SIGMET, TAF/METAR,
			// atmospheric, NOTAM and airfield feedback services; OnPostBackgroundLoad later
			// signals it ready.
			bulletinDownloadManager = new BulletinDownloadManager(connectivityQueue);

			dynamicDataManager = new DynamicDataManager(bulletinDownloadManager, dataManager, StorageServices.Instance.SettingsPath);

			aupService = new AupService(bulletinDownloadManager, dataManager.AupManager, StorageServices.Instance.SettingsPath);
			gaforService = new GaforService(bulletinDownloadManager, gaforForecastManager, StorageServices.Instance.SettingsPath);
			sigmetService = new SigmetService(bulletinDownloadManager, sigmetContainer, StorageServices.Instance.SettingsPath);
			tafMetarService = new TafMetarService(bulletinDownloadManager, tafMetarContainer, StorageServices.Instance.SettingsPath);

			atmosphericModelDownloader = new AtmosphericModelDownloader(atmosphericModelManager, connectivityQueue, bulletinDownloadManager, StorageServices.Instance.SettingsPath);

			plateFileManager = new PlateFileManager(StorageServices.Instance.PlatesCachePath);

			notamDownloadManager = new NotamDownloadManager(dataManager.NotamManager, bulletinDownloadManager);

			aircraftManager = new AircraftManager(StorageServices.Instance.AircraftPath);
			
			// The trip's vertical navigation data comes from the data manager and atmospheric
			// model manager, so both must already exist.
			trip = new Trip(new Planning.VerticalNavigationDataSupply(dataManager, atmosphericModelManager));
			documentManagement = new DocumentManagement(this);
			// The undo manager tracks the trip, data manager and aircraft manager; its stack is
			// only started near the end of the constructor, after every other service exists.
			undoManager = new UndoManager(trip, dataManager, aircraftManager);
			documentManagement.UndoManager = undoManager;
			
			airfieldFeedbackManager = new AirfieldLiveDataManager();
			airfieldFeedbackService = new AirfieldFeedbackService(connectivityQueue, bulletinDownloadManager, airfieldFeedbackManager);
			airfieldExtendedFeedbackManager = new AirfieldLiveExtendedDataManager();
			airfieldExtendedFeedbackDownloader = new AirfieldExtendedFeedbackDownloader(bulletinDownloadManager, airfieldExtendedFeedbackManager);
			fuelPriceManager = new FuelPriceManager();
			fuelDownloader = new FuelDownloader(connectivityQueue, fuelPriceManager);
			cloudStorage = new CloudStorage(connectivityQueue);
			
			planningServices = new PlanningServices(this);
			// Navigation services take the environment itself and the trip; the subscription below
			// keeps the queue and usage manager in step with the GPS device.
			inFlightServices = new NavigationServices(this, trip, dataManager, options.InFlightWarningThresholdOptions);
			inFlightServices.GpsServices.DeviceStateChanged += OnDeviceStateChanged;

			highlightingService = new MapHighlightingService();

			crashReporter = new CrashReporter(connectivityQueue);
			// Assigning the static field makes RegisterFeatureUseInPeriod effective from here on.
			usageStatisticsManager = new UsageStatisticsManager(connectivityQueue, StorageServices.Instance.SettingsPath);

			postCodeSearch = new PostCodeSearch(StorageServices.Instance.DocumentsPath);

			// The plate overlay needs the navigation data, so it follows inFlightServices; the
			// auto plate loader is then given the overlay and the plate file manager.
			plateOverlay = new PlateOverlay(dataManager, highlightingService, inFlightServices.NavigationData, documentManagement);
			inFlightServices.AutoPlateLoader.Initialize(plateOverlay, plateFileManager);

			pointToPointInspector = new PointToPointInspector();

			// The status service is created here but only started from OnPreBackgroundLoad.
			statusService = new StatusService(dataManager, connectivity, inFlightServices.GpsServices, options.LastDisplayOptions, licensing);

			inactivityService = new InactivityService(this);

			idleFileDownloader = new IdleFileDownloader(connectivityQueue, inFlightServices.GpsServices, this);

			mapCentering = new MapCenteringService();


			// Terrain tiles are cached in a "TerrainCache" folder under the cache path; old tiles
			// are pruned by a thread started in OnPreBackgroundLoad.
			terrainTileDiskCache = new TerrainTileDiskCache(Path.Combine(StorageServices.Instance.CachePath, "TerrainCache"));

			stateSerialization = new StateSerialization(this);

			selectiveGeographyLoader = new SelectiveGeographyLoader(DataManager);

			// Started only after the trip, data and aircraft managers are fully wired.
			undoManager.StartUndoStack();

			// Registers the import and export formats that DocumentManagement can handle.
			DocumentManagement.AddImporterExporter(new GpxFileImportExport());
			DocumentManagement.AddImporterExporter(new IcaoFlightplanImportExport());
			DocumentManagement.AddImporterExporter(new KmlFileImportExport());
			DocumentManagement.AddImporterExporter(new RteFileImportExport());
			DocumentManagement.AddImporterExporter(new GarminFplFileImportExport());
			DocumentManagement.AddImporterExporter(new GfpFileExport());

			SpeechQueue.Instance.Initialize(this);

			// Added last, after the map data has its other entities.
			AddMiscEntities();
		}

		/// <summary>
		/// Builds a new region on every read; it bounds the random Kraken position in
		/// AddMiscEntities.
		/// </summary>
		public static SphereRegion KrakenRegion {
			get {
				return SphereRegion.FromWNES(-13, 71, 4, 61);
			}
		}

		/// <summary>
		/// Adds four monsters at fixed positions and one Kraken at a random point inside
		/// KrakenRegion, then puts all five on the map.
		/// </summary>
		private void AddMiscEntities() {
			Random r = new Random();

			monsters = new List<Monster>();

			monsters.Add(new Monster("Nessie", new EarthPosition(-4.364, 57.373), 0.75f, MonsterType.Monster1));
			monsters.Add(new Monster("Hydra", new EarthPosition(22.962, 37.39), 1, MonsterType.Monster1));
			monsters.Add(new Monster("Lariosauro", new EarthPosition(9.161, 45.949), 0.75f, MonsterType.Monster2));
			monsters.Add(new Monster("Selma", new EarthPosition(8.718, 59.454), 0.5f, MonsterType.Monster2));

			SphereRegion so = KrakenRegion;
			// Longitude and latitude are each drawn uniformly over the region's span from its
			// western start and southern edge; for example a NextDouble of 0.5 for both places the
			// Kraken at the region's centre, and a fresh Random means the position can change with
			// each construction.
			var lon = (r.NextDouble() * so.LongitudeSpan) + so.LongitudeStart;
			var lat = (r.NextDouble() * so.LatitudeSpan) + so.FurthestSouth;
			monsters.Add(new Monster("Kraken", new EarthPosition(lon, lat), 1.5f, MonsterType.Monster3));

			dataManager.MapData.AddEntitiesCore(monsters);
		}

		/// <summary>
		/// Exposes the same list held in monsters rather than a copy.
		/// </summary>
		public IReadOnlyCollection<Monster> Monsters {
			get {
				return monsters;
			}
		}

		/// <summary>
		/// Calls made before any environment is constructed are ignored because the manager is
		/// still null.
		/// </summary>
		public static void RegisterFeatureUseInPeriod(UsageFeature feature) {
			if (usageStatisticsManager != null) {
				usageStatisticsManager.RegisterFeatureUseInPeriod(feature);
			}
		}

		/// <summary>
		/// An open GPS device is taken as being in flight: queue error messages are suppressed and
		/// the usage manager is told it is in flight, and both revert when the device closes.
		/// </summary>
		private void OnDeviceStateChanged(object sender, EventArgs e) {
			connectivityQueue.SuppressErrorMessages = inFlightServices.GpsServices.IsDeviceOpen;
			internetUsageManager.InFlight = inFlightServices.GpsServices.IsDeviceOpen;
		}

		/// <summary>
		/// An invalid data token triggers a yes/no prompt whose yes launches the log-out feature
		/// through Interface, so this relies on Go having attached the activity.
		/// </summary>
		private void OnPreviewJobFinished(object sender, JobFinishedEventArgs e) {
			if (e.Exception is DataTokenInvalidException) {
				UserInterfaceServices.Instance.ShowYesNo(LanguageStrings.NoticeDataTokenInvalid2, delegate {
					                                                                          Interface.MainScreen.LaunchFeature(MajorFeature.LogOutCore);
				                                                                          });
			}

			// Only a job without an exception, finished while the situation is Flying, is recorded
			// as internet use in flight.
			if (e.Exception == null && InFlightServices.SituationService.Situation == FlightSituation.Flying) {
				RegisterFeatureUseInPeriod(UsageFeature.UsedInternetWhileFlying);
			}
		}

		/// <summary>
		/// Skipped entirely under a debugger. On first display the flag is cleared, the current
		/// version is recorded and the welcome runs; otherwise a stored version string that differs
		/// from the current one leads to the version history offer, and this method does not update
		/// the stored string in that case.
		/// </summary>
		[SuppressMessage("ReSharper", "ReturnValueOfPureMethodIsNotUsed", Justification = "We don't care if they cancel the dialog, it's optional")]
		public void ShowFirstRunInterface() {
			if (Debugger.IsAttached)
				return;
			if (Options.LastDisplayOptions.FirstTimeDisplay) {
				Options.LastDisplayOptions.FirstTimeDisplay = false;
				RecordCurrentVersion();
				ShowFirstTimeWelcome();
			} else if (Options.LastDisplayOptions.LastUsedVersionString != ProductVersion.ToString()) {
				OfferVersionHistory();
			}
		}

		private void ShowFirstTimeWelcome() { }

		private void OfferVersionHistory() { }

		/// <summary>
		/// Stores the same ToString form that ShowFirstRunInterface compares, so equal strings mean
		/// the same version.
		/// </summary>
		private void RecordCurrentVersion() {
			Options.LastDisplayOptions.LastUsedVersionString = ProductVersion.ToString();
		}

		private void SetProductSpecificOptions() {
		}

		/// <summary>
		/// New charts clear both airfield feedback caches, since their cached aerodrome data no
		/// longer matches the charts.
		/// </summary>
		private void OnChartsChanged(object sender, EventArgs e) {
			AirfieldFeedbackManager.ClearAerodromeCaches();
			AirfieldExtendedFeedbackManager.ClearAerodromeCaches();
		}

		/// <summary>
		/// Saved state is loaded first; starting the status service is then queued to the UI thread
		/// and is dropped if no activity is attached.
		/// </summary>
		private void OnPreBackgroundLoad(object sender, EventArgs e) {
			stateSerialization.LoadStateBackgroundThread();

			EnqueueOperation(delegate { StatusService.Start(); });

			// Old terrain tiles are deleted on a lowest-priority background thread, which does not
			// keep the process alive at exit.
			new Thread(TerrainTileDiskCache.DeleteOldCachedTiles) { Name = "Terrain Tile Deletion", IsBackground = true, Priority = ThreadPriority.Lowest }.Start();
		}

		/// <summary>
		/// AutoLoadRoute is checked now but read again when the queued delegate runs; the route
		/// load is queued ahead of the bulletin manager's ready signal.
		/// </summary>
		private void OnPostBackgroundLoad(object sender, EventArgs e) {
			if (AutoLoadRoute != null) {
				EnqueueOperation(delegate {
					                 LoadExternalFile(AutoLoadRoute);
				                 });
			}

			EnqueueOperation(delegate {
				                 BulletinDownloadManager.SignalReady();
			                 });
		}

		/// <summary>
		/// A path that does not exist returns silently. PDF, flightlog and aircraft files each end
		/// the method after their own branch; GPX may fall through to the route loader, and any
		/// other extension goes straight to it.
		/// </summary>
		public void LoadExternalFile(string file) {
			if (!FileSystem.FileExists(file)) {
				return;
			}

			// The PDF is moved, not copied, into the documents folder; a same-named file already
			// there is deleted first, and if that delete fails the method returns without any
			// message.
			if (Path.GetExtension(file).ToLowerInvariant() == ".pdf") {
				string destination = Path.Combine(StorageServices.Instance.DocumentsPath, Path.GetFileName(file));
				if (FileSystem.FileExists(destination)) {
					if (!FileSystem.TryDeleteFile(destination)) {
						return;
					}
				}

				// A move failure is reported with the exception's message and nothing else
				// happens.
				try {
					File.Move(file, destination);
				} catch (Exception ex) {
					UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
					return;
				}

				var confirmation = "The specified document has been added to your User Documents library, available in the Airfields tab.";
				UserInterfaceServices.Instance.ShowMessage(confirmation);
				return;
			}

			// Same handling as PDF but into the logs folder: delete any same-named file, move, or
			// report the failure.
			if (Path.GetExtension(file).ToLowerInvariant() == ".flightlog") {
				string destination = Path.Combine(StorageServices.Instance.LogsPath, Path.GetFileName(file));
				if (FileSystem.FileExists(destination)) {
					if (!FileSystem.TryDeleteFile(destination)) {
						return;
					}
				}

				try {
					File.Move(file, destination);
				} catch (Exception ex) {
					UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
					return;
				}

				var confirmation = "The flightlog has been copied to your library.";
				UserInterfaceServices.Instance.ShowMessage(confirmation);
				return;
			}

			// The file is read into a placeholder aircraft; a file with no Aircraft element, or
			// any read or parse error, returns silently, while a failure to add it to the library
			// is reported.
			if (Path.GetExtension(file).ToLowerInvariant() == ".aircraft") {
				Aircraft aircraft = Aircraft.CreateBasic("temp");
				try {
					using (Stream source = FileSystem.OpenReadStream(file)) {
						var reader = XmlReader.Create(source, new XmlReaderSettings { IgnoreWhitespace = true });
						if (!reader.ReadToFollowing("Aircraft")) {
							return;
						}

						AircraftSerializationServices.DeserializeAircraft(aircraft, reader);
					}
				} catch {
					return;
				}

				try {
					AircraftManager.AddNewAircraft(aircraft);
				} catch (Exception ex) {
					UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
					return;
				}

				var destination = aircraft.FriendlyNameAndRegistration + " has been added to your aircraft library.";
				UserInterfaceServices.Instance.ShowMessage(destination);
				return;
			}

			// GPX is tried as waypoints first and then checked for a route, with every exception
			// swallowed: a failed waypoint import leaves the list empty and a failed text read
			// leaves isRoute false.
			if (StringComparer.InvariantCultureIgnoreCase.Compare(Path.GetExtension(file), ".gpx") == 0) {
				var importedWaypoints = new List<UserWaypoint>();
				bool isRoute = false;
				try {
					using (Stream fileStream = FileSystem.OpenReadStream(file)) {
						var waypoints = UserWaypointManager.ImportFromGpx(fileStream);
						if (waypoints != null) {
							importedWaypoints.AddRange(waypoints);
						}
					}

					// The file is read a second time as UTF-8 text, and a plain "<rte>" substring
					// marks it as containing a route.
					isRoute = File.ReadAllText(file, Encoding.UTF8).Contains("<rte>");
				} catch {
				}

				// With waypoints found, the import is offered only when user waypoints loaded
				// successfully and at least one folder exists; a file without a route then stops
				// here, whereas one with a route also opens below.
				if (importedWaypoints.Count > 0) {
					if (DataManager.WaypointManager.UserWaypointManager.SuccessfullyLoaded) {
						if (UserWaypointShell.GetMostRecentlyUpdatedWaypointFolder(DataManager.WaypointManager.UserWaypointManager) == null) {
							UserInterfaceServices.Instance.ShowMessage("You cannot import waypoints into PelroZo until you have created at least one User Waypoint Folder.");
						} else {
							UserInterfaceServices.Instance.ShowYesNo(LanguageStrings.NoticeConfirmImportWaypoints,
							                                         delegate {
								                                         ImportExternalWaypoints(importedWaypoints);
							                                         });
						}
					}

					if (!isRoute) {
						return;
					}
				}
			}

			// Reached for unmatched extensions, GPX files without waypoints and GPX routes. When
			// the file is the autosave file and its ".filename" companion exists, the saved
			// document name is restored; otherwise the filename is cleared. Any failure is
			// swallowed.
			try {
				using (Stream source = FileSystem.OpenReadStream(file)) {
					DocumentManagement.OpenRoute(file, source);
					if (StringComparer.InvariantCultureIgnoreCase.Compare(file, StorageServices.Instance.AutoSaveFile) == 0 && FileSystem.FileExists(StorageServices.Instance.AutoSaveFile + ".filename")) {
						DocumentManagement.SetFilename(File.ReadAllText(StorageServices.Instance.AutoSaveFile + ".filename", Encoding.UTF8).Trim());
					} else {
						DocumentManagement.ClearFilename();
					}
				}
			} catch {
			}
		}

		/// <summary>
		/// Runs after the user confirms: the most recently updated folder is looked up again, and
		/// its existing waypoints plus the imported ones are saved together as the new contents,
		/// with no filtering of duplicates.
		/// </summary>
		private void ImportExternalWaypoints(List<UserWaypoint> importedWaypoints) {
			UserWaypointManager manager = DataManager.WaypointManager.UserWaypointManager;
			UserWaypointFile folder = UserWaypointShell.GetMostRecentlyUpdatedWaypointFolder(manager);
			List<UserWaypoint> contents = new List<UserWaypoint>(folder.Waypoints.Entities);
			contents.AddRange(importedWaypoints);
			try {
				manager.SaveChanges(StorageServices.Instance.WaypointsPath, folder, contents);
			} catch (Exception ex) {
				UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
			}
		}


		/// <summary>
		/// Creates the terrain and plate auto-downloaders on the idle file downloader; a second
		/// call replaces both.
		/// </summary>
		internal void SetMapController(AviationMapController mapController) {
			terrainDownloader = new TerrainDownloader(IdleFileDownloader, options.TerrainDownloaderOptions, dataManager.TerrainElevation, mapController.MapView, Trip, TerrainTileDiskCache);

			// There aren't any components to speak of that are maintained between the FullScreen and non-FullScreen views so we don't keep track of which mode we're in. There's no provision for performing an action by
			// an association between a download job and the view (as opposed to that job being associated with an object which currently happens to be visible in that view).
			plateAutoDownloader = new PlateAutoDownloader(IdleFileDownloader, PlanningServices, PlateFileManager, options.PlateFilteringOptions, options.PlateDownloaderOptions, licensing);
		}

		public StateSerialization StateSerialization {
			get { return stateSerialization; }
		}

		/// <summary>
		/// Set before background loading ends so OnPostBackgroundLoad can open the route.
		/// </summary>
		public string AutoLoadRoute {
			get {
				return autoLoadRoute;
			}
			set {
				autoLoadRoute = value;
			}
		}


		public static string NewLine {
			get { return Environment.NewLine; }
		}

		public static string FriendlyDeviceType {
			get { return "PC"; }
		}

		public static string ProductName {
			get {
				return "PelroZo Plan";
			}
		}

		/// <summary>
		/// Parses Application.ProductVersion on every read, so each call returns a new Version.
		/// </summary>
		public static Version ProductVersion {
			get { return new Version(Application.ProductVersion); }
		}

		public PointToPointInspector PointToPointInspector {
			get {
				return pointToPointInspector;
			}
		}

		public PlateOverlay PlateOverlay {
			get {
				return plateOverlay;
			}
		}

		public StatusService StatusService {
			get {
				return statusService;
			}
		}

		public InactivityService InactivityService {
			get {
				return inactivityService;
			}
		}

		public MapCenteringService MapCentering {
			get { return mapCentering; }
		}

		public TerrainTileDiskCache TerrainTileDiskCache {
			get {
				return terrainTileDiskCache;
			}
		}

		public AirfieldFeedbackService AirfieldFeedbackService {
			get { return airfieldFeedbackService; }
		}

		public AirfieldExtendedFeedbackDownloader AirfieldExtendedFeedbackDownloader {
			get { return airfieldExtendedFeedbackDownloader; }
		}

		public FuelPriceManager FuelPriceManager {
			get { return fuelPriceManager; }
		}

		public FuelDownloader FuelDownloader {
			get { return fuelDownloader; }
		}

		public CloudStorage CloudStorage {
			get { return cloudStorage; }
		}

		/// <summary>
		/// The flight log shown on the main screen's map, or null when none is loaded.
		/// </summary>
		public Analysis.FlightLogsOverlay FlightLogsOverlay {
			// Dereferences Interface, so reading this before Go throws a NullReferenceException.
			get { return Interface.MainScreen.FlightLogsOverlay; }
		}

		public AirfieldLiveDataManager AirfieldFeedbackManager {
			get { return airfieldFeedbackManager; }
		}

		public AirfieldLiveExtendedDataManager AirfieldExtendedFeedbackManager {
			get { return airfieldExtendedFeedbackManager; }
		}

		public PostCodeSearch PostCodeSearch {
			get {
				return postCodeSearch;
			}
		}

		public PlateFileManager PlateFileManager {
			get { return plateFileManager; }
		}

		public SelectiveGeographyLoader SelectiveGeographyLoader {
			get { return selectiveGeographyLoader; }
		}

		public DynamicDataManager DynamicDataManager {
			get { return dynamicDataManager; }
		}

		public AupService AupService {
			get { return aupService; }
		}

		public GaforService GaforService {
			get { return gaforService; }
		}

		public SigmetService SigmetService {
			get { return sigmetService; }
		}

		public TafMetarService TafMetarService {
			get { return tafMetarService; }
		}

		public PlanningServices PlanningServices {
			get { return planningServices; }
		}

		public DocumentManagement DocumentManagement {
			get {
				return documentManagement;
			}
		}

		public UndoManager UndoManager {
			get {
				return undoManager;
			}
		}

		public AircraftManager AircraftManager {
			get {
				return aircraftManager;
			}
		}

		public NotamDownloadManager NotamDownloadManager {
			get {
				return notamDownloadManager;
			}
		}

		public AtmosphericModelDownloader AtmosphericModelDownloader {
			get {
				return atmosphericModelDownloader;
			}
		}

		public AtmosphericModelManager AtmosphericModelManager {
			get {
				return atmosphericModelManager;
			}
		}

		public RainfallDataManager RainfallDataManager {
			get {
				return rainfallDataManager;
			}
		}

		public RainfallDownloader RainfallDownloader {
			get {
				return rainfallDownloader;
			}
		}

		public CompositeTileManager CompositeTileManager {
			get {
				return compositeTileManager;
			}
		}

		public CompositeDownloader CompositeDownloader {
			get {
				return compositeDownloader;
			}
		}

		public TafMetarContainer TafMetarContainer {
			get {
				return tafMetarContainer;
			}
		}

		public BulletinDownloadManager BulletinDownloadManager {
			get {
				return bulletinDownloadManager;
			}
		}

		public GaforForecastManager GaforForecastManager {
			get {
				return gaforForecastManager;
			}
		}

		public SigmetContainer SigmetContainer {
			get {
				return sigmetContainer;
			}
		}

		public NavigationServices InFlightServices {
			get {
				return inFlightServices;
			}
		}

		public MapHighlightingService HighlightingService {
			get {
				return highlightingService;
			}
		}


		public InternetConnectivity InternetConnectivity {
			get {
				return connectivity;
			}
		}

		public UsageStatisticsManager UsageStatisticsManager {
			get {
				return usageStatisticsManager;
			}
		}

		public ConnectivityQueue ConnectivityQueue {
			get {
				return connectivityQueue;
			}
		}

		public IdleFileDownloader IdleFileDownloader {
			get { return idleFileDownloader; }
		}

		public InternetUsageManager InternetUsageManager {
			get { return internetUsageManager; }
		}

		public LicensingService Licensing {
			get {
				return licensing;
			}
		}

		public DataManager DataManager {
			get {
				return dataManager;
			}
		}

		public Trip Trip {
			get {
				return trip;
			}
		}

		/// <summary>
		/// The activity is stored before GoInternal so that events raised during loading already
		/// find Interface set.
		/// </summary>
		public void Go(Activity1 @interface) {
			this.@interface = @interface;
			GoInternal();
		}

		public Activity1 Interface {
			get { return @interface; }
		}

		/// <summary>
		/// Settings are read from file before the initial chart load, which then drives the
		/// background-load handlers.
		/// </summary>
		private void GoInternal() {
			stateSerialization.LoadSettingsFromSettingsFile();
			SetProductSpecificOptions();
			DataManager.PerformInitialChartLoad();
		}

		public Options Options {
			get {
				return options;
			}
		}

		/// <summary>
		/// Marshals an operation onto the UI thread through the main activity. If no activity is
		/// attached, or it is finishing, the operation is dropped silently.
		/// </summary>
		public void EnqueueOperation(Action operation) {
			if (Interface != null && !Interface.IsFinishing) {
				Interface.RunOnUiThread(operation);
			}
		}

		/// <summary>
		/// Runs the action on the UI thread as EnqueueOperation does; false when there is no
		/// activity to run it on.
		/// </summary>
		public bool RunOnUIThread(Action action) {
			if (Interface == null || Interface.IsFinishing) {
				return false;
			}
			Interface.RunOnUiThread(action);
			return true;
		}

		/// <summary>
		/// A file that the selective geography loader can handle is refused here, so it is loaded
		/// selectively rather than in full; every other file is allowed.
		/// </summary>
		public bool CanLoadData(ChartFileEmbeddedFile file) {
			if (SelectiveGeographyLoader.CanBeLoadedSelectively(file.Filename)) {
				return false;
			}
			return true;
		}
	}

}
