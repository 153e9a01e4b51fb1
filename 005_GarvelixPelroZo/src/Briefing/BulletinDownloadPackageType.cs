namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Package type bytes of the bulletin exchange that have a name. GAFOR uses the same byte for
	/// its request and its response, the first one that no other agent takes.
	/// </summary>
	enum BulletinDownloadPackageType : byte
	{
		Gafor = 12,
	}
}
