/*
 * Flies the simulator and checks what the in-flight display draws or reports: the groundspeed
 * instrument's reading and its redraw, the moving map's dial, the leg progress fraction, and the
 * radio tab's frequencies as the aircraft moves. Views are drawn offscreen by Draw into
 * System.Drawing bitmaps so that pixels can be read and compared. Private fields of screens are
 * reached through Field. Every call into the program is wrapped in On.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Navigation
{
    // What the pilot sees in flight: the instrument strip the planning screen builds once a device
    // opens, and the radio tab beside the map.
    public class InFlightDisplayTests : SimulatedFlight
    {
        /// <summary>
        /// Draws the view onto a fresh ARGB canvas, then passes it through lossless PNG at quality
        /// 100 into a System.Drawing Bitmap, which offers GetPixel. The Android bitmap is disposed
        /// afterwards.
        /// </summary>
        static Bitmap Draw(Android.Views.View view, Size size)
        {
            using (var bitmap = Android.Graphics.Bitmap.CreateBitmap(size.Width, size.Height, Android.Graphics.Bitmap.Config.Argb8888))
            {
                using (var canvas = new Android.Graphics.Canvas(bitmap))
                    view.Draw(canvas);
                var stream = new MemoryStream();
                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, stream);
                // Rewinds the stream so the decoder reads the PNG from its first byte.
                stream.Position = 0;
                return new Bitmap(stream);
            }
        }

        /// <summary>
        /// Counts pixels that differ inside the area, whose right and bottom edges are exclusive. A
        /// result of 0 means the area is identical. The area must lie within both bitmaps.
        /// </summary>
        static int DifferingPixels(Bitmap a, Bitmap b, Rectangle area)
        {
            int count = 0;
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (a.GetPixel(x, y) != b.GetPixel(x, y))
                        count++;
            return count;
        }

        /// <summary>
        /// Reads a private instance field by name. If no such field exists, GetField returns null
        /// and the call throws; a field of another type throws on the cast.
        /// </summary>
        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        [Fact]
        public void TheInstrumentStripShowsTheGroundspeedOfEachFix()
        {
            LaunchSimulator();
            On(() =>
            {
                simulator.Aircraft.AdjustForWind = false; // groundspeed is then the set speed
                simulator.Aircraft.Speed = 120;
            });
            MoveTo(new EarthPosition(-1.0, 51.2));
            var strip = On(() => Main.MainScreen.NavigationShell.Instruments);
            var speed = On(() => Assert.IsType<GroundSpeedInstrument>(((InstrumentHostControl)strip.GetChildAt(1)).Instrument));
            var size = On(() =>
            {
                // The strip is laid out at its own measured size, so Draw renders every
                // instrument.
                Size measured = strip.MeasureStripSize(true);
                strip.Layout(0, 0, measured.Width, measured.Height);
                return measured;
            });
            Assert.True(size.Width > 0 && size.Height > 0);
            // The reading is the speed as whole-knot text.
            Assert.Equal("120", On(() => speed.ReadingText));
            using (Bitmap before = On(() => Draw(strip, size)))
            {
                // The next fix is slower: the reading follows it, and groundspeed, first in the
                // strip, is drawn anew.
                On(() => simulator.Aircraft.Speed = 80);
                Assert.Equal("80", On(() => speed.ReadingText));
                using (Bitmap after = On(() => Draw(strip, size)))
                    Assert.True(DifferingPixels(before, after, new Rectangle(0, 0, strip.InstrumentSize.Width, size.Height)) > 0);
            }
        }

        [Fact]
        public void TheMovingMapDrawsItsDirectionIndicatorOnTheCanvas()
        {
            LaunchSimulator();
            MoveTo(new EarthPosition(-1.0, 51.2));
            var map = On(() => Main.Map);
            On(() =>
            {
                map.Measure(Android.Views.View.MeasureSpec.MakeMeasureSpec(400, Android.Views.MeasureSpecMode.Exactly), Android.Views.View.MeasureSpec.MakeMeasureSpec(300, Android.Views.MeasureSpecMode.Exactly));
                map.Layout(0, 0, 400, 300);
            });
            // The map glides to the aircraft first; the instruments show once it is still.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // Waits up to 10 s for the glide to end. If the map is still animating by then, the
            // loop stops and the map is drawn anyway.
            while (On(() => map.IsAnimating) && watch.ElapsedMilliseconds < 10000)
                System.Threading.Thread.Sleep(20);
            using (Bitmap drawn = On(() => Draw(map, new Size(400, 300))))
            {
                // The wheel's dark dial rises from the bottom centre of the map.
                Color dial = drawn.GetPixel(200, 297);
                // (200, 297) is the horizontal centre, 3 px above the bottom of the 300-pixel map.
                // All three channels must be below 60.
                Assert.True(dial.R < 60 && dial.G < 60 && dial.B < 60, dial.ToString());
            }
        }

        [Fact]
        public void TheLegProgressIsTheDistanceFlownAlongItAndNoneFarOffTrack()
        {
            var leg = new RhumbLineLeg(new Turningpoint(B), VerticalPosition.FlightLevel(45));
            leg.SetStart(new Turningpoint(A));
            var halfway = new EarthPosition(-1.0, 51.25);

            // The result is a fraction of the leg, not a percentage: 0.5 halfway along.
            Assert.Equal(0.5, LivePlogPreparation.GetRouteProgressPercentage(leg, halfway, 3), 2);
            // Ten nm east of the halfway point, with 3 as the last argument, gives NaN instead of
            // a progress.
            Assert.True(float.IsNaN(LivePlogPreparation.GetRouteProgressPercentage(leg, GreatCircle.CalculatePosition(halfway, 90, 10), 3)));
        }

        [Fact]
        public void TheRadioTabListsTheDepartureFrequencyAndThenTheDestinationsAsTheyComeNear()
        {
            // The two airfields lie on the same meridian, 1.2° apart, about 72 nm. Starting 5 nm
            // north of the departure leaves about 67 nm to go.
            var departure = new Aerodrome("Upfield", new EarthPosition(-2.0, 52.0), null, "");
            departure.RadioServices = new[] { new RadioStation("RADIO", "Upfield Radio", 123.505M, 0, "") };
            var destination = new Aerodrome("Downfield", new EarthPosition(-2.0, 53.2), null, "");
            destination.RadioServices = new[] { new RadioStation("TWR", "Downfield Tower", 118.305M, 0, "") };
            On(() =>
            {
                Environment.DataManager.WaypointManager.AerodromeManager.AddLooseItemsForegroundThread(new[] { departure, destination });
                var journey = Environment.Trip.SelectedJourney;
                journey.BeginBulkChanges();
                journey.AddTurningpoint(departure.Position);
                journey.AddTurningpoint(destination.Position);
                journey.EndBulkChanges();
            });
            LaunchSimulator();
            MoveTo(GreatCircle.CalculatePosition(departure.Position, 0, 5));

            // In flight the radio tab shows; opening it puts up the radio screen.
            var screen = On(() => Main.MainScreen);
            // The tab and the split view are private fields of the main screen, read by
            // reflection.
            var tab = Field<SlidingViewTab>(screen, "radioTab");
            var split = Field<SplitView>(screen, "splitView");
            Assert.True(On(() => tab.Visible));
            On(() => split.SelectedTab = tab);
            try
            {
                var radio = On(() => Assert.IsType<RadioScreen>(tab.Content));
                // Regenerates the HTML on each call, so each page reflects the aircraft's current
                // position.
                Func<string> page = () => On(() => Field<RadioHtmlOutputInteraction>(radio, "html").GenerateHtml());

                // 5 nm out of the departure: its frequency, not yet the destination's 67 nm away.
                string near = page();
                Assert.Contains("Upfield Radio", near);
                Assert.Contains("123.505", near);
                Assert.DoesNotContain("Downfield Tower", near);

                // 30 nm short of the destination: its tower, and the departure's is gone.
                MoveTo(GreatCircle.CalculatePosition(destination.Position, 180, 30));
                // From 30 nm out, the departure is about 42 nm behind.
                string later = page();
                Assert.Contains("Downfield Tower", later);
                Assert.Contains("118.305", later);
                Assert.DoesNotContain("Upfield Radio", later);
            }
            finally
            {
                // Closes the tab whatever happened, so the radio screen is not left selected when
                // the test tears down.
                On(() => split.SelectedTab = null);
            }
        }
    }
}
