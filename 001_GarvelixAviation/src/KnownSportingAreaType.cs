namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a known type of a sporting area.
    /// </summary>
    public enum KnownSportingAreaType
    {
        /// <summary>
        /// None is zero, the default.
        /// </summary>
        None,
        Parachuting,
        GliderLaunching,
        HangGliding,
        Paragliding
    }
}
