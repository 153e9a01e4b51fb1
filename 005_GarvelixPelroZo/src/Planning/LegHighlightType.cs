namespace Garvelix.PelroZo.Planning
{
    /// <summary>
    /// What is shown beside a highlighted leg of the route.
    /// </summary>
    internal enum LegHighlightType
    {
        /// <summary>No statistics; where a label is drawn, it is the tap-to-unlock hint.</summary>
        None,
        /// <summary>Only the heading.</summary>
        HeadingOnly,
        /// <summary>All of the leg's statistics.</summary>
        AllStatistics,
        /// <summary>Shown on a leg that a drag has started on.</summary>
        UnlockHint
    }
}
