// Local replacement for the program's server: CompositeWeather/Images and Rainfall/Images, the
// composite weather and rainfall radar tiles kept in composite/ and rainfall/ of the data folder under
// the names the program caches them by (<time yyyyMMddHHmm>_<model yyyyMMddHHmm>_<lon>_<lat>_5_5.bin;
// A_ or F_ (actual or forecast) before the rainfall tiles' names, which end in .png).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Garvelix.PelroZo.Server
{
	static class Composite
	{
		const int CompositeSignature = 952838865, RainfallSignature = 952838866;

		class Tile
		{
			public bool Actual;
			public DateTime Time, Model;
			public short Longitude, Latitude;
			public string File;
		}

		static List<Tile> Kept(bool rainfall)
		{
			List<Tile> tiles = new List<Tile>();
			string folder = Program.Data(rainfall ? "rainfall" : "composite");
			if (!Directory.Exists(folder))
				return tiles;
			foreach (string file in Directory.GetFiles(folder, rainfall ? "*_5_5.png" : "*_5_5.bin"))
			{
				List<string> parts = Path.GetFileName(file).Split('_').ToList();
				bool actual = false;
				if (rainfall)
				{
					actual = parts[0] == "A";
					parts.RemoveAt(0);
				}
				DateTime time, model;
				short longitude, latitude;
				if (parts.Count == 6
					&& DateTime.TryParseExact(parts[0], "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time)
					&& DateTime.TryParseExact(parts[1], "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out model)
					&& short.TryParse(parts[2], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out longitude)
					&& short.TryParse(parts[3], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out latitude))
					tiles.Add(new Tile { Actual = actual, Time = time, Model = model, Longitude = longitude, Latitude = latitude, File = file });
			}
			return tiles;
		}

		/// <summary>
		/// Request: version 1, a ushort count, then (Int32 minutes, short lon, short lat, Int32 model
		/// minutes held or 0) a tile. Reply: the signature, the model interval (the least gap between
		/// the models kept) and delay, the tile count and data length, then the newest kept tile
		/// of each asked for that is newer than the one held (for rainfall, the actual one first).
		/// </summary>
		public static void Images(Request request, bool rainfall)
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(request.Body), Encoding.UTF8);
			reader.ReadInt16();
			int count = reader.ReadUInt16();
			List<Tile> kept = Kept(rainfall);
			List<Tile> answer = new List<Tile>();
			for (int i = 0; i < count; i++)
			{
				DateTime time = Bulletins.Datum.AddMinutes(reader.ReadInt32());
				short longitude = reader.ReadInt16(), latitude = reader.ReadInt16();
				int held = reader.ReadInt32();
				Tile newest = kept.Where(t => t.Time == time && t.Longitude == longitude && t.Latitude == latitude)
					.OrderByDescending(t => t.Actual).ThenByDescending(t => t.Model).FirstOrDefault();
				if (newest != null && (held == 0 || newest.Model > Bulletins.Datum.AddMinutes(held)))
					answer.Add(newest);
			}

			List<DateTime> models = kept.Select(t => t.Model).Distinct().OrderBy(m => m).ToList();
			int interval = 60;
			for (int i = 1; i < models.Count; i++)
				interval = Math.Min(interval, (int)(models[i] - models[i - 1]).TotalMinutes);

			using (MemoryStream body = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(body, Encoding.UTF8);
				foreach (Tile tile in answer)
				{
					byte[] image = File.ReadAllBytes(tile.File);
					if (rainfall)
						writer.Write((byte)(tile.Actual ? 'A' : 'F'));
					writer.Write((int)Math.Round((tile.Time - Bulletins.Datum).TotalMinutes));
					writer.Write((int)Math.Round((tile.Model - Bulletins.Datum).TotalMinutes));
					writer.Write(tile.Longitude);
					writer.Write(tile.Latitude);
					writer.Write(image.Length);
					writer.Write(image);
				}
				writer.Flush();

				using (MemoryStream reply = new MemoryStream())
				{
					BinaryWriter header = new BinaryWriter(reply, Encoding.UTF8);
					header.Write(rainfall ? RainfallSignature : CompositeSignature);
					header.Write((byte)Math.Max(1, Math.Min(255, interval)));
					header.Write((byte)0);
					header.Write((short)answer.Count);
					header.Write((int)body.Length);
					header.Write(body.ToArray());
					header.Flush();
					request.Reply(reply.ToArray(), "application/octet-stream");
				}
			}
		}
	}
}
