using System.ComponentModel;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// The paper sizes of printed output. A4 portrait is 0, the size of options never set.
	/// </summary>
	public enum StandardPageSize
	{
		[Description("A4 Portrait")]
		A4Portrait,
		[Description("A4 Landscape")]
		A4Landscape,
		[Description("A5 Portrait")]
		A5Portrait,
	}
}
