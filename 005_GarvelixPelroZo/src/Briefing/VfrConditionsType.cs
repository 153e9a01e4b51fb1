namespace Garvelix.PelroZo
{
	/// <summary>
	/// The flying-conditions grade of a report, layer or value against the pilot's weather
	/// minima. The names are used as CSS class suffixes ("conditionsGood") in the HTML output.
	/// </summary>
	public enum VfrConditionsType
	{
		Unknown,
		Good,
		Marginal,
		Bad,
	}
}
