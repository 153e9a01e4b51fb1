using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Xunit;

namespace GarvelixPelroZo.Tests.Briefing
{
    public class PilotLogTests
    {
        static string[] Csv(PilotLog log)
        {
            var stream = new MemoryStream();
            log.ExportToCsv(stream);
            return Encoding.UTF8.GetString(stream.ToArray()).Trim('\uFEFF').Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        }

        [Fact]
        public void ThePilotLogOfARouteHasARowForEachWaypointWithItsLegAndTheTotalsBelow()
        {
            BriefingRoute.Run(ui =>
            {
                ui.Plan();
                string[] lines = Csv(PilotLog.Create(ui.Environment.InFlightServices));

                // Header, the start, the turning point, the destination, then the totals.
                Assert.StartsWith("EGKA Shoreham,", lines[1]);
                Assert.StartsWith("\"N51°00'00\"\" W000°30'00\"\"\",", lines[2]);
                Assert.StartsWith("EGHR Goodwood,", lines[3]);
                // Each leg is 13 nm; the journey is 25 nm (12.7 + 12.2 rounded as a whole).
                string[] first = lines[2].Split(',');
                Assert.Equal("13", first[first.Length - 2]);
                Assert.Contains("2,000 ft", lines[4]);
                Assert.Equal("25", lines[4].Split(',')[lines[4].Split(',').Length - 2]);
            });
        }

        [Fact]
        public void ThePrintedPilotLogIsBuiltFromTheSameRowsAndAnEmptyTripHasNoWaypointTable()
        {
            BriefingRoute.Run(ui =>
            {
                // With nothing planned there are no waypoint rows to export or print.
                PilotLog empty = PilotLog.Create(ui.Environment.InFlightServices);
                Assert.Null(empty.Waypoints);
                Assert.DoesNotContain(Csv(empty), l => l.Contains("Shoreham"));

                ui.Plan();
                var preparation = new PlogPreparation(ui.Environment.PlanningServices, null, ui.Environment.Options.PlogGenerationOptions);
                TableRow[] rows = preparation.CreateWaypointCells(true, true);
                string[] texts = rows.Select(r => string.Join("|", r.Cells.Select(c => c.Text))).ToArray();
                // The start heads the table, each leg has its row, the totals close it.
                Assert.Equal(4, rows.Length);
                Assert.StartsWith("N51°00'00\" W000°30'00\"|", texts[1]);
                Assert.StartsWith("EGHR Goodwood", texts[2]);
                // Every row spans the same columns as the header, so the printed table lines up.
                int columns = rows[0].Cells.Sum(c => System.Math.Max(c.ColumnSpan, 1));
                Assert.All(rows, r => Assert.Equal(columns, r.Cells.Sum(c => System.Math.Max(c.ColumnSpan, 1))));
            });
        }

        [Fact]
        public void APrintedPilotLogKeepsALongTitleClearOfThePageHeadingBesideIt()
        {
            BriefingRoute.Run(ui =>
            {
                ui.Plan();
                var printer = new PilotLogPrinter(ui.Environment.InFlightServices, ui.Environment.Licensing.DeviceLogin, ui.Environment.Options.BriefingPackOptions);
                int gap = (int)ScaledRendering.MM(1), bar = (int)ScaledRendering.MM(7);
                using (Font small = IndependentText.CreateFontToFitHeight((DrawingContext)null, FontSizing.ReadingFontFamily, (int)(bar * 0.7), "AaBbCc"))
                {
                    // Pages too narrow for "Shoreham - Goodwood" and "PLOG" side by side: the 1 mm
                    // gap left of the heading, in the title bar, holds none of the title's white text.
                    for (int width = 250; width < 320; width += 7)
                    {
                        var bitmap = Android.Graphics.Bitmap.CreateBitmap(width, 600, Android.Graphics.Bitmap.Config.Argb8888);
                        using (var context = new DrawingContext(new Android.Graphics.Canvas(bitmap)))
                        {
                            printer.CalculateNumberOfPages(context, new Size(width, 600));
                            printer.PrintPageWrapper(context, 0, new Rectangle(0, 0, width, 600));
                        }
                        var page = (Bitmap)bitmap;
                        int headingLeft = width - gap - IndependentText.MeasureText("PLOG", small).Width;
                        for (int x = headingLeft - gap; x < headingLeft; x++)
                            for (int y = 0; y < bar; y++)
                                Assert.True(page.GetPixel(x, y).R < 200, "title ink at " + x + "," + y + " of a page " + width + " wide");
                    }
                }
            });
        }

        [Fact]
        public void ThePrintedPilotLogFitsItsColumnsOnHalfASheet()
        {
            BriefingRoute.Run(ui =>
            {
                ui.Plan();
                var options = ui.Environment.Options.BriefingPackOptions;
                var printer = new MultiPrintDocument(new SkyDemonPrintDocument[] { new PilotLogPrinter(ui.Environment.InFlightServices, ui.Environment.Licensing.DeviceLogin, options) }, options.TwoPerPage);
                // The printable area of the default A4 landscape sheet, two to a sheet, as the PDF
                // printer lays its pages out: in points, scaled for printing.
                RectangleF mm = options.GetPrintableRectMM();
                float points = 72 / 25.4f;
                Rectangle area = Rectangle.Ceiling(Printing.ScaleRectangleForPrinting(new RectangleF(mm.X * points, mm.Y * points, mm.Width * points, mm.Height * points)));
                var bitmap = Android.Graphics.Bitmap.CreateBitmap(area.Right, area.Bottom, Android.Graphics.Bitmap.Config.Argb8888);
                using (var context = new DrawingContext(new Android.Graphics.Canvas(bitmap)))
                {
                    printer.CalculateNumberOfPages(context, area.Size);
                    printer.PrintPageWrapper(context, 0, area);
                }
                var page = (Bitmap)bitmap;
                var ink = new bool[page.Width, page.Height];
                for (int y = 0; y < page.Height; y++)
                    for (int x = 0; x < page.Width; x++)
                    {
                        Color c = page.GetPixel(x, y);
                        ink[x, y] = c.A > 128 && c.R + c.G + c.B < 300;
                    }
                // The page's lines of dark text: the title, the times, engine stop, the table's
                // headings, its start and its turning point; in a line, its words are more than 5
                // pixels apart.
                List<int[]> lines = Runs(y => Enumerable.Range(0, page.Width).Any(x => ink[x, y]), page.Height, 1);
                Func<int[], List<int[]>> words = line => Runs(x => Enumerable.Range(line[0], line[1] - line[0] + 1).Any(y => ink[x, y]), page.Width, 6);
                // The turning point's position, then its seven values (MSA to time), each under its heading.
                List<int[]> headings = words(lines[3]), values = words(lines[5]);
                Assert.Equal(7, headings.Count);
                Assert.Equal(8, values.Count);
                for (int i = 0; i < 7; i++)
                    Assert.InRange((values[i + 1][0] + values[i + 1][1]) / 2, headings[i][0], headings[i][1]);
            });
        }

        [Fact]
        public void AVorOnA50KilohertzChannelIsListedOnItsOwnFrequency()
        {
            var vor = new RadioAid("Daxton", "DXT", new Garvelix.Mapping.EarthPosition(-0.8, 51.2), RadioAidType.Vor, 420, 0, 113.65m, 60);
            Assert.Equal("113.65", new NavFrequencyContainer(vor, 0).FormattedFrequency);
            var other = new RadioAid("Oxmere", "OXM", new Garvelix.Mapping.EarthPosition(-0.8, 51.2), RadioAidType.Vor, 420, 0, 114.3m, 60);
            Assert.Equal("114.3", new NavFrequencyContainer(other, 0).FormattedFrequency);
        }

        /// <summary>
        /// The runs of indexes below the end that pass the test, as first and last index; a run
        /// takes in a gap of up to the given length.
        /// </summary>
        static List<int[]> Runs(Func<int, bool> test, int end, int gap)
        {
            var runs = new List<int[]>();
            for (int i = 0; i < end; i++)
                if (test(i))
                {
                    if (runs.Count > 0 && i - runs[runs.Count - 1][1] <= gap)
                        runs[runs.Count - 1][1] = i;
                    else
                        runs.Add(new[] { i, i });
                }
            return runs;
        }
    }
}
