/*
 * Lists the forecast epochs of one model run and writes them to a binary index. The index holds a
 * magic number, the total length, the production time as a UTC file time, a 16-bit epoch count and
 * each epoch's time and duration. Deserialize returns null instead of throwing when the size,
 * magic number or length field doesn't match.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Garvelix.Aviation.Weather.Forecasts
{
	public class WeatherForecastModel
	{
		DateTime produced;
		string path;
		List<ModelEpoch> epochs;

		/// <summary>
		/// If two epochs share a valid time, GetEpoch finds the one that comes later in the list.
		/// </summary>
		Dictionary<DateTime, ModelEpoch> epochsByValidTime;

		public WeatherForecastModel(DateTime produced, string path, List<ModelEpoch> epochs)
		{
			this.produced = produced;
			this.path = path;
			this.epochs = epochs;

			epochsByValidTime = new Dictionary<DateTime, ModelEpoch>();
			foreach (ModelEpoch epoch in epochs)
				epochsByValidTime[epoch.ValidTime] = epoch;
		}

		public static WeatherForecastModel Deserialize(Stream stream)
		{
			if (stream.Length < 8)
				return null;

            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);

			if (reader.ReadUInt32() != 0x13E37AB0)
				return null;

			if (reader.ReadUInt32() != stream.Length)
				return null;

			DateTime produced = DateTime.FromFileTimeUtc(reader.ReadInt64());
			List<ModelEpoch> epochs = new List<ModelEpoch>();

			ushort epochCount = reader.ReadUInt16();
			for (int i = 0; i < epochCount; i++)
			{
				ModelEpoch epoch = ModelEpoch.Deserialize(reader);
				epochs.Add(epoch);
			}

			WeatherForecastModel result = new WeatherForecastModel(produced, string.Empty, epochs);
			return result;
		}

		public void Serialize(Stream stream)
		{
			using (MemoryStream bodyStream = new MemoryStream())
			{
                BinaryWriter writer = new(stream, Encoding.UTF8);

                writer.Write(0x13E37AB0u);
				// The length is filled in after the body is written. It is the whole stream's
				// length, so the index is expected to start the stream.
				writer.Write(0u);// Reserved for length

				writer.Write(produced.ToFileTimeUtc());

				writer.Write((ushort)epochs.Count);
				foreach (ModelEpoch epoch in epochs)
					epoch.Serialize(writer);

				// Flushing before the seek makes stream.Length include everything written so far.
				writer.Flush();
				stream.Seek(4, SeekOrigin.Begin);

				writer.Write((uint)stream.Length);
				writer.Flush();

				bodyStream.CopyTo(stream);
			}
		}

		public ModelEpoch GetEpoch(DateTime validTime)
		{
			ModelEpoch result;
			if (epochsByValidTime.TryGetValue(validTime, out result))
				return result;
			return null;
		}

		public DateTime Produced { get { return produced; } }
		public string Path { get { return path; } }
		public List<ModelEpoch> Epochs { get { return epochs; } }
	}
}
