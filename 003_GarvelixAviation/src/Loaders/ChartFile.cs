using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// A chart package (.skydata): its header and the table of the files embedded in it, read
    /// by SkyDataManager, or a chart offered for download, described in the server's list.
    /// </summary>
    public class ChartFile
    {
        private List<ChartFileEmbeddedFile> embeddedFiles = new List<ChartFileEmbeddedFile>();

        private ChartFile()
        {
        }

        public string Filename { get; private set; }
        public int Country { get; private set; }
        public int Part { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// When the chart was made (UTC); the newest chart of a country and part wins.
        /// </summary>
        public DateTime Produced { get; private set; }
        public DateTime ValidTo { get; private set; }

        /// <summary>
        /// The size of the package, in bytes.
        /// </summary>
        public int Size { get; private set; }

        /// <summary>
        /// The files embedded in the package, in package order; empty for a chart from the
        /// server's list.
        /// </summary>
        public IEnumerable<ChartFileEmbeddedFile> EmbeddedFiles { get { return embeddedFiles; } }

        /// <summary>
        /// Reads the header and the table of embedded files of a package from its start. Returns
        /// null when the stream is not a chart package or ends inside the header.
        /// </summary>
        public static ChartFile FromFile(string filename, Stream stream)
        {
            SkyDataHeaders headers = SkyDataManager.ReadHeadersOrNullFromStream(filename, stream);
            if (headers == null)
                return null;

            ChartFile chart = new ChartFile
            {
                Filename = filename,
                Country = headers.Country,
                Part = headers.Part,
                Name = headers.Name,
                Produced = headers.Produced,
                ValidTo = headers.ValidTo,
                Size = (int)stream.Length,
            };
            foreach (SkyDataPackedFile packedFile in SkyDataManager.ReadFilesFromStream(stream, chart))
                chart.embeddedFiles.Add(new ChartFileEmbeddedFile(chart, packedFile));
            return chart;
        }

        /// <summary>
        /// The newest package of each country and part among the .skydata files of a folder, as
        /// SkyDataManager picks them; files that cannot be read are left out.
        /// </summary>
        public static IEnumerable<ChartFile> GetOnlyLatestCharts(string path)
        {
            List<ChartFile> charts = new List<ChartFile>();
            foreach (SkyDataHeaders headers in SkyDataManager.GetLatestCharts(FileSystem.GetFiles(path, "*.skydata")))
            {
                try
                {
                    using (Stream stream = FileSystem.OpenReadStream(headers.Filename))
                    {
                        ChartFile chart = stream != null ? FromFile(headers.Filename, stream) : null;
                        if (chart != null)
                            charts.Add(chart);
                    }
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (InvalidDataException)
                {
                    // A table of embedded files that runs past the end of the package.
                }
            }
            return charts;
        }

        /// <summary>
        /// Reads a chart of the server's list from a DataFile element, whose attributes name the
        /// package file, its part, name, size in bytes and production time (a Windows file time,
        /// UTC, as in the package header).
        /// </summary>
        public static ChartFile FromXmlMetadata(XmlReader reader, int countryID)
        {
            return new ChartFile
            {
                Filename = reader.GetAttribute("Filename"),
                Country = countryID,
                Part = int.Parse(reader.GetAttribute("Part"), CultureInfo.InvariantCulture),
                Name = reader.GetAttribute("Name"),
                Produced = DateTime.FromFileTimeUtc(long.Parse(reader.GetAttribute("Produced"), CultureInfo.InvariantCulture)),
                ValidTo = reader.GetAttribute("ValidTo") != null ? DateTime.FromFileTimeUtc(long.Parse(reader.GetAttribute("ValidTo"), CultureInfo.InvariantCulture)) : DateTime.MaxValue,
                Size = int.Parse(reader.GetAttribute("Size"), CultureInfo.InvariantCulture),
            };
        }
    }
}
