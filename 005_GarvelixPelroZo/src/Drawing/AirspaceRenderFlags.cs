namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// How an airspace is being drawn: faded (weekend airspace in the weekend view, say), and whether
	/// the map is at en-route scale (1:500,000) or larger.
	/// </summary>
	[System.Flags]
	internal enum AirspaceRenderFlags
	{
		None = 0,
		DrawFaded = 1,
		EnrouteScaleOrLarger = 2,
	}
}
