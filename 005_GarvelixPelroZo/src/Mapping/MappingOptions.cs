using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Responsible for holding options for mapping operations
    /// </summary>
    public class MappingOptions : BufferedOptions
    {
        ///<summary>
        ///Specifies whether the initial chart setup has been performed
        ///</summary>
        private static bool performedInitialChartSetup = false;

        /// <summary>
        /// The features to display on the map
        /// </summary>
        private ChartFeatures features;

        /// <summary>
        /// The mapping options for vfr mapping
        /// </summary>
        private VfrMappingOptions vfrMappingOptions;

        /// <summary>
        /// The mapping options for ifr mapping
        /// </summary>
        private IfrMappingOptions ifrMappingOptions;

        /// <summary>
        /// The mapping options for radio mapping
        /// </summary>
        private RadioMappingOptions radioMappingOptions;

        /// <summary>
        /// The cache of terrain elevations used when culling airspace
        /// </summary>
        private AirspaceTerrainElevationCache atec;

        /// <summary>
        /// The chart style to draw the map
        /// </summary>
        private ChartStyle chartStyle = ChartStyle.SkyDemon2;

        /// <summary>
        /// The percentage to display text items on the vfr map
        /// </summary>
        private int textSizePercentage = 100;

        /// <summary>
        /// The percentage to display waypoints on the map
        /// </summary>
        private int waypointSizePercentage = 100;

        /// <summary>
        /// Initializes a new instance of the <see cref="MappingOptions" /> class
        /// </summary>
        public MappingOptions()
        {
            // The flag is static, so the country default style is applied only for the first
            // instance created in the process.
            if (! performedInitialChartSetup)
            {
                performedInitialChartSetup = true;

				// Countries not listed keep the field's initial SkyDemon2 style.
				switch (GetCurrentCountry())
                {
                    case "DE":
                    case "CH":
                    case "AT":
                    case "LI":
                        // Setting the property rather than the field also replaces the global
                        // ChartRenderer.Current when the style actually changes.
                        this.ChartStyle4 = ChartStyle.SkyDemon3;
                        break;

                    case "US":
                    case "BR":
                    case "NZ":
                        this.ChartStyle4 = ChartStyle.SkyDemon2;
                        break;
                }
            }

            vfrMappingOptions = new VfrMappingOptions();
            vfrMappingOptions.OptionsChanged += OnVfrMappingOptionsChanged;

            ifrMappingOptions = new IfrMappingOptions();
            ifrMappingOptions.OptionsChanged += OnIfrMappingOptionsChanged;

            radioMappingOptions = new RadioMappingOptions();
            radioMappingOptions.OptionsChanged += OnRadioMappingOptionsChanged;

            // Must follow creation of all three option objects, since it calls into each of them.
            SetVerticalClippingForPlanning(0);

            if (GetCurrentCountry() == "US")
            {
                Vfr.ShowFir = false;
            }
        }

        public static string GetCurrentCountry() => FormattingOptions.CountryCode;

        public void InitializeTerrainElevationCache(TerrainElevationProvider terrainElevation)
        {
            atec = new AirspaceTerrainElevationCache(terrainElevation);
            // Terrain changes raise a property change so that culling that depends on terrain is
            // redrawn.
            atec.RedrawNeeded += (o, e) => base.NotifyPropertyChanged();
        }

        /// <summary>
        /// Handles the OptionsChanged event of the vfrMappingOptions
        /// </summary>
        /// <param name="sender">The sender of this event</param>
        /// <param name="e">The arguments for this event</param>
        private void OnVfrMappingOptionsChanged(object sender, EventArgs e)
        {
            // Changes to the VFR, IFR or radio option sets raise a change notice only while that
            // set is the one in use.
            if (this.Features == ChartFeatures.Vfr)
            {
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Handles the OptionsChanged event of the ifrMappingOptions
        /// </summary>
        /// <param name="sender">The sender of this event</param>
        /// <param name="e">The arguments for this event</param>
        private void OnIfrMappingOptionsChanged(object sender, EventArgs e)
        {
            if (this.Features == ChartFeatures.Ifr)
            {
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Handles the OptionsChanged event of the radioMappingOptions
        /// </summary>
        /// <param name="sender">The sender of this event</param>
        /// <param name="e">The arguments for this event</param>
        private void OnRadioMappingOptionsChanged(object sender, EventArgs e)
        {
            if (this.Features == ChartFeatures.Radio)
            {
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the chart style 
        /// </summary>
        public ChartStyle ChartStyle4
        {
            get
            {
                return chartStyle;
            }

            set
            {
                // Setting an equal value leaves ChartRenderer.Current alone; this setter raises no
                // property change notice.
                if (value != chartStyle)
                {
                    this.chartStyle = value;
                    ChartRenderer.Current = CreateChartRenderer(chartStyle);
                }
            }
        }


        /// <summary>
        /// Gets or sets the features to display
        /// </summary>
        public ChartFeatures Features
        {
            get
            {
                return features;
            }

            set
            {
                if (value != features)
                {
                    this.features = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the waypoint size as a multiplier
        /// </summary>
        public float WaypointSizeMultiplier
        {
            get { return this.WaypointSizePercentage / 100f; }
        }

        /// <summary>
        /// Gets or sets the waypoint size percentage
        /// </summary>
        public int WaypointSizePercentage
        {
            get
            {
                return waypointSizePercentage;
            }

            set
            {
                // The percentage is clamped to 50-200, e.g. 300 is stored as 200, so the
                // multiplier stays between 0.5 and 2.
                value = Math.Max(value, 50);
                value = Math.Min(value, 200);

                if (value != waypointSizePercentage)
                {
                    this.waypointSizePercentage = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the text size as a multiplier
        /// </summary>
        public float TextSizeMultiplier
        {
            get { return this.TextSizePercentage / 100f; }
        }

        /// <summary>
        /// Gets or sets the text size percentage
        /// </summary>
        public int TextSizePercentage
        {
            get
            {
                return textSizePercentage;
            }

            set
            {
                // Same 50-200 clamp as the waypoint size.
                value = Math.Max(value, 50);
                value = Math.Min(value, 200);

                if (value != textSizePercentage)
                {
                    this.textSizePercentage = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        [DoNotSerialize]
        public bool WeekendView
        {
            get { return weekendView; }
            set
            {
                if (value != weekendView)
                {
                    weekendView = value;
                    this.NotifyPropertyChanged();
                }
            }
        }
        private bool weekendView;

        /// <summary>
        /// Sets the explicit vfr mapping options object
        /// </summary>
        /// <param name="mappingOptions">The vfr mapping options to display</param>
        public void SetExplicitMappingOptions(VfrMappingOptions mappingOptions)
        {
            // The replaced object is not hooked to OnVfrMappingOptionsChanged, so its later
            // changes raise no notice from here.
            this.vfrMappingOptions = mappingOptions;
            this.Features = ChartFeatures.Vfr;
        }

        /// <summary>
        /// Gets the vfr mapping options
        /// </summary>
        public VfrMappingOptions Vfr
        {
            get
            {
                return this.vfrMappingOptions;
            }
        }

        /// <summary>
        /// Gets the ifr mapping options
        /// </summary>
        public IfrMappingOptions Ifr
        {
            get
            {
                return this.ifrMappingOptions;
            }
        }

        /// <summary>
        /// Gets the radio mapping options
        /// </summary>
        internal RadioMappingOptions Radio
        {
            get
            {
                return this.radioMappingOptions;
            }
        }

        /// <summary>
        /// Gets the current mapping options
        /// </summary>
        public MappingOptionsBase CurrentMappingOptions
        {
            get
            {
                switch (this.Features)
                {
                    case ChartFeatures.Vfr: return this.vfrMappingOptions;
                    case ChartFeatures.Ifr: return this.ifrMappingOptions;
                    case ChartFeatures.Radio: return this.radioMappingOptions;
                    // Any Features value other than Vfr, Ifr or Radio makes this throw, and so do
                    // the culling methods that use it.
                    default: throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Creates a chart renderer from the specified type
        /// </summary>
        /// <param name="chartStyle">The value to create chart from</param>
        /// <returns>A specific chart renderer</returns>
        internal static ChartRenderer CreateChartRenderer(ChartStyle chartStyle)
        {
            // Show the French and Italian charts as SkyDemon 3
            if (chartStyle == ChartStyle.FrenchSia)
            {
                // The French and Italian styles are both drawn with the SkyDemon3 renderer.
                chartStyle = ChartStyle.SkyDemon3;
            }
            if (chartStyle == ChartStyle.Italian)
            {
                chartStyle = ChartStyle.SkyDemon3;
            }

            switch (chartStyle)
            {
                case ChartStyle.SkyDemon:
                    return new SkyDemonUKChartRenderer();

                case ChartStyle.UKCaa:
                    return new UkCaaChartRenderer();

                case ChartStyle.GermanDfs:
                    return new GermanDfsChartRenderer();

                case ChartStyle.SkyDemon3:
                    return new SkyDemonGroundCoverChartRenderer();

                case ChartStyle.SkyDemonHighContrast:
                    return new HighContrastChartRenderer();
                // Any style not listed, SkyDemon2 included, uses the terrain renderer.
                default:
                    return new SkyDemonTerrainChartRenderer();
            }
        }

        /// <summary>
        /// Sets up the mapping vertical clipping for planning
        /// </summary>
        /// <param name="maximumAltitude">The maximum altitude</param>
        public void SetVerticalClippingForPlanning(int maximumAltitude)
        {
            this.vfrMappingOptions.SetVerticalClippingForPlanning(maximumAltitude);
            this.ifrMappingOptions.SetVerticalClippingForPlanning(maximumAltitude);
            this.radioMappingOptions.SetVerticalClippingForPlanning(maximumAltitude);
        }

        /// <summary>
        /// Sets up the mapping vertical clipping for navigation
        /// </summary>
        /// <param name="navigationAltitude">The altitude which has been flown</param>
        public void SetVerticalClippingForNavigation(float navigationAltitude)
        {
            this.vfrMappingOptions.SetVerticalClippingForNavigation(navigationAltitude);
            this.ifrMappingOptions.SetVerticalClippingForNavigation(navigationAltitude);
            this.radioMappingOptions.SetVerticalClippingForNavigation(navigationAltitude);
        }

        public bool ShouldCullAirspace(AirspaceEntity airspace)
        {
            // The airspace test goes to the option set in use and needs the terrain cache, which
            // stays null until InitializeTerrainElevationCache is called.
            return CurrentMappingOptions.ShouldCullAirspace(airspace, atec);
        }

        public bool ShouldCullGeography(Garvelix.Aviation.GeographyEntity geography)
        {
            return CurrentMappingOptions.ShouldCullGeography(geography);
        }

        public bool ShouldCullAirwaySection(AirwaySection section)
        {
            return CurrentMappingOptions.ShouldCullAirwaySection(section);
        }

        public bool ShouldCullPositionedEntity(Entity entity)
        {
            return CurrentMappingOptions.ShouldCullPositionedEntity(entity);
        }
    }
}
