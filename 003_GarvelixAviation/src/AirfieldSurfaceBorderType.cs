namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of border.
    /// </summary>
    public enum AirfieldSurfaceBorderType : byte
    {
        /// <summary>
        /// Border surface of unknown type.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Border of black fence.
        /// </summary>
        BlackFence = 1,

        /// <summary>
        /// Border of brown fence.
        /// </summary>
        BrownFence = 2,

        /// <summary>
        /// Border of a footpath.
        /// </summary>
        Footpath = 3,

        /// <summary>
        /// Border of a hedge.
        /// </summary>
        Hedge = 4,

        /// <summary>
        /// Border of an embankment, or ditch.
        /// </summary>
        EmbankmentDitch = 5,
    }
}
