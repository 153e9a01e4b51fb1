/*
 * Bit flags for an airway section, stored in one byte.
 */
using System;

namespace Garvelix.Aviation
{
	[Flags]
	public enum AirwaySectionFlags : byte
	{
		None = 0x00,
		ReverseLevels = 0x01,
	}
}
