namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// The state of the serial link to a Skymap handheld.
	/// </summary>
	internal enum SkymapCommunicationState
	{
		Idle,
		Initializing,
		Initialized,
		SendingPacket,
		Disconnected,
		Failed
	}
}
