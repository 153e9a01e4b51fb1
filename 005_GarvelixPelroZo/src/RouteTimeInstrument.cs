/*
 * Shows the selected journey's total time as a compact instrument reading, recomputed whenever the
 * selected journey or the default formatting options change. The handlers attached in the
 * constructor stay on the trip and the shared options object until Dispose removes them.
 */
using System;
using Android.Hardware;
using Garvelix.Aviation;
using Java.Lang;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.UI;
using System.Globalization;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo
{
    internal class RouteTimeInstrument : SimpleInstrumentBase
    {
        public RouteTimeInstrument(Trip trip, InstrumentOptions options)
            : base(options, Heading, "9h 59")
        {
            this.trip = trip;

            trip.SelectedJourneyChanged += new EventHandler<RouteChangeEventArgs>(OnDependentItemChanged);
            FormattingOptions.Default.OptionsChanged += new EventHandler(OnDependentItemChanged);

            HeadingText = Heading;
            CalculateFields();
        }

        public override void Dispose()
        {
            trip.SelectedJourneyChanged -= new EventHandler<RouteChangeEventArgs>(OnDependentItemChanged);
            FormattingOptions.Default.OptionsChanged -= new EventHandler(OnDependentItemChanged);

            base.Dispose();
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            CalculateFields();
        }

        private void ProduceTimeSpanReading(TimeSpan span)
        {
            // Spans of 13 hours or more blank the reading rather than showing a value.
            if (span.TotalHours >= 13)
            {
                ReadingText = string.Empty;
                return;
            }
            // From one hour up, whole hours plus the minutes component are shown, so 2h 5m 30s
            // gives "2h 5"; below an hour, truncated total minutes with an m suffix, so 45m 50s
            // gives "45m".
            if (span.TotalHours >= 1)
                ReadingText = ((int)span.TotalHours).ToString("0", CultureInfo.InvariantCulture) + "h " + span.Minutes.ToString("0", CultureInfo.InvariantCulture);
            else
                ReadingText = ((int)span.TotalMinutes).ToString("0", CultureInfo.InvariantCulture) + "m";
        }

        private void CalculateFields()
        {
            ProduceTimeSpanReading(trip.SelectedJourney.TotalTime);
        }

        private static string Heading = SettingsScreen.TrimColon(LanguageStrings.LabelTime);
        private Trip trip;
    }
}
