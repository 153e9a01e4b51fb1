namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// The order of the airfields in the TAF/METAR briefing list.
	/// </summary>
	public enum TafMetarSortType
	{
		Alphabetical,
		DistanceAlongRoute,
		/// <summary>
		/// The sorter's name for DistanceAlongRoute, which the settings screens set.
		/// </summary>
		Distance = DistanceAlongRoute,
	}
}
