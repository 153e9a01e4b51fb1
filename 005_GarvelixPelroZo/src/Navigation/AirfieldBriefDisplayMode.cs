namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// What the airfield brief is showing: nothing, the approach to an airfield, or the airfield
    /// the aircraft is on.
    /// </summary>
    enum AirfieldBriefDisplayMode
    {
        None,
        Approach,
        Ground
    }
}
