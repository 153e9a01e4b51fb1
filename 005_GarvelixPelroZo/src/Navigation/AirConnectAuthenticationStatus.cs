namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Key handshake of a FLARM AirConnect: after connecting, the device's "PASS?" prompt is
    /// awaited, the key is sent and the reply awaited; a drop while waiting means the key was
    /// refused.
    /// </summary>
    enum AirConnectAuthenticationStatus
    {
        None,
        WaitingForPrompt,
        WaitingForResponse,
        AccessDenied
    }
}
