namespace Garvelix.PelroZo.Navigation.Instruments
{
    /// <summary>
    /// Whether tracks and headings are shown in degrees magnetic or true.
    /// </summary>
    public enum TrackDisplayType
    {
        DegreesMagnetic,
        DegreesTrue
    }
}
