namespace Garvelix.Aviation
{
    using System;
    using Garvelix.Aviation.Loaders;

    /// <summary>
    /// Defines the expected interface of a host for data managers.
    /// </summary>
    public interface IDataManagerHost
    {
        /// <summary>
        /// Enqueues an operation.
        /// </summary>
        /// <param name="operation">
        /// The operation.
        /// </param>
        void EnqueueOperation(Action operation);

        /// <summary>
        /// Runs an action on the user interface thread.
        /// </summary>
        bool RunOnUIThread(Action action);

        /// <summary>
        /// Gets whether the given embedded chart file can be loaded.
        /// </summary>
        /// <param name="file">
        /// The embedded file.
        /// </param>
        /// <returns>
        /// True if the data can be loaded.
        /// </returns>
        bool CanLoadData(ChartFileEmbeddedFile file);
    }
}
