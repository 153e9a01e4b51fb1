/*
 * Connection stages; Disconnected is the default zero value and the starting state.
 */
namespace Garvelix.PelroZo.IO.PowerFlarm
{
	internal enum ConnectionStatus
	{
		Disconnected,
		Connecting,
		Authenticating,
		Connected,
	}
}
