using Garvelix.Aviation.Loaders;

namespace Garvelix.Aviation
{
    public interface IDataManagerHost
    {
        /// <summary>
        /// Operations and actions are passed as PelroZoAction values.
        /// </summary>
        void EnqueueOperation(PelroZoAction operation);

        bool RunOnUIThread(PelroZoAction action);

        bool CanLoadData(ChartFileEmbeddedFile file);
    }
}
