using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Interface implemented by any object that can provide a service for penetration calculations.
    /// </summary>
    public interface IPenetrationDataSupply
    {
        /// <summary>
        /// Runs the given action through the supplier, which chooses where it executes.
        /// </summary>
        void Invoke(SkyDemonAction method);
        /// <summary>
        /// Called once the penetration calculation produces its results.
        /// </summary>
        void SignalCalculationComplete(PenetrationCalculationResults results);
        TerrainElevationProvider TerrainElevation { get; }
        WarningThresholdOptions ThresholdOptions { get; }
    }
}
