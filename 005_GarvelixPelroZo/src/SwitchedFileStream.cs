using System;
using System.IO;
using System.Threading;
using Path = System.IO.Path;
using File = System.IO.File;
namespace Garvelix.PelroZo
{
	/// <summary>
	/// Writes to a temporary file next to the target and moves it into place when disposed, so the
	/// target is only replaced after writing ends.
	/// </summary>
	class SwitchedFileStream : IDisposable
	{
		string eventualPath;
		string temporaryPath;
		Stream stream;

		public SwitchedFileStream(string path)
		{
			eventualPath = path;

			// Each target gets its own temporary name in the same folder, so instances open at once
			// write into separate files.
			temporaryPath = Path.GetDirectoryName(path);
			temporaryPath = Path.Combine(temporaryPath, Path.GetFileName(path) + ".tmp");

			stream = new FileStream(temporaryPath, FileMode.Create, FileAccess.Write);
		}

		public Stream Stream
		{
			get { return stream; }
		}

		public void Dispose()
		{
			stream.Dispose();

			if (File.Exists(eventualPath))
			{
				// Deletion is tried up to three times, 100 ms apart, for when the file is briefly
				// held open; if it still exists, the Move below throws.
				for (int index = 0; index < 3; index++)
				{
					try
					{
						File.Delete(eventualPath);
					}
					catch
					{
						Thread.Sleep(100);
						continue;
					}

					break;
				}
			}

			File.Move(temporaryPath, eventualPath);
		}
	}
}
