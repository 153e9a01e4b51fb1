using System;
using System.IO;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Provides file system helper functions.
	/// </summary>
	public static class FileSystem
	{

		/// <summary>
		/// Returns a file name made up of the valid filename characters contained
		/// in the supplied string.
		/// </summary>
		/// <param name="proposedFilename">
		/// The string that contains the proposed file name.
		/// </param>
		/// <returns>
		/// A filename comprised of the valid characters in the proposed filename
		/// supplied.
		/// </returns>
		public static string GetValidFilename(string proposedFilename)
		{
			// Characters are dropped, not replaced, so "a/b:c" becomes "abc"; an input made only
			// of invalid characters yields an empty string.
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			for (int i = 0; i < proposedFilename.Length; i++)
			{
				// The explicit list is checked on top of Path.GetInvalidFileNameChars because that
				// set differs by platform, and these characters must be removed everywhere so
				// names stay portable.
				if (proposedFilename[i] != '/' &&
					 proposedFilename[i] != '\\' &&
					 proposedFilename[i] != ':' &&
					 proposedFilename[i] != '*' &&
					 proposedFilename[i] != '?' &&
					 proposedFilename[i] != '\"' &&
					 proposedFilename[i] != '<' &&
					 proposedFilename[i] != '>' &&
					 proposedFilename[i] != '|' &&
					 proposedFilename[i] != '\t' &&
					 proposedFilename[i] != '\r' &&
					 proposedFilename[i] != '\n' &&
					 Array.IndexOf(Path.GetInvalidFileNameChars(), proposedFilename[i]) == -1)
					result.Append(proposedFilename[i]);
			}
			return result.ToString();
		}

		/// <summary>
		/// Returns the last modified date for the specified file.
		/// </summary>
		/// <param name="file">
		/// The file whose last modified date is retrived.
		/// </param>
		/// <returns>
		/// The last modified date of the file.
		/// </returns>
		/// <remarks>
		/// Last modified dates are stored in UTC format.
		/// </remarks>
		public static DateTime GetLastModifiedUtc(String file)
		{
			// This never reads File.GetLastWriteTimeUtc directly; the folder manager returns a
			// stored override when one exists and falls back to the file system time otherwise.
			return AndroidLastModifiedManager.Instance.GetLastModified(file);
		}

		/// <summary>
		/// Sets the last modified date for the specified file.
		/// </summary>
		/// <param name="file">
		/// The file whose last modified date is to be set.
		/// </param>
		/// <param name="value">
		/// The new last modified date
		/// </param>
		/// <remarks>
		/// The date must be specified in UTC as that is how last modified dates
		/// are stored.
		/// </remarks>
		public static void SetLastModifiedUtc(String file, DateTime value)
		{
			// When the platform refuses to set the write time, the value is kept as an override in
			// the folder's data file so that GetLastModifiedUtc still returns it.
			try
			{
				File.SetLastWriteTimeUtc(file, value);
			}
			catch (IOException)
			{
				AndroidLastModifiedManager.Instance.SetLastModified(file, value);
			}
			catch (UnauthorizedAccessException)
			{
				AndroidLastModifiedManager.Instance.SetLastModified(file, value);
			}
		}

		/// <summary>
		/// Writes the specified contents to a file
		/// </summary>
		/// <param name="file">
		/// The file to write to.
		/// </param>
		/// <param name="contents">
		/// The contents to write to the file.
		/// </param>
		public static void WriteFileContents(String file, byte[] contents)
		{
			// Going through OpenWriteStream clears any stored modification override, so the new
			// contents report their real write time.
			using (Stream stream = OpenWriteStream(file))
			{
				stream.Write(contents, 0, contents.Length);
			}
		}

		/// <summary>
		/// Returns the length of the file, in bytes.
		/// </summary>
		/// <param name="file">
		/// The file to determine the size of.
		/// </param>
		/// <returns>
		/// The length of the file, in bytes.
		/// </returns>
		public static long GetFileSize(String file)
		{
			return new FileInfo(file).Length;
		}

		/// <summary>
		/// Opens a stream that can be used to read contents from the file.
		/// </summary>
		/// <param name="file">
		/// The full path to the file to read.
		/// </param>
		/// <returns>
		/// A stream that can be used to read from the file.
		/// </returns>
		/// <remarks>
		/// If the file does not exist null is returned.
		/// </remarks>
		public static System.IO.Stream OpenReadStream(String file)
		{
			// A missing file gives null rather than an exception, so callers must check the result
			// before use.
			if (System.IO.File.Exists(file))
				return new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
			else
				return null;
		}

		/// <summary>
		/// Opens a stream that can be used to write to the file.
		/// </summary>
		/// <param name="file">
		/// The file to open a write stream for.
		/// </param>
		/// <returns>
		/// The a stream that can be used to write the file. 
		/// </returns>
		/// <remarks>
		/// The file will be truncated if it exists when this function is
		/// called. It will be created if it does not already exist, however
		/// the folder containing the file will not be.
		/// </remarks>
		public static System.IO.Stream OpenWriteStream(String file)
		{
			// The override is cleared before the file is truncated; otherwise a rewritten file
			// would keep reporting the earlier stored time.
			AndroidLastModifiedManager.Instance.RemoveLastModifiedInformation(file);
			return new System.IO.FileStream(file, System.IO.FileMode.Create, System.IO.FileAccess.Write);
		}

		/// <summary>
		/// Returns a list of all files in the specified folder with the specified
		/// extension.
		/// </summary>
		/// <param name="path">
		/// The path of the folder to enumerate.
		/// </param>
		/// <param name="pattern">
		/// The search pattern.
		/// </param>
		/// <returns>
		/// A list of files that match the specified extension.
		/// </returns>
		public static String[] GetFiles(String path, String pattern)
		{
			// Any failure, including a malformed pattern or a denied folder, gives an empty array,
			// just as a missing folder does.
			try
			{
				if (Directory.Exists(path))
					return Directory.GetFiles(path, pattern);
			}
			catch
			{
			}
			return new string[0];
		}

		/// <summary>
		/// Returns an array of the paths of the folders contained in the
		/// specified folder.
		/// </summary>
		/// <param name="path">
		/// The path of the folder to retrieve the subfolders for.
		/// </param>
		/// <returns>
		/// An array of subfolders.
		/// </returns>
		public static String[] GetDirectories(String path)
		{
			// Failures are swallowed in the same way as in GetFiles and give an empty array.
			try
			{
				if (Directory.Exists(path))
					return Directory.GetDirectories(path);
			}
			catch
			{
			}
			return new string[0];
		}

		/// <summary>
		/// Renames the given file.
		/// </summary>
		/// <param name="oldFile">
		/// The old file.
		/// </param>
		/// <param name="newFile">
		/// The new file.
		/// </param>
		public static void MoveFile(String oldFile, String newFile)
		{
			File.Move(oldFile, newFile);
		}

		/// <summary>
		/// Returns whether the specified file exists.
		/// </summary>
		/// <param name="file">
		/// The file to query for existence.
		/// </param>
		/// <returns>
		/// True if the specified file exists, false otherwise.
		/// </returns>
		public static Boolean FileExists(String file)
		{
			return System.IO.File.Exists(file);
		}

		/// <summary>
		/// Attempts to delete the file, reporting on the success.
		/// </summary>
		/// <param name="file">
		/// The file to delete
		/// </param>
		/// <returns>
		/// True if the file was deleted, false otherwise.
		/// </returns>
		/// <remarks>
		/// No exceptions are thrown if the deletion fails.
		/// </remarks>
		public static Boolean TryDeleteFile(String file)
		{
			try
			{
				// Any exception from the delete or from clearing the override counts as failure.
				DeleteFile(file);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Deletes the specified file.
		/// </summary>
		/// <param name="file">
		/// The file to delete.
		/// </param>
		public static void DeleteFile(String file)
		{
			// The override is cleared only after File.Delete succeeds; if the delete throws, the
			// stored time stays.
			File.Delete(file);
			AndroidLastModifiedManager.Instance.RemoveLastModifiedInformation(file);
		}

		/// <summary>
		/// Returns whether the specified directory exists.
		/// </summary>
		/// <param name="directory">
		/// The directory to query for existence.
		/// </param>
		/// <returns>
		/// True if the specified directory exists, false otherwise.
		/// </returns>
		public static bool DirectoryExists(string directory)
		{
			return Directory.Exists(directory);
		}

		public static void CreateDirectory(string directory)
		{
			Directory.CreateDirectory(directory);
		}

	}
}
