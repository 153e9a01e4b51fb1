/*
 * Tests the airfield plate cache and plate list. Each test gets its own temporary folder, a
 * PlateDownloadManager whose connectivity queue runs every operation at once, and a
 * PlateFileManager over that folder linked to the manager. Dispose removes the folder. The tests
 * cover a plate replaced by a new edition, the order plates are listed in, the filtering screen
 * under IFR, and dates surviving serialization under a Thai culture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Briefing
{
    public class PlateCacheTests : IDisposable
    {
        /// <summary>
        /// Runs queued operations and UI actions synchronously on the calling thread, and lets
        /// every file load, so the queue's work is done before the next line of a test runs.
        /// </summary>
        class ImmediateHost : IDataManagerHost
        {
            public void EnqueueOperation(Action operation) { operation(); }
            public bool RunOnUIThread(Action action) { action(); return true; }
            public bool CanLoadData(ChartFileEmbeddedFile file) { return true; }
        }

        static readonly AirfieldPlatePublisher Aip = new AirfieldPlatePublisher(1, "UK AIP");
        static readonly IcaoEntity Lydd = IcaoEntity.GetIcaoEntity("EGMD");

        /// <summary>
        /// The GUID in "N" form gives 32 hex digits without hyphens, so each test instance gets a
        /// separate cache folder.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "brief-plates-" + Guid.NewGuid().ToString("N"));
        readonly PlateDownloadManager plates;
        readonly PlateFileManager files;

        public PlateCacheTests()
        {
            // The licensing plan file's path lies inside the per-test folder, so this file is not
            // shared between tests either.
            var licensing = new LicensingService(Path.Combine(folder, PelroZoLicensing.PLANFILENAME));
            var queue = new ConnectivityQueue(new ImmediateHost(), new InternetConnectivity("PelroZo", "1.0", licensing));
            plates = new PlateDownloadManager(queue.Connectivity, new BulletinDownloadManager(queue));
            files = new PlateFileManager(folder);
            // The file manager is linked to the download manager here. The edition checks in the
            // first test depend on it seeing the plates that MergeResults brings in.
            files.Initialize(plates);
        }

        public void Dispose()
        {
            // Deletes recursively, so saved PDFs and any other files go with the folder.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Two plates with the same name and type but different ids act as two editions of one
        /// document. Expiry is 28 days after the effective date: 2026-01-01 gives 2026-01-29, which
        /// the Thai-calendar test checks.
        /// </summary>
        static AirfieldPlate Plate(int id, string name, AirfieldDocumentType type, DateTime effective)
        {
            return new AirfieldPlate(id, Aip, Lydd, long.MinValue, name, "EGMD_" + name + ".pdf", "AIP|EG|AD", 1000, Guid.Empty, effective, effective.AddDays(28), type, false);
        }

        /// <summary>
        /// Wraps the plates in a single result set for the same airfield, stamped with the current
        /// UTC time.
        /// </summary>
        static AirfieldPlateResults Results(params AirfieldPlate[] contents)
        {
            var results = new AirfieldPlateResults(Lydd, long.MinValue, Guid.Empty, null, DateTime.UtcNow);
            results.Results.AddRange(contents);
            return results;
        }

        [Fact]
        public void AReplacedPlateKeepsItsOldPdfUntilTheNewOneIsDownloaded()
        {
            AirfieldPlate first = Plate(1, "VAC", AirfieldDocumentType.VisualApproachChart, new DateTime(2026, 1, 1));
            // The first argument is the list of plates already known and the second is the fresh
            // results. Here nothing is known yet.
            plates.MergeResults(new List<AirfieldPlate>(), new[] { Results(first) });
            Assert.Equal(PlateCacheStatus.NotCached, files.GetPlateCacheStatus(first));
            files.SavePlateFile(first, new byte[] { 1 });
            Assert.Equal(PlateCacheStatus.CurrentVersionCached, files.GetPlateCacheStatus(first));

            // A new edition of the same document comes from the server.
            AirfieldPlate second = Plate(2, "VAC", AirfieldDocumentType.VisualApproachChart, new DateTime(2026, 1, 29));
            // The known list now holds the first edition. After the merge, plate id 2 replaces it,
            // and the PDF of the first edition is still reported as cached.
            plates.MergeResults(new List<AirfieldPlate> { first }, new[] { Results(second) });

            CachedPlateFile cached;
            Assert.Equal(PlateCacheStatus.OldVersionCached, files.GetPlateCacheStatus(second, out cached));
            Assert.False(cached.Current);
            Assert.Equal(new DateTime(2026, 1, 1), cached.EffectiveDate);
            Assert.Same(second, plates.FindPlate(2));

            // Downloading the new edition drops the old one.
            string temp = Path.GetTempFileName();
            File.WriteAllBytes(temp, new byte[] { 2 });
            files.SavePlateFile(second, temp);
            Assert.Equal(PlateCacheStatus.CurrentVersionCached, files.GetPlateCacheStatus(second));
            // Once the new edition is saved, the folder holds exactly one file, named after the
            // new plate's id.
            Assert.Equal(new[] { "2.pdf" }, Directory.GetFiles(folder).Select(Path.GetFileName));

            Assert.True(files.DeletePlateFile(second));
            Assert.Equal(PlateCacheStatus.NotCached, files.GetPlateCacheStatus(second));
            // A second delete finds nothing and returns false instead of throwing.
            Assert.False(files.DeletePlateFile(second));
        }

        [Fact]
        public void PlatesAreListedArrivalChartsFirstThenByName()
        {
            DateTime effective = new DateTime(2026, 1, 1);
            // The input is deliberately out of order. The expected result puts visual approach
            // charts first, sorted by name so North comes before South. Then come the instrument
            // approach chart, the aerodrome chart and the textual data.
            var sorted = PlateDownloadManager.SortAirfieldPlates(new[]
            {
                Plate(1, "Textual Data", AirfieldDocumentType.TextualInformation, effective),
                Plate(2, "Aerodrome Chart", AirfieldDocumentType.AerodromeChart, effective),
                Plate(3, "VAC South", AirfieldDocumentType.VisualApproachChart, effective),
                Plate(4, "ILS 03", AirfieldDocumentType.InstrumentApproachChart, effective),
                Plate(5, "VAC North", AirfieldDocumentType.VisualApproachChart, effective),
            });

            Assert.Equal(new[] { "VAC North", "VAC South", "ILS 03", "Aerodrome Chart", "Textual Data" }, sorted.Select(p => p.Name));
        }

        [Fact]
        public void TheFilteringScreenOpensWithIfrOnAndShowsTheInstrumentChartsAsIfrSetsThem()
        {
            BriefingRoute.Run(ui =>
            {
                // The planning options belong to the shared environment, so the IFR flag is saved
                // here and restored in the finally block. Otherwise the change would carry into
                // later tests.
                var planning = ui.Environment.Options.PlanningOptions;
                bool ifr = planning.Ifr;
                try
                {
                    planning.Ifr = true;
                    var screen = new PlateFilteringScreen(ui.Environment.Options.PlateFilteringOptions);
                    screen.Populate();
                    var approach = GarvelixPelroZo.Tests.UI.SettingsTests.Item<TableViewSwitchItem>(screen, "Instrument Approach Charts");
                    Assert.True(approach.Switch.Checked);
                    // With IFR on, the instrument approach switch is forced on and disabled, so
                    // the user cannot turn it off.
                    Assert.False(approach.Switch.Enabled);
                }
                finally
                {
                    planning.Ifr = ifr;
                }
            });
        }

        [Fact]
        public void SavedPlatesKeepTheirDatesWhenTheDeviceUsesAThaiCalendar()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                // th-TH formats dates with the Thai Buddhist calendar, which puts 2026 at 2569. If
                // serialization used the current culture, the dates would come back wrong.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("th-TH");
                plates.MergeResults(new List<AirfieldPlate>(), new[] { Results(Plate(1, "VAC", AirfieldDocumentType.VisualApproachChart, new DateTime(2026, 1, 1))) });
                using (var stream = new MemoryStream())
                {
                    plates.Serialize(stream);
                    // Rewinds the stream before reading, because after Serialize the position is
                    // at the end.
                    stream.Position = 0;
                    AirfieldPlate reloaded = AirfieldPlateContainer.DeserializeContainer(stream).FindPlate(1);
                    Assert.Equal(new DateTime(2026, 1, 1), reloaded.EffectiveDate);
                    Assert.Equal(new DateTime(2026, 1, 29), reloaded.ExpiresDate);
                }
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
