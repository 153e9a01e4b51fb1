namespace Garvelix.Aviation
{
    /// <summary>
    /// the various airspace types/usage categories.
    /// </summary>
    public enum AirspaceType
    {
        /// <summary>
        /// Airspace categories; Unknown is zero, the default.
        /// </summary>
        Unknown,
        DangerArea,
        ProhibitedArea,
        RestrictedArea,
        Sporting,
        Parachuting,
        Airway,
        CtrCta,
        Matz,
        Atz,
        Notam,
        Other,
        Fir,
        Radio,
        TransponderMandatoryZone,
        RadioMandatoryZone,
        NatureZone,
    }
}
