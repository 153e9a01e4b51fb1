namespace Garvelix.PelroZo.Planning
{
    /// <summary>
    /// The action a planning warning offers: none, a fix (wrench) or a closer look (binoculars).
    /// </summary>
    public enum WarningActionType
    {
        None,
        Fix,
        CloserLook
    }
}
