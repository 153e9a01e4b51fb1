using System.IO;

namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// Receives a file opened from cloud storage: the chosen name, its bytes as a stream, and the
	/// listed file of that name, or null if none is listed.
	/// </summary>
	internal delegate void OpenFileDelegate(string filename, Stream stream, CloudStorageFile file);

	/// <summary>
	/// Builds the bytes of the document to be saved under the given name.
	/// </summary>
	internal delegate byte[] SaveFileDelegate(string filename);

	/// <summary>
	/// Gives the text a cloud file is listed under, from its file name with extension.
	/// </summary>
	internal delegate string GetDisplayFilename(string filename);
}
