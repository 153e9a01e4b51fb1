/*
 * Lists the external position sources, with None as zero.
 */
namespace Garvelix.PelroZo
{
	public enum ExternalGpsSources
	{
		None = 0,
		Flarm = 1,
		XPlane = 2,
		SkyView = 3,
		Gdl90 = 4,
        PilotAware = 5
	}
}
