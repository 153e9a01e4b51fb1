namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of altitude change directions.
    /// </summary>
    public enum AltitudeChangeDirection
    {
        /// <summary>
        /// No direction.
        /// </summary>
        None,

        /// <summary>
        /// Forward.
        /// </summary>
        Forward,

        /// <summary>
        /// Backward.
        /// </summary>
        Backward,

        // The leg properties screen's names for the two: the level is reached before the leg
        // starts, or the change begins after it starts.
        Beginning = Backward,
        End = Forward,
    }
}
