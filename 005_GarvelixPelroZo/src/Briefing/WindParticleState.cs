namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// The life cycle of a wind particle: it waits, fades in, lives, fades out and dies.
	/// </summary>
	internal enum WindParticleState
	{
		Uninitialized,
		WaitingToAppear,
		Starting,
		Living,
		Dying,
		Dead,
	}
}
