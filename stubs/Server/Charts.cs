// Local replacement for the program's server: the chart list and chart packages (charts/*.skydata,
// without the scenery the program already holds when it is the same), the latest software version
// (software/version.txt) and the terrain tiles (terrain/*.HGT.ZIP, terrain/*.DEM.GZ) of the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Garvelix.PelroZo.Server
{
	static class Charts
	{
		public static void Handle(Request request)
		{
			string api = request.Api;
			if (api == "Chart/List")
				request.Reply(List(), "application/x-pelrozo-chartslist");
			else if (api == "Chart/Terrain")
				request.Reply(TerrainList(), "application/x-pelrozo-terrainlist");
			else if (api.StartsWith("Chart/Terrain/", StringComparison.Ordinal))
				request.ReplyFile(Program.Data("terrain", Program.SafeName(api.Substring(14))), "application/x-skydemon-terrainfile");
			else
				Package(request, Program.Data("charts", Program.SafeName(api.Substring(6))));
		}

		/// <summary>
		/// A package. When the program sends the hash and length of the scenery it holds
		/// (sceneryhash, scenerylength) and the package's scenery is the same, the scenery is left
		/// out and the headers say where it goes; otherwise the whole package is sent.
		/// </summary>
		static void Package(Request request, string path)
		{
			int start, end;
			string hash = request.Query["sceneryhash"];
			if (hash == null || !File.Exists(path) || !FindScenery(path, out start, out end)
				|| request.Query["scenerylength"] != (end - start).ToString(CultureInfo.InvariantCulture))
			{
				request.ReplyFile(path, "application/x-skydemon-chartfile");
				return;
			}
			byte[] package = File.ReadAllBytes(path);
			string own;
			using (SHA1 sha1 = SHA1.Create())
				own = string.Concat(sha1.ComputeHash(package, start, end - start).Select(b => b.ToString("x2")));
			if (own != hash)
			{
				request.ReplyFile(path, "application/x-skydemon-chartfile");
				return;
			}
			Console.WriteLine("  scenery kept by the client: " + (end - start) + " bytes at " + start);
			request.Response.Headers["X-SkyDemon-SceneryOffset"] = start.ToString(CultureInfo.InvariantCulture);
			request.Response.Headers["X-SkyDemon-SceneryHash"] = hash;
			request.Reply(package.Take(start).Concat(package.Skip(end)).ToArray(), "application/x-skydemon-chartfile");
		}

		/// <summary>
		/// The run of scenery (.SKG) entries of a package, from the first one's entry header to the
		/// end of the last one's contents; false when there is none or other entries lie between.
		/// </summary>
		static bool FindScenery(string file, out int start, out int end)
		{
			start = end = -1;
			using (BinaryReader reader = new BinaryReader(File.OpenRead(file), Encoding.UTF8))
			{
				if (reader.ReadInt32() != 858030012)
					return false;
				int version = reader.ReadInt32();
				reader.BaseStream.Seek(8 + 3 * 8, SeekOrigin.Current); // country, part, three times
				reader.ReadString(); // name
				reader.ReadByte(); // quality
				if (version >= 7)
				{
					reader.ReadString(); // category
					reader.ReadString(); // product code
				}
				bool after = false;
				while (reader.BaseStream.Position < reader.BaseStream.Length)
				{
					int entry = (int)reader.BaseStream.Position;
					reader.ReadBoolean();
					bool scenery = reader.ReadString().EndsWith(".SKG", StringComparison.OrdinalIgnoreCase);
					int length = reader.ReadInt32();
					reader.BaseStream.Seek(length, SeekOrigin.Current);
					if (scenery && after)
						return false;
					if (scenery && start == -1)
						start = entry;
					if (scenery)
						end = (int)reader.BaseStream.Position;
					after |= !scenery && start != -1;
				}
				return start != -1;
			}
		}

		/// <summary>
		/// The header of a package, as SkyDataManager reads it.
		/// </summary>
		class Header
		{
			public string Filename;
			public int Country;
			public int Part;
			public long Produced;
			public long ValidTo;
			public string Name;
			public long Size;
		}

		static Header ReadHeader(string file)
		{
			using (BinaryReader reader = new BinaryReader(File.OpenRead(file), Encoding.UTF8))
			{
				if (reader.ReadInt32() != 858030012)
					return null;
				reader.ReadInt32(); // format version
				Header header = new Header { Filename = Path.GetFileName(file), Size = reader.BaseStream.Length };
				header.Country = reader.ReadInt32();
				header.Part = reader.ReadInt32();
				header.Produced = reader.ReadInt64();
				reader.ReadInt64(); // valid from
				header.ValidTo = reader.ReadInt64();
				header.Name = reader.ReadString();
				return header;
			}
		}

		/// <summary>
		/// The newest package of each country and part; countries are named in charts/countries.txt
		/// ("id name" a line) when it is there. The latest software version is the one in
		/// software/version.txt ("major.minor.build"); without it, 0.0, so no update is offered.
		/// </summary>
		static byte[] List()
		{
			Dictionary<int, string> names = new Dictionary<int, string>();
			string countries = Program.Data("charts", "countries.txt");
			if (File.Exists(countries))
			{
				foreach (string line in File.ReadAllLines(countries))
				{
					string[] parts = line.Trim().Split(new[] { ' ', '\t' }, 2);
					int id;
					if (parts.Length == 2 && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
						names[id] = parts[1].Trim();
				}
			}

			List<Header> headers = new List<Header>();
			if (Directory.Exists(Program.Data("charts")))
			{
				foreach (string file in Directory.GetFiles(Program.Data("charts"), "*.skydata"))
				{
					Header header;
					try
					{
						header = ReadHeader(file);
					}
					catch (EndOfStreamException)
					{
						header = null;
					}
					if (header != null)
						headers.Add(header);
				}
			}
			List<Header> latest = headers.GroupBy(h => new { h.Country, h.Part })
				.Select(g => g.OrderByDescending(h => h.Produced).First()).ToList();

			string version = Program.Data("software", "version.txt");
			List<string> terrain = TerrainFiles();
			string lowRes = string.Join(",", terrain.Where(t => t.EndsWith(".DEM.GZ", StringComparison.OrdinalIgnoreCase)));
			List<string> highRes = new List<string>();
			foreach (string tile in terrain)
			{
				int latitude, longitude;
				if (ParseSrtm3Tile(tile, out latitude, out longitude))
					highRes.Add(latitude + "," + longitude + "," + longitude);
			}

			using (MemoryStream stream = new MemoryStream())
			{
				using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
				{
					writer.WriteStartElement("LatestAirData");
					writer.WriteAttributeString("LatestVersion", File.Exists(version) ? File.ReadAllText(version).Trim() : "0.0");
					writer.WriteAttributeString("LatestVersionDate", DateTime.UtcNow.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WorldChartSize", "0");
					foreach (IGrouping<int, Header> country in latest.GroupBy(h => h.Country).OrderBy(g => g.Key))
					{
						string name;
						if (!names.TryGetValue(country.Key, out name))
							name = "Country " + country.Key.ToString(CultureInfo.InvariantCulture);
						writer.WriteStartElement("DataCountry");
						writer.WriteAttributeString("ID", country.Key.ToString(CultureInfo.InvariantCulture));
						writer.WriteAttributeString("Name", name);
						writer.WriteAttributeString("TerrainData", lowRes);
						if (highRes.Count != 0)
							writer.WriteAttributeString("HighResTerrainTiles", string.Join(",", highRes));
						foreach (Header header in country.OrderBy(h => h.Part))
						{
							writer.WriteStartElement("DataFile");
							writer.WriteAttributeString("Filename", header.Filename);
							writer.WriteAttributeString("Part", header.Part.ToString(CultureInfo.InvariantCulture));
							writer.WriteAttributeString("Name", header.Name);
							writer.WriteAttributeString("Size", header.Size.ToString(CultureInfo.InvariantCulture));
							writer.WriteAttributeString("Produced", header.Produced.ToString(CultureInfo.InvariantCulture));
							writer.WriteAttributeString("ValidTo", header.ValidTo.ToString(CultureInfo.InvariantCulture));
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				return stream.ToArray();
			}
		}

		static List<string> TerrainFiles()
		{
			if (!Directory.Exists(Program.Data("terrain")))
				return new List<string>();
			return Directory.GetFiles(Program.Data("terrain")).Select(Path.GetFileName)
				.Where(n => n.EndsWith(".DEM.GZ", StringComparison.OrdinalIgnoreCase) || n.EndsWith(".HGT.ZIP", StringComparison.OrdinalIgnoreCase))
				.OrderBy(n => n, StringComparer.Ordinal).ToList();
		}

		/// <summary>
		/// "N50W002.HGT.ZIP" gives latitude 50, longitude -2.
		/// </summary>
		static bool ParseSrtm3Tile(string name, out int latitude, out int longitude)
		{
			latitude = longitude = 0;
			if (name.Length != 15 || !name.EndsWith(".HGT.ZIP", StringComparison.OrdinalIgnoreCase))
				return false;
			if (!int.TryParse(name.Substring(1, 2), NumberStyles.None, CultureInfo.InvariantCulture, out latitude)
				|| !int.TryParse(name.Substring(4, 3), NumberStyles.None, CultureInfo.InvariantCulture, out longitude))
				return false;
			if (char.ToUpperInvariant(name[0]) == 'S')
				latitude = -latitude;
			if (char.ToUpperInvariant(name[3]) == 'W')
				longitude = -longitude;
			return true;
		}

		/// <summary>
		/// The layout AvailableData reads: marker, an int, a string, then (name, size) pairs.
		/// </summary>
		static byte[] TerrainList()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				List<string> files = TerrainFiles();
				writer.Write(883224866);
				writer.Write(1);
				writer.Write("terrain");
				writer.Write(files.Count);
				foreach (string file in files)
				{
					writer.Write(file);
					writer.Write((int)new FileInfo(Program.Data("terrain", file)).Length);
				}
				writer.Flush();
				return stream.ToArray();
			}
		}
	}
}
