/*
 * Renders a print document page by page into an Android PdfDocument and writes the result to a
 * file. Paper and printable rectangles arrive in millimetres and are converted to PDF points. The
 * document is first asked for its page count on a throwaway canvas; then each page is drawn and
 * finished in turn. The Cancelled flag can be set from elsewhere and is checked after each page.
 */
#region Using directives

using System.Drawing;
using System.IO;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

using Android.Graphics;
using Android.Graphics.Pdf;


#endregion

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Internal/common print process, taking any PrintDocument implementation and creating a .pdf file of it at given location.
	/// </summary>
	class DocumentPdfPrinter
	{
		RectangleF paperRectMM;
		RectangleF paperRect;
		RectangleF printableRectMM;
		RectangleF printableRect;

		public DocumentPdfPrinter(RectangleF paperRectMM, RectangleF printableRectMM)
		{
			this.paperRectMM = paperRectMM;
			this.printableRectMM = printableRectMM;

			// There are 72 points per 25.4 mm, so an A4 width of 210 mm becomes about 595.3
			// points, truncated to 595 when the page size is built.
			float scale = 72 / 25.4f;
			this.paperRect = new RectangleF(paperRectMM.X * scale, paperRectMM.Y * scale, paperRectMM.Width * scale, paperRectMM.Height * scale);
			this.printableRect = new RectangleF(printableRectMM.X * scale, printableRectMM.Y * scale, printableRectMM.Width * scale, printableRectMM.Height * scale);
		}

		/// <summary>
		/// Volatile, so a write from another thread is seen by the page loop.
		/// </summary>
		public volatile bool Cancelled = false;

		public void Print(SkyDemonPrintDocument document, string pdfFile)
		{
			Rectangle printingArea = Rectangle.Ceiling(Printing.ScaleRectangleForPrinting(this.printableRect));
			PdfDocument newDocument = new PdfDocument();

			try
			{
				int pageNumber = 0;

				document.BeforePrintStarted();

				int numberOfPages;
				// A 1×1 bitmap canvas gives the document a drawing context for measuring its pages
				// before any PDF page exists.
				using (Canvas canvas = new Canvas(Android.Graphics.Bitmap.CreateBitmap(1, 1, Android.Graphics.Bitmap.Config.Argb8888)))
				using (DrawingContext context = new DrawingContext(canvas))
				{
					numberOfPages = document.CalculateNumberOfPages(context, printingArea.Size);
				}

				for (int i = 0; i < numberOfPages; i++)
				{
					var pageInfo = new PdfDocument.PageInfo.Builder((int)this.paperRect.Width, (int)this.paperRect.Height, pageNumber++).Create();
					var page = newDocument.StartPage(pageInfo);

					using (DrawingContext dc = new DrawingContext(page.Canvas))
					{
						// Save and Restore confine the 1/PrintScale scaling to this page's
						// drawing.
						dc.Save();
						dc.Scale((1.0f / Printing.PrintScale), (1.0f / Printing.PrintScale));
						document.PrintPageWrapper(dc, i, printingArea);
						dc.Restore();
					}

					newDocument.FinishPage(page);

					// On cancel the method returns after the current page. AfterPrintFinished is
					// skipped and no file is written, but the finally block still closes the PDF.
					if (this.Cancelled)
						return;
				}

				document.AfterPrintFinished();

				using (Stream output = Garvelix.Aviation.FileSystem.OpenWriteStream(pdfFile))
				{
					newDocument.WriteTo(output);
				}

				long size = new System.IO.FileInfo(pdfFile).Length;

			}
			finally
			{
				// Closing in finally releases the PdfDocument whether printing completes, is
				// cancelled or throws.
				newDocument.Close();
			}
		}
	}
}
