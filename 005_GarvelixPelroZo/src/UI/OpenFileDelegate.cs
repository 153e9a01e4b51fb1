using System.IO;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Receives the contents of the file chosen in an open screen, with the file's name.
	/// </summary>
	internal delegate void OpenFileDelegate(object sender, Stream stream, string filename);
}
