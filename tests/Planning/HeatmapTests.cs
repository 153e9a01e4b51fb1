/*
 * Checks the heatmap path end to end. WriteComposite writes flight tracks to a temporary binary
 * file, and LogCompositeFile.FromFile reads it back. HeatmapDrawingJob then draws the tracks that
 * cross a small Mercator projection into a bitmap, reporting the flights drawn and their total
 * distance. Each test instance has its own file, which Dispose removes, so tests never read one
 * another's data. The last test writes malformed files directly to show that FromFile refuses them
 * with a FormatException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Mapping;
using Xunit;

namespace GarvelixPelroZo.Tests.Planning
{
    public class HeatmapTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID goes into each name, and xUnit builds a new instance for every test. So
        /// each test, and each rerun, gets a file no other test touches.
        /// </summary>
        readonly string file = Path.Combine(Path.GetTempPath(), "plan-heatmap-" + Guid.NewGuid().ToString("N") + ".logcomposite");

        public void Dispose()
        {
            if (File.Exists(file))
                File.Delete(file);
        }

        // The composite the server sends: a header, then each flight as a count and (longitude,
        // latitude) pairs.
        void WriteComposite(DateTime from, DateTime to, params EarthPosition[][] flights)
        {
            // The writer uses UTF-8, so the name string below goes out in BinaryWriter's
            // length-prefixed UTF-8 form.
            using (var writer = new BinaryWriter(File.Create(file), Encoding.UTF8))
            {
                // The header fields, in order: the leading value FromFile looks for, the period's
                // start and end as file times, 32 zero bytes, the flight count, two floats and a
                // name.
                writer.Write(1499783267u);
                writer.Write(from.ToFileTimeUtc());
                writer.Write(to.ToFileTimeUtc());
                writer.Write(new byte[32]);
                writer.Write(flights.Length);
                writer.Write(0f);
                writer.Write(51.5f);
                writer.Write("pilot");
                // Each flight is its point count, then longitude before latitude for every point.
                // Both are narrowed from double to float, so they keep only about seven
                // significant digits.
                foreach (EarthPosition[] flight in flights)
                {
                    writer.Write(flight.Length);
                    foreach (EarthPosition position in flight)
                    {
                        writer.Write((float)position.LongitudeInDegrees);
                        writer.Write((float)position.LatitudeInDegrees);
                    }
                }
            }
        }

        /// <summary>
        /// Returns points from fromLongitude to toLongitude, step apart, at one latitude. The 1e-9
        /// slack keeps the last point despite drift in the repeated additions. For example, -0.8 to
        /// 0.8 by 0.01 gives 161 points, though the summed 0.01 steps could otherwise land just
        /// past 0.8 and drop the end.
        /// </summary>
        static EarthPosition[] Line(double fromLongitude, double toLongitude, double latitude, double step)
        {
            var positions = new List<EarthPosition>();
            for (double longitude = fromLongitude; longitude <= toLongitude + 1e-9; longitude += step)
                positions.Add(new EarthPosition(longitude, latitude));
            return positions.ToArray();
        }

        static MercatorProjection ProjectionOverSouthernEngland()
        {
            // The region runs from -1 to 1 in longitude and from 51 to 52 in latitude, drawn 200
            // by 200 at 96 dpi. The lines at 51.5 and 51.6 cross it; the one at 48 north, 10 to 11
            // east, never does.
            return MercatorProjection.CreateProjectionFor(SphereRegion.FromWNES(-1, 52, 1, 51), 0, new SizeF(200, 200), 96);
        }

        [Fact]
        public async Task TheHeatmapDrawsTheFlightsOfTheCompositeThatCrossTheMap()
        {
            WriteComposite(new DateTime(2024, 1, 1), new DateTime(2025, 1, 1),
                Line(-0.8, 0.8, 51.5, 0.01),
                Line(-0.8, 0.8, 51.6, 0.01),
                Line(10, 11, 48, 0.01));
            LogCompositeFile composite = LogCompositeFile.FromFile(file);
            Assert.Equal(3, composite.FlightCount);
            // The end of the period is exclusive: a period ending on the first of a month is shown
            // as ending in the month before.
            Assert.Equal("Jan 2024 - Dec 2024", composite.FriendlyPeriod);

            MercatorProjection projection = ProjectionOverSouthernEngland();
            // The Progress sink drops its reports and the token is never cancelled, so the job
            // always runs to the end.
            HeatmapResult result = await new HeatmapDrawingJob(composite, projection, CancellationToken.None).CreateImageAsync(2, new Progress<int>());

            // The flight far away is left out.
            Assert.Equal(2, result.FlightCount);
            // The bitmap must cover the projection's client area, rounded up to whole pixels.
            Size size = Size.Ceiling(projection.ClientBounds.Size);
            Assert.Equal(size, result.Bitmap.Size);
            // Each drawn line spans 1.6 degrees along one parallel. The 5% either way covers the
            // gap between the summed 0.01-degree steps along the parallel and the single
            // great-circle distance they are compared with.
            double oneFlight = GreatCircle.CalculateDistance(new EarthPosition(-0.8, 51.5), new EarthPosition(0.8, 51.5));
            Assert.InRange(result.TotalDistance, 2 * oneFlight * 0.95, 2 * oneFlight * 1.05);
        }

        [Fact]
        public async Task AFlightWithAGapOfMoreThanTenMilesOnTheMapIsLeftOut()
        {
            // About 60 nm between two fixes: the track is not trusted to join them.
            WriteComposite(new DateTime(2024, 1, 1), new DateTime(2024, 2, 1),
                new[] { new EarthPosition(-0.8, 51.2), new EarthPosition(0.8, 51.2) },
                Line(-0.8, 0.8, 51.5, 0.01));

            HeatmapResult result = await new HeatmapDrawingJob(LogCompositeFile.FromFile(file), ProjectionOverSouthernEngland(), CancellationToken.None).CreateImageAsync(1, new Progress<int>());

            // Both fixes of the two-point flight lie inside the mapped region. So it is dropped
            // for its gap between fixes, not for missing the map.
            Assert.Equal(1, result.FlightCount);
        }

        [Fact]
        public void AFileWithoutTheCompositeSignatureIsRefused()
        {
            // A hundred zero bytes lack the leading value WriteComposite writes.
            File.WriteAllBytes(file, new byte[100]);
            Assert.Throws<FormatException>(() => LogCompositeFile.FromFile(file));

            // The leading value alone, with no header after it, must also end in a FormatException
            // rather than any other failure from reading past the end.
            File.WriteAllBytes(file, BitConverter.GetBytes(1499783267u));
            Assert.Throws<FormatException>(() => LogCompositeFile.FromFile(file));
        }
    }
}
