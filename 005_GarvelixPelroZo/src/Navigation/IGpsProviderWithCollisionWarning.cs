using System;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// A provider that also gives the collision warning of a traffic device (FLARM); the radar
    /// service listens to CollisionWarningChanged.
    /// </summary>
    interface IGpsProviderWithCollisionWarning : IGpsProvider
    {
        event EventHandler CollisionWarningChanged;

        TrafficWarning CollisionWarning { get; }
    }
}
