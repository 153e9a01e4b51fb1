using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Text measuring, layout and drawing that gives the same result on every surface: text is
	/// measured once, with GDI+ typographic metrics at 96 dpi, laid out here into lines (wrapped at
	/// word breaks when asked), and each line is drawn at its place by the drawing context.
	/// </summary>
	internal static class IndependentText
	{
		private static readonly Bitmap measureImage = new Bitmap(1, 1);
		private static readonly Graphics measureGraphics = CreateMeasureGraphics();
		private static readonly StringFormat textFormat = CreateTextFormat();

		static Graphics CreateMeasureGraphics()
		{
			Graphics g = Graphics.FromImage(measureImage);
			g.TextRenderingHint = TextRenderingHint.AntiAlias;
			return g;
		}

		static StringFormat CreateTextFormat()
		{
			StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone();
			format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip;
			return format;
		}

		/// <summary>
		/// Format that lines are measured and drawn with: typographic, so a line's width is the
		/// sum of its parts, trailing spaces counted.
		/// </summary>
		internal static StringFormat TextFormat
		{
			get { return textFormat; }
		}

		/// <summary>
		/// Width of the outline of outlined text, in pixels.
		/// </summary>
		public static float OutlineSize
		{
			get { return Math.Max(ScaledRendering.MMPrecise(0.3f), 1f); }
		}

		/// <summary>
		/// Text here is always drawn with GDI+, so the scope asks for nothing more.
		/// </summary>
		public static IDisposable ForceGdiPlus()
		{
			return new GdiPlusScope();
		}

		sealed class GdiPlusScope : IDisposable
		{
			public void Dispose()
			{
			}
		}

		#region Metrics

		/// <summary>
		/// The font's em size in pixels (fonts sized in points are taken at 96 dpi).
		/// </summary>
		internal static float GetPixelSize(Font font)
		{
			return font.Unit == GraphicsUnit.Pixel ? font.Size : font.SizeInPoints * 96f / 72f;
		}

		/// <summary>
		/// Distance from the top of a line to its baseline, in pixels.
		/// </summary>
		internal static float GetAscent(Font font)
		{
			FontFamily family = font.FontFamily;
			return GetPixelSize(font) * family.GetCellAscent(font.Style) / family.GetEmHeight(font.Style);
		}

		/// <summary>
		/// Height of one line, in pixels.
		/// </summary>
		internal static float GetLineHeight(Font font)
		{
			FontFamily family = font.FontFamily;
			return GetPixelSize(font) * family.GetLineSpacing(font.Style) / family.GetEmHeight(font.Style);
		}

		static float MeasureLineWidth(string line, Font font)
		{
			if (string.IsNullOrEmpty(line))
				return 0;
			lock (measureGraphics)
				return measureGraphics.MeasureString(line, font, int.MaxValue, textFormat).Width * GetPixelSize(font) / GetMeasuredPixelSize(font);
		}

		/// <summary>
		/// The em size the measuring surface uses for the font, to scale point fonts to 96 dpi.
		/// </summary>
		static float GetMeasuredPixelSize(Font font)
		{
			return font.Unit == GraphicsUnit.Pixel ? font.Size : font.SizeInPoints * measureGraphics.DpiY / 72f;
		}

		/// <summary>
		/// Splits the text into lines at its line breaks and, when a width is given, at the last
		/// space that keeps each line within it; a word wider than the width stands on a line of
		/// its own.
		/// </summary>
		internal static List<string> BreakLines(string text, Font font, float maximumWidth)
		{
			List<string> lines = new List<string>();
			foreach (string paragraph in (text ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
			{
				if (maximumWidth <= 0 || maximumWidth >= float.MaxValue || MeasureLineWidth(paragraph, font) <= maximumWidth)
				{
					lines.Add(paragraph);
					continue;
				}
				string current = null;
				foreach (string word in paragraph.Split(' '))
				{
					string candidate = current == null ? word : current + " " + word;
					if (current != null && MeasureLineWidth(candidate, font) > maximumWidth)
					{
						lines.Add(current);
						current = word;
					}
					else
						current = candidate;
				}
				lines.Add(current ?? string.Empty);
			}
			return lines;
		}

		static SizeF MeasureLines(List<string> lines, Font font)
		{
			float width = 0;
			foreach (string line in lines)
				width = Math.Max(width, MeasureLineWidth(line, font));
			return new SizeF(width, GetLineHeight(font) * lines.Count);
		}

		#endregion

		#region Measuring

		/// <summary>
		/// Size of the text, each paragraph on one line, in whole pixels rounded up.
		/// </summary>
		public static Size MeasureText(string text, Font font)
		{
			return Size.Ceiling(MeasureLines(BreakLines(text, font, 0), font));
		}

		/// <summary>
		/// Size of the text wrapped to the width of the given size.
		/// </summary>
		public static Size MeasureText(string text, Font font, SizeF maximumSize)
		{
			return Size.Ceiling(MeasureLines(BreakLines(text, font, maximumSize.Width), font));
		}

		public static Size MeasureText(string text, Font font, int maximumWidth)
		{
			return Size.Ceiling(MeasureLines(BreakLines(text, font, maximumWidth), font));
		}

		public static Size MeasureText(DrawingContext context, string text, Font font, SizeF maximumSize)
		{
			return MeasureText(text, font, maximumSize);
		}

		public static Size MeasureText(Graphics graphics, string text, Font font)
		{
			return MeasureText(text, font);
		}

		public static Size MeasureText(DrawingContext context, string text, Font font)
		{
			return MeasureText(text, font);
		}

		public static Size MeasureText(DrawingContext context, string text, Font font, int maximumWidth)
		{
			return Size.Ceiling(MeasureLines(BreakLines(text, font, maximumWidth), font));
		}

		public static Size MeasureText(Graphics graphics, string text, Font font, TextFormattingInformation format)
		{
			return MeasureText(text, font);
		}

		public static Size MeasureText(Graphics graphics, string text, Font font, int maximumWidth, TextFormattingInformation format)
		{
			return Size.Ceiling(MeasureLines(BreakLines(text, font, format.Wrap ? maximumWidth : 0), font));
		}

		/// <summary>
		/// Size of the text on a single line, line breaks and all.
		/// </summary>
		public static Size MeasureTextSingleLine(DrawingContext context, string text, Font font)
		{
			return Size.Ceiling(new SizeF(MeasureLineWidth(text, font), GetLineHeight(font)));
		}

		public static Size MeasureTextSingleLine(Graphics graphics, string text, Font font)
		{
			return MeasureTextSingleLine((DrawingContext)null, text, font);
		}

		#endregion

		#region Drawing

		/// <summary>
		/// Draws the text within the rectangle, aligned as given and wrapped to its width when wrap
		/// is set; a shadow colour other than transparent draws the text a pixel down and right in
		/// that colour beneath it.
		/// </summary>
		public static void DrawText(DrawingContext context, string text, Font font, RectangleF bounds, TextHAlign hAlign, TextVAlign vAlign, bool wrap, Color foreColor, Color shadowColor)
		{
			List<string> lines = BreakLines(text, font, wrap ? bounds.Width : 0);
			if (shadowColor.A != 0)
			{
				float offset = Math.Max(1f, (float)Math.Round(GetPixelSize(font) / 16f));
				DrawLines(context, lines, font, new RectangleF(bounds.X + offset, bounds.Y + offset, bounds.Width, bounds.Height), hAlign, vAlign, shadowColor);
			}
			DrawLines(context, lines, font, bounds, hAlign, vAlign, foreColor);
		}

		public static void DrawText(DrawingContext context, string text, Font font, RectangleF bounds, TextHAlign hAlign, TextVAlign vAlign, bool wrap, Color foreColor)
		{
			DrawText(context, text, font, bounds, hAlign, vAlign, wrap, foreColor, Color.Transparent);
		}

		/// <summary>
		/// Draws text whose size the caller has measured already.
		/// </summary>
		public static void DrawText(DrawingContext context, string text, Font font, RectangleF bounds, TextHAlign hAlign, TextVAlign vAlign, bool wrap, Color foreColor, Color shadowColor, Size textSize)
		{
			DrawText(context, text, font, bounds, hAlign, vAlign, wrap, foreColor, shadowColor);
		}

		/// <summary>
		/// Draws text in white.
		/// </summary>
		public static void DrawText(DrawingContext context, string text, Font font, RectangleF bounds, TextHAlign hAlign, TextVAlign vAlign)
		{
			DrawText(context, text, font, bounds, hAlign, vAlign, false, Color.White, Color.Transparent);
		}

		public static void DrawText(DrawingContext context, string text, Font font, RectangleF bounds, TextHAlign hAlign, TextVAlign vAlign, Color foreColor)
		{
			DrawText(context, text, font, bounds, hAlign, vAlign, false, foreColor, Color.Transparent);
		}

		public static void DrawText(Graphics graphics, string text, Font font, Rectangle bounds, TextHAlign hAlign, TextVAlign vAlign, bool wrap, Color foreColor, Color shadowColor)
		{
			DrawText(new DrawingContext(graphics), text, font, bounds, hAlign, vAlign, wrap, foreColor, shadowColor);
		}

		public static void DrawText(Graphics graphics, string text, Font font, Rectangle bounds, TextHAlign hAlign, TextVAlign vAlign, Color foreColor)
		{
			DrawText(new DrawingContext(graphics), text, font, bounds, hAlign, vAlign, false, foreColor, Color.Transparent);
		}

		/// <summary>
		/// Draws the text as the format lays it out, with a shadow colour as DrawText has.
		/// </summary>
		public static void DrawText(Graphics graphics, string text, Font font, Rectangle bounds, TextFormattingInformation format, Color foreColor, Color shadowColor)
		{
			DrawText(new DrawingContext(graphics), text, font, bounds, format.HAlign, format.VAlign, format.Wrap, foreColor, shadowColor);
		}

		/// <summary>
		/// Draws the text as the format lays it out.
		/// </summary>
		public static void DrawText(Graphics graphics, string text, Font font, Rectangle bounds, TextFormattingInformation format, Color foreColor)
		{
			DrawText(new DrawingContext(graphics), text, font, bounds, format.HAlign, format.VAlign, format.Wrap, foreColor, Color.Transparent);
		}

		/// <summary>
		/// Draws the text as the format lays it out, with an outline of the given colour.
		/// </summary>
		public static void DrawOutlinedText(Graphics graphics, string text, Font font, Rectangle bounds, TextFormattingInformation format, Color foreColor, Color outlineColor)
		{
			DrawOutlinedText(new DrawingContext(graphics), text, font, bounds, format.HAlign, format.VAlign, format.Wrap, foreColor, outlineColor);
		}

		/// <summary>
		/// Draws the text with an outline of the given colour around each letter.
		/// </summary>
		public static void DrawOutlinedText(DrawingContext context, string text, Font font, RectangleF bounds, TextHAlign hAlign, TextVAlign vAlign, bool wrap, Color foreColor, Color outlineColor)
		{
			DrawOutlinedText(context, text, font, bounds, hAlign, vAlign, wrap, foreColor, outlineColor, OutlineSize);
		}

		public static void DrawOutlinedText(DrawingContext context, string text, Font font, RectangleF bounds, TextHAlign hAlign, TextVAlign vAlign, bool wrap, Color foreColor, Color outlineColor, float outlineSize)
		{
			List<string> lines = BreakLines(text, font, wrap ? bounds.Width : 0);
			if (outlineColor.A != 0)
			{
				foreach (PointF offset in GetOutlineOffsets(outlineSize))
					DrawLines(context, lines, font, new RectangleF(bounds.X + offset.X, bounds.Y + offset.Y, bounds.Width, bounds.Height), hAlign, vAlign, outlineColor);
			}
			DrawLines(context, lines, font, bounds, hAlign, vAlign, foreColor);
		}

		/// <summary>
		/// Draws outlined text whose size the caller has measured already.
		/// </summary>
		public static void DrawOutlinedText(DrawingContext context, string text, Font font, RectangleF bounds, TextHAlign hAlign, TextVAlign vAlign, bool wrap, Color foreColor, Color outlineColor, float outlineSize, Size textSize)
		{
			DrawOutlinedText(context, text, font, bounds, hAlign, vAlign, wrap, foreColor, outlineColor, outlineSize);
		}

		/// <summary>
		/// Draws outlined text on one line with its top left at the point.
		/// </summary>
		public static void DrawOutlinedTextSingleLine(DrawingContext context, string text, Font font, PointF location, Color foreColor, Color outlineColor)
		{
			DrawOutlinedTextSingleLine(context, text, font, location, foreColor, outlineColor, OutlineSize);
		}

		public static void DrawOutlinedTextSingleLine(DrawingContext context, string text, Font font, PointF location, Color foreColor, Color outlineColor, float outlineSize)
		{
			if (outlineColor.A != 0)
			{
				foreach (PointF offset in GetOutlineOffsets(outlineSize))
					context.DrawTextLine(text, font, location.X + offset.X, location.Y + offset.Y, outlineColor);
			}
			context.DrawTextLine(text, font, location.X, location.Y, foreColor);
		}

		public static void DrawOutlinedTextSingleLine(DrawingContext context, string text, Font font, PointF location, Color foreColor, Color outlineColor, float outlineSize, Size textSize)
		{
			DrawOutlinedTextSingleLine(context, text, font, location, foreColor, outlineColor, outlineSize);
		}

		/// <summary>
		/// The eight directions the outline is drawn in, at the outline's width.
		/// </summary>
		static PointF[] GetOutlineOffsets(float size)
		{
			float diagonal = size * 0.7071f;
			return new PointF[]
			{
				new PointF(-size, 0), new PointF(size, 0), new PointF(0, -size), new PointF(0, size),
				new PointF(-diagonal, -diagonal), new PointF(diagonal, -diagonal), new PointF(-diagonal, diagonal), new PointF(diagonal, diagonal),
			};
		}

		/// <summary>
		/// Draws the text on one line with its top left at the point.
		/// </summary>
		public static void DrawTextSingleLine(DrawingContext context, string text, Font font, PointF location, Color foreColor)
		{
			context.DrawTextLine(text, font, location.X, location.Y, foreColor);
		}

		public static void DrawTextSingleLine(DrawingContext context, string text, Font font, PointF location, Color foreColor, Size textSize)
		{
			context.DrawTextLine(text, font, location.X, location.Y, foreColor);
		}

		/// <summary>
		/// Draws the text on one line placed against the anchor point as the alignments say: a
		/// centred text is centred on it, a right-aligned one ends at it, a bottom-aligned one sits
		/// on it.
		/// </summary>
		public static void DrawTextSingleLine(DrawingContext context, string text, Font font, PointF anchor, Size textSize, TextHAlign hAlign, TextVAlign vAlign, Color foreColor, Color shadowColor)
		{
			float x = anchor.X - (hAlign == TextHAlign.Center ? textSize.Width / 2f : hAlign == TextHAlign.Right ? textSize.Width : 0);
			float y = anchor.Y - (vAlign == TextVAlign.Middle ? textSize.Height / 2f : vAlign == TextVAlign.Bottom ? textSize.Height : 0);
			if (shadowColor.A != 0)
			{
				float offset = Math.Max(1f, (float)Math.Round(GetPixelSize(font) / 16f));
				context.DrawTextLine(text, font, x + offset, y + offset, shadowColor);
			}
			context.DrawTextLine(text, font, x, y, foreColor);
		}

		/// <summary>
		/// Draws the text wrapped within the rectangle, in the font or, where it does not fit, in
		/// the largest smaller size of the font that does.
		/// </summary>
		public static void DrawTextToFit(DrawingContext context, string text, Font font, RectangleF bounds, TextHAlign hAlign, TextVAlign vAlign, Color foreColor, Color shadowColor)
		{
			float size = font.Size;
			Font fitted = font;
			while (size > 1)
			{
				SizeF measured = MeasureLines(BreakLines(text, fitted, bounds.Width), fitted);
				if (measured.Height <= bounds.Height && measured.Width <= bounds.Width)
					break;
				size *= 0.9f;
				if (fitted != font)
					fitted.Dispose();
				fitted = new Font(font.FontFamily, size, font.Style, font.Unit);
			}
			DrawText(context, text, fitted, bounds, hAlign, vAlign, true, foreColor, shadowColor);
			if (fitted != font)
				fitted.Dispose();
		}

		/// <summary>
		/// Draws the text centred on the point and turned by the angle (degrees clockwise), its
		/// vertical alignment taken against the point; kept upright, text that would read upside
		/// down is turned half round instead.
		/// </summary>
		public static Size DrawRotatedLabel(DrawingContext context, Font font, string text, PointF point, float angle, TextVAlign vAlign, Color foreColor, bool keepUpright)
		{
			if (keepUpright)
			{
				float normalised = ((angle % 360) + 360) % 360;
				if (normalised > 90 && normalised <= 270)
				{
					angle += 180;
					if (vAlign == TextVAlign.Top)
						vAlign = TextVAlign.Bottom;
					else if (vAlign == TextVAlign.Bottom)
						vAlign = TextVAlign.Top;
				}
			}
			Size size = MeasureTextSingleLine(context, text, font);
			context.Save();
			context.Translate(point.X, point.Y);
			context.Rotate(angle);
			DrawTextSingleLine(context, text, font, PointF.Empty, size, TextHAlign.Center, vAlign, foreColor, Color.Transparent);
			context.Restore();
			return size;
		}

		public static Size DrawRotatedLabel(DrawingContext context, Font font, string text, PointF point, float angle, TextVAlign vAlign, Color foreColor)
		{
			return DrawRotatedLabel(context, font, text, point, angle, vAlign, foreColor, false);
		}

		static void DrawLines(DrawingContext context, List<string> lines, Font font, RectangleF bounds, TextHAlign hAlign, TextVAlign vAlign, Color color)
		{
			float lineHeight = GetLineHeight(font);
			float totalHeight = lineHeight * lines.Count;
			float y = bounds.Y;
			if (vAlign == TextVAlign.Middle)
				y += (bounds.Height - totalHeight) / 2;
			else if (vAlign == TextVAlign.Bottom)
				y += bounds.Height - totalHeight;
			foreach (string line in lines)
			{
				float x = bounds.X;
				if (hAlign != TextHAlign.Left)
				{
					float width = MeasureLineWidth(line, font);
					x += hAlign == TextHAlign.Center ? (bounds.Width - width) / 2 : bounds.Width - width;
				}
				context.DrawTextLine(line, font, x, y, color);
				y += lineHeight;
			}
		}

		#endregion

		#region Fonts

		/// <summary>
		/// The largest font of the family whose sample text is no taller than the height.
		/// </summary>
		public static Font CreateFontToFitHeight(DrawingContext context, string family, FontStyle style, float height, string sample)
		{
			return CreateFontToFit(family, style, sample, s => s.Height <= height);
		}

		public static Font CreateFontToFitHeight(DrawingContext context, string family, float height, string sample)
		{
			return CreateFontToFitHeight(context, family, FontStyle.Regular, height, sample);
		}

		public static Font CreateFontToFitHeight(DrawingContext context, string family, Android.Graphics.TypefaceStyle style, float height, string sample)
		{
			return CreateFontToFitHeight(context, family, FontSizing.ToFontStyle(style), height, sample);
		}

		public static Font CreateFontToFitHeight(Graphics graphics, string family, FontStyle style, float height, string sample)
		{
			return CreateFontToFitHeight((DrawingContext)null, family, style, height, sample);
		}

		public static Font CreateFontToFitWidth(Graphics graphics, string family, FontStyle style, float width, string sample)
		{
			return CreateFontToFitWidth((DrawingContext)null, family, style, width, sample);
		}

		public static Font CreateFontToFitHeight(this string family, float height, string sample)
		{
			return CreateFontToFitHeight((DrawingContext)null, family, FontStyle.Regular, height, sample);
		}

		/// <summary>
		/// The largest font of the family whose sample text is no wider than the width.
		/// </summary>
		public static Font CreateFontToFitWidth(DrawingContext context, string family, FontStyle style, float width, string sample)
		{
			return CreateFontToFit(family, style, sample, s => s.Width <= width);
		}

		public static Font CreateFontToFitWidth(DrawingContext context, string family, float width, string sample)
		{
			return CreateFontToFitWidth(context, family, FontStyle.Regular, width, sample);
		}

		/// <summary>
		/// Text size grows in proportion to the font size, so the size is found from one
		/// measurement and then stepped down until the sample fits.
		/// </summary>
		static Font CreateFontToFit(string family, FontStyle style, string sample, Func<SizeF, bool> fits)
		{
			const float probeSize = 100f;
			SizeF probe;
			using (Font probeFont = new Font(family, probeSize, style, GraphicsUnit.Pixel))
				probe = MeasureLines(BreakLines(sample, probeFont, 0), probeFont);
			float size = probeSize;
			if (probe.Width > 0 && probe.Height > 0)
			{
				size = probeSize;
				// Scale the probe size towards the limit, then make sure it fits.
				for (float step = probeSize; step > 0.05f; step /= 2)
				{
					SizeF scaled = new SizeF(probe.Width * size / probeSize, probe.Height * size / probeSize);
					size += fits(scaled) ? step : -step;
					size = Math.Max(size, 0.1f);
				}
				while (size > 0.1f && !fits(new SizeF(probe.Width * size / probeSize, probe.Height * size / probeSize)))
					size -= 0.1f;
			}
			return new Font(family, Math.Max(size, 0.1f), style, GraphicsUnit.Pixel);
		}

		#endregion
	}
}
