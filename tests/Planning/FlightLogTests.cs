/*
 * Tests how saved flight logs behave from end to end. The Record helper builds a synthetic log of
 * fixes ten seconds apart, moving east. The tests then check how a log splits into flights, how
 * two logs merge, how a log's page hands its track to outside viewers and to the main map, and how
 * its debriefing pack prints. Tests that need the app run inside Briefing.BriefingRoute.Run, which
 * supplies the ui object with the main screen and environment. Each restores what it changed (the
 * modal page, the open log, the pack options) in a finally block, so later tests start from
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Scraping;
using Xunit;

namespace GarvelixPelroZo.Tests.Planning
{
    public class FlightLogTests
    {
        /// <summary>
        /// A fixed UTC start makes every expected flight and block time an exact offset from it.
        /// Record's ElapsedTime values and the events' times are milliseconds after this instant.
        /// </summary>
        static readonly DateTime Start = new DateTime(2024, 6, 1, 9, 0, 0, DateTimeKind.Utc);

        // One fix every 10 seconds eastwards; the speed is 0 on the ground and 100 kt in the air.
        static SavedFlightLog Record(DateTime start, int fixes, int airborneFrom, int airborneTo)
        {
            var snapshots = new List<NewFlightLogSnapshot>();
            for (int i = 0; i < fixes; i++)
            {
                // airborneFrom is inclusive and airborneTo exclusive. For example, Record(Start,
                // 100, 20, 80) makes fixes 20 to 79 fly at 100 kt and 2000 ft, which is 200 s to
                // 790 s after start.
                bool airborne = i >= airborneFrom && i < airborneTo;
                snapshots.Add(new NewFlightLogSnapshot
                {
                    ElapsedTime = (uint)(i * 10000),
                    Position = new EarthPosition(-1 + i * 0.0045, 51.5),
                    Altitude = airborne ? 2000 : 0,
                    SpeedKnots = airborne ? 100 : 0
                });
            }
            // The fixes go through the legacy-data path with a fixed weather text. Tests add their
            // take-off, landing and block events to the returned log's Events list afterwards.
            return SavedFlightLog.FromLegacyData(start, snapshots, "Smooth air");
        }

        /// <summary>
        /// Opens a 60-fix log's page modally over a laid-out main map and taps both explore buttons
        /// in turn. The first must write a KML of the track and show an error; the second must
        /// close the page and put the log on the main screen.
        /// </summary>
        [Fact]
        public void ExploringALogFromItsPageClosesThePageAndReplaysTheLogOnTheMainMap()
        {
            Briefing.BriefingRoute.Run(ui =>
            {
                var map = ui.Main.Map;
                // The map is measured and laid out at 400 by 300 before the log page opens, so it
                // has a non-zero size when the log is replayed on it.
                map.Measure(Android.Views.View.MeasureSpec.MakeMeasureSpec(400, Android.Views.MeasureSpecMode.Exactly), Android.Views.View.MeasureSpec.MakeMeasureSpec(300, Android.Views.MeasureSpecMode.Exactly));
                map.Layout(0, 0, 400, 300);
                SavedFlightLog log = Record(Start, 60, 0, 60);
                log.Filename = "2024-06-01 0900.flightlog";
                var page = new FlightLogScreen(ui.Environment, log, new List<TrackLogFile>());
                // The page is shown modally over the main screen. The finally block's CloseModal
                // undoes this even when an assertion fails.
                UserInterfaceHelpers.LaunchModally(page, ui.Main.MainScreen, true);
                try
                {
                    // Google Earth is handed the log's track as KML; nothing opens it here, and the error is shown.
                    string kml = Path.Combine(Path.GetTempPath(), "temp.kml");
                    // Deleting any old file first ensures the KML loaded below was written by this
                    // tap, not left over from an earlier run.
                    File.Delete(kml);
                    Briefing.BriefingRoute.Tap(page, "ios:exploreGoogleEarth()");
                    XNamespace gx = "http://www.google.com/kml/ext/2.2";
                    // Each fix must appear in order as one gx:coord whose first two
                    // space-separated values are longitude then latitude, formatted invariantly.
                    // Take(2) ignores any third value.
                    Assert.Equal(log.Snapshots.Select(s => FormattableString.Invariant($"{s.Position.LongitudeInDegrees} {s.Position.LatitudeInDegrees}")),
                        XDocument.Load(kml).Descendants(gx + "coord").Select(c => string.Join(" ", c.Value.Split(' ').Take(2))));
                    Android.App.AlertDialog error = null;
                    // RunUntil pumps the UI until an alert with any message appears. The lambda
                    // stores that alert in error so it can be dismissed before the next tap.
                    Assert.True(ui.RunUntil(() => (error = UI.HelpTests.ShownAlert(m => true)) != null));
                    error.Dismiss();

                    Briefing.BriefingRoute.Tap(page, "ios:exploreSkyDemon()");
                    // The non-public static field mui is read by reflection. A null value here is
                    // what shows the modal page has been closed.
                    Assert.Null(typeof(UserInterfaceHelpers).GetField("mui", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null));
                    Assert.NotNull(ui.Main.MainScreen.FlightLogsOverlay);
                }
                finally
                {
                    // The modal page is closed first, then the log opened on the main screen, so
                    // each test leaves the main map without a log.
                    UserInterfaceHelpers.CloseModal();
                    ui.Main.MainScreen.CloseFlightLog();
                }
            });
        }

        // Pixels of the track's colour on each page of the log's debriefing pack, printed as the program
        // prints to PDF (onto an Android canvas, here over a bitmap), one page a sheet; no page shows
        // the map's rendering failure (its notice on dark red).
        static int[] TrackPixelsOnEachPage(ApplicationEnvironment environment, SavedFlightLog log, int width = 800, int height = 1130)
        {
            // The pack is built from the environment's DebriefingPackOptions at call time, so
            // callers set the switches before calling this.
            MultiPrintDocument pack = DebriefingPackProduction.CreateDebriefingPackDocument(environment, log);
            pack.RequestSplitPage = false;
            var paper = new Rectangle(0, 0, width, height);
            var bitmap = Android.Graphics.Bitmap.CreateBitmap(paper.Width, paper.Height, Android.Graphics.Bitmap.Config.Argb8888);
            // Pixels must match exactly: only 100,149,237 counts as track and DarkRed as failure.
            // Anti-aliased edge shades are not counted, so the counts are lower bounds.
            int track = Color.FromArgb(100, 149, 237).ToArgb(), failure = Color.DarkRed.ToArgb();
            // BeforePrintStarted and AfterPrintFinished bracket all counting and printing. The
            // latter sits in finally so a failed page assertion still ends the print.
            pack.BeforePrintStarted();
            try
            {
                // One canvas over one bitmap is reused for every page. ToArray runs the lazy
                // Select inside the using, so every page prints before the context is disposed.
                using (var context = new DrawingContext(new Android.Graphics.Canvas(bitmap)))
                    return Enumerable.Range(0, pack.CalculateNumberOfPages(context, paper.Size)).Select(page =>
                    {
                        // EraseColor(-1) fills the bitmap with 0xFFFFFFFF, opaque white, so the
                        // previous page's pixels are never counted again.
                        bitmap.EraseColor(-1);
                        pack.PrintPageWrapper(context, page, paper);
                        int count = 0, failed = 0;
                        using (var sheet = (Bitmap)bitmap)
                        {
                            for (int y = 0; y < sheet.Height; y++)
                                for (int x = 0; x < sheet.Width; x++)
                                {
                                    int pixel = sheet.GetPixel(x, y).ToArgb();
                                    count += pixel == track ? 1 : 0;
                                    failed += pixel == failure ? 1 : 0;
                                }
                        }
                        // A single dark-red pixel fails the whole test, and the message names the
                        // zero-based page.
                        Assert.True(failed == 0, "page " + page + " shows a rendering failure");
                        return count;
                    }).ToArray();
            }
            finally
            {
                pack.AfterPrintFinished();
            }
        }

        /// <summary>
        /// Prints the pack three ways: with both switches on, with both off, and with the chart
        /// alone on a large landscape sheet. The switches live in the shared environment's options,
        /// so finally sets them back on.
        /// </summary>
        [Fact]
        public void TheDebriefingPackHasTheTrackOverTheChartAndTheFlownProfileOnlyWithTheirSwitchesOn()
        {
            Briefing.BriefingRoute.Run(ui =>
            {
                SavedFlightLog log = Record(Start, 60, 0, 60);
                log.Filename = "2024-06-01 0900.flightlog";
                DebriefingPackOptions options = ui.Environment.Options.DebriefingPackOptions;
                try
                {
                    // The summary, then the track over the chart, then the profile drawn along it.
                    options.IncludeChart = options.IncludeVirtualRadar = true;
                    int[] pages = TrackPixelsOnEachPage(ui.Environment, log);
                    // With both switches on there are three pages. Page 0 (the summary) has no
                    // track colour, and each later page must have more than 100 track pixels.
                    Assert.Equal(3, pages.Length);
                    Assert.Equal(0, pages[0]);
                    Assert.All(pages.Skip(1), pixels => Assert.True(pixels > 100, pixels + " track pixels"));

                    options.IncludeChart = options.IncludeVirtualRadar = false;
                    // With both switches off only the summary page is left, and it has no track
                    // colour.
                    Assert.Equal(new[] { 0 }, TrackPixelsOnEachPage(ui.Environment, log));

                    // "Two per page" off, the chart fills a whole A4 landscape sheet as the PDF's page
                    // draws it (three pixels a point), over a zone on the track, whose edge band is
                    // clipped to its outline.
                    options.IncludeChart = true;
                    // The zone sits on the track. The fixes run along 51.5N from -1 to -1 + 59 ×
                    // 0.0045 = -0.7345 degrees longitude, and -0.87 lies inside that span.
                    ui.Environment.DataManager.AirspaceManager.AddLooseItemsForegroundThread(new[] { MapApp.MapScreenTests.Zone("Track CTR", new EarthPosition(-0.87, 51.5), 0) });
                    // 842 by 595 points is A4 landscape; three times that gives a 2526 by 1785
                    // pixel sheet.
                    pages = TrackPixelsOnEachPage(ui.Environment, log, 842 * 3, 595 * 3);
                    // Only page 1 is checked, because the summary comes first and the chart comes
                    // next.
                    Assert.True(pages[1] > 100, pages[1] + " track pixels");
                }
                finally
                {
                    options.IncludeChart = options.IncludeVirtualRadar = true;
                }
            });
        }

        /// <summary>
        /// Builds an outbound log and a return log starting two hours later. Each has 60 fixes (0
        /// to 590 s) and its own take-off and landing events, in milliseconds from each log's
        /// start.
        /// </summary>
        [Fact]
        public void TwoLogsOfOneTripAreMergedIntoOneLogWithBothFlights()
        {
            SavedFlightLog outbound = Record(Start, 60, 0, 60);
            outbound.Events.Add(new FlightLogEvent(30000, FlightLogEventType.TakeOff));
            outbound.Events.Add(new FlightLogEvent(500000, FlightLogEventType.Landing));
            SavedFlightLog back = Record(Start.AddHours(2), 60, 0, 60);
            back.Events.Add(new FlightLogEvent(20000, FlightLogEventType.TakeOff));
            back.Events.Add(new FlightLogEvent(560000, FlightLogEventType.Landing));

            SavedFlightLog merged = SavedFlightLog.Merge(outbound, back);

            // 60 fixes from each log, and none dropped or duplicated.
            Assert.Equal(120, merged.Snapshots.Count);
            Assert.True((merged.Flags & FlightLogFlags.Merged) != 0);
            FlightLogFlight[] flights = merged.Flights.ToArray();
            Assert.Equal(2, flights.Length);
            // Flight times follow the events: the take-off at 30000 ms makes the first flight
            // start at Start + 30 s.
            Assert.Equal(Start.AddSeconds(30), flights[0].FlightTimes.StartTime);
            Assert.Equal(Start.AddHours(2).AddSeconds(20), flights[1].FlightTimes.StartTime);
            // The return flight lasts 560000 − 20000 = 540000 ms, which is 540 s.
            Assert.Equal(TimeSpan.FromSeconds(540), flights[1].FlightTimes.ElapsedTime);
            // The joining line between the two logs counts in the distance.
            Assert.True(merged.TotalDistance > outbound.TotalDistance + back.TotalDistance);

            // The second log must begin after the first has ended.
            Assert.Throws<InvalidOperationException>(() => SavedFlightLog.Merge(back, outbound));
        }

        /// <summary>
        /// The log has no events, so flights are found from speed alone.
        /// </summary>
        [Fact]
        public void WithoutTakeoffAndLandingTheFlightIsWhereTheSpeedIsThirtyKnotsOrMore()
        {
            SavedFlightLog log = Record(Start, 100, 20, 80);

            FlightLogFlight flight = Assert.Single(log.Flights);
            // Fix 20 is the first at 100 kt, and it comes at 20 × 10 = 200 s.
            Assert.Equal(Start.AddSeconds(200), flight.FlightTimes.StartTime);
            // The fix after the last fast one ends the flight, so the slowing down is in it.
            Assert.Equal(Start.AddSeconds(800), flight.FlightTimes.StopTime);
            // Every airborne fix is at 2000 ft, so that is the maximum.
            Assert.Equal(2000, flight.MaximumAltitude);
        }

        [Fact]
        public void ATakeoffWithoutALandingRunsToTheEndOfTheLogAndBlocksAroundAFlightAreItsBlockTimes()
        {
            SavedFlightLog open = Record(Start, 60, 0, 60);
            open.Events.Add(new FlightLogEvent(100000, FlightLogEventType.TakeOff));
            // With no landing, the flight stops at the last fix, fix 59, at 590 s.
            Assert.Equal(Start.AddSeconds(590), Assert.Single(open.Flights).FlightTimes.StopTime);

            SavedFlightLog blocks = Record(Start, 60, 0, 60);
            blocks.Events.Add(new FlightLogEvent(10000, FlightLogEventType.OffBlocks));
            blocks.Events.Add(new FlightLogEvent(100000, FlightLogEventType.TakeOff));
            blocks.Events.Add(new FlightLogEvent(400000, FlightLogEventType.Landing));
            blocks.Events.Add(new FlightLogEvent(450000, FlightLogEventType.OnBlocks));
            FlightLogFlight flight = Assert.Single(blocks.Flights);
            // Flight times follow take-off (100 s) and landing (400 s). Block times follow off
            // blocks (10 s) and on blocks (450 s), and those block times bracket the flight.
            Assert.Equal(Start.AddSeconds(100), flight.FlightTimes.StartTime);
            Assert.Equal(Start.AddSeconds(400), flight.FlightTimes.StopTime);
            Assert.Equal(Start.AddSeconds(10), flight.BlockTimes.StartTime);
            Assert.Equal(Start.AddSeconds(450), flight.BlockTimes.StopTime);
        }
    }
}
