/*
 * Provides a base for paged printed output and shared helpers that lay out a title bar and footer
 * on a page. A subclass reports its page count and draws each page, and PrintPageWrapper runs the
 * subclass drawing before the licence overlay so the overlay lies on top. The flow-document
 * helpers count pages by laying out one page after another until the document reports completion
 * or abort, and draw a single page into caller bounds. The static Printing class draws the
 * coloured title and footer bars and shrinks the caller's rectangle by the space they take.
 */
using System;
using Garvelix.Mapping;
using Garvelix.Aviation;
using System.Drawing;
using Garvelix.PelroZo.Planning;
using System.Globalization;

namespace Garvelix.PelroZo.Drawing
{
	internal abstract class SkyDemonPrintDocument
	{
		/// <summary>
		/// May be null, in which case no evaluation overlay is drawn.
		/// </summary>
		private readonly DeviceLogin license;
		private readonly Briefing.PrintedOutputOptions options;

		public abstract int CalculateNumberOfPages(DrawingContext context, Size availableSize);

		protected abstract void DrawPage(DrawingContext context, int pageNumber, Rectangle bounds);

		protected SkyDemonPrintDocument(DeviceLogin license, Briefing.PrintedOutputOptions options)
		{
			this.license = license;
			this.options = options;
		}

		protected int CalculateNumberOfPagesFromFlowDocument(DrawingContext context, FlowParentElement document, Rectangle contentBounds)
		{
			// Wraps fixed bounds in a delegate that returns the same rectangle for every page
			// index.
			return CalculateNumberOfPagesFromFlowDocument(context, document, delegate(int pageIndex) { return contentBounds; });
		}

		protected int CalculateNumberOfPagesFromFlowDocument(DrawingContext context, FlowParentElement document, GetContentBounds gcb)
		{
			// Counting starts at one, so a document that completes or aborts on its first layout
			// still counts as one page.
			int pageCount = 1;
			using (Font font = CreateBaseFont(context))
			{
				while (true)
				{
					// The delegate takes a zero-based index: on the third pass pageCount is 3 and
					// bounds for index 2 are requested.
					Rectangle rect = gcb(pageCount - 1);
					// Passes true as the last argument here, where DrawPageFromFlowDocument passes
					// false; rect is reloaded from the delegate on every pass, so any change the
					// call makes to it does not carry over.
					DrawResult result = document.DrawPage(context, font, ref rect, rect, true);
					if (result == DrawResult.Complete)
						break;
					if (result == DrawResult.Aborted)
						break;

					++pageCount;
					// Caps the count, so a document that never reports completion yields 100
					// pages.
					if (pageCount == 100) // Safeguard.
						break;
				}
			}
			return pageCount;
		}

		protected void DrawPageFromFlowDocument(DrawingContext context, FlowParentElement document, ref Rectangle bounds)
		{
			using (Font font = CreateBaseFont(context))
			{
				// On abort, a red frame with a cross over the bounds marks the page visibly;
				// bounds is by reference, so the document may change the caller's rectangle.
				if (document.DrawPage(context, font, ref bounds, bounds, false) == DrawResult.Aborted)
				{
					context.DrawRectangle(bounds, null, new SkyDemonPen(ColorUtility.Red, (int)ScaledRendering.MM(1)));
					context.DrawLine(new SkyDemonPen(ColorUtility.Red, (int)ScaledRendering.MM(0.5f)), new PointF(bounds.X, bounds.Y), new PointF(bounds.Right, bounds.Bottom));
					context.DrawLine(new SkyDemonPen(ColorUtility.Red, (int)ScaledRendering.MM(0.5f)), new PointF(bounds.Right, bounds.Y), new PointF(bounds.X, bounds.Bottom));
				}
			}
		}

		public DeviceLogin License => license;

		public float FontSizeMM => options.FontSizeMM;

		protected Font CreateBaseFont(DrawingContext context)
		{
			// The font is sized to fit the configured millimetre height, converted to device units
			// by ScaledRendering.MM, using a sample of mixed capital and lower-case letters.
			return IndependentText.CreateFontToFitHeight(context, FontSizing.ReadingFontFamily, ScaledRendering.MM(FontSizeMM), "AaBbCc");
		}

		public bool SaveInk => !options.UseRichColors;

		public virtual void BeforePrintStarted()
		{
		}

		public virtual void AfterPrintFinished()
		{
		}

		public void PrintPageWrapper(DrawingContext context, int pageNumber, Rectangle bounds)
		{
			DrawPage(context, pageNumber, bounds);

			DrawPageOverlays(context, pageNumber, bounds);
		}

		protected virtual void DrawPageOverlays(DrawingContext context, int pageNumber, Rectangle bounds)
		{
			// The watermark appears only for an evaluation licence.
			if (License != null && License.LicenseType == SkyDemonLicenseType.Evaluation)
			{
				string label = "Trial Version";
				// Alpha 76 of 255 gives roughly 30% opaque black.
				Color termsAndConditionsLFGColor = ColorUtility.FromArgb(76, ColorUtility.Black);

				// Text height is a fifth of the shorter side, e.g. 800 by 1000 bounds give 160,
				// drawn at 45 degrees around the page centre.
				using (Font font = IndependentText.CreateFontToFitHeight(context, FontSizing.ReadingFontFamily, Math.Min(bounds.Width, bounds.Height) / 5, label))
					IndependentText.DrawRotatedLabel(context, font, label, new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2), 45, TextVAlign.Middle, termsAndConditionsLFGColor);
			}
		}

		public delegate Rectangle GetContentBounds(int pageIndex);
	}

	internal static class Printing
	{
		public static float Dpi => 100f;

		public static Color AlternateRowColor => ColorUtility.FromArgb(232, 237, 255);

		public static int ItemSpacingPixels => (int)ScaledRendering.MM(5);

		public static Size ImageAnnotationSize => new Size((int)ScaledRendering.MM(5), (int)ScaledRendering.MM(5));

		/// <summary>
		/// With 200 dots per inch this is 2, so layouts made at the 100 dpi base scale up to the
		/// device resolution.
		/// </summary>
		public static float PrintScale => ScaledRendering.DotsPerInch / 100f;

		public static RectangleF ScaleRectangleForPrinting(RectangleF bounds)
		{
			// Position is scaled along with size, so the rectangle scales about the origin.
			bounds.X *= PrintScale;
			bounds.Y *= PrintScale;
			bounds.Width *= PrintScale;
			bounds.Height *= PrintScale;

			return bounds;
		}

		public static string GetPrintedJourneyTitle(PlanningServices planningServices)
		{
			string title = planningServices.SelectedJourneyTitle;

			// The registration is prefixed only when present, e.g. "ABC" and "Route" give "ABC
			// Route".
			if (planningServices.Trip.Aircraft.Registration.Length != 0)
				title = planningServices.Trip.Aircraft.Registration + " " + title;

			return title;
		}

		public static void AdjustRectangleForTitle(DrawingContext context, DataManager dataManager, ref Rectangle marginBounds)
		{
			AdjustRectangleForTitle(context, dataManager, ref marginBounds, null);
		}

		/// <summary>
		/// Runs the full title and footer layout with placeholder text and saveInk false against a
		/// throwaway 1x1 bitmap, so only the change to marginBounds is kept.
		/// </summary>
		public static void AdjustRectangleForTitle(DrawingContext context, DataManager dataManager, ref Rectangle marginBounds, string extraFooter)
		{
			// While drawing, adjust the bounds for the titles.
			using (Bitmap fakeBitmap = new Bitmap(1, 1))
			using (System.Drawing.Graphics g = Graphics.FromImage(fakeBitmap))
			using (DrawingContext drawContext = new DrawingContext(g))
				DrawTitle(drawContext, dataManager, ref marginBounds, "AaBbCc", "AaBbCc", false, EarthPosition.SkyDemon, extraFooter);
		}

		public static void DrawTitle(DrawingContext context, DataManager dataManager, ref Rectangle rectangle, string title, string index, bool saveInk, EarthPosition position)
		{
			DrawTitle(context, dataManager, ref rectangle, title, index, saveInk, position, null);
		}

		public static void DrawTitle(DrawingContext context, DataManager dataManager, ref Rectangle rectangle, string title, string index, bool saveInk, EarthPosition position, string extraFooter)
		{
			Color color = ColorUtility.FromArgb(109, 148, 255);

			// The bar is 7 mm high; the title font fits 80% of it and the index font 70%.
			int groundHeight = (int)ScaledRendering.MM(7);

			Font largeFont = IndependentText.CreateFontToFitHeight(context, FontSizing.ReadingFontFamily, (int)(groundHeight * 0.8), "AaBbCc");
			Font smallFont = IndependentText.CreateFontToFitHeight(context, FontSizing.ReadingFontFamily, (int)(groundHeight * 0.7), "AaBbCc");
			Font notamFont = IndependentText.CreateFontToFitHeight(context, FontSizing.ReadingFontFamily, (int)ScaledRendering.MM(4), "AaBbCc");

			// When saving ink no bar fill is drawn, so text turns black instead of white.
			Color onColorTextColor = saveInk ? ColorUtility.Black : ColorUtility.White;

			Rectangle titleRect = new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, groundHeight);

			if (!saveInk)
				context.DrawRectangle(titleRect, new SkyDemonSolidBrush(color), null);

			// Insets the bar contents by 1 mm on each side; height is unchanged, so
			// titleRect.Height stays equal to groundHeight.
			titleRect.Inflate(-(int)ScaledRendering.MM(1), 0);

			Size indexSize = context.MeasureText(index, smallFont);
			// The index is drawn at the right end in a box exactly its measured width.
			context.DrawText(index, smallFont, new Rectangle(titleRect.Right - indexSize.Width, titleRect.Top, indexSize.Width, titleRect.Height), TextHAlign.Center, TextVAlign.Middle, false, onColorTextColor, ColorUtility.Transparent);

			titleRect.Width -= indexSize.Width + (int)ScaledRendering.MM(1);

			// The button is 1.5 mm shorter than the bar and centred vertically at its left end.
			int buttonSize = titleRect.Height - (int)ScaledRendering.MM(1.5f);
			context.DrawImage(PelroZoGraphicResources.StartButtonImage, new Rectangle(titleRect.X, titleRect.Y + titleRect.Height / 2 - buttonSize / 2, buttonSize, buttonSize));

			titleRect.X += buttonSize + (int)ScaledRendering.MM(1);
			titleRect.Width -= buttonSize + (int)ScaledRendering.MM(1);

			// Clipping keeps a long title from running over the index; Save and Restore limit the
			// clip to this text.
			context.Save();
			context.ClipToRect(titleRect);
			context.DrawText(title, largeFont, titleRect, TextHAlign.Left, TextVAlign.Middle, false, onColorTextColor, ColorUtility.Transparent);
			context.Restore();

			// Takes the bar's height off the top of the caller's rectangle.
			rectangle.Y += titleRect.Height;
			rectangle.Height -= titleRect.Height;

			string footer = "Generated by SkyDemon on " + DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture) + " Z.";
			string chartName;
			DateTime validTo = FindPositionValidity(dataManager, position, out chartName);
			// MinValue means no containing area was found, so the validity sentence is left out.
			if (validTo != DateTime.MinValue)
				footer += " Valid until " + validTo.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + ".";

			if (extraFooter != null)
				footer += " " + extraFooter;

			// Measured wrapped to the rectangle width with unlimited height, plus 1 mm of padding.
			Size footerSize = context.MeasureText(footer, notamFont, new Size(rectangle.Width, int.MaxValue));
			footerSize.Height += (int)ScaledRendering.MM(1);
			// The footer sits at the bottom of what remains after the title bar.
			Rectangle footer2 = new Rectangle(rectangle.X, rectangle.Bottom - footerSize.Height, rectangle.Width, footerSize.Height);

			if (!saveInk)
				context.DrawRectangle(footer2, new SkyDemonSolidBrush(color), null);

			context.DrawText(footer, notamFont, footer2, TextHAlign.Center, TextVAlign.Middle, true, onColorTextColor, ColorUtility.Transparent);

			// After this the rectangle excludes both the title bar and the footer.
			rectangle.Height -= footerSize.Height;
		}

		private static DateTime FindPositionValidity(DataManager dataManager, EarthPosition position, out string chartName)
		{
			// Returns the ValidTo date of the first loaded chart, in loader order, that has a
			// restricted-area extent containing the position.
			foreach (Garvelix.Aviation.Loaders.LoadedChartFile file in dataManager.ChartLoader.GetLoadedCharts())
			{
				foreach (EntityPackageBase entityPackage in file.EntityPackages)
				{
					EntityPackage<AirspaceEntity> airspaceEntityPackage = entityPackage as EntityPackage<AirspaceEntity>;

					if (airspaceEntityPackage == null)
						continue;

					foreach (AirspaceEntity airspace in airspaceEntityPackage.Entities)
						if (airspace.Type == AirspaceType.RestrictedAreaExtent)
							if (((MultiplePointsGeometry)airspace.Geometry).ContainsPosition(position))
							{
								chartName = file.Chart.Name;
								return file.Chart.ValidTo;
							}
				}
			}
			chartName = null;
			return DateTime.MinValue;
		}
	}
}
