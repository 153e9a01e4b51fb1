namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of pictorial aircraft symbol.
    /// </summary>
    public enum AircraftSymbolType
    {
        /// <summary>
        /// Aeroplane symbol.
        /// </summary>
        Aeroplane = 0,

        /// <summary>
        /// Helicopter symbol.
        /// </summary>
        Helicopter,

        /// <summary>
        /// Glider symbol.
        /// </summary>
        Glider,

        /// <summary>
        /// Microlight symbol.
        /// </summary>
        Microlight,

        /// <summary>
        /// Airliner symbol.
        /// </summary>
        Airliner,

        /// <summary>
        /// Fast-jet symbol.
        /// </summary>
        FastJet,

        /// <summary>
        /// Balloon symbol.
        /// </summary>
        Balloon,

        /// <summary>
        /// Auto-gyro symbol.
        /// </summary>
        AutoGyro,

        /// <summary>
        /// Quadcopter symbol (drone).
        /// </summary>
        Quadcopter,

        /// <summary>
        /// Obstacle symbol.
        /// </summary>
        Obstacle,
    }
}
