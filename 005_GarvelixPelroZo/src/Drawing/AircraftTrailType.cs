namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// How the aircraft's track behind it is shown: a line, or breadcrumbs (dots spaced along
	/// it); Turds is another name for Breadcrumbs.
	/// </summary>
	public enum AircraftTrailType
	{
		Line = 0,
		Breadcrumbs = 1,
		Turds = 1,
	}
}
