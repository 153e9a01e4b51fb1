// Local replacement for the program's server: SIGMETs for a FIR, from the ICAO SIGMET texts in
// sigmet/<FIR>.txt of the data folder (parted by blank lines; the file's time is when they came),
// in the layout SigmetContainer reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Garvelix.PelroZo.Server
{
	static class Sigmets
	{
		const int FourCc = 0x1C2099E3;

		/// <summary>
		/// Request: an Int32 count, the FIRs, then the minutes of the SIGMETs the program holds for
		/// each. Reply: the SIGMETs of the FIRs that have a file, then each such FIR's time.
		/// </summary>
		public static byte[] Answer(byte[] record)
		{
			int count = BitConverter.ToInt32(record, 0);
			List<byte[]> sigmets = new List<byte[]>();
			List<KeyValuePair<string, DateTime>> updated = new List<KeyValuePair<string, DateTime>>();
			for (int i = 0; i < count; i++)
			{
				string fir = Bulletins.ReadIcao(record, 4 + i * 3);
				string file = Program.Data("sigmet", fir + ".txt");
				if (!File.Exists(file))
					continue;
				DateTime received = File.GetLastWriteTimeUtc(file);
				updated.Add(new KeyValuePair<string, DateTime>(fir, received));
				foreach (string block in Regex.Split(File.ReadAllText(file).Replace("\r\n", "\n").Trim(), @"\n\s*\n"))
				{
					byte[] sigmet = Sigmet(fir, Regex.Replace(block, @"\s+", " ").Trim(), received);
					if (sigmet != null)
						sigmets.Add(sigmet);
				}
			}

			using (MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				writer.Write(FourCc);
				writer.Write((ushort)2);
				writer.Write((ushort)sigmets.Count);
				foreach (byte[] sigmet in sigmets)
					writer.Write(sigmet);
				writer.Write((ushort)updated.Count);
				foreach (KeyValuePair<string, DateTime> pair in updated)
				{
					writer.Write(Bulletins.IcaoBytes(pair.Key));
					writer.Write(pair.Value.ToFileTimeUtc());
				}
				writer.Flush();
				return stream.ToArray();
			}
		}

		/// <summary>
		/// "EGTT SIGMET 2 VALID 131200/131600 EGRR- EGTT LONDON FIR SEV TURB ... ="; null for a
		/// text not in that form.
		/// </summary>
		static byte[] Sigmet(string fir, string text, DateTime received)
		{
			Match m = Regex.Match(text, @"^([A-Z]{4}) SIGMET (\S+) VALID (\d{6})/(\d{6}) ([A-Z]{4}) ?- ?([A-Z]{4}) (.*? FIR(?:/UIR)?|.*? UIR|.*? CTA) (.*?)=?$");
			if (!m.Success)
				return null;
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				writer.Write(received.ToFileTimeUtc());
				writer.Write(Bulletins.IcaoBytes(m.Groups[1].Value));
				writer.Write(m.Groups[2].Value);
				writer.Write(DayTime(m.Groups[3].Value, received).ToFileTimeUtc());
				writer.Write(DayTime(m.Groups[4].Value, received).ToFileTimeUtc());
				writer.Write(Bulletins.IcaoBytes(m.Groups[5].Value));
				writer.Write(Bulletins.IcaoBytes(m.Groups[6].Value));
				writer.Write(m.Groups[7].Value);
				writer.Write(m.Groups[8].Value.Trim());
				writer.Flush();
				return stream.ToArray();
			}
		}

		/// <summary>
		/// "ddHHmm" in the month of the reference time, or the month either side when nearer.
		/// </summary>
		static DateTime DayTime(string text, DateTime reference)
		{
			int day = int.Parse(text.Substring(0, 2), CultureInfo.InvariantCulture);
			TimeSpan time = new TimeSpan(int.Parse(text.Substring(2, 2), CultureInfo.InvariantCulture), int.Parse(text.Substring(4, 2), CultureInfo.InvariantCulture), 0);
			DateTime best = DateTime.MinValue;
			for (int month = -1; month <= 1; month++)
			{
				DateTime first = new DateTime(reference.Year, reference.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(month);
				if (day > DateTime.DaysInMonth(first.Year, first.Month))
					continue;
				DateTime candidate = first.AddDays(day - 1) + time;
				if (best == DateTime.MinValue || Math.Abs((candidate - reference).Ticks) < Math.Abs((best - reference).Ticks))
					best = candidate;
			}
			return best;
		}
	}
}
