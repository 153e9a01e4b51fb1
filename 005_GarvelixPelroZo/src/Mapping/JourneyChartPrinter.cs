/*
 * Prints the selected journey's en-route chart as a multi-page document, with an optional extra
 * index page. CalculateNumberOfPages must run first, because it builds the ChartPrinting layout
 * that DrawPage later reads; drawing before counting would hit a null field. Pages below the
 * layout's page count are chart pages, and any page past them is the summary page. The geography
 * loader is put into print-job mode between BeforePrintStarted and AfterPrintFinished.
 */
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Mapping
{
    internal class JourneyChartPrinter : SkyDemonPrintDocument
    {
        PlanningServices planningServices;
        DataManager dataManager;
        Trip trip;
        Options options;
        SelectiveGeographyLoader geographyLoader;
        TerrainTileDiskCache terrainTileDiskCache;

        /// <summary>
        /// Margin in device pixels left on every side of each chart page; it is subtracted twice
        /// from both width and height when the layout is sized.
        /// </summary>
        int pageBorderSize;

        private ChartPrinting chartPrinting;

        public JourneyChartPrinter(PlanningServices planningServices, DataManager dataManager, Trip trip, Options options, SelectiveGeographyLoader geographyLoader, DeviceLogin license, TerrainTileDiskCache terrainTileDiskCache) :
            base(license, options.BriefingPackOptions)
        {
            this.planningServices = planningServices;
            this.dataManager = dataManager;
            this.trip = trip;
            this.options = options;
            this.geographyLoader = geographyLoader;
            this.terrainTileDiskCache = terrainTileDiskCache;

            // One millimetre converted to pixels at Printing.Dpi and truncated, so at 300 dpi it
            // is 300 / 25.4 = 11.81, stored as 11.
            pageBorderSize = (int)((float)1 * Printing.Dpi / 25.4);
        }

        public override int CalculateNumberOfPages(DrawingContext context, Size availableSize)
        {
            Rectangle rectangle = new Rectangle(0, 0, availableSize.Width, availableSize.Height);

            // Bit of upfront allocation of space for the page title - better than having that cramp the chart page
            Printing.AdjustRectangleForTitle(context, dataManager, ref rectangle, options.MappingOptions.CurrentMappingOptions.FriendlyDeclutteringDescription);

            // Replaced on each call, so later DrawPage calls always use the layout from the most
            // recent page count.
            chartPrinting = new ChartPrinting(trip.SelectedJourney, options.EnrouteChartPrintingOptions.Scale, ScaledRendering.DotsPerInch);
            chartPrinting.Initialize(new SizeF(rectangle.Width - pageBorderSize * 2, rectangle.Height - pageBorderSize * 2));

            int pages = chartPrinting.PageConfigurations.Count;
            // With a trigger of 3, a chart that needs 3 pages reports 4, the fourth drawn by
            // DrawSummaryPage; a chart that needs 2 pages reports just 2.
            if (pages >= options.EnrouteChartPrintingOptions.MinimumIndexTrigger)
            {
                // Gets extra page for the index
                pages++;
            }

            return pages;
        }

        public override void BeforePrintStarted()
        {
            geographyLoader.BeginPrintJob();
        }

        public override void AfterPrintFinished()
        {
            geographyLoader.EndPrintJob();
        }

        protected override void DrawPage(DrawingContext context, int pageIndex, Rectangle bounds)
        {
            // A new font is made for each page and disposed once that page is drawn.
            using (Font baseFont = CreateBaseFont(context))
            {
                if (pageIndex < chartPrinting.PageConfigurations.Count)
                {
                    ChartPrinting.DrawChartPage(context, bounds, pageBorderSize, chartPrinting.PageConfigurations, pageIndex,
                        SaveInk, geographyLoader, planningServices, trip, dataManager, options.MappingOptions,
                        options.NotamMappingOptions, baseFont, terrainTileDiskCache);
                }
                else
                {
                    ChartPrinting.DrawSummaryPage(context, bounds, pageBorderSize, chartPrinting.PageConfigurations,
                        SaveInk, geographyLoader, planningServices, trip, dataManager, options.MappingOptions,
                        options.NotamMappingOptions, baseFont, terrainTileDiskCache);
                }
            }
        }
    }
}
