using System.Drawing.Printing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Lets the print dialog and print preview print one of the program's documents: each page is
	/// drawn, with its overlays, into the page's margin bounds.
	/// </summary>
	internal class PelroZoPrintDocumentWrapper : PrintDocument
	{
		private MultiPrintDocument document;
		private int pageCount;
		private int currentPage;

		public PelroZoPrintDocumentWrapper(MultiPrintDocument document)
		{
			this.document = document;
		}

		public MultiPrintDocument Document
		{
			get { return document; }
		}

		protected override void OnBeginPrint(PrintEventArgs e)
		{
			base.OnBeginPrint(e);
			document.BeforePrintStarted();
			// Counted on the first page, where a Graphics of the printer is at hand.
			pageCount = 0;
			currentPage = 0;
		}

		protected override void OnPrintPage(PrintPageEventArgs e)
		{
			base.OnPrintPage(e);
			var context = new DrawingContext(e.Graphics);
			if (pageCount == 0)
				pageCount = document.CalculateNumberOfPages(context, e.MarginBounds.Size);
			document.PrintPageWrapper(context, currentPage, e.MarginBounds);
			currentPage++;
			e.HasMorePages = currentPage < pageCount;
		}

		protected override void OnEndPrint(PrintEventArgs e)
		{
			base.OnEndPrint(e);
			document.AfterPrintFinished();
		}
	}
}
