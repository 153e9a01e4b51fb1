/*
 * Holds an arrival time and distance, which ClimbDescentService reads by leg index.
 */
namespace Garvelix.PelroZo.Navigation
{
    using System;

    internal class FutureWaypointArrivalDetails
    {
        public TimeSpan Time;
        public double Distance;
    }
}
