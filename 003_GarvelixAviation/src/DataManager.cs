/*
 * Builds and owns the set of entity managers behind an aviation map, fills them from chart
 * packages, a user custom-data folder and built-in tables, and answers name searches across them.
 * The constructor creates every manager on one shared map data store and wires them together;
 * after that, the chart loader and the custom-data path both send each parsed package through
 * LoadDataFileContents and then LoadOrUnloadEntityPackage. Chart analysis runs on a dedicated
 * background thread, while post-load tasks, status updates and ChartsChanged are handed back
 * through the host's EnqueueOperation. PerformInitialChartLoad must be called once, after the
 * application has loaded, and is the only path that adds the built-in country labels, mountain
 * passes and terrain block data. The volatile loadingCharts flag allows only one analysis thread
 * at a time, and the disposed flag makes later file loads return null.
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
	/// Enables loading of aviation mapping data.
	/// </summary>
	public class DataManager : IDisposable
	{
		/// <summary>
		/// Supplies EnqueueOperation, which every status change and post-load update in this class
		/// is routed through.
		/// </summary>
		private IDataManagerHost host;
		/// <summary>
		/// Folder holding the files shipped with the software; the magnetic data file and
		/// terrainblocks.bin are looked up here.
		/// </summary>
		private string packagedResourcesPath;
		/// <summary>
		/// Folder scanned by GetCustomDataFiles; an empty string turns off custom loading during
		/// the initial load.
		/// </summary>
		private string customDataPath;

		/// <summary>
		/// Set once by Dispose; LoadDataFileContents checks it first and returns null from then on.
		/// </summary>
		private bool disposed;
		/// <summary>
		/// Read through IsBackgroundLoading; written only by SetBackgroundLoadingStatus, which runs
		/// inside operations queued on the host.
		/// </summary>
		private bool isBackgroundLoading;
		/// <summary>
		/// Set by PerformInitialChartLoad as soon as the initial load starts, not when it finishes,
		/// so a second call throws even while the first load is still running.
		/// </summary>
		private bool initialLoadCompleted;

		/// <summary>
		/// Volatile because NotifyChartFilesChanged reads it on the caller's thread and
		/// AnalyseCharts clears it on the chart-loading thread; while it is true, further load
		/// requests are dropped, not queued.
		/// </summary>
		private volatile bool loadingCharts;
		/// <summary>
		/// Text shown while loading; cleared to an empty string when loading ends.
		/// </summary>
		private string backgroundLoadingStatus;

		/// <summary>
		/// Holds the packages loaded from the custom-data folder as one unit so
		/// NotifyCustomDataChanged can unload them together; null when no custom files were loaded.
		/// </summary>
		private LoadedChartFile customPackage;

		/// <summary>
		/// Receives this instance so it can call back into LoadDataFileContents and
		/// LoadOrUnloadEntityPackage for each chart it loads.
		/// </summary>
		private ChartLoader chartLoader;

		// Managers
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

		private GridMefService mefService;

		/// <summary>
		/// Raised when the value of <see cref="BackgroundLoadingStatus"/> changes.
		/// </summary>
		public event EventHandler BackgroundLoadingStatusChanged;

		/// <summary>
		/// Raised when background chart loading starts.
		/// </summary>
		public event EventHandler PreBackgroundLoad;

		/// <summary>
		/// Raised when background chart loading completes.
		/// </summary>
		public event EventHandler PostBackgroundLoad;

		/// <summary>
		/// Raised when the available chart collection has changed (e.g. new files have been found).
		/// </summary>
		public event EventHandler ChartsChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataManager"/> class.
		/// </summary>
		/// <param name="host">The working environment.</param>
		/// <param name="packagedResourcesPath">The path where the data files packaged with software reside.</param>
		/// <param name="chartsTerrainPath">The path where the chart and terrain data files reside.</param>
		/// <param name="customDataPath">The path where custom files reside.</param>
		public DataManager(IDataManagerHost host, string packagedResourcesPath, string chartsTerrainPath, string customDataPath)
		{
			this.host = host;
			this.packagedResourcesPath = packagedResourcesPath;
			this.customDataPath = customDataPath;

			// Must be created first, because the MapData property used by the managers below
			// returns this field and would still be null otherwise.
			mapDataManager = new MapDataManager();

			// Each manager constructed with MapData shares the same map store, so its entities
			// become visible on the map.
			waypointManager = new WaypointManager(MapData);

			obstructionManager = new ObstructionManager(MapData);

			spotElevationManager = new SpotElevation2Manager(MapData);
			
			// OnAirspaceChanged clears the airspace alterations and tells the NOTAM and AUP
			// managers whenever the airspace set changes, for example after a package is added or
			// removed.
			airspaceManager = new AirspaceManager(MapData);
			airspaceManager.EntitiesChanged += OnAirspaceChanged;

			airspaceAlterationsManager = new AirspaceAlterationsManager();

			// Takes the airspace manager as well, so that manager has to exist before this line.
			airwayManager = new AirwayManager(MapData, airspaceManager);

			geographyManager = new GeographyManager(MapData);

			pointGeographyManager = new PointGeographyManager(MapData);

			// The NOTAM and AUP managers both receive the alterations manager, which
			// OnAirspaceChanged clears before notifying them.
			notamManager = new NotamManager(MapData, AirspaceAlterationsManager);
			aupManager = new AupManager(airspaceManager, airspaceAlterationsManager);

			// Terrain data is read from the same folder that the chart loader scans.
			terrainElevation = new TerrainElevationProvider(chartsTerrainPath);

			// Without the packaged magnetic data file, a calculator is still built from a null
			// stream, so magneticDeclination is never null after construction.
			string magneticDataPath = Path.Combine(PackagedResourcesPath, "WMM2020.COF");
			if (FileSystem.FileExists(magneticDataPath))
			{
				// The stream is disposed once the constructor returns, so MagneticDeclination has
				// to read everything it needs while it is being constructed.
				using (Stream stream = FileSystem.OpenReadStream(magneticDataPath))
					magneticDeclination = new MagneticDeclination(stream);
			}
			else
				magneticDeclination = new MagneticDeclination(null);

			// Both radio aids and aerodrome loading get the same calculator through static
			// setters, so the choice applies to every instance in the process; the
			// MagneticDeclination property setter later updates only RadioAid.
			RadioAid.SetMagneticDeclinationCalculator(magneticDeclination);
			AerodromeLoader.SetMagneticDeclinationCalculator(magneticDeclination);

			// A single MaximumElevationFigureEntity is added to the map store straight away,
			// before any chart data exists.
			mapDataManager.AddEntitiesCore(new Entity[]
			{
				new MaximumElevationFigureEntity()
			});
			
			// Created last, after every manager it may route packages into has been set up.
			chartLoader = new ChartLoader(this, chartsTerrainPath);
		}
		
		/// <summary>
		/// Adds a fixed table of mountain passes to the miscellaneous waypoint manager; it is
		/// called only during the initial chart load, on the loading thread.
		/// </summary>
		private void AddMountainPasses()
		{
			// Each line holds name, elevation in metres, position, bearing in degrees and a final
			// value; the last two may be blank, and positions come in several formats, which is
			// why ParseForgiving is used below.
			string data =
@"Albula,2312,N463500.00 E0095030.00,250,
Bernina,2328,4624.744N 01001.71E,290,8600
Flüela,2383,464501N 0095652E,320,
Forclaz,1526,460332N 0070008E,250,
Furka,2431,463422N 0082500E,250,
Gemmi,2270,462352N 0073649E,5,9200
Glaubenbühl,1611,464912N 0080539E,255,
Grand St. Bernard,2469,455208N 0071014E,260,9500
Grimsel,2165,4633.72N 00820.34E,280,9200
Grosse Scheidegg,1962,4639.54N 00806.78E,15,
Ibergeregg,1406,470103N 0084400E,45,
Jaun,1509,463527N 0072020E,285,
Julier,2284,4628.32N 00943.74E,270,8600
Klausen,1948,465205N 0085120E,265,
Lenzerheide,1549,464523N 0093334E,20,8600
Livigno,2315,462633N 0100325E,,
Lukmanier,1915,463346N 0084803E,360,7500
Maloja,1815,4624.06N 00941.7E,35,7200
Pas de Morgins,1369,461459N 0065045E,345,
Rawil,2429,462300N 0072630E,200,
Mosses,1445,462411.46N 0070608.34E,360,
Nufenen,2478,462841N 0082335E,260,9200
Oberalp,2044,4639.54N 00840.26E,310,
Ofen (Fuorn Pass),2149,4638.472N 01017.598E,290,
Pillon,1546,462125N 0071256E,260,
Pragel,1550,N470000.00 E0085207.00,15,
San Bernardino,2065,N462946 E0091013,10,
Sanetsch,2242,461949N 0071710E,280,8400
Simplon,2005,461506N 0080200E,255,8300
Splügen,2113,463020N 0091949E,335,8000
St. Gotthard,2108,463333N 0083341E,345,8200
Strela,2352,464846.44N 0094746.32E,310,
Susten,2224,4643.8N 00826.94E,260,
Umbrail,2501,463235N 0102602E,5,
San Giacomo,2313,462733N 0082709E,60,
Septimer,2310,4625.2N 00938.28E,10,
Riseten,2189,465841N 0091448E,270,
Panix,2404,465121N 0090614E,75,
Kisten,2503,464927N 0090126E,140,
Kunkels,1357,465122N 0092442E,160,
Sattelegg,1190,470738N 0085048E,60,
Greina,2355,463645N 0085738E,80,
San Jorio,2012,461000N 0090933E,90,
Segnas,2625,465411N 0091329E,280,
Brünig,1008,464528N 0080816E,45,
Gailbergsattel,981.1512,N464259.30 E0125805.25,340,
Plöckenpass,1356.97,N463613.00 E0125642.35,0,
Cason di Lanza,1552.042,N463326.15 E0131632.85,290,
Seeberg,1215.238,N462508.40 E0143135.75,30,
Gemstelpass,1676.095,N471607.30 E0100748.85,80,
Flexenpass,1773.022,N470928.90 E0100955.05,0,
Arlberg,1793.138,N470746.75 E0101242.55,330,
Zeinisjoch,1842.211,N465831.10 E0100831.90,290,
Schlappiner Joch,2200.961,N465528.30 E0095425.70,30,
Bielerhöhe,2036.978,N465508.60 E0100622.85,80,
Kalser Tauern,2514.905,N470726.00 E0123721.00,60,
Futschöl,2768.194,N465155.90 E0101253.70,0,
Fernpass,1211.885,N472151.40 E0105019.65,135,
Hahntennjoch,1894.027,N471713.25 E0103924.70,90,
Grießenpass,975.0552,N472710.10 E0123952.55,280,
Gschütt,957.072,N473524.80 E0133003.25,80,
Pötschenpass,993.0384,N473720.55 E0134140.80,130,
Pyhrn,954.024,N473716.20 E0141803.70,40,
Schoberpass,849.1728,N472656.50 E0144019.60,110,
Präbichl,1232.002,N473126.35 E0145653.00,140,
Seebergsattel,1217.981,N473737.00 E0151749.40,60,
Klammhöhe,618.1344,N480343.85 E0155046.05,30,
Timmelsjoch,2491.13,N465419.25 E0110553.20,100,
Brennerpass,1374.038,N470016.05 E0113032.75,30,
Gerlos,1531.01,N471433.10 E0120645.35,90,
Thurn,1274.064,N471830.00 E0122429.35,340,
Hundskehljoch,2558.796,N470335.40 E0120344.95,0,
Staller Sattel,2051.914,N465327.70 E0121124.30,90,
Brennkogelscharte,2576.17,N470457.80 E0125033.45,340,
Katschberg,1641.043,N470334.20 E0133659.65,350,
Turracherhöhe,1794.967,N465454.60 E0135232.05,340,
Hohentauern,1274.064,N472603.00 E0142901.00,90,
Penser Joch,2211,464908N 0112632E,90,
Monte Giovo,2094,N465021 E0111912,90,
Gardena,2136,463300N 0114834E,70,
Sella,2218,463031N 0114546E,110,
Croce di Comelico,1636,463921.51N 0122512.62E,130,
Gampen,1518,463149N 0110643E,20,
Gavia,2621,462037N 0102915E,75,
Tonale,1883,461529N 0103451E,80,
Campolongo,1875,463112N 0115227E,10,
Foscagno,2291,46.495N 010.209E,135,
Cercen,2624,N462245 E0104340,10,
Giau,2236,462857N 0120314E,60,
Valparola,2168,463236N 0115825E,150,
Falzarego,2105,463108N 0120034E,90,
Fedaia,2057,462713N 0115320E,110,
Niger,1688,462726N 0113509E,90,
Karer,1745,462424N 0113625E,160,
Lavazè,1808,N462116 E0112932,50,
Cinque Croci,2016,461031.12N 0113300.68E,60,
Manghen,2047,461031N 0112621E,110,
Reschen,1504,465053N 0103018E,0,";

			List<Waypoint> waypoints = new List<Waypoint>();
			foreach (string[] fields in Csv.ParseCsvStream(new StringReader(data)))
			{
				string name = fields[0];
				// Converts metres to feet and truncates toward zero; for Albula, 2312 / 0.3048 =
				// 7585.3, stored as 7585.
				short elevation = (short)(float.Parse(fields[1], CultureInfo.InvariantCulture) / 0.3048f);
				// The forgiving parser accepts the mixed formats in the table, such as "N463500.00
				// E0095030.00", "4624.744N 01001.71E" and "46.495N 010.209E".
				EarthPosition position = EarthPosition.ParseForgiving(fields[2]);
				// A bearing is halved so that 0–360 degrees fits in a byte, for example 250
				// becomes 125 and 360 becomes 180; a blank field, as for Livigno, gives the 0xFF
				// marker instead.
				byte bearing = (fields[3].Length == 0) ? (byte)0xFF : (byte)(int.Parse(fields[3], CultureInfo.InvariantCulture) / 2);
				// A blank final field gives 0; otherwise the value is parsed as a whole number,
				// such as 8600 for Bernina.
				short vgrid = (fields[4].Length == 0) ? (short)0: short.Parse(fields[4], CultureInfo.InvariantCulture);
				MountainPass waypoint = new MountainPass(position, name, elevation, vgrid, bearing);
				waypoints.Add(waypoint);
			}

			// The whole table goes in as a single package.
			WaypointManager.MiscWaypointManager.AddPackage(new EntityPackage<Waypoint>(waypoints), true);
		}

		private void AddCountryNameLines()
		{
			// Each label is a polyline of degree-minute-second points along which a name is drawn;
			// most use the default scale range, while the Canadian entries split the range between
			// the country and its provinces and territories.
			GeographyEntity[] countryNames = new GeographyEntity[]
			{
								// United Kingdom
								CreateCountryLabel("United Kingdom",
					"N572931.40 W0050222.90," +
					"N561134.85 W0034324.95," +
					"N544841.30 W0022818.10," +
					"N533053.35 W0013618.00," +
					"N513346.25 W0004417.85"),

				// Ireland
				CreateCountryLabel("Ireland",
					"N534800.60 W0091832.30," +
					"N533853.60 W0081458.85," +
					"N532618.25 W0071907.60," +
					"N530752.90 W0062120.80"),

				// Portugal
				CreateCountryLabel("Portugal",
					"N374528.85 W0080325.50," +
					"N391254.90 W0081458.85," +
					"N402651.80 W0080325.50," +
					"N411916.90 W0073041.00"),

				// Spain
				CreateCountryLabel("Spain",
					"N402059.80 W0055618.55," +
					"N410908.60 W0032018.20," +
					"N414347.65 W0010333.45," +
					"N420351.90 E0010137.90"),

				// France
				CreateCountryLabel("France",
					"N463505.70 W0001720.05," +
					"N471710.65 E0021449.20," +
					"N474822.70 E0041805.00," +
					"N481759.30 E0064427.55"),

				// Belgium
				CreateCountryLabel("Belgium",
					"N505813.30 E0032018.20," +
					"N504224.60 E0043427.25," +
					"N502059.05 E0053956.30"),

				// Netherlands
				CreateCountryLabel("Netherlands",
					"N515215.95 E0044013.95," +
					"N522004.05 E0051005.10," +
					"N524659.85 E0054445.20," +
					"N531155.40 E0063058.60"),

				// Germany
				CreateCountryLabel("Germany",
					"N505056.10 E0071223.15," +
					"N510641.90 E0083316.65," +
					"N511958.05 E0100152.40," +
					"N513046.55 E0112637.05," +
					"N513945.05 E0124828.35," +
					"N514654.60 E0135846.25"),

				// Switzerland
				CreateCountryLabel("Switzerland",
					"N464102.75 E0063840.85," +
					"N464659.20 E0073041.00," +
					"N465135.95 E0083023.30," +
					"N465334.40 E0093552.35"),

				// Austria
				CreateCountryLabel("Austria",
					"N470603.15 E0124828.35," +
					"N471710.65 E0140041.80," +
					"N473328.00 E0150415.30," +
					"N475803.90 E0160202.10"),

				// Czechia
				CreateCountryLabel("Czechia",
					"N495503.50 E0125903.90," +
					"N495234.60 E0141704.05," +
					"N494736.50 E0153210.90," +
					"N493930.90 E0164033.30," +
					"N492353.35 E0175735.65"),

				// Poland
				CreateCountryLabel("Poland",
					"N525727.65 E0153602.00," +
					"N524330.05 E0175051.20," +
					"N522114.60 E0195602.60," +
					"N514431.50 E0223358.50"),

				// Italy
				CreateCountryLabel("Italy",
					"N450350.20 E0103632.50," +
					"N435017.15 E0112734.80," +
					"N424755.90 E0123557.20," +
					"N415350.55 E0135650.70," +
					"N410908.60 E0152330.90"),

				// Norway
				CreateCountryLabel("Norway",
					"N590738.70 E0071907.60," +
					"N603731.20 E0080325.50," +
					"N615043.70 E0085330.05," +
					"N630345.20 E0101423.55"),

				// Sweden
				CreateCountryLabel("Sweden",
					"N594000.05 E0135552.90," +
					"N613322.80 E0143033.00," +
					"N632342.40 E0152819.80," +
					"N645916.05 E0165108.85," +
					"N662231.50 E0184251.30"),

				// Finland
				CreateCountryLabel("Finland",
					"N610155.70 E0225118.50," +
					"N615138.20 E0244456.55," +
					"N624520.10 E0262505.65," +
					"N634559.20 E0272839.10," +
					"N645600.40 E0275145.85," +
					"N661400.65 E0273621.35," +
					"N672047.60 E0264421.25"),

				// Estonia
				CreateCountryLabel("Estonia",
					"N585744.30 E0235256.45," +
					"N585046.50 E0250021.00," +
					"N583646.75 E0260550.05," +
					"N581939.40 E0265945.70"),

				// Latvia
				CreateCountryLabel("Latvia",
					"N570123.90 E0243714.30," +
					"N565156.60 E0254438.90," +
					"N563916.50 E0263443.45," +
					"N561447.60 E0273425.80"),

				// Lithuania
				CreateCountryLabel("Lithuania",
					"N554017.60 E0213807.25," +
					"N554017.60 E0223749.60," +
					"N553451.40 E0233340.85," +
					"N552356.70 E0242932.05," +
					"N550304.40 E0253305.55"),

				// Belarus
				CreateCountryLabel("Belarus",
					"N525837.25 E0244456.55," +
					"N532142.70 E0263834.55," +
					"N534110.55 E0282625.90," +
					"N535557.60 E0303528.40"),

				// Ukraine
				CreateCountryLabel("Ukraine",
					"N492238.10 E0241954.25," +
					"N493353.95 E0264421.25," +
					"N493623.80 E0292608.25," +
					"N492738.80 E0320013.05," +
					"N490732.95 E0343613.40," +
					"N482813.25 E0372542.65"),

				// Moldova
				CreateCountryLabel("Moldova",
					"N480821.80 E0273523.60," +
					"N474743.85 E0280905.85," +
					"N472539.50 E0283603.70," +
					"N470207.05 E0285030.40," +
					"N464023.10 E0285519.30"),

				// Romania
				CreateCountryLabel("Romania",
					"N454946.65 E0214353.95," +
					"N455348.10 E0230643.00," +
					"N454826.10 E0242345.40," +
					"N453338.05 E0254830.00," +
					"N450511.80 E0272643.55," +
					"N445418.10 E0275732.50"),

				// Slovakia
				CreateCountryLabel("Slovakia",
					"N481251.50 E0173331.15," +
					"N483435.95 E0184446.90," +
					"N484835.00 E0194624.80," +
					"N485339.15 E0204411.60," +
					"N485726.95 E0214002.80"),

				// Hungary
				CreateCountryLabel("Hungary",
					"N465215.40 E0170437.75," +
					"N465334.40 E0182335.70," +
					"N470642.50 E0194820.35," +
					"N473406.95 E0211656.10"),

				// Slovenia
				CreateCountryLabel("Slovenia",
					"N455307.85 E0135748.50," +
					"N460109.90 E0142935.20," +
					"N461310.80 E0150904.20," +
					"N462748.40 E0154344.25"),

				// Croatia
				CreateCountryLabel("Croatia",
					"N454544.95 E0160202.10," +
					"N453700.25 E0164033.30," +
					"N452814.20 E0173331.15," +
					"N452410.90 E0183704.65"),

				// Bosnia & Herzegovina
				CreateCountryLabel("Bosnia & Herzegovina",
					"N444850.40 E0161042.10," +
					"N443427.90 E0163446.60," +
					"N441839.10 E0170633.35," +
					"N440532.05 E0173917.85," +
					"N435427.05 E0180713.45," +
					"N434114.65 E0184642.45"),

				// Bulgaria
				CreateCountryLabel("Bulgaria",
					"N423346.40 E0230154.10," +
					"N423138.70 E0240723.10," +
					"N423554.00 E0251545.50," +
					"N424631.10 E0263639.00," +
					"N425706.40 E0272936.90"),

				// Greece
				CreateCountryLabel("Greece",
					"N400745.85 E0211011.65," +
					"N392106.85 E0212340.55," +
					"N383742.15 E0214100.60," +
					"N375305.25 E0220211.75," +
					"N371151.30 E0222811.80"),

				// Serbia
				CreateCountryLabel("Serbia",
					"N454014.15 E0193733.20," +
					"N450544.45 E0201103.95," +
					"N442825.35 E0204032.00," +
					"N434657.00 E0210925.40," +
					"N424920.70 E0213600.15"),

				// Montenegro
				CreateCountryLabel("Montenegro",
					"N423130.15 E0183911.75," +
					"N424117.05 E0185338.45," +
					"N424855.25 E0190949.15," +
					"N425334.80 E0192818.50," +
					"N425723.30 E0195453.25"),

				// Albania
				CreateCountryLabel("Albania",
					"N421425.85 E0194245.20," +
					"N412731.10 E0200039.95," +
					"N405006.00 E0200735.95," +
					"N401219.60 E0200701.30"),

				// North Macedonia
				CreateCountryLabel("North Macedonia",
					"N412705.10 E0204728.00," +
					"N413845.60 E0214221.50," +
					"N414814.85 E0223933.60"),

				// Turkey
				CreateCountryLabel("Turkey",
					"N381504.45 E0283017.05," +
					"N384943.35 E0310519.60," +
					"N391424.40 E0341755.55," +
					"N392151.55 E0373031.50," +
					"N391125.35 E0421045.50"),

				// Denmark
				CreateCountryLabel("Denmark",
					"N560508.50 E0081458.85," +
					"N555736.45 E0093552.35," +
					"N554543.10 E0105254.75," +
					"N553029.90 E0120957.15"),

				// Luxembourg
				CreateCountryLabel("Luxembourg",
					"N500428.10 E0060055.90," +
					"N495632.80 E0060009.65," +
					"N494806.30 E0060251.45," +
					"N494222.90 E0060705.70," +
					"N493239.00 E0061815.95"),

				// Iceland
				CreateCountryLabel("Iceland",
					"N644952.50 W0213611.70," +
					"N644001.00 W0200833.70," +
					"N643732.50 W0181944.60," +
					"N644611.10 W0163251.05," +
					"N650408.75 W0145437.50"),

				// Greenland
				CreateCountryLabel("Greenland",
					"N690057.80 W0481935.15," +
					"N691420.65 W0433921.20," +
					"N692432.65 W0371800.40," +
					"N692412.35 W0294817.20"),

				// Cyprus
				CreateCountryLabel("Cyprus",
					"N345151.05 E0323038.90," +
					"N345538.55 E0325236.25," +
					"N350409.70 E0332129.65," +
					"N351405.00 E0334436.40"),

				// Georgia
				CreateCountryLabel("Georgia",
					"N414639.50 E0450319.45," +
					"N420945.60 E0432916.00," +
					"N422554.65 E0421341.05," +
					"N423931.35 E0404530.30"),

				// Russia
				CreateCountryLabel("Russia",
					"N561712.00 E0354504.65," +
					"N582542.95 E0422932.20," +
					"N595207.35 E0493050.85," +
					"N605359.00 E0570816.30"),

				// DemocraticRepublicOfTheCongo
				CreateCountryLabel("DR Congo",
					"S020900.70 E0185033.55," +
					"S022228.95 E0215918.40," +
					"S025902.20 E0243323.20," +
					"S042140.95 E0273621.35"),

				// Kenya
				CreateCountryLabel("Kenya",
					"N024338.85 E0360058.00," +
					"N011310.95 E0373520.40," +
					"S001915.60 E0385027.25," +
					"S020118.75 E0400338.55"),

				// Tanzania
				CreateCountryLabel("Tanzania",
					"S051720.25 E0310617.35," +
					"S065500.20 E0330346.50," +
					"S083414.30 E0353400.15," +
					"S095017.05 E0382916.10"),

				// Angola
				CreateCountryLabel("Angola",
					"S121549.45 E0143619.65," +
					"S120431.70 E0171220.00," +
					"S115852.60 E0193647.00," +
					"S120045.65 E0214940.60"),

				// Zambia
				CreateCountryLabel("Zambia",
					"S152249.25 E0241016.45," +
					"S150222.60 E0263834.55," +
					"S142507.40 E0290106.00," +
					"S131403.45 E0313119.65"),

				// Malawi
				CreateCountryLabel("Malawi",
					"S121742.40 E0335937.75," +
					"S131940.85 E0340328.85," +
					"S141355.60 E0342048.90," +
					"S152632.05 E0350506.75"),

				// Mozambique
				CreateCountryLabel("Mozambique",
					"S190710.55 E0335155.50," +
					"S175557.35 E0353751.30," +
					"S162738.65 E0371213.70," +
					"S143618.65 E0381000.50," +
					"S122321.05 E0384636.15"),

				// Zimbabwe
				CreateCountryLabel("Zimbabwe",
					"S184518.90 E0265554.60," +
					"S191427.15 E0281843.65," +
					"S192521.40 E0294915.00," +
					"S192710.35 E0315230.80"),

				// Botswana
				CreateCountryLabel("Botswana",
					"S235346.10 E0210522.75," +
					"S232904.60 E0225900.75," +
					"S225007.20 E0245238.80," +
					"S214036.20 E0264616.80"),

				// Namibia
				CreateCountryLabel("Namibia",
					"S184329.45 E0151842.00," +
					"S205920.45 E0160104.30," +
					"S231828.25 E0170242.20," +
					"S255601.90 E0184838.00"),

				// SouthAfrica
				CreateCountryLabel("South Africa",
					"S310852.10 E0190206.90," +
					"S304046.70 E0220856.20," +
					"S295232.65 E0243909.85," +
					"S282141.35 E0272056.90," +
					"S254537.90 E0302746.20"),

				// Morocco
				CreateCountryLabel("Morocco",
					"N234311.75 W0142446.30," +
					"N262851.80 W0123303.85," +
					"N284341.00 W0095703.50," +
					"N304046.70 W0065952.00," +
					"N321740.50 W0040827.20"),

				// Algeria
				CreateCountryLabel("Algeria",
					"N274040.30 W0061701.35," +
					"N281439.15 W0035636.05," +
					"N284323.70 W0005000.80," +
					"N291200.40 E0031026.10," +
					"N292344.95 E0060138.05," +
					"N292846.50 E0080053.80"),

				// USA
				CreateCountryLabel("United States of America",
					"N404045.80 W1174139.70," +
					"N380644.85 W1005324.20," +
					"N363453.15 W0824121.80"),

				// Canada
				CreateCountryLabel("Canada",
					"N531413.75 W1140401.45," +
					"N530902.20 W0954319.10",
					15000000,
					Int32.MaxValue),

				// Yukon
				CreateCountryLabel("Yukon",
					"N640346.30 W1394547.00," +
					"N622122.10 W1301932.45",
					3000000,
					15000000),

				// NorthwestTerritories
				CreateCountryLabel("Northwest Territories",
					"N675837.20 W1301923.00," +
					"N655741.25 W1255141.00," +
					"N640838.20 W1202229.05," +
					"N623934.55 W1135524.20," +
					"N614353.75 W1071014.10",
					3000000,
					15000000),

				// Nunavut
				CreateCountryLabel("Nunavut",
					"N662652.70 W1032933.80," +
					"N650559.80 W0920402.00",
					3000000,
					15000000),

				// Quebec
				CreateCountryLabel("Quebec",
					"N512858.65 W0765245.50," +
					"N511055.60 W0665737.55",
					3000000,
					15000000),

				// Ontario
				CreateCountryLabel("Ontario",
					"N502820.90 W0920540.80," +
					"N495846.60 W0813357.25",
					3000000,
					15000000),

				// Manitoba
				CreateCountryLabel("Manitoba",
					"N555002.90 W1005910.90," +
					"N553807.20 W0921714.20",
					3000000,
					15000000),

				// Saskatchewan
				CreateCountryLabel("Saskatchewan",
					"N570946.15 W1092934.20," +
					"N532835.90 W1022004.40",
					3000000,
					15000000),

				// Alberta
				CreateCountryLabel("Alberta",
					"N554333.00 W1190917.65," +
					"N545945.70 W1102916.55",
					3000000,
					15000000),

				// BritishColumbia
				CreateCountryLabel("British Columbia",
					"N584908.60 W1322411.40," +
					"N543824.60 W1255855.10," +
					"N523144.40 W1222717.45," +
					"N502208.25 W1182454.75",
					3000000,
					15000000),

				// NovaScotia
				CreateCountryLabel("Novia Scotia",
					"N440613.55 W0654719.60," +
					"N444200.10 W0643506.15," +
					"N445539.90 W0635146.05," +
					"N452330.30 W0620452.50",
					3000000,
					15000000),

				// NewBrunswick
				CreateCountryLabel("New Brunswick",
					"N474044.20 W0675110.10," +
					"N470111.90 W0670422.00," +
					"N462907.95 W0661659.25," +
					"N455644.90 W0650520.45," +
					"N455131.30 W0645312.40",
					3000000,
					15000000),

				// NewfoundlandAndLabrador
				CreateCountryLabel("Newfoundland and Labrador",
					"N475140.30 W0585621.45," +
					"N481603.10 W0565256.05," +
					"N484214.70 W0551502.80," +
					"N490924.40 W0540620.60",
					3000000,
					15000000)
			};

			// All labels are added as one package to the geography manager.
			GeographyManager.AddPackage(new EntityPackage<GeographyEntity>(countryNames), true);
		}
		
		/// <summary>
		/// Uses the default scale range: from 3,000,000 inclusive with no effective upper limit.
		/// </summary>
		private NameLine CreateCountryLabel(string countryName, string concatenatedCoordinates)
		{
			return CreateCountryLabel(countryName, concatenatedCoordinates, 3000000, Int32.MaxValue);
		}

		/// <summary>
		/// Builds a country-type NameLine from comma-separated coordinates and limits it to the
		/// scale range [minScaleInclusive, maxScaleExclusive); for example, at a scale value of
		/// 5,000,000 a province label (3,000,000 to 15,000,000) qualifies but the Canada label
		/// (from 15,000,000) does not.
		/// </summary>
		private NameLine CreateCountryLabel(string countryName, string concatenatedCoordinates, int minScaleInclusive, int maxScaleExclusive)
		{
			// Every part must be a full position that EarthPosition.Parse accepts; unlike the
			// mountain passes, no forgiving parse is used here.
			string[] parts = concatenatedCoordinates.Split(',');
			EarthPosition[] coordinates = new EarthPosition[parts.Length];
			for (int i = 0; i < parts.Length; i++)
				coordinates[i] = EarthPosition.Parse(parts[i]);

			NameLine label = new NameLine(new PolylineGeometry(coordinates), SceneryLabelType.Country, countryName);
			// Scales are set after construction, so every label returned by this method carries an
			// explicit range.
			label.SetScales(minScaleInclusive, maxScaleExclusive);
			
			return label;
		}

		/// <summary>
		/// Searches for map entities with names or descriptions matching the specified query.
		/// </summary>
		/// <param name="searchText">The text to search for.</param>
		/// <returns></returns>
		public IEnumerable<Entity> SearchEntities(string searchText)
		{
			// Matches a whole string of one or two letters followed by one to three digits, such
			// as "UL9" or "a1"; the designator is uppercased before it is looked up. Because this
			// is an iterator, none of the checks run until the caller enumerates the results.
			if (Regex.IsMatch(searchText, @"^([A-Za-z]{1,2})([0-9]{1,3})$"))
			{
				string designator = searchText.ToUpper(CultureInfo.InvariantCulture);
				foreach (Airway airway in AirwayManager.FindAirways(designator))
				{
					// Each airway found is returned as one merged section instead of its separate
					// sections.
					yield return CreateMonolithicAirwaySection(airway);
				}
			}
			// Only the start of the string is anchored, so "EDR123X" also matches; an airway-style
			// string like "UL9" passes this test too and is searched as an airspace identifier as
			// well, using the original text without uppercasing.
			if (Regex.IsMatch(searchText, @"^([A-Z]{2,10})([0-9]{1,10})", RegexOptions.IgnoreCase))
			{
				foreach (AirspaceEntity airspace in AirspaceManager.FindAirspacesByIdentifier(searchText))
					yield return airspace;
			}
			// Text that has no lowercase letters, including digit-only text such as "123", counts
			// as an identifier search and skips the spot elevation scan below.
			bool likelyIdentifierSearch = searchText == searchText.ToUpperInvariant();
			CompareInfo comparer = CultureInfo.InvariantCulture.CompareInfo;
			// Requires at least three characters so that very short mixed-case text does not match
			// a large share of spot elevation names.
			if (!likelyIdentifierSearch && searchText.Length >= 3)
			{
				foreach (SpotElevation spotElevation in SpotElevationManager)
				{
					// A case- and diacritic-insensitive substring test, so "fluela" matches a name
					// containing "Flüela"; entries with no name are skipped.
					if (spotElevation.Name != null && comparer.IndexOf(spotElevation.Name, searchText, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) != -1)
						yield return spotElevation;
				}
			}
		}

		/// <summary>
		/// Merges every section of an airway into one section: points are appended in section
		/// order, and the levels span the lowest minimum and highest maximum found. The airway
		/// needs at least one section, because the first section supplies CleverData.
		/// </summary>
		private AirwaySection CreateMonolithicAirwaySection(Airway airway)
		{
			List<EarthPosition> points = new List<EarthPosition>();
			// The starting values sit outside any real range, so the first section always replaces
			// both of them: an altitude of 999999 for the minimum and sea level for the maximum.
			VerticalPosition min = VerticalPosition.Altitude(999999);
			VerticalPosition max = VerticalPosition.SeaLevel;
			foreach (AirwaySection section in airway.Sections)
			{
				points.AddRange(section.Geometry.Points);
				if (section.MinimumLevel.GetAltitude(0) < min.GetAltitude(0))
					min = section.MinimumLevel;
				if (section.MaximumLevel.GetAltitude(0) > max.GetAltitude(0))
					max = section.MaximumLevel;
			}
			// The merged section keeps only the first section's CleverData, even when later
			// sections differ.
			AirwaySection monolithicSection = new AirwaySection(new PolylineGeometry(points.ToArray()), min, max, airway.Sections[0].CleverData);
			Airway monolithicAirway = new Airway(airway.Identifier, string.Empty, new AirwaySection[] { monolithicSection });
			return monolithicSection;
		}

		/// <summary>
		/// Handles EntitiesChanged from the airspace manager: alterations are cleared first, and
		/// then the two managers that hold the alterations manager are told that airspace has
		/// changed.
		/// </summary>
		private void OnAirspaceChanged(object sender, EventArgs e)
		{
			airspaceAlterationsManager.Clear();
			notamManager.NotifyAirspaceChanged();
			aupManager.NotifyAirspaceChanged();
		}

		/// <summary>
		/// Raises the <see cref="ChartsChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected virtual void OnChartsChanged(EventArgs e)
		{
			// Runs on whichever thread raised it: the host's queued operation after chart
			// analysis, or the caller of NotifyCustomDataChanged.
			if (ChartsChanged != null)
				ChartsChanged(this, e);
		}

		/// <summary>
		/// Raises the <see cref="PreBackgroundLoad"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected virtual void OnPreBackgroundLoad(EventArgs e)
		{
			// Raised directly on the chart-loading thread during an initial load only, not through
			// the host queue.
			if (PreBackgroundLoad != null)
				PreBackgroundLoad(this, e);
		}

		/// <summary>
		/// Raises the <see cref="PostBackgroundLoad"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected virtual void OnPostBackgroundLoad(EventArgs e)
		{
			if (PostBackgroundLoad != null)
				PostBackgroundLoad(this, e);
		}

		/// <summary>
		/// Raises the <see cref="BackgroundLoadingStatusChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected virtual void OnBackgroundLoadingStatusChanged(EventArgs e)
		{
			if (BackgroundLoadingStatusChanged != null)
				BackgroundLoadingStatusChanged(this, e);
		}

		/// <summary>
		/// Only called from inside operations queued through the host, so the two fields and the
		/// event change on the host's thread.
		/// </summary>
		private void SetBackgroundLoadingStatus(bool isBackgroundLoading, string status)
		{
			this.isBackgroundLoading = isBackgroundLoading;
			backgroundLoadingStatus = status;
			// Forces a full garbage collection each time loading ends, when the loaders' temporary
			// allocations have just been released.
			if (!isBackgroundLoading)
				GC.Collect();
			this.OnBackgroundLoadingStatusChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Gets the status of background loading.
		/// </summary>
		/// <value>The status of background loading.</value>
		public string BackgroundLoadingStatus
		{
			get { return backgroundLoadingStatus; }
		}

		/// <summary>
		/// Gets a value indicating whether background loading is underway.
		/// </summary>
		/// <value><c>true</c> if background loading is underway; otherwise, <c>false</c>.</value>
		public bool IsBackgroundLoading
		{
			get { return isBackgroundLoading; }
		}

		/// <summary>
		/// Gets the working environment.
		/// </summary>
		public IDataManagerHost Host
		{
			get { return host; }
		}

		/// <summary>
		/// Gets the path for packaged static data files.
		/// </summary>
		public string PackagedResourcesPath
		{
			get { return packagedResourcesPath; }
		}

		/// <summary>
		/// Used to load chart packages on demand.
		/// </summary>
		public ChartLoader ChartLoader
		{
			get { return chartLoader; }
		}

		/// <summary>
		/// The loaded data packages: the loaded charts, then the user's custom data (which has no
		/// chart headers), if any.
		/// </summary>
		public IEnumerable<LoadedChartFile> GetPackages()
		{
			// The loaded charts are yielded first and the custom package last; this is lazy, so
			// the result reflects the state at the time of enumeration.
			foreach (LoadedChartFile chart in chartLoader.GetLoadedCharts())
				yield return chart;
			if (customPackage != null)
				yield return customPackage;
		}

		/// <summary>
		/// Gets or sets an object for determining the magnetic declination from true north if magnetic data is available.
		/// </summary>
		public MagneticDeclination MagneticDeclination
		{
			get { return magneticDeclination; }
			set
			{
				// Null is rejected, which keeps the constructor's rule that a calculator is always
				// present.
				if (value == null)
					throw new ArgumentNullException("value");

				magneticDeclination = value;
				// Only RadioAid is updated here; AerodromeLoader keeps the instance it was given
				// in the constructor.
				RadioAid.SetMagneticDeclinationCalculator(magneticDeclination);
			}
		}

		/// <summary>
		/// Gets the map manager.
		/// </summary>
		public MapDataManager MapData
		{
			get { return mapDataManager; }
		}

		/// <summary>
		/// Gets the AUP manager.
		/// </summary>
		public AupManager AupManager
		{
			get { return aupManager; }
		}

		/// <summary>
		/// Gets the notam manager.
		/// </summary>
		public NotamManager NotamManager
		{
			get { return notamManager; }
		}

		/// <summary>
		/// Gets or sets the object used to provide elevation at a location.
		/// </summary>
		/// <value>The object used to get elevation above MSL.</value>
		public TerrainElevationProvider TerrainElevation
		{
			get { return terrainElevation; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				terrainElevation = value;
			}
		}

		/// <summary>
		/// Gets an object which calculates MEF rating along a track.
		/// </summary>
		public GridMefService MefService
		{
			get
			{
				// Created on first access from the managers and terrain provider current at that
				// moment; assigning TerrainElevation afterwards does not rebuild it.
				if (mefService == null)
					mefService = new GridMefService(ObstructionManager, SpotElevationManager, TerrainElevation);
				return mefService;
			}
		}

		/// <summary>
		/// Gets the geography manager.
		/// </summary>
		public GeographyManager GeographyManager
		{
			get { return geographyManager; }
		}

		/// <summary>
		/// Gets the point geography manager.
		/// </summary>
		public PointGeographyManager PointGeographyManager
		{
			get { return pointGeographyManager; }
		}

		/// <summary>
		/// Gets the airspace manager.
		/// </summary>
		public AirspaceManager AirspaceManager
		{
			get { return airspaceManager; }
		}

		/// <summary>
		/// Gets the airspace alterations manager.
		/// </summary>
		public AirspaceAlterationsManager AirspaceAlterationsManager
		{
			get { return airspaceAlterationsManager; }
		}

		/// <summary>
		/// Gets the airway manager.
		/// </summary>
		public AirwayManager AirwayManager
		{
			get { return airwayManager; }
		}

		/// <summary>
		/// Gets the obstruction manager.
		/// </summary>
		public ObstructionManager ObstructionManager
		{
			get { return obstructionManager; }
		}

		/// <summary>
		/// Gets the spot elevation manager.
		/// </summary>
		public SpotElevation2Manager SpotElevationManager
		{
			get { return spotElevationManager; }
		}

		/// <summary>
		/// Gets the waypoint manager.
		/// </summary>
		public WaypointManager WaypointManager
		{
			get { return waypointManager; }
		}

		/// <summary>
		/// Call to notify that the user's custom data may have changed.
		/// </summary>
		public void NotifyCustomDataChanged()
		{
			// Starts true whenever an old custom package existed, so removing custom data on its
			// own still runs the post-load tasks and raises ChartsChanged.
			bool anyLoaded = false;

			if (customPackage != null)
			{
				// Unloading goes through the chart loader, which tracks this package along with
				// the charts.
				chartLoader.UnloadChart(customPackage);
				customPackage = null;
				anyLoaded = true;
			}

			// Reloads everything from the folder; the new files are not compared with the old
			// ones.
			if (LoadCustomData(customDataPath))
				anyLoaded = true;

			if (anyLoaded)
			{
				// RaiseMappedEntitiesChanged fires only when at least one manager reported a
				// change, while radio services are repopulated and ChartsChanged is raised
				// whenever something was loaded or unloaded.
				if (PerformPostLoadTasks())
					MapData.RaiseMappedEntitiesChanged();
				AirspaceManager.PopulateRadioServices(WaypointManager.AerodromeManager);
				OnChartsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets the files that contain user custom data.
		/// </summary>
		/// <param name="path">The folder to query.</param>
		/// <returns></returns>
		public static string[] GetCustomDataFiles(string path)
		{
			// Returns an empty array when the folder does not exist or an IOException occurs
			// partway through, so callers never see that exception. Each file found here is passed
			// to LoadDataFileContents, and a file whose name ending has no branch there yields no
			// package.
			List<string> filenames = new List<string>();
			try
			{
				if (FileSystem.DirectoryExists(path))
				{
					filenames.AddRange(FileSystem.GetFiles(path, "*.airfields.csv"));
					filenames.AddRange(FileSystem.GetFiles(path, "*.airfields.frequencies.csv"));
					filenames.AddRange(FileSystem.GetFiles(path, "*.airfields.runways.csv"));
					filenames.AddRange(FileSystem.GetFiles(path, "*.obstructions.csv"));
					filenames.AddRange(FileSystem.GetFiles(path, "*.radioaids.csv"));
					filenames.AddRange(FileSystem.GetFiles(path, "*.irps.csv"));
					filenames.AddRange(FileSystem.GetFiles(path, "*.vrps.csv"));
					filenames.AddRange(FileSystem.GetFiles(path, "*.airspace"));
					filenames.AddRange(FileSystem.GetFiles(path, "*.binaryairspace"));
					filenames.AddRange(FileSystem.GetFiles(path, "*.airways"));

					filenames.AddRange(FileSystem.GetFiles(path, "*.airfields.xml"));
				}
			}
			catch (IOException)
			{
			}
			// Files are listed grouped by pattern, in the order the patterns appear above, and
			// that grouping sets the load order in LoadCustomData.
			return filenames.ToArray();
		}

		/// <summary>
		/// Returns false only when no candidate files exist. If some files were found, it returns
		/// true and replaces customPackage even when none of them produced a package, in which case
		/// the new package is empty.
		/// </summary>
		private bool LoadCustomData(string path)
		{
			string[] filenames = GetCustomDataFiles(path);
			if (filenames.Length == 0)
				return false;

			ChartLoadingEnvironment environment = new ChartLoadingEnvironment();
			// Passing null creates a package without chart headers to hold the user's data.
			LoadedChartFile newPackage = new LoadedChartFile(null);

			foreach (string filename in filenames)
			{
				using (Stream stream = FileSystem.OpenReadStream(filename))
				{
					// Custom files are matched by their bare name, and user is passed as true so
					// each package is marked as user data.
					EntityPackageBase dataPackage = LoadDataFileContents(null, Path.GetFileName(filename), stream, environment, true);
					if (dataPackage != null)
					{
						newPackage.EntityPackages.Add(dataPackage);
						// Each package reaches the managers as soon as it is parsed, before
						// customPackage is replaced, on whichever thread called this method.
						LoadOrUnloadEntityPackage(dataPackage, true);
					}
				}
			}
			customPackage = newPackage;
			return true;
		}

		/// <summary>
		/// Ensures that the current state of loading of map data is visible in the chrome, when not using any async mechanisms (does begin... but not end...)
		/// </summary>
		/// <param name="status">The user-friendly status string.</param>
		public void BackgroundLoadStatusStart(string status)
		{
			// Only queues the status change on the host, so BackgroundLoadingStatus and the event
			// change later, on the host's thread. Calls do not nest: one
			// BackgroundLoadStatusFinish clears the status no matter how many starts came before
			// it.
			host.EnqueueOperation(delegate
			{
				SetBackgroundLoadingStatus(true, status);
			});
		}

		/// <summary>
		/// Ensures that the current state of loading of map data is visible in the chrome, when not using any async mechanisms (does end... but not begin...)
		/// </summary>
		public void BackgroundLoadStatusFinish()
		{
			host.EnqueueOperation(delegate
			{
				SetBackgroundLoadingStatus(false, string.Empty);
			});
		}
		
		/// <summary>
		/// Gets a value indicating whether the loading of initial chart data has completed.
		/// </summary>
		/// <value><c>true</c> if [initial load completed]; otherwise, <c>false</c>.</value>
		public bool InitialLoadCompleted
		{
			get
			{
				return initialLoadCompleted;
			}
		}

		/// <summary>
		/// To be called when loading of the application has completed, but not until then.
		/// </summary>
		public void PerformInitialChartLoad()
		{
			// A second call throws even if the first load is still running, because the flag is
			// set before loading begins.
			if (initialLoadCompleted)
				throw new InvalidOperationException();
			
			initialLoadCompleted = true;
			NotifyChartFilesChanged(true);
		}

		/// <summary>
		/// Runs asynchronous analysis of chart and terrain files, loads as many as possible. All events subscribers are notified of load status changes.
		/// </summary>
		public void NotifyChartFilesChanged()
		{
			NotifyChartFilesChanged(false);
		}

		private void NotifyChartFilesChanged(bool initial)
		{
			// If an analysis thread is already running, the request is dropped and no further pass
			// follows the current one.
			if (loadingCharts)
				return;

			loadingCharts = true;
			// A new dedicated thread is used for each pass; as a background thread it does not
			// keep the process alive.
			Thread thread = new Thread(AnalyseCharts);
			thread.Name = "Chart Loading";
			thread.IsBackground = true;
			// Only later reloads are lowered to BelowNormal priority; the initial load runs at
			// normal priority.
			if (!initial)
				thread.Priority = ThreadPriority.BelowNormal;
			// The initial flag is boxed and passed through Thread.Start(object) to AnalyseCharts.
			thread.Start(initial);
		}

		/// <summary>
		/// Every manager's post-load task runs on every call, because each call sits in its own if
		/// statement with no short-circuit; the result is true if any one of them reported a
		/// change.
		/// </summary>
		private bool PerformPostLoadTasks()
		{
			bool anyChanges = false;
			if (WaypointManager.PerformPostLoadTasks())
				anyChanges = true;
			if (ObstructionManager.PerformPostPackageLoadTasksForegroundThread())
				anyChanges = true;
			if (SpotElevationManager.PerformPostPackageLoadTasksForegroundThread())
				anyChanges = true;
			if (AirspaceManager.PerformPostPackageLoadTasksForegroundThread())
				anyChanges = true;
			if (GeographyManager.PerformPostPackageLoadTasksForegroundThread())
				anyChanges = true;
			if (PointGeographyManager.PerformPostPackageLoadTasksForegroundThread())
				anyChanges = true;
			if (AirwayManager.PerformPostPackageLoadTasksForegroundThread())
				anyChanges = true;
			return anyChanges;
		}

		/// <summary>
		/// Runs on the chart-loading thread. It sets the loading status, does the initial-only
		/// work, loads charts and then custom data, hands the updates to the host, and finally
		/// clears the status and the loadingCharts flag.
		/// </summary>
		private void AnalyseCharts(object p)
		{
			// Unboxes the value passed to Thread.Start in NotifyChartFilesChanged.
			bool initial = (bool)p;

			// Starts with an empty status text; IsBackgroundLoading becomes true once the host
			// runs the queued operation.
			BackgroundLoadStatusStart(string.Empty);

			ChartLoadingEnvironment environment = new ChartLoadingEnvironment();
			
			if (initial)
			{
				// Raised on this thread before any data is loaded, and only for the initial load.
				OnPreBackgroundLoad(EventArgs.Empty);
				string landlockedBlocksPath = Path.Combine(PackagedResourcesPath, "terrainblocks.bin");
				// Any failure while reading the terrain block file is ignored, and loading
				// continues without it.
				try
				{
					if (FileSystem.FileExists(landlockedBlocksPath))
					{
						using (FileStream terrainBlocks = File.OpenRead(landlockedBlocksPath))
							TerrainUtilities.InitializeLandlockedBlocks(terrainBlocks);
					}
				}
				catch
				{
				}
				// The built-in labels and passes are added to their managers directly on this
				// thread, before any chart is loaded.
				AddCountryNameLines();
				AddMountainPasses();
			}

			// Loads charts through the chart loader, which calls back into LoadDataFileContents
			// and LoadOrUnloadEntityPackage; the result says whether anything changed.
			bool anyChanges = ChartLoader.PerformChartLoad(environment);

			// Custom data is read here only during the initial load; later changes come in through
			// NotifyCustomDataChanged.
			if (initial && customDataPath.Length != 0 && FileSystem.DirectoryExists(customDataPath))
			{
				if (LoadCustomData(customDataPath))
					anyChanges = true;
			}
			
			// When nothing changed, no post-load tasks run and ChartsChanged is not raised.
			if (anyChanges)
			{
				// Post-load tasks, radio service population and ChartsChanged run inside an
				// operation queued on the host, so they run on the host's thread.
				host.EnqueueOperation(delegate
				{
					if (PerformPostLoadTasks())
						MapData.RaiseMappedEntitiesChanged();
					AirspaceManager.PopulateRadioServices(WaypointManager.AerodromeManager);
					OnChartsChanged(EventArgs.Empty);
				});
			}

			// Queued after the post-load operation.
			BackgroundLoadStatusFinish();
			// Cleared before PostBackgroundLoad is raised, so a handler of that event can start a
			// new load.
			loadingCharts = false;
			
			// Raised on this thread once the update operations have been queued; they may not have
			// run yet.
			if (initial)
			{
				OnPostBackgroundLoad(EventArgs.Empty);
			}
		}

		/// <summary>
		///  The "core", filling in the manager. Filtering on type happens here, so arbitrary file types can be combined.
		/// </summary>
		internal void LoadOrUnloadEntityPackage(EntityPackageBase dataPackage, bool add)
		{
			// Empty packages are ignored in both directions.
			if (dataPackage.EntityCount == 0)
				return;

			// Each type test below is separate and not an else chain, so a package is passed to
			// every manager whose package type it matches; a package that matches none of them is
			// ignored.
			EntityPackage<PointGeography> point = dataPackage as EntityPackage<PointGeography>;
			if (point != null)
			{
				if (add)
					PointGeographyManager.AddPackage(point, true);
				else
					PointGeographyManager.RemovePackage(point, true);
			}

			EntityPackage<GeographyEntity> shape = dataPackage as EntityPackage<GeographyEntity>;
			if (shape != null)
			{
			}

			EntityPackage<SpotElevation> elevation = dataPackage as EntityPackage<SpotElevation>;
			if (elevation != null)
				if (add)
					SpotElevationManager.AddPackage(elevation, true);
				else
					SpotElevationManager.RemovePackage(elevation, true);

			EntityPackage<AirspaceEntity> airspace = dataPackage as EntityPackage<AirspaceEntity>;
			if (airspace != null)
				if (add)
					AirspaceManager.AddPackage(airspace, true);
				else
					AirspaceManager.RemovePackage(airspace, true);

			// Airways come as an ExtraDataPackage and not as an EntityPackage, so they need their
			// own type test.
			ExtraDataPackage<Airway> airways = dataPackage as ExtraDataPackage<Airway>;
			if (airways != null)
				if (add)
					AirwayManager.AddPackage(airways, true);
				else
					AirwayManager.RemovePackage(airways, true);

			EntityPackage<Aerodrome> aerodrome = dataPackage as EntityPackage<Aerodrome>;
			if (aerodrome != null)
				if (add)
					WaypointManager.AerodromeManager.AddPackage(aerodrome, true);
				else
					WaypointManager.AerodromeManager.RemovePackage(aerodrome, true);

			EntityPackage<Obstruction> obstruction = dataPackage as EntityPackage<Obstruction>;
			if (obstruction != null)
				if (add)
					ObstructionManager.AddPackage(obstruction, true);
				else
					ObstructionManager.RemovePackage(obstruction, true);

			EntityPackage<Town> town = dataPackage as EntityPackage<Town>;
			if (town != null)
				if (add)
					WaypointManager.TownManager.AddPackage(town, true);
				else
					WaypointManager.TownManager.RemovePackage(town, true);

			EntityPackage<RadioAid> radioAid = dataPackage as EntityPackage<RadioAid>;
			if (radioAid != null)
				if (add)
					WaypointManager.RadioAidManager.AddPackage(radioAid, true);
				else
					WaypointManager.RadioAidManager.RemovePackage(radioAid, true);

			EntityPackage<VisualReportingPoint> vrp = dataPackage as EntityPackage<VisualReportingPoint>;
			if (vrp != null)
				if (add)
					WaypointManager.VisualReportingPointManager.AddPackage(vrp, true);
				else
					WaypointManager.VisualReportingPointManager.RemovePackage(vrp, true);

			EntityPackage<InstrumentReportingPoint> irp = dataPackage as EntityPackage<InstrumentReportingPoint>;
			if (irp != null)
				if (add)
					WaypointManager.InstrumentReportingPointManager.AddPackage(irp, true);
				else
					WaypointManager.InstrumentReportingPointManager.RemovePackage(irp, true);
		}

		/// <summary>
		/// Loads a data file, default implementation found in <see cref="DataManager"/>.
		/// </summary>
		/// <param name="file">The file in the chart container, if there is an actual association, otherwise null; despite the name, it does not have to be a chart file.</param>
		/// <param name="filename">The recognised filename, which is the friendly name of the file, not the actual path (which is <c>file.Filename</c>)</param>
		/// <param name="stream">The stream providing the actual contents of the file</param>
		/// <param name="loadingEnvironment">Used to communicate values between the method being called and subsequent method calls for distinct files.</param>
		/// <param name="user">Whether this file was loaded from the user's custom data area</param>
		/// <returns>A loaded entity package, ready to be added to an entity manager in the main application thread.</returns>
		public EntityPackageBase LoadDataFileContents(ChartFileEmbeddedFile file, string filename, Stream stream, ChartLoadingEnvironment loadingEnvironment, bool user)
		{
			// Once disposed, every file load returns null, and the caller then skips the file.
			if (disposed)
				return null;

			// Elapsed time is measured in TickCount milliseconds and worked out in the finally
			// block.
			int time = Environment.TickCount;
			try
			{
				EntityPackageBase dataPackage = null;
				
				// Chooses a loader by the case-insensitive name ending, and the first match wins.
				// The ".POINTS.SKG" and ".SHAPES.SKG" tests must come before the plain ".SKG"
				// test, which would otherwise take those files. ".WAYPOINTS.BIN" files go to the
				// same binary loader as ".VRPS.BIN" files.
				if (filename.EndsWith(".POINTS.SKG", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = PointGeographyLoader.ReadBinaryGeography(filename, stream, SphereRegion.Empty, loadingEnvironment);
				else if (filename.EndsWith(".SHAPES.SKG", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = ShapeGeographyLoader.ReadBinaryGeography(filename, stream, SphereRegion.Empty, Single.NaN, loadingEnvironment, false);
				else if (filename.EndsWith(".SKG", StringComparison.InvariantCultureIgnoreCase) || filename.EndsWith(".SKG2", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = SkgLoader.LoadGeography(filename, stream, loadingEnvironment);
				else if (filename.EndsWith(".SPOTELEVATIONS2", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = SpotElevationLoader.LoadSpotElevations2(stream, loadingEnvironment);
				else if (filename.EndsWith(".AIRSPACE", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = AirspaceLoader.LoadData(stream);
				else if (filename.EndsWith(".AIRWAYS", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = AirwayLoader.LoadAirways(stream);
				else if (filename.EndsWith(".BINARYROUTES", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = AirwayLoader.LoadBinaryAirwaysNew(stream);
				else if (filename.EndsWith(".BINARYAIRSPACE", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = AirspaceLoader.LoadBinaryData(stream);
				else if (filename.EndsWith(".AIRFIELDS.BIN", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = AerodromeLoader.LoadAirfieldsFromBinary(file, stream);
				else if (filename.EndsWith(".AIRFIELDS.XML", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = AerodromeLoader.LoadAirfieldsFromXml(stream);
				else if (filename.EndsWith(".OBSTRUCTIONS.CSV", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = ObstructionLoader.LoadObstructions(stream);
				else if (filename.EndsWith(".BINARYOBSTRUCTIONS", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = ObstructionLoader.LoadBinaryObstructions(stream);
				else if (filename.EndsWith(".TOWNS", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = TownLoader.LoadTowns(stream, loadingEnvironment);
				else if (filename.EndsWith(".RADIOAIDS.CSV", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = RadioAidLoader.LoadRadioAids(stream, MagneticDeclination);
				else if (filename.EndsWith(".IRPS.CSV", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = InstrumentReportingPointLoader.LoadInstrumentReportingPoints(stream);
				else if (filename.EndsWith(".VRPS.CSV", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = VisualReportingPointLoader.LoadReportingPointsFromCsv(stream);
				else if (filename.EndsWith(".IRPS.BIN", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = InstrumentReportingPointLoader.LoadIrpsFromBinary(stream);
				else if (filename.EndsWith(".VRPS.BIN", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = VisualReportingPointLoader.LoadVrpsFromBinary(stream, loadingEnvironment);
				else if (filename.EndsWith(".WAYPOINTS.BIN", StringComparison.InvariantCultureIgnoreCase))
					dataPackage = VisualReportingPointLoader.LoadVrpsFromBinary(stream, loadingEnvironment);

				// Only loaded packages are tagged with their friendly name and the user flag; an
				// unrecognised name, or a loader that returns null, falls through to the null
				// returned at the end.
				if (dataPackage != null)
				{
					dataPackage.Filename = filename;
					dataPackage.User = user;
					return dataPackage;
				}
			}
			catch
			{
				// With a debugger attached, a loader exception is rethrown to the caller;
				// otherwise a failed file gives null, the same result as an unrecognised one.
				if (Debugger.IsAttached)
				{
					throw;
				}
				return null;
			}
			finally
			{
				time = Environment.TickCount - time;
			}
			return null;
		}



		/// <summary>
		/// Implemented explicitly, so it can only be called through an IDisposable reference.
		/// Repeated calls do nothing.
		/// </summary>
		void IDisposable.Dispose()
		{
			if (!disposed)
			{
				// The terrain provider is disposed only if it implements IDisposable.
				IDisposable disposable = TerrainElevation as IDisposable;
				if (disposable != null)
					disposable.Dispose();
				// Set last, after the terrain provider has been disposed; from then on
				// LoadDataFileContents refuses all files.
				disposed = true;
			}
		}
	}
}
