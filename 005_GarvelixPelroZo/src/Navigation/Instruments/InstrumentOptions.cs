/*
 * Holds instrument display settings that CalculateFields reads, such as TrackDisplayType and
 * EnableVerticalIls. Each setter stores its value and calls NotifyPropertyChanged only when the
 * value actually changes, so setting an equal value raises nothing. FontSizeMultiplier and
 * EnrouteFeaturesShowMinutesAhead clamp their input before that comparison. The two font factories
 * combine a scaled base size with the multiplier.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	public class InstrumentOptions : BufferedOptions
	{
		/// <summary>
		/// These default to false and to the enum's default value; the display toggles below
		/// default to true.
		/// </summary>
		private bool showWind;
		private bool enableVerticalIls;
		private TrackDisplayType trackDisplayType;
		private DirectionIndicatorDisplayStyle diDisplayStyle;

		private bool showGroundspeed = true;
		private bool showAltitude = true;
		private bool showDistanceNext = true;
		private bool showTimeNext = true;
		private bool showTrack = true;

		private bool showEnrouteFeatures = true;
		private bool showDirectionIndicator = true;
		/// <summary>
		/// The default of 8 lies inside the 5 to 15 range the setter enforces.
		/// </summary>
		private int enrouteFeatureShowMinutesAhead = 8;

		private float fontSizeMultiplier = 1.0f;

		public InstrumentOptions()
		{
		}

		public int LeftRightPadding => UIElementSize.StandardPadding;

		/// <summary>
		/// Integer division halves the standard padding, so an odd value rounds down; 5 gives 2.
		/// </summary>
		public int TopBottomPadding => UIElementSize.StandardPadding/2;

		/// <summary>
		/// Each call returns a new Font, which the caller must dispose. Example: a multiplier of
		/// 1.5 makes this one 1.5 times the scaled 7-point size.
		/// </summary>
		public Font CreateHeadingFont()
		{
			return new Font("Tahoma", FontSizing.ScaleFontSize(7.0f) * FontSizeMultiplier, FontStyle.Regular);
		}

		public Font CreateDataFont()
		{
			return new Font("Tahoma", FontSizing.ScaleFontSize(11.0f) * FontSizeMultiplier, FontStyle.Regular);
		}

		public float FontSizeMultiplier
		{
			get
			{
				return fontSizeMultiplier;
			}
			set
			{
				// Clamping happens before the comparison: 2.0 is stored as 1.5, and setting 2.0
				// again while 1.5 is stored raises no notification.
				value = Math.Max(value, 0.8f);
				value = Math.Min(value, 1.5f);

				if (value != fontSizeMultiplier)
				{
					fontSizeMultiplier = value;
					NotifyPropertyChanged();
				}
			}
		}

		[NoCloud]
		public bool ShowWind
		{
			get
			{
				return showWind;
			}
			set
			{
				if (value != showWind)
				{
					showWind = value;
					NotifyPropertyChanged();
				}
			}
		}

		public bool EnableVerticalIls
		{
			get
			{
				return enableVerticalIls;
			}
			set
			{
				if (value != enableVerticalIls)
				{
					enableVerticalIls = value;
					NotifyPropertyChanged();
				}
			}
		}

		public TrackDisplayType TrackDisplayType
		{
			get
			{
				return trackDisplayType;
			}
			set
			{
				if (value != trackDisplayType)
				{
					trackDisplayType = value;
					NotifyPropertyChanged();
				}
			}

		}

		public int EnrouteFeaturesShowMinutesAhead
		{
			get
			{
				return enrouteFeatureShowMinutesAhead;
			}
			set
			{
				// Clamped to 5 to 15 minutes before comparison; 20 becomes 15 and 0 becomes 5.
				value = Math.Max(value, 5);
				value = Math.Min(value, 15);

				if (value != enrouteFeatureShowMinutesAhead)
				{
					enrouteFeatureShowMinutesAhead = value;
					NotifyPropertyChanged();
				}
			}

		}

		public DirectionIndicatorDisplayStyle DirectionIndicatorDisplayStyle
		{
			get
			{
				return diDisplayStyle;
			}
			set
			{
				if (value != diDisplayStyle)
				{
					diDisplayStyle = value;
					NotifyPropertyChanged();
				}
			}
		}

		public bool ShowDirectionIndicator
		{
			get
			{
				return showDirectionIndicator;
			}
			set
			{
				if (value != showDirectionIndicator)
				{
					showDirectionIndicator = value;
					NotifyPropertyChanged();
				}
			}
		}

		public bool ShowEnrouteFeatures
		{
			get
			{
				return showEnrouteFeatures;
			}
			set
			{
				if (value != showEnrouteFeatures)
				{
					showEnrouteFeatures = value;
					NotifyPropertyChanged();
				}
			}
		}

		[NoCloud]
		public bool ShowGroundspeed
		{
			get
			{
				return showGroundspeed;
			}
			set
			{
				if (value != showGroundspeed)
				{
					showGroundspeed = value;
					NotifyPropertyChanged();
				}
			}
		}

		[NoCloud]
		public bool ShowAltitude
		{
			get
			{
				return showAltitude;
			}
			set
			{
				if (value != showAltitude)
				{
					showAltitude = value;
					NotifyPropertyChanged();
				}
			}
		}

		[NoCloud]
		public bool ShowDistanceNext
		{
			get
			{
				return showDistanceNext;
			}
			set
			{
				if (value != showDistanceNext)
				{
					showDistanceNext = value;
					NotifyPropertyChanged();
				}
			}
		}

		[NoCloud]
		public bool ShowTimeNext
		{
			get
			{
				return showTimeNext;
			}
			set
			{
				if (value != showTimeNext)
				{
					showTimeNext = value;
					NotifyPropertyChanged();
				}
			}
		}

		[NoCloud]
		public bool ShowTrack
		{
			get
			{
				return showTrack;
			}
			set
			{
				if (value != showTrack)
				{
					showTrack = value;
					NotifyPropertyChanged();
				}
			}
		}
	}
}
