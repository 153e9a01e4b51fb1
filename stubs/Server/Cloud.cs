// Local replacement for the program's server: cloud storage (Cloud/User and Cloud/Public) over the
// folders cloud/User and cloud/Public of the data folder; a deleted file leaves an empty marker in
// cloud/<root>.deleted whose time is the deletion's, and the time the program sent with a file is kept
// in cloud/<root>.times (its 100 ns ticks, which the file's own time keeps only to the microsecond).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Garvelix.PelroZo.Server
{
	static class Cloud
	{
		/// <summary>
		/// The largest file the store takes.
		/// </summary>
		const int MaximumFileSize = 20 * 1024 * 1024;

		static readonly object sync = new object();

		public static void Handle(Request request)
		{
			// Cloud/{User|Public}/{Action}
			string[] parts = request.Api.Split('/');
			if (parts.Length != 3 || (parts[1] != "User" && parts[1] != "Public"))
			{
				request.Reply("Unknown cloud request", "text/plain", 404);
				return;
			}
			string folder = Program.Data("cloud", parts[1]);
			string deleted = folder + ".deleted";
			lock (sync)
			{
				Directory.CreateDirectory(folder);
				Directory.CreateDirectory(deleted);
				Directory.CreateDirectory(folder + ".times");

				DateTime? verify = null;
				if (request.Query["verifyclientlastmodified"] != null)
					// The program sends the time unescaped, so a "+" of its offset arrives as a space.
					verify = DateTime.Parse(request.Query["verifyclientlastmodified"].Replace(' ', '+'), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();

				string error;
				byte[] answer;
				switch (parts[2])
				{
					case "ListFiles":
						answer = List(request, folder, deleted, out error);
						break;
					case "GetFile":
						answer = GetOne(request, folder, out error);
						break;
					case "GetFiles":
						answer = Get(request, folder, out error);
						break;
					case "PutFiles":
						answer = Put(request, folder, deleted, verify, out error);
						break;
					case "DeleteFiles":
						answer = Delete(request, folder, deleted, verify, out error);
						break;
					case "MoveFile":
						answer = Move(request, folder, verify, out error);
						break;
					default:
						request.Reply("Unknown cloud request", "text/plain", 404);
						return;
				}

				request.Response.Headers["X-SkyDemon-ServerTime"] = DateTime.UtcNow.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture);
				request.Response.Headers["X-SkyDemon-CloudStorageTimestamp"] = StoreTimestamp(folder, deleted).ToFileTimeUtc().ToString(CultureInfo.InvariantCulture);
				if (error != null)
				{
					request.Response.Headers["X-SkyDemon-CloudStorageError"] = error;
					answer = new byte[0];
				}
				request.Reply(answer, "application/x-skydemon-cloud");
			}
		}

		/// <summary>
		/// The time of the store's latest change.
		/// </summary>
		static DateTime StoreTimestamp(string folder, string deleted)
		{
			DateTime latest = DateTime.FromFileTimeUtc(0);
			foreach (string file in Directory.GetFiles(folder).Concat(Directory.GetFiles(deleted)))
			{
				DateTime time = File.GetLastWriteTimeUtc(file);
				if (time > latest)
					latest = time;
			}
			return latest;
		}

		/// <summary>
		/// Where the time sent with a stored file is kept.
		/// </summary>
		static string TimeFile(string file)
		{
			return Path.Combine(Path.GetDirectoryName(file) + ".times", Path.GetFileName(file));
		}

		/// <summary>
		/// A stored file's time: the one the program sent with it, or else the file's own.
		/// </summary>
		static DateTime Time(string file)
		{
			return File.Exists(TimeFile(file))
				? DateTime.FromFileTimeUtc(long.Parse(File.ReadAllText(TimeFile(file)), CultureInfo.InvariantCulture))
				: File.GetLastWriteTimeUtc(file);
		}

		/// <summary>
		/// The names of Garvelix.Aviation.AircraftSymbolType in the order of their numbers.
		/// </summary>
		static readonly string[] AirframeTypes =
		{
			"Aeroplane", "Helicopter", "Glider", "Microlight", "Airliner", "FastJet", "Balloon", "AutoGyro", "Quadcopter", "Obstacle",
			"A320", "Airship", "BallisticRotor", "ClampedObstacle", "Concorde", "Default", "FastRotor", "FlexWing", "Generic",
			"GenericFixedWingProp", "GenericHighPerformance", "GenericJet", "Jet", "LightningStrike", "MotorGlider", "Multi",
			"MultiEngine", "MultiTurbo", "None", "RPAS", "Single", "SingleEngine", "SingleEngineFixedWingPlane", "SingleMotorProp",
			"SingleTurbo", "TwinTurbopropFixedDefault", "Uav", "Unknown",
		};

		/// <summary>
		/// What the program's file lists show of a file beside its name and time: a flight log's start,
		/// aircraft and distance from its header, an aircraft's airframe type as the number of its name.
		/// </summary>
		static void WriteDetails(XmlWriter writer, string file)
		{
			if (Path.GetExtension(file).Equals(".flightlog", StringComparison.OrdinalIgnoreCase))
			{
				DateTime start;
				double distance;
				string registration;
				using (BinaryReader reader = new BinaryReader(File.OpenRead(file), Encoding.UTF8))
				{
					try
					{
						if (Pages.ReadFlightLogHeader(reader, out start, out distance, out registration) < 0)
							return;
					}
					catch (EndOfStreamException)
					{
						return;
					}
				}
				writer.WriteAttributeString("LogStartTime", start.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("LogAircraftRegistration", registration);
				writer.WriteAttributeString("LogTotalDistance", distance.ToString("R", CultureInfo.InvariantCulture));
			}
			else if (Path.GetExtension(file).Equals(".aircraft", StringComparison.OrdinalIgnoreCase))
			{
				string name;
				try
				{
					using (Stream stream = File.OpenRead(file))
					using (XmlReader reader = XmlReader.Create(stream))
					{
						reader.MoveToContent();
						name = reader.Name == "Aircraft" ? reader.GetAttribute("AirframeType") : null;
					}
				}
				catch (XmlException)
				{
					return;
				}
				int type = Array.FindIndex(AirframeTypes, t => t.Equals(name, StringComparison.OrdinalIgnoreCase));
				if (type != -1)
					writer.WriteAttributeString("AirframeType", type.ToString(CultureInfo.InvariantCulture));
			}
		}

		static bool GoodName(string name)
		{
			return !string.IsNullOrEmpty(name) && name == Path.GetFileName(name) && name.Trim('.').Length != 0
				&& name.IndexOfAny(Path.GetInvalidFileNameChars()) == -1;
		}

		/// <summary>
		/// A file's time in the store is kept to whole seconds, as the program compares them.
		/// </summary>
		static bool Matches(string file, DateTime? verify)
		{
			return verify == null || !File.Exists(file)
				|| Math.Abs((File.GetLastWriteTimeUtc(file) - verify.Value).TotalSeconds) < 1;
		}

		static byte[] List(Request request, string folder, string deleted, out string error)
		{
			error = null;
			string pattern = request.Query["pattern"];
			if (string.IsNullOrEmpty(pattern))
				pattern = "*";
			bool includeDeleted = string.Equals(request.Query["includedeleted"], "true", StringComparison.OrdinalIgnoreCase);
			if (!GoodName(pattern.Replace("*", "x").Replace("?", "x")))
			{
				error = "filename_malformed";
				return null;
			}

			using (MemoryStream stream = new MemoryStream())
			{
				using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
				{
					writer.WriteStartElement("CloudStorageResults");
					foreach (string file in Directory.GetFiles(folder, pattern).OrderBy(f => f, StringComparer.Ordinal))
					{
						writer.WriteStartElement("CloudStorageFile");
						writer.WriteAttributeString("Name", Path.GetFileName(file));
						writer.WriteAttributeString("Size", new FileInfo(file).Length.ToString(CultureInfo.InvariantCulture));
						writer.WriteAttributeString("LastModified", Time(file).ToFileTimeUtc().ToString(CultureInfo.InvariantCulture));
						WriteDetails(writer, file);
						writer.WriteEndElement();
					}
					if (includeDeleted)
					{
						foreach (string file in Directory.GetFiles(deleted, pattern).OrderBy(f => f, StringComparer.Ordinal))
						{
							writer.WriteStartElement("CloudStorageDeletedFile");
							writer.WriteAttributeString("Name", Path.GetFileName(file));
							writer.WriteAttributeString("Deleted", File.GetLastWriteTimeUtc(file).ToFileTimeUtc().ToString(CultureInfo.InvariantCulture));
							writer.WriteEndElement();
						}
					}
					writer.WriteEndElement();
				}
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Each file asked for: its name, size, time and bytes; a missing one fails the request.
		/// </summary>
		static byte[] Get(Request request, string folder, out string error)
		{
			error = null;
			List<string> names = ((IEnumerable)request.Json()["Filenames"]).Cast<object>().Select(o => (string)o).ToList();
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				foreach (string name in names)
				{
					string file = ExistingFile(folder, name, out error);
					if (file == null)
						return null;
					byte[] contents = File.ReadAllBytes(file);
					writer.Write(name);
					writer.Write(contents.Length);
					writer.Write(Time(file).ToFileTimeUtc());
					writer.Write(contents);
				}
				writer.Flush();
				return stream.ToArray();
			}
		}

		/// <summary>
		/// The file named by the query's filename: its bytes alone.
		/// </summary>
		static byte[] GetOne(Request request, string folder, out string error)
		{
			string file = ExistingFile(folder, request.Query["filename"], out error);
			return file == null ? null : File.ReadAllBytes(file);
		}

		/// <summary>
		/// The path of a stored file, or null with the error: a name that is no plain file name, or no such file.
		/// </summary>
		static string ExistingFile(string folder, string name, out string error)
		{
			error = null;
			if (!GoodName(name))
				error = "filename_malformed";
			else if (!File.Exists(Path.Combine(folder, name)))
				error = "notfound";
			return error == null ? Path.Combine(folder, name) : null;
		}

		/// <summary>
		/// Body: an Int32 count, then each file's name, time and bytes. With a time to verify, a file
		/// already stored at another time is refused (lastmodified) and nothing is written.
		/// </summary>
		static byte[] Put(Request request, string folder, string deleted, DateTime? verify, out string error)
		{
			error = null;
			BinaryReader reader = new BinaryReader(new MemoryStream(request.Body), Encoding.UTF8);
			int count = reader.ReadInt32();
			List<Tuple<string, DateTime, byte[]>> files = new List<Tuple<string, DateTime, byte[]>>();
			for (int i = 0; i < count; i++)
			{
				string name = reader.ReadString();
				DateTime time = DateTime.FromFileTimeUtc(reader.ReadInt64());
				int length = reader.ReadInt32();
				if (length > MaximumFileSize)
				{
					error = "filesize";
					return null;
				}
				files.Add(Tuple.Create(name, time, reader.ReadBytes(length)));
			}
			foreach (Tuple<string, DateTime, byte[]> file in files)
			{
				if (!GoodName(file.Item1))
				{
					error = "filename_malformed";
					return null;
				}
				if (!Matches(Path.Combine(folder, file.Item1), verify))
				{
					error = "lastmodified";
					return null;
				}
			}
			foreach (Tuple<string, DateTime, byte[]> file in files)
			{
				string path = Path.Combine(folder, file.Item1);
				File.WriteAllBytes(path, file.Item3);
				File.SetLastWriteTimeUtc(path, file.Item2);
				File.WriteAllText(TimeFile(path), file.Item2.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture));
				File.Delete(Path.Combine(deleted, file.Item1));
			}
			return new byte[0];
		}

		/// <summary>
		/// Body: JSON {"Files": [{"Filename", "DeletedTimestamp"}]}; a file not stored is skipped.
		/// </summary>
		static byte[] Delete(Request request, string folder, string deleted, DateTime? verify, out string error)
		{
			error = null;
			List<Dictionary<string, object>> files = ((IEnumerable)request.Json()["Files"]).Cast<Dictionary<string, object>>().ToList();
			foreach (Dictionary<string, object> file in files)
			{
				string name = file["Filename"] as string;
				if (!GoodName(name))
				{
					error = "filename_malformed";
					return null;
				}
				if (!Matches(Path.Combine(folder, name), verify))
				{
					error = "lastmodified";
					return null;
				}
			}
			foreach (Dictionary<string, object> file in files)
			{
				string name = (string)file["Filename"];
				string path = Path.Combine(folder, name);
				if (!File.Exists(path))
					continue;
				File.Delete(path);
				File.Delete(TimeFile(path));
				DateTime when = DateTime.UtcNow;
				object stamp;
				DateTime given;
				if (file.TryGetValue("DeletedTimestamp", out stamp) && stamp != null
					&& DateTime.TryParse(stamp.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out given)
					&& given.Year > 1601)
					when = given.ToUniversalTime();
				string marker = Path.Combine(deleted, name);
				File.WriteAllBytes(marker, new byte[0]);
				File.SetLastWriteTimeUtc(marker, when);
			}
			return new byte[0];
		}

		/// <summary>
		/// Body: JSON {"OldFilename", "NewFilename"}; the file keeps its time.
		/// </summary>
		static byte[] Move(Request request, string folder, DateTime? verify, out string error)
		{
			error = null;
			Dictionary<string, object> json = request.Json();
			string from = json["OldFilename"] as string, to = json["NewFilename"] as string;
			if (!GoodName(from) || !GoodName(to))
			{
				error = "filename_malformed";
				return null;
			}
			string source = Path.Combine(folder, from), target = Path.Combine(folder, to);
			if (!File.Exists(source))
			{
				error = "notfound";
				return null;
			}
			if (!Matches(source, verify))
			{
				error = "lastmodified";
				return null;
			}
			if (File.Exists(target))
				File.Delete(target);
			File.Delete(TimeFile(target));
			File.Move(source, target);
			if (File.Exists(TimeFile(source)))
				File.Move(TimeFile(source), TimeFile(target));
			return new byte[0];
		}
	}
}
