/*
 * Writes wind forecasts in the binary form that AtmosphericModelManager.LoadForecastData reads,
 * then checks how the manager interpolates, how it reports missing data and how it serves a
 * planned route. Forecast writes the header, then each epoch, then EndData. Epoch wraps one valid
 * time around its level records, and WriteWind writes one level as a named record followed by a
 * serialized RawDataGrid with the same wind in every cell. The tests rely on these record names
 * and this field order, so a change to either changes what the loader receives.
 */
using System;
using System.IO;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather.Forecasts;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Xunit;

namespace GarvelixPelroZo.Tests.Briefing
{
    public class WindsAloftTests
    {
        static readonly EarthPosition London = new EarthPosition(-0.1, 51.5);
        /// <summary>
        /// Fixed UTC valid time for the first epoch of both model tests.
        /// </summary>
        static readonly DateTime Noon = DateTime.SpecifyKind(new DateTime(2026, 12, 13, 12, 0, 0), DateTimeKind.Utc);

        /// <summary>
        /// One wind everywhere on a 1-degree grid over southern England, as the forecast server sends it.
        /// </summary>
        static void WriteWind(BinaryWriter writer, string levelType, string level, float direction, float speed)
        {
            // Twenty cells, as the loop fills them, each two bytes: direction, then speed, in the
            // byte form WindGridInterpreter converts to.
            var grid = new RawDataGrid(-3, 50, 5, 4, 1, 1, new byte[] { 3, 4 });
            for (int i = 0; i < 20; i++)
            {
                grid.Data[i * 2] = WindGridInterpreter.ConvertDirectionToByte(direction);
                grid.Data[i * 2 + 1] = WindGridInterpreter.ConvertSpeedToByte(speed);
            }
            writer.Write("WindData");
            writer.Write(levelType);
            writer.Write(level);
            writer.Write(0L);
            // Flushed because the grid serializes straight to BaseStream, outside the writer; its
            // bytes must land after the record header.
            writer.Flush();
            grid.Serialize(writer.BaseStream);
        }

        static byte[] Forecast(params Action<BinaryWriter>[] epochs)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(7689292743L);
            writer.Write(-3.0); writer.Write(53.0); writer.Write(1.0); writer.Write(50.0);
            foreach (var epoch in epochs)
                epoch(writer);
            // Closes the stream after the last epoch.
            writer.Write("EndData");
            return stream.ToArray();
        }

        static Action<BinaryWriter> Epoch(DateTime validTime, float speedAt3000, float speedAt6000)
        {
            return Epoch(validTime, writer =>
            {
                WriteWind(writer, "A", "3000", 270, speedAt3000);
                WriteWind(writer, "A", "6000", 270, speedAt6000);
            });
        }

        static Action<BinaryWriter> Epoch(DateTime validTime, Action<BinaryWriter> winds)
        {
            return writer =>
            {
                writer.Write("StartEpoch");
                // Valid time as a Windows file time in UTC, a 64-bit count.
                writer.Write(validTime.ToFileTimeUtc());
                writer.Write(0);
                winds(writer);
                writer.Write("EndEpoch");
            };
        }

        [Fact]
        public void WindsAreTakenBetweenForecastLevelsAndTimes()
        {
            var model = new AtmosphericModelManager(new WeatherTimeService());
            ForecastDataChangedReason? reason = null;
            model.ForecastDataChanged += (s, e) => reason = e.Reason;
            // Two epochs three hours apart, all from 270 degrees: speeds 20 and 40 at 3000 and
            // 6000 ft at noon, and 30 and 50 at 15:00.
            model.LoadForecastData(Forecast(Epoch(Noon, 20, 40), Epoch(Noon.AddHours(3), 30, 50)), ForecastDataChangedReason.DataUpdate);

            Assert.Equal(ForecastDataChangedReason.DataUpdate, reason);
            Assert.InRange(model.GetWind(Noon, London, VerticalPosition.Altitude(3000)).Speed, 19.5, 20.5);
            Assert.InRange(model.GetWind(Noon, London, VerticalPosition.Altitude(3000)).Direction, 269, 271);
            // Between the levels and between the forecast times the wind is in proportion.
            Assert.InRange(model.GetWind(Noon, London, VerticalPosition.Altitude(4500)).Speed, 29, 31);
            Assert.InRange(model.GetWind(Noon.AddMinutes(90), London, VerticalPosition.Altitude(3000)).Speed, 24, 26);
        }

        [Fact]
        public void WithoutAForecastForTheTimeOrPlaceThereIsNoWind()
        {
            var model = new AtmosphericModelManager(new WeatherTimeService());
            model.LoadForecastData(Forecast(Epoch(Noon, 20, 40)), ForecastDataChangedReason.InitialDeserialization);

            bool outOfBounds;
            // A day later lies outside the only loaded epoch, so the wind comes back as
            // Velocity.Invalid with outOfBounds set.
            Assert.Equal(Velocity.Invalid, model.GetWind(Noon.AddDays(1), London, VerticalPosition.Altitude(3000), false, out outOfBounds));
            Assert.True(outOfBounds);
            // Longitude 20, latitude 10 lies far outside the grid that WriteWind covers.
            model.GetWind(Noon, new EarthPosition(20, 10), VerticalPosition.Altitude(3000), false, out outOfBounds);
            Assert.True(outOfBounds);

            // Data that is not a forecast is ignored and the forecast held stays.
            model.LoadForecastData(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, ForecastDataChangedReason.DataUpdate);
            Assert.True(model.IsEpochLoaded(Noon));
        }

        [Fact]
        public void APlannedRouteAsksForTheWindsOfItsRegionAndItsFlightModelTakesThemWhenTheyCome()
        {
            BriefingRoute.Run(ui =>
            {
                Aerodrome[] route = ui.Plan();
                AtmosphericModelManager model = ui.Environment.AtmosphericModelManager;
                Journey journey = ui.Environment.Trip.SelectedJourney;
                // Planning alone makes the manager require a region that holds the first route
                // airfield, and leaves the journey's flight model flagged as lacking wind.
                Assert.True(model.Requirements.GetCombinedRegion().Contains(route[0].Position));
                Assert.True(journey.Model.WindDataMissing);

                // Rounds the current UTC hour down to a multiple of three, so 14:40 gives 12:00
                // and a next epoch at 15:00; the present moment always lies between the two
                // epochs.
                DateTime epoch = DateTime.SpecifyKind(DateTime.UtcNow.Date.AddHours(DateTime.UtcNow.Hour / 3 * 3), DateTimeKind.Utc);
                // Each epoch carries three levels of type "A" and one of type "H", all at 270
                // degrees.
                Action<BinaryWriter> levels = writer => { foreach (string level in new[] { "1000", "2000", "3000" }) WriteWind(writer, "A", level, 270, 20); WriteWind(writer, "H", "0", 270, 10); };
                model.LoadForecastData(Forecast(Epoch(epoch, levels), Epoch(epoch.AddHours(3), levels)), ForecastDataChangedReason.DataUpdate);
                Assert.False(journey.Model.WindDataMissing);
            });
        }
    }
}
