// Local replacement for the program's server: the plate index. plates/index.xml of the data folder
// holds the plates kept (an AirfieldPlateIndex: Publishers, then Airfield elements with their
// Plate elements); a search answers the airfields of the country or the product asked for, each
// plate's Size being that of its plates/<ID>.pdf; Plate/Products lists the plates' products;
// Bulletin/Refresh asks for airfields' plates.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Garvelix.PelroZo.Server
{
	static class Plates
	{
		public static void Handle(Request request)
		{
			if (request.Api == "Plate/Products")
			{
				Products(request);
				return;
			}
			string[] parts = request.Api.Split('/');
			if (parts.Length != 3 || (parts[1] != "SearchByAip" && parts[1] != "SearchByProduct"))
			{
				request.Reply("Unknown plate request", "text/plain", 404);
				return;
			}

			Guid product = parts[1] == "SearchByProduct" ? new Guid(parts[2]) : Guid.Empty;
			XElement answer = Select(airfield => parts[1] == "SearchByAip"
				? string.Equals((string)airfield.Attribute("CountryCode"), parts[2], StringComparison.OrdinalIgnoreCase)
				: airfield.Elements("Plate").Any(p => Guid.TryParse((string)p.Attribute("ProductCode"), out Guid code) && code == product));

			MemoryStream compressed = new MemoryStream();
			using (DeflateStream deflate = new DeflateStream(compressed, CompressionMode.Compress))
				answer.Save(deflate);
			request.Reply(compressed.ToArray(), "application/x-skydemon-plateindex");
		}

		/// <summary>
		/// Plate/Products: the products of the kept plates (their ProductCode), each named by the
		/// publisher of its first plate, with its number of plates.
		/// </summary>
		static void Products(Request request)
		{
			string index = Program.Data("plates", "index.xml");
			XElement kept = File.Exists(index) ? XDocument.Load(index).Root : new XElement("AirfieldPlateIndex");
			var publishers = kept.Elements("Publishers").Elements("Publisher").ToDictionary(p => (string)p.Attribute("ID"), p => (string)p.Attribute("Name"));
			XElement answer = new XElement("AirfieldPlateProducts");
			foreach (var product in kept.Elements("Airfield").Elements("Plate").GroupBy(p => (string)p.Attribute("ProductCode")))
			{
				string name;
				publishers.TryGetValue((string)product.First().Attribute("Publisher") ?? string.Empty, out name);
				answer.Add(new XElement("PlateProduct", new XAttribute("ProductCode", product.Key),
					new XAttribute("Name", name ?? product.Key), new XAttribute("PlateCount", product.Count())));
			}
			using (MemoryStream stream = new MemoryStream())
			{
				answer.Save(stream);
				request.Reply(stream.ToArray(), "application/x-skydemon-plateproducts");
			}
		}

		/// <summary>
		/// Bulletin/Refresh request: (ICAO, Int64 position) an airfield. Reply: the index of those
		/// airfields, found by ICAO or position.
		/// </summary>
		public static byte[] Answer(byte[] record)
		{
			HashSet<string> icaos = new HashSet<string>();
			HashSet<long> positions = new HashSet<long>();
			for (int offset = 0; offset + 11 <= record.Length; offset += 11)
			{
				if (record[offset] != 0 || record[offset + 1] != 0 || record[offset + 2] != 0)
					icaos.Add(Bulletins.ReadIcao(record, offset));
				positions.Add(BitConverter.ToInt64(record, offset + 3));
			}
			XElement answer = Select(airfield => icaos.Contains((string)airfield.Attribute("ICAO") ?? string.Empty)
				|| (airfield.Attribute("Position") != null && positions.Contains((long)airfield.Attribute("Position"))));
			using (MemoryStream stream = new MemoryStream())
			{
				answer.Save(stream);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// The publishers and the kept airfields chosen, each plate's Size being its PDF's.
		/// </summary>
		static XElement Select(Func<XElement, bool> wanted)
		{
			string index = Program.Data("plates", "index.xml");
			XElement kept = File.Exists(index) ? XDocument.Load(index).Root : new XElement("AirfieldPlateIndex");
			XElement answer = new XElement("AirfieldPlateIndex", kept.Elements("Publishers"));
			foreach (XElement airfield in kept.Elements("Airfield").Where(wanted))
			{
				XElement copy = new XElement(airfield);
				foreach (XElement plate in copy.Elements("Plate"))
				{
					string pdf = Program.Data("plates", (string)plate.Attribute("ID") + ".pdf");
					plate.SetAttributeValue("Size", File.Exists(pdf) ? new FileInfo(pdf).Length : 0);
				}
				answer.Add(copy);
			}
			return answer;
		}
	}
}
