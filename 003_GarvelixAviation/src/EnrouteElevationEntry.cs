namespace Garvelix.Aviation
{
    /// <summary>
    /// Defines entries used in enroute elevation calculations.
    /// </summary>
    public struct EnrouteElevationEntry
    {
        /// <summary>
        /// Index of the route point to which the entry applies.
        /// </summary>
        public int RouteIndex;

        /// <summary>
        /// The distance of the entry.
        /// </summary>
        public float Distance;

        /// <summary>
        /// The elevation of the entry.
        /// </summary>
        public float Elevation;

        /// <summary>
        /// The maximum elevation of the entry.
        /// </summary>
        public float MaximumElevation;
    }
}
