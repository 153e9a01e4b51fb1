/*
 * Checks how a TemporaryFile that was written in pieces is finally placed in its destination
 * folder. A ZIP holding the expected entry is unpacked, a gzip stream is inflated, and any other
 * file is moved as written. Each test instance gets its own folder under the system temp path,
 * created in the constructor and deleted with its contents in Dispose, so tests never share files.
 * Download feeds the bytes in 1000-byte slices before Move is called, which is the order the class
 * is used in.
 */
using System;
using System.IO;
using System.IO.Compression;
using Garvelix.PelroZo.Setup;
using Xunit;

namespace GarvelixPelroZo.Tests.Setup
{
    public class TerrainDownloadTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID in N format (32 hex digits, no dashes) keeps each test's folder distinct.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "io-terrain-" + Guid.NewGuid().ToString("N"));

        public TerrainDownloadTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // A download as the server sends an SRTM3 tile: a ZIP holding one entry.
        static byte[] Zip(string entryName, byte[] contents)
        {
            var stream = new MemoryStream();
            // leaveOpen is true, so disposing the archive writes its central directory into the
            // stream without closing it; ToArray then returns the finished ZIP.
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            using (Stream entry = archive.CreateEntry(entryName).Open())
                entry.Write(contents, 0, contents.Length);
            return stream.ToArray();
        }

        /// <summary>
        /// Math.Min cuts the last slice short: 2500 bytes arrive as writes of 1000, 1000 and 500.
        /// </summary>
        static void Download(TemporaryFile file, byte[] bytes)
        {
            // Arrives in pieces, as the download writes them.
            for (int i = 0; i < bytes.Length; i += 1000)
                file.Write(bytes, i, Math.Min(1000, bytes.Length - i));
        }

        [Fact]
        public void ADownloadedTerrainTileIsUnpackedIntoTheChartsFolder()
        {
            byte[] tile = new byte[2884802];
            // Seed 1 makes the tile's contents the same on every run.
            new Random(1).NextBytes(tile);
            string scratch = Path.Combine(folder, "N51W001.tmp");

            var file = new TemporaryFile(scratch, folder, "N51W001.HGT");
            Download(file, Zip("N51W001.HGT", tile));
            file.Move();

            Assert.Equal(tile, File.ReadAllBytes(Path.Combine(folder, "N51W001.HGT")));
            // Move uses up the scratch file once the tile is unpacked.
            Assert.False(File.Exists(scratch));
        }

        [Fact]
        public void ATileArchiveHoldingAnotherFileIsRefusedAndKept()
        {
            string scratch = Path.Combine(folder, "N51W002.tmp");
            var file = new TemporaryFile(scratch, folder, "N51W002.HGT");
            // The single entry's name differs from the expected file name.
            Download(file, Zip("N50W002.HGT", new byte[10]));

            // Move refuses with InvalidOperationException, writes nothing at the destination and
            // leaves the scratch file where it was.
            Assert.Throws<InvalidOperationException>(() => file.Move());
            Assert.False(File.Exists(Path.Combine(folder, "N51W002.HGT")));
            Assert.True(File.Exists(scratch));
        }

        [Fact]
        public void CoarseTerrainIsGunzippedAndOtherFilesAreMovedAsTheyAre()
        {
            byte[] dem = new byte[50000];
            new Random(2).NextBytes(dem);
            var gz = new MemoryStream();
            // leaveOpen keeps gz usable after the GZipStream is disposed, and disposing it flushes
            // the compressed data.
            using (var gzip = new GZipStream(gz, CompressionMode.Compress, true))
                gzip.Write(dem, 0, dem.Length);
            var demFile = new TemporaryFile(Path.Combine(folder, "a.tmp"), folder, "W020N90.DEM");
            Download(demFile, gz.ToArray());
            demFile.Move();
            Assert.Equal(dem, File.ReadAllBytes(Path.Combine(folder, "W020N90.DEM")));

            // A chart replaces the one already there.
            File.WriteAllText(Path.Combine(folder, "uk.skydata"), "old");
            var chart = new TemporaryFile(Path.Combine(folder, "b.tmp"), folder, "uk.skydata");
            Download(chart, new byte[] { 1, 2, 3 });
            chart.Move();
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "uk.skydata")));
            // The scratch file is gone once the chart is moved over the old one.
            Assert.False(File.Exists(Path.Combine(folder, "b.tmp")));
        }
    }
}
