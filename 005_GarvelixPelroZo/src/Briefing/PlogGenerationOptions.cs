/*
 * Gathers the options that shape the generated pilot log: which frequency lists appear, wind
 * calculations, ETA population, text zoom, and separate column sets for the planning and
 * navigation tables. The constructor builds the column sets from their presets and exposes them
 * read-only. Their OptionsChanged events are forwarded, so a change to any column switch also
 * raises this object's own notification. Public switches follow the same notify-on-change pattern
 * as the column options, while Heading and ShowFuelPlan are internal plain properties that notify
 * nobody.
 */
using System;
using System.ComponentModel;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Briefing
{
    public class PlogGenerationOptions : BufferedOptions
    {
        /// <summary>
        /// Built from the planning preset, so it keeps every column default.
        /// </summary>
        private PlogColumnOptions planningColumns;

        /// <summary>
        /// Never replaced after construction; the attributes make designer serialization write its
        /// contents, show it as an expandable object, and hide it from property grids.
        /// </summary>
        [Category("PilotLog")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public PlogColumnOptions PlanningColumns
        {
            get { return planningColumns; }
        }

        /// <summary>
        /// Built from the navigation preset, so ETA/ATA is on and wind and cruise power are off
        /// until changed.
        /// </summary>
        private PlogColumnOptions navigationColumns;

        [Category("PilotLog")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public PlogColumnOptions NavigationColumns
        {
            get { return navigationColumns; }
        }

        /// <summary>
        /// Internal and outside change notification; the constructor leaves it null.
        /// </summary>
        internal string Heading
        {
            get;
            set;
        }

        /// <summary>
        /// Read by PilotLogHeader.CreatePlanning to decide whether the fuel block appears; the
        /// constructor sets it true, since the auto-property would otherwise start false.
        /// </summary>
        internal bool ShowFuelPlan
        {
            get;
            set;
        }

        private bool showWindCalculations = true;
        [DefaultValue(true)]
        public bool ShowWindCalculations
        {
            get => showWindCalculations;
            set
            {
                if (value != showWindCalculations)
                {
                    showWindCalculations = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Off by default and set off again in the constructor, which raises no notification
        /// because the value is unchanged.
        /// </summary>
        private bool populateEta;
        [DefaultValue(false)]
        public bool PopulateEta
        {
            get => populateEta;
            set
            {
                if (value != populateEta)
                {
                    populateEta = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool showCommunicationFrequencies = true;
        [DefaultValue(true)]
        public bool ShowCommunicationFrequencies
        {
            get => showCommunicationFrequencies;
            set
            {
                if (value!= showCommunicationFrequencies)
                {
                    showCommunicationFrequencies = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool showNavigationAidFrequencies = true;
        [DefaultValue(true)]
        public bool ShowNavigationAidFrequencies
        {
            get => showNavigationAidFrequencies;
            set
            {
                if (value != showNavigationAidFrequencies)
                {
                    showNavigationAidFrequencies = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool frequenciesOnNewPage;
        [DefaultValue(false)]
        public bool FrequenciesOnNewPage
        {
            get => frequenciesOnNewPage;
            set
            {
                if (value != frequenciesOnNewPage)
                {
                    frequenciesOnNewPage = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Turns the whole frequencies section of the pilot log on or off; the settings below
        /// choose which extra stations it gathers.
        /// </summary>
        private bool showFrequencies = true;
        [DefaultValue(true)]
        public bool ShowFrequencies
        {
            get => showFrequencies;
            set
            {
                if (value != showFrequencies)
                {
                    showFrequencies = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool showEnrouteAirfieldFrequencies = true;
        [DefaultValue(true)]
        public bool ShowEnrouteAirfieldFrequencies
        {
            get => showEnrouteAirfieldFrequencies;
            set
            {
                if (value != showEnrouteAirfieldFrequencies)
                {
                    showEnrouteAirfieldFrequencies = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool showPenetratedAirspaceFrequencies = true;
        [DefaultValue(true)]
        public bool ShowPenetratedAirspaceFrequencies
        {
            get => showPenetratedAirspaceFrequencies;
            set
            {
                if (value != showPenetratedAirspaceFrequencies)
                {
                    showPenetratedAirspaceFrequencies = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool showEnrouteRadioAidFrequencies = true;
        [DefaultValue(true)]
        public bool ShowEnrouteRadioAidFrequencies
        {
            get => showEnrouteRadioAidFrequencies;
            set
            {
                if (value != showEnrouteRadioAidFrequencies)
                {
                    showEnrouteRadioAidFrequencies = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Text zoom of the on-screen pilot log, 1 being 100%; the viewer's zoom buttons step it
        /// by 0.1.
        /// </summary>
        private float textZoomFactor = 1f;
        [DefaultValue(1f)]
        public float TextZoomFactor
        {
            get => textZoomFactor;
            set
            {
                if (value != textZoomFactor)
                {
                    textZoomFactor = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Handlers are attached only after the presets are built, so the preset values themselves
        /// never reach OnColumnOptionsChanged.
        /// </summary>
        public PlogGenerationOptions()
        {
            this.planningColumns = PlogColumnOptions.CreatePlanning();
            this.planningColumns.OptionsChanged += OnColumnOptionsChanged;
            this.navigationColumns = PlogColumnOptions.CreateNavigation();
            this.navigationColumns.OptionsChanged += OnColumnOptionsChanged;
            this.Heading = null;
            this.ShowFuelPlan = true;
            this.PopulateEta = false;
        }

        /// <summary>
        /// Relays a nested column change as a change of this object, letting one listener on the
        /// generation options see every column toggle in either table.
        /// </summary>
        private void OnColumnOptionsChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged();
        }
    }
}
