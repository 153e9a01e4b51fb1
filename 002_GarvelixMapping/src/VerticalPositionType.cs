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
    }

}
