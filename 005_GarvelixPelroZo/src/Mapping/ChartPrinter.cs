/*
 * Lays out and prints a trip's selected journey as enroute chart pages, with an optional extra
 * summary page. CalculateNumberOfPages sizes the printable area, builds the page layout and stores
 * it; DrawPage then uses that stored layout. BeforePrintStarted and AfterPrintFinished open and
 * close a print job on the geography loader around the drawing.
 */
using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	class ChartPrinter : SkyDemonPrintDocument
	{
		private PlanningServices planningServices;
		private DataManager dataManager;
		private Trip trip;
		private Options options;
		private SelectiveGeographyLoader geographyLoader;
		private int pageBorderSize;

		/// <summary>
		/// Assigned only in CalculateNumberOfPages, and DrawPage reads it, so page counting must
		/// run before any page is drawn.
		/// </summary>
		private ChartPrinting chartPrinting;

		public ChartPrinter(PlanningServices planningServices, DataManager dataManager, Trip trip, Options options, SelectiveGeographyLoader geographyLoader, DeviceLogin license)
			: base(license, options.BriefingPackOptions)
		{
			this.planningServices = planningServices;
			this.dataManager = dataManager;
			this.trip = trip;
			this.options = options;
			this.geographyLoader = geographyLoader;

			// set up page border size (1mm)
			this.pageBorderSize = (int)((1.0f / 25.4) * Printing.Dpi);
		}

		public override int CalculateNumberOfPages(DrawingContext context, Size availableSize)
		{
			Rectangle available = new Rectangle(0, 0, availableSize.Width, availableSize.Height);
			// Shrinks the rectangle by the title area before the chart size is taken from it.
			Printing.AdjustRectangleForTitle(context, this.dataManager, ref available);

			var chartingScale = options.EnrouteChartPrintingOptions.Scale;

			// The border is subtracted on both opposite edges, hence twice.
			System.Drawing.SizeF availableChartSize = new SizeF(
				(float)(available.Width - (this.pageBorderSize * 2)),
				(float)(available.Height - (this.pageBorderSize * 2)));

			chartPrinting = new ChartPrinting(this.trip.SelectedJourney, chartingScale, ScaledRendering.DotsPerInch);
			chartPrinting.Initialize(availableChartSize);

			int numPages = chartPrinting.PageConfigurations.Count;

			// There might be an Index/contents page
			if (numPages >= options.EnrouteChartPrintingOptions.MinimumIndexTrigger)
				numPages++;

			return numPages;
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
			using Font baseFont = CreateBaseFont(context);
			// Any index past the chart pages draws the summary page.
			if (pageIndex < chartPrinting.PageConfigurations.Count)
				ChartPrinting.DrawChartPage(context, bounds, this.pageBorderSize, chartPrinting.PageConfigurations, pageIndex, this.SaveInk, geographyLoader, planningServices, trip, dataManager, options.MappingOptions, options.NotamMappingOptions, baseFont, null);
			else
				ChartPrinting.DrawSummaryPage(context, bounds, this.pageBorderSize, chartPrinting.PageConfigurations, this.SaveInk, geographyLoader, planningServices, trip, dataManager, options.MappingOptions, options.NotamMappingOptions, baseFont, null);
		}
	}
}
