namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Indicates which type of listing to show.
    /// </summary>
    enum DirectToListingType
    {
        /// <summary>
        /// List nearby airfields.
        /// </summary>
        NearbyAirfields,

        /// <summary>
        /// List nearby turningpoints.
        /// </summary>
        Turningpoints,
    }
}
