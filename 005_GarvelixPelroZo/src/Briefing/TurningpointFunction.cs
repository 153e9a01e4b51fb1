namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// The part a turning point plays in the route, for the pilot log's extra information.
	/// </summary>
	enum TurningpointFunction
	{
		Takeoff,
		Enroute,
		Landing,
	}
}
