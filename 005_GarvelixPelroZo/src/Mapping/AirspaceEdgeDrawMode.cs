namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// How an airspace's edge is drawn when neighbouring airspaces are joined into one shape.
	/// </summary>
	internal enum AirspaceEdgeDrawMode
	{
		DrawNonAggregatedEdges,
		WillBeAggregated,
		IsBeingAggregated,
	}
}
