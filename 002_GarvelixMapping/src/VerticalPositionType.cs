namespace Garvelix.Mapping
{
    /// <summary>
    /// Backed by byte so it can be stored in a single byte per entity.
    /// </summary>
    public enum VerticalPositionType : byte
    {
        Height,

        Altitude,

        FlightLevel,

        // Members the application uses that had none here.
        Invalid = 3,
        StandardAtmosphere = 4,
        Surface = 5,
        Terrain = 6,
        VFL = 7,
        MixedMslFeetAndFlightLevel = 8,
    }

}
