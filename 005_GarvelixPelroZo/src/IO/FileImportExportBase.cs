using System;
using System.IO;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// A route file format that DocumentManagement picks by file extension. A format that only
	/// exports (or only imports) says so through CanImport (or CanExport) and leaves the other
	/// method to this base, which refuses it.
	/// </summary>
	internal abstract class FileImportExportBase
	{
		/// <summary>
		/// The file extensions of the format, without the leading period; the first names the
		/// format in the file dialog.
		/// </summary>
		public abstract string[] Extensions { get; }

		public abstract string Name { get; }

		public virtual bool CanExport
		{
			get { return true; }
		}

		public virtual bool CanImport
		{
			get { return true; }
		}

		public virtual void ExportTo(string filename, Stream stream, Journey journey, DataManager dataManager, string creator)
		{
			throw new NotSupportedException(Name + " files cannot be exported.");
		}

		/// <summary>
		/// Adds the route in the stream to the journey, which the caller has emptied. Warnings is
		/// null, or a text to show the user when the route loaded with changes.
		/// </summary>
		public virtual void ImportFrom(string filename, Stream stream, Journey journey, DataManager dataManager, out string warnings)
		{
			throw new NotSupportedException(Name + " files cannot be imported.");
		}
	}
}
