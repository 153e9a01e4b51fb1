using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Android.Views;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Xunit;

namespace GarvelixPelroZo.Tests.MapApp
{
    // The vertical profile of the planned route (PlanVirtualRadar of the planning shell), fed by the
    // program's penetration calculation over the airspace of the charts.
    public class VerticalProfileTests
    {
        static readonly EarthPosition Field = MapScreenTests.Field;

        [Fact]
        public void TheRoutesVerticalProfileShowsTheAirspaceItCrosses()
        {
            // On a UI thread, as the launcher gives the program one: what it posts at the start (the
            // saved NOTAMs, which filter with the route's times) runs there, not beside the route's change.
            using (var ui = new Planning.UiThread())
            {
                Activity1 main = ui.Invoke(MapScreenTests.StartMain);
                Trip trip = main.Environment.Trip;
                Journey empty = trip.SelectedJourney;
                PlanVirtualRadar profile = main.MainScreen.PlanningShell.VirtualRadar;
                var zone = MapScreenTests.Zone("Oxford CTR", Field, 0);
                var ndb = new RadioAid("Oxmere", "OXM", Field, RadioAidType.Ndb, 0, 0, 368.5m, 25);
                try
                {
                    ui.Invoke(() =>
                    {
                        main.Environment.DataManager.AirspaceManager.AddLooseItemsForegroundThread(new[] { zone });
                        profile.Measure(View.MeasureSpec.MakeMeasureSpec(400, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(200, MeasureSpecMode.Exactly));
                        profile.Layout(0, 0, 400, 200);

                        // West to east through the middle of the zone, 20 nm, turning at an NDB in its centre.
                        main.Environment.DataManager.WaypointManager.RadioAidManager.AddLooseItemsForegroundThread(new[] { ndb });
                        Journey journey = trip.CreateJourney(empty, false);
                        journey.AddTurningpoint(GreatCircle.CalculatePosition(Field, 270, 10));
                        journey.AddTurningpoint(Field);
                        journey.AddTurningpoint(GreatCircle.CalculatePosition(Field, 90, 10));
                        Assert.NotNull(journey.Model);
                        trip.SelectedJourney = journey;
                    });
                    var watch = Stopwatch.StartNew();
                    while ((profile.Results == null || profile.Results.GeometryEntityResults.Count == 0) && watch.ElapsedMilliseconds < 20000)
                        System.Threading.Thread.Sleep(20);
                    Assert.Contains(profile.Results.GeometryEntityResults, passed => passed.Airspace == zone);

                    ui.Invoke(() =>
                    {
                        // The zone stands from 5 to 15 nm, up to 2000 ft: its top is drawn in dark blue there.
                        Bitmap drawn = DrawView(profile, 400, 200);
                        Point top = Point.Round(profile.WorldToLocalCore(10, 2000));
                        Color edge = drawn.GetPixel(top.X, top.Y);
                        Assert.True(edge.R < 80 && edge.B > edge.R + 80, edge.ToString());
                        Point beyond = Point.Round(profile.WorldToLocalCore(18.5, 2000));
                        Assert.NotEqual(edge, drawn.GetPixel(beyond.X, top.Y));

                        // The NDB's label, drawn purple below the plot, is as wide as its identifier
                        // (an NDB has no name) and its padding, its outline on fractional edges
                        // taking up to a pixel more.
                        int centre = profile.LeftMargin - (int)profile.XOffset + (int)profile.WorldToLocalCore(10, 0).X;
                        Func<int, bool> labelled = x => Enumerable.Range(200 - profile.BottomMargin, profile.BottomMargin)
                            .Select(y => drawn.GetPixel(x, y)).Any(c => c.R > c.G + 40 && c.B > c.G + 40);
                        int left = centre, right = centre;
                        while (labelled(left - 1)) left--;
                        while (labelled(right + 1)) right++;
                        using (Font font = FontSizing.CreateReadingFont(SdFontSize.Small))
                        {
                            int width = IndependentText.MeasureTextSingleLine((DrawingContext)null, "OXM", font).Width + UIElementSize.StandardPadding * 2;
                            Assert.InRange(right - left + 1, width, width + 1);
                        }
                    });
                }
                finally
                {
                    ui.Invoke(() =>
                    {
                        // The empty route again, so no route is saved for the next start.
                        Journey planned = trip.SelectedJourney;
                        trip.SelectedJourney = empty;
                        if (planned != empty)
                            trip.Journeys.Remove(planned);
                        main.Finish();
                    });
                }
            }
        }

        [Fact]
        public void TheProfileGetsAnAltitudeARoundingErrorPastTheLastWholeMileOfTheFlightModel()
        {
            // The profile fits its scale by asking the altitude at each whole mile of the legs'
            // summed length, less the start buffer: for a 20 nm route that can be 20.0000006 nm on
            // a model whose own length is just under 20.
            var leg = new RhumbLineLeg(new Turningpoint(new EarthPosition(0, 51)));
            var climb = new FlightModelPositionEntry(leg, 0, 0) { Altitude = 0 };
            var top = new FlightModelPositionEntry(leg, 19.9999999, 19.9999999) { Altitude = 3000 };
            var model = new FlightModel(new[] { climb, top }, 19.9999999, new RhumbLineLegFlightModel[0], false);

            Assert.Equal(1500, model.GetAltitudeFromDistance(10), 1);
            Assert.Equal(3000, model.GetAltitudeFromDistance(20.0000006), 1);
        }

        static Bitmap DrawView(View view, int width, int height)
        {
            using (var bitmap = Android.Graphics.Bitmap.CreateBitmap(width, height, Android.Graphics.Bitmap.Config.Argb8888))
            {
                using (var canvas = new Android.Graphics.Canvas(bitmap))
                    view.Draw(canvas);
                var stream = new MemoryStream();
                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, stream);
                stream.Position = 0;
                return new Bitmap(stream);
            }
        }
    }
}
