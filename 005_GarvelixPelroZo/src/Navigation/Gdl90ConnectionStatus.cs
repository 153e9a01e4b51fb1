/*
 * Enumerates three connection states for a GDL90 device link.
 */
namespace Garvelix.PelroZo.Navigation
{
    enum Gdl90ConnectionStatus
    {
        /// <summary>
        /// Value zero, so it is the enum's default.
        /// </summary>
        AwaitingDeviceConnection,
        ConnectionHealthy,
        ConnectionUnhealthy,
    }
}
