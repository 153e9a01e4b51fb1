// Local replacement for the program's server: the login (always refused), the usage and crash
// uploads (kept in usage/ and crash/ of the data folder), the web pages (made from the request and
// the user's cloud folder), the heatmap composite of the user's cloud flight logs, the flight plan
// credits (none: filing is refused as unpaid) and the legacy pages (plate PDFs from plates/<id>.pdf,
// fuel prices, GAFOR forecasts).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Garvelix.PelroZo.Server
{
	static class Pages
	{
		/// <summary>
		/// Login/LoginDevice is refused with the 404 message the program shows; no licence is made.
		/// Login/GetUICookie gives the web pages a token made from the device in the user agent.
		/// </summary>
		public static void Login(Request request)
		{
			if (request.Api == "Login/GetUICookie")
			{
				using (MD5 md5 = MD5.Create())
					request.Reply("\"" + new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(request.UserAgent ?? string.Empty))) + "\"");
			}
			else
			{
				request.Reply(Program.LoginRefused, "text/plain", 404);
			}
		}

		public static void Handle(Request request, string head)
		{
			switch (head)
			{
				case "Usage":
					Upload(request);
					break;
				case "Gar":
					Gar(request);
					break;
				case "Heatmap":
					Heatmap(request);
					break;
				case "Flightplan":
					Flightplan(request);
					break;
				case "AirfieldFeedbackUI":
					Briefing.FeedbackPage(request);
					break;
				case "Logbook":
				case "Flightplans":
				case "LogSummary":
					CloudFilesPage(request, head);
					break;
				default:
					Page(request, HtmlEncode(request.Api), "This page is not kept by the local replacement of the server.");
					break;
			}
		}

		/// <summary>
		/// Usage/PostRawUsage?date= keeps the day's usage log; Usage/CrashReport keeps the report.
		/// An empty upload is refused with 400, which makes the program drop the file.
		/// </summary>
		static void Upload(Request request)
		{
			if (request.Body.Length == 0)
			{
				request.Reply("Empty upload", "text/plain", 400);
				return;
			}
			string file;
			if (request.Api == "Usage/PostRawUsage")
			{
				DateTime date;
				if (!DateTime.TryParseExact(request.Query["date"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				{
					request.Reply("Bad date", "text/plain", 400);
					return;
				}
				file = Program.Data("usage", date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".usage");
			}
			else if (request.Api == "Usage/CrashReport")
			{
				file = Program.Data("crash", DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture) + ".txt");
			}
			else
			{
				request.Reply("Unknown usage request", "text/plain", 404);
				return;
			}
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllBytes(file, request.Body);
			request.Reply(string.Empty);
		}

		/// <summary>
		/// Filing a flight plan takes credits, which are bought: Flightplan/Credits answers none, and
		/// Flightplan/Addresses and Flightplan/File are refused as unpaid.
		/// </summary>
		static void Flightplan(Request request)
		{
			const string Unpaid = "No flight plan credits: this local replacement of the server sells none and files no flight plans.";
			if (request.Api == "Flightplan/Credits")
			{
				request.Reply("0");
			}
			else if (request.Api == "Flightplan/File")
			{
				// The program shows this header's text as the refusal.
				request.Response.Headers["X-PelroZo-Error"] = Unpaid;
				request.Reply(string.Empty);
			}
			else
			{
				request.Reply(Unpaid, "text/plain", 402);
			}
		}

		/// <summary>
		/// Gar/GetUrl answers the address of a page that shows the report the program sent
		/// (Gar/Report, with the report as its query).
		/// </summary>
		static void Gar(Request request)
		{
			if (request.Api == "Gar/GetUrl")
			{
				StringBuilder url = new StringBuilder("http://" + request.Host + "/core/Gar/Report?");
				foreach (var pair in request.Json())
					url.Append(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(Convert.ToString(pair.Value, CultureInfo.InvariantCulture)) + "&");
				request.Reply(url.ToString().TrimEnd('&'));
			}
			else
			{
				StringBuilder rows = new StringBuilder("<table>");
				foreach (string key in request.Query.AllKeys)
					rows.Append("<tr><th>" + HtmlEncode(key) + "</th><td>" + HtmlEncode(request.Query[key]) + "</td></tr>");
				Page(request, "General Aviation Report", rows.Append("</table>").ToString());
			}
		}

		/// <summary>
		/// Heatmap/CreateLogComposite?fromDate&amp;todate: a log composite, in the layout LogCompositeFile
		/// reads, of the user's cloud flight logs (cloud/User/*.flightlog) that started in the period
		/// asked for: each log's track, and the map's first centre at the mean of their points.
		/// </summary>
		static void Heatmap(Request request)
		{
			DateTime from, to;
			if (!DateTime.TryParse(Plus(request.Query["fromDate"]), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out from)
				|| !DateTime.TryParse(Plus(request.Query["todate"]), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out to))
			{
				request.Reply("Bad period", "text/plain", 400);
				return;
			}
			List<float[]> tracks = new List<float[]>();
			string folder = Program.Data("cloud", "User");
			foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.flightlog").OrderBy(f => f) : Enumerable.Empty<string>())
			{
				DateTime start;
				float[] track = ReadFlightLogTrack(File.ReadAllBytes(file), out start);
				// From is inclusive and to exclusive, as the program counts the logs of a period.
				if (track != null && track.Length >= 4 && start >= from && start < to)
					tracks.Add(track);
			}
			double longitude = 0, latitude = 0;
			int points = tracks.Sum(t => t.Length / 2);
			foreach (float[] track in tracks)
				for (int i = 0; i < track.Length; i += 2)
				{
					longitude += track[i] / points;
					latitude += track[i + 1] / points;
				}
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				writer.Write(1499783267u);
				writer.Write(from.ToUniversalTime().ToFileTimeUtc());
				writer.Write(to.ToUniversalTime().ToFileTimeUtc());
				writer.Write(new byte[32]);
				writer.Write(tracks.Count);
				writer.Write((float)longitude);
				writer.Write((float)latitude);
				writer.Write(string.Empty);
				// Each track: its point count, then longitude and latitude of each point.
				foreach (float[] track in tracks)
				{
					writer.Write(track.Length / 2);
					foreach (float value in track)
						writer.Write(value);
				}
				writer.Flush();
				request.Reply(stream.ToArray(), "application/octet-stream");
			}
		}

		/// <summary>
		/// The start time and the positions (longitude, latitude) of a flight log in the layout
		/// FlightLogSerialization writes (its 2020 form); null for a log in another layout.
		/// </summary>
		static float[] ReadFlightLogTrack(byte[] log, out DateTime start)
		{
			start = DateTime.MinValue;
			BinaryReader reader = new BinaryReader(new MemoryStream(log), Encoding.UTF8);
			try
			{
				double distance;
				string registration;
				int version = ReadFlightLogHeader(reader, out start, out distance, out registration);
				if (version < 0)
					return null;
				reader.ReadBytes(version >= 3 ? 9 : 0); // flags and reserved
				reader.ReadString(); // notes
				if (version >= 2)
					reader.ReadString(); // pilot
				List<float> track = new List<float>();
				while (reader.BaseStream.Position < reader.BaseStream.Length)
				{
					byte marker = reader.ReadByte();
					if (marker == 0) // planned route
					{
						if (reader.ReadByte() != 0)
							reader.ReadBytes(reader.ReadInt32());
					}
					else if (marker == 1) // snapshots of 19 bytes: time, latitude, longitude, altitude, speed, track
					{
						int count = reader.ReadUInt16();
						if (count == ushort.MaxValue)
							count = (int)(reader.BaseStream.Length - reader.BaseStream.Position) / 19;
						for (int i = 0; i < count; i++)
						{
							reader.ReadUInt32();
							float latitude = reader.ReadSingle();
							track.Add(reader.ReadSingle());
							track.Add(latitude);
							reader.ReadBytes(7);
						}
					}
					else if (marker == 2) // event: time, type, extra data
					{
						reader.ReadBytes(5);
						byte size = reader.ReadByte();
						reader.ReadBytes(size < 255 ? size : reader.ReadInt32());
					}
					else
					{
						return null;
					}
				}
				return track.ToArray();
			}
			catch (EndOfStreamException)
			{
				return null;
			}
		}

		/// <summary>
		/// The start, total distance and aircraft registration of a flight log in the layout
		/// FlightLogSerialization writes (its 2020 form), the reader left after them; the layout's
		/// version, or -1 for a log in another layout.
		/// </summary>
		public static int ReadFlightLogHeader(BinaryReader reader, out DateTime start, out double distance, out string registration)
		{
			start = DateTime.MinValue;
			distance = 0;
			registration = null;
			byte version;
			if (reader.ReadInt32() != 0x20EB68A3 || (version = reader.ReadByte()) > 3)
				return -1;
			start = DateTime.FromFileTimeUtc(reader.ReadInt64());
			distance = reader.ReadDouble();
			// Ten bytes, the text ending at the first zero byte.
			byte[] bytes = reader.ReadBytes(10);
			int end = Array.IndexOf(bytes, (byte)0);
			registration = Encoding.UTF8.GetString(bytes, 0, end == -1 ? bytes.Length : end);
			return version;
		}

		/// <summary>
		/// The program sends times unescaped, so a "+" of their offset arrives as a space.
		/// </summary>
		static string Plus(string text)
		{
			return text == null ? null : text.Replace(' ', '+');
		}

		/// <summary>
		/// The logbook and the flight plans pages list the user's cloud files of that kind.
		/// </summary>
		static void CloudFilesPage(Request request, string head)
		{
			string pattern = head == "Flightplans" ? "*.flightplan" : "*.flightlog";
			string folder = Program.Data("cloud", "User");
			string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, pattern) : new string[0];
			StringBuilder list = new StringBuilder("<p>" + files.Length + " file(s)</p><ul>");
			foreach (string file in files.OrderByDescending(File.GetLastWriteTimeUtc))
				list.Append("<li>" + HtmlEncode(Path.GetFileNameWithoutExtension(file)) + " (" + File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " UTC)</li>");
			Page(request, head == "Flightplans" ? "Flight plans" : head == "Logbook" ? "Logbook" : "Log summary", list.Append("</ul>").ToString());
		}

		public static void Page(Request request, string title, string body)
		{
			request.Reply("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + title + "</title></head><body><h1>" + title + "</h1>" + body + "</body></html>", "text/html");
		}

		public static string HtmlEncode(string text)
		{
			return WebUtility.HtmlEncode(text ?? string.Empty);
		}
	}

	static class Legacy
	{
		/// <summary>
		/// The pages the program reaches at http://ServerAddress/...: the plate download
		/// (data/plates.aspx?action=download&amp;plateid=N gives plates/N.pdf), the fuel prices
		/// (fuel.aspx), the GAFOR forecasts (gafor.aspx) and the postcode file
		/// (extras/uk.postcodes.zip); the others are not kept.
		/// </summary>
		public static void Handle(Request request)
		{
			if (request.Api.Equals("/fuel.aspx", StringComparison.OrdinalIgnoreCase))
			{
				Fuel.Handle(request);
			}
			else if (request.Api.Equals("/gafor.aspx", StringComparison.OrdinalIgnoreCase) && request.Query["action"] == "updates")
			{
				Briefing.GaforUpdates(request);
			}
			else if (request.Api.Equals("/data/plates.aspx", StringComparison.OrdinalIgnoreCase) && request.Query["action"] == "download")
			{
				int id;
				if (!int.TryParse(request.Query["plateid"], NumberStyles.None, CultureInfo.InvariantCulture, out id))
					request.Reply("Bad plate id", "text/plain", 400);
				else
					request.ReplyFile(Program.Data("plates", id.ToString(CultureInfo.InvariantCulture) + ".pdf"), "application/pdf");
			}
			else if (request.Api.Equals("/extras/uk.postcodes.zip", StringComparison.OrdinalIgnoreCase))
			{
				request.ReplyFile(Program.Data("extras", "uk.postcodes.zip"), "application/zip");
			}
			else
			{
				request.Reply("Not kept by the local replacement of the server: " + request.Api, "text/plain", 404);
			}
		}
	}
}
