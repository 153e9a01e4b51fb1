/*
 * Base screen for printing a single item to PDF. It offers page size, two-per-page and font size
 * settings bound to the briefing pack options, plus a Create button. Tapping Create sets Busy and
 * defers the work through Post. The work builds the subclass's document, clears old PDFs from a
 * temporary folder, prints into it and opens the result. The printer is kept in bpp while printing
 * so OnDisappearing can cancel it.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;

using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

using Android.Graphics;

#endregion

namespace Garvelix.PelroZo.Briefing
{
	abstract class PrintItemScreen : SimpleTableViewController
	{
		ApplicationEnvironment environment;

		/// <summary>
		/// Subclasses supply the document and the file name used inside the temporary PDF folder.
		/// </summary>
		protected abstract SkyDemonPrintDocument CreateDocument(ApplicationEnvironment environment);

		protected abstract string GetFilename();

		public PrintItemScreen(ApplicationEnvironment environment)
		{
			this.environment = environment;
		}

		/// <inheritdoc />
		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> cats = new List<TableViewCategory>();

			List<TableViewItem> items;
			BriefingPackOptions options = this.environment.Options.BriefingPackOptions;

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

			cats.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			items.Add(new TableViewItem(LanguageStrings.ButtonCreate));
			items[items.Count - 1].Clicked += this.OnCreate;
			cats.Add(new TableViewCategory(null, items));

			return new TableViewItemSource(cats);
		}

		private void OnCreate(object sender, EventArgs e)
		{
			// Busy is set before Create is queued, so the screen is already marked busy when the
			// printing work starts.
			this.Busy = true;

			this.Post(() => { this.Create(); });
		}

		DocumentPdfPrinter bpp;

		public override void OnDisappearing()
		{
			// Leaving the screen while printing sets Cancelled, so the printer stops after its
			// current page and writes no file.
			if (this.bpp != null)
			{
				this.bpp.Cancelled = true;
				this.bpp = null;
			}

			base.OnDisappearing();
		}

		private void Create()
		{
			SkyDemonPrintDocument document = this.CreateDocument(this.environment);
			this.bpp = new DocumentPdfPrinter(this.environment.Options.BriefingPackOptions.GetPaperRectMM(), this.environment.Options.BriefingPackOptions.GetPrintableRectMM());

			// Ensure directory exists
			String temporaryPdfDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TemporaryPdfs");
			// Every .pdf file in the temporary folder is removed before a new one is generated, so
			// only the latest output remains there.
			Directory.CreateDirectory(temporaryPdfDirectory);

			// Atempt to delete old PDFs
			foreach (string file in Directory.GetFiles(temporaryPdfDirectory, "*.pdf"))
				FileSystem.TryDeleteFile(file);
			// Generate new PDF
			String pdfFilename = System.IO.Path.Combine(temporaryPdfDirectory, this.GetFilename());
			try
			{
				this.bpp.Print(document, pdfFilename);
			}
			catch (Exception ex)
			{
				// After a failure Busy is cleared and the printer field is released.
				this.Busy = false;
				this.bpp = null;
				UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
				return;
			}
			// Only a print that was not cancelled goes on to open the PDF. bpp is cleared in
			// either case.
			if (!this.bpp.Cancelled)
				this.CreationFinished(pdfFilename);
			this.bpp = null;
		}

		/// <summary>
		/// Clears Busy, dismisses popovers and hands the file to the PDF viewer.
		/// </summary>
		private void CreationFinished(string pdfFile)
		{
			this.Busy = false;
			if (this.bpp != null)
				this.bpp = null;
			UserInterfaceHelpers.DismissPopovers();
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
