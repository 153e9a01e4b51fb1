/*
 * Downloads two server listings one after the other and parses them into an AvailableData: first
 * an XML chart list, then a binary terrain list. GetFromServer runs the chart query and passes its
 * bytes to InterpretChartAvailability. That method walks the LatestAirData element and hands each
 * non-empty DataCountry over to ReadDataFiles, which shares the same XmlReader. Only after the
 * charts parse does the terrain query run, and InterpretTerrainAvailability decodes its result. A
 * parse failure in either step comes back to the caller only as a localized corruption message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Setup
{
    class AvailableData
    {
        public Version LatestSoftwareVersion;
        public DateTime LatestSoftwareVersionDate;
        public List<AvailableCountry> AvailableCountries;
        public List<AvailableTerrainFile> AvailableTerrain;

        /// <summary>
        /// Private, so instances of this class come only from GetFromServer.
        /// </summary>
        private AvailableData()
        {
        }

        /// <summary>
        /// Failures inside ExecuteAsync are not caught here and reach the caller unchanged; only
        /// parse failures are rewrapped.
        /// </summary>
        public static async Task<AvailableData> GetFromServer(InternetConnectivity connectivity)
        { 
            ServerQuery query1 = new ServerQuery(InternetConnectivity.GetUrlForApi("Chart/List"), "application/x-pelrozo-chartslist");
            var result = await query1.ExecuteAsync(connectivity, true);

            AvailableData data = new AvailableData();

            try
            {
                // The world chart size is parsed as a required attribute, but its value is
                // discarded.
                int worldSize;
                data.AvailableCountries = InterpretChartAvailability(new MemoryStream(result.DownloadedBytes), 
                    out data.LatestSoftwareVersion, out data.LatestSoftwareVersionDate, out worldSize);

                // A null list means there was no LatestAirData element; throwing sends it to the
                // same corruption message as a malformed document.
                if (data.AvailableCountries == null)
                    throw new Exception();
            }
            catch
            {
                // The original exception is dropped, so the caller gets only the localized text,
                // formatted with "Chart".
                throw new Exception(string.Format(LanguageStrings.NoticeWebDataCorruption, "Chart"));
            }

            ServerQuery query2 = new ServerQuery(InternetConnectivity.GetUrlForApi("Chart/Terrain"), "application/x-pelrozo-terrainlist");
            result = await query2.ExecuteAsync(connectivity, true);
            try
            {
                data.AvailableTerrain = InterpretTerrainAvailability(new MemoryStream(result.DownloadedBytes));
            }
            catch
            {
                throw new Exception(string.Format(LanguageStrings.NoticeWebDataCorruption, "Chart"));
            }

            return data;
        }

        /// <summary>
        /// The out values are set to 0.0, MinValue and 0 before any reading, so they are assigned
        /// even on the null return. A missing or malformed header attribute throws from the
        /// Version, long or int parse.
        /// </summary>
        public static List<AvailableCountry> InterpretChartAvailability(Stream stream,
           out Version latestSoftwareVersion, out DateTime latestSoftwareVersionDate, out int worldSize)
        {
            latestSoftwareVersion = new Version(0, 0);
            latestSoftwareVersionDate = DateTime.MinValue;
            worldSize = 0;

            var reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true });

            if (!reader.ReadToFollowing("LatestAirData"))
                return null;
            latestSoftwareVersion = new Version(reader.GetAttribute("LatestVersion"));
            // The attribute is a Windows file-time tick count, read as UTC.
            latestSoftwareVersionDate = DateTime.FromFileTimeUtc(long.Parse(reader.GetAttribute("LatestVersionDate"), CultureInfo.InvariantCulture));
            worldSize = int.Parse(reader.GetAttribute("WorldChartSize"), CultureInfo.InvariantCulture);

            List<AvailableCountry> list = new List<AvailableCountry>();

            while (reader.Read())
            {
                // Stops at the closing LatestAirData tag, so anything after it is ignored.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "LatestAirData")
                    break;

                // A self-closing DataCountry produces no EndElement node, so ReadDataFiles would
                // run on into later countries looking for one; such entries are skipped.
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "DataCountry" && !reader.IsEmptyElement)
                {
                    int id = int.Parse(reader.GetAttribute("ID"), CultureInfo.InvariantCulture);
                    AvailableCountry country = new AvailableCountry(id, reader.GetAttribute("Name"),
                        reader.GetAttribute("TerrainData"), reader.GetAttribute("HighResTerrainTiles"));
                    // Moves the shared reader to this country's end tag, so the outer loop resumes
                    // at the next sibling.
                    ReadDataFiles(reader, id, country.Charts);
                    list.Add(country);
                }
            }

            return list;
        }

        /// <summary>
        /// Reads nodes until the matching &lt;/DataCountry&gt; or the end of the stream, and turns
        /// each DataFile element into a ChartFile tagged with the country ID.
        /// </summary>
        private static void ReadDataFiles(XmlReader reader, int countryID, List<ChartFile> list)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "DataCountry")
                    return;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "DataFile")
                {
                    ChartFile file = ChartFile.FromXmlMetadata(reader, countryID);
                    list.Add(file);
                }
            }
        }

        /// <summary>
        /// Layout: an int32 signature, an int32 and a length-prefixed string that are skipped, an
        /// int32 count, then count pairs of name and int32 size. Entries that match neither suffix
        /// are dropped, so the list can be shorter than count. Disposing the BinaryReader also
        /// closes the stream.
        /// </summary>
        static List<AvailableTerrainFile> InterpretTerrainAvailability(Stream stream)
        {
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
            {
                if (reader.ReadInt32() != 883224866)
                    throw new Exception("Corrupted terrain availability.");

                reader.ReadInt32(); // ignore
                reader.ReadString(); // ignore

                int count = reader.ReadInt32();

                List<AvailableTerrainFile> list = new List<AvailableTerrainFile>(count);

                for (int i = 0; i < count; i++)
                {
                    string name = reader.ReadString();
                    int size = reader.ReadInt32();

                    // A name cannot end in both .GZ and .ZIP, so each entry is added at most once.
                    if (name.EndsWith(".DEM.GZ", StringComparison.InvariantCultureIgnoreCase))
                    {
                        AvailableTerrainFile avail = AvailableTerrainFile.FromKnownSrtm30Tile(name, size);
                        list.Add(avail);
                    }

                    if (name.EndsWith(Srtm3Dem.EXTENSION + ".ZIP", StringComparison.InvariantCultureIgnoreCase))
                    {
                        AvailableTerrainFile avail = AvailableTerrainFile.FromKnownSrtm3Tile(name, size);
                        list.Add(avail);
                    }
                }

                return list;
            }
        }
    }
}
