using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// The UK postcode lookup. Its data is the optional uk.postcodes file in the documents folder,
	/// which the user downloads when a search that looks like a postcode finds nothing: a ZIP of
	/// "postcode,latitude,longitude" lines.
	/// </summary>
	internal class PostCodeSearch
	{
		/// <summary>
		/// A full postcode (outward code, optional space, inward code such as "SW1A 1AA") or an
		/// outward code alone ("SW1A", "M1").
		/// </summary>
		private static readonly Regex ukPostcode = new Regex(@"^[A-Z]{1,2}[0-9][0-9A-Z]?(\s*[0-9][A-Z]{2})?$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		private string documentsPath;
		private Dictionary<string, EarthPosition> postcodes;

		public PostCodeSearch(string documentsPath)
		{
			this.documentsPath = documentsPath;
		}

		public string UKPostcodeFile
		{
			get { return Path.Combine(documentsPath, "uk.postcodes"); }
		}

		public static bool IsUKPostcode(string text)
		{
			return text != null && ukPostcode.IsMatch(text.Trim());
		}

		/// <summary>
		/// The position of a postcode, or of the first postcode of an outward code given alone;
		/// EarthPosition.Unknown when the text is no postcode or the file lacks it. The file is read
		/// once, on the first search after it exists.
		/// </summary>
		public EarthPosition Search(string text)
		{
			if (!IsUKPostcode(text) || !File.Exists(UKPostcodeFile))
				return EarthPosition.Unknown;

			lock (this)
			{
				if (postcodes == null)
					postcodes = Load(UKPostcodeFile);
			}

			EarthPosition position;
			return postcodes.TryGetValue(Key(text), out position) ? position : EarthPosition.Unknown;
		}

		private static string Key(string postcode)
		{
			return Regex.Replace(postcode, @"\s", string.Empty).ToUpperInvariant();
		}

		private static Dictionary<string, EarthPosition> Load(string file)
		{
			var result = new Dictionary<string, EarthPosition>();
			using (ZipArchive zip = new ZipArchive(File.OpenRead(file)))
			{
				foreach (ZipArchiveEntry entry in zip.Entries)
				{
					using (StreamReader reader = new StreamReader(entry.Open()))
					{
						string line;
						while ((line = reader.ReadLine()) != null)
						{
							string[] fields = line.Split(',');
							double latitude, longitude;
							if (fields.Length < 3 || !IsUKPostcode(fields[0])
								|| !double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
								|| !double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
								continue;

							string key = Key(fields[0]);
							result[key] = new EarthPosition(longitude, latitude);
							// The inward code is always a digit and two letters.
							if (key.Length > 4 && !result.ContainsKey(key.Substring(0, key.Length - 3)))
								result[key.Substring(0, key.Length - 3)] = new EarthPosition(longitude, latitude);
						}
					}
				}
			}
			return result;
		}
	}
}
