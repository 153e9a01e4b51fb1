namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of ground cover.
    /// </summary>
    public enum GroundCoverType : byte
    {
        /// <summary>
        /// Lava flow.
        /// </summary>
        LavaFlow = 0,

        /// <summary>
        /// Desert.
        /// </summary>
        Desert = 1,

        /// <summary>
        /// Glacier.
        /// </summary>
        Glacier = 2,

        /// <summary>
        /// Ice cap.
        /// </summary>
        IceCap = 3,

        /// <summary>
        /// Inland water - bodies.
        /// </summary>
        InlandWaterBody = 4,

        /// <summary>
        /// Mudflats.
        /// </summary>
        Mudflats = 5,

        /// <summary>
        /// Forest / wood / tree covered area.
        /// </summary>
        Trees = 6,

        /// <summary>
        /// Marine water.
        /// </summary>
        Sea = 7,

        /// <summary>
        /// Urban area.
        /// </summary>
        Urban = 8,

        /// <summary>
        /// Inland water - rivers.
        /// </summary>
        InlandWaterRiver = 9,

        /// <summary>
        /// Island water body.
        /// </summary>
        IslandWaterBody = 10,

        /// <summary>
        /// Darker tree covered area.
        /// </summary>
        TreesDarker = 11,

        /// <summary>
        /// Industrial area.
        /// </summary>
        Industrial = 12,

        /// <summary>
        /// Grassland.
        /// </summary>
        Grassland = 13,

        /// <summary>
        /// Middle tree covered area.
        /// </summary>
        TreesMiddle = 14,

        /// <summary>
        /// Mines and dumps.
        /// </summary>
        MinesDumps = 15,

        /// <summary>
        /// Sand.
        /// </summary>
        Sand = 16,

        /// <summary>
        /// Sporting area.
        /// </summary>
        Sporting = 17,
    }
}
