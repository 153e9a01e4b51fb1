using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using BriefingPackOptions = Garvelix.PelroZo.Briefing.BriefingPackOptions;
using Xunit;

namespace GarvelixPelroZo.Tests.Briefing
{
    public class BriefingPackTests
    {
        static void Sections(BriefingPackOptions options, bool plog, bool charts, bool radar, bool airfields, bool weather, bool notam, bool weightBalance = false)
        {
            options.IncludePlog = plog;
            options.IncludeEnrouteCharts = charts;
            options.IncludeVirtualRadar = radar;
            options.IncludeAirfieldInformation = airfields;
            options.IncludeWeather = weather;
            options.IncludeNotam = notam;
            options.IncludeWeightBalance = weightBalance;
        }

        static bool HasInk(Bitmap page)
        {
            for (int y = 0; y < page.Height; y += 3)
                for (int x = 0; x < page.Width; x += 3)
                    if (page.GetPixel(x, y).GetBrightness() < 0.5f)
                        return true;
            return false;
        }

        [Fact]
        public void ThePackOfARouteHoldsTheChosenSectionsAndPrintsThemPageByPage()
        {
            BriefingRoute.Run(ui =>
            {
                ui.Plan();
                BriefingPackOptions options = ui.Environment.Options.BriefingPackOptions;
                Sections(options, true, false, false, true, true, true);
                var scale = ui.Environment.Options.EnrouteChartPrintingOptions.Scale;
                var trigger = ui.Environment.Options.EnrouteChartPrintingOptions.MinimumIndexTrigger;
                try
                {
                    MultiPrintDocument pack = BriefingPackProduction.CreateBriefingPackDocument(ui.Environment);
                    // The pilot log, one page for each airfield of the route, the weather and the NOTAM brief.
                    Assert.Equal(new[] { typeof(PilotLogPrinter), typeof(AirfieldPrinter), typeof(AirfieldPrinter), typeof(TafMetarPrinter), typeof(NotamBriefPrinter) },
                        pack.Documents.Select(d => d.GetType()));

                    var paper = new Rectangle(0, 0, 800, 1130);
                    // Printed as the program prints to PDF: onto an Android canvas, here over a bitmap.
                    var bitmap = Android.Graphics.Bitmap.CreateBitmap(paper.Width, paper.Height, Android.Graphics.Bitmap.Config.Argb8888);
                    using (var context = new DrawingContext(new Android.Graphics.Canvas(bitmap)))
                    {
                        // One page for each document here, each with its content printed on it.
                        pack.RequestSplitPage = false;
                        int pages = pack.CalculateNumberOfPages(context, paper.Size);
                        Assert.Equal(5, pages);
                        for (int page = 0; page < pages; page++)
                        {
                            bitmap.EraseColor(-1);
                            pack.PrintPageWrapper(context, page, paper);
                            Assert.True(HasInk((Bitmap)bitmap), "page " + page + " is blank");
                        }

                        // Two to a sheet, each document laid out on half a sheet, takes fewer sheets.
                        pack.RequestSplitPage = true;
                        Assert.InRange(pack.CalculateNumberOfPages(context, paper.Size), 3, pages - 1);

                        // The route flown the other way on en-route charts at 1:250,000: its legs come into pages across
                        // their left and top edges. Each leg is drawn in the route's magenta (under its label, a white of
                        // part opacity) across every page it crosses, one page to a sheet and two.
                        ui.Environment.Trip.Reverse();
                        Sections(options, false, true, false, false, false, false);
                        ui.Environment.Options.EnrouteChartPrintingOptions.Scale = 250000;
                        MultiPrintDocument charts = BriefingPackProduction.CreateBriefingPackDocument(ui.Environment);
                        int border = (int)(Printing.Dpi / 25.4);
                        float margin = ScaledRendering.MM(4);
                        bool Near(PointF p, PointF q) => Math.Abs(p.X - q.X) < margin && Math.Abs(p.Y - q.Y) < margin;
                        bool Magenta(Color c) => c.R == 255 && c.B == 255 && c.G < 200;
                        // The charts' layout of pages, made anew as the pages are counted.
                        ChartPrinting Layout() => (ChartPrinting)typeof(JourneyChartPrinter).GetField("chartPrinting", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(charts.Documents.Single());
                        foreach (bool split in new[] { false, true })
                        {
                            charts.RequestSplitPage = split;
                            charts.CalculateNumberOfPages(context, paper.Size);
                            var layout = Layout();
                            Assert.InRange(layout.PageConfigurations.Count, 2, 3);
                            for (int page = 0; page < layout.PageConfigurations.Count; page++)
                            {
                                bitmap.EraseColor(-1);
                                charts.PrintPageWrapper(context, split ? page / 2 : page, paper);
                                var sheet = (Bitmap)bitmap;
                                // The map lies below the page's title, inside its border; two to a sheet, one above the other.
                                Rectangle map = split ? new Rectangle(0, page % 2 * paper.Height / 2, paper.Width, paper.Height / 2) : paper;
                                Printing.AdjustRectangleForTitle(context, ui.Environment.DataManager, ref map);
                                map.Inflate(-border, -border);
                                MercatorProjection projection = layout.PageConfigurations[page].Projection;
                                for (int leg = 0; leg < ui.Environment.Trip.SelectedJourney.Legs.Count; leg++)
                                {
                                    PointF[] line = ui.Environment.Trip.SelectedJourney.Legs[leg].CreateCourse().GetPositions(0.1).Select(projection.WorldToLocal).ToArray();
                                    // Its points on the page, clear of the page's edges and of the turning points at its ends.
                                    PointF[] shown = line.Where(p => p.X > margin && p.Y > margin && p.X < map.Width - margin && p.Y < map.Height - margin && !Near(p, line[0]) && !Near(p, line[line.Length - 1])).ToArray();
                                    Assert.True(shown.Length == 0 || shown.Any(p => Magenta(sheet.GetPixel(map.X + (int)p.X, map.Y + (int)p.Y))), "page " + (page + 1) + " lacks leg " + (leg + 1));
                                }
                            }
                        }

                        // With the index page due from two pages, the last sheet is the chart index, drawn on the
                        // canvas as the chart pages are: each page's outline in that page's colour.
                        ui.Environment.Options.EnrouteChartPrintingOptions.MinimumIndexTrigger = 2;
                        charts.RequestSplitPage = false;
                        int sheets = charts.CalculateNumberOfPages(context, paper.Size);
                        var pagesLaidOut = Layout().PageConfigurations;
                        Assert.Equal(pagesLaidOut.Count + 1, sheets);
                        bitmap.EraseColor(-1);
                        charts.PrintPageWrapper(context, sheets - 1, paper);
                        var index = (Bitmap)bitmap;
                        var colors = new System.Collections.Generic.HashSet<int>();
                        for (int y = 0; y < index.Height; y++)
                            for (int x = 0; x < index.Width; x++)
                                colors.Add(index.GetPixel(x, y).ToArgb());
                        Assert.All(pagesLaidOut, p => Assert.Contains(p.Color.ToArgb(), colors));
                    }
                }
                finally
                {
                    Sections(options, true, true, true, true, true, true, true);
                    ui.Environment.Options.EnrouteChartPrintingOptions.Scale = scale;
                    ui.Environment.Options.EnrouteChartPrintingOptions.MinimumIndexTrigger = trigger;
                }
            });
        }

        [Fact]
        public void AnAirfieldsPagePrintsItsFrequenciesAndItsRunwayMap()
        {
            BriefingRoute.Run(ui =>
            {
                Aerodrome[] fields = ui.Plan();
                fields[0].RadioServices = new[] { new RadioStation("RADIO", "Shoreham Radio", 123.155M, 0, "") };
                fields[0].Runways = new[] { new Runway(1000, 20, RunwaySurfaceType.Asphalt) { BaseIdentifier = "02", FarIdentifier = "20", Notes = "" } };
                BriefingPackOptions options = ui.Environment.Options.BriefingPackOptions;
                Sections(options, false, false, false, true, false, false);
                try
                {
                    MultiPrintDocument pack = BriefingPackProduction.CreateBriefingPackDocument(ui.Environment);
                    var paper = new Rectangle(0, 0, 800, 1130);
                    var bitmap = Android.Graphics.Bitmap.CreateBitmap(paper.Width, paper.Height, Android.Graphics.Bitmap.Config.Argb8888);
                    using (var context = new DrawingContext(new Android.Graphics.Canvas(bitmap)))
                    {
                        // The departure's page, with its table of frequencies and its map of the
                        // runway, first; no map failed (a dark red notice).
                        pack.RequestSplitPage = false;
                        Assert.InRange(pack.CalculateNumberOfPages(context, paper.Size), 2, 4);
                        bitmap.EraseColor(-1);
                        pack.PrintPageWrapper(context, 0, paper);
                        var page = (Bitmap)bitmap;
                        Assert.True(HasInk(page));
                        for (int y = 0; y < page.Height; y += 2)
                            for (int x = 0; x < page.Width; x += 2)
                                Assert.NotEqual(Color.DarkRed.ToArgb(), page.GetPixel(x, y).ToArgb());
                    }
                }
                finally
                {
                    Sections(options, true, true, true, true, true, true, true);
                }
            });
        }

        [Fact]
        public void RouteSectionsNeedARouteAndTheOthersStand()
        {
            BriefingRoute.Run(ui =>
            {
                BriefingPackOptions options = ui.Environment.Options.BriefingPackOptions;
                Sections(options, false, true, true, true, true, false);
                try
                {
                    // Without legs the chart is one point chart of the local flight, the virtual
                    // radar is left out and there are no airfields to brief.
                    MultiPrintDocument pack = BriefingPackProduction.CreateBriefingPackDocument(ui.Environment);
                    Assert.Equal(new[] { typeof(PointChartPrinter), typeof(TafMetarPrinter) }, pack.Documents.Select(d => d.GetType()));
                }
                finally
                {
                    Sections(options, true, true, true, true, true, true, true);
                }
            });
        }
    }
}
