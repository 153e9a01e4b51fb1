// Local replacement for the program's server: the briefing data kept whole in the data folder, in
// the layouts the program's loaders read, each sent only when it differs from what the request says
// the program holds: dynamic/package.bin (dynamic data), aup/aup.bin (consolidated AUP),
// gfs/model.bin and gfs/<yyyyMMddHH>.bin (atmospheric model and its forecast data), gafor/gafor.bin
// (GAFOR forecasts), feedback/live.bin and feedback/<position>.xml / .bin (airfield feedback, and
// the airfield's feedback page); the feedback sent is kept in feedback/submitted.txt.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Garvelix.PelroZo.Server
{
	static class Briefing
	{
		static readonly object sync = new object();

		static int Minutes(DateTime time)
		{
			return time == DateTime.MinValue ? 0 : (int)Math.Round((time - Bulletins.Datum).TotalMinutes);
		}

		static byte[] MinutesBytes(params DateTime[] times)
		{
			byte[] buffer = new byte[times.Length * 3];
			for (int i = 0; i < times.Length; i++)
			{
				int minutes = Minutes(times[i]) % (1 << 24);
				buffer[i * 3] = (byte)(minutes >> 16);
				buffer[i * 3 + 1] = (byte)(minutes >> 8);
				buffer[i * 3 + 2] = (byte)minutes;
			}
			return buffer;
		}

		static int ReadMinutes(byte[] buffer, int offset)
		{
			return (buffer[offset] << 16) + (buffer[offset + 1] << 8) + buffer[offset + 2];
		}

		/// <summary>
		/// A file time (Int64) at an offset of a data file; MinValue for 0.
		/// </summary>
		static DateTime FileTimeAt(byte[] data, int offset)
		{
			long value = BitConverter.ToInt64(data, offset);
			return value == 0 ? DateTime.MinValue : DateTime.FromFileTimeUtc(value);
		}

		static byte[] ReadData(params string[] parts)
		{
			string file = Program.Data(parts);
			return File.Exists(file) ? File.ReadAllBytes(file) : null;
		}

		/// <summary>
		/// Request: the SHA-256 of the package held (empty for none). Reply: the package, or
		/// nothing when it is the one held or there is none.
		/// </summary>
		public static byte[] DynamicData(byte[] record)
		{
			byte[] package = ReadData("dynamic", "package.bin");
			if (package == null)
				return new byte[0];
			using (SHA256 sha = SHA256.Create())
				return sha.ComputeHash(package).SequenceEqual(record) ? new byte[0] : package;
		}

		/// <summary>
		/// Request: the minutes of the AUP held and of its validity. Reply: 6 bytes (its time and a
		/// new validity; zero time for no AUP) when the one held is current, otherwise the validity
		/// and the AUP. The validity runs half an hour, to the AUP's end at most.
		/// </summary>
		public static byte[] Aup(byte[] record)
		{
			byte[] aup = ReadData("aup", "aup.bin");
			if (aup == null)
				return new byte[6];
			DateTime timestamp = FileTimeAt(aup, 8), end = FileTimeAt(aup, 24);
			DateTime now = DateTime.UtcNow;
			DateTime valid = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Utc).AddMinutes(30);
			if (end != DateTime.MinValue && end > now && end < valid)
				valid = end;
			if (ReadMinutes(record, 0) == Minutes(timestamp))
				return MinutesBytes(timestamp, valid);
			return MinutesBytes(valid).Concat(aup).ToArray();
		}

		/// <summary>
		/// Request: the minutes of the model held. Reply: its minutes when it is the latest (zero
		/// for no model), otherwise the latest model.
		/// </summary>
		public static byte[] Model(byte[] record)
		{
			byte[] model = ReadData("gfs", "model.bin");
			if (model == null)
				return new byte[3];
			DateTime produced = FileTimeAt(model, 8);
			return ReadMinutes(record, 0) == Minutes(produced) ? MinutesBytes(produced) : model;
		}

		/// <summary>
		/// Request: the minutes of the GAFOR forecasts' last change held (0 for none). Reply:
		/// gafor/gafor.bin (GaforForecastManager's layout, its last change at offset 6), or nothing
		/// when it is the one held or there is none.
		/// </summary>
		public static byte[] Gafor(byte[] record)
		{
			byte[] gafor = ReadData("gafor", "gafor.bin");
			if (gafor == null || ReadMinutes(record, 0) == Minutes(FileTimeAt(gafor, 6)))
				return new byte[0];
			return gafor;
		}

		/// <summary>
		/// gafor.aspx?action=updates&amp;valid=: gafor/gafor.bin when it changed after the file time
		/// sent (or none was), nothing otherwise.
		/// </summary>
		public static void GaforUpdates(Request request)
		{
			byte[] gafor = ReadData("gafor", "gafor.bin");
			long valid;
			if (gafor != null && long.TryParse(request.Query["valid"], NumberStyles.None, CultureInfo.InvariantCulture, out valid)
				&& FileTimeAt(gafor, 6) <= DateTime.FromFileTimeUtc(valid))
				gafor = null;
			request.Reply(gafor ?? new byte[0], "application/octet-stream");
		}

		/// <summary>
		/// Gfs/ModelData: a ForecastRequest for a model; its forecast data, or the not-found header
		/// when the data folder holds no data for that model.
		/// </summary>
		public static void ModelData(Request request)
		{
			string model = (string)XDocument.Parse(Encoding.UTF8.GetString(request.Body)).Root.Attribute("Model");
			byte[] data = model != null && model.All(char.IsDigit) ? ReadData("gfs", model + ".bin") : null;
			if (data == null)
			{
				request.Response.Headers["X-SkyDemon-WeatherForecasts-ModelNotFound"] = "true";
				data = new byte[0];
			}
			request.Reply(data, "application/x-skydemon-weatherbriefing");
		}

		/// <summary>
		/// Request: the minutes of the feedback held. Reply: the feedback of every airfield, when it
		/// changed since (its time is at offset 9 of the file); nothing otherwise.
		/// </summary>
		public static byte[] Feedback(byte[] record)
		{
			byte[] live = ReadData("feedback", "live.bin");
			if (live == null || live.Length < 21 || ReadMinutes(record, 0) == Minutes(FileTimeAt(live, 9)))
				return null;
			return live;
		}

		/// <summary>
		/// AirfieldFeedback/&lt;position&gt;: the feedback of one airfield, feedback/&lt;position&gt;.bin.
		/// </summary>
		public static void FeedbackForAirfield(Request request)
		{
			long position;
			if (!long.TryParse(request.Api.Substring(request.Api.IndexOf('/') + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out position))
				request.Reply("Bad position", "text/plain", 400);
			else
				request.ReplyFile(Program.Data("feedback", position.ToString(CultureInfo.InvariantCulture) + ".bin"), "application/x-skydemon-airfieldfeedback");
		}

		/// <summary>
		/// AirfieldFeedbackUI/&lt;position&gt;: a page of the airfield's extended feedback,
		/// feedback/&lt;position&gt;.xml (its warning and events); .../SubmitUser: what the program
		/// sent is added to feedback/submitted.txt ("position time query" a line), and the page lists
		/// what is kept there for the airfield.
		/// </summary>
		public static void FeedbackPage(Request request)
		{
			string[] parts = request.Api.Split('/');
			long position;
			if (parts.Length < 2 || !long.TryParse(parts[1], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out position))
			{
				request.Reply("Bad position", "text/plain", 400);
				return;
			}
			StringBuilder body = new StringBuilder();
			if (parts.Length > 2 && parts[2] == "SubmitUser")
			{
				string kept = Program.Data("feedback", "submitted.txt"), id = position.ToString(CultureInfo.InvariantCulture);
				Directory.CreateDirectory(Path.GetDirectoryName(kept));
				string sent = string.Join("&", request.Query.AllKeys.Select(key => Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(request.Query[key])));
				lock (sync)
				{
					File.AppendAllText(kept, id + " " + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mmZ", CultureInfo.InvariantCulture) + " " + sent + "\n");
					body.Append("<p>Feedback kept for this airfield:</p><ul>");
					foreach (string[] line in File.ReadAllLines(kept).Select(l => l.Split(new[] { ' ' }, 3)).Where(l => l.Length == 3 && l[0] == id))
						body.Append("<li>" + line[1] + ": " + Pages.HtmlEncode(string.Join(", ", line[2].Split('&').Select(Uri.UnescapeDataString))) + "</li>");
				}
				Pages.Page(request, "Airfield feedback", body.Append("</ul>").ToString());
				return;
			}
			string file = Program.Data("feedback", position.ToString(CultureInfo.InvariantCulture) + ".xml");
			XElement data = File.Exists(file) ? XDocument.Load(file).Root : null;
			if (data == null)
				body.Append("<p>No feedback is kept for this airfield.</p>");
			else
			{
				if (!string.IsNullOrEmpty((string)data.Attribute("Warning")))
					body.Append("<p><b>" + Pages.HtmlEncode((string)data.Attribute("Warning")) + "</b></p>");
				long updated;
				if (long.TryParse((string)data.Attribute("LastUpdatedByOwner"), NumberStyles.None, CultureInfo.InvariantCulture, out updated) && updated != 0)
					body.Append("<p>Updated by the airfield " + DateTime.FromFileTimeUtc(updated).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " UTC</p>");
				body.Append("<ul>");
				foreach (XElement e in data.Elements("Event"))
					body.Append("<li>" + Pages.HtmlEncode((string)e.Attribute("Name")) + " (" + DateTime.FromFileTimeUtc((long)e.Attribute("DateFrom")).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
						+ " to " + DateTime.FromFileTimeUtc((long)e.Attribute("DateTo")).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ")</li>");
				body.Append("</ul>");
			}
			Pages.Page(request, "Airfield feedback", body.ToString());
		}

		/// <summary>
		/// Request: (Int64 position, minutes held, or 0 0 1 for "none") an airfield. Reply for each:
		/// its position, row version 1 and either nothing (length 0: none kept), length 1 (the one
		/// held is current) or its feedback/&lt;position&gt;.xml (AirfieldData), deflated.
		/// </summary>
		public static byte[] ExtendedFeedback(byte[] record)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				for (int offset = 0; offset + 11 <= record.Length; offset += 11)
				{
					long position = BitConverter.ToInt64(record, offset);
					string file = Program.Data("feedback", position.ToString(CultureInfo.InvariantCulture) + ".xml");
					writer.Write(position);
					writer.Write((byte)1);
					if (!File.Exists(file))
					{
						writer.Write(0);
					}
					else if (ReadMinutes(record, offset + 8) == Minutes(File.GetLastWriteTimeUtc(file)))
					{
						writer.Write(1);
					}
					else
					{
						MemoryStream compressed = new MemoryStream();
						using (DeflateStream deflate = new DeflateStream(compressed, CompressionMode.Compress))
						{
							byte[] xml = File.ReadAllBytes(file);
							deflate.Write(xml, 0, xml.Length);
						}
						byte[] data = compressed.ToArray();
						writer.Write(data.Length);
						writer.Write(data);
					}
				}
				writer.Flush();
				return stream.ToArray();
			}
		}
	}
}
