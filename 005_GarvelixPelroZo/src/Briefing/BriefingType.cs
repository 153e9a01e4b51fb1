namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// The kind of NOTAM briefing: along the route, or within a circle around a centre.
	/// </summary>
	public enum BriefingType
	{
		NarrowRoute,
		AreaBrief,
	}
}
