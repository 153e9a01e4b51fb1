using System;
using System.IO;
using System.Threading;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// A safe, temporary stream. Writes to disk start off in a temporary location, and are only
    /// switched over to the target file on explicit success.
	/// </summary>
	internal class SwitchedFileStream2 : IDisposable
	{
        /// <summary>
        /// Writes go to a temporary file that is moved over the target on Dispose only after
        /// NotifySuccess was called.
        /// </summary>
        private string eventualPath;
        private string temporaryPath;

        private Stream stream;
        private bool success;

        /// <summary>
        /// Initializes a new instance of the SwitchedFileStream class.
        /// </summary>
        public SwitchedFileStream2(string path)
		{
			this.eventualPath = path;
            this.temporaryPath = Path.GetDirectoryName(path);
            // The temporary file is named after the target, so instances writing different
            // targets in one directory at once do not collide.
            this.temporaryPath = Path.Combine(this.temporaryPath, Path.GetFileName(path) + ".tmp");

			// FileMode.Create overwrites any leftover temporary file.
			this.stream = new FileStream(this.temporaryPath, FileMode.Create, FileAccess.Write);
		}

        /// <summary>
        /// Gets the underlying write stream.
        /// </summary>
		public Stream Stream
        {
            get { return this.stream; }
        }

        /// <summary>
        /// Call this to tell the stream to engage.
        /// </summary>
        public void NotifySuccess()
        {
            this.success = true;
        }

        #region IDisposable Members

        /// <summary>
        /// Implements the IDisposable pattern to let us ensure that our stream is disposed.
        /// </summary>
		public void Dispose()
		{
            // The stream must be closed before the file can be moved.
            this.stream.Dispose();

			if (this.success)
			{
                if (File.Exists(this.eventualPath))
                {
                    // Tries the delete up to three times, 100 ms apart, to ride out brief locks on
                    // the target; if all attempts fail, File.Move below throws because the target
                    // still exists.
                    for (int n = 0; n < 3; n++)
                    {
                        try
                        {
                            File.Delete(this.eventualPath);
                        }
                        catch
                        {
                            Thread.Sleep(100);
                            continue;
                        }
                        break;
                    }
                }
				// Without success the temporary file is left in place and the target is untouched.
				File.Move(this.temporaryPath, this.eventualPath);
			}
		}

        #endregion
    }
}
