using System;

using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Stores navigation options.
	/// </summary>
	public class NavigationOptions : BufferedOptions
	{
		// Warnings
		private double offCourseThreshold = 3; // miles

		// Alerts
		private double airspaceWarningMinutes = 3;
		private double obstructionWarningMinutes = 1;
		private double terrainWarningMinutes = 2;

		private bool warnAboutParachuteDropzones = true;
		private bool autoShowGeorefPlates = true;
		private bool alertForTurning = true;

        /// <summary>
        /// Initialises a new instance of the NavigationOptions class.
        /// </summary>
		public NavigationOptions()
		{
			WarnAboutDangerProhibitedRestricted = true;
			WarnAboutClassA = true;
			WarnAboutClassBToD = true;
			WarnAboutSporting = true;
			WarnAboutTmz = false;
			WarnAboutRmz = false;
			WarnAboutTerrain = false;
			WarnAboutObstructions = true;

			ProduceSoundForWarnings = true;
			ProduceSpeechForWarnings = true;
            EnableRadar = true;
		}

		/// <summary>
		/// Gets or sets a value indicating whether to send a sound effect when a warning is posted.
		/// </summary>
		public bool ProduceSoundForWarnings { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to dictate a warning or other alert using text-to-speech synthesis.
		/// </summary>
		public bool ProduceSpeechForWarnings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if traffic radar can be displayed.
        /// </summary>
        public bool EnableRadar { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to automatically show georeferenced plates.
        /// </summary>
        public bool AutoShowGeorefPlates
		{
			get
			{
				return autoShowGeorefPlates;
			}
			set
			{
				if (value != autoShowGeorefPlates)
				{
					autoShowGeorefPlates = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to alert for turning.
		/// </summary>
		public bool AlertForTurning
		{
			get
			{
				return alertForTurning;
			}
			set
			{
				if (value != alertForTurning)
				{
					alertForTurning = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether to include non-runway fixes in the direct-to navigation page.
		/// </summary>
		public bool DirectToIncludeNoRunways { get { return false; } }

		/// <summary>
		/// Gets or sets a value indicating whether to warn when traversing restricted/prohibited/danger areas.
		/// </summary>
		public bool WarnAboutDangerProhibitedRestricted { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to include aerodrome traffic zones in airspace alerts.
		/// </summary>
		public bool WarnAboutAtz { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to include military aerodrome traffic zones in airspace alerts.
		/// </summary>
		public bool WarnAboutMatz { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to include transponder mandatory zones in airspace alerts.
		/// </summary>
		public bool WarnAboutTmz { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to include radio mandatory zones in airspace alerts.
		/// </summary>
		public bool WarnAboutRmz { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to include sporting and recreation zones in airspace alerts.
		/// </summary>
		public bool WarnAboutSporting { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to warn about parachute drop zones.
		/// </summary>
		public bool WarnAboutParachuteDropzones
		{
			get
			{
				return warnAboutParachuteDropzones;
			}
			set
			{
				if (value != warnAboutParachuteDropzones)
				{
					warnAboutParachuteDropzones = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to warn aboout class A airspace.
		/// </summary>
		public bool WarnAboutClassA { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to warn about class B to D airspace.
		/// </summary>
		public bool WarnAboutClassBToD { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to warn about class E and F airspace.
		/// </summary>
		public bool WarnAboutClassEAndF { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to suppress airspace warnings when on course.
		/// </summary>
		public bool SuppressAirspaceWarningsWhenOnCourse { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to produce alerts for terrain contact.
		/// </summary>
		public bool WarnAboutTerrain { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to produce alerts for obstruction contact.
		/// </summary>
		public bool WarnAboutObstructions { get; set; }

		/// <summary>
		/// Gets or sets the minutes projected flight for airspace warning.
		/// </summary>
		public double AirspaceWarningMinutes
		{
			get
			{
				return airspaceWarningMinutes;
			}
			set
			{
				// Clamped to 1 to 10 minutes. Unlike TerrainWarningMinutes, this setter raises no
				// property change.
				value = Math.Max(value, 1);
				value = Math.Min(value, 10);
				airspaceWarningMinutes = value;
			}
		}

		/// <summary>
		/// Gets or sets the mimutes projected flight for obstruction warning.
		/// </summary>
		public double ObstructionWarningMinutes
		{
			get { return obstructionWarningMinutes; }
			set
			{
				value = Math.Max(value, 1);
				value = Math.Min(value, 10);
				obstructionWarningMinutes = value;
			}
		}

		/// <summary>
		/// Gets or sets the minimum number of miles to the planned route that will 
		/// cause an off-course warning.
		/// </summary>
		public double OffCourseThreshold
		{
			get { return offCourseThreshold; }
			set
			{
				// Clamped to 1 to 5 miles, which puts OnCourseThreshold between 0.5 and 2.5 miles.
				value = Math.Max(value, 1);
				value = Math.Min(value, 5);
				offCourseThreshold = value;
			}
		}

		/// <summary>
		/// Gets the threshold, in miles, under which the plane is considered on-track.
		/// </summary>
		public double OnCourseThreshold
		{
			// Half the off-course distance. For example, the default 3 miles gives 1.5, leaving a
			// band where the aircraft is neither on nor off course.
			get { return offCourseThreshold / 2; }
		}

		/// <summary>
		/// Gets or sets the minutes projected flight for terrain warning.
		/// </summary>
		public double TerrainWarningMinutes
		{
			get
			{
				return terrainWarningMinutes;
			}
			set
			{
				// Clamped to 1 to 5 minutes before comparing, so setting an out-of-range value
				// that clamps to the current value raises no change.
				value = Math.Max(value, 1);
				value = Math.Min(value, 5);
				if (value != terrainWarningMinutes)
				{
					terrainWarningMinutes = value;
					NotifyPropertyChanged();
				}
			}
		}
	}

	/// <summary>
	/// Stores speech synthesis options.
	/// </summary>
	public class SpeechSynthesisOptions : BufferedOptions
	{
		private string iosVoice;
		private string androidVoice;
		private string windowsVoice;

        /// <summary>
        /// Initialises a new instance of the SpeechSynthesisOptions class.
        /// </summary>
		public SpeechSynthesisOptions() { }

		/// <summary>
		/// Gets or sets the default Windows voice to use for speech synthesis, or null
		/// to use system default.
		/// </summary>
		public string WindowsVoice
		{
			get
			{
				return windowsVoice;
			}
			set
			{
				// Ordinal string comparison, and null means the system default voice.
				if (value != windowsVoice)
				{
					windowsVoice = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the default iOS voice to use for speech synthesis, or null
		/// to use system default.
		/// </summary>
		public string iOSVoice
		{
			get { return iosVoice; }
			set
			{
				if (value != iosVoice)
				{
					iosVoice = value;
					NotifyPropertyChanged(); ;
				}
			}
		}

		/// <summary>
		/// Gets or sets the default Android voice to use for speech synthesis, or null
		/// to use system default.
		/// </summary>
		public string AndroidVoice
		{
			get { return androidVoice; }
			set
			{
				if (value != androidVoice)
				{
					androidVoice = value;
					NotifyPropertyChanged(); ;
				}
			}
		}
	}
}
