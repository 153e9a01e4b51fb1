/*
 * Holds one time slice of a route forecast: the route state from From up to To, in public mutable
 * fields that the forecast code sorts, compares and serializes.
 */
using System;
using System.Linq;

namespace Garvelix.Aviation.Weather
{
    public class GaforRouteForecastEntry
    {
        public DateTime From;
        public DateTime To;
        public GaforRouteState State;

        public GaforRouteForecastEntry(DateTime from, DateTime to, GaforRouteState state)
        {
            From = from;
            To = to;
            State = state;
        }

        public override string ToString()
        {
            return State.ToString() + " from " + From.ToString() + " to " + To.ToString();
        }
    }
}
