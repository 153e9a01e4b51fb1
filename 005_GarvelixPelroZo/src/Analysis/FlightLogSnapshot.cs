/*
 * One sample of a flight log: position, milliseconds since log start, altitude, speed and heading.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Analysis
{
    struct FlightLogSnapshot
    {
        public EarthPosition Position;
        public Int32 ElapsedTime;
        public Single Altitude;
        public Single Speed;
        public Single Heading;

        /// <summary>
        /// Not serialised; filled only by FlightLog.EnsureDistanceCache.
        /// </summary>
        internal double CumulativeDistance;
    }
}
