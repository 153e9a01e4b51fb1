namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates known types of sporting area.
    /// </summary>
    public enum KnownSportingAreaType
    {
        /// <summary>
        /// No known sporting area type.
        /// </summary>
        None,

        /// <summary>
        /// Parachuting.
        /// </summary>
        Parachuting,

        /// <summary>
        /// Glider launching.
        /// </summary>
        GliderLaunching,

        /// <summary>
        /// Hang gliding.
        /// </summary>
        HangGliding,

        /// <summary>
        /// Paragliding.
        /// </summary>
        Paragliding,
    }
}
