/*
 * Drives the briefing through BriefingRoute.Run and follows two kinds of weather warning from
 * input to output. SIGMETs given to the SIGMET service must show on the HTML weather page only
 * where their vertical band reaches the route's level in a FIR the route crosses. GAFOR forecasts
 * are serialized by a GaforForecastManager and passed to GaforDownloadAgent as if downloaded, and
 * must then appear as tinted areas on the map overlay. A plain test checks that a newer issue of
 * an area's forecast replaces the older one. The UI tests delete a .bin file under the settings
 * path, and the GAFOR test puts back the ShowGafor option it switches on.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Xunit;

namespace GarvelixPelroZo.Tests.Briefing
{
    public class SigmetGaforBriefingTests
    {
        /// <summary>
        /// Shared FIR entity that Warning uses, and the one the first test expects GetPermanentFirs
        /// to hold alone.
        /// </summary>
        static readonly IcaoEntity London = IcaoEntity.GetIcaoEntity("EGTT");

        /// <summary>
        /// Builds a SIGMET for the London FIR, issued now and valid from an hour ago to three hours
        /// ahead, so it is current whenever the test runs; number comes back as the last argument
        /// of highlightSigmet on the page.
        /// </summary>
        static Garvelix.Aviation.Weather.Sigmet Warning(string number, string body)
        {
            DateTime now = DateTime.UtcNow;
            var header = new SigmetHeader(now, London, number, now.AddHours(-1), now.AddHours(3), IcaoEntity.GetIcaoEntity("EGRR"));
            return new Garvelix.Aviation.Weather.Sigmet(header, London, "LONDON FIR", body);
        }

        [Fact]
        public void TheWeatherBriefingListsTheSigmetsOfTheFirsTheRouteCrossesThatReachDownToIt()
        {
            BriefingRoute.Run(ui =>
            {
                // The route lies inside the London FIR: the route calculation finds it, and the program registers it.
                ui.Environment.DataManager.AirspaceManager.AddLooseItemsForegroundThread(new[] { new AirspaceEntity(AirspaceType.Fir, AirspaceClassification.G,
                    AirspaceActive.Active, AirspaceApplicability.Unspecified, "LONDON", "EGTT", "", "", "", "", new CircleGeometry(new EarthPosition(-0.5, 50.9), 60),
                    new VerticalGeometry(VerticalPosition.Altitude(0), VerticalPosition.FlightLevel(245))) });
                // fields[1] is the second airfield of the planned route; the test only checks that
                // it is among the permanent airfields.
                Aerodrome[] fields = ui.Plan();
                Assert.Equal(new[] { London }, ui.Environment.BulletinDownloadManager.GetPermanentFirs());
                // So are the route's airfields, for their TAFs and METARs.
                Assert.Contains(fields[1].IcaoEntity, ui.Environment.BulletinDownloadManager.GetPermanentAirfields());
                // Two warnings with different bands: SFC/FL050 reaches down to a route at 2000 ft,
                // FL200/FL300 stays above it; AdviseNewSigmetDataFromInternet takes them as a
                // fresh download.
                var downloaded = new Garvelix.PelroZo.Briefing.SigmetContainer();
                downloaded.Add(Warning("1", "SEV TURB FORECAST SFC/FL050 MOV E NC"));
                downloaded.Add(Warning("2", "SEV ICE FORECAST FL200/FL300 STNR NC"));
                ui.Environment.SigmetService.AdviseNewSigmetDataFromInternet(downloaded);

                // Hook attaches the page to this environment before GenerateHtml reads from it,
                // and Unhook detaches it once the HTML is taken.
                var page = new WeatherHtmlOutputInteraction();
                page.Hook(ui.Environment);
                string html = page.GenerateHtml();
                page.Unhook();
                // Removes sigmet.bin from the settings path after the page is built, so no file
                // from this run is left for the next.
                File.Delete(Path.Combine(StorageServices.Instance.SettingsPath, "sigmet.bin"));

                // The turbulence from the surface reaches a route at 2000 ft; icing from FL200 does not.
                Assert.Contains("LONDON FIR", html);
                // Each listed warning calls highlightSigmet with its FIR, issuing station and
                // number as given to Warning, so the absence of number 2 shows the FL200 warning
                // was left out.
                Assert.Contains("highlightSigmet(EGTT,EGRR,1)", html);
                Assert.DoesNotContain("highlightSigmet(EGTT,EGRR,2)", html);
            });
        }

        /// <summary>
        /// A GAFOR area: a 6 nm circle at latitude 50.85 from the surface to 5000 ft, with its name
        /// used as both identifiers; only the longitude changes, so the three areas sit side by
        /// side.
        /// </summary>
        static AirspaceEntity Area(string name, double longitude)
        {
            return new AirspaceEntity(AirspaceType.Radio, AirspaceClassification.G, AirspaceActive.Active, AirspaceApplicability.Unspecified,
                name, name, "GAFOR", string.Empty, string.Empty, string.Empty, new CircleGeometry(new EarthPosition(longitude, 50.85), 6),
                new VerticalGeometry(VerticalPosition.Altitude(0), VerticalPosition.Altitude(5000)));
        }

        /// <summary>
        /// One-slice forecast issued now, running from an hour ago to two hours ahead, so the
        /// present moment falls inside the slice.
        /// </summary>
        static GaforRouteForecast Forecast(string area, GaforRouteState state)
        {
            DateTime now = DateTime.UtcNow;
            return new GaforRouteForecast(area, now, new[] { new GaforRouteForecastEntry(now.AddHours(-1), now.AddHours(2), state) });
        }

        [Fact]
        public void AGaforForecastUpdatedByANewerIssueStaysValidUntilTheNewSlicesEnd()
        {
            DateTime now = DateTime.UtcNow;
            // No services are passed; the test only feeds NotifyNewRouteForecast and reads back
            // GetValidForecasts.
            var forecasts = new GaforForecastManager(null, null);
            // The first issue is six hours old and its only slice ended an hour ago; the second,
            // issued now, covers an hour ago to two hours ahead. Assert.Single fails if both are
            // kept.
            forecasts.NotifyNewRouteForecast(new GaforRouteForecast("GX1", now.AddHours(-6), new[] { new GaforRouteForecastEntry(now.AddHours(-4), now.AddHours(-1), GaforRouteState.Open) }));
            forecasts.NotifyNewRouteForecast(new GaforRouteForecast("GX1", now, new[] { new GaforRouteForecastEntry(now.AddHours(-1), now.AddHours(2), GaforRouteState.Closed) }));

            GaforRouteForecast valid = Assert.Single(forecasts.GetValidForecasts());
            Assert.Equal(GaforRouteState.Closed, valid.GetStateAt(now).State);
        }

        [Fact]
        public void GaforAreasAreDrawnOnTheMapInTheColourOfTheirGrade()
        {
            BriefingRoute.Run(ui =>
            {
                AirspaceEntity closed = Area("GX1", -1.1), open = Area("GX2", -0.5), normal = Area("GX3", 0.1);
                ui.Environment.DataManager.AirspaceManager.AddLooseItemsForegroundThread(new[] { closed, open, normal });
                var forecasts = new GaforForecastManager(null, null) { LastDataChange = DateTime.UtcNow };
                forecasts.NotifyNewRouteForecast(Forecast("GX1", GaforRouteState.Closed));
                forecasts.NotifyNewRouteForecast(Forecast("GX2", GaforRouteState.Open));
                forecasts.NotifyNewRouteForecast(Forecast("GX3", GaforRouteState.Normal));
                // Serialize turns the three forecasts into the bytes that HandleResponse then
                // reads, so the service receives them by the same route as downloaded data.
                var bytes = new MemoryStream();
                forecasts.Serialize(bytes);
                // The server's answer, as the bulletin download hands it to the GAFOR agent.
                new GaforDownloadAgent(ui.Environment.GaforService).HandleResponse(bytes.ToArray(), null);
                File.Delete(Path.Combine(StorageServices.Instance.SettingsPath, "gafor.bin"));
                // Saved here and written back at the end, since the test turns the option on for
                // drawing.
                bool shown = ui.Environment.Options.WeatherWarningOptions.ShowGafor;
                ui.Environment.Options.WeatherWarningOptions.ShowGafor = true;

                // Areas are drawn between 1:100,000 and 1:2,000,000; above 1:1,000,000 without labels.
                MercatorProjection projection = null;
                // Starts at a radius of 10 and widens it by 5 until the scale reaches 1:1,200,000,
                // the first step into the unlabelled band; InRange then confirms it stayed under
                // 1:2,000,000.
                for (double radius = 10; projection == null || projection.Scale < 1200000; radius += 5)
                    projection = MercatorProjection.CreateProjectionFor(new SphereRegion(new EarthPosition(-0.5, 50.85), radius), 0, new SizeF(400, 300), 96);
                Assert.InRange(projection.Scale, 1000000, 2000000);
                // Reads the map controller's private overlay field by name; if the field is
                // renamed, GetField returns null and the test throws here.
                var overlay = (GaforForecastOverlay)typeof(AviationMapController).GetField("gaforForecastOverlay", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ui.Main.MapController);
                var bitmap = Android.Graphics.Bitmap.CreateBitmap(400, 300, Android.Graphics.Bitmap.Config.Argb8888);
                // -1 has every bit set, which is opaque white in ARGB, so any pixel that is not
                // white was drawn by the overlay.
                bitmap.EraseColor(-1);
                using (var context = new DrawingContext(new Android.Graphics.Canvas(bitmap)))
                    overlay.Draw(new OverlayRenderEventArgs(context, projection, null, null, false, null), context, null, false);
                var map = (Bitmap)bitmap;

                // Whether a pixel of the area around a longitude (a 6 nm circle, tinted along its edge) is of a colour.
                bool Drawn(double longitude, Func<Color, bool> colour)
                {
                    PointF p = projection.WorldToLocalPlatform(new EarthPosition(longitude, 50.85));
                    // Search half-width of 8 nm in pixels, 2 nm beyond the 6 nm circle; the loops
                    // clamp the box to the bitmap.
                    int r = (int)(8 * projection.RoughPixelsPerNauticalMile);
                    for (int x = Math.Max(0, (int)p.X - r); x < Math.Min(map.Width, (int)p.X + r); x++)
                        for (int y = Math.Max(0, (int)p.Y - r); y < Math.Min(map.Height, (int)p.Y + r); y++)
                            if (colour(map.GetPixel(x, y)))
                                return true;
                    return false;
                }
                // A pixel counts as red when R exceeds B by more than 40 and as blue the other way
                // round, so grey and white pixels are neither.
                Func<Color, bool> red = c => c.R > c.B + 40, blue = c => c.B > c.R + 40;
                // Closed is tinted red, open blue; an area forecast as normal is left undrawn.
                Assert.True(Drawn(-1.1, red) && !Drawn(-1.1, blue));
                Assert.True(Drawn(-0.5, blue) && !Drawn(-0.5, red));
                // For the normal area, every pixel in the box must still be white.
                Assert.False(Drawn(0.1, c => c.ToArgb() != Color.White.ToArgb()));
                // Puts back the ShowGafor value saved before drawing.
                ui.Environment.Options.WeatherWarningOptions.ShowGafor = shown;
            });
        }
    }
}
