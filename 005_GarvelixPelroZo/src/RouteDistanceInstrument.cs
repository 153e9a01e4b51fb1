/*
 * Shows the selected journey's total distance as an instrument reading, formatted by the shared
 * default formatting options. The constructor subscribes to journey and formatting changes and
 * computes the first reading, and Dispose must run to detach both handlers from those longer-lived
 * objects.
 */
using System;
using Android.Hardware;
using Garvelix.Aviation;
using Java.Lang;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo
{
    internal class RouteDistanceInstrument : SimpleInstrumentBase
    {
        public RouteDistanceInstrument(Trip trip, InstrumentOptions options)
            : base(options, Heading, "999")
        {
            this.trip = trip;

            trip.SelectedJourneyChanged += new EventHandler<RouteChangeEventArgs>(OnDependentItemChanged);
            FormattingOptions.Default.OptionsChanged += new EventHandler(OnDependentItemChanged);

            HeadingText = Heading;
            // Computed here so the reading is filled before any change event fires.
            CalculateFields();
        }

        public override void Dispose()
        {
            // A new delegate instance still removes the one added in the constructor, because
            // delegate equality compares target and method.
            trip.SelectedJourneyChanged -= new EventHandler<RouteChangeEventArgs>(OnDependentItemChanged);
            FormattingOptions.Default.OptionsChanged -= new EventHandler(OnDependentItemChanged);

            base.Dispose();
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            CalculateFields();
        }

        private void CalculateFields()
        {
            ReadingText = FormattingOptions.Default.FormatDistance(trip.SelectedJourney.TotalDistance, false);
        }

        private static string Heading = SettingsScreen.TrimColon(LanguageStrings.LabelDistance);
        private Trip trip;
    }
}
