using System;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo.Analysis
{
	/// <summary>
	/// A flight log in the list the flight log screen steps through: a file on this device or one
	/// in cloud storage, with the time its log started.
	/// </summary>
	internal class TrackLogFile
	{
		private TrackLogFile(string path, CloudStorageFlightLogFile cloudFile, DateTime logStartTime)
		{
			Path = path;
			CloudFile = cloudFile;
			LogStartTime = logStartTime;
		}

		/// <summary>
		/// The full path of a local log; null for a cloud log.
		/// </summary>
		public string Path { get; private set; }

		/// <summary>
		/// The cloud log; null for a local log.
		/// </summary>
		public CloudStorageFlightLogFile CloudFile { get; private set; }

		public DateTime LogStartTime { get; private set; }

		public static TrackLogFile FromLocalFile(string path)
		{
			return new TrackLogFile(path, null, LegacyFlightLogDeserialization.GetFlightLogDateFromFilename(path));
		}

		public static TrackLogFile FromCloudFile(CloudStorageFlightLogFile cloudFile)
		{
			return new TrackLogFile(null, cloudFile, cloudFile.LogStartTime);
		}
	}
}
