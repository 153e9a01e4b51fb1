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
    }
}
