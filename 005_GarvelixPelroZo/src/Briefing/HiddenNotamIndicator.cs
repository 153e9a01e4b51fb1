/*
 * Shows a tappable row with the localized "more" label on the left and the number of held NOTAMs
 * on the right, inside a rounded box with a chevron at its right edge. Measure sizes the row from
 * the label's wrapped height. Draw lays out the box, the arrow and both texts within the bounds it
 * is given. A tap anywhere on the view raises Touch, and setting Notams redraws the view so the
 * count stays current.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Math = System.Math;

namespace Garvelix.PelroZo.Briefing
{
	internal class HiddenNotamIndicator : BasicView
	{
		/// <summary>
		/// These static fields hold colour and sizes shared by every instance.
		/// </summary>
		private static Color foreColor = SkyDemonColorTable.NotamItemETextColor;
		/// <summary>
		/// This is the arrow width in pixels; the chevron is drawn twice this tall.
		/// </summary>
		private static int ARROWSIZE = (int)ScaledRendering.MM(2);
		/// <summary>
		/// This is the outer gap between the view bounds and the rounded box on every side.
		/// </summary>
		private static int margin = UIElementSize.StandardPadding;
		private Notam[] notams;

		public event EventHandler Touch;

		public HiddenNotamIndicator(Notam[] notams)
		{
			this.notams = notams;
			SetBackgroundColor(ColorUtility.White);
		}

		public HiddenNotamIndicator(Notam[] notams, float availableWidth) : this(notams)
		{
		}

		public Notam[] Notams
		{
			get
			{
				return this.notams;
			}

			set
			{
				this.notams = value;
				// Draw reads the array length for the count, so a new array needs a redraw.
				Invalidate();
			}
		}

		protected virtual void OnTouch(EventArgs e)
		{
			if (this.Touch != null) {
				this.Touch(this, e);
			}
		}

		/// <summary>
		/// The tap point is ignored, so the whole view acts as one button.
		/// </summary>
		protected override void OnTap(PointF point)
		{
			OnTouch(EventArgs.Empty);
		}

		private string Text
		{
			get
			{
				return LanguageStrings.ButtonMore;
			}
		}

		public override System.Drawing.SizeF Measure(float originalAvailableWidth, float availableHeight)
		{
			using (System.Drawing.Font font = FontSizing.CreateReadingFont(SdFontSize.Medium)) {
				// The label width is what remains after both outer margins, three paddings and the
				// arrow width.
				float availableWidth = originalAvailableWidth - margin * 2 - UIElementSize.StandardPadding * 3 - ARROWSIZE;
				Size size = IndependentText.MeasureText(this.Text, font, new System.Drawing.SizeF(availableWidth, float.MaxValue));
				// The height is the text plus padding and margin on both sides, but never less
				// than 8 mm. The width always takes everything offered.
				return new SizeF(originalAvailableWidth, Math.Max(size.Height + UIElementSize.StandardPadding * 2 + margin * 2, (int)ScaledRendering.MM(8)));
			}
		}

		protected override void Draw(DrawingContext context)
		{
			Rectangle b = Bounds;
			// Shrinking by the margin gives the rounded box area.
			b.Inflate(-margin, -margin);

			RectangleF rRect = b;
			// The half-pixel inset is for the border stroke of the rounded path.
			rRect.Inflate(-0.5f, -0.5f);

			using (Android.Graphics.Path path = DrawingExtensions.CreateRoundedRectangle(rRect, UIElementSize.StandardPadding, UIElementSize.StandardPadding, UIElementSize.StandardPadding, UIElementSize.StandardPadding)) {
				context.DrawPath(path, new SkyDemonSolidBrush(SkyDemonColorTable.NotamItemEBackgroundColor2), new SkyDemonPen(SkyDemonColorTable.NotamItemEBorderColor));
			}

			// From here b is the content area, one padding inside the box.
			b.Inflate(-UIElementSize.StandardPadding, -UIElementSize.StandardPadding);

			// The arrow box sits one padding in from the right and is centred vertically. Its top
			// is ARROWSIZE above the middle, so it spans ARROWSIZE*2.
			Rectangle arrowRect = new Rectangle(b.Right - ARROWSIZE - UIElementSize.StandardPadding, b.Y + b.Height / 2 - ARROWSIZE, ARROWSIZE, ARROWSIZE * 2);
			SkyDemonPen foreColorPen = new SkyDemonPen(foreColor, ScaledRendering.MM(0.5f));
			// The three points form an open right-pointing chevron: top-left, right-middle,
			// bottom-left.
			context.DrawLines(foreColorPen, new PointF[] { new PointF(arrowRect.X, arrowRect.Y), new PointF(arrowRect.Right, arrowRect.Y + arrowRect.Height / 2), new PointF(arrowRect.X, arrowRect.Bottom) });

			// Narrowing b makes both texts end before the arrow and the padding on either side of
			// it.
			b.Width -= ARROWSIZE + UIElementSize.StandardPadding * 2;

			using (System.Drawing.Font font = FontSizing.CreateReadingFont(SdFontSize.Medium)) {
				context.DrawText(this.Text, font, b, TextHAlign.Left, TextVAlign.Middle, false, foreColor);
				// This uses the same rectangle, right-aligned, so the count ends just left of the
				// arrow.
				context.DrawText(this.notams.Length.ToString(), font, b, TextHAlign.Right, TextVAlign.Middle, false, foreColor);
			}
		}
	}
}
