/*
 * Collects written bytes in a temporary file, then moves them to a destination and unpacks them on
 * the way for two file types. The constructor creates the temp file and keeps its write stream
 * open until Move or Delete closes it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.IO.Compression;
using Garvelix.Aviation.Managers;
namespace Garvelix.PelroZo.Setup
{
	internal class TemporaryFile
	{
		private String file;
		private String destinationPath;
		private String destinationFilename;
		private Stream stream;
		public TemporaryFile(String file, String destinationPath, String destinationFilename)
		{
			this.file = file;
			this.destinationPath = destinationPath;
			this.destinationFilename = destinationFilename;
			this.stream = new FileStream(file, FileMode.Create, FileAccess.Write);
		}
		public void Write(Byte[] buffer, Int32 offset, Int32 length)
		{
			this.stream.Write(buffer, offset, length);
		}
		public void Move()
		{
			if(this.stream != null)
			{
				this.stream.Close();
				this.stream = null;
			}
			String destinationFilename = Path.Combine(this.destinationPath, this.destinationFilename);
			// The extension test is case-sensitive; a .DEM target is gunzipped from the temp file
			// in 16 KB chunks.
			if(Path.GetExtension(destinationFilename) == ".DEM")
			{
				using(Stream inputStream = new FileStream(this.file, FileMode.Open, FileAccess.Read))
				{
					using(Stream outputStream = new FileStream(destinationFilename, FileMode.Create, FileAccess.Write))
					{
						using(GZipStream gzip = new GZipStream(inputStream, CompressionMode.Decompress))
						{
							Byte[] buffer = new Byte[1024*16];
							while(true)
							{
								Int32 bytesRead = gzip.Read(buffer, 0, buffer.Length);
								if(bytesRead == 0)
								{
									break;
								}
								outputStream.Write(buffer, 0, bytesRead);
							}
						}
					}
				}
				Delete();
				return;
			}
			else if(Path.GetExtension(destinationFilename) == Srtm3Dem.EXTENSION)
			{
				using(ZipStorer zip = ZipStorer.Open(this.file, FileAccess.Read))
				{
					List<ZipStorer.ZipFileEntry> entries = zip.ReadCentralDir();
					// The archive must hold exactly one entry named like the destination file;
					// otherwise InvalidOperationException is thrown and the temp file stays.
					if(entries.Count != 1 || entries[0].FilenameInZip != this.destinationFilename)
					{
						throw new InvalidOperationException();
					}
					zip.ExtractFile(entries[0], destinationFilename);
				}
				Delete();
				return;
			}
			// Any existing destination is removed first because File.Move does not overwrite.
			if(File.Exists(destinationFilename))
			{
				File.Delete(destinationFilename);
			}
			File.Move(this.file, destinationFilename);
		}
		public void Delete()
		{
			if(this.stream != null)
			{
				this.stream.Close();
				this.stream = null;
			}
			// Delete errors are swallowed, so a missing or locked temp file is left in place
			// without failing.
			try
			{
				File.Delete(this.file);
			}
			catch
			{}
		}
	}
}
