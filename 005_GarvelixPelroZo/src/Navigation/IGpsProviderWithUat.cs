using System;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// A provider that also receives UAT (978 MHz) data, such as a GDL90 receiver; it tells when
    /// its last UAT packet arrived.
    /// </summary>
    interface IGpsProviderWithUat : IGpsProvider
    {
        event EventHandler LastUatPacketReceivedChanged;

        DateTime LastUatPacketReceived { get; }
    }
}
