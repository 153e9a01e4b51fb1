using System;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Where a composite weather hit test comes from, which decides the colours it reports.
	/// </summary>
	[Flags]
	enum CompositeHitTestFlags
	{
		MainMap = 1,
		VirtualRadar = 2,
	}
}
