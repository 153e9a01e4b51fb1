namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of Airspace.
    /// </summary>
    public enum AirspaceType
    {
        /// <summary>
        /// Not known what type of airspace this is.
        /// </summary>
        Unknown,

        /// <summary>
        /// This airspace is a danger area.
        /// </summary>
        DangerArea,

        /// <summary>
        /// This airspace is a prohibited area.
        /// </summary>
        ProhibitedArea,

        /// <summary>
        /// This airspace is a restricted area.
        /// </summary>
        RestrictedArea,

        /// <summary>
        /// This airspace is designated for sporting activities.
        /// </summary>
        Sporting,

        /// <summary>
        /// This airspace is designated for parachuting activities.
        /// </summary>
        Parachuting,

        /// <summary>
        /// This airspace is designated as an airway.
        /// </summary>
        Airway,

        /// <summary>
        /// This airspace is CTR or CTA.
        /// </summary>
        CtrCta,

        /// <summary>
        /// This airspace is MATZ.
        /// </summary>
        Matz,

        /// <summary>
        /// This airspace is ATZ.
        /// </summary>
        Atz,

        /// <summary>
        /// This airspace is a notam area.
        /// </summary>
        Notam,

        /// <summary>
        /// The airspace is of class 'other'.
        /// </summary>
        Other,

        /// <summary>
        /// The airspace is a flight information region.
        /// </summary>
        Fir,

        /// <summary>
        /// The airspace is a radio area.
        /// </summary>
        Radio,

        /// <summary>
        /// The airspace is a transponder mandatory zone.
        /// </summary>
        TransponderMandatoryZone,

        /// <summary>
        /// The airspace is a radio mandatory zone.
        /// </summary>
        RadioMandatoryZone,

        /// <summary>
        /// The airspace is a nature zone.
        /// </summary>
        NatureZone,
    }
}
