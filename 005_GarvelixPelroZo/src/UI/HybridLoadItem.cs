/*
 * Describes loadable files from cloud storage or local disk through one shape: modified time,
 * location label and file name. A local item can be linked to a cloud copy through
 * SetHybridDetail, after which its Location reads "Local, Cloud".
 */
using Garvelix.PelroZo.IO;
using System;

namespace Garvelix.PelroZo.UI
{
	abstract class HybridLoadItem
	{
		public abstract DateTime LastModified { get; }
		public abstract string Location { get; }
		public abstract string Filename { get; }
	}

	class ExistingCloudFileItem : HybridLoadItem
	{
		private CloudStorageFile file;

		public ExistingCloudFileItem(CloudStorageFile file) => this.file = file;
		public CloudStorageFile File => file;
		public override DateTime LastModified => file.LastModified;
		public override string Location => "Cloud";
		public override string Filename => file.Name;
	}

	class ExistingLocalFileItem : HybridLoadItem
	{
		private string file;
		private CloudStorageFile cloudFile;

		public ExistingLocalFileItem(string file) => this.file = file;
		public string File => file;
		public CloudStorageFile CloudFile => cloudFile;
		internal void SetHybridDetail(CloudStorageFile cloudFile) => this.cloudFile = cloudFile;
		/// <summary>
		/// Read from disk on each access, so the value follows the file's current state.
		/// </summary>
		public override DateTime LastModified => Garvelix.Aviation.FileSystem.GetLastModifiedUtc(file);
		public override string Location => CloudFile == null ? "Local" : "Local, Cloud";
		public override string Filename => System.IO.Path.GetFileName(file);
	}
}
