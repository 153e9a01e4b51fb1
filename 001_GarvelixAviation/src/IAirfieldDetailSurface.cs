namespace Garvelix.Aviation
{
    /// <summary>
    /// Handles detail with a surface.
    /// </summary>
    public interface IAirfieldDetailSurface
    {
        /// <summary>
        /// Gets the type of surface.
        /// </summary>
        AirfieldSurfaceType Surface { get; }
    }
}
