namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// Files with this extension (".aircraft", ".waypoints.gpx") are synced between cloud storage
	/// and this local directory.
	/// </summary>
	internal class ExtensionLocalDirectoryMapping
	{
		public ExtensionLocalDirectoryMapping(string extension, string localDirectory)
		{
			Extension = extension;
			LocalDirectory = localDirectory;
		}

		public string Extension { get; private set; }

		public string LocalDirectory { get; private set; }
	}
}
