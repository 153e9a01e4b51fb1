using System.IO;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// A file embedded in a chart package.
    /// </summary>
    public class ChartFileEmbeddedFile
    {
        private ChartFile chart;
        private SkyDataPackedFile packedFile;

        internal ChartFileEmbeddedFile(ChartFile chart, SkyDataPackedFile packedFile)
        {
            this.chart = chart;
            this.packedFile = packedFile;
        }

        /// <summary>
        /// The package that holds the file.
        /// </summary>
        public ChartFile Chart { get { return chart; } }
        public string Filename { get { return packedFile.Filename; } }

        /// <summary>
        /// Where the file's stored bytes start in the package.
        /// </summary>
        public long ContentOffset { get { return packedFile.Offset; } }

        /// <summary>
        /// Opens the file's contents from a stream over its package: a view of the package for a
        /// stored file, which leaves the package stream open when closed, or the unpacked bytes
        /// for a compressed one.
        /// </summary>
        public Stream Read(Stream chartStream)
        {
            return SkyDataManager.ReadFileFromStream(chartStream, packedFile, PackedFileStreamType.Disk);
        }
    }
}
