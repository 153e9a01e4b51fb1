/*
 * Represents one forecast valid time and duration together with its files. GetFile caches name
 * lookups. Serialize and Deserialize store only the time and duration, not the file list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Garvelix.Aviation.Weather.Forecasts
{
	public class ModelEpoch
	{
		DateTime validTime;
		TimeSpan validDuration;

		List<ModelEpochFile> files;

		Dictionary<string, ModelEpochFile> filesByName;

		public ModelEpoch(DateTime validTime, TimeSpan validDuration)
		{
			this.validTime = validTime;
			this.validDuration = validDuration;

			files = new List<ModelEpochFile>();
			filesByName = new Dictionary<string, ModelEpochFile>(StringComparer.InvariantCultureIgnoreCase);
		}

		public ModelEpochFile GetFile(string filename)
		{
			ModelEpochFile result;
			if (filesByName.TryGetValue(filename, out result))
				return result;

			// On a cache miss, the lookup falls back to an exact, case-sensitive match on Path and
			// caches the result. Later lookups by that name then also match regardless of case.
			foreach (ModelEpochFile file in Files)
			{
				if (file.Path == filename)
				{
					filesByName[filename] = file;
					return file;
				}
			}
			return null;
		}

		public static ModelEpoch Deserialize(BinaryReader reader)
		{
			DateTime validTime = DateTime.FromFileTimeUtc(reader.ReadInt64());
			TimeSpan validDuration = TimeSpan.FromHours(reader.ReadByte());
			return new ModelEpoch(validTime, validDuration);
		}
		internal void Serialize(BinaryWriter writer)
		{
			writer.Write(ValidTime.ToFileTimeUtc());
			// The duration is stored as whole hours in one byte, so 90 minutes is written as 2 and
			// read back as 2 hours.
			writer.Write((byte)(int)Math.Round(ValidDuration.TotalHours));
		}

		public DateTime ValidTime { get { return validTime; } }
		public TimeSpan ValidDuration { get { return validDuration; } }
		public List<ModelEpochFile> Files { get { return files; } }
	}
}
