/*
 * Tests that client managers fetch briefing data from the local test server. The data covers GAFOR
 * route forecasts once a GAFOR FIR is of interest, fuel prices for one airfield, and plate
 * products summarised from the plate index. Each test writes the file the server serves and builds
 * the manager under test against the shared server, bulletins, settings or connectivity objects.
 * It then triggers the fetch and polls with WaitFor until the data arrives.
 */
using System;
using System.IO;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Briefing;
using Xunit;

namespace GarvelixPelroZo.Tests.Server
{
    public partial class LocalServerTests
    {
        [Fact]
        public void TheGaforForecastsOfTheServerAreBroughtWhenAGaforFirIsOfInterest()
        {
            DateTime now = DateTime.UtcNow;
            // The server's gafor.bin is made by serializing a manager, so the file is in the exact
            // format the client reads back. Its last change is set ten minutes ago.
            var kept = new GaforForecastManager(null, null) { LastDataChange = now.AddMinutes(-10) };
            kept.NotifyNewRouteForecast(new GaforRouteForecast("03", now, new[] { new GaforRouteForecastEntry(now, now.AddHours(3), GaforRouteState.Marginal) }));
            var data = new MemoryStream();
            kept.Serialize(data);
            Directory.CreateDirectory(Path.Combine(server.Data, "gafor"));
            File.WriteAllBytes(Path.Combine(server.Data, "gafor", "gafor.bin"), data.ToArray());
            var forecasts = new GaforForecastManager(null, null);
            // The service is kept in no variable. The forecasts can only reach the new manager
            // through the bulletins and forecasts objects handed to it here.
            new GaforService(bulletins, forecasts, settings);

            bulletins.SignalReady();
            // The fetch is expected once the bulletins are ready and EDMM is among the permanent
            // FIRs.
            bulletins.SetPermanentFirs(new[] { IcaoEntity.GetIcaoEntity("EDMM") });

            WaitFor(() => forecasts.ForecastCount == 1);
            // The forecast keeps its single time slice and its marginal state through the round
            // trip.
            Assert.Equal(GaforRouteState.Marginal, forecasts.GetCachedForecast("03").TimeSlices.Single().State);
        }

        [Fact]
        public void AnAirfieldsFuelPricesComeFromTheServersPriceList()
        {
            var oxford = new Aerodrome("Oxford", new EarthPosition(-1.32, 51.84), null, "EGTK");
            // Prices are keyed by a position packed into a long: here is Oxford's key, elsewhere
            // is a point to its east.
            long here = EarthPosition.ConvertToLong(oxford.Position), elsewhere = EarthPosition.ConvertToLong(new EarthPosition(0.5, 52.5));
            // Two lines carry Oxford's key and one carries the other key. The assertions show the
            // 0 0 line read as AvGas 100LL priced in pounds, and the 1 4 line as Jet A in euros.
            server.Write("fuel/prices.txt", here + " 0 0 2.45 2026-12-01\n" + elsewhere + " 0 4 2.10 2026-12-02\n" + here + " 1 4 1.85 2026-12-05\n");
            var prices = new FuelPriceManager();
            // SuppressErrorMessages keeps a failed fetch from showing error messages.
            var downloader = new FuelDownloader(new ConnectivityQueue(new Host(), connectivity) { SuppressErrorMessages = true }, prices);

            downloader.TriggerIndividualDownload(oxford);

            // Only Oxford's two lines end up in the manager, not the line for the other position.
            WaitFor(() => prices.Prices.Count() == 2);
            Assert.Equal(2.45m, prices.FindPrice(oxford.Position, FuelType.AvGas100LL, CurrencyType.PoundSterling));
            Assert.Equal(1.85m, prices.FindPrice(oxford.Position, FuelType.JetA, CurrencyType.Euro));
            // The recorded time comes from the last field of Oxford's Jet A line.
            Assert.Equal(new DateTime(2026, 12, 5), prices.FindPrices(oxford.Position).Single(p => p.FuelType == FuelType.JetA).Recorded);
        }

        [Fact]
        public void ThePlateProductsAreThoseOfTheServersPlates()
        {
            // Both plates of the airfield share one product code and one publisher, so they
            // summarise to a single product.
            server.Write("plates/index.xml", "<AirfieldPlateIndex><Publishers><Publisher ID=\"1\" Name=\"Marrowland AIP\" /></Publishers>" +
                "<Airfield ICAO=\"XXAA\" CountryCode=\"XX\" ValidityTime=\"20261231000000\">" +
                "<Plate ID=\"1001\" Publisher=\"1\" Name=\"Aerodrome Chart\" OriginalFilename=\"a.pdf\" Category=\"\" Size=\"0\" ProductCode=\"6f1c2a4e-5b7d-4c11-9a0e-2d3f4b5c6d7e\" EffectiveDate=\"20261201000000\" Type=\"1\" Withdrawn=\"False\" />" +
                "<Plate ID=\"1002\" Publisher=\"1\" Name=\"Visual Approach Chart\" OriginalFilename=\"b.pdf\" Category=\"\" Size=\"0\" ProductCode=\"6f1c2a4e-5b7d-4c11-9a0e-2d3f4b5c6d7e\" EffectiveDate=\"20261201000000\" Type=\"1\" Withdrawn=\"False\" />" +
                "</Airfield></AirfieldPlateIndex>");
            var plates = new PlateDownloadManager(connectivity, bulletins);
            PlateProductsEventArgs arrived = null;
            // The handler keeps the event's arguments, and WaitFor polls until they are set.
            plates.PlateProductsArrived += (s, e) => arrived = e;

            plates.RequestPlateProducts();

            WaitFor(() => arrived != null);
            PlateProduct product = Assert.Single(arrived.Products);
            Assert.Equal(new Guid("6f1c2a4e-5b7d-4c11-9a0e-2d3f4b5c6d7e"), product.ProductCode);
            // The product takes its name from the publisher whose ID the plates name, and it
            // counts both plates.
            Assert.Equal("Marrowland AIP", product.Name);
            Assert.Equal(2, product.PlateCount);
        }
    }
}
