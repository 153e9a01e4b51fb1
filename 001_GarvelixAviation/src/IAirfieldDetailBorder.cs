namespace Garvelix.Aviation
{
    /// <summary>
    /// Handles detail which has a border.
    /// </summary>
    public interface IAirfieldDetailBorder
    {
        /// <summary>
        /// Gets the type of border.
        /// </summary>
        AirfieldSurfaceBorderType Border { get; }
    }
}
