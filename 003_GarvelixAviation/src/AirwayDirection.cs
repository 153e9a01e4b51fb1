namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates directions of traffic permitted in relation to airways.
    /// </summary>
    public enum AirwayDirection : byte
    {
        /// <summary>
        /// Unidirectional airway.
        /// </summary>
        Unidirectional,

        /// <summary>
        /// Bidirectional forwards airway.
        /// </summary>
        Forwards,

        /// <summary>
        /// Bidirectional backwards airway.
        /// </summary>
        Backwards,

        /// <summary>
        /// Bidirectional forwards and backwards offset airways.
        /// </summary>
        ForwardsAndBackwards,

        // Members the application uses that had none here.
        CeaseFlying = 4,
        FlyCleared = 5,
        FlyReverse = 6,
        Unspecified = 8,
    }
}
