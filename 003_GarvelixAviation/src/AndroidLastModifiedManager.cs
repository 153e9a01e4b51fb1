using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Android does not support the setting of file modifed dates.
	/// To work around this the Android version of this class
	/// persists updated last modification times to a file.
	/// </summary>
	internal class AndroidLastModifiedManager
	{
		/// <summary>
		/// The singleton instance of the manager.
		/// </summary>
		public static readonly AndroidLastModifiedManager Instance = new AndroidLastModifiedManager();

		/// <summary>
		/// Managers for each directory.
		/// </summary>
		Dictionary<String, FolderLastModifiedManager> folderManagers;

		/// <summary>
		/// Initializes a new instance of the Garvelix.Aviation.AndroidLastModifiedManager class.
		/// </summary>
		private AndroidLastModifiedManager()
		{
			folderManagers = new Dictionary<String, FolderLastModifiedManager>();
		}

		/// <summary>
		/// Removes the last modified override for the specified file.
		/// </summary>
		/// <param name="file">
		/// The file to remove the override for.
		/// </param>
		public void RemoveLastModifiedInformation(String file)
		{
			// Path.GetDirectoryName is used as the dictionary key as-is, so different spellings of
			// the same folder get separate managers.
			var man = GetOrCreateFolderManager(Path.GetDirectoryName(file));
			man.RemoveLastModifiedInformation(Path.GetFileName(file));
		}

		/// <summary>
		/// Sets the last modified date for the specified file.
		/// </summary>
		/// <param name="file">
		/// The file to set the last modified date for.
		/// </param>
		/// <param name="value">
		/// The last modified date, in UTC format.
		/// </param>
		public void SetLastModified(String file, DateTime value)
		{
			var man = GetOrCreateFolderManager(Path.GetDirectoryName(file));
			man.SetLastModifiedEntry(Path.GetFileName(file), value);
		}

		/// <summary>
		/// Gets the last modified date for the specified file.
		/// </summary>
		/// <param name="file">
		/// The file to retrieve the last modified date for.
		/// </param>
		/// <returns>
		/// The last modified date of the file, in UTC format.
		/// </returns>
		/// <remarks>
		/// If manual last modified dates are not being used, the value if obtained
		/// through the equivalent of File.GetLastWriteTimeUtc.
		/// </remarks>
		public DateTime GetLastModified(String file)
		{
			var man = GetOrCreateFolderManager(Path.GetDirectoryName(file));
			return man.GetLastModifiedEntry(Path.GetFileName(file));
		}

		/// <summary>
		/// Returns a FolderLastModifiedManager for the specified directory, 
		/// creating it if necessary.
		/// </summary>
		/// <param name="directory">
		/// The directory to retrieve or create a FolderLastModifiedManager for.
		/// </param>
		/// <returns>
		/// A FolderLastModifiedManager for the directory. 
		/// </returns>
		private FolderLastModifiedManager GetOrCreateFolderManager(String directory)
		{
			lock (sync)
			{
				FolderLastModifiedManager man;
				// A manager is created once per directory string and kept for the life of the
				// process.
				if (!folderManagers.TryGetValue(directory, out man))
				{
					man = new FolderLastModifiedManager(directory);
					folderManagers[directory] = man;
				}
				return man;
			}
		}

		private static object sync = new object();
	}

	/// <summary>
	/// Represents the last modified information stored in a folder
	/// </summary>
	internal class FolderLastModifiedManager
	{
		/// <summary>
		/// The directory.
		/// </summary>
		string directory;

		/// <summary>
		/// The last modified entries in the directory.
		/// </summary>
		Dictionary<String, DateTime> entries;

		/// <summary>
		/// A per-folder lock lets different folders load and save independently.
		/// </summary>
		object sync = new object();

		public FolderLastModifiedManager(String directory)
		{
			this.directory = directory;
		}

		public DateTime GetLastModifiedEntry(string file)
		{
			lock (sync)
			{
				DeserializeIfNecessary();

				DateTime value;
				// Lookups use the dictionary's default case-sensitive comparison, unlike the
				// deleted-file list.
				if (entries.TryGetValue(file, out value))
					return value;

				// With no override, the real write time is returned; for a missing file this is
				// the file system's placeholder time, not an exception.
				return File.GetLastWriteTimeUtc(Path.Combine(directory, file));
			}
		}

		public void SetLastModifiedEntry(string file, DateTime value)
		{
			lock (sync)
			{
				DeserializeIfNecessary();

				entries[file] = value;

				Serialize();
			}
		}

		string DataFile
		{
			get { return Path.Combine(directory, "android.lastmodified"); }
		}

		void DeserializeIfNecessary()
		{
			// The data file is read once, on first use; changes made to it later by anything other
			// than this manager are not seen.
			if (entries != null)
				return;

			entries = new Dictionary<string, DateTime>();

			// A corrupt line stops loading at that point, keeping the entries read so far; the
			// rest are lost the next time the file is saved.
			try
			{
				if (File.Exists(DataFile))
				{
					using (StreamReader rd = new StreamReader(DataFile, System.Text.Encoding.UTF8))
					{
						while (rd.Peek() != -1)
						{
							var line = rd.ReadLine();
							var colon = line.IndexOf(':');
							var file = line.Substring(0, colon);
							var value = DateTime.FromFileTimeUtc(long.Parse(line.Substring(colon + 1), CultureInfo.InvariantCulture));
							entries[file] = value;
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// The whole file is rewritten on every change; write failures are ignored, so an override
		/// may exist only in memory.
		/// </summary>
		void Serialize()
		{
			try
			{
				using (StreamWriter slWriter = new StreamWriter(DataFile, false, Encoding.UTF8))
				{
					foreach (KeyValuePair<String, DateTime> entry in entries)
						slWriter.WriteLine(entry.Key + ":" + entry.Value.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture));
				}
			}
			catch
			{
			}
		}

		public void RemoveLastModifiedInformation(string file)
		{
			lock (sync)
			{
				DeserializeIfNecessary();
				// The file is rewritten only when an entry was actually removed.
				if (entries.ContainsKey(file))
				{
					entries.Remove(file);
					Serialize();
				}
			}
		}
	}
}
