/*
 * Carries a sequence of Metar values as event data, set by the constructor and read through the
 * Metar property.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation.Weather;

namespace Garvelix.PelroZo.Briefing
{
    internal class MetarAddedEventArgs: EventArgs
    {
        private IEnumerable<Metar> metar;

        public MetarAddedEventArgs(IEnumerable<Metar> metar)
        {
            // Keeps the given reference without copying or null-checking it.
            this.metar = metar;
        }

        public IEnumerable<Metar> Metar { get { return metar; } }
    }
}
