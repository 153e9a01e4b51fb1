namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Whether a plate's PDF is held in the plate cache, and if so whether it is the current
	/// version. NotCached is the default value.
	/// </summary>
	public enum PlateCacheStatus
	{
		NotCached,
		OldVersionCached,
		CurrentVersionCached,
	}
}
