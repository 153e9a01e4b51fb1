using System;
using System.Linq;
using System.Drawing;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.Drawing {
	/// <summary>
	/// A class to handle display options specific to the aircraft symbol
	/// </summary>
	public class AircraftDisplayOptions : BufferedOptions {
		private float symbolSizeMM;
		private Garvelix.Aviation.AircraftSymbolType symbolType;
        private MapFollowMode mapFollowMode;
        private bool followEnabled;

        //The aircraft's border and fill colours
        private bool solidFill = true;
        private Color outlineColor = ColorUtility.FromArgb(0, 0, 0);
        private Color fillColor = ColorUtility.FromArgb(255, 255, 0);

        //The aircraft's shadow settings
        internal RectangleF ShadowDetails = new RectangleF(2, 2, 6, 6);
        internal Color ShadowColor = ColorUtility.FromArgb(64, 64, 64);

        //Whether or not to constrain the size of the plane from other sources
        public bool ConstrainSize = true;

        //The type of trajectory to display
        private TrajectoryDisplayType trajectoryDisplay = TrajectoryDisplayType.TimeAhead;

        //Settings for the display of other aircraft
        private AircraftDisplayColours otherAircraftColours = AircraftDisplayColours.OtherAircraftColours[0];
        private float otherAircraftSizeMultiplier = 0.5f;

        //Aircraft trail settings
        private AircraftTrailType trailType = AircraftTrailType.Line;
        private Color trailColor = ColorUtility.FromArgb(255, 165, 0);

        private bool autoZoom = true;

        /// <summary>
        /// Initialises an instance of the display options
        /// </summary>
        public AircraftDisplayOptions() {
            // The default size depends on the device class; the setter still applies the size
            // constraint below.
            if (ScaledRendering.IsLargeDevice) {
                this.SymbolSizeMM = 18;
            } else if (ScaledRendering.IsPhone) {
                this.SymbolSizeMM = 10;
            }
            else {
                this.SymbolSizeMM = 13;
            }
		}

        /// <summary>
        /// Read-only here; the scheme is changed through the colour index so it always stays one of
        /// the shared array's entries.
        /// </summary>
        public AircraftDisplayColours OtherAircraftColours {
            get {
                return this.otherAircraftColours;
            }
        }

        /// <summary>
        /// No range check is applied, unlike the symbol size; the default 0.5 draws other aircraft
        /// at half scale.
        /// </summary>
        public float OtherAircraftSizeMultiplier {
            get {
                return this.otherAircraftSizeMultiplier;
            }
            set {
                // Each setter notifies only on a real change so that unchanged assignments do not
                // mark the options as needing saving.
                if (value != this.otherAircraftSizeMultiplier) {
                    this.otherAircraftSizeMultiplier = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Matching is by reference into the shared array, so a scheme not taken from it reads back
        /// as index 0.
        /// </summary>
        public int OtherAircraftColoursIndex {
            get {
                int ret = Array.IndexOf(AircraftDisplayColours.OtherAircraftColours, this.otherAircraftColours);
                if (ret == -1) {
                    ret = 0;
                }
                return ret;
            }
            set {
                // Out-of-range values are clamped rather than rejected: -3 selects scheme 0 and 7
                // selects the last one.
                value = Math.Max(value, 0);
                value = Math.Min(value, AircraftDisplayColours.OtherAircraftColours.Length - 1);

                AircraftDisplayColours newColours = AircraftDisplayColours.OtherAircraftColours[value];
                // Only a switch to a different scheme raises a change notification, so setting the
                // current index again does nothing.
                if (newColours != this.otherAircraftColours) {
                    this.otherAircraftColours = newColours;
                    NotifyPropertyChanged();
                }
            }
        }

        //-------------------------------------------------------------------------

        /// <summary>
        /// The style of trail to draw for the aircraft
        /// </summary>
        public AircraftTrailType TrailType {
            get {
                return this.trailType;
            }
            set {
                if (value != this.trailType) {
                    this.trailType = value;
                    NotifyPropertyChanged();
                }
            }
        }

        //-------------------------------------------------------------------------

        /// <summary>
        /// The colour of the aircraft's trail
        /// </summary>
        public Color TrailColor {
            get {
                return trailColor;
            }
            set {
                if (value != this.trailColor) {
                    this.trailColor = value;
                    NotifyPropertyChanged();
                }
            }
        }

        //-------------------------------------------------------------------------

        /// <summary>
        /// The outline colour of the aircraft
        /// </summary>
        public Color OutlineColor {
            get {
                return this.outlineColor;
            }
            set {
                if (value != this.outlineColor) {
                    this.outlineColor = value;
                    NotifyPropertyChanged();
                }
            }
        }

        //-------------------------------------------------------------------------

        //The aircraft's fill colour
        public Color FillColor {
            get {
                return this.fillColor;
            }
            set {
                if (value != this.fillColor) {
                    this.fillColor = value;
                    NotifyPropertyChanged();
                }
            }
        }

        //-------------------------------------------------------------------------

        /// <summary>
        /// Gets or sets whether or not to use a solid fill
        /// </summary>
        public bool SolidFill {
            get {
                return this.solidFill;
            }
            set {
                if (value != this.solidFill) {
                    this.solidFill = value;
                    NotifyPropertyChanged();
                }
            }
        }

        //-------------------------------------------------------------------------

        public bool AutoZoom {
            get {
                return autoZoom;
            }
            set {
                if (value != autoZoom) {
                    autoZoom = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not map follow is enabled
        /// </summary>
        public bool FollowEnabled {
            get {
                return followEnabled;
            }
            set {
                if (value != this.followEnabled) {
                    this.followEnabled = value;
                    NotifyPropertyChanged();
                }
            }
        }

        //-------------------------------------------------------------------------

        public MapFollowMode MapFollowMode {
            get {
                return this.mapFollowMode;
            }
            set {
                if (value != mapFollowMode) {
                    this.mapFollowMode = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

		//-------------------------------------------------------------------------

		/// <summary>
		/// Gets or sets how to display the aircraft's future trajectory on the map
		/// </summary>
		public TrajectoryDisplayType TrajectoryDisplay
		{
			get
			{
				return this.trajectoryDisplay;
			}
			set
			{
				if (value != this.trajectoryDisplay)
				{
					this.trajectoryDisplay = value;
					NotifyPropertyChanged();
				}
			}
        }

		//-------------------------------------------------------------------------

		/// <summary>
		/// Gets or sets the aircraft symbol size
		/// </summary>
		[NoCloud]
		public float SymbolSizeMM
		{
			get
			{
				return this.symbolSizeMM;
			}
			set
			{
				// With ConstrainSize on, the size is clamped to 2-50 and rounded, so 1.2 becomes
				// 2, 13.6 becomes 14 and 80 becomes 50.
				if (this.ConstrainSize) {
                    value = Math.Max(value, 2);
                    value = Math.Min(value, 50);
                    value = (float)Math.Round(value);
                }
				// The comparison uses the adjusted value, so a request that clamps or rounds to
				// the current size raises no notification.
				if (value != this.symbolSizeMM) {
					this.symbolSizeMM = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the aircraft symbol size in inches; the same setting as SymbolSizeMM.
		/// </summary>
		[DoNotSerialize]
		public float SymbolSizeInches
		{
			get
			{
				return this.SymbolSizeMM / 25.4f;
			}
			set
			{
				this.SymbolSizeMM = value * 25.4f;
			}
		}

		/// <summary>
		/// Gets or sets the kind of aircraft the own-aircraft symbol shows.
		/// </summary>
		public Garvelix.Aviation.AircraftSymbolType SymbolType
		{
			get
			{
				return this.symbolType;
			}
			set
			{
				if (value != this.symbolType)
				{
					this.symbolType = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Whether or the aircraft symbol should change when going fast enough
		/// </summary>
		[NoCloud]
		public bool EnableFastJetSymbol
		{
			// Auto-property, so a change here raises no notification, unlike the other settings.
			get;set;
		}

		/// <summary>
		/// Sets the amount in degrees the (rotated) aircraft icon has to change for the display to be updated
		/// </summary>
		public float UpdateHeadingChangeDegrees {
			get {
				return 15f;
			}
		}
	}
}
