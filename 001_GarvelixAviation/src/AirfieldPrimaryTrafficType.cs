namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents primary type of the airfield.
    /// </summary>
    public enum AirfieldPrimaryTrafficType
    {
        /// <summary>
        /// Regular airfield.
        /// </summary>
        Airfield,
        /// <summary>
        /// Heliport.
        /// </summary>
        Heliport,
        /// <summary>
        /// Seaplane base.
        /// </summary>
        SeaplaneBase,
        /// <summary>
        /// Microlight site.
        /// </summary>
        MicrolightSite,
        /// <summary>
        /// Gliding site.
        /// </summary>
        GlidingSite,
        /// <summary>
        /// Disused airfield.
        /// </summary>
        Disused,
        /// <summary>
        /// Ballooning site.
        /// </summary>
        BallooningSite,
    }
}
