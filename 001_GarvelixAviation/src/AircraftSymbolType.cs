namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents the type of aircraft a given symbol.
    /// </summary>
    public enum AircraftSymbolType
    {
        /// <summary>
        /// The kinds of aircraft a symbol can be drawn as.
        /// </summary>
        Aeroplane,
        Helicopter,
        Glider,
        Microlight,
        Airliner,
        FastJet,
        Balloon,
        AutoGyro,
        Quadcopter,
        Obstacle,
    }
}
