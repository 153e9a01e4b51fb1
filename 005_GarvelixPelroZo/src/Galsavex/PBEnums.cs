namespace Galsavex
{
	/// <summary>
	/// The type of a transaction request. Only the default is named; other values are carried as
	/// numbers.
	/// </summary>
	public enum PBTransactionRequestType
	{
		TransactionType_Unknown = 0
	}

	/// <summary>
	/// The type of a transaction reply. Only the default is named.
	/// </summary>
	public enum PBTransactionReplyType
	{
		TransactionReplyType_Unknown = 0
	}

	/// <summary>
	/// The type of a flight-plan waypoint. Only the default is named.
	/// </summary>
	public enum PBWptType
	{
		WptType_Unknown = 0
	}

	/// <summary>
	/// The altitude constraint at a flight-plan waypoint. Only the default (no constraint) is named.
	/// </summary>
	public enum PBXingConstraintType
	{
		XingConstraintType_None = 0
	}
}
