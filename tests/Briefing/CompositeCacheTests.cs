/*
 * Checks that the composite weather tile manager finds a tile the test writes into the app cache
 * under the downloader's naming scheme. It also checks that the tile reports the forecast slot and
 * the model time encoded in the name. The file is deleted afterwards, but the cache folder stays.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using Android.App;
using Garvelix.Aviation.Weather.Forecasts;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Briefing;
using Xunit;

namespace GarvelixPelroZo.Tests.Briefing
{
    public class CompositeCacheTests
    {
        [Fact]
        public void ACompositeTileIsReadFromTheCacheForItsQuarterHourUnderTheNameTheDownloaderGivesIt()
        {
            StorageServices.Initialize(new Activity());
            // Both times go through the same quarter-hour rounding, so they equal the values the
            // manager parses back from the file name.
            DateTime slot = CompositeTileManager.GetTimestampFromTime(DateTime.UtcNow.AddMinutes(30));
            DateTime model = CompositeTileManager.GetTimestampFromTime(DateTime.UtcNow.AddMinutes(-45));
            // As CompositeDownloader names it: the forecast time, the model, then the 5-degree tile at 45 E, 35 N.
            string folder = Path.Combine(StorageServices.Instance.CachePath, "CompositeCache");
            // Invariant culture keeps the yyyyMMddHHmm digits in the Gregorian calendar whatever
            // the device culture is.
            string file = Path.Combine(folder, slot.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture) + "_" + model.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture) + "_45_35_5_5.bin");
            Directory.CreateDirectory(folder);
            using (Stream stream = File.Create(file))
                new ProjectedDataGrid(10, 10, new byte[] { 0, 1, 2 }, SphereRegion.FromSpan(45, 5, 35, 40)).Serialize(stream);
            try
            {
                // The lookup receives only the slot and the tile's corner; the model time must
                // come from the name on disk.
                CompositeWeatherInputTile tile = new CompositeTileManager().GetTileForTimestamp(slot, new Point(45, 35));

                Assert.NotNull(tile);
                Assert.Equal(slot, tile.Timestamp);
                Assert.Equal(model, tile.Model);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
