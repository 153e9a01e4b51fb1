/*
 * Lists the kinds of custom device, with zero meaning none.
 */
namespace Garvelix.PelroZo
{
	public enum CustomDeviceType
	{
		None = 0,
		NmeaSource = 1,
		Radio = 2,
		Autopilot = 3,
	}
}
