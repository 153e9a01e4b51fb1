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

        // Members the application uses that had none here.
        Airfield = 18,
        AirportBufferZone = 19,
        Barrage = 20,
        BaseballField = 21,
        Broadleaf = 22,
        BroadleafCultivated = 23,
        Building = 24,
        Coniferous = 25,
        ConiferousCultivated = 26,
        ConiferousSparseLow = 27,
        DryLake = 28,
        FootballField = 29,
        Foreshore = 30,
        FreshwaterLagoon = 31,
        Glacier2 = 32,
        IceShelf = 33,
        InlandWaterFeature = 34,
        IrrigationFeature = 35,
        Isle = 36,
        KeyFeature = 37,
        MajorObstructionZone = 38,
        Mixed = 39,
        PLANTED = 40,
        SalineLagoon = 41,
        Ships = 42,
        Shrubs = 43,
        Snow = 44,
        SoccerField = 45,
        TidalWater = 46,
        UnknownCompiledGeography = 47,
        WOOD = 48,
        Water = 49,
        WaterFeature = 50,
        WaterFromOsm = 51,
        WetLand = 52,
        Orchard = 53,
        Scrub = 54,
        TreeRows = 55,
        UrbanArea = 56,
        UrbanAreaWalled = 57,
        WoodlandOpen = 58,
    }
}
