namespace Garvelix.Aviation
{
	public enum UnitFormatDecimals
	{
		/// <summary>
		/// Auto leaves the number of decimals to the formatter.
		/// </summary>
		Auto,

		/// <summary>
		/// Units are never shown with any decimals.
		/// </summary>
		None,
		
		/// <summary>
		/// Units are always shown with one decimal place.
		/// </summary>
		One,
	}
}
