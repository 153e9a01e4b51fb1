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
    }
}
