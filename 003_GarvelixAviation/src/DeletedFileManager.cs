using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Garvelix.Aviation
{
	public struct DeletedFileEntry
	{
		public string Filename;
		public DateTime Deleted;

		public DeletedFileEntry(string filename, DateTime deleted)
		{
			Filename = filename;
			Deleted = deleted;
		}
	}

	/// <summary>
	/// Keeps a hidden ".deletedfiles" list per folder with one line per entry, "name:filetime",
	/// where filetime is a UTC Windows file time in invariant digits.
	/// </summary>
	public static class DeletedFileManager
	{
		/// <summary>
		/// One lock covers every folder, so reads and rewrites of any list are serialized within
		/// the process.
		/// </summary>
		private static readonly object sync = new object();

		public static IEnumerable<DeletedFileEntry> GetDeletedFiles(string directory, string searchPattern)
		{
			if (!Directory.Exists(directory))
				yield break;

			// The pattern is treated as an extension: "txt" becomes ^.*\.txt$ and matches "a.TXT"
			// with case ignored. Only dots are escaped, so other regex characters in the pattern
			// keep their regex meaning.
			string regex = "^.*\\." + searchPattern.Replace(".", @"\.") + "$";

			IEnumerable<DeletedFileEntry> deletedFiles = GetDeletedFiles(directory);
			foreach (DeletedFileEntry deleted in deletedFiles)
			{
				if (Regex.IsMatch(deleted.Filename, regex, RegexOptions.IgnoreCase))
					yield return deleted;
			}
		}

		/// <summary>
		/// Return a list of the deleted files in the given folder
		/// </summary>
		/// <param name="directory">
		/// The directory to get deleted file information for.
		/// </param>
		/// <returns>
		/// A list of deleted files, if any.
		/// </returns>
		/// <remarks>
		/// This is a file/directory named ".deletedfiles" in the specified directory.
		/// If the file doesn't exist, or can't be read, the methods returns an empty
		/// array.
		/// </remarks>
		public static IEnumerable<DeletedFileEntry> GetDeletedFiles(string directory)
		{
			lock (sync)
			{
				if (!Directory.Exists(directory))
					return new DeletedFileEntry[] { };

				string delFileList = Path.Combine(directory, ".deletedfiles");
				try
				{
					if (!FileSystem.FileExists(delFileList))
						return new DeletedFileEntry[] { };
				}
				catch
				{
					return new DeletedFileEntry[] { };
				}

				List<DeletedFileEntry> sFileNames = new List<DeletedFileEntry>();
				using (StreamReader slReader = new StreamReader(delFileList, Encoding.UTF8))
				{
					// A line with no colon makes IndexOf return -1, and Substring then throws.
					// Only lines whose time fails to parse are skipped.
					while (slReader.Peek() != -1)
					{
						string line = slReader.ReadLine();
						int colonPos = line.IndexOf(':');
						var filename = line.Substring(0, colonPos);
						long fileTime;
						// Splitting at the first colon means the name part can't contain a colon.
						if (!long.TryParse(line.Substring(colonPos + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out fileTime))
							continue;

						var deletedTime = DateTime.FromFileTimeUtc(fileTime);
						sFileNames.Add(new DeletedFileEntry(filename, deletedTime));
					}
				}

				return sFileNames;
			}
		}

		/// <summary>
		/// Sets the list of deleted files on the given file to the given list
		/// </summary>
		/// <param name="directory">
		/// The directory containing the deleted file information.
		/// </param>
		/// <param name="entries">
		/// The list of new entries.
		/// </param>
		/// <remarks>
		/// This implementation also adds the hidden attribute to the file
		/// </remarks>
		public static void SetDeletedFiles(string directory, IEnumerable<DeletedFileEntry> entries)
		{
			lock (sync)
			{
				// The list is written to a temporary file first, so a failed write leaves the
				// existing list in place.
				string tempFile = Path.Combine(directory, ".deletedfiles.new");
				try
				{
					using (StreamWriter slWriter = new StreamWriter(tempFile, false, Encoding.UTF8))
					{
						foreach (var entry in entries)
							slWriter.WriteLine(entry.Filename + ":" + entry.Deleted.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture));
					}
				}
				catch
				{
					FileSystem.TryDeleteFile(tempFile);
					return;
				}

				try
				{
					// If the hidden attribute can't be set, the new list is abandoned and the
					// temporary file is left on disk.
					File.SetAttributes(tempFile, File.GetAttributes(tempFile) | FileAttributes.Hidden);
				}
				catch
				{
					return;
				}

				string deletedFiles = Path.Combine(directory, ".deletedfiles");
				try
				{
					// File.Move would fail if the target exists, so the old list is deleted first.
					// If the move then fails, the folder has no list until the next successful
					// write.
					File.Delete(deletedFiles);
					File.Move(tempFile, deletedFiles);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Records that an entry has been deleted entry
		/// </summary>
		/// <param name="file">
		/// The filename to record the delete of.
		/// </param>
		/// <param name="deletedTimestamp">
		/// The timestamp to record the file has been deleted at.
		/// </param>
		public static void SetDeletedInformation(string file, DateTime deletedTimestamp)
		{
			string directory = Path.GetDirectoryName(file);
			string filename = Path.GetFileName(file);

			lock (sync)
			{
				var files = new List<DeletedFileEntry>(GetDeletedFiles(directory));
				bool found = false;
				// Names are compared case-insensitively, and every matching entry is overwritten with
				// the new name and time, so duplicates are updated rather than merged.
				for (int i = files.Count - 1; i >= 0; i--)
				{
					if (StringComparer.InvariantCultureIgnoreCase.Compare(files[i].Filename, filename) == 0)
					{
						files[i] = new DeletedFileEntry(filename, deletedTimestamp);
						found = true;
					}
				}
				if (!found)
					files.Add(new DeletedFileEntry(filename, deletedTimestamp));
				SetDeletedFiles(directory, files);
			}
		}

		/// <summary>
		/// Removes the record of a file having been deleted
		/// </summary>
		/// <param name="file">
		/// The filename to remove the deep delete time for.
		/// </param>
		public static void RemoveDeletedInformation(string file)
		{
			string directory = Path.GetDirectoryName(file);
			string filename = Path.GetFileName(file);

			lock (sync)
			{
				var files = new List<DeletedFileEntry>(GetDeletedFiles(directory));
				bool found = false;
				for (int i = files.Count - 1; i >= 0; i--)
				{
					if (StringComparer.InvariantCultureIgnoreCase.Compare(files[i].Filename, filename) == 0)
					{
						files.RemoveAt(i);
						found = true;
					}
				}
				// The list is only rewritten when something was removed, which avoids creating a file
				// in folders that have none.
				if (found)
					SetDeletedFiles(directory, files);
			}
		}
	}
}
