using System.Collections.Generic;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Prints several documents one after another as one document, such as the briefing pack.
	/// With two per page, each sheet is split in two halves across its longer side and holds two
	/// consecutive pages, each laid out for half the sheet.
	/// </summary>
	internal class MultiPrintDocument : SkyDemonPrintDocument
	{
		private readonly SkyDemonPrintDocument[] documents;
		private bool twoPerPage;
		private int[] pageCounts;

		/// <summary>
		/// The combined document carries no licence of its own: each document draws its own
		/// page overlays (the trial watermark) on its pages.
		/// </summary>
		public MultiPrintDocument(SkyDemonPrintDocument[] documents, bool twoPerPage)
			: base(null, null)
		{
			this.documents = documents;
			this.twoPerPage = twoPerPage;
		}

		public SkyDemonPrintDocument[] Documents
		{
			get { return documents; }
		}

		public bool TwoPerPage
		{
			get { return twoPerPage; }
		}

		/// <summary>
		/// Whether two pages go on each sheet, as the user asks before printing; the same setting
		/// as TwoPerPage.
		/// </summary>
		public bool RequestSplitPage
		{
			get { return twoPerPage; }
			set { twoPerPage = value; }
		}

		public override int CalculateNumberOfPages(DrawingContext context, Size availableSize)
		{
			Size pageSize = twoPerPage ? GetHalves(new Rectangle(Point.Empty, availableSize))[0].Size : availableSize;

			pageCounts = new int[documents.Length];
			int total = 0;
			for (int i = 0; i < documents.Length; i++)
			{
				pageCounts[i] = documents[i].CalculateNumberOfPages(context, pageSize);
				total += pageCounts[i];
			}

			// Two pages go on each sheet, so an odd page leaves the last sheet half empty.
			return twoPerPage ? (total + 1) / 2 : total;
		}

		protected override void DrawPage(DrawingContext context, int pageNumber, Rectangle bounds)
		{
			if (!twoPerPage)
			{
				DrawDocumentPage(context, pageNumber, bounds);
				return;
			}

			Rectangle[] halves = GetHalves(bounds);
			DrawDocumentPage(context, pageNumber * 2, halves[0]);
			DrawDocumentPage(context, pageNumber * 2 + 1, halves[1]);
		}

		/// <summary>
		/// Finds the document holding the overall page index and draws its page there; an index
		/// past the last page draws nothing.
		/// </summary>
		private void DrawDocumentPage(DrawingContext context, int overallPage, Rectangle bounds)
		{
			for (int i = 0; i < documents.Length; i++)
			{
				if (overallPage < pageCounts[i])
				{
					documents[i].PrintPageWrapper(context, overallPage, bounds);
					return;
				}
				overallPage -= pageCounts[i];
			}
		}

		private static Rectangle[] GetHalves(Rectangle bounds)
		{
			if (bounds.Width >= bounds.Height)
			{
				int half = bounds.Width / 2;
				return new Rectangle[] { new Rectangle(bounds.X, bounds.Y, half, bounds.Height), new Rectangle(bounds.X + half, bounds.Y, bounds.Width - half, bounds.Height) };
			}
			else
			{
				int half = bounds.Height / 2;
				return new Rectangle[] { new Rectangle(bounds.X, bounds.Y, bounds.Width, half), new Rectangle(bounds.X, bounds.Y + half, bounds.Width, bounds.Height - half) };
			}
		}

		public override void BeforePrintStarted()
		{
			foreach (SkyDemonPrintDocument document in documents)
				document.BeforePrintStarted();
		}

		public override void AfterPrintFinished()
		{
			foreach (SkyDemonPrintDocument document in documents)
				document.AfterPrintFinished();
		}
	}
}
