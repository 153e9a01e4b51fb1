namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates the kinds of terrain outline, in rising order of detail: GeographyManager draws
    /// only the most detailed kind a country has. TerrainGeography keeps the kind in the top two
    /// bits of its Data, so the kinds read from chart files are the values 0 to 3; outlines
    /// read without Data are NationalView, whose Data is then exactly 0x80000000.
    /// </summary>
    public enum TerrainGeographyType
    {
        /// <summary>
        /// No terrain; below every stored kind.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// A land mass of the world chart.
        /// </summary>
        Land = 0,

        /// <summary>
        /// A cell of world terrain.
        /// </summary>
        WorldCell = 1,

        /// <summary>
        /// Terrain of a national chart.
        /// </summary>
        NationalView = 2,

        /// <summary>
        /// A country's own terrain outline, the most detailed kind.
        /// </summary>
        Country = 3,

        /// <summary>
        /// World terrain cut out around a country's own terrain; above the two bits that
        /// TerrainGeography.Data keeps, so a chart file cannot carry it.
        /// </summary>
        WorldCutout = 4,
    }
}
