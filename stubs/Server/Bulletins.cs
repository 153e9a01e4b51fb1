// Local replacement for the program's server: Bulletin/Refresh, answering each typed request record
// from the data folder (metar/, taf/: NOAA station files; sigmet/, notam/: ICAO texts a FIR; the
// rest from the files Briefing and Plates read).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Garvelix.PelroZo.Server
{
	static class Bulletins
	{
		const int Tag = 1945621665;

		/// <summary>
		/// Minutes and seconds in requests and replies count from this time.
		/// </summary>
		public static readonly DateTime Datum = new DateTime(2016, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static void Handle(Request request)
		{
			if (request.Api != "Bulletin/Refresh")
			{
				request.Reply("Unknown bulletin request", "text/plain", 404);
				return;
			}

			BinaryReader reader = new BinaryReader(new MemoryStream(request.Body), Encoding.UTF8);
			if (reader.ReadInt32() != Tag)
			{
				request.Reply("Not a bulletin request", "text/plain", 400);
				return;
			}

			MemoryStream reply = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(reply, Encoding.UTF8);
			writer.Write(Tag);
			while (reader.BaseStream.Position < reader.BaseStream.Length)
			{
				byte type = reader.ReadByte();
				byte[] record = reader.ReadBytes(reader.ReadInt32());
				byte responseType;
				byte[] answer = Answer(type, record, out responseType);
				if (answer == null)
					continue;
				writer.Write(responseType);
				writer.Write(answer.Length);
				writer.Write(answer);
			}
			writer.Flush();

			// Raw deflate, as InternetConnectivity.UncompressDataZipFormat reads it.
			MemoryStream compressed = new MemoryStream();
			using (DeflateStream deflate = new DeflateStream(compressed, CompressionMode.Compress))
				deflate.Write(reply.ToArray(), 0, (int)reply.Length);
			request.Reply(compressed.ToArray(), "application/x-pelrozo-weatherbulletins");
		}

		/// <summary>
		/// Null for a request type this replacement has no data for: the program's agent then
		/// gets no package, as when the server has nothing new.
		/// </summary>
		static byte[] Answer(byte type, byte[] record, out byte responseType)
		{
			switch (type)
			{
				case 0:
					responseType = 0;
					return TafMetar(record);
				case 3:
					responseType = 1;
					return Sigmets.Answer(record);
				case 4:
					responseType = 3;
					return Briefing.DynamicData(record);
				case 6:
					responseType = 5;
					return Briefing.Aup(record);
				case 7:
					responseType = 6;
					return Briefing.Model(record);
				case 8:
					responseType = 7;
					return Notams.Differences(record);
				case 9:
					responseType = 8;
					return Briefing.Feedback(record);
				case 10:
					responseType = 9;
					return Briefing.ExtendedFeedback(record);
				case 11:
					responseType = 10;
					return Plates.Answer(record);
				case 12:
					responseType = 12;
					return Briefing.Gafor(record);
				default:
					responseType = 0;
					return null;
			}
		}

		public static string ReadIcao(byte[] bytes, int offset)
		{
			uint u = (uint)(bytes[offset] | (bytes[offset + 1] << 8) | (bytes[offset + 2] << 16));
			char[] chars = new char[4];
			for (int i = 0; i < 4; i++)
			{
				uint q = (u >> (6 * i)) & 0x3F;
				chars[i] = q <= 25 ? (char)(q + 'A') : q <= 35 ? (char)(q - 26 + '0') : '?';
			}
			return new string(chars);
		}

		public static byte[] IcaoBytes(string icao)
		{
			uint u = 0;
			for (int i = 0; i < 4; i++)
			{
				char c = icao[i];
				uint q = c >= '0' && c <= '9' ? (uint)(c - '0' + 26) : c >= 'A' && c <= 'Z' ? (uint)(c - 'A') : 63u;
				u |= q << (6 * i);
			}
			return new[] { (byte)u, (byte)(u >> 8), (byte)(u >> 16) };
		}

		static int Minutes(byte[] buffer, int offset)
		{
			return (buffer[offset] << 16) + (buffer[offset + 1] << 8) + buffer[offset + 2];
		}

		/// <summary>
		/// A NOAA station file: the first line "yyyy/MM/dd HH:mm", then the report. Null when the
		/// station has none.
		/// </summary>
		static string ReadReport(string folder, string icao, out DateTime issued)
		{
			issued = DateTime.MinValue;
			string file = Program.Data(folder, icao + ".TXT");
			if (!File.Exists(file))
				return null;
			string[] lines = File.ReadAllText(file).Replace("\r\n", "\n").Trim().Split('\n');
			if (lines.Length < 2 || !DateTime.TryParseExact(lines[0].Trim(), "yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture,
				DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out issued))
				return null;
			return string.Join(" ", lines, 1, lines.Length - 1).Trim();
		}

		/// <summary>
		/// Request: an Int32 count, the airfields, then the minutes of the METAR and of the TAF the
		/// program holds (0 for none). Reply: a TafMetarPackage with the airfields that have no
		/// report, and each report newer than the one held.
		/// </summary>
		static byte[] TafMetar(byte[] record)
		{
			int count = BitConverter.ToInt32(record, 0);
			List<string> nullMetar = new List<string>(), nullTaf = new List<string>();
			List<string> metars = new List<string>(), tafs = new List<string>();
			for (int i = 0; i < count; i++)
			{
				string icao = ReadIcao(record, 4 + i * 3);
				int heldMetar = Minutes(record, 4 + count * 3 + i * 3);
				int heldTaf = Minutes(record, 4 + count * 6 + i * 3);
				AddReport("metar", icao, heldMetar, nullMetar, metars);
				AddReport("taf", icao, heldTaf, nullTaf, tafs);
			}

			using (MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				writer.Write(0x0D7F203D);
				writer.Write(0);
				foreach (List<string> list in new[] { nullMetar, nullTaf })
				{
					writer.Write((ushort)list.Count);
					foreach (string icao in list)
						writer.Write(IcaoBytes(icao));
				}
				foreach (List<string> list in new[] { metars, tafs })
				{
					writer.Write((ushort)list.Count);
					foreach (string report in list)
						writer.Write(report);
				}
				writer.Flush();
				stream.Seek(4, SeekOrigin.Begin);
				writer.Write((int)stream.Length - 8);
				writer.Flush();
				return stream.ToArray();
			}
		}

		static void AddReport(string folder, string icao, int heldMinutes, List<string> none, List<string> reports)
		{
			DateTime issued;
			string report = ReadReport(folder, icao, out issued);
			if (report == null)
				none.Add(icao);
			else if ((int)Math.Round((issued - Datum).TotalMinutes) != heldMinutes)
				reports.Add(issued.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture) + "\r\n" + report);
		}
	}
}
