namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// The cloud storage area a job works in: the user's own files (Cloud/User) or the shared
	/// public ones (Cloud/Public).
	/// </summary>
	internal enum CloudStorageRoot
	{
		User,
		Public
	}
}
