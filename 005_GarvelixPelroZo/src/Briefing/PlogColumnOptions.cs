/*
 * Holds the on/off switches for the optional columns of one pilot log table. Every setter stores
 * the value and raises NotifyPropertyChanged only when the value actually changes, so repeating
 * the same value sends nothing. Field initializers give each switch the default its DefaultValue
 * attribute declares, and the two must stay equal or component-model tooling that reads the
 * attribute will misjudge which values are defaults. The private constructor confines creation to
 * three presets, overview, planning and navigation, each of which alters a few switches from those
 * defaults.
 */
using System.ComponentModel;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Briefing
{
    public class PlogColumnOptions : BufferedOptions
    {
        /// <summary>
        /// On by default; only the overview preset turns it off.
        /// </summary>
        private bool showMsa = true;
        [DefaultValue(true)]
        public bool ShowMsa
        {
            get => showMsa;
            set
            {
                if (value != showMsa)
                {
                    showMsa = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Off by default and left off by all three presets.
        /// </summary>
        private bool showAirspaceAbove;
        [DefaultValue(false)]
        public bool ShowAirspaceAbove
        {
            get => showAirspaceAbove;
            set
            {
                if (value != showAirspaceAbove)
                {
                    showAirspaceAbove = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Turned off only by the overview preset.
        /// </summary>
        private bool showPlannedCruiseLevel = true;
        [DefaultValue(true)]
        public bool ShowPlannedCruiseLevel
        {
            get => showPlannedCruiseLevel;
            set
            {
                if (value != showPlannedCruiseLevel)
                {
                    showPlannedCruiseLevel = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Turned off by both the overview and navigation presets, so only the planning preset
        /// shows it.
        /// </summary>
        private bool showPlannedCruisePower = true;
        [DefaultValue(true)]
        public bool ShowPlannedCruisePower
        {
            get => showPlannedCruisePower;
            set
            {
                if (value != showPlannedCruisePower)
                {
                    showPlannedCruisePower = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// On in every preset.
        /// </summary>
        private bool showTrueTrack = true;
        [DefaultValue(true)]
        public bool ShowTrueTrack
        {
            get => showTrueTrack;
            set
            {
                if (value != showTrueTrack)
                {
                    showTrueTrack = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Off in every preset, while ShowTrueTrack is on in all of them.
        /// </summary>
        private bool showMagTrack;
        [DefaultValue(false)]
        public bool ShowMagTrack
        {
            get => showMagTrack;
            set
            {
                if (value != showMagTrack)
                {
                    showMagTrack = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Turned off only by the navigation preset.
        /// </summary>
        private bool showWind = true;
        [DefaultValue(true)]
        public bool ShowWind
        {
            get => showWind;
            set
            {
                if (value != showWind)
                {
                    showWind = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Turned off only by the overview preset.
        /// </summary>
        private bool showMagHeading = true;
        [DefaultValue(true)]
        public bool ShowMagHeading
        {
            get => showMagHeading;
            set
            {
                if (value != showMagHeading)
                {
                    showMagHeading = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// On in every preset.
        /// </summary>
        private bool showGroundSpeed = true;
        [DefaultValue(true)]
        public bool ShowGroundSpeed
        {
            get => showGroundSpeed;
            set
            {
                if (value != showGroundSpeed)
                {
                    showGroundSpeed = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Off in every preset; ShowTime and ShowCumulativeTime below follow the same on and off
        /// split as track switches, time on and cumulative time off.
        /// </summary>
        private bool showCumulativeDistance;
        [DefaultValue(false)]
        public bool ShowCumulativeDistance
        {
            get => showCumulativeDistance;
            set
            {
                if (value != showCumulativeDistance)
                {
                    showCumulativeDistance = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool showTime = true;
        [DefaultValue(true)]
        public bool ShowTime
        {
            get => showTime;
            set
            {
                if (value != showTime)
                {
                    showTime = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool showCumulativeTime;
        [DefaultValue(false)]
        public bool ShowCumulativeTime
        {
            get => showCumulativeTime;
            set
            {
                if (value != showCumulativeTime)
                {
                    showCumulativeTime = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// This switch, ShowRNav and ShowFuelUsed keep their off default in every preset.
        /// </summary>
        private bool showPosition;
        [DefaultValue(false)]
        public bool ShowPosition
        {
            get => showPosition;
            set
            {
                if (value != showPosition)
                {
                    showPosition = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool showRNav;
        [DefaultValue(false)]
        public bool ShowRNav
        {
            get => showRNav;
            set
            {
                if (value != showRNav)
                {
                    showRNav = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool showFuelUsed;
        [DefaultValue(false)]
        public bool ShowFuelUsed
        {
            get => showFuelUsed;
            set
            {
                if (value != showFuelUsed)
                {
                    showFuelUsed = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Turned on only by the overview preset.
        /// </summary>
        private bool showFuelRemaining;
        [DefaultValue(false)]
        public bool ShowFuelRemaining
        {
            get => showFuelRemaining;
            set
            {
                if (value != showFuelRemaining)
                {
                    showFuelRemaining = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Off in every preset.
        /// </summary>
        private bool showMinimumFuel;
        [DefaultValue(false)]
        public bool ShowMinimumFuel
        {
            get => showMinimumFuel;
            set
            {
                if (value != showMinimumFuel)
                {
                    showMinimumFuel = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Turned on only by the navigation preset.
        /// </summary>
        private bool showEtaAta;
        [DefaultValue(false)]
        public bool ShowEtaAta
        {
            get => showEtaAta;
            set
            {
                if (value != showEtaAta)
                {
                    showEtaAta = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Private so callers go through a preset factory; the defaults come from the field
        /// initializers.
        /// </summary>
        private PlogColumnOptions()
        {
        }

        /// <summary>
        /// Overview preset: drops MSA, magnetic heading and planned cruise level and power, and
        /// adds fuel remaining. The values go through the setters, so each change notifies before
        /// the caller can attach handlers.
        /// </summary>
        public static PlogColumnOptions CreateOverview()
        {
            return new PlogColumnOptions
            {
                ShowMsa = false,
                ShowFuelRemaining = true,
                ShowMagHeading = false,
                ShowPlannedCruiseLevel = false,
                ShowPlannedCruisePower = false
            };
        }

        /// <summary>
        /// Planning preset: keeps every field default.
        /// </summary>
        public static PlogColumnOptions CreatePlanning()
        {
            return new PlogColumnOptions();
        }

        /// <summary>
        /// Navigation preset: drops planned cruise power and wind, and adds ETA/ATA.
        /// </summary>
        public static PlogColumnOptions CreateNavigation()
        {
            return new PlogColumnOptions
            {
                ShowPlannedCruisePower = false,
                ShowWind = false,
                ShowEtaAta = true
            };
        }
    }
}
