namespace Garvelix.Aviation.Weather
{
    using System;

    public class GaforRouteForecastEntry
    {
        /// <summary>
        /// Time slice start time.
        /// </summary>
        public DateTime From;

        /// <summary>
        /// Time slice end time.
        /// </summary>
        public DateTime To;

        /// <summary>
        /// State.
        /// </summary>
        public GaforRouteState State;

        public GaforRouteForecastEntry(DateTime from, DateTime to, GaforRouteState state)
        {
            From = from;
            To = to;
            State = state;
        }

        /// <summary>
        /// Uses the current culture's date format, so the text differs by device locale.
        /// </summary>
        public override string ToString()
        {
            return State.ToString() + " from " + From.ToString() + " to " + To.ToString();
        }
    }
}
