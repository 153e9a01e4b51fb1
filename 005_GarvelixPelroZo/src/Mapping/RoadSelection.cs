namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Which roads the chart shows.
	/// </summary>
	public enum RoadSelection
	{
		None,
		MajorOnly,
		// Controlled-access roads: the motorways and trunk roads that MajorOnly shows.
		Controlled = MajorOnly,
		All,
	}
}
