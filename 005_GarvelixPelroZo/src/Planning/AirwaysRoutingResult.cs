namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// The outcome of routing along airways between two positions.
	/// </summary>
	internal enum AirwaysRoutingResult
	{
		Success,
		FailedToJoin,
		FailedToLeave
	}
}
