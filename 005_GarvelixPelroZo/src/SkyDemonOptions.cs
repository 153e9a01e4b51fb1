/*
 * Holds the application's settings. Options owns one instance of each option group, creates them
 * all in its constructor and exposes them through properties, and it wires one cross-group rule so
 * that showing instrument charts in plate filtering switches the planning Ifr flag on. Its static
 * ConvertToString and ConvertFromString form matched pairs that turn primitive and drawing values
 * into invariant-culture strings and back for storage. The other classes are option groups:
 * remembered display state, user-defined devices with their own XML element format, on/off
 * switches for external devices, and an online/offline state driven by a set of named offline
 * reasons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.IO.Devices;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.Planning;
using AircraftDisplayOptions = Garvelix.PelroZo.Drawing.AircraftDisplayOptions;
using BriefingPackOptions = Garvelix.PelroZo.Briefing.BriefingPackOptions;
#pragma warning disable CS0618 // Type or member is obsolete
namespace Garvelix.PelroZo
{
    /// <summary>
    /// Acts as the root of the settings tree. Each group is created once in the constructor, and
    /// outside code cannot replace any group except UserWaypointVisibilityOptions, so callers may
    /// keep references to the groups they use.
    /// </summary>
    public class Options
    {
        #region Constructors
        /// <summary>
        /// Builds every group with its defaults. Order matters in one place: planningOptions must
        /// exist before plateFilteringOptions, which receives it, and the change handler is
        /// attached straight after, so every later plate-filtering change can reach the planning
        /// group.
        /// </summary>
        public Options()
        {
            planningWarningThresholdOptions = new WarningThresholdOptions( false );
            weatherWarningOptions = new WeatherWarningOptions();
            mappingOptions = new MappingOptions();
            formattingOptions = FormattingOptions.Default;
            notamOptions = new NotamBriefingOptions();
            plogOptions = new PlogGenerationOptions();
            notamMappingOptions = new NotamMappingOptions();
            planningWarningOptions = new PlanningWarningOptions();
            lastDisplayOptions = new LastDisplayOptions();
            timerServiceOptions = new TimerServiceOptions();
            terrainDownloaderOptions = new TerrainDownloaderOptions();
            plateDownloaderOptions = new PlateDownloaderOptions();
            fuelOptions = new FuelOptions();
            planningOptions = new PlanningOptions();
            flightPlanGenerationOptions = new FlightPlanGenerationOptions();
            routeCreationOptions = new RouteCreationOptions();
            plateFilteringOptions = new PlateFilteringOptions( planningOptions );
            plateFilteringOptions.OptionsChanged += OnPlateFilteringOptionsChanged;
            communicationOptions = new CommunicationOptions();
            registrationOptions = new ProxyServerOptions();
            thirdPartyDeviceOptions = new ThirdPartyDeviceOptions();
            customDeviceOptions = new CustomDeviceOptions();
            timeAnimationOptions = new TimeAnimationOptions();
            enrouteChartPrintingOptions = new EnrouteChartPrintingOptions();
            briefingPackOptions = new BriefingPackOptions();
            debriefingPackOptions = new DebriefingPackOptions();
            favouriteAirfieldOptions = new FavouriteAirfieldOptions();
            userWaypointVisibilityOptions = new UserWaypointVisibilityOptions();
            searchHistoryOptions = new SearchHistoryOptions();
            gpsTrialOptions = new GpsTrialOptions();
            // Uses the same type as the planning thresholds built above and differs only in the
            // constructor argument: false for planning, true here for in-flight use.
            inFlightWarningThresholdOptions = new WarningThresholdOptions( true );
            aircraftDisplayOptions = new AircraftDisplayOptions();
            navigationOptions = new NavigationOptions();
            instrumentOptions = new InstrumentOptions();
            extendedCentrelineOptions = new ExtendedCentrelineOptions();
            breadcrumbOptions = new BreadcrumbOptions();
            glideSafeOptions = new GlideSafeOptions();
            otherAircraftDisplayOptions = new OtherAircraftDisplayOptions();
            speechSynthesisOptions = new SpeechSynthesisOptions();
            connectivityOptions = new ConnectivityOptions();
            advancedToolsOptions = new AdvancedToolsOptions();
            powerFlarmOptions = new IO.PowerFlarm.PowerFlarmOptions();
        }
        #endregion
        #region Domain specific options (possibly on more than one page) - data handling
        /// <summary>
        /// Runs on each OptionsChanged raised by the plate filter. It only ever switches Ifr on: if
        /// either instrument chart kind is shown, Ifr becomes true, while turning both kinds off
        /// later leaves Ifr as it was.
        /// </summary>
        private void OnPlateFilteringOptionsChanged( object sender, EventArgs e )
        {
            // Automatically check "IFR" in planning options, because ILS or Instrument charts are not routable for VFR.
            if ( plateFilteringOptions.ShowInstrumentApproachCharts ||
                 plateFilteringOptions.ShowInstrumentArrivalDepartureCharts )
            {
                planningOptions.Ifr = true;
            }
        }
        #endregion
        #region Planning - data declarations
        private WarningThresholdOptions planningWarningThresholdOptions;

        public WarningThresholdOptions PlanningWarningThresholdOptions => planningWarningThresholdOptions;
        #endregion
        #region Planning - interface accessors
        private WeatherWarningOptions weatherWarningOptions;

        public WeatherWarningOptions WeatherWarningOptions => weatherWarningOptions;
        private MappingOptions mappingOptions;

        public MappingOptions MappingOptions => mappingOptions;
        /// <summary>
        /// These pass-throughs read through mappingOptions on every call, so they return whatever
        /// Vfr and Ifr sub-objects it holds at that moment.
        /// </summary>
        public VfrMappingOptions VfrMappingOptions => mappingOptions.Vfr;
        public EntityLabellingOptions VfrEntityLabelling => mappingOptions.Vfr.EntityLabelling;
        public IfrMappingOptions IfrMappingOptions => mappingOptions.Ifr;
        public EntityLabellingOptions IfrEntityLabelling => mappingOptions.Ifr.EntityLabelling;
        private FormattingOptions formattingOptions;

        public FormattingOptions FormattingOptions => formattingOptions;
        private NotamBriefingOptions notamOptions;

        public NotamBriefingOptions NotamBriefingOptions => notamOptions;
        private PlogGenerationOptions plogOptions;

        public PlogGenerationOptions PlogGenerationOptions => plogOptions;
        public PlogColumnOptions PlogPlanningColumns => plogOptions.PlanningColumns;
        public PlogColumnOptions PlogNavigationColumns => plogOptions.NavigationColumns;
        private NotamMappingOptions notamMappingOptions;

        public NotamMappingOptions NotamMappingOptions => notamMappingOptions;
        private PlanningWarningOptions planningWarningOptions;

        public PlanningWarningOptions PlanningWarningOptions => planningWarningOptions;
        private LastDisplayOptions lastDisplayOptions;

        public LastDisplayOptions LastDisplayOptions => lastDisplayOptions;
        private TimerServiceOptions timerServiceOptions;

        public TimerServiceOptions TimerServiceOptions => timerServiceOptions;
        private TerrainDownloaderOptions terrainDownloaderOptions;

        public TerrainDownloaderOptions TerrainDownloaderOptions => terrainDownloaderOptions;
        private PlateDownloaderOptions plateDownloaderOptions;

        public PlateDownloaderOptions PlateDownloaderOptions => plateDownloaderOptions;
        private FuelOptions fuelOptions;

        public FuelOptions FuelOptions => fuelOptions;
        private PlanningOptions planningOptions;

        public PlanningOptions PlanningOptions => planningOptions;
        private FlightPlanGenerationOptions flightPlanGenerationOptions;

        public FlightPlanGenerationOptions FlightPlanGenerationOptions => flightPlanGenerationOptions;
        private RouteCreationOptions routeCreationOptions;

        public RouteCreationOptions RouteCreationOptions => routeCreationOptions;
        private PlateFilteringOptions plateFilteringOptions;

        public PlateFilteringOptions PlateFilteringOptions => plateFilteringOptions;
        private CommunicationOptions communicationOptions;

        public CommunicationOptions CommunicationOptions => communicationOptions;
        private ProxyServerOptions registrationOptions;

        public ProxyServerOptions RegistrationOptions => registrationOptions;
        private ThirdPartyDeviceOptions thirdPartyDeviceOptions;

        public ThirdPartyDeviceOptions ThirdPartyDeviceOptions => thirdPartyDeviceOptions;
        private CustomDeviceOptions customDeviceOptions;

        public CustomDeviceOptions CustomDeviceOptions => customDeviceOptions;
        private TimeAnimationOptions timeAnimationOptions;

        public TimeAnimationOptions TimeAnimationOptions => timeAnimationOptions;
        private EnrouteChartPrintingOptions enrouteChartPrintingOptions;

        public EnrouteChartPrintingOptions EnrouteChartPrintingOptions => enrouteChartPrintingOptions;
        private BriefingPackOptions briefingPackOptions;

        public BriefingPackOptions BriefingPackOptions => briefingPackOptions;
        private DebriefingPackOptions debriefingPackOptions;

        public DebriefingPackOptions DebriefingPackOptions => debriefingPackOptions;
        private FavouriteAirfieldOptions favouriteAirfieldOptions;

        public FavouriteAirfieldOptions FavouriteAirfieldOptions => favouriteAirfieldOptions;
        private UserWaypointVisibilityOptions userWaypointVisibilityOptions;

        /// <summary>
        /// The only group on Options with a setter, and that setter is internal, so code in this
        /// assembly can swap in a new instance; anyone holding the previous instance keeps the old
        /// object.
        /// </summary>
        public UserWaypointVisibilityOptions UserWaypointVisibilityOptions
        {
            get => userWaypointVisibilityOptions;

            internal set => userWaypointVisibilityOptions = value;
        }
        private SearchHistoryOptions searchHistoryOptions;

        public SearchHistoryOptions SearchHistoryOptions => searchHistoryOptions;
        #endregion
        #region Navigation - data declarations
        private GpsTrialOptions gpsTrialOptions;

        public GpsTrialOptions GpsTrialOptions => gpsTrialOptions;
        private WarningThresholdOptions inFlightWarningThresholdOptions;

        public WarningThresholdOptions InFlightWarningThresholdOptions => inFlightWarningThresholdOptions;
        private AircraftDisplayOptions aircraftDisplayOptions;

        public AircraftDisplayOptions AircraftDisplayOptions => aircraftDisplayOptions;
        private NavigationOptions navigationOptions;

        public NavigationOptions NavigationOptions => navigationOptions;
        private InstrumentOptions instrumentOptions;

        public InstrumentOptions InstrumentOptions => instrumentOptions;
        private ExtendedCentrelineOptions extendedCentrelineOptions;

        public ExtendedCentrelineOptions ExtendedCentrelineOptions => extendedCentrelineOptions;
        private BreadcrumbOptions breadcrumbOptions;

        public BreadcrumbOptions BreadcrumbOptions => breadcrumbOptions;
        private GlideSafeOptions glideSafeOptions;

        public GlideSafeOptions GlideSafeOptions => glideSafeOptions;
        private OtherAircraftDisplayOptions otherAircraftDisplayOptions;

        public OtherAircraftDisplayOptions OtherAircraftDisplayOptions => otherAircraftDisplayOptions;
        private SpeechSynthesisOptions speechSynthesisOptions;

        public SpeechSynthesisOptions SpeechSynthesisOptions => speechSynthesisOptions;
        private ConnectivityOptions connectivityOptions;

        public ConnectivityOptions ConnectivityOptions => connectivityOptions;
        private AdvancedToolsOptions advancedToolsOptions;

        /// <summary>
        /// Internal, unlike the other groups, so only this assembly can reach these options.
        /// </summary>
        internal AdvancedToolsOptions AdvancedToolsOptions => advancedToolsOptions;
        private IO.PowerFlarm.PowerFlarmOptions powerFlarmOptions;

        public IO.PowerFlarm.PowerFlarmOptions PowerFlarmOptions => powerFlarmOptions;
        #endregion

        #region Implementation of the Database serialization mechanism
        /// <summary>
        /// Turns a setting value into its stored text, using the invariant culture so the text
        /// reads back the same under any machine locale. Types are matched exactly through GetType,
        /// except that enums are matched for any enum type. Null, and any type not listed, give
        /// null. Each branch has a matching branch in ConvertFromString.
        /// </summary>
        public static string ConvertToString( object value )
        {
            if ( value == null )
            {
                return null;
            }
            // A bool becomes "True" or "False", and Convert.ToBoolean accepts both back.
            if ( value.GetType() == typeof( bool ) )
            {
                return ( (bool)value ).ToString( CultureInfo.InvariantCulture );
            }
            // Enums are stored by member name, so a member Offline becomes "Offline"; a combined
            // value of a [Flags] enum becomes a comma-separated list of names, which Enum.Parse
            // also reads back.
            if ( typeof( Enum ).IsAssignableFrom( value.GetType() ) )
            {
                return ( (Enum)value ).ToString();
            }
            if ( value.GetType() == typeof( string ) )
            {
                return (string)value;
            }
            if ( value.GetType() == typeof( int ) )
            {
                return ( (int)value ).ToString( CultureInfo.InvariantCulture );
            }
            if ( value.GetType() == typeof( EarthPosition ) )
            {
                return ( (EarthPosition)value ).ToPlainString();
            }
            if ( value.GetType() == typeof( double ) )
            {
                return ( (double)value ).ToString( CultureInfo.InvariantCulture );
            }
            if ( value.GetType() == typeof( decimal ) )
            {
                return ( (decimal)value ).ToString( CultureInfo.InvariantCulture );
            }
            if ( value.GetType() == typeof( float ) )
            {
                return ( (float)value ).ToString( CultureInfo.InvariantCulture );
            }
            if ( value.GetType() == typeof( Color ) )
            {
                // Colours are stored as their 32-bit ARGB integer, so a named colour loses its
                // name: opaque red, 0xFFFF0000, is written as "-65536" and comes back as an
                // unnamed colour with the same components.
                return ( (Color)value ).ToArgb().ToString( CultureInfo.InvariantCulture );
            }
            if ( value.GetType() == typeof( Version ) )
            {
                return ( (Version)value ).ToString();
            }
            if ( value.GetType() == typeof( DateTime ) )
            {
                var dateTimeValue = (DateTime)value;
                // DateTime.MinValue lies before the Windows file-time epoch, so ToFileTimeUtc
                // would throw for it. It is stored as an empty string instead, and
                // ConvertFromString maps the empty string back to MinValue.
                if ( dateTimeValue == DateTime.MinValue )
                {
                    return string.Empty;
                }
                // Other dates are stored as a Windows file time, the count of 100-nanosecond
                // intervals since the file-time epoch, written as a plain integer.
                return dateTimeValue.ToFileTimeUtc().ToString( CultureInfo.InvariantCulture );
            }
            if ( value.GetType() == typeof( Rectangle ) )
            {
                var rectangleValue = (Rectangle)value;
                // A rectangle becomes four comma-separated integers in X, Y, Width, Height order;
                // X=10, Y=20, Width=300, Height=200 gives "10,20,300,200".
                return string.Join( ",", rectangleValue.X.ToString( CultureInfo.InvariantCulture ),
                                    rectangleValue.Y.ToString( CultureInfo.InvariantCulture ),
                                    rectangleValue.Width.ToString( CultureInfo.InvariantCulture ),
                                    rectangleValue.Height.ToString( CultureInfo.InvariantCulture ) );
            }
            return null;
        }

        /// <summary>
        /// Reverses ConvertToString. It parses the text for the requested type with the invariant
        /// culture and returns it boxed, or returns null for a type not listed. Parse errors are
        /// not caught, so malformed text throws from the underlying parser to the caller.
        /// </summary>
        public static object ConvertFromString( Type type, string value )
        {
            if ( type == typeof( bool ) )
            {
                return Convert.ToBoolean( value, CultureInfo.InvariantCulture );
            }
            if ( typeof( Enum ).IsAssignableFrom( type ) )
            {
                // The third argument makes the match case-insensitive, so "offline" and "Offline"
                // give the same member.
                return Enum.Parse( type, value, true );
            }
            if ( type == typeof( string ) )
            {
                return value;
            }
            if ( type == typeof( int ) )
            {
                return int.Parse( value, CultureInfo.InvariantCulture );
            }
            if ( type == typeof( EarthPosition ) )
            {
                return EarthPosition.Parse( value );
            }
            if ( type == typeof( double ) )
            {
                // The text "NaN" is caught before parsing and mapped straight to double.NaN; any
                // other text goes through double.Parse.
                return value == "NaN" ? double.NaN : double.Parse( value, CultureInfo.InvariantCulture );
            }
            if ( type == typeof( decimal ) )
            {
                return decimal.Parse( value, CultureInfo.InvariantCulture );
            }
            if ( type == typeof( float ) )
            {
                return float.Parse( value, CultureInfo.InvariantCulture );
            }
            if ( type == typeof( Color ) )
            {
                // Text that starts with a letter is treated as a colour name such as "Red" and
                // goes through Color.FromName. Anything else is parsed as an ARGB integer,
                // including the leading minus sign that every colour with alpha of 128 or more
                // carries, so "-65536" returns opaque red.
                if ( char.IsLetter( value, 0 ) )
                {
                    return Color.FromName( value );
                }
                return Color.FromArgb( int.Parse( value, CultureInfo.InvariantCulture ) );
            }
            if ( type == typeof( Version ) )
            {
                return new Version( value );
            }
            if ( type == typeof( DateTime ) )
            {
                // An empty string stands for DateTime.MinValue, matching how ConvertToString
                // writes it.
                if ( value.Length == 0 )
                {
                    return DateTime.MinValue;
                }
                // The stored integer is read back as a file time and returned with Kind set to
                // Utc.
                return
                    DateTime.SpecifyKind(
                        DateTime.FromFileTimeUtc( long.Parse( value, NumberStyles.Integer, CultureInfo.InvariantCulture ) ),
                        DateTimeKind.Utc );
            }
            if ( type == typeof( Rectangle ) )
            {
                // Splits on commas and parses each piece; the first four become X, Y, Width and
                // Height, so "10,20,300,200" gives back the rectangle it came from. Fewer than
                // four pieces throws IndexOutOfRangeException, and extra pieces are parsed but
                // ignored.
                var split = value.Split( ',' );
                var coordinates = new int[split.Length];
                for ( var n = 0; n < coordinates.Length; n++ )
                {
                    coordinates[n] = int.Parse( split[n], CultureInfo.InvariantCulture );
                }
                return new Rectangle( coordinates[0], coordinates[1], coordinates[2], coordinates[3] );
            }
            return null;
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Returns the two-letter ISO region code of the current region, such as "GB", or an empty
        /// string when there is no current region or reading it throws. The bare catch swallows
        /// every exception type.
        /// </summary>
        public static string GetLikelyCountryCode()
        {
            try
            {
                if ( RegionInfo.CurrentRegion != null )
                {
                    return RegionInfo.CurrentRegion.TwoLetterISORegionName;
                }
            }
            catch
            {
                // Could throw invalid operation for "neutral cultures."
                // We don't care - we just want to use some location if possible.
            }
            return string.Empty;
        }
        #endregion
    }

    /// <summary>
    /// Remembers display and session state between runs. Every property except
    /// PreferLastModifiedSorting carries NoCloud.
    /// </summary>
    public class LastDisplayOptions
    {
        public LastDisplayOptions()
        {
        }

        #region Data management
        private bool preferLastModifiedSorting = false;
        /// <summary>
        /// Both first-run flags start true, so a fresh instance reports a first run until code sets
        /// them to false.
        /// </summary>
        private bool firstTime = true;
        private bool firstTimeDisplay = true;
        private EarthPosition lastMapCentrePosition = EarthPosition.Unknown;
        private double lastMapScale = 500000; // Some reasonable default
        private string lastAircraftFileTitle = string.Empty;
        private string lastUsedVersionString = string.Empty;
        #endregion

        #region Accessors
        public bool PreferLastModifiedSorting
        {
            get => preferLastModifiedSorting;
            set => preferLastModifiedSorting = value;
        }

        [NoCloud]
        public string LastUsedVersionString
        {
            get => lastUsedVersionString;
            set => lastUsedVersionString = value;
        }

        /// <summary>
        /// Left unset, this is default(DateTime), which is DateTime.MinValue; ConvertToString
        /// stores that as an empty string.
        /// </summary>
        [NoCloud]
        public DateTime LastPromptedForSoftwareUpgrade { get; set; }

        [NoCloud]
        public bool FirstTime
        {
            get => firstTime; 
            set => firstTime = value;
        }

        [NoCloud]
        public bool FirstTimeDisplay
        {
            get => firstTimeDisplay; 
            set => firstTimeDisplay = value;
        }

        [NoCloud]
        public EarthPosition LastMapCentrePosition
        {
            get => lastMapCentrePosition;
            set => lastMapCentrePosition = value;
        }

        [NoCloud]
        public double LastMapScale
        {
            get => lastMapScale;
            set => lastMapScale = value;
        }

        [NoCloud]
        public string LastAircraftFileTitle
        {
            get => lastAircraftFileTitle;
            set => lastAircraftFileTitle = value;
        }

        [NoCloud]
        public AltitudeInstrumentDisplayMode LastAltitudeDisplayMode { get; set; }
        #endregion
    }

    /// <summary>
    /// A marker with no members. It is placed on individual LastDisplayOptions properties and on
    /// the whole CustomDeviceOptions class, and any effect comes from code that looks for it.
    /// </summary>
    public class NoCloudAttribute : Attribute
    {
        public NoCloudAttribute()
        {
        }
    }

    // Responsible for loading and saving available ThirdParty (non-Ozi) devices / services.
    [NoCloud]
    public class CustomDeviceOptions : CustomSerializedOptions
    {
        #region Constructors
        /// <summary>
        /// The device list starts empty and belongs to this class; outside code reaches it only
        /// through the Devices enumeration and the add, remove and contains methods below.
        /// </summary>
        public CustomDeviceOptions()
        {
            devices = new List<CustomDeviceDefinition>();
        }
        #endregion

        #region Domain specific options (possibly on more than one page) - data declarations
        private List<CustomDeviceDefinition> devices;

        public IEnumerable<CustomDeviceDefinition> Devices => devices;
        /// <summary>
        /// Returns true as soon as any stored device is an NMEA source; an empty list gives false.
        /// </summary>
        public bool AnyGoFlyingDeviceAvailable
        {
            get
            {
                foreach ( var device in devices )
                {
                    if ( device.IsNmeaSource )
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        #endregion

        #region Implementation of the Database serialization mechanism
        /// <summary>
        /// Writes one Device element per definition, in list order. Enums are written as member
        /// names, AutopilotMessages as its integer value and IsNmeaSource as "True" or "False";
        /// Deserialize reads the same attributes back.
        /// </summary>
        internal override void Serialize( ApplicationEnvironment environment, XmlTextWriter writer )
        {
            foreach ( var device in devices )
            {
                writer.WriteStartElement( "Device" );
                writer.WriteAttributeString( "Name", device.Name );
                writer.WriteAttributeString( "Transport", device.Transport );
                writer.WriteAttributeString( "RadioType", device.RadioType.ToString() );
                writer.WriteAttributeString( "RadioFrequencySlot",
                                             device.RadioFrequencySlot.ToString() );
                writer.WriteAttributeString( "AutopilotType", device.AutopilotType.ToString() );
                // The message set is cast to int before writing, so a value of 5 is stored as "5",
                // and Deserialize casts the parsed integer back.
                writer.WriteAttributeString( "AutopilotMessages",
                                             ( (int)device.AutopilotMessages ).ToString(
                                                 CultureInfo.InvariantCulture ) );
                writer.WriteAttributeString( "IsNmeaSource", device.IsNmeaSource.ToString() );
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Replaces the whole list with the Device children of node and ignores children with any
        /// other name. Name, Transport, RadioType and RadioFrequencySlot are read unconditionally,
        /// so each Device element needs them; AutopilotType, AutopilotMessages and IsNmeaSource are
        /// optional and fall back to AutopilotType.None, 0 and false.
        /// </summary>
        internal override void Deserialize( ApplicationEnvironment environment, XmlNode node )
        {
            // Clearing first makes a reload replace the list instead of appending to devices
            // loaded earlier.
            devices.Clear();
            foreach ( XmlNode deviceNode in node.ChildNodes )
            {
                if ( deviceNode.Name == "Device" )
                {
                    var name = deviceNode.Attributes["Name"].Value;
                    var transport = deviceNode.Attributes["Transport"].Value;
                    // Unlike ConvertFromString, these Enum.Parse calls are case-sensitive, so
                    // names must match exactly as Serialize writes them.
                    var radioType = (RadioType)Enum.Parse( typeof( RadioType ),
                        deviceNode.Attributes["RadioType"].Value );
                    var radioFrequencySlot = (RadioFrequencySlot)Enum.Parse( typeof( RadioFrequencySlot ),
                        deviceNode.Attributes["RadioFrequencySlot"].Value );
                    var autopilotType = deviceNode.Attributes["AutopilotType"] != null ? ( (AutopilotType)Enum.Parse( typeof( AutopilotType ),
                        deviceNode.Attributes["AutopilotType"].Value )) : AutopilotType.None;
                    var autopilotMessages = deviceNode.Attributes["AutopilotMessages"] != null ?
                        (AutopilotMessages)int.Parse(
                            deviceNode.Attributes["AutopilotMessages"].Value, CultureInfo.InvariantCulture ) : 0;
                    var isNmeaSource = deviceNode.Attributes["IsNmeaSource"] != null ? bool.Parse( deviceNode.Attributes["IsNmeaSource"].Value ) : false;

                    // Backward-compatibility with 4.0.6.
                    if ( deviceNode.Attributes["Type"] != null )
                    {
                        // A Type attribute overrides the values parsed above. "Autopilot" sets
                        // RadioType.None and AutopilotType.Nmea, "NmeaSource" sets RadioType.None
                        // and IsNmeaSource to true, and any other value leaves them unchanged.
                        switch ( deviceNode.Attributes["Type"].Value )
                        {
                            case "Autopilot":
                            {
                                // This will not be wired to the radio.
                                radioType = RadioType.None;
                                // NMEA seems to have been the only type.
                                autopilotType = AutopilotType.Nmea;
                                break;
                            }
                            case "NmeaSource":
                            {
                                // This will not be wired to anything.
                                radioType = RadioType.None;
                                isNmeaSource = true;
                                break;
                            }
                        }
                    }

                    // Name goes through its validating setter, so a Device element whose Name is
                    // empty or only whitespace makes Deserialize throw ArgumentException partway
                    // through. The devices added before it stay in the list.
                    var device = new CustomDeviceDefinition
                    {
                        Name = name,
                        Transport = transport,
                        RadioType = radioType,
                        RadioFrequencySlot = radioFrequencySlot,
                        AutopilotType = autopilotType,
                        AutopilotMessages = autopilotMessages,
                        IsNmeaSource = isNmeaSource
                    };
                    devices.Add( device );
                }
            }
        }
        #endregion

        // Provide an interface to manipulate the list without understanding its implementation.
        #region Implementation

        public bool ContainsDevice( CustomDeviceDefinition device )
        {
            // List.Contains uses Equals, and CustomDeviceDefinition defines no Equals of its own,
            // so this checks for the same instance rather than a definition with equal fields.
            return devices.Contains( device );
        }

        /// <summary>
        /// Removing a device that is not in the list does nothing and raises no error.
        /// </summary>
        public void RemoveDevice( CustomDeviceDefinition device )
        {
            if ( devices.Contains( device ) )
            {
                devices.Remove( device );
            }
        }

        /// <summary>
        /// Rejects null and any instance already in the list. Because matching is by reference, two
        /// separate definitions with identical fields can both be added.
        /// </summary>
        public void AddDevice( CustomDeviceDefinition device )
        {
            if ( device == null )
            {
                throw new ArgumentNullException( "device" );
            }
            if ( devices.Contains( device ) )
            {
                // Really, this should never be.
                throw new InvalidOperationException();
            }
            devices.Add( device );
        }
        #endregion
    }

    // Simple container class for ThirdParty devices / services.
    public class CustomDeviceDefinition
    {
        #region Data declarations
        /// <summary>
        /// Starts empty, so a new definition has an empty Name until one is assigned, even though
        /// the setter never accepts an empty value.
        /// </summary>
        private string name = string.Empty;
        #endregion

        #region Accessors
        /// <summary>
        /// The setter throws ArgumentNullException for null and ArgumentException for an empty or
        /// whitespace-only string such as "  ". A name with surrounding spaces is stored as given,
        /// without trimming.
        /// </summary>
        public string Name
        {
            get => name;
            set
            {
                if ( value == null )
                {
                    throw new ArgumentNullException();
                }
                if ( value.Trim().Length == 0 )
                {
                    throw new ArgumentException();
                }
                if ( value != name )
                {
                    name = value;
                }
            }
        }

        public string Transport { get; set; }

        public RadioType RadioType { get; set; }

        public RadioFrequencySlot RadioFrequencySlot { get; set; }

        public AutopilotMessages AutopilotMessages { get; set; } // Type of messages to send.

        public AutopilotType AutopilotType { get; set; } // Device type.

        public bool IsNmeaSource { get; set; }
        #endregion
    }

    /// <summary>
    /// Holds on/off switches for external device integrations, plus a disclaimer flag and a
    /// four-digit connection key.
    /// </summary>
    public class ThirdPartyDeviceOptions : BufferedOptions
    {
        #region Constructors
        public ThirdPartyDeviceOptions()
        {
        }
        #endregion

        #region Domain specific options (possibly on more than one page) - data declarations
        private bool flarmDevice;

        private bool airAvionicsAt1;

        private bool powerFlarmFusion;

        private bool skyEcho2;

        private bool levil;

        private bool gdl90Device;

        private bool pilotAware;

        private bool pilotAwareDisclaimerAgreed;

        private bool galsavexSkyView;

        private bool avidyneIfd;

        private bool flybox;

        private bool xPlane;
        private string flarmDeviceAirConnectKey = "1234";
        #endregion

        /// <summary>
        /// True when at least one of the eleven device flags is on; the disclaimer flag and the
        /// connection key do not count.
        /// </summary>
        public bool AnyDeviceSelected =>
            FlarmDevice || SkyEcho2 || Gdl90Device || PilotAware || GalsavexSkyView || XPlane || AvidyneIfd ||
            PowerFlarmFusion || AirAvionicsAT1 || Levil || Flybox;

        #region Domain specific options (possibly on more than one page) - data handling
        /// <summary>
        /// Every flag property below follows the same pattern: assigning the current value is
        /// ignored, and only a change stores the value and calls NotifyPropertyChanged, so
        /// listeners get one notification per actual switch.
        /// </summary>
        public bool Levil
        {
            get => levil;

            set
            {
                if ( value != levil )
                {
                    levil = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool Flybox
        {
            get => flybox;

            set
            {
                if ( value != flybox )
                {
                    flybox = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool PowerFlarmFusion
        {
            get => powerFlarmFusion;

            set
            {
                if ( value != powerFlarmFusion )
                {
                    powerFlarmFusion = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool AirAvionicsAT1
        {
            get => airAvionicsAt1;

            set
            {
                if ( value != airAvionicsAt1 )
                {
                    airAvionicsAt1 = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool FlarmDevice
        {
            get => flarmDevice;

            set
            {
                if ( value != flarmDevice )
                {
                    flarmDevice = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The setter accepts exactly four characters that each pass char.IsDigit and throws
        /// ArgumentException otherwise, for example for null, "123" or "12a4". The stored key
        /// therefore always keeps the four-digit form of its default.
        /// </summary>
        public string FlarmDeviceAirConnectKey
        {
            get => flarmDeviceAirConnectKey;
            set
            {
                // Null is tested first, so the Length and IsDigit checks never receive a null
                // string.
                if ( value == null || value.Length != 4 || !char.IsDigit( value, 0 ) || !char.IsDigit( value, 1 ) || !char.IsDigit( value, 2 ) || !char.IsDigit( value, 3 ) )
                {
                    throw new ArgumentException( "value" );
                }
                if ( value != flarmDeviceAirConnectKey )
                {
                    flarmDeviceAirConnectKey = value;
                }
            }
        }

        public bool SkyEcho2
        {
            get => skyEcho2;

            set
            {
                if ( value != skyEcho2 )
                {
                    skyEcho2 = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool Gdl90Device
        {
            get => gdl90Device;

            set
            {
                if ( value != gdl90Device )
                {
                    gdl90Device = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool PilotAware
        {
            get => pilotAware;

            set
            {
                if ( value != pilotAware )
                {
                    pilotAware = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool PilotAwareDisclaimerAgreed
        {
            get => pilotAwareDisclaimerAgreed;

            set
            {
                if ( value != pilotAwareDisclaimerAgreed )
                {
                    pilotAwareDisclaimerAgreed = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool GalsavexSkyView
        {
            get => galsavexSkyView;

            set
            {
                if ( value != galsavexSkyView )
                {
                    galsavexSkyView = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool AvidyneIfd
        {
            get => avidyneIfd;

            set
            {
                if ( value != avidyneIfd )
                {
                    avidyneIfd = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool XPlane
        {
            get => xPlane;

            set
            {
                if ( value != xPlane )
                {
                    xPlane = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Keeps the online state as a set of named offline reasons: TemporarilyOffline is true while
    /// any reason is present. The "user" reason is set and cleared through OfflineModeSetting, and
    /// other reasons are added and removed by name on their own.
    /// </summary>
    public class CommunicationOptions : BufferedOptions
    {
        #region Constructors
        public CommunicationOptions()
        {
            // The set starts with "setup", so a new instance is TemporarilyOffline until some
            // caller clears that reason.
            offlineReasons = new HashSet<string>();
            offlineReasons.Add( "setup" );
        }
        #endregion

        #region Domain specific options (possibly on more than one page) - data declarations
        private bool useInternetWhileFlying;
        /// <summary>
        /// The HashSet stores a reason once even if it is added twice, so a single
        /// ClearOfflineReason removes it completely.
        /// </summary>
        private HashSet<string> offlineReasons;

        public bool UseInternetWhileFlying
        {
            get => useInternetWhileFlying; 
            set
            {
                if ( value != useInternetWhileFlying )
                {
                    useInternetWhileFlying = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The user's choice of where the app may go online: Offline keeps the "user" offline
        /// reason; otherwise OnlineEverywhere is UseInternetWhileFlying and OnlinePlanning is not.
        /// </summary>
        public OfflineModeSetting OfflineModeSetting
        {
            // Only "user" produces Offline. While another reason such as "setup" is present and
            // "user" is not, this still returns OnlinePlanning or OnlineEverywhere, even though
            // TemporarilyOffline is true.
            get
            {
                if ( offlineReasons.Contains( "user" ) )
                {
                    return OfflineModeSetting.Offline;
                }
                return UseInternetWhileFlying ? OfflineModeSetting.OnlineEverywhere : OfflineModeSetting.OnlinePlanning;
            }
            // Choosing Offline only adds "user" and leaves UseInternetWhileFlying unchanged.
            // Choosing an online mode removes "user" and then sets UseInternetWhileFlying to true
            // for OnlineEverywhere or false for OnlinePlanning, so the getter reads back the mode
            // just set.
            set
            {
                if ( value == OfflineModeSetting.Offline )
                {
                    SetOfflineReason( "user" );
                }
                else
                {
                    ClearOfflineReason( "user" );
                    UseInternetWhileFlying = value == OfflineModeSetting.OnlineEverywhere;
                }
            }
        }

        /// <summary>
        /// Calls NotifyPropertyChanged without changing any state, so listeners are notified even
        /// though no value changed.
        /// </summary>
        public void TriggerChange()
        {
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Notifies only when the overall offline state flips. With reasons {"setup"}, adding
        /// "user" keeps TemporarilyOffline true and raises nothing, while adding any reason to an
        /// empty set turns it true and notifies.
        /// </summary>
        public void SetOfflineReason( string reason )
        {
            var initialValue = TemporarilyOffline;
            offlineReasons.Add( reason );
            if ( TemporarilyOffline != initialValue )
            {
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Mirrors SetOfflineReason. Removing "setup" from {"setup","user"} raises nothing,
        /// removing the last reason flips TemporarilyOffline to false and notifies, and removing an
        /// absent reason changes nothing.
        /// </summary>
        public void ClearOfflineReason( string reason )
        {
            var initialValue = TemporarilyOffline;
            offlineReasons.Remove( reason );
            if ( TemporarilyOffline != initialValue )
            {
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Computed from the set's count on every read rather than stored, so it always matches the
        /// current reasons.
        /// </summary>
        internal bool TemporarilyOffline => offlineReasons.Count != 0;
        #endregion
    }

    /// <summary>
    /// A bare data holder with two public mutable fields that callers set directly, with no checks.
    /// </summary>
    public class SearchHistoryItem
    {
        public EarthPosition Position;
        public string        BackupText;
    }
}
#pragma warning restore CS0618 // Type or member is obsolete
