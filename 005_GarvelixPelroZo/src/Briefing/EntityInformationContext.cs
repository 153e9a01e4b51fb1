namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Where the details of an entity were opened from, which decides the actions offered.
	/// </summary>
	enum EntityInformationContext
	{
		WhatsHereScreenMainMap,
		WhatsHereScreenVirtualRadar,
		WhatsHereAerialPhotography,
		NotamBriefing,
		InFlightFind,
	}
}
