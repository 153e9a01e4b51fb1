namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// When an airspace's fill is drawn.
	/// </summary>
	internal enum AirspaceFillRule
	{
		NeverFill,
		FillAtGroundLevel,
		AlwaysFill,
	}
}
