namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates orientations of geo-referenced plates.
    /// </summary>
    public enum GeoReferencePlateOrientation : byte
    {
        /// <summary>
        /// North is up.
        /// </summary>
        NorthUp = 0,

        /// <summary>
        /// West is up.
        /// </summary>
        WestUp = 1,

        /// <summary>
        /// East is up.
        /// </summary>
        EastUp = 2,

        /// <summary>
        /// North is up, fine.
        /// </summary>
        NorthUpFine = 3,

        /// <summary>
        /// West is up, fine.
        /// </summary>
        WestUpFine = 4,

        /// <summary>
        /// East is up, fine.
        /// </summary>
        EastUpFine = 5,
    }
}
