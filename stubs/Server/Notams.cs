// Local replacement for the program's server: NOTAM briefings for a FIR, made from the ICAO NOTAM
// texts in notam/<FIR>.txt of the data folder (NOTAMs parted by blank lines), in the version 4
// layout DiskFirBriefing reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Garvelix.PelroZo.Server
{
	static class Notams
	{
		const byte NotSupported = 0, StillValid = 1, NewBriefing = 2;

		/// <summary>
		/// Request: a ushort FIR count, the briefing version, then each FIR and the seconds of the
		/// briefing the program holds (0 for none). Reply: a ushort count, then each FIR with
		/// NotSupported (no file), StillValid (the file has not changed) or a new briefing.
		/// </summary>
		public static byte[] Differences(byte[] record)
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(record), Encoding.UTF8);
			ushort count = reader.ReadUInt16();
			reader.ReadByte(); // version 4 is the one written
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				writer.Write(count);
				for (int i = 0; i < count; i++)
				{
					byte[] firBytes = reader.ReadBytes(3);
					uint heldSeconds = reader.ReadUInt32();
					string fir = Bulletins.ReadIcao(firBytes, 0);
					string file = Program.Data("notam", fir + ".txt");
					writer.Write(firBytes);
					if (!File.Exists(file))
					{
						writer.Write(NotSupported);
						continue;
					}
					DateTime changed = File.GetLastWriteTimeUtc(file);
					uint changedSeconds = (uint)Math.Floor((changed - Bulletins.Datum).TotalSeconds);
					if (heldSeconds == changedSeconds)
					{
						writer.Write(StillValid);
						writer.Write(changedSeconds);
						continue;
					}
					byte[] briefing = Briefing(fir, File.ReadAllText(file), Bulletins.Datum.AddSeconds(changedSeconds));
					writer.Write(NewBriefing);
					writer.Write(briefing.Length);
					writer.Write(briefing);
				}
				writer.Flush();
				return stream.ToArray();
			}
		}

		static byte[] Briefing(string fir, string text, DateTime changed)
		{
			List<Dictionary<char, string>> notams = new List<Dictionary<char, string>>();
			foreach (string block in Regex.Split(text.Replace("\r\n", "\n").Trim(), @"\n\s*\n"))
			{
				Dictionary<char, string> items = Parse(block);
				if (items != null)
					notams.Add(items);
			}

			using (MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				writer.Write(-4);
				writer.Write(notams.Count);
				writer.Write(DateTime.UtcNow.ToFileTimeUtc());
				writer.Write(changed.ToFileTimeUtc());
				foreach (Dictionary<char, string> items in notams)
					Write(writer, fir, items);
				writer.Flush();
				return stream.ToArray();
			}
		}

		/// <summary>
		/// The items of one NOTAM: '#' holds its identifier ("A0123/26"), then Q and A to G.
		/// Null when it has no identifier, Q) or E).
		/// </summary>
		static Dictionary<char, string> Parse(string block)
		{
			Match id = Regex.Match(block, @"^\s*\(?([A-Z])(\d{1,4})/(\d{2})");
			if (!id.Success)
				return null;
			Dictionary<char, string> items = new Dictionary<char, string> { { '#', id.Value.Trim().TrimStart('(') } };
			MatchCollection marks = Regex.Matches(block, @"(?<![A-Z0-9])([QA-G])\)");
			for (int i = 0; i < marks.Count; i++)
			{
				int start = marks[i].Index + marks[i].Length;
				int end = i + 1 < marks.Count ? marks[i + 1].Index : block.Length;
				items[marks[i].Groups[1].Value[0]] = Regex.Replace(block.Substring(start, end - start), @"\s+", " ").Trim().TrimEnd(')');
			}
			return items.ContainsKey('Q') && items.ContainsKey('E') ? items : null;
		}

		static void Write(BinaryWriter writer, string fir, Dictionary<char, string> items)
		{
			// Q) FIR/QCODE/TRAFFIC/PURPOSE/SCOPE/LOWER/UPPER/POSITION
			string[] q = items['Q'].Replace(" ", string.Empty).Split('/');
			Func<int, string> part = n => n < q.Length ? q[n] : string.Empty;
			string code = part(1).Length == 5 ? part(1) : "QXXXX";

			Match id = Regex.Match(items['#'], @"([A-Z])(\d{1,4})/(\d{2})");
			writer.Write(Bulletins.IcaoBytes(part(0).Length == 4 ? part(0) : fir));
			writer.Write(id.Groups[1].Value[0]);
			writer.Write(short.Parse(id.Groups[3].Value, CultureInfo.InvariantCulture)); // two digits, as NotamIdentifier keeps it
			writer.Write((short)int.Parse(id.Groups[2].Value, CultureInfo.InvariantCulture));

			writer.Write(fir);
			writer.Write(code.Substring(1, 2));
			writer.Write(code.Substring(3, 2));
			writer.Write(Traffic(part(2)));
			writer.Write(Purpose(part(3)));
			writer.Write(Scope(part(4)));
			writer.Write(Number(part(5), 0));
			writer.Write(Number(part(6), 999));

			double latitude = 0, longitude = 0, radius = 999;
			Match position = Regex.Match(part(7), @"^(\d{2})(\d{2})([NS])(\d{3})(\d{2})([EW])(\d{3})?$");
			if (position.Success)
			{
				latitude = (Number(position.Groups[1].Value, 0) + Number(position.Groups[2].Value, 0) / 60.0) * (position.Groups[3].Value == "S" ? -1 : 1);
				longitude = (Number(position.Groups[4].Value, 0) + Number(position.Groups[5].Value, 0) / 60.0) * (position.Groups[6].Value == "W" ? -1 : 1);
				radius = Number(position.Groups[7].Value, 999);
			}
			// Latitude first, as Notam.Serialize writes it.
			writer.Write((float)latitude);
			writer.Write((float)longitude);
			writer.Write(radius);

			writer.Write(Item(items, 'A'));
			DateTime from = Time(Item(items, 'B')) ?? DateTime.UtcNow;
			string until = Item(items, 'C');
			DateTime to = Time(until) ?? DateTime.MaxValue.AddYears(-1);
			writer.Write(from.ToFileTimeUtc());
			// One millisecond marks an estimated end.
			writer.Write((until.EndsWith("EST", StringComparison.Ordinal) ? to.AddMilliseconds(1) : to).ToFileTimeUtc());
			writer.Write(Item(items, 'D'));
			writer.Write(Item(items, 'E'));
			writer.Write(Item(items, 'F'));
			writer.Write(Item(items, 'G'));
			writer.Write((byte)0); // no representation of its own
		}

		static string Item(Dictionary<char, string> items, char item)
		{
			string value;
			return items.TryGetValue(item, out value) ? value : string.Empty;
		}

		static int Number(string text, int otherwise)
		{
			int value;
			return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value) ? value : otherwise;
		}

		/// <summary>
		/// "2612130600" (yyMMddHHmm, UTC); null for PERM or anything else.
		/// </summary>
		static DateTime? Time(string text)
		{
			DateTime time;
			if (text.Length >= 10 && DateTime.TryParseExact(text.Substring(0, 10), "yyMMddHHmm", CultureInfo.InvariantCulture,
				DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time))
				return time;
			return null;
		}

		static byte Traffic(string text)
		{
			switch (text)
			{
				case "I": return 1;
				case "V": return 2;
				case "IV": return 3;
				case "K": return 4;
				default: return 0;
			}
		}

		static byte Purpose(string text)
		{
			switch (text)
			{
				case "N": return 1;
				case "B": return 2;
				case "O": return 3;
				case "M": return 4;
				case "K": return 5;
				case "BO": return 6;
				case "NB": return 7;
				case "NBO": return 8;
				default: return 0;
			}
		}

		static byte Scope(string text)
		{
			switch (text)
			{
				case "A": return 1;
				case "AE": return 2;
				case "E": return 3;
				case "W": return 4;
				case "AW": return 5;
				case "K": return 6;
				default: return 0;
			}
		}
	}
}
