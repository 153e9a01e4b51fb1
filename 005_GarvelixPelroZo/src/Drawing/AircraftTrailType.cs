namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// How the aircraft's track behind it is shown: a line, breadcrumbs (small dots close
	/// together), or turds (dots spaced further apart).
	/// </summary>
	public enum AircraftTrailType
	{
		Line = 0,
		Breadcrumbs = 1,
		Turds = 2,
	}
}
