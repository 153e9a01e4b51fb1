using System.ComponentModel;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Whether plates are downloaded when opened, or fetched ahead for the route's airfields.
	/// </summary>
	public enum PlateDownloadStrategy
	{
		[Description("On Demand")]
		OnDemand,
		[Description("Automatic")]
		Automatic,
	}
}
