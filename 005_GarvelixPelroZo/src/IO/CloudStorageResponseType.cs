namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// The outcome of a cloud storage request: OK, the server's error header
	/// (X-SkyDemon-CloudStorageError) or HTTP status mapped to a kind, or no usable connection.
	/// </summary>
	internal enum CloudStorageResponseType
	{
		OK,
		IOError,
		FilenameMalformedError,
		FileSizeError,
		NotFoundError,
		TimestampMismatch,
		CloudNotAvailable,
		ConnectionOrSubscriptionError
	}
}
