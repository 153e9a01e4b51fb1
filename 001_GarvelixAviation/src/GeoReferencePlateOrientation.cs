namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents orientation of a geo-referenced image.
    /// </summary>
    public enum GeoReferencePlateOrientation : byte
    {
        /// <summary>
        /// Byte-sized; each orientation has a fine variant.
        /// </summary>
        NorthUp,
        WestUp,
        EastUp,
        NorthUpFine,
        WestUpFine,
        EastUpFine,
    }
}
