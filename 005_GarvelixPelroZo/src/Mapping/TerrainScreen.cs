/*
 * Builds the terrain and surface-features settings table and ties its switches to live map state.
 * ShaderEnabled installs or removes a dynamic terrain shader on the map controller. It picks a
 * relative shader when the GPS device is open and an absolute one at ReferenceAltitude otherwise,
 * then rebuilds the table so the altitude stepper and shader key appear or vanish. Other rows bind
 * by property name to the current mapping options, toggle automatic high-resolution terrain
 * downloads, or delete cached terrain tiles after a background scan and a confirmation.
 * AirspaceClippingStepper is a separate bound stepper row that formats its value as a vertical
 * distance.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
    internal class TerrainScreen : SimpleTableViewController
    {
        private ApplicationEnvironment environment;
        /// <summary>
        /// Set once the screen disappears, so a tile deletion that finishes its scan afterwards
        /// asks no question.
        /// </summary>
        private bool dismissed;
        private bool shaderEnabled;

        public TerrainScreen(ApplicationEnvironment environment)
        {
            this.environment = environment;
            Title = Properties.LanguageStrings.HeadingTerrainAndSurfaceFeatures;
            // The switch starts on if any dynamic terrain shader is already installed. An absolute
            // shader also supplies the starting reference altitude, overriding the field's default
            // of 5000.
            shaderEnabled = environment.Interface.MapController.DynamicTerrain != null;
            AbsoluteTerrainShader shader = environment.Interface.MapController.DynamicTerrain as AbsoluteTerrainShader;
            if (shader != null)
            {
                referenceAltitude = shader.AltitudeFeet;
            }
        }

        public event EventHandler ShaderEnabledChanged;

        protected virtual void OnShaderEnabledChanged(EventArgs e)
        {
            // The table is rebuilt before listeners hear of the change, so rows that depend on
            // ShaderEnabled are already current.
            Populate();

            if (ShaderEnabledChanged != null)
            {
                ShaderEnabledChanged(this, e);
            }
        }

        public bool ShaderEnabled
        {
            get
            {
                return shaderEnabled;
            }
            set
            {
                if (value != shaderEnabled)
                {
                    shaderEnabled = value;

                    if (shaderEnabled)
                    {
                        // The shader kind is fixed when the switch turns on; opening or closing
                        // the GPS device later doesn't swap it.
                        if (environment.InFlightServices.GpsServices.IsDeviceOpen)
                        {
                            environment.Interface.MapController.DynamicTerrain = new RelativeTerrainShader(
                                environment.InFlightServices.NavigationData);
                        }
                        else
                        {
                            // Uses the stored reference altitude, so a value set while the shader
                            // was off takes effect here.
                            environment.Interface.MapController.DynamicTerrain =
                                new AbsoluteTerrainShader(referenceAltitude);
                        }
                    }
                    else
                    {
                        environment.Interface.MapController.DynamicTerrain = null;
                    }

                    OnShaderEnabledChanged(EventArgs.Empty);
                }
            }
        }

        // Temporarily stored value of the spinner
        private int referenceAltitude = 5000;

        public int ReferenceAltitude
        {
            get
            {
                return referenceAltitude;
            }
            set
            {
                // Values below 1500 are raised to 1500, so 1000 becomes 1500; a value equal to the
                // current one changes nothing.
                value = Math.Max(value, 1500);

                if (value != referenceAltitude)
                {
                    referenceAltitude = value;

                    AbsoluteTerrainShader shader = environment.Interface.MapController.DynamicTerrain as
                        AbsoluteTerrainShader;

                    // Only an installed absolute shader is updated; otherwise the value is kept
                    // for the next time the shader is turned on.
                    if (shader != null)
                    {
                        shader.AltitudeFeet = value;
                    }
                }
            }
        }

        public void AddColourHighTerrain(List<TableViewCategory> categories)
        {
            List<TableViewItem> items = new List<TableViewItem>();
            // Bound by the property name "ShaderEnabled", so renaming that property means changing
            // this string too.
            items.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.ButtonColourHighTerrain, this, "ShaderEnabled"));
            if (ShaderEnabled)
            {
                AbsoluteTerrainShader srd = environment.Interface.MapController.DynamicTerrain as AbsoluteTerrainShader;
                if (srd != null)
                {
                    // The altitude stepper, stepping by 250, is added only when the shader isn't a
                    // RelativeTerrainShader. The shader key is added either way.
                    if (!(srd is RelativeTerrainShader))
                    {
                        items.Add(new VerticalDistanceStepper(
                            "Ref. Altitude", 250, this, "ReferenceAltitude"));
                    }

                    TerrainShaderKey key = new TerrainShaderKey(srd);
                    items.Add(new TableViewControlHostItem(key, 0f));
                }
            }

            categories.Add(new TableViewCategory(null, items));
        }

        protected override TableViewItemSource PopulateCore()
        {
            MappingOptions mappingOptions = environment.Options.MappingOptions;

            List<TableViewCategory> categories = new List<TableViewCategory>();

            List<TableViewItem> items = new List<TableViewItem>();
            items.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.ButtonMapFeaturesTerrain,
               environment.Options.MappingOptions.CurrentMappingOptions, "ShowTerrain"));
            // Only one of the enable and disable rows is shown, chosen from the current download
            // setting. Each handler repopulates the table so the row flips.
            if (environment.Options.TerrainDownloaderOptions.AutomaticDownloadEnabled)
            {
                items.Add(new TableViewItem(Properties.LanguageStrings.ButtonDisableHighResolutionTerrain));
                items[items.Count - 1].Clicked += OnDisableHighResolutionTerrain;
            }
            else
            {
                items.Add(new TableViewItem(Properties.LanguageStrings.ButtonEnableHighResolutionTerrain));
                items[items.Count - 1].Clicked += OnEnableHighResolutionTerrain;
            }

            items.Add(new TableViewItem(Properties.LanguageStrings.ButtonDeleteTerrainTiles));
            items[items.Count - 1].Clicked += OnDeleteTerrainTiles;
            categories.Add(new TableViewCategory(null, items));

            AddColourHighTerrain(categories);

            items = new List<TableViewItem>();
            // The two arrays are parallel: the value at each index is shown with the name at the
            // same index.
            object[] roadSelectionOptions = new object[]
            {RoadSelection.None, RoadSelection.MajorOnly, RoadSelection.All};
            string[] roadSelectionOptionNames = new string[]
           {Properties.LanguageStrings.DataNone, "Motorways", "All"};
            items.Add(new TableViewEnumItem2(
               this, Properties.LanguageStrings.ButtonMapFeaturesRoads,
               mappingOptions.CurrentMappingOptions,
               "RoadSelection", roadSelectionOptions, roadSelectionOptionNames));
            items.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.ButtonMapFeaturesRoadNames,
                mappingOptions.CurrentMappingOptions, "ShowRoadNames"));
            items.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.ButtonMapFeaturesRailways,
                    mappingOptions.CurrentMappingOptions, "ShowRailways"));
            categories.Add(new TableViewCategory(null, items));

            items = new List<TableViewItem>();
            items.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.ButtonMapFeaturesGeographicalNames,
                mappingOptions.CurrentMappingOptions, "ShowGeographicalNames"));
            items.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.ButtonMapFeaturesUrbanAreas,
                    mappingOptions.CurrentMappingOptions, "ShowUrbanAreas"));
            items.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.ButtonMapFeaturesTrees,
                mappingOptions.CurrentMappingOptions, "ShowTrees"));
            items.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.ButtonMapFeaturesMaximumElevations,
                mappingOptions.CurrentMappingOptions, "ShowMef"));
            items.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.OptionPointsOfInterest,
                mappingOptions.CurrentMappingOptions, "ShowPoi"));
            categories.Add(new TableViewCategory(null, items));

            return new TableViewItemSource(categories);
        }

        public override void OnDisappearing()
        {
            dismissed = true;
            base.OnDisappearing();
        }

        private async void OnDeleteTerrainTiles(object sender, EventArgs e)
        {
            Busy = true;
            // Collecting the cache's files and total size runs on a worker thread, and Busy is
            // cleared once it completes.
            PlanningShellFunctions.FilesToDelete files = await System.Threading.Tasks.Task.Run(
                () =>
                {
                    return PlanningShellFunctions.PrepareTerrainCacheDeletion(environment.TerrainTileDiskCache);

                });

            Busy = false;

            if (dismissed)
            {
                return;
            }
            string question = string.Format(Properties.LanguageStrings.HelpDeleteTerrainTiles,
                          ((files.TotalSize / 1024.0 / 1024.0).ToString("n0") + "Mb"));

            UserInterfaceServices.Instance.ShowYesNo(question, () =>
            {
                Busy = true;
                // Deletion runs only after a yes answer, one file at a time with Busy set. It uses
                // the file list gathered before the question was asked.
                foreach (string s in files.Files)
                {
                    Aviation.FileSystem.TryDeleteFile(s);
                }
                Busy = false;
            });
        }

        private void OnDisableHighResolutionTerrain(object sender, EventArgs e)
        {
            environment.Options.TerrainDownloaderOptions.AutomaticDownloadEnabled = false;
            Populate();
        }

        private void OnEnableHighResolutionTerrain(object sender, EventArgs e)
        {
            // Turning downloads on needs confirmation first, whereas
            // OnDisableHighResolutionTerrain turns them off at once.
            UserInterfaceServices.Instance.ShowYesNo(
           Properties.LanguageStrings.HelpHighResolutionTerrain, () =>
           {
               environment.Options.TerrainDownloaderOptions.AutomaticDownloadEnabled = true;
               Populate();
           });
        }
    }

    /// <summary>
    /// Bound stepper row whose minimum comes from the caller; it passes 60000 and 500 to the base
    /// along with the bound property.
    /// </summary>
    internal class AirspaceClippingStepper : TableViewBoundStepperItem
    {
        private string formatter;

        public AirspaceClippingStepper(string text, string formatter, double minValue,
            object classInstance, string propertyName) : base(text, minValue, 60000, 500, classInstance,
                    propertyName)
        {
            this.formatter = formatter;
            Style = TableCellLayout.Subtitle;
        }

        protected override string FormatEditorValue(double editorValue)
        {
            // formatter is a format string whose {0} receives the value as rendered by
            // FormattingOptions.Default.FormatVerticalDistance.
            return string.Format(formatter,
                FormattingOptions.Default.FormatVerticalDistance(editorValue));
        }

        protected internal override void OnWillAppear()
        {
            base.OnWillAppear();

            // Text sizes are applied after the base has prepared the cell, setting Text1View to
            // 15sp and Text2View to 17sp.
            Cell.Text1View.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);
            Cell.Text2View.SetTextSize(Android.Util.ComplexUnitType.Sp, 17);
        }
    }
}
