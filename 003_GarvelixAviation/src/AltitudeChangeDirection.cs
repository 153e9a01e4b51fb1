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

        // Members the application uses that had none here.
        Beginning = 3,
        End = 4,
        Climbing = 5,
        Descending = 6,
    }
}
