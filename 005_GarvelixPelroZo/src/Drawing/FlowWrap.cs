/*
 * Lays out inline elements left to right, starting a new line when the next one no longer fits.
 * Measure and Draw share Layout, which measures each inline at the full width, breaks lines
 * greedily and hands each finished line to DrawAndClearInlines; only Draw paints. LayoutType
 * decides how spare width on a line is used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	class FlowWrap : FlowContentElement
	{
		private List<FlowContentElement> inlines;
		/// <summary>
		/// GapEm defaults to 0.3 across and 0 down, so lines sit directly below each other.
		/// </summary>
		private SizeF gapEm = new SizeF(0.3f, 0);
		private int bottomMargin = (int)ScaledRendering.MM(1);

		public SizeF GapEm
		{
			get { return gapEm; }
			set { gapEm = value; }
		}

		public FlowWrap()
			: base()
		{
			inlines = new List<FlowContentElement>();
		}

		public FlowWrapLayout LayoutType { get; set; }

		public static FlowWrap CreateInlineHeading(string heading)
		{
			FlowWrap result = new FlowWrap();
			result.AddHeading(heading);
			return result;
		}

		public static FlowWrap CreateInlineHeading(string heading, string value)
		{
			return CreateInlineHeading(heading, value, false);
		}

		/// <summary>
		/// The value is added as a further inline after the heading, in the warning colour when bad
		/// is set and black otherwise.
		/// </summary>
		static FlowWrap CreateInlineHeading(string heading, string value, bool bad)
		{
			FlowWrap result = CreateInlineHeading(heading);
			result.Inlines.Add(new FlowInline(value) { ForeColor = bad ? PelroZoColorTable.WeatherWarningColor : ColorUtility.Black });
			return result;
		}

		public void Add(FlowContentElement child)
		{
			Inlines.Add(child);
		}

		public void AddText(string text)
		{
			Inlines.Add(new FlowInline(text));
		}

		public void AddHeading(string heading)
		{
			// Headings are upper-cased, grey and scaled to 0.9 of the base size.
			Inlines.Add(new FlowInline(heading.ToUpper()) { ForeColor = ColorUtility.Gray, FontSizeMultiplier = 0.9f });
		}

		public void AddHeadingValue(string heading, string value)
		{
			AddHeading(heading);
			AddText(value);
		}

		public List<FlowContentElement> Inlines
		{
			get { return inlines; }
		}

		public int BottomMargin
		{
			get { return bottomMargin; }
			set	{ bottomMargin = value; }
		}

		public SizeF MarginEm { get; set; }

		private Size Layout(DrawingContext context, Font baseFont, Rectangle bounds, bool draw)
		{
			int gap = Em(context, baseFont, GapEm.Width);
			int lineGap = Em(context, baseFont, GapEm.Height);

			int usedWidth = 0;

			int remainingWidth = bounds.Width;

			int thisLineHeight = 0;
			int top = 0;

			List<FlowContentElement> thisLine = new List<FlowContentElement>();
			List<Size> thisLineSizes = new List<Size>();

			foreach (FlowContentElement inline in Inlines)
			{
				Size inlineSize = inline.Measure(context, baseFont, bounds.Width);

				// An inline wider than the space left closes the current line before it is placed.
				if (inlineSize.Width > remainingWidth)
				{
					// finalise this line
					int usedLineWidth = DrawAndClearInlines(context, baseFont, thisLine, thisLineSizes, new Rectangle(bounds.X, bounds.Y + top, bounds.Width, thisLineHeight), remainingWidth == bounds.Width ? remainingWidth : remainingWidth + gap, gap, false, draw);
					usedWidth = Math.Max(usedWidth, usedLineWidth);
					top += thisLineHeight + lineGap;
					thisLineHeight = 0;
					remainingWidth = bounds.Width;
				}

				thisLineHeight = Math.Max(thisLineHeight, inlineSize.Height);
				// Each placed inline also takes a trailing gap, so when a line is closed one gap
				// is added back: width 100, gap 5 and inlines of 30 and 40 leave 100 - 35 - 45 =
				// 20, passed on as 25.
				remainingWidth -= inlineSize.Width + gap;

				thisLine.Add(inline);
				thisLineSizes.Add(inlineSize);
			}

			// The last line is flushed here with lastLine set, which LeftWithFlip needs.
			if (thisLineHeight != 0)
			{
				int usedLineWidth = DrawAndClearInlines(context, baseFont, thisLine, thisLineSizes, new Rectangle(bounds.X, bounds.Y + top, bounds.Width, thisLineHeight), remainingWidth == bounds.Width ? remainingWidth : remainingWidth + gap, gap, true, draw);
				usedWidth = Math.Max(usedWidth, usedLineWidth);
				top += thisLineHeight + lineGap;
			}

			// Every line added a trailing line gap; removing one leaves the line heights plus the
			// gaps between them.
			top -= lineGap;

			return new Size(usedWidth, top);
		}

		private int DrawAndClearInlines(DrawingContext context, Font baseFont, List<FlowContentElement> inlines, List<Size> sizes, Rectangle bounds, int remainingWidth, int gap, bool lastLine, bool draw)
		{
			// Stretching happens only when drawing, so Measure reports the unstretched width; the
			// widths and their total plus the spare width go to
			// GraphicsTable.ExpandProportionally, whose results replace the line's sizes.
			if (LayoutType == FlowWrapLayout.Stretched && remainingWidth > 0 && draw)
			{
				int[] columnSizes = new int[sizes.Count];
				int sourceWidth = 0;

				for (int index = 0; index < columnSizes.Length; index++)
				{
					columnSizes[index] = sizes[index].Width;
					sourceWidth += columnSizes[index];
				}

				columnSizes = GraphicsTable.ExpandProportionally(columnSizes, sourceWidth + remainingWidth);

				for (int index = 0; index < columnSizes.Length; index++)
					sizes[index] = new Size(columnSizes[index], sizes[index].Height);
			}

			int x = bounds.X;

			// Center shifts the whole line by half the spare width: 25 spare starts it 12 pixels
			// in.
			if (LayoutType == FlowWrapLayout.Center && remainingWidth > 0)
				x += remainingWidth / 2;

			for (int index = 0; index < inlines.Count; index++)
			{
				FlowContentElement inline = inlines[index];
				Size size = sizes[index];

				// LeftWithFlip moves only the last inline of the last line to the right edge.
				if (LayoutType == FlowWrapLayout.LeftWithFlip && index == inlines.Count - 1 && lastLine)
					x = bounds.Right - size.Width;

				Rectangle inlineBounds = new Rectangle(x, bounds.Y + bounds.Height / 2 - size.Height / 2, size.Width, size.Height);

				if (draw)
					inline.Draw(context, baseFont, inlineBounds);

				x += inlineBounds.Width;

				if (index < inlines.Count - 1)
					x += gap;
			}

			// Clearing the lists lets Layout reuse them for the next line. The returned x is the
			// position after the last inline; in Measure bounds.X is 0, so it equals the line's
			// width.
			inlines.Clear();
			sizes.Clear();

			return x;
		}

		public override Size Measure(DrawingContext context, Font baseFont, int availableWidth)
		{
			// Side margins come off before layout and are added back afterwards, with the vertical
			// and bottom margins added to the height; Draw removes the same amounts from its
			// bounds.
			if (MarginEm.Width != 0)
				availableWidth -= Em(context, baseFont, MarginEm.Width) * 2;

			Size result = Layout(context, baseFont, new Rectangle(0, 0, availableWidth, int.MaxValue), false);

			if (BottomMargin != 0)
				result.Height += BottomMargin;

			if (MarginEm.Width != 0)
				result.Width += Em(context, baseFont, MarginEm.Width) * 2;

			if (MarginEm.Height != 0)
				result.Height += Em(context, baseFont, MarginEm.Height) * 2;

			return result;
		}

		public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
		{
			if (BottomMargin != 0)
				bounds.Height -= BottomMargin;

			if (MarginEm.Width != 0)
				bounds.Inflate(-Em(context, baseFont, MarginEm.Width), 0);

			if (MarginEm.Height != 0)
				bounds.Inflate(0, -Em(context, baseFont, MarginEm.Height));

			Layout(context, baseFont, bounds, true);
		}
	}
}
