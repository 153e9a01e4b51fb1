/*
 * Holds the map data store and every aeronautical entity manager for the application, wires them
 * together in the constructor, and routes loaded data packages into the right manager. Chart
 * loading runs on a dedicated background thread started by NotifyChartFilesChanged. That thread
 * loads packaged geography on the first run, asks ChartLoader for charts and loads custom data
 * files. It then enqueues post-load work and status updates on the host. NotifyCustomDataChanged
 * reloads only the custom package, synchronously on the calling thread. LoadDataFileContents
 * chooses a loader from the file-name suffix, and LoadOrUnloadEntityPackage chooses a manager from
 * the package's entity type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Class to represent the state of the current application, including
	/// data managers for all the aeronautical objects.
	/// </summary>
	public class DataManager : IDisposable
	{
		/// <summary>
		/// Receives deferred operations (status changes, post-load refresh) from the loader thread
		/// through EnqueueOperation.
		/// </summary>
		private IDataManagerHost host;
		private string packagedResourcesPath;
		/// <summary>
		/// Directory scanned for custom data files; AnalyseCharts reads its Length, so it is
		/// expected to be non-null.
		/// </summary>
		private string customDataPath;

		/// <summary>
		/// Set by Dispose; once true, LoadDataFileContents returns null without reading the stream.
		/// </summary>
		private bool disposed;
		private bool isBackgroundLoading;
		/// <summary>
		/// Set when PerformInitialChartLoad starts the load, not when it finishes, so a second call
		/// throws even while the first load is still running.
		/// </summary>
		private bool initialLoadCompleted;
		/// <summary>
		/// Volatile because the loader thread clears it while callers of NotifyChartFilesChanged
		/// read it from other threads; while true, new load requests are dropped rather than
		/// queued.
		/// </summary>
		private volatile bool loadingCharts;
		private string backgroundLoadingStatus;
		/// <summary>
		/// The single chart built from the custom data directory, kept so NotifyCustomDataChanged
		/// can unload it before reloading; null when no custom files were found.
		/// </summary>
		private LoadedChartFile customPackage;

		private ChartLoader chartLoader;
		private MapDataManager mapDataManager;
		private WaypointManager waypointManager;
		private ObstructionManager obstructionManager;
		private SpotElevation2Manager spotElevationManager;
		private AirspaceManager airspaceManager;
		private AirspaceAlterationsManager airspaceAlterationsManager;
		private GeographyManager geographyManager;
		private PointGeographyManager pointGeographyManager;
		private TerrainElevationProvider terrainElevation;
		private NotamManager notamManager;
		private AupManager aupManager;
		private AirwayManager airwayManager;
		private MagneticDeclination magneticDeclination;
		/// <summary>
		/// Created lazily on the first MefService access.
		/// </summary>
		private GridMefService mefService;

		/// <summary>
		/// Event raised when BackgroundLoadingStatus may have changed.
		/// </summary>
		public event EventHandler BackgroundLoadingStatusChanged;

		/// <summary>
		/// Event raised immediately before the initial background load begins.
		/// </summary>
		public event EventHandler PreBackgroundLoad;

		/// <summary>
		/// Event raised immediately after the initial background load has finished.
		/// </summary>
		public event EventHandler PostBackgroundLoad;

		/// <summary>
		/// Event raised when charts have been loaded or unloaded.
		/// </summary>
		public event EventHandler ChartsChanged;

		/// <summary>
		/// Initialises a new instance of <see cref="DataManager"/> using the specified paths
		/// and manager host.
		/// </summary>
		/// <param name="host">The <see cref="IDataManagerHost"/> used to run operations
		/// on behalf of this <see cref="DataManager"/>.</param>
		/// <param name="packagedResourcesPath">The path holding the packaged resources.</param>
		/// <param name="chartsTerrainPath">The path holding charts and terrain.</param>
		/// <param name="customDataPath">The path holding custom data files.</param>
		public DataManager(IDataManagerHost host, string packagedResourcesPath,
			string chartsTerrainPath, string customDataPath)
		{
			// Managers are built in dependency order: map data first, then airspace before the
			// airway and AUP managers that take it, and the alterations manager before the NOTAM
			// and AUP managers.
			this.host = host;
			this.packagedResourcesPath = packagedResourcesPath;
			this.customDataPath = customDataPath;

			this.mapDataManager = new MapDataManager();
			this.waypointManager = new WaypointManager(this.MapData);
			this.obstructionManager = new ObstructionManager(this.MapData);
			this.spotElevationManager = new SpotElevation2Manager(this.MapData);
			this.airspaceManager = new AirspaceManager(this.MapData);
			// Any change to airspace entities invalidates alterations that refer to them, so
			// OnAirspaceChanged clears them and notifies the NOTAM and AUP managers.
			this.airspaceManager.EntitiesChanged += this.OnAirspaceChanged;
			this.airspaceAlterationsManager = new AirspaceAlterationsManager();
			this.airwayManager = new AirwayManager(this.MapData, this.airspaceManager);
			this.geographyManager = new GeographyManager(this.MapData);
			this.pointGeographyManager = new PointGeographyManager(this.MapData);
			// The AirspaceAlterationsManager property only returns the field assigned two lines
			// above, so the alterations manager already exists here.
			this.notamManager = new NotamManager(this.MapData, this.AirspaceAlterationsManager);
			this.aupManager = new AupManager(this.airspaceManager, this.airspaceAlterationsManager);
			// The terrain provider gets the same charts/terrain directory that ChartLoader
			// receives below.
			this.terrainElevation = new TerrainElevationProvider(chartsTerrainPath);

			// Try to open the magnetic model file.
			const string magneticDeclinationFilename = "WMM2020.COF";
			// The magnetic model is read from the packaged resources directory. If the file is
			// absent, the declination object is still created, with a null stream, so the field is
			// never null after construction.
			string magneticDeclinationPath = Path.Combine(this.PackagedResourcesPath, magneticDeclinationFilename);
			if (FileSystem.FileExists(magneticDeclinationPath))
			{
				// The stream is disposed as soon as the constructor call returns, so
				// MagneticDeclination must read everything it needs while being constructed.
				using (Stream stream = FileSystem.OpenReadStream(magneticDeclinationPath))
					this.magneticDeclination = new MagneticDeclination(stream);
			}
			else
				this.magneticDeclination = new MagneticDeclination(null);

			// Both static consumers are given the same instance; the MagneticDeclination setter
			// later re-registers only with RadioAid.
			RadioAid.SetMagneticDeclinationCalculator(this.magneticDeclination);
			AerodromeLoader.SetMagneticDeclinationCalculator(this.magneticDeclination);

			// Places one MaximumElevationFigureEntity directly in the map data, without an entity
			// package.
			this.mapDataManager.AddEntitiesCore(new MaximumElevationFigureEntity[1]
				{new MaximumElevationFigureEntity()});

			// Created last, after every manager, because the loader is handed this fully built
			// DataManager.
			this.chartLoader = new ChartLoader(this, chartsTerrainPath);
		}

		/// <summary>
		/// Builds the built-in mountain pass waypoints from an embedded CSV table and adds them as
		/// a single package to the miscellaneous waypoint manager. Called only from the initial
		/// load in AnalyseCharts.
		/// </summary>
		private void AddMountainPasses()
		{
			// Columns are name, height in metres, position, a value halved into a byte, and an
			// optional flight level. Positions come in several notations, which is why
			// ParseForgiving is used below.
			const string mountainPasses =
				"Albula,2312,N463500.00 E0095030.00,250,\r\n" +
				"Bernina,2328,4624.744N 01001.71E,290,8600\r\n" +
				"Flüela,2383,464501N 0095652E,320,\r\n" +
				"Forclaz,1526,460332N 0070008E,250,\r\n" +
				"Furka,2431,463422N 0082500E,250,\r\n" +
				"Gemmi,2270,462352N 0073649E,5,9200\r\n" +
				"Glaubenbühl,1611,464912N 0080539E,255,\r\n" +
				"Grand St. Bernard,2469,455208N 0071014E,260,9500\r\n" +
				"Grimsel,2165,4633.72N 00820.34E,280,9200\r\n" +
				"Grosse Scheidegg,1962,4639.54N 00806.78E,15,\r\n" +
				"Ibergeregg,1406,470103N 0084400E,45,\r\n" +
				"Jaun,1509,463527N 0072020E,285,\r\n" +
				"Julier,2284,4628.32N 00943.74E,270,8600\r\n" +
				"Klausen,1948,465205N 0085120E,265,\r\n" +
				"Lenzerheide,1549,464523N 0093334E,20,8600\r\n" +
				"Livigno,2315,462633N 0100325E,,\r\n" +
				"Lukmanier,1915,463346N 0084803E,360,7500\r\n" +
				"Maloja,1815,4624.06N 00941.7E,35,7200\r\n" +
				"Pas de Morgins,1369,461459N 0065045E,345,\r\n" +
				"Rawil,2429,462300N 0072630E,200,\r\n" +
				"Mosses,1445,462411.46N 0070608.34E,360,\r\n" +
				"Nufenen,2478,462841N 0082335E,260,9200\r\n" +
				"Oberalp,2044,4639.54N 00840.26E,310,\r\n" +
				"Ofen (Fuorn Pass),2149,4638.472N 01017.598E,290,\r\n" +
				"Pillon,1546,462125N 0071256E,260,\r\n" +
				"Pragel,1550,N470000.00 E0085207.00,15,\r\n" +
				"San Bernardino,2065,N462946 E0091013,10,\r\n" +
				"Sanetsch,2242,461949N 0071710E,280,8400\r\n" +
				"Simplon,2005,461506N 0080200E,255,8300\r\n" +
				"Splügen,2113,463020N 0091949E,335,8000\r\n" +
				"St. Gotthard,2108,463333N 0083341E,345,8200\r\n" +
				"Strela,2352,464846.44N 0094746.32E,310,\r\n" +
				"Susten,2224,4643.8N 00826.94E,260,\r\n" +
				"Umbrail,2501,463235N 0102602E,5,\r\n" +
				"San Giacomo,2313,462733N 0082709E,60,\r\n" +
				"Septimer,2310,4625.2N 00938.28E,10,\r\n" +
				"Riseten,2189,465841N 0091448E,270,\r\n" +
				"Panix,2404,465121N 0090614E,75,\r\n" +
				"Kisten,2503,464927N 0090126E,140,\r\n" +
				"Kunkels,1357,465122N 0092442E,160,\r\n" +
				"Sattelegg,1190,470738N 0085048E,60,\r\n" +
				"Greina,2355,463645N 0085738E,80,\r\n" +
				"San Jorio,2012,461000N 0090933E,90,\r\n" +
				"Segnas,2625,465411N 0091329E,280,\r\n" +
				"Gailbergsattel,981.1512,N464259.30 E0125805.25,340,\r\n" +
				"Plöckenpass,1356.97,N463613.00 E0125642.35,0,\r\n" +
				"Cason di Lanza,1552.042,N463326.15 E0131632.85,290,\r\n" +
				"Seeberg,1215.238,N462508.40 E0143135.75,30,\r\n" +
				"Gemstelpass,1676.095,N471607.30 E0100748.85,80,\r\n" +
				"Flexenpass,1773.022,N470928.90 E0100955.05,0,\r\n" +
				"Arlberg,1793.138,N470746.75 E0101242.55,330,\r\n" +
				"Zeinisjoch,1842.211,N465831.10 E0100831.90,290,\r\n" +
				"Schlappiner Joch,2200.961,N465528.30 E0095425.70,30,\r\n" +
				"Bielerhöhe,2036.978,N465508.60 E0100622.85,80,\r\n" +
				"Kalser Tauern,2514.905,N470726.00 E0123721.00,60,\r\n" +
				"Futschöl,2768.194,N465155.90 E0101253.70,0,\r\n" +
				"Fernpass,1211.885,N472151.40 E0105019.65,135,\r\n" +
				"Hahntennjoch,1894.027,N471713.25 E0103924.70,90,\r\n" +
				"Grießenpass,975.0552,N472710.10 E0123952.55,280,\r\n" +
				"Gschütt,957.072,N473524.80 E0133003.25,80,\r\n" +
				"Pötschenpass,993.0384,N473720.55 E0134140.80,130,\r\n" +
				"Pyhrn,954.024,N473716.20 E0141803.70,40,\r\n" +
				"Schoberpass,849.1728,N472656.50 E0144019.60,110,\r\n" +
				"Präbichl,1232.002,N473126.35 E0145653.00,140,\r\n" +
				"Seebergsattel,1217.981,N473737.00 E0151749.40,60,\r\n" +
				"Klammhöhe,618.1344,N480343.85 E0155046.05,30,\r\n" +
				"Timmelsjoch,2491.13,N465419.25 E0110553.20,100,\r\n" +
				"Brennerpass,1374.038,N470016.05 E0113032.75,30,\r\n" +
				"Gerlos,1531.01,N471433.10 E0120645.35,90,\r\n" +
				"Thurn,1274.064,N471830.00 E0122429.35,340,\r\n" +
				"Hundskehljoch,2558.796,N470335.40 E0120344.95,0,\r\n" +
				"Staller Sattel,2051.914,N465327.70 E0121124.30,90,\r\n" +
				"Brennkogelscharte,2576.17,N470457.80 E0125033.45,340,\r\n" +
				"Katschberg,1641.043,N470334.20 E0133659.65,350,\r\n" +
				"Turracherhöhe,1794.967,N465454.60 E0135232.05,340,\r\n" +
				"Hohentauern,1274.064,N472603.00 E0142901.00,90,\r\n" +
				"Penser Joch,2211,464908N 0112632E,90,\r\n" +
				"Monte Giovo,2094,N465021 E0111912,90,\r\n" +
				"Gardena,2136,463300N 0114834E,70,\r\n" +
				"Sella,2218,463031N 0114546E,110,\r\n" +
				"Croce di Comelico,1636,463921.51N 0122512.62E,130,\r\n" +
				"Gampen,1518,463149N 0110643E,20,\r\n" +
				"Gavia,2621,462037N 0102915E,75,\r\n" +
				"Tonale,1883,461529N 0103451E,80,\r\n" +
				"Campolongo,1875,463112N 0115227E,10,\r\n" +
				"Foscagno,2291,46.495N 010.209E,135,\r\n" +
				"Cercen,2624,N462245 E0104340,10,\r\n" +
				"Giau,2236,462857N 0120314E,60,\r\n" +
				"Valparola,2168,463236N 0115825E,150,\r\n" +
				"Falzarego,2105,463108N 0120034E,90,\r\n" +
				"Fedaia,2057,462713N 0115320E,110,\r\n" +
				"Niger,1688,462726N 0113509E,90,\r\n" +
				"Karer,1745,462424N 0113625E,160,\r\n" +
				"Lavazè,1808,N462116 E0112932,50,\r\n" +
				"Cinque Croci,2016,461031.12N 0113300.68E,60,\r\n" +
				"Manghen,2047,461031N 0112621E,110,\r\n" +
				"Reschen,1504,465053N 0103018E,0,";

			// Collected as Waypoint so the list can be wrapped directly in an
			// EntityPackage<Waypoint> for the miscellaneous manager.
			List<Waypoint> passes = new List<Waypoint>();

			foreach (string[] row in Csv.ParseCsvStream(new StringReader(mountainPasses)))
			{
				string name = row[0];
				// Divides metres by 0.3048 to get feet and truncates to short: "2312" gives
				// 7585.3, stored as 7585, and "981.1512" gives exactly 3219. Invariant culture
				// keeps the decimal point from being read as a thousands separator.
				short height = (short) (float.Parse(row[1], CultureInfo.InvariantCulture) / 0.3048f);
				// ParseForgiving accepts the mixed notations in the table, e.g. "N463500.00
				// E0095030.00" and "4624.744N 01001.71E".
				EarthPosition position = EarthPosition.ParseForgiving(row[2]);
				// An empty fourth column is stored as 255; otherwise the integer is halved with
				// integer division, so "250" becomes 125 and "5" becomes 2. Values of 512 or more
				// would wrap when cast to byte.
				byte heightAgl = (row[3].Length == 0 ? (byte) 255 : (byte) (int.Parse(row[3], CultureInfo.InvariantCulture) / 2));
				// An empty fifth column gives 0, so "Livigno" and most other rows have no flight
				// level, while "Bernina" gets 8600.
				short flightLevel = (row[4].Length == 0 ? (short) 0 : short.Parse(row[4], CultureInfo.InvariantCulture));

				MountainPass mp = new MountainPass(position, name, height, flightLevel, heightAgl);
				passes.Add(mp);
			}

			((EntityManager<Waypoint>) this.WaypointManager.MiscWaypointManager).AddPackage(new EntityPackage<Waypoint>(passes.AsReadOnly()), true);
		}

		/// <summary>
		/// Builds polyline country and province name labels from embedded coordinate lists and adds
		/// them to the geography manager as one package. Called only during the initial background
		/// load.
		/// </summary>
		private void AddCountryNameLines()
		{
			// Labels without explicit scales are shown from scale 3,000,000 upward. Canada is
			// limited to 15,000,000 and above, and its provinces and territories to 3,000,000 up
			// to (not including) 15,000,000. At any scale in that range, only one of the two kinds
			// is shown.
			GeographyEntity[] countryNameLines = new GeographyEntity[]
			{
				// EUROPEAN COUNTRIES
				this.CreateCountryLabel("United Kingdom", "N572931.40 W0050222.90,N561134.85 W0034324.95,N544841.30 W0022818.10,N533053.35 W0013618.00,N513346.25 W0004417.85"),
				this.CreateCountryLabel("Ireland", "N534800.60 W0091832.30,N533853.60 W0081458.85,N532618.25 W0071907.60,N530752.90 W0062120.80"),
				this.CreateCountryLabel("Portugal", "N374528.85 W0080325.50,N391254.90 W0081458.85,N402651.80 W0080325.50,N411916.90 W0073041.00"),
				this.CreateCountryLabel("Spain", "N402059.80 W0055618.55,N410908.60 W0032018.20,N414347.65 W0010333.45,N420351.90 E0010137.90"),
				this.CreateCountryLabel("France", "N463505.70 W0001720.05,N471710.65 E0021449.20,N474822.70 E0041805.00,N481759.30 E0064427.55"),
				this.CreateCountryLabel("Belgium", "N505813.30 E0032018.20,N504224.60 E0043427.25,N502059.05 E0053956.30"),
				this.CreateCountryLabel("Netherlands", "N515215.95 E0044013.95,N522004.05 E0051005.10,N524659.85 E0054445.20,N531155.40 E0063058.60"),
				this.CreateCountryLabel("Germany", "N505056.10 E0071223.15,N510641.90 E0083316.65,N511958.05 E0100152.40,N513046.55 E0112637.05,N513945.05 E0124828.35,N514654.60 E0135846.25"),
				this.CreateCountryLabel("Switzerland", "N464102.75 E0063840.85,N464659.20 E0073041.00,N465135.95 E0083023.30,N465334.40 E0093552.35"),
				this.CreateCountryLabel("Austria", "N470603.15 E0124828.35,N471710.65 E0140041.80,N473328.00 E0150415.30,N475803.90 E0160202.10"),
				this.CreateCountryLabel("Czechia", "N495503.50 E0125903.90,N495234.60 E0141704.05,N494736.50 E0153210.90,N493930.90 E0164033.30,N492353.35 E0175735.65"),
				this.CreateCountryLabel("Poland", "N525727.65 E0153602.00,N524330.05 E0175051.20,N522114.60 E0195602.60,N514431.50 E0223358.50"),
				this.CreateCountryLabel("Italy", "N450350.20 E0103632.50,N435017.15 E0112734.80,N424755.90 E0123557.20,N415350.55 E0135650.70,N410908.60 E0152330.90"),
				this.CreateCountryLabel("Norway", "N590738.70 E0071907.60,N603731.20 E0080325.50,N615043.70 E0085330.05,N630345.20 E0101423.55"),
				this.CreateCountryLabel("Sweden", "N594000.05 E0135552.90,N613322.80 E0143033.00,N632342.40 E0152819.80,N645916.05 E0165108.85,N662231.50 E0184251.30"),
				this.CreateCountryLabel("Finland", "N610155.70 E0225118.50,N615138.20 E0244456.55,N624520.10 E0262505.65,N634559.20 E0272839.10,N645600.40 E0275145.85,N661400.65 E0273621.35,N672047.60 E0264421.25"),
				this.CreateCountryLabel("Estonia", "N585744.30 E0235256.45,N585046.50 E0250021.00,N583646.75 E0260550.05,N581939.40 E0265945.70"),
				this.CreateCountryLabel("Latvia", "N570123.90 E0243714.30,N565156.60 E0254438.90,N563916.50 E0263443.45,N561447.60 E0273425.80"),
				this.CreateCountryLabel("Lithuania", "N554017.60 E0213807.25,N554017.60 E0223749.60,N553451.40 E0233340.85,N552356.70 E0242932.05,N550304.40 E0253305.55"),
				this.CreateCountryLabel("Belarus", "N525837.25 E0244456.55,N532142.70 E0263834.55,N534110.55 E0282625.90,N535557.60 E0303528.40"),
				this.CreateCountryLabel("Ukraine", "N492238.10 E0241954.25,N493353.95 E0264421.25,N493623.80 E0292608.25,N492738.80 E0320013.05,N490732.95 E0343613.40,N482813.25 E0372542.65"),
				this.CreateCountryLabel("Moldova", "N480821.80 E0273523.60,N474743.85 E0280905.85,N472539.50 E0283603.70,N470207.05 E0285030.40,N464023.10 E0285519.30"),
				this.CreateCountryLabel("Romania", "N454946.65 E0214353.95,N455348.10 E0230643.00,N454826.10 E0242345.40,N453338.05 E0254830.00,N450511.80 E0272643.55,N445418.10 E0275732.50"),
				this.CreateCountryLabel("Slovakia", "N481251.50 E0173331.15,N483435.95 E0184446.90,N484835.00 E0194624.80,N485339.15 E0204411.60,N485726.95 E0214002.80"),
				this.CreateCountryLabel("Hungary", "N465215.40 E0170437.75,N465334.40 E0182335.70,N470642.50 E0194820.35,N473406.95 E0211656.10"),
				this.CreateCountryLabel("Slovenia", "N455307.85 E0135748.50,N460109.90 E0142935.20,N461310.80 E0150904.20,N462748.40 E0154344.25"),
				this.CreateCountryLabel("Croatia", "N454544.95 E0160202.10,N453700.25 E0164033.30,N452814.20 E0173331.15,N452410.90 E0183704.65"),
				this.CreateCountryLabel("Bosnia & Herzegovina", "N444850.40 E0161042.10,N443427.90 E0163446.60,N441839.10 E0170633.35,N440532.05 E0173917.85,N435427.05 E0180713.45,N434114.65 E0184642.45"),
				this.CreateCountryLabel("Bulgaria", "N423346.40 E0230154.10,N423138.70 E0240723.10,N423554.00 E0251545.50,N424631.10 E0263639.00,N425706.40 E0272936.90"),
				this.CreateCountryLabel("Greece", "N400745.85 E0211011.65,N392106.85 E0212340.55,N383742.15 E0214100.60,N375305.25 E0220211.75,N371151.30 E0222811.80"),
				this.CreateCountryLabel("Serbia", "N454014.15 E0193733.20,N450544.45 E0201103.95,N442825.35 E0204032.00,N434657.00 E0210925.40,N424920.70 E0213600.15"),
				this.CreateCountryLabel("Montenegro", "N423130.15 E0183911.75,N424117.05 E0185338.45,N424855.25 E0190949.15,N425334.80 E0192818.50,N425723.30 E0195453.25"),
				this.CreateCountryLabel("Albania", "N421425.85 E0194245.20,N412731.10 E0200039.95,N405006.00 E0200735.95,N401219.60 E0200701.30"),
				this.CreateCountryLabel("North Macedonia", "N412705.10 E0204728.00,N413845.60 E0214221.50,N414814.85 E0223933.60"),
				this.CreateCountryLabel("Turkey", "N381504.45 E0283017.05,N384943.35 E0310519.60,N391424.40 E0341755.55,N392151.55 E0373031.50,N391125.35 E0421045.50"),
				this.CreateCountryLabel("Denmark", "N560508.50 E0081458.85,N555736.45 E0093552.35,N554543.10 E0105254.75,N553029.90 E0120957.15"),
				this.CreateCountryLabel("Luxembourg", "N500428.10 E0060055.90,N495632.80 E0060009.65,N494806.30 E0060251.45,N494222.90 E0060705.70,N493239.00 E0061815.95"),
				this.CreateCountryLabel("Iceland", "N644952.50 W0213611.70,N644001.00 W0200833.70,N643732.50 W0181944.60,N644611.10 W0163251.05,N650408.75 W0145437.50"),
				this.CreateCountryLabel("Greenland", "N690057.80 W0481935.15,N691420.65 W0433921.20,N692432.65 W0371800.40,N692412.35 W0294817.20"),
				this.CreateCountryLabel("Cyprus", "N345151.05 E0323038.90,N345538.55 E0325236.25,N350409.70 E0332129.65,N351405.00 E0334436.40"),
				this.CreateCountryLabel("Georgia", "N414639.50 E0450319.45,N420945.60 E0432916.00,N422554.65 E0421341.05,N423931.35 E0404530.30"),
				this.CreateCountryLabel("Russia", "N561712.00 E0354504.65,N582542.95 E0422932.20,N595207.35 E0493050.85,N605359.00 E0570816.30"),

				// AFRICAN COUNTRIES
				this.CreateCountryLabel("DR Congo", "S020900.70 E0185033.55,S022228.95 E0215918.40,S025902.20 E0243323.20,S042140.95 E0273621.35"),
				this.CreateCountryLabel("Kenya", "N024338.85 E0360058.00,N011310.95 E0373520.40,S001915.60 E0385027.25,S020118.75 E0400338.55"),
				this.CreateCountryLabel("Tanzania", "S051720.25 E0310617.35,S065500.20 E0330346.50,S083414.30 E0353400.15,S095017.05 E0382916.10"),
				this.CreateCountryLabel("Angola", "S121549.45 E0143619.65,S120431.70 E0171220.00,S115852.60 E0193647.00,S120045.65 E0214940.60"),
				this.CreateCountryLabel("Zambia", "S152249.25 E0241016.45,S150222.60 E0263834.55,S142507.40 E0290106.00,S131403.45 E0313119.65"),
				this.CreateCountryLabel("Malawi", "S121742.40 E0335937.75,S131940.85 E0340328.85,S141355.60 E0342048.90,S152632.05 E0350506.75"),
				this.CreateCountryLabel("Mozambique", "S190710.55 E0335155.50,S175557.35 E0353751.30,S162738.65 E0371213.70,S143618.65 E0381000.50,S122321.05 E0384636.15"),
				this.CreateCountryLabel("Zimbabwe", "S184518.90 E0265554.60,S191427.15 E0281843.65,S192521.40 E0294915.00,S192710.35 E0315230.80"),
				this.CreateCountryLabel("Botswana", "S235346.10 E0210522.75,S232904.60 E0225900.75,S225007.20 E0245238.80,S214036.20 E0264616.80"),
				this.CreateCountryLabel("Namibia", "S184329.45 E0151842.00,S205920.45 E0160104.30,S231828.25 E0170242.20,S255601.90 E0184838.00"),
				this.CreateCountryLabel("South Africa", "S310852.10 E0190206.90,S304046.70 E0220856.20,S295232.65 E0243909.85,S282141.35 E0272056.90,S254537.90 E0302746.20"),
				this.CreateCountryLabel("Morocco", "N234311.75 W0142446.30,N262851.80 W0123303.85,N284341.00 W0095703.50,N304046.70 W0065952.00,N321740.50 W0040827.20"),
				this.CreateCountryLabel("Algeria", "N274040.30 W0061701.35,N281439.15 W0035636.05,N284323.70 W0005000.80,N291200.40 E0031026.10,N292344.95 E0060138.05,N292846.50 E0080053.80"),

				// NORTH AMERICAN COUNTRIES
				this.CreateCountryLabel("United States of America", "N404045.80 W1174139.70,N380644.85 W1005324.20,N363453.15 W0824121.80"),
				this.CreateCountryLabel("Canada", "N531413.75 W1140401.45,N530902.20 W0954319.10", 15000000, int.MaxValue),
				this.CreateCountryLabel("Yukon", "N640346.30 W1394547.00,N622122.10 W1301932.45", 3000000, 15000000),
				this.CreateCountryLabel("Northwest Territories", "N675837.20 W1301923.00,N655741.25 W1255141.00,N640838.20 W1202229.05,N623934.55 W1135524.20,N614353.75 W1071014.10", 3000000, 15000000),
				this.CreateCountryLabel("Nunavut", "N662652.70 W1032933.80,N650559.80 W0920402.00", 3000000, 15000000),
				this.CreateCountryLabel("Quebec", "N512858.65 W0765245.50,N511055.60 W0665737.55", 3000000, 15000000),
				this.CreateCountryLabel("Ontario", "N502820.90 W0920540.80,N495846.60 W0813357.25", 3000000, 15000000),
				this.CreateCountryLabel("Manitoba", "N555002.90 W1005910.90,N553807.20 W0921714.20", 3000000, 15000000),
				this.CreateCountryLabel("Saskatchewan", "N570946.15 W1092934.20,N532835.90 W1022004.40", 3000000, 15000000),
				this.CreateCountryLabel("Alberta", "N554333.00 W1190917.65,N545945.70 W1102916.55", 3000000, 15000000),
				this.CreateCountryLabel("British Columbia", "N584908.60 W1322411.40,N543824.60 W1255855.10,N523144.40 W1222717.45,N502208.25 W1182454.75", 3000000, 15000000),
				this.CreateCountryLabel("Novia Scotia", "N440613.55 W0654719.60,N444200.10 W0643506.15,N445539.90 W0635146.05,N452330.30 W0620452.50", 3000000, 15000000),
				this.CreateCountryLabel("New Brunswick", "N474044.20 W0675110.10,N470111.90 W0670422.00,N462907.95 W0661659.25,N455644.90 W0650520.45,N455131.30 W0645312.40", 3000000, 15000000),
				this.CreateCountryLabel("Newfoundland and Labrador", "N475140.30 W0585621.45,N481603.10 W0565256.05,N484214.70 W0551502.80,N490924.40 W0540620.60", 3000000, 15000000),
			};

			// The second argument to AddPackage is true in every manager call in this class.
			this.GeographyManager.AddPackage(new EntityPackage<GeographyEntity>(countryNameLines), true);
		}

		/// <summary>
		/// Uses the default scale range: minimum 3,000,000 inclusive, maximum int.MaxValue
		/// exclusive.
		/// </summary>
		NameLine CreateCountryLabel(string countryName, string concatenatedCoordinates)
		{
			return this.CreateCountryLabel(countryName, concatenatedCoordinates, 3000000, int.MaxValue);
		}

		/// <summary>
		/// Splits the comma-separated coordinate string and parses each part strictly with
		/// EarthPosition.Parse. The result is a polyline name line with the given inclusive minimum
		/// and exclusive maximum scales.
		/// </summary>
		NameLine CreateCountryLabel(string countryName, string concatenatedCoordinates,
			int minScaleInclusive, int maxScaleExclusive)
		{
			// The string must not contain spaces after commas, since each piece goes straight to
			// EarthPosition.Parse.
			string[] splitCoordinates = concatenatedCoordinates.Split(',');
			EarthPosition[] coordinates = new EarthPosition[splitCoordinates.Length];
			for (int i = 0; i < splitCoordinates.Length; ++i)
				coordinates[i] = EarthPosition.Parse(splitCoordinates[i]);

			NameLine line = new NameLine(new PolylineGeometry(coordinates), SceneryLabelType.Country, countryName);
			line.SetScales(minScaleInclusive, maxScaleExclusive);
			return line;
		}

		/// <summary>
		/// Gets entities matching a particular filter string.
		/// </summary>
		/// <param name="searchText">The case-insensitive string to search for.</param>
		/// <returns>Entities with a matching identifier or name.</returns>
		public IEnumerable<Entity> SearchEntities(string searchText)
		{
			// Airway.
			if (Regex.IsMatch(searchText, @"^([A-Za-z]{1,2})([0-9]{1,3})$"))
			{
				// Results are produced lazily by the iterator, so no manager is queried until the
				// caller enumerates. The airway test above requires 1–2 letters then 1–3 digits
				// and nothing else: "L9" and "ul612" match, "L9X" does not.
				string identifier = searchText.ToUpper(CultureInfo.InvariantCulture);

				// Each matching airway is returned as one merged section spanning all its
				// sections, rather than as separate sections.
				foreach (Airway airway in this.AirwayManager.FindAirways(identifier))
				{
					AirwaySection section = this.CreateMonolithicAirwaySection(airway);
					yield return section;
				}
			}


			// Airspace.
			if (Regex.IsMatch(searchText, @"^([A-Z]{2,10})([0-9]{1,10})", RegexOptions.IgnoreCase))
			{
				// The airspace test above needs 2–10 letters followed by at least one digit, is
				// case-insensitive and is not anchored at the end. "EGR101A" matches and "L9" does
				// not, while "UL9" matches both the airway and airspace tests, so it can return
				// both kinds.
				foreach (AirspaceEntity entity in this.AirspaceManager.FindAirspacesByIdentifier(searchText))
					yield return entity;
			}

			// Find name match.
			bool forceCaseInsensitive = searchText == searchText.ToUpperInvariant();
			// forceCaseInsensitive is true when uppercasing changes nothing, for example "LONDON"
			// or "123". Such text skips the spot-elevation name search below, so only text
			// containing at least one lowercase letter triggers it.
			CompareInfo compareInfo = CultureInfo.InvariantCulture.CompareInfo;

			// The name search also needs at least 3 characters, so "Mt" returns no spot
			// elevations.
			if (!forceCaseInsensitive && searchText.Length >= 3)
			{
				foreach (SpotElevation entity in this.SpotElevationManager)
				{
					// IgnoreNonSpace drops diacritics as well as case, so "fluela" finds a name
					// spelled "Flüela". Entities with a null name are skipped.
					if (entity.Name != null && compareInfo.IndexOf(entity.Name, searchText, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) != -1)
						yield return entity;
				}
			}
		}

		/// <summary>
		/// Merges all sections of an airway into one section covering every point, with the lowest
		/// minimum level and the highest maximum level. The CleverData of the first section is
		/// reused for the merged section.
		/// </summary>
		private AirwaySection CreateMonolithicAirwaySection(Airway airway)
		{
			// Points are appended in section order without removing duplicates, so a point shared
			// by two adjacent sections appears twice.
			List<EarthPosition> positions = new List<EarthPosition>();
			// Start values make the first section win both comparisons: anything below altitude
			// 999999 replaces min, and anything above sea level replaces max.
			VerticalPosition min = VerticalPosition.Altitude(999999);
			VerticalPosition max = VerticalPosition.SeaLevel;

			foreach (AirwaySection section in airway.Sections)
			{
				positions.AddRange(section.Geometry.Points);

				// Levels are compared by GetAltitude(0). With section minima of 2000 and 4500, min
				// ends at 2000; with maxima of 9500 and 24500, max ends at 24500.
				if (section.MinimumLevel.GetAltitude(0) < min.GetAltitude(0))
					min = section.MinimumLevel;

				if (section.MaximumLevel.GetAltitude(0) > max.GetAltitude(0))
					max = section.MaximumLevel;
			}

			// The level objects are kept as they are, so the merged section keeps whatever kind of
			// VerticalPosition (altitude or otherwise) won the comparison.
			AirwaySection overallSection = new AirwaySection(new PolylineGeometry(positions.ToArray()),
				min, max, airway.Sections[0].CleverData);
			Airway overallAirway = new Airway(airway.Identifier, string.Empty, new AirwaySection[1] { overallSection });

			return overallSection;
		}

		/// <summary>
		/// Handler for the airspace manager's EntitiesChanged event, subscribed in the constructor.
		/// </summary>
		private void OnAirspaceChanged(object sender, EventArgs e)
		{
			// Must clear airspace alterations as all indexes are now wrong.

			this.airspaceAlterationsManager.Clear();
			// The NOTAM and AUP managers are notified only after alterations are cleared, so they
			// never see alterations referring to the old airspace list.
			this.notamManager.NotifyAirspaceChanged();
			this.aupManager.NotifyAirspaceChanged();
		}

		/// <summary>
		/// Raises the <see cref="DataManager.ChartsChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="System.EventArgs"/> that
		/// contains the event data.</param>
		protected virtual void OnChartsChanged(EventArgs e)
		{
			// Event raisers invoke handlers on the calling thread. PreBackgroundLoad and
			// PostBackgroundLoad are raised directly on the chart loader thread. ChartsChanged and
			// BackgroundLoadingStatusChanged are raised from host-enqueued operations or from
			// NotifyCustomDataChanged on its caller's thread.
			if (this.ChartsChanged != null)
				this.ChartsChanged(this, e);
		}

		/// <summary>
		/// Raises the <see cref="DataManager.PreBackgroundLoad"/> event.
		/// </summary>
		/// <param name="e">A <see cref="System.EventArgs"/> that
		/// contains the event data.</param>
		protected virtual void OnPreBackgroundLoad(EventArgs e)
		{
			if (this.PreBackgroundLoad != null)
				this.PreBackgroundLoad(this, e);
		}

		/// <summary>
		/// Raises the <see cref="DataManager.PostBackgroundLoad"/> event.
		/// </summary>
		/// <param name="e">A <see cref="System.EventArgs"/> that
		/// contains the event data.</param>
		protected virtual void OnPostBackgroundLoad(EventArgs e)
		{
			if (this.PostBackgroundLoad != null)
				this.PostBackgroundLoad(this, e);
		}

		/// <summary>
		/// Raises the <see cref="BackgroundLoadingStatusChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event
		/// data.</param>
		protected virtual void OnBackgroundLoadingStatusChanged(EventArgs e)
		{
			if (this.BackgroundLoadingStatusChanged != null)
				this.BackgroundLoadingStatusChanged(this, e);
		}

		/// <summary>
		/// Runs inside operations enqueued on the host by BackgroundLoadStatusStart and
		/// BackgroundLoadStatusFinish, not on the loader thread directly.
		/// </summary>
		private void SetBackgroundLoadingStatus(bool isBackgroundLoading, string status)
		{
			this.isBackgroundLoading = isBackgroundLoading;
			this.backgroundLoadingStatus = status;

			// A full garbage collection is forced only when loading ends, to reclaim memory used
			// while loading.
			if (!isBackgroundLoading)
				GC.Collect();

			// Raised after both fields are updated, so handlers read a consistent
			// IsBackgroundLoading and BackgroundLoadingStatus.
			this.OnBackgroundLoadingStatusChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Gets the status of the current background load for the Updating
		/// UI to display.
		/// </summary>
		public string BackgroundLoadingStatus
		{
			get { return this.backgroundLoadingStatus; }
		}

		/// <summary>
		/// Gets whether the data is currently performing a background load.
		/// </summary>
		public bool IsBackgroundLoading
		{
			get { return this.isBackgroundLoading; }
		}

		/// <summary>
		/// Gets the host of this data manager.
		/// </summary>
		public IDataManagerHost Host
		{
			get { return this.host; }
		}

		/// <summary>
		/// Gets the path to the packaged resources for the current installation.
		/// </summary>
		public string PackagedResourcesPath
		{
			get { return this.packagedResourcesPath; }
		}

		/// <summary>
		/// Gets the object loading chart data.
		/// </summary>
		public ChartLoader ChartLoader
		{
			get { return this.chartLoader; }
		}

		/// <summary>
		/// Gets or sets the current magnetic declination.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
		public MagneticDeclination MagneticDeclination
		{
			// Never null: the constructor always creates an instance, even without a model file,
			// and the setter rejects null.
			get
			{
				return this.magneticDeclination;
			}
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				this.magneticDeclination = value;
				// Only RadioAid is re-registered here; AerodromeLoader keeps the instance set in
				// the constructor.
				RadioAid.SetMagneticDeclinationCalculator(this.magneticDeclination);
			}
		}

		/// <summary>
		/// Gets the current instance of <see cref="MapDataManager"/> data
		/// manager being used by this <see cref="DataManager"/>.
		/// </summary>
		public MapDataManager MapData
		{
			get { return this.mapDataManager; }
		}

		/// <summary>
		/// Gets the AUP manager.
		/// </summary>
		public AupManager AupManager
		{
			get { return this.aupManager; }
		}

		/// <summary>
		/// Gets the NOTAM manager.
		/// </summary>
		public NotamManager NotamManager
		{
			get { return this.notamManager; }
		}

		/// <summary>
		/// Gets or sets the terrain elevation data provider.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
		public TerrainElevationProvider TerrainElevation
		{
			get
			{
				return this.terrainElevation;
			}
			set
			{
				// Replacing the provider does not affect a MefService that already exists, since
				// that service got the provider object current at its first access.
				if (value == null) throw new ArgumentNullException("value");
				this.terrainElevation = value;
			}
		}

		/// <summary>
		/// Gets the object performing MEF Analysis.
		/// </summary>
		public GridMefService MefService
		{
			get
			{
				// Built on first access from the obstruction, spot-elevation and terrain managers
				// current at that moment; the check-and-create is not synchronised.
				if (this.mefService == null)
					this.mefService = new GridMefService(this.ObstructionManager, this.SpotElevationManager, this.TerrainElevation);

				return this.mefService;
			}
		}

		/// <summary>
		/// Gets the <see cref="GeographyManager"/> for this data manager.
		/// </summary>
		public GeographyManager GeographyManager
		{
			get { return this.geographyManager; }
		}

		/// <summary>
		/// Gets the PointGeographyManager for this DataManager.
		/// </summary>
		public PointGeographyManager PointGeographyManager
		{
			get
			{
				return this.pointGeographyManager;
			}
		}

		/// <summary>
		/// Gets the <see cref="AirspaceManager"/> for this data manager.
		/// </summary>
		public AirspaceManager AirspaceManager
		{
			get { return this.airspaceManager; }
		}

		/// <summary>
		/// Gets the <see cref="AirspaceAlterationsManager"/> for this data manager.
		/// </summary>
		public AirspaceAlterationsManager AirspaceAlterationsManager
		{
			get { return this.airspaceAlterationsManager; }
		}

		/// <summary>
		/// Gets the <see cref="AirwayManager"/> for this data manager.
		/// </summary>
		public AirwayManager AirwayManager
		{
			get { return this.airwayManager; }
		}

		/// <summary>
		/// Gets the <see cref="ObstructionManager"/> for this data manager.
		/// </summary>
		public ObstructionManager ObstructionManager
		{
			get { return this.obstructionManager; }
		}

		/// <summary>
		/// Gets the <see cref="SpotElevationManager"/> for this data manager.
		/// </summary>
		public SpotElevation2Manager SpotElevationManager
		{
			get { return this.spotElevationManager; }
		}

		/// <summary>
		/// Gets the <see cref="WaypointManager"/> for this data manager.
		/// </summary>
		public WaypointManager WaypointManager
		{
			get { return this.waypointManager; }
		}

		/// <summary>
		/// Unloads and reloads the custom data package from the custom data path,
		/// then performs any post-load tasks required.
		/// </summary>
		public void NotifyCustomDataChanged()
		{
			// Unload previous custom stuff.
			bool updateRequired = false;

			// Unloading goes through ChartLoader, which is given the whole LoadedChartFile rather
			// than its individual packages.
			if (this.customPackage != null)
			{
				this.chartLoader.UnloadChart(this.customPackage);
				this.customPackage = null;

				// Removing an existing custom package counts as a change even if no custom files
				// remain to reload.
				updateRequired = true;
			}

			// LoadCustomData returns true whenever at least one custom file exists, even if none
			// produced a package.
			if (this.LoadCustomData(this.customDataPath))
				updateRequired = true;

			if (updateRequired)
			{
				// Each manager reports whether anything changed; mapped entities are refreshed
				// only in that case, but ChartsChanged is raised whenever custom data was removed
				// or found.
				if (PerformPostLoadTasks())
					this.MapData.RaiseMappedEntitiesChanged();

				OnChartsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Returns the paths to all custom data files.
		/// </summary>
		public static string[] GetCustomDataFiles(string path)
		{
			// Returns every file matching the custom data patterns. A missing directory gives an
			// empty array, and an IOException part-way through returns the paths collected so far.
			List<string> customDataFiles = new List<string>();

			try
			{
				if (FileSystem.DirectoryExists(path))
				{
					// Each pattern is searched separately, so a file that matches two patterns
					// would appear twice.
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.airfields.csv"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.airfields.frequencies.csv"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.airfields.runways.csv"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.obstructions.csv"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.radioaids.csv"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.irps.csv"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.vrps.csv"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.airspace"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.binaryairspace"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.airways"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.airfields.xml"));
				}
			}
			catch (IOException)
			{ }

			// Files whose suffix has no loader in LoadDataFileContents are still listed here; they
			// yield a null package and are skipped by LoadCustomData.
			return customDataFiles.ToArray();
		}

		/// <summary>
		/// Loads data files in the specified directory.
		/// </summary>
		private bool LoadCustomData(string path)
		{
			// Reads each custom file, adds every resulting package to a new LoadedChartFile and to
			// the managers, and stores that chart as customPackage for later unloading.
			string[] customChartFilenames = GetCustomDataFiles(path);

			// Returning false with no files leaves customPackage untouched; callers clear it
			// beforehand when needed.
			if (customChartFilenames.Length == 0)
				return false;

			// The custom chart has no underlying chart file, so it is constructed with null.
			LoadedChartFile customChart = new LoadedChartFile(null);

			// For each filename, load it and add its package if one was created.
			foreach (string filename in customChartFilenames)
			{
				using (Stream stream = FileSystem.OpenReadStream(filename))
				{
					// file is null because custom files are plain files, not embedded in a chart;
					// user is true so the package is marked as user data.
					EntityPackageBase package = this.LoadDataFileContents(null, Path.GetFileName(filename), stream, true);

					if (package != null)
					{
						customChart.EntityPackages.Add(package);
						// Each package is loaded into its manager immediately after being read,
						// before the next file is opened.
						this.LoadOrUnloadEntityPackage(package, true);
					}
				}
			}

			this.customPackage = customChart;

			return true;
		}

		/// <summary>
		/// Informs the app that a background load/unload of charts has begun.
		/// </summary>
		/// <param name="status">The status to display.</param>
		public void BackgroundLoadStatusStart(string status)
		{
			// The status change is deferred to the host so that SetBackgroundLoadingStatus and its
			// event run inside the host's operations rather than on the calling thread.
			this.host.EnqueueOperation(new SkyDemonAction(delegate
			{
				this.SetBackgroundLoadingStatus(true, status);
			}));
		}

		/// <summary>
		/// Informs the app that a background load/unload of charts has completed.
		/// </summary>
		public void BackgroundLoadStatusFinish()
		{
			// Enqueued like the start status, so it follows any operation the loader thread has
			// already enqueued.
			this.host.EnqueueOperation(new SkyDemonAction(delegate
			{
				this.SetBackgroundLoadingStatus(false, String.Empty);
			}));
		}

		/// <summary>
		/// Gets whether the initial chart load has been started.
		/// </summary>
		public bool InitialLoadCompleted
		{
			get { return this.initialLoadCompleted; }
		}

		/// <summary>
		/// Starts the initial chart load.
		/// </summary>
		public void PerformInitialChartLoad()
		{
			// Only one initial load is allowed; a second call throws InvalidOperationException.
			if (this.initialLoadCompleted)
				throw new InvalidOperationException();

			this.initialLoadCompleted = true;

			// The initial load also loads packaged geography, country labels, mountain passes and
			// custom data, and runs at normal thread priority.
			this.NotifyChartFilesChanged(true);
		}

		/// <summary>
		/// Notifies the data manager that chart files have changed and that it
		/// should go and pick them up
		/// </summary>
		public void NotifyChartFilesChanged()
		{
			// Public entry point for later reloads, which skip packaged data and run at lower
			// priority.
			this.NotifyChartFilesChanged(false);
		}

		/// <summary>
		/// Starts loading chart files in a background thread.
		/// </summary>
		/// <param name="initial">Whether this is the initial load.</param>
		private void NotifyChartFilesChanged(bool initial)
		{
			// Don't start another load while one is in progress.

			if (this.loadingCharts)
				return;

			// The check and set are two separate steps on a volatile field; the flag is cleared
			// again at the end of AnalyseCharts.
			this.loadingCharts = true;

			// Do actual loading in a background thread, as it's a long slow blocking operation.
			// We use a separate thread rather than ThreadPool, as ThreadPool is reserved for
			// short snappy things which must return control (e.g. when closing a socket).

			Thread chartAnalyserThread = new Thread(new ParameterizedThreadStart(this.AnalyseCharts));
			// A dedicated thread is used for the long blocking load. IsBackground means it will
			// not keep the process alive if the application exits mid-load.
			chartAnalyserThread.Name = "Chart Loading";
			chartAnalyserThread.IsBackground = true;

			// Reloads after the initial one run below normal priority so they compete less with
			// the rest of the application.
			if (!initial)
				chartAnalyserThread.Priority = ThreadPriority.BelowNormal;

			// The initial flag is boxed here and unboxed as the object parameter of AnalyseCharts.
			chartAnalyserThread.Start(initial);
		}

		/// <summary>
		/// Performs post-load tasks on all managers.
		/// </summary>
		private bool PerformPostLoadTasks()
		{
			// Runs each manager's post-load step and returns true if any reported a change. Every
			// manager is called; there is no early exit once a change is seen.
			bool anyChange = false;

			// Waypoints.
			if (this.WaypointManager.PerformPostLoadTasks())
				anyChange = true;

			if (this.ObstructionManager.PerformPostPackageLoadTasksForegroundThread())
				anyChange = true;

			if (this.SpotElevationManager.PerformPostPackageLoadTasksForegroundThread())
				anyChange = true;

			if (this.AirspaceManager.PerformPostPackageLoadTasksForegroundThread())
				anyChange = true;

			if (this.GeographyManager.PerformPostPackageLoadTasksForegroundThread())
				anyChange = true;

			if (this.PointGeographyManager.PerformPostPackageLoadTasksForegroundThread())
				anyChange = true;

			if (this.AirwayManager.PerformPostPackageLoadTasksForegroundThread())
				anyChange = true;

			// Callers raise MapData.RaiseMappedEntitiesChanged only when this is true.
			return anyChange;
		}

		/// <summary>
		/// Performs background load of charts.
		/// </summary>
		/// <param name="p">Whether this chart load is the initial one.</param>
		private void AnalyseCharts(Object p)
		{
			// Bool passed into Start().
			bool initial = (bool) p;

            // Runs on the chart loader thread. The first status update is enqueued on the host
            // before any loading begins.
            this.BackgroundLoadStatusStart(String.Empty);

			if (initial)
			{
				// Raised on the loader thread, before any packaged data is read.
				this.OnPreBackgroundLoad(EventArgs.Empty);

				// Load the packaged world terrain.
				EntityPackage<GeographyEntity> terrain = null;
				// A missing or unreadable world terrain file is ignored, and the load continues
				// without world terrain.
				string worldSkgMekFilename = Path.Combine(this.PackagedResourcesPath, "world.skg");

				try
				{
					if (FileSystem.FileExists(worldSkgMekFilename))
					{
						// FileSystem is used here and File directly for the borders file below;
						// both are opened and closed inside the try.
						using (Stream stream = FileSystem.OpenReadStream(worldSkgMekFilename))
							terrain = SkgLoader.LoadGeography("WORLD.SKG", stream);
					}
				}
				catch
				{
					// Ignore all errors here
				}

				// World terrain goes through AddWorldTerrain, unlike the borders package and local
				// terrain.
				if (terrain != null)
					this.GeographyManager.AddWorldTerrain(terrain, true);

				// Load the listing of country geographical borders.
				EntityPackage<GeographyEntity> countryBorders = null;

				string geographyFilename = Path.Combine(this.PackagedResourcesPath, "geoborders.skg");

				try
				{
					if (File.Exists(geographyFilename))
					{
						// Region Empty and NaN are passed to the shape reader in the same way as
						// for .SHAPES.SKG files in LoadDataFileContents.
						using (FileStream stream = File.OpenRead(geographyFilename))
							countryBorders = ShapeGeographyLoader.ReadBinaryGeography(Path.GetFileName(geographyFilename), stream, SphereRegion.Empty, Single.NaN);
					}
				}
				catch
				{
					// Ignore all errors here.
				}

				// Failure to read the borders file leaves countryBorders null, so nothing is
				// added.
				if (countryBorders != null)
					this.GeographyManager.AddPackage(countryBorders, true);

				// Add country names.
				this.AddCountryNameLines();

				// Add mountain passes.
				this.AddMountainPasses();
			}

			// Search for charts to load.
			bool loadSucceeded = this.ChartLoader.PerformChartLoad();

			// Load custom data.
			if (initial && this.customDataPath.Length != 0 && FileSystem.DirectoryExists(this.customDataPath))
			{
				// Custom data is loaded here only on the initial run, and only if the path is
				// non-empty and exists. Finding custom files counts as success even when the chart
				// load found nothing.
				if (this.LoadCustomData(this.customDataPath))
					loadSucceeded = true;
			}

			// If we've loaded something, refresh the app.
			if (loadSucceeded)
				this.host.EnqueueOperation(new SkyDemonAction(delegate
				{
					// The refresh is enqueued on the host: post-load tasks, then radio services
					// from the aerodrome manager, then ChartsChanged. This order means
					// ChartsChanged handlers see finished post-load state.
					if (this.PerformPostLoadTasks())
						this.MapData.RaiseMappedEntitiesChanged();

					this.AirspaceManager.PopulateRadioServices(this.WaypointManager.AerodromeManager);

					this.OnChartsChanged(EventArgs.Empty);
				}));

			// Loading has finished.
			this.BackgroundLoadStatusFinish();
			// Cleared only after the finish status is enqueued, so a new load can start once this
			// point is reached.
			this.loadingCharts = false;

			// Raised on the loader thread after loadingCharts is cleared; the enqueued refresh may
			// not have run yet.
			if (initial)
				this.OnPostBackgroundLoad(EventArgs.Empty);
		}

		/// <summary>
		/// Loads the specified entity package in the foreground thread, or removes all entities from the provided entity
		/// package from our data.
		/// </summary>
		/// <param name="dataPackage">The data package containing entities.</param>
		/// <param name="add">True to load the data, false to remove it.</param>
		public void LoadOrUnloadEntityPackage(EntityPackageBase dataPackage,
			bool add)
		{
			// Empty packages are ignored for both add and remove. Otherwise the package is tested
			// against each supported entity type in turn and passed to the manager that owns that
			// type.
			if (dataPackage.EntityCount == 0) return;

			EntityPackage<PointGeography> piecesPackage = dataPackage as EntityPackage<PointGeography>;

			if (piecesPackage != null)
			{
				if (add)
					this.PointGeographyManager.AddPackage(piecesPackage, true);
				else
					this.PointGeographyManager.RemovePackage(piecesPackage, true);
			}

			EntityPackage<GeographyEntity> geographyPackage = dataPackage as EntityPackage<GeographyEntity>;

			// Geography packages are routed by file name, so Filename must be set
			// (LoadDataFileContents does this). Geography packages with other names are neither
			// added nor removed.
			if (geographyPackage != null)
			{
				// ".LAND.SKG" is tested first because it also ends in ".SKG". "ALPS.LAND.SKG"
				// becomes local terrain, while "ALPS.SHAPES.SKG" falls to the general branch
				// below.
				if (dataPackage.Filename.EndsWith(".LAND.SKG", StringComparison.OrdinalIgnoreCase))
				{
					if (add)
						this.GeographyManager.AddLocalTerrain(geographyPackage, true);
					else
						this.GeographyManager.RemoveLocalTerrain(geographyPackage, true);
				}
				else if (dataPackage.Filename.EndsWith(".SKG", StringComparison.OrdinalIgnoreCase) ||
					dataPackage.Filename.EndsWith(".SKG2", StringComparison.OrdinalIgnoreCase))
				{
					if (add)
						this.GeographyManager.AddPackage(geographyPackage, true);
					else
						this.GeographyManager.RemovePackage(geographyPackage, true);
				}
			}

			EntityPackage<SpotElevation> spotElevationsPackage = dataPackage as EntityPackage<SpotElevation>;

			if (spotElevationsPackage != null)
			{
				if (add)
					this.SpotElevationManager.AddPackage(spotElevationsPackage, true);
				else
					this.SpotElevationManager.RemovePackage(spotElevationsPackage, true);
			}

			EntityPackage<AirspaceEntity> airspacePackage = dataPackage as EntityPackage<AirspaceEntity>;

			if (airspacePackage != null)
			{
				if (add)
					this.AirspaceManager.AddPackage(airspacePackage, true);
				else
					this.AirspaceManager.RemovePackage(airspacePackage, true);
			}

			// Airways use ExtraDataPackage rather than EntityPackage.
			ExtraDataPackage<Airway> airwayPackage = dataPackage as ExtraDataPackage<Airway>;

			if (airwayPackage != null)
			{
				if (add)
					this.AirwayManager.AddPackage(airwayPackage, true);
				else
					this.AirwayManager.RemovePackage(airwayPackage, true);
			}

			// Aerodromes, towns, radio aids, visual and instrument reporting points all go to
			// sub-managers of the waypoint manager.
			EntityPackage<Aerodrome> aerodromePackage = dataPackage as EntityPackage<Aerodrome>;

			if (aerodromePackage != null)
			{
				if (add)
					this.WaypointManager.AerodromeManager.AddPackage(aerodromePackage, true);
				else
					this.WaypointManager.AerodromeManager.RemovePackage(aerodromePackage, true);
			}

			EntityPackage<Obstruction> obstructionsPackage = dataPackage as EntityPackage<Obstruction>;

			if (obstructionsPackage != null)
			{
				if (add)
					this.ObstructionManager.AddPackage(obstructionsPackage, true);
				else
					this.ObstructionManager.RemovePackage(obstructionsPackage, true);
			}

			EntityPackage<Town> townsPackage = dataPackage as EntityPackage<Town>;

			if (townsPackage != null)
			{
				if (add)
					this.WaypointManager.TownManager.AddPackage(townsPackage, true);
				else
					this.WaypointManager.TownManager.RemovePackage(townsPackage, true);
			}

			EntityPackage<RadioAid> vorsPackage = dataPackage as EntityPackage<RadioAid>;

			if (vorsPackage != null)
			{
				if (add)
					this.WaypointManager.RadioAidManager.AddPackage(vorsPackage, true);
				else
					this.WaypointManager.RadioAidManager.RemovePackage(vorsPackage, true);
			}

			EntityPackage<VisualReportingPoint> vrpsPackage = dataPackage as EntityPackage<VisualReportingPoint>;

			if (vrpsPackage != null)
			{
				if (add)
					this.WaypointManager.VisualReportingPointManager.AddPackage(vrpsPackage, true);
				else
					this.WaypointManager.VisualReportingPointManager.RemovePackage(vrpsPackage, true);
			}

			EntityPackage<InstrumentReportingPoint> irpsPackage = dataPackage as EntityPackage<InstrumentReportingPoint>;

			if (irpsPackage != null)
			{
				if (add)
					this.WaypointManager.InstrumentReportingPointManager.AddPackage(irpsPackage, true);
				else
					this.WaypointManager.InstrumentReportingPointManager.RemovePackage(irpsPackage, true);
			}
		}

		/// <summary>
		/// Loads the specified data file into an <see cref="EntityPackageBase"/>.
		/// </summary>
		public EntityPackageBase LoadDataFileContents(ChartFileEmbeddedFile file,
			string filename, Stream stream, bool user)
		{
			// After Dispose no file is read and null is returned.
			if (disposed)
				return null;

			int time = Environment.TickCount;

			try
			{
				// Loader choice is by case-insensitive suffix; a name matching none leaves package
				// null.
				EntityPackageBase package = null;

				// The more specific ".POINTS.SKG" and ".SHAPES.SKG" are tested before the generic
				// ".SKG"; reversing the order would send them to SkgLoader.
				if (filename.EndsWith(".POINTS.SKG", StringComparison.OrdinalIgnoreCase))
					package = PointGeographyLoader.ReadBinaryGeography(filename, stream, SphereRegion.Empty);
				else if (filename.EndsWith(".SHAPES.SKG", StringComparison.OrdinalIgnoreCase))
					package = ShapeGeographyLoader.ReadBinaryGeography(filename, stream, SphereRegion.Empty, Single.NaN);
				else if (filename.EndsWith(".SKG", StringComparison.OrdinalIgnoreCase) ||
					filename.EndsWith(".SKG2", StringComparison.OrdinalIgnoreCase))
					package = SkgLoader.LoadGeography(filename, stream);
				else if (filename.EndsWith(".SPOTELEVATIONS2", StringComparison.OrdinalIgnoreCase))
					package = SpotElevationLoader.LoadSpotElevations2(stream);
				else if (filename.EndsWith(".AIRSPACE", StringComparison.OrdinalIgnoreCase))
					package = AirspaceLoader.LoadData(stream);
				else if (filename.EndsWith(".AIRWAYS", StringComparison.OrdinalIgnoreCase))
					package = AirwayLoader.LoadAirways(stream);
				else if (filename.EndsWith(".BINARYROUTES", StringComparison.OrdinalIgnoreCase))
					package = AirwayLoader.LoadBinaryAirwaysNew(stream);
				else if (filename.EndsWith(".BINARYAIRSPACE", StringComparison.OrdinalIgnoreCase))
					package = AirspaceLoader.LoadBinaryData(stream);
				else if (filename.EndsWith(".AIRFIELDS.BIN", StringComparison.OrdinalIgnoreCase))
					package = AerodromeLoader.LoadAirfieldsFromBinary(file, stream);
				else if (filename.EndsWith(".AIRFIELDS.XML", StringComparison.OrdinalIgnoreCase))
					package = AerodromeLoader.LoadAirfieldsFromXml(stream);
				else if (filename.EndsWith(".OBSTRUCTIONS.CSV", StringComparison.OrdinalIgnoreCase))
					package = ObstructionLoader.LoadObstructions(stream);
				else if (filename.EndsWith(".BINARYOBSTRUCTIONS", StringComparison.OrdinalIgnoreCase))
					package = ObstructionLoader.LoadBinaryObstructions(stream);
				else if (filename.EndsWith(".TOWNS", StringComparison.OrdinalIgnoreCase))
					package = TownLoader.LoadTowns(stream);
				else if (filename.EndsWith(".RADIOAIDS.CSV", StringComparison.OrdinalIgnoreCase))
					package = RadioAidLoader.LoadRadioAids(stream, this.MagneticDeclination);
				else if (filename.EndsWith(".IRPS.CSV", StringComparison.OrdinalIgnoreCase))
					package = InstrumentReportingPointLoader.LoadInstrumentReportingPoints(stream);
				else if (filename.EndsWith(".VRPS.CSV", StringComparison.OrdinalIgnoreCase))
					package = VisualReportingPointLoader.LoadReportingPointsFromCsv(stream);
				else if (filename.EndsWith(".IRPS.BIN", StringComparison.OrdinalIgnoreCase))
				{
					package = InstrumentReportingPointLoader.LoadIrpsFromBinary(stream);
					package = this.ConvertIrpsToWaypoints(package);
				}
				else if (filename.EndsWith(".VRPS.BIN", StringComparison.OrdinalIgnoreCase))
					package = VisualReportingPointLoader.LoadVrpsFromBinary(stream);
				else if (filename.EndsWith(".WAYPOINTS.BIN", StringComparison.OrdinalIgnoreCase))
					package = VisualReportingPointLoader.LoadVrpsFromBinary(stream);

				// The loader result is given the file name, later used for routing by
				// LoadOrUnloadEntityPackage, and the user flag.
				if (package != null)
				{
					package.Filename = filename;
					package.User = user;

					return package;
				}
			}
			catch
			{
				// Any loader exception is swallowed and null returned, except under an attached
				// debugger, where it is rethrown for inspection.
				if (Debugger.IsAttached)
					throw;
			}
			finally
			{
				time = Environment.TickCount - time;
			}

			// Reached when no loader matched, the loader returned null, or an exception was
			// swallowed.
			return null;
		}

		/// <summary>
		/// Turns an instrument reporting point package into a visual reporting point package, so
		/// binary IRPs are routed to the visual reporting point manager instead of the instrument
		/// one. Any other package is returned unchanged.
		/// </summary>
		private EntityPackageBase ConvertIrpsToWaypoints(EntityPackageBase package)
		{
			EntityPackage<InstrumentReportingPoint> irpsPackage = package as EntityPackage<InstrumentReportingPoint>;

			if (irpsPackage == null)
				return package;

			// Sized from EntityCount, so the list holds all converted points without growing.
			List<VisualReportingPoint> vrps = new List<VisualReportingPoint>(package.EntityCount);

			foreach (InstrumentReportingPoint irp in irpsPackage.Entities)
			{
				// Position, name and identifier are copied; every converted point gets the airways
				// reporting point type, default flags and an empty final string argument.
				VisualReportingPoint vrp = new VisualReportingPoint(irp.Position, irp.Name,
					irp.Identifier, NewWaypointType.AirwaysReportingPoint, default(WaypointFlags),
					String.Empty);

				vrps.Add(vrp);
			}

			return new EntityPackage<VisualReportingPoint>(vrps.AsReadOnly());
		}

		#region IDisposable Members

		/// <summary>
		/// Explicit interface implementation: callers must go through IDisposable (for example, a
		/// using statement) to dispose. Calling it twice does nothing the second time.
		/// </summary>
		void IDisposable.Dispose()
		{
			if (!this.disposed)
			{
				// Free the terrain elevation provider if it is disposable.
				IDisposable disposable = this.TerrainElevation as IDisposable;

				// Only the terrain provider is released, and only if it implements IDisposable.
				if (disposable != null)
					disposable.Dispose();

				// Marks the manager disposed so that LoadDataFileContents stops loading files.
				this.disposed = true;
			}
		}

		#endregion
	}
}
