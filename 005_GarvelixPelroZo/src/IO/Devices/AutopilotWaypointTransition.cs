/*
 * Immutable pairing of the leg being left and the leg being joined with a snap-out radius, all
 * fixed by the constructor.
 */
using Garvelix.Aviation;

namespace Garvelix.PelroZo.IO.Devices
{
    internal class AutopilotWaypointTransition
    {
        public AutopilotWaypointTransition(RhumbLineLeg from, RhumbLineLeg to, double snapOutRadius)
        {
            From = from;
            To = to;
            SnapOutRadius = snapOutRadius;
        }

        public RhumbLineLeg From { get; private set; }

        public RhumbLineLeg To { get; private set; }

        public double SnapOutRadius { get; private set; }
    }
}
