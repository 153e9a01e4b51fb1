namespace Garvelix.Aviation
{
    /// <summary>
    /// Each enroute elevation entry represents either a point on the route or the position of the highest known
    /// elevation between route points.
    /// </summary>
    public struct EnrouteElevationEntry
    {
        /// <summary>
        /// The fourth most significant byte (bits 24 .. 31) of the route index is used to encode whether the entry
        /// represents a route point (if zero) or a maximum.
        /// The remaining bits (0 .. 23) encode the index of the route index.
        /// </summary>
        public int RouteIndex;
        /// <summary>
        /// Distance (minutes of arc) the position is along the route.
        /// </summary>
        public float Distance;
        /// <summary>
        /// Elevation (feet) at the position this entry represents. For route points this is just the elevation as the
        /// name suggests, for maximums it's the actual elevation at the given position and the maximum of that and the
        /// two route points to the next route point in the actual enroute elevation data.
        /// </summary>
        public float Elevation;
        /// <summary>
        /// Maximum elevation between this and the next point on route.
        /// </summary>
        public float MaximumElevation;
    }
}
