using System;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Which ways of lying inside another airspace along the route make a radio service
	/// redundant in the pilot log: starting with it, lying within it en route, or finishing
	/// with it.
	/// </summary>
	[Flags]
	enum PassingOverlapType
	{
		None = 0,
		StartsInside = 1,
		Enroute = 2,
		FinishedInside = 4,
		All = StartsInside | Enroute | FinishedInside,
	}
}
