namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// The kind of address that identifies another aircraft. Flarm, Adsb and AdsbRebroadcast are
    /// the older names of FlarmSpecific, AdsBIcao and TisBIcao (a rebroadcast ADS-B target).
    /// </summary>
    enum OtherAircraftIdentifierType
    {
        AdsBIcao,
        AdsBNonIcao,
        TisBIcao,
        SurfaceVehicle,
        FlarmSpecific,
        FlarmRandom,
        EstimatedAddress,
        SkyDemonUniqueIdentifier,
        Simulated,

        Flarm = FlarmSpecific,
        Adsb = AdsBIcao,
        AdsbRebroadcast = TisBIcao
    }
}
