/*
 * Writes placeholder radar tile files, named the way the downloader names them, into the app's
 * RainfallCache folder. The tests check how the rainfall data manager finds tiles by five-minute
 * slot, prefers the newest model, removes old tiles, and maps a region to the 5-degree tiles it
 * overlaps. Only the test tile's files are removed before and after each test; other files in the
 * folder are left alone.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Briefing;
using Xunit;

namespace GarvelixPelroZo.Tests.Briefing
{
    public class RainfallCacheTests : IDisposable
    {
        // Tiles far from anything real: a 5-degree tile at 45 E, 35 N.
        static readonly Point Tile = new Point(45, 35);
        readonly string folder;

        public RainfallCacheTests()
        {
            StorageServices.Initialize(new Activity());
            folder = Path.Combine(StorageServices.Instance.CachePath, "RainfallCache");
            Directory.CreateDirectory(folder);
            Clear();
        }

        public void Dispose()
        {
            Clear();
        }

        void Clear()
        {
            // The pattern matches only names ending in the test tile's suffix, so other cache
            // files are untouched.
            foreach (string file in Directory.GetFiles(folder, "*_45_35_5_5.png"))
                File.Delete(file);
        }

        static string Name(string type, DateTime timestamp, DateTime model)
        {
            // Names are a type letter, the slot time, the model time and the tile. The tests show
            // F giving a forecast tile and A an actual one.
            return type + "_" + timestamp.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture) + "_" + model.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture) + "_45_35_5_5.png";
        }

        void Write(string name)
        {
            // One byte is written because the tests check only what the file name yields.
            File.WriteAllBytes(Path.Combine(folder, name), new byte[] { 0 });
        }

        [Fact]
        public void RadarTilesAreReadFromTheCacheForTheirFiveMinuteSlot()
        {
            DateTime slot = RainfallDataManager.GetTimestampFromTime(DateTime.UtcNow.AddMinutes(30));
            DateTime model = RainfallDataManager.GetTimestampFromTime(DateTime.UtcNow.AddMinutes(-40));
            Write(Name("F", slot, model));

            var cache = new RainfallDataManager();
            RadarTile tile = cache.GetTileForTimestamp(slot, Tile);

            // A forecast made 40 minutes ago for half an hour ahead: its slot and its model are told apart.
            Assert.NotNull(tile);
            Assert.False(tile.Actual);
            Assert.Equal(slot, tile.Timestamp);
            Assert.Equal(model, tile.Model);
            // Rounding is down to the five-minute mark: 14:37:50 becomes 14:35:00.
            Assert.Equal(new DateTime(2026, 1, 1, 14, 35, 0), RainfallDataManager.GetTimestampFromTime(new DateTime(2026, 1, 1, 14, 37, 50)));
        }

        [Fact]
        public void TheNewestModelOfASlotIsUsedAndOldTilesAreDeleted()
        {
            DateTime slot = RainfallDataManager.GetTimestampFromTime(DateTime.UtcNow);
            Write(Name("F", slot, slot.AddMinutes(-30)));
            Write(Name("A", slot, slot));
            string old = Name("A", slot.AddHours(-7), slot.AddHours(-7));
            Write(old);
            // Not a tile name: left alone.
            Write("notes_45_35_5_5.png");

            var cache = new RainfallDataManager();

            // The A tile, whose model time equals the slot, wins over the F tile, whose model is
            // 30 minutes earlier.
            Assert.True(cache.GetTileForTimestamp(slot, Tile).Actual);
            // The tile seven hours old is gone by the time the lookup returns, while the name
            // outside the scheme stays.
            Assert.False(File.Exists(Path.Combine(folder, old)));
            Assert.True(File.Exists(Path.Combine(folder, "notes_45_35_5_5.png")));
        }

        [Fact]
        public void TheTilesOfTheMapAreThoseItsRegionOverlaps()
        {
            var around = RainfallDataManager.GetTilePositionsFromRegion(new SphereRegion(new EarthPosition(-1, 51.5), 60)).ToList();
            // Longitude 1 W falls in the tile starting at 5 W. The region also reaches east past
            // the meridian into the tile starting at 0, both in the band starting at 50 N.
            Assert.Contains(new Point(-5, 50), around);
            Assert.Contains(new Point(0, 50), around);

            // Outside the radar's cover there are none.
            Assert.Empty(RainfallDataManager.GetTilePositionsFromRegion(new SphereRegion(new EarthPosition(-75, 40), 60)));
        }
    }
}
