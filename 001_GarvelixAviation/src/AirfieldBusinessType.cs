namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents type of airfield business.
    /// </summary>
    public enum AirfieldBusinessType : byte
    {
        /// <summary>
        /// Byte-sized kinds of business at an airfield.
        /// </summary>
        FlyingClub,
        CafeRestaurant
    }
}
