namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents type of ground cover.
    /// </summary>
    public enum GroundCoverType : byte
    {
        /// <summary>
        /// Byte-sized, starting at zero; members take consecutive values, so order matters.
        /// </summary>
        LavaFlow = 0,
        Desert,
        Glacier,
        IceCap,
        InlandWaterBody,
        Sand,
        Trees,
        Sea,
        Urban,
        InlandWaterRiver,
        IslandWaterBody,
        TreesDarker,
        Industrial,
        Grassland,
        TreesMiddle,
        MinesDumps
    }
}
