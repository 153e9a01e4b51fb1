namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates the kinds of business an airfield supports.
    /// </summary>
    public enum AirfieldBusinessType : byte
    {
        /// <summary>
        /// The aerodrome hosts a flying club.
        /// </summary>
        FlyingClub = 0,

        /// <summary>
        /// The aerodrome hosts a cafe or restaurant.
        /// </summary>
        CafeRestaurant = 1,
    }
}
