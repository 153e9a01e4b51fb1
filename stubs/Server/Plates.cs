// Local replacement for the program's server: the plate index. plates/index.xml of the data folder
// holds the plates kept (an AirfieldPlateIndex: Publishers, then Airfield elements with their
// Plate elements); a search answers the airfields of the country or the product asked for, each
// plate's Size being that of its plates/<ID>.pdf.
using System;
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
			string[] parts = request.Api.Split('/');
			string index = Program.Data("plates", "index.xml");
			if (parts.Length != 3 || (parts[1] != "SearchByAip" && parts[1] != "SearchByProduct"))
			{
				request.Reply("Unknown plate request", "text/plain", 404);
				return;
			}

			XElement kept = File.Exists(index) ? XDocument.Load(index).Root : new XElement("AirfieldPlateIndex");
			XElement answer = new XElement("AirfieldPlateIndex", kept.Elements("Publishers"));
			foreach (XElement airfield in kept.Elements("Airfield"))
			{
				bool wanted = parts[1] == "SearchByAip"
					? string.Equals((string)airfield.Attribute("CountryCode"), parts[2], StringComparison.OrdinalIgnoreCase)
					: airfield.Elements("Plate").Any(p => Guid.TryParse((string)p.Attribute("ProductCode"), out Guid code) && code == new Guid(parts[2]));
				if (!wanted)
					continue;
				XElement copy = new XElement(airfield);
				foreach (XElement plate in copy.Elements("Plate"))
				{
					string pdf = Program.Data("plates", (string)plate.Attribute("ID") + ".pdf");
					plate.SetAttributeValue("Size", File.Exists(pdf) ? new FileInfo(pdf).Length : 0);
				}
				answer.Add(copy);
			}

			MemoryStream compressed = new MemoryStream();
			using (DeflateStream deflate = new DeflateStream(compressed, CompressionMode.Compress))
				answer.Save(deflate);
			request.Reply(compressed.ToArray(), "application/x-skydemon-plateindex");
		}
	}
}
