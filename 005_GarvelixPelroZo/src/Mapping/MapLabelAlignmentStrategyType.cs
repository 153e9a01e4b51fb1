namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// How a map label is placed against the feature it names.
	/// </summary>
	internal enum MapLabelAlignmentStrategyType
	{
		Point,
		Circle,
		Polyline,
		PolygonCentre,
		PolygonEdge,
		RectangleUp,
		RectangleDown,
		RectangleVRAirspace,
		UnderLineSegment,
		Finished,
	}
}
