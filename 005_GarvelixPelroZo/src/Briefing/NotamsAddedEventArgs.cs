/*
 * Event data carrying a sequence of NOTAMs, stored as passed to the constructor and returned by
 * Notams.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
    class NotamsAddedEventArgs
        : EventArgs
    {
        IEnumerable<Notam> notams;

        public NotamsAddedEventArgs(IEnumerable<Notam> notams)
        {
            this.notams = notams;
        }

        public IEnumerable<Notam> Notams
        {
            get { return notams; }
        }
    }
}
