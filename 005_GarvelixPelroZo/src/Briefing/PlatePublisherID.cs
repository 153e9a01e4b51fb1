namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// The plate publishers that the AIP lists name: a country's civil AIP (1), its military AIP
	/// (12) and its VFR AIP (13).
	/// </summary>
	enum PlatePublisherID
	{
		UKCivilianAIP = 1,
		UKMilitaryAIP = 12,
		VFRAIP = 13,
	}
}
