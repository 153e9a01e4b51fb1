namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates the set of known POI types.
    /// </summary>
    public enum PoiType : byte
    {
        /// <summary>
        /// Represents a POI of type lighthouse
        /// </summary>
        Lighthouse,

        /// <summary>
        /// Represents a POI of type castle
        /// </summary>
        Castle,

        /// <summary>
        /// Represents a POI of type race track
        /// </summary>
        RaceTrack,

        /// <summary>
        /// Represents a POI of type stately home
        /// </summary>
        StatelyHome,

        /// <summary>
        /// Represents a POI of type Monument
        /// </summary>
        Monument
    }
}
