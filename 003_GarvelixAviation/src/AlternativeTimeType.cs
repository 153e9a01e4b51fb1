namespace Garvelix.Aviation
{
	/// <summary>
	/// Represents the type of alternative time.
	/// </summary>
	public enum AlternativeTimeType
	{
		/// <summary>
		/// Represents an earliest starting time.
		/// </summary>
		Earliest,

		/// <summary>
		/// Represents the latest ending time.
		/// </summary>
		Latest,
	}
}
