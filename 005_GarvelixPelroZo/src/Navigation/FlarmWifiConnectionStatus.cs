/*
 * Lists the stages a connection can be in, from disconnected through prompt and authentication to
 * connected or reconnecting.
 */
namespace Garvelix.PelroZo.Navigation
{
    enum FlarmWifiConnectionStatus
    {
        Disconnected,
        ConnectingInitial,
        WaitingForPrompt,
        Authenticating,
        Connected,
        Reconnecting
    }
}
