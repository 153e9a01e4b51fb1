/*
 * Reports which data setup step is running, or Ready when none is.
 */
namespace Garvelix.PelroZo.Setup
{
    internal enum DataSetupStatus
    {
        Ready,
        GettingChartAvailability,
        GettingTerrainAvailability,
        DownloadingChart,
        DownloadingTerrain,
        DownloadingWorld
    }
}
