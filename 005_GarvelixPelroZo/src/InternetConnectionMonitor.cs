using System;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Tells whether the device has a way onto the internet, and when that changes. Each platform
    /// supplies its own.
    /// </summary>
    internal abstract class InternetConnectionMonitor
    {
        public abstract bool IsConnectionAvailable { get; }

        public abstract event EventHandler ConnectionAvailabilityChanged;
    }
}
