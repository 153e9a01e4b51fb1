namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents type of a border of an airfield surface.
    /// </summary>
    public enum AirfieldSurfaceBorderType : byte
    {
        /// <summary>
        /// Byte-sized; Unknown is zero, the default.
        /// </summary>
        Unknown,
        BlackFence,
        BrownFence,
        Footpath,
        Hedge,
        EmbankmentDitch
    }
}
