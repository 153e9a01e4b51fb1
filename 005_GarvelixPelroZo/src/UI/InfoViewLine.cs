using System;
using System.Collections.Generic;
using System.Drawing;
using Android.Graphics;
using Garvelix.PelroZo.Drawing;
using Color = System.Drawing.Color;
namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Line for information view
	/// </summary>
	internal class InfoViewLine
	{
		/// <summary>
		/// Background colour
		/// </summary>
		public Color BackColor = Color.Empty;

		/// <summary>
		/// Foreground Colour
		/// </summary>
		public Color ForeColor = ColorUtility.DarkBlue;

		/// <summary>
		/// Main text
		/// </summary>
		public string Text;

		/// <summary>
		/// Detail text
		/// </summary>
		public string Detail;

		/// <summary>
		/// Table cell layout
		/// </summary>
		public TableCellLayout Layout;

		/// <summary>
		/// Keeps value 
		/// </summary>
		public bool KeepValueWidth;

		/// <summary>
		/// Side padding
		/// </summary>
		public int SidePadding;

		/// <summary>
		/// Last draw bounds
		/// </summary>
		public Rectangle LastDrawBounds;

		/// <summary>
		/// The object to activate when this item is tapped, if any.
		/// </summary>
		public object ActivateObject;

		/// <summary>
		/// Measured. Required height
		/// </summary>
		internal int requiredHeight;

		/// <summary>
		/// Measured. Constraint 1 Width
		/// </summary>
		internal int constraint1;

		/// <summary>
		/// Measured. Constraint 2 Width
		/// </summary>
		internal int constraint2;

		/// <summary>
		/// Measured. Gap after
		/// </summary>
		internal int gapAfter;

		/// <summary>
		/// Helper with with first style values
		/// </summary>
		/// <param name="text">Text</param>
		/// <param name="detail">Detail</param>
		/// <returns>Information View line</returns>
		public static InfoViewLine Value1(string text, string detail)
		{
			return new InfoViewLine
			{
				Layout = TableCellLayout.Value1,
				Text = text,
				Detail = detail,
			};
		}

		/// <summary>
		/// Helper which with second style values
		/// </summary>
		/// <param name="text">Text</param>
		/// <param name="detail">Detail</param>
		/// <returns>Information View line</returns>
		public static InfoViewLine Value2(string text, string detail)
		{
			return new InfoViewLine
			{
				Layout = TableCellLayout.Value2,
				Text = text,
				Detail = detail,
			};
		}

		/// <summary>
		/// Helper with second style values and keep width value
		/// </summary>
		/// <param name="text">Text</param>
		/// <param name="detail">Detail</param>
		/// <param name="keepValueWidth">Keep value width</param>
		/// <returns>Information view line</returns>
		public static InfoViewLine Value2(string text, string detail, bool keepValueWidth)
		{
			return new InfoViewLine
			{
				Layout = TableCellLayout.Value2,
				Text = text,
				Detail = detail,
				KeepValueWidth = keepValueWidth
			};
		}

		/// <summary>
		/// Helper with just simple text
		/// </summary>
		/// <param name="text">Text to display</param>
		/// <returns>Information view line</returns>
		public static InfoViewLine SimpleText(string text)
		{
			return new InfoViewLine
			{
				Layout = TableCellLayout.Default,
				Text = text,
			};
		}

		/// <summary>
		/// Creates Info View font
		/// </summary>
		/// <returns>Font size measured</returns>
		private static Font CreateValueFont()
		{
			return FontSizing.CreateReadingFont(SdFontSize.Large);
		}

		/// <summary>
		/// Creates Heading Font
		/// </summary>
		/// <returns>Font size measured</returns>
		private static Font CreateHeadingFont()
		{
			return FontSizing.CreateReadingFont(SdFontSize.Medium);
		}

		/// <summary>
		/// Helper to draw the information view line
		/// </summary>
		/// <param name="context">Drawing Context</param>
		/// <param name="lines">Information view lines</param>
		/// <param name="bounds">Bounds in which to draw the view</param>
		public static void Draw(DrawingContext context, List<InfoViewLine> lines, Rectangle bounds)
		{
			int y = bounds.Y;

			using (Font valueFont = CreateValueFont())
			{
				using (Font headingFont = CreateHeadingFont())
				{
					foreach (InfoViewLine line in lines)
					{
						// Row heights and gaps come from the last Measure call. If the lines were
						// never measured, every row gets zero height and every text constraint is
						// zero.
						Rectangle drawBounds = new Rectangle(bounds.X, y, bounds.Width, line.requiredHeight);
						Size textSize, detailSize;

						Color fore = line.ForeColor;
						Rectangle workArea = drawBounds;
						workArea.Inflate(-line.SidePadding, 0);

						Color back = line.BackColor;
						// A tappable line always gets the faint blue tint, which overrides any
						// BackColor set on it.
						if (line.ActivateObject != null)
						{
							back = Color.FromArgb(20, 0, 0, 255);
						}
						// Background
						if (back.A != 0)
						{
							using (global::Android.Graphics.Path path = DrawingExtensions.CreateRoundedRectangle(
									drawBounds, UIElementSize.StandardPadding))
							{
								context.DrawPath(path,
								new SkyDemonSolidBrush(back), null);
							}
						}

						switch (line.Layout)
						{
							case TableCellLayout.Value1:
								textSize = context.MeasureText(line.Text, valueFont, new Size(line.constraint1, int.MaxValue));
								detailSize = context.MeasureText(line.Detail, headingFont, new Size(line.constraint2, int.MaxValue));

								// The text is left-aligned and the detail right-aligned, each
								// boxed to its measured width inside the constraint. A detail
								// wider than the remaining space therefore overlaps the text.
								context.DrawText(line.Text, valueFont, new Rectangle(workArea.X, workArea.Y, textSize.Width, workArea.Height),
									TextHAlign.Left, TextVAlign.Middle,
									true, fore, ColorUtility.Transparent);

								context.DrawText(line.Detail, headingFont, new Rectangle(workArea.Right - detailSize.Width, workArea.Y, detailSize.Width, workArea.Height),
									TextHAlign.Right, TextVAlign.Middle,
									true, fore, ColorUtility.Transparent);
								break;
							case TableCellLayout.Value2:
								textSize = context.MeasureText(line.Text, headingFont, new Size(line.constraint1, int.MaxValue));
								detailSize = context.MeasureText(line.Detail, valueFont, new Size(line.constraint2, int.MaxValue));

								context.DrawText(line.Text, headingFont, new Rectangle(workArea.X, workArea.Y, textSize.Width, workArea.Height),
									TextHAlign.Left, TextVAlign.Middle,
									true, fore, ColorUtility.Transparent);

								context.DrawText(line.Detail, valueFont, new Rectangle(workArea.Right - detailSize.Width, workArea.Y, detailSize.Width, workArea.Height),
									TextHAlign.Right, TextVAlign.Middle,
									true, fore, ColorUtility.Transparent);
								break;
							case TableCellLayout.Default:
								textSize = context.MeasureText(line.Text, headingFont, new Size(workArea.Width, int.MaxValue));
								context.DrawText(line.Text, headingFont, workArea, TextHAlign.Left, TextVAlign.Middle,
									true, fore, ColorUtility.Transparent);
								break;
							default:
								throw new NotSupportedException();
						}
						// This is stored for hit testing in OnTap. It covers the full row,
						// including the side padding, but not the gap after it.
						line.LastDrawBounds = drawBounds;
						y += drawBounds.Height + line.gapAfter;
					}
				}
			}
		}

		/// <summary>
		/// Helper to measure Information lines
		/// </summary>
		/// <param name="lines">lines to measure</param>
		/// <param name="availableWidth">Available width</param>
		/// <returns>Size</returns>
		public static SizeF Measure(List<InfoViewLine> lines, float availableWidth)
		{
			SizeF result = SizeF.Empty;

			using (Font valueFont = CreateValueFont())
			{
				using (Font headingFont = CreateHeadingFont())
				{
					for (int i = 0; i < lines.Count; i++)
					{
						InfoViewLine line = lines[i];

						// The constraints are reset each pass, so an unconstrained line uses the
						// full width again. Draw measures using these values.
						line.constraint1 = int.MaxValue;
						line.constraint2 = int.MaxValue;

						Size measureText, measureDetail;

						float actualWidth = availableWidth - line.SidePadding * 2;

						switch (line.Layout)
						{
							case TableCellLayout.Value1:
								measureText = IndependentText.MeasureText(line.Text, valueFont, new SizeF(float.MaxValue, float.MaxValue));
								measureDetail = IndependentText.MeasureText(line.Detail, headingFont, new SizeF(float.MaxValue, float.MaxValue));
								// The widths are only shared out when both natural widths together
								// exceed the row. Otherwise each part keeps its single-line width.
								if (measureText.Width + measureDetail.Width > actualWidth)
								{
									int[] reconciled = GraphicsTable.ExpandProportionally(
										new[] { measureText.Width, measureDetail.Width },
										(int)actualWidth);
									line.constraint1 = reconciled[0];
									line.constraint2 = reconciled[1];

									measureText = IndependentText.MeasureText(line.Text, valueFont, new SizeF(line.constraint1, float.MaxValue));
									measureDetail = IndependentText.MeasureText(line.Detail, headingFont, new SizeF(line.constraint2, float.MaxValue));
								}
								break;
							case TableCellLayout.Value2:
								measureText = IndependentText.MeasureText(line.Text, headingFont, new SizeF(float.MaxValue, float.MaxValue));
								measureDetail = IndependentText.MeasureText(line.Detail, valueFont, new SizeF(float.MaxValue, float.MaxValue));
								if (measureText.Width + measureDetail.Width > actualWidth)
								{
									if (line.KeepValueWidth)
									{
										// KeepValueWidth gives the detail its full natural width
										// and leaves only the remainder for the text. If the
										// detail alone is wider than the row, the text constraint
										// becomes negative.
										line.constraint1 = (int)actualWidth - measureDetail.Width;
										line.constraint2 = measureDetail.Width;
									}
									else
									{
										int[] reconciled = GraphicsTable.ExpandProportionally(
											new[] { measureText.Width, measureDetail.Width },
											(int)actualWidth);
										line.constraint1 = reconciled[0];
										line.constraint2 = reconciled[1];
									}

									measureText = IndependentText.MeasureText(line.Text, headingFont, new SizeF(line.constraint1, float.MaxValue));
									measureDetail = IndependentText.MeasureText(line.Detail, valueFont, new SizeF(line.constraint2, float.MaxValue));
								}
								break;
							case TableCellLayout.Default:
								measureText = IndependentText.MeasureText(line.Text, headingFont, new SizeF(actualWidth, float.MaxValue));
								measureDetail = Size.Empty;
								break;
							default:
								throw new NotSupportedException();
						}

						// The row is the taller of its two parts plus standard padding. Its
						// minimum is 5mm, or 6mm when tappable, to make a usable touch target.
						int underHeight = Math.Max(measureText.Height, measureDetail.Height);
						underHeight += UIElementSize.StandardPadding;
						underHeight = Math.Max(underHeight, (int)ScaledRendering.MM(5.0f));
						if (line.ActivateObject != null)
						{
							// Ensure extra space for a tappable link
							underHeight = Math.Max(underHeight, (int)ScaledRendering.MM(6.0f));
						}

						// The width reports the widest line's natural content plus its side
						// padding. It may exceed availableWidth, and TwoButtonInfoView uses only
						// the height.
						result.Width = Math.Max(result.Width, measureText.Width + measureDetail.Width + line.SidePadding * 2);
						line.requiredHeight = underHeight;

						// A small gap is added after tappable lines to separate adjacent touch
						// targets. The last line never gets one, so there is no trailing space.
						line.gapAfter = (i < lines.Count - 1 && line.ActivateObject != null) ? (int)ScaledRendering.MM(0.5f) : 0;
						result.Height += line.requiredHeight + line.gapAfter;
					}
				}
			}
			return result;
		}
	}
}
