namespace Garvelix.Aviation
{
    using System;

    /// <summary>
    /// Defines railway display flags.
    /// </summary>
    [Flags]
    public enum RailwayFlags
    {
        /// <summary>
        /// Default behaviour.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Railway is disused.
        /// </summary>
        Disused = 1,

        /// <summary>
        /// Railway is double track.
        /// </summary>
        Double = 2,

        /// <summary>
        /// Railway is in a tunnel.
        /// </summary>
        Tunnel = 4,

        /// <summary>
        /// Railway is background only.
        /// </summary>
        Background = 128,

        // Members the application uses that had none here.
        IsVenueEntrance = 256,
        Siding = 512,
        StationHasRoom = 1024,
    }
}
