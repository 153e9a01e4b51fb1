/*
 * Prints the virtual radar strip for the planned route as a paged document. BeforePrintStarted
 * creates a PlanVirtualRadar with zoom limits off and the current penetration results.
 * CalculateNumberOfPages builds a VirtualRadarStripFlow and measures how many pages it needs
 * within the area left after the title and spacing. DrawPage draws each page's title and its part
 * of the flow, and AfterPrintFinished disposes the view.
 */
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Mapping
{
    class VirtualRadarPrinter : PelroZoPrintDocument
    {
        PlanningServices planningServices;
        EnrouteChartPrintingOptions chartPrintingOptions;
        /// <summary>
        /// Holds a view only between BeforePrintStarted and AfterPrintFinished. CreateFlowDocument
        /// passes whatever this holds at the time, which is null outside that window.
        /// </summary>
        VirtualRadarBase dummyVR;
        FlowParentElement document;
        private int pageCount;

        public VirtualRadarPrinter(PlanningServices planningServices, Options options, DeviceLogin license) 
            : base(license, options.BriefingPackOptions)
        {
            this.planningServices = planningServices;
            this.chartPrintingOptions = options.EnrouteChartPrintingOptions;
        }

        public override int CalculateNumberOfPages(DrawingContext context, Size availableSize)
        {
            var bounds = new Rectangle(0, 0, availableSize.Width, availableSize.Height);
            Printing.AdjustRectangleForTitle(context, this.planningServices.DataManager, ref bounds);

            // Adjust for spacing between items
            bounds.Inflate(0, -Printing.ItemSpacingPixels);

            this.document = CreateFlowDocument();
            this.pageCount = this.CalculateNumberOfPagesFromFlowDocument(context, this.document, bounds);
            return this.pageCount;
        }

        protected override void DrawPage(DrawingContext context, int pageIndex, Rectangle bounds)
        {
            // For example, page index 0 of 3 pages gives "Virtual Radar (1/3)". pageCount comes
            // from the last CalculateNumberOfPages call.
            string description = "Virtual Radar (" + (pageIndex + 1).ToString() + "/" + this.pageCount.ToString() + ")";
            EarthPosition startPosition = this.planningServices.PenetrationCalculation.Results.Parameters.GetPosition(0);
            Printing.DrawTitle(context, this.planningServices.DataManager, ref bounds,
                Printing.GetPrintedJourneyTitle(this.planningServices),
                description, this.SaveInk, startPosition);

            bounds.Inflate(0, -Printing.ItemSpacingPixels);

            if (pageIndex == 0)
			{
                // On page 0 drawing starts from a newly built strip rather than the one used for
                // counting, so the flow is laid out again from its beginning.
                this.document = CreateFlowDocument();
			}
            this.DrawPageFromFlowDocument(context, document, ref bounds);
        }

        private FlowParentElement CreateFlowDocument()
        {
            var strip = new VirtualRadarStripFlow(this.planningServices.PenetrationCalculation.Results,
                this.chartPrintingOptions, this.dummyVR, this.SaveInk);
            return strip;
        }


        public override void BeforePrintStarted()
        {
            var host = (ApplicationEnvironment)this.planningServices.DataManager.Host;

            // The view is built against the main screen of the application host that the
            // DataManager belongs to.
            this.dummyVR = new PlanVirtualRadar(host, host.Interface.MainScreen);
            // This is a bit dodgy. We turn off zoom limits so the zoom will remain constant,
            // but favourable to printing dimensions.
            this.dummyVR.ignoreZoomLimits = true;

            // Bit ugly but we replace the result in the plan VR (which is not used for print anyway)
            this.dummyVR.Results = this.planningServices.PenetrationCalculation.Results;
        }

        public override void AfterPrintFinished()
        {
            // Clean up the dummy VR
            this.dummyVR.Dispose();
            this.dummyVR = null;
        }
    }
}
