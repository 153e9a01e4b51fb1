/*
 * Shows the aircraft's track in true or magnetic degrees, as chosen in the instrument options.
 * Track, position and option changes all call SetText, which rebuilds both the heading and the
 * reading. Position matters because the magnetic figure depends on the local variation.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Navigation.Instruments
{
    internal class TrackInstrument : SimpleInstrumentBase
    {
        private const string TrackText = "TRK";

        private NavigationData navigationData;
        private MagneticDeclination magneticDeclination;
        private InstrumentOptions instrumentOptions;

        public TrackInstrument(NavigationData navigationData, MagneticDeclination magneticDeclination, InstrumentOptions instrumentOptions)
            : base(instrumentOptions, "TRK M", "999")
        {
            this.navigationData = navigationData;
            this.magneticDeclination = magneticDeclination;
            this.instrumentOptions = instrumentOptions;

            navigationData.GetTrackMonitor(1).ValueChanged += OnDependentItemChanged;
            navigationData.GetPositionMonitor(10).ValueChanged += OnDependentItemChanged;
            instrumentOptions.OptionsChanged += OnDependentItemChanged;

            SetText();
        }

        /// <summary>
        /// Unsubscribes using the same monitor arguments as the constructor.
        /// </summary>
        public override void Dispose()
        {
            navigationData.GetTrackMonitor(1).ValueChanged -= OnDependentItemChanged;
            navigationData.GetPositionMonitor(10).ValueChanged -= OnDependentItemChanged;
            instrumentOptions.OptionsChanged -= OnDependentItemChanged;
            
            base.Dispose();
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            SetText();
        }

        /// <summary>
        /// The heading always follows the option. The reading stays blank when the track is NaN,
        /// and also in magnetic mode when the position is unknown or the variation is NaN. Magnetic
        /// readings subtract the variation from the track; for example, a track of 95 with
        /// variation -2 gives 97.
        /// </summary>
        private void SetText()
        {
            HeadingText = "TRK " + (instrumentOptions.TrackDisplayType == TrackDisplayType.DegreesMagnetic ? "M" : "T");

            string reading = string.Empty;
            if (!Single.IsNaN(navigationData.Track))
            {
                if (instrumentOptions.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
                {
                    if (navigationData.Position != EarthPosition.Unknown)
                    {
                        MagneticDeclinationWarning warning;
                        float magneticVariation = magneticDeclination.CalculateDeclination(DateTime.Now, (float)navigationData.Position.LatitudeInDegrees, (float)navigationData.Position.LongitudeInDegrees, 0, out warning);
                        if (!Single.IsNaN(magneticVariation))
                            reading = FormattingOptions.Default.FormatAngle(navigationData.Track - magneticVariation, false);
                    }
                }
                else
                {
                    reading = FormattingOptions.Default.FormatAngle(navigationData.Track, false);
                }
            }

            ReadingText = reading;
        }
    }
}
