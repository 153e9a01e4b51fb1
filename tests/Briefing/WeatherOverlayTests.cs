/*
 * Checks the main map's TAF/METAR overlay and the planning map's weather downloaders inside
 * BriefingRoute.Run. Reports are built fresh by Report and merged into the environment's
 * TafMetarContainer. Draw then renders the overlay onto a white 400×300 bitmap for a View around
 * southern England. Find looks for coloured pixels near a projected position, and HitTest at the
 * point it finds must return the report drawn there. Each Draw call reads the overlay anew, so a
 * merge between calls shows up in the next picture.
 */
using System;
using System.Drawing;
using System.Linq;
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
    public class WeatherOverlayTests
    {
        /// <summary>
        /// Places the observation the given age before now in the METAR's ddHHmm group, so the
        /// overlay's age rule sees a report of exactly that age.
        /// </summary>
        static Metar Report(string station, TimeSpan age, string weather)
        {
            DateTime observed = DateTime.UtcNow - age;
            return Metar.Parse(station + " " + observed.ToString("ddHHmm") + "Z 24010KT " + weather + " 12/08 Q1015");
        }

        // Draws the main map's TAF/METAR overlay over southern England onto a bitmap.
        static Bitmap Draw(BriefingRoute ui, MercatorProjection projection, out TafMetarOverlay overlay)
        {
            // Private field read by name; if it is renamed, GetField returns null and the call
            // throws.
            overlay = (TafMetarOverlay)typeof(AviationMapController).GetField("tafMetarOverlay", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ui.Main.MapController);
            var bitmap = Android.Graphics.Bitmap.CreateBitmap(400, 300, Android.Graphics.Bitmap.Config.Argb8888);
            // -1 fills the bitmap opaque white, so only drawn pixels differ from the background.
            bitmap.EraseColor(-1);
            using (var context = new DrawingContext(new Android.Graphics.Canvas(bitmap)))
                overlay.Draw(new OverlayRenderEventArgs(context, projection, null, null, false, null), context, null, false);
            return (Bitmap)bitmap;
        }

        // The middle of the pixels of a colour drawn within 40 pixels of a point, or Empty.
        static PointF Find(Bitmap map, PointF near, Func<Color, bool> colour)
        {
            // Sums the coordinates of every matching pixel in an 80×80 box, clamped to the bitmap,
            // and returns their mean; for example, matches at (10,20) and (12,24) give (11,22).
            float x = 0, y = 0;
            int n = 0;
            for (int i = Math.Max(0, (int)near.X - 40); i < Math.Min(map.Width, (int)near.X + 40); i++)
                for (int j = Math.Max(0, (int)near.Y - 40); j < Math.Min(map.Height, (int)near.Y + 40); j++)
                    if (colour(map.GetPixel(i, j)))
                    {
                        x += i; y += j; n++;
                    }
            return n == 0 ? PointF.Empty : new PointF(x / n, y / n);
        }

        static MercatorProjection View(double radius)
        {
            // A region of the given radius around (-0.5, 50.85), fitted to the same 400×300 size
            // at 96 dpi that Draw uses; a smaller radius gives a closer view and a smaller scale
            // number.
            return MercatorProjection.CreateProjectionFor(new SphereRegion(new EarthPosition(-0.5, 50.85), radius), 0, new SizeF(400, 300), 96);
        }

        [Fact]
        public void EachAirfieldWithARecentMetarGetsItsConditionsDrawnWhereATapFindsTheReport()
        {
            BriefingRoute.Run(ui =>
            {
                Aerodrome[] route = ui.Plan();
                var package = new TafMetarPackage();
                Metar good = Report("EGKA", TimeSpan.FromMinutes(20), "9999 FEW030"), bad = Report("EGHR", TimeSpan.FromMinutes(20), "1500 FG OVC003");
                package.Metar.Add(good);
                package.Metar.Add(bad);
                ui.Environment.TafMetarContainer.Merge(package);

                MercatorProjection projection = View(20);
                Bitmap map = Draw(ui, projection, out TafMetarOverlay overlay);
                // Good conditions are drawn green beside the airfield, bad ones red.
                PointF green = Find(map, projection.WorldToLocalPlatform(route[0].Position), c => c.G > c.R + 60);
                PointF red = Find(map, projection.WorldToLocalPlatform(route[1].Position), c => c.R > c.G + 60);
                Assert.False(green.IsEmpty);
                Assert.False(red.IsEmpty);
                // No red may appear near the first airfield, whose report is good.
                Assert.True(Find(map, projection.WorldToLocalPlatform(route[0].Position), c => c.R > c.G + 60).IsEmpty);

                // Taps the centre of the coloured pixels; (5,5), in the corner away from both
                // airfields, must find no report.
                Assert.Contains(good, overlay.HitTest(green, false));
                Assert.Contains(bad, overlay.HitTest(red, false));
                Assert.Empty(overlay.HitTest(new PointF(5, 5), false));
            });
        }

        [Fact]
        public void OldReportsAndCloseZoomsDrawNothing()
        {
            BriefingRoute.Run(ui =>
            {
                ui.Plan();
                var package = new TafMetarPackage();
                // Four hours or more after its observation a METAR is no longer shown.
                package.Metar.Add(Report("EGKA", TimeSpan.FromHours(5), "9999 FEW030"));
                ui.Environment.TafMetarContainer.Merge(package);
                // Any pixel with a channel under 200 counts as ink, so only near-white pixels
                // count as blank.
                Func<Color, bool> ink = c => c.R < 200 || c.G < 200 || c.B < 200;
                Bitmap map = Draw(ui, View(20), out TafMetarOverlay overlay);
                Assert.True(Find(map, View(20).WorldToLocalPlatform(new EarthPosition(-0.297, 50.836)), ink).IsEmpty);

                // Below a scale of 1:250,000 no weather is drawn at all.
                MercatorProjection close = View(2);
                // Confirms the close view really lies under the 1:250,000 limit before the test
                // relies on it.
                Assert.True(close.Scale < 250000);
                package.Metar.Add(Report("EGKA", TimeSpan.FromMinutes(20), "9999 FEW030"));
                // The fresh report joins the same package, which still holds the old one, and the
                // package is merged again; at View(20) it must now draw, while the close view
                // draws nothing.
                ui.Environment.TafMetarContainer.Merge(package);
                Assert.False(Find(Draw(ui, View(20), out overlay), View(20).WorldToLocalPlatform(new EarthPosition(-0.297, 50.836)), ink).IsEmpty);
                Assert.True(Find(Draw(ui, close, out overlay), close.WorldToLocalPlatform(new EarthPosition(-0.297, 50.836)), ink).IsEmpty);
            });
        }

        [Fact]
        public void InPlanningTheMapShowsInternetWeatherWhoseDownloadersFollowTheLayersSwitchedOn()
        {
            BriefingRoute.Run(ui =>
            {
                WeatherWarningOptions options = ui.Environment.Options.WeatherWarningOptions;
                // In planning, the main map is expected to show internet weather as its
                // annotation.
                Assert.Equal(MapAnnotationType.InternetWeather, ui.Main.MapController.MapOptions.MapAnnotation);
                // Rainfall is on from the start; flyable conditions once chosen in the weather tools.
                Assert.True(ui.Environment.RainfallDownloader.Active);
                Assert.False(ui.Environment.CompositeDownloader.Active);
                options.CompositeType = CompositeWeatherType.FlyableConditions;
                Assert.True(ui.Environment.CompositeDownloader.Active);
                // Sets the composite type back to None, so the choice made here is not left in the
                // options.
                options.CompositeType = CompositeWeatherType.None;
            });
        }
    }
}
