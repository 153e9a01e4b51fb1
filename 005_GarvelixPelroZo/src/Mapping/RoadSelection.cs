namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Which roads the chart shows.
	/// </summary>
	internal enum RoadSelection
	{
		None,
		MajorOnly,
		All,
	}
}
