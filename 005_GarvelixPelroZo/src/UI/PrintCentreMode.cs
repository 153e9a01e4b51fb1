namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// What the print centre prints: a single chosen item, the pre-flight briefing pack or the
	/// after-flight debriefing pack.
	/// </summary>
	internal enum PrintCentreMode
	{
		AdHoc,
		BriefingPack,
		DebriefingPack
	}
}
