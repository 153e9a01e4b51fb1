namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Which roads the chart shows.
	/// </summary>
	public enum RoadSelection
	{
		None,
		MajorOnly,
		All,
	}
}
