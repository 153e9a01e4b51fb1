namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Why a device has no position to give: no fix yet, no connection to the device, or no
    /// connection after one had been made, when the internal GPS can be offered as a backup.
    /// </summary>
    enum NoLocationStatus
    {
        NoFix,
        NoDevice,
        NoDeviceOfferBackup
    }
}
