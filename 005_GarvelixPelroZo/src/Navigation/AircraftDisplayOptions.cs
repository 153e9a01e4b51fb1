using System;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using System.Drawing;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Maintains SkyDemon-specific settings that are related to rendering the aircraft.
    /// </summary>
    public class AircraftDisplayOptions : BufferedOptions
    {
        /// <summary>
        /// When false, SymbolSizeMM stores any value as given, with no clamping or rounding.
        /// </summary>
        public bool ConstrainSize = true;

        /// <summary>
        /// Creates and initialises a new AircraftDisplayOptions instance.
        /// </summary>
        public AircraftDisplayOptions()
        {
            // The default size is chosen by device class and routed through SymbolSizeInches, so
            // it is clamped and rounded like any other set: 0.7 in becomes 18 mm, 0.4 in becomes
            // 10 mm, 0.5 in becomes 13 mm.
            if (Drawing.ScaledRendering.IsLargeDevice)
            {
                this.SymbolSizeInches = 0.7f;
            }
            else if (Drawing.ScaledRendering.IsPhone)
            {
                this.SymbolSizeInches = 0.4f;
            }
            else
            {
                this.SymbolSizeInches = 0.5f;
            }
        }

        /// <summary>
        /// Gets or sets the aircraft outline color.
        /// </summary>
        public Color OutlineColor
        {
            get { return outlineColor; }
            set
            {
                // Each setter raises a change notification only when the value really differs, so
                // assigning the current value again does nothing.
                if (value != outlineColor)
                {
                    outlineColor = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the aircraft fill color.
        /// </summary>
        public Color FillColor
        {
            get { return fillColor; }
            set
            {
                if (value != fillColor)
                {
                    fillColor = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether to fill the aircraft in using a solid or nominal color.
        /// </summary>
        public bool SolidFill
        {
            get { return solidFill; }

            set
            {
                if (value != solidFill)
                {
                    solidFill = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the displayed map area should be automatically updated to keep the aircraft visible.
        /// </summary>
        public bool AutoZoom
        {
            get { return autoZoom; }

            set
            {
                if (value != autoZoom)
                {
                    autoZoom = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the display should automatically be updated to contain a Follow Aircraft button.
        /// </summary>
        public bool FollowEnabled
        {
            get { return followEnabled; }

            set
            {
                if (value != followEnabled)
                {
                    followEnabled = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the mode to use when following the aircraft.
        /// </summary>
        public MapFollowMode MapFollowMode
        {
            get { return mapFollowMode; }

            set
            {
                if (value != mapFollowMode)
                {
                    mapFollowMode = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the trajectory display type to use.
        /// </summary>
        public TrajectoryDisplayType TrajectoryDisplay
        {
            get { return trajectoryDisplay; }

            set
            {
                if (value != trajectoryDisplay)
                {
                    trajectoryDisplay = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the aircraft icon, in millimetres.
        /// </summary>
        [NoCloud]
        public float SymbolSizeMM
        {

            get
            {
                return symbolSizeMM;
            }

            set
            {
                // Clamps to 2..50 mm and rounds to a whole millimetre before comparing, so 1.2
                // becomes 2, 60 becomes 50 and 12.4 becomes 12; a set that rounds to the stored
                // value raises no notification.
                if (ConstrainSize)
                {
                    value = Math.Max(value, 2);
                    value = Math.Min(value, 50);
                    value = (float)(Math.Round(value));
                }

                if (value != symbolSizeMM)
                {
                    symbolSizeMM = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the aircraft icon, in inches.
        /// </summary>
        [Obsolete]
        public float SymbolSizeInches
        {
            get
            {
                // Derived from the millimetre value on every read, so after rounding, 0.5 in read
                // back gives 13 / 25.4, about 0.512.
                return symbolSizeMM / 25.4f;
            }

            set
            {
                // Goes through SymbolSizeMM so the same clamping and rounding apply to sizes set
                // in inches.
                SymbolSizeMM = value * 25.4f;
            }
        }

        internal RectangleF ShadowDetails = new RectangleF(2, 2, 6, 6);
        internal Color ShadowColor = Drawing.ColorUtility.FromArgb(64, 64, 64);

        public float UpdateHeadingChangeDegrees
        {
            // Fixed at 15 degrees and not stored, so it cannot be changed through the settings.
            get { return 15f; }
        }

        private float symbolSizeMM;

        private MapFollowMode mapFollowMode;

        private bool followEnabled;

        private TrajectoryDisplayType trajectoryDisplay = TrajectoryDisplayType.TimeAhead;

        private bool solidFill = true;

        private Color outlineColor = Drawing.ColorUtility.FromArgb(0, 0, 0);

        private Color fillColor = Drawing.ColorUtility.FromArgb(255, 255, 0);

        private bool autoZoom = true;
    }
}
