/*
 * Base screen for printed outputs. It lists page size, two-per-page, font size, a Settings entry
 * and a Create button, all bound to the options given at construction. Settings pushes a separate
 * list of colour, chart, virtual radar and margin steppers, chosen by which option objects are
 * present. Tapping Create sets Busy and defers the work: the subclass builds the document, old
 * PDFs in a temporary folder are removed and DocumentPdfPrinter writes the new file. On success
 * the screen is closed and the file is opened. Leaving the screen while printing sets the
 * printer's Cancelled flag.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;

using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

using Android.Views;
using Android.Content;
using Android.Graphics;
using Android.Widget;

#endregion

namespace Garvelix.PelroZo.Briefing
{
	abstract class PrintedOutputScreen : SimpleTableViewController
	{
		object rootScreen;
		/// <summary>
		/// Page, font and margin settings are read from and written to this object. Its runtime
		/// type also decides how the screen is closed once a PDF is done.
		/// </summary>
		PrintedOutputOptions options;
		/// <summary>
		/// May be null; in that case the enroute chart and virtual radar settings are left out.
		/// </summary>
		EnrouteChartPrintingOptions chartOptions;

		protected PrintedOutputScreen(object rootScreen, PrintedOutputOptions options, EnrouteChartPrintingOptions chartOptions)
		{
			this.rootScreen = rootScreen;
			this.options = options;
			this.chartOptions = chartOptions;
		}

		/// <inheritdoc />
		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> cats = new List<TableViewCategory>();

			List<TableViewItem> items;

			items = new List<TableViewItem>();
			// Only these three page sizes are offered, each labelled with its friendly enum name.
			object[] values = new object[] { StandardPageSize.A4Portrait, StandardPageSize.A4Landscape, StandardPageSize.A5Portrait };
			string[] labels = new string[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				labels[i] = Obstruction.GetFriendlyEnum(typeof(StandardPageSize), values[i]);
			}
			items.Add(new TableViewEnumItem2(this, LanguageStrings.HeadingPageSize, options, "PageSize", values, labels));
			// The two-per-page switch is added only when the stored page size is A4 landscape or
			// zero, as read at the time the list is populated.
			if (options.PageSize == StandardPageSize.A4Landscape || (int)options.PageSize == 0)
				items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionTwoPerPage, options, "TwoPerPage"));
			// Font size steps in quarter millimetres from 3 to 7 mm and is shown with two
			// decimals, for example 4.25 mm.
			items.Add(new TableViewBoundStepperItem("Font Size", 3.0, 7.0, 0.25, options, "FontSizeMM") { FormatString = "{0:f2} mm" });

			items.Add(new TableViewItem(LanguageStrings.ButtonSettings) { Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += this.OnSettingsClicked;
			cats.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			items.Add(new TableViewItem(LanguageStrings.ButtonCreate));
			items[items.Count - 1].Clicked += this.OnCreate;
			cats.Add(new TableViewCategory(null, items));

			return new TableViewItemSource(cats);
		}

		private void OnSettingsClicked(object sender, EventArgs e)
		{
			List<TableViewCategory> cats = new List<TableViewCategory>();

			List<TableViewItem> items;

			// The rich colour switch appears only when the options are briefing pack options.
			BriefingPackOptions bpo = this.options as BriefingPackOptions;
			if (bpo != null)
			{
				items = new List<TableViewItem>();
				items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionUseRichColours, bpo, "UseRichColors"));
				cats.Add(new TableViewCategory(null, items));
			}

			if (this.chartOptions != null)
			{
				items = new List<TableViewItem>();
				// Chart scale runs from 1:100,000 to 1:1,000,000 in steps of 50,000, giving
				// nineteen settings. The index page trigger runs from 2 to 99 pages.
				items.Add(new TableViewBoundStepperItem(LanguageStrings.OptionScale, 100000, 1000000, 50000, chartOptions, "Scale") { FormatString = "1:{0:n0}" });
				items.Add(new TableViewBoundStepperItem(LanguageStrings.OptionIndexPageAfter, 2, 99, 1, chartOptions, "MinimumIndexTrigger") { FormatString = "{0:n0} pages" });
				cats.Add(new TableViewCategory(LanguageStrings.ButtonEnrouteCharts, items));

				items = new List<TableViewItem>();
				// Horizontal radar scale uses the same range and steps as the chart scale.
				// Vertical scale runs from 1:20,000 to 1:100,000 in 5,000 steps, giving seventeen
				// settings. The above and below distances run from 1,000 to 10,000 in steps of 500
				// through VerticalDistanceStepper.
				items.Add(new TableViewBoundStepperItem(LanguageStrings.OptionHorizontalScale, 100000, 1000000, 50000, chartOptions, "VirtualRadarScale") { FormatString = "1:{0:n0}" });
				items.Add(new TableViewBoundStepperItem(LanguageStrings.OptionVerticalScale, 20000, 100000, 5000, chartOptions, "VirtualRadarVerticalScale") { FormatString = "1:{0:n0}" });
				items.Add(new VerticalDistanceStepper(LanguageStrings.OptionShowAboveRoute, 1000, 10000, 500, chartOptions, "ShowAbove"));
				items.Add(new VerticalDistanceStepper(LanguageStrings.OptionShowBelowRoute, 1000, 10000, 500, chartOptions, "ShowBelow"));
				cats.Add(new TableViewCategory(LanguageStrings.WindowVirtualRadar, items));
			}

			items = new List<TableViewItem>();
			// Margins always appear, each from 1 to 50 mm in whole millimetres, and are bound to
			// the same options object as the page size.
			items.Add(new TableViewBoundStepperItem(LanguageStrings.OptionLeft, 1, 50, 1, options, "LeftMarginMM") { FormatString = "{0:f0} mm" });
			items.Add(new TableViewBoundStepperItem(LanguageStrings.OptionRight, 1, 50, 1, options, "RightMarginMM") { FormatString = "{0:f0} mm" });
			items.Add(new TableViewBoundStepperItem(LanguageStrings.OptionTop, 1, 50, 1, options, "TopMarginMM") { FormatString = "{0:f0} mm" });
			items.Add(new TableViewBoundStepperItem(LanguageStrings.OptionBottom, 1, 50, 1, options, "BottomMarginMM") { FormatString = "{0:f0} mm" });
			cats.Add(new TableViewCategory(LanguageStrings.HeadingMargins, items));


			// The settings list is built fresh on each click and pushed as a screen of its own.
			UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(cats) { Title = LanguageStrings.ButtonSettings });
		}

		/// <summary>
		/// Holds the printer only while Create runs, so OnDisappearing can reach it to cancel.
		/// </summary>
		DocumentPdfPrinter bpp;

		private void OnCreate(object sender, EventArgs e)
		{
			this.Busy = true;

			// Busy is set before Create is queued, so the screen is already marked busy when the
			// printing work starts.
			this.Post(() => { this.Create(); });
		}

		public override void OnDisappearing()
		{
			if (this.bpp != null)
			{
				// Cancelling here makes the printer stop after its current page and write no file.
				this.bpp.Cancelled = true;
				this.bpp = null;
			}

			base.OnDisappearing();
		}

		private void Create()
		{
			SkyDemonPrintDocument document = this.CreatePrintDocument();
			this.bpp = new DocumentPdfPrinter(this.options.GetPaperRectMM(), this.options.GetPrintableRectMM());

			// Ensure directory exists
			String temporaryPdfDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TemporaryPdfs");
			// Every .pdf file in the temporary folder is removed before a new one is generated, so
			// only the latest output remains there.
			Directory.CreateDirectory(temporaryPdfDirectory);

			// Atempt to delete old PDFs
			foreach (string file in Directory.GetFiles(temporaryPdfDirectory, "*.pdf"))
				FileSystem.TryDeleteFile(file);
			// Generate new PDF
			String pdfFilename = System.IO.Path.Combine(temporaryPdfDirectory, this.Filename);
			try
			{
				this.bpp.Print(document, pdfFilename);
			}
			catch (Exception ex)
			{
				// After a failure Busy is reset and the printer field is cleared.
				this.Busy = false;
				this.bpp = null;
				// The exception message is shown to the user and no PDF is opened.
				UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
				return;
			}
			// A cancelled print is not opened. bpp is cleared in every outcome.
			if (!this.bpp.Cancelled)
				this.CreationFinished(pdfFilename);
			this.bpp = null;
		}

		protected abstract SkyDemonPrintDocument CreatePrintDocument();

		protected abstract string Filename { get; }

		private void CreationFinished(string pdfFile)
		{
			this.Busy = false;
			if (this.bpp != null)
				this.bpp = null;
			// Briefing pack output dismisses popovers, while any other output closes the modal,
			// before the PDF is launched.
			if (this.options is BriefingPackOptions)
				UserInterfaceHelpers.DismissPopovers();
			else
				UserInterfaceHelpers.CloseModal();
			this.LaunchPlate(pdfFile);
		}

		/// <summary>
		/// Launch the generated Briefing Pack file.
		/// </summary>
		private void LaunchPlate(string pdfFile)
		{
			PlateWebViewController.LaunchPdf(pdfFile);
		}
	}
}
