/*
 * Draws a weight-and-balance envelope chart into a rectangle. Each pair in the envelope list is an
 * arm and a weight; when the moment option is on, the arm is replaced by moment/1000. The main
 * DrawEnvelopeGraph checks the points are finite, transforms them, pads their bounds and reserves
 * room for titles and tick labels. It then works out pixel scales and grid steps and draws the
 * grid, axes and envelope outline. Without results it labels every vertex; with results it marks
 * take-off/start and landing and draws a fuel arrow. TransformEntry must map points exactly as
 * TransformEnvelopeGraph does, or the markers would not line up with the outline.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Mapping;
using System.Globalization;

namespace Garvelix.PelroZo.Briefing
{
	static class EnvelopeDrawing
	{
		/// <summary>
		/// Returns a new list and leaves the input untouched. The weight is converted with
		/// ConvertMass before any moment is formed, so the moment follows the display mass unit.
		/// For example, arm 2.5 with a converted weight of 1200 becomes x = 2.5 * 1200 / 1000 = 3.0
		/// when makeMoment is set, or stays 2.5 otherwise.
		/// </summary>
		static List<KeyValuePair<double, double>> TransformEnvelopeGraph(List<KeyValuePair<double, double>> envelope, bool makeMoment)
		{
			List<KeyValuePair<double, double>> transformed = new List<KeyValuePair<double, double>>();
			foreach (KeyValuePair<double, double> pair in envelope)
			{
				double x = pair.Key;
				double y = pair.Value;
				// Uses correct display mass units
				y = FormattingOptions.Default.ConvertMass(y);
				if (makeMoment)
				{
					x = x * y; // Weight times arm, scaled down by 1000
					x /= 1000;
				}
				transformed.Add(new KeyValuePair<double, double>(x, y));
			}
			return transformed;
		}

		/// <summary>
		/// Creates a small reading font and disposes it once drawing finishes. It then calls the
		/// full overload with the DPI from ScaledRendering.
		/// </summary>
		public static void DrawEnvelopeGraph(
			DrawingContext graphics,
			List<KeyValuePair<double, double>> list,
			Rectangle graphBounds,
			WeightAndBalanceResults results,
			bool drawAxisLabels,
			bool makeMoment)
		{
			using (Font baseFont = FontSizing.CreateReadingFont(SdFontSize.Small))
			{
				DrawEnvelopeGraph(graphics, list, graphBounds, results, baseFont, drawAxisLabels, makeMoment, (float)ScaledRendering.DotsPerInch);
			}
		}

		/// <summary>
		/// The caller owns baseFont, and this method does not dispose it. baseFont is used for the
		/// axis titles, while a 0.9-scaled variant is used for the tick labels.
		/// </summary>
		public static void DrawEnvelopeGraph(
			DrawingContext graphics,
			List<KeyValuePair<double, double>> list,
			Rectangle graphBounds,
			WeightAndBalanceResults results,
			Font baseFont,
			bool drawAxisLabels,
			bool makeMoment,
			float dpi)
		{
			using (Font font = FontSizing.CreateFontVariant(baseFont, false, false, 0.9f))
			{
				// CG Envelope graph
				//	Axes in kg/m or lb/in |
				//							|
				//							_________

				foreach (KeyValuePair<double, double> pair in list)
				{
					// A single NaN or infinite coordinate aborts the call before anything is
					// drawn. The exception message lists every point in the list.
					if (double.IsNaN(pair.Key) || double.IsNaN(pair.Value) || double.IsInfinity(pair.Key) || double.IsInfinity(pair.Value))
					{
						string dbg = string.Empty;
						foreach (KeyValuePair<double, double> dbgpair in list)
						{
							dbg += (dbg.Length != 0 ? ", " : "") + "[" + dbgpair.Key.ToString() + "," + dbgpair.Value.ToString() + "]";
						}
						throw new ArgumentException("list (drawing): " + dbg);
					}
				}

				// From here on, list holds display coordinates; the caller's original values are
				// not used again.
				list = TransformEnvelopeGraph(list, makeMoment);

				#region Work Out Max And Min

				// Bounds of all points and empty and loaded weights
				double minX = double.MaxValue;
				double maxX = double.MinValue;
				double minY = double.MaxValue;
				double maxY = double.MinValue;
				foreach (KeyValuePair<double, double> pair in list)
				{
					minX = Math.Min(minX, pair.Key);
					maxX = Math.Max(maxX, pair.Key);
					minY = Math.Min(minY, pair.Value);
					maxY = Math.Max(maxY, pair.Value);
				}

				double xRange = maxX - minX;
				// An empty list leaves maxX - minX at negative infinity, and a single point or a
				// vertical line gives a range near zero. Both return without drawing. The height
				// check below does the same for flat shapes.
				if (xRange < 0.1)
				{
					return;
				}
				// Pads each side by 10% of the range. For example, x from 80 to 100 becomes 78 to
				// 102, a range of 24.
				minX -= xRange * 0.1;
				maxX += xRange * 0.1;
				xRange = maxX - minX;
				double yRange = maxY - minY;
				if (yRange < 0.1)
				{
					return; // Has to be some height
				}
				minY -= yRange * 0.1;
				maxY += yRange * 0.1;
				yRange = maxY - minY;

				#endregion

				#region Axis Labels

				// The widest expected tick labels are the maxima formatted with no decimals. Their
				// measured size, plus 30%, sets the left and bottom gutters.
				Size sampleSize = IndependentText.MeasureText(graphics, maxY.ToString("f0"), font);
				Size sampleSizeX = IndependentText.MeasureText(graphics, maxX.ToString("f0"), font);
				int xLabelVerticalSpace = (int)(sampleSizeX.Height * 1.3);
				int yLabelHorizontalSpace = (int)(sampleSize.Width * 1.3);
				Rectangle bounds = graphBounds;

				// Draw Axis labels

				if (drawAxisLabels)
				{
					string xLabelText = string.Format(Properties.LanguageStrings.LabelCGEnvelopeMass, FormattingOptions.Default.GetMassUnits());
					Size xLabelSize = IndependentText.MeasureTextSingleLine(graphics, xLabelText, baseFont);
					// The mass title is rotated -90 degrees into a strip on the left. The plot
					// area then shrinks by 1.2 title heights.
					IndependentText.DrawRotatedLabel(graphics, baseFont, xLabelText, new PointF(bounds.X + xLabelSize.Height * 0.6f, bounds.Y + bounds.Height / 2), -90, TextVAlign.Middle, ColorUtility.Black);
					bounds.X += (int)(xLabelSize.Height * 1.2);
					bounds.Width -= (int)(xLabelSize.Height * 1.2);

					// The bottom title names either moment or datum distance, to match the
					// transform applied to the x values.
					string yLabelText = (makeMoment ? Properties.LanguageStrings.LabelCGEnvelopeMoment : Properties.LanguageStrings.LabelCGEnvelopeDatumDistance);
					xLabelSize = IndependentText.MeasureTextSingleLine(graphics, yLabelText, baseFont);
					IndependentText.DrawRotatedLabel(graphics, baseFont, yLabelText, new PointF((int)(bounds.X + bounds.Width / 2), bounds.Bottom - xLabelSize.Height / 2), 0, TextVAlign.Middle, ColorUtility.Black);
					bounds.Height -= (int)(xLabelSize.Height * 1);
				}

				#endregion

				// The tick-label gutters are reserved whether or not titles were drawn.
				bounds.X += yLabelHorizontalSpace;
				bounds.Width -= yLabelHorizontalSpace;
				bounds.Height -= xLabelVerticalSpace;

				// A graph rectangle too small for the gutters leaves no plot area, so nothing more
				// is drawn.
				if (bounds.Width <= 0 || bounds.Height <= 0)
				{
					return;
				}

				// Coordinate system
				double xScale = bounds.Width / xRange;
				double yScale = bounds.Height / yRange;

				// Horizontal ticks need room for a label width plus 1 mm, and vertical ticks need
				// only a label height.
				double stepX = CalculateScaleStep(xScale, sampleSizeX.Width + (int)ScaledRendering.MM(1));
				double stepY = CalculateScaleStep(yScale, sampleSize.Height);

				// A bad scale is logged and the method returns, so the chart is left with only the
				// titles.
				if (double.IsNaN(xScale) || double.IsInfinity(xScale))
				{
					CrashReporter.LogException(new Exception("xScale: " + xScale.ToString() + ", GraphBounds: " + graphBounds.ToString() + ", Bounds: " + bounds.ToString()));
					return;
				}
				if (double.IsNaN(yScale) || double.IsInfinity(yScale))
				{
					CrashReporter.LogException(new Exception("yScale: " + yScale.ToString() + ", GraphBounds: " + graphBounds.ToString() + ", Bounds: " + bounds.ToString()));
					return;
				}

				// The grid uses a translucent blue pen, so it sits visually behind the outline.
				SkyDemonPen pen = new SkyDemonPen(ColorUtility.FromArgb(60, 81, 128, 233));
				float offset = 0;

				#region Grid Lines

				// Vertical
				for (double x = Math.Ceiling(minX / stepX) * stepX; x < Math.Ceiling(maxX / stepX) * stepX; x = Math.Round(x + stepX, 1))
				{
					// The first vertical line falls on the first multiple of the step at or above
					// minX. x is re-rounded to one decimal each pass so repeated 0.1 steps do not
					// drift.
					int xPos = bounds.X + (int)((x - minX) * xScale);
					graphics.DrawLine(pen, new PointF(xPos + offset, bounds.Y), new PointF(xPos + offset, bounds.Bottom));
					string label;
					// Whole values get no decimals and others get one. For example, 3.0 prints as
					// "3" and 2.5 prints as "2.5".
					if ((int)Math.Round(x * 10) % 10 == 0)
					{
						label = x.ToString("f0");
					}
					else
					{
						label = x.ToString("f1");
					}
					int textWidth = IndependentText.MeasureText(graphics, label, font).Width;
					// The label is centred under its line, in the bottom gutter.
					graphics.DrawText(label, font, new Rectangle(xPos - textWidth / 2, bounds.Bottom, textWidth, xLabelVerticalSpace), TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.Black, ColorUtility.Transparent);
				}

				// Horizontal
				for (double y = Math.Ceiling(minY / stepY) * stepY; y < Math.Ceiling(maxY / stepY) * stepY; y += stepY)
				{
					// Pixel Y grows downward, so the offset is subtracted from the bottom and
					// higher weights appear nearer the top.
					int yPos = bounds.Bottom - (int)((y - minY) * yScale);
					graphics.DrawLine(pen, new PointF(bounds.X, yPos + offset), new PointF(bounds.Right, yPos + offset));
					// The label is right-aligned in the left gutter, and its box is narrowed by
					// 1.1 to leave a gap before the axis.
					graphics.DrawText(y.ToString("f0"), font, new Rectangle(bounds.X - yLabelHorizontalSpace, yPos - sampleSize.Height / 2, (int)(yLabelHorizontalSpace / 1.1f), sampleSize.Height), TextHAlign.Right, TextVAlign.Middle, false, ColorUtility.Black, ColorUtility.Transparent);
				}

				#endregion

				#region Axes

				// The axes are drawn after the grid so they sit on top of it.
				pen = new SkyDemonPen(ColorUtility.Black);
				// Y axis
				graphics.DrawLine(pen, new PointF(bounds.X + offset, bounds.Y), new PointF(bounds.X + offset, bounds.Bottom));
				// X axis
				graphics.DrawLine(pen, new PointF(bounds.X, bounds.Bottom + offset), new PointF(bounds.Right, bounds.Bottom + offset));

				#endregion

				// Envelope graph

				if (double.IsNaN(xScale) || double.IsInfinity(xScale))
				{
					throw new ArgumentException("xScale");
				}
				if (double.IsNaN(yScale) || double.IsInfinity(yScale))
				{
					throw new ArgumentException("yScale");
				}
				if (double.IsNaN(minX) || double.IsInfinity(minX))
				{
					throw new ArgumentException("minX");
				}
				if (double.IsNaN(minY) || double.IsInfinity(minY))
				{
					throw new ArgumentException("minY");
				}

				// This uses the same mapping as the grid lines, but keeps float precision instead
				// of truncating to whole pixels.
				PointF[] points = new PointF[list.Count];
				for (int i = 0; i < list.Count; i++)
				{
					points[i] = new PointF(
						bounds.X + (float)((list[i].Key - minX) * xScale),
						bounds.Bottom - (float)((list[i].Value - minY) * yScale));
				}

				// The outline width is 1% of the shorter side, capped by a DPI-proportional limit,
				// with a floor of 2 below.
				float penRadius = Math.Min(bounds.Width, bounds.Height) * 0.01f;
				penRadius = Math.Min(penRadius, 0.03937008f * dpi);

				pen = new SkyDemonPen(ColorUtility.Black, Math.Max(penRadius, 2));
				graphics.DrawPolygon(points, null, pen);

				LabelContext labels = new LabelContext(FontSizing.GetSize(baseFont));
				// Without results, the chart only annotates the envelope. Avoid rectangles along
				// the top, right and bottom edges keep vertex labels off the border.
				if (results == null)
				{
					// Add avoid rectangles - border and bounding box
					labels.AddAvoidRectangle(new Rectangle(bounds.X, bounds.Y - 1, bounds.Width, 1));
					labels.AddAvoidRectangle(new Rectangle(bounds.Right, bounds.Y, 1, bounds.Height));
					labels.AddAvoidRectangle(new Rectangle(bounds.X, bounds.Bottom, bounds.Width, 1));
					float circleRadius = ScaledRendering.MM(1);
					for (int i = 0; i < list.Count; i++)
					{
						KeyValuePair<double, double> curPoint = list[i];
						// Each coordinate uses the fewest decimals that represent it, so a vertex
						// at 2.35, 1000 is labelled "2.35 1000".
						string label = FormatNumberWithMinimumPrecision(curPoint.Key) + " " + FormatNumberWithMinimumPrecision(curPoint.Value);
						RectangleF rect = new RectangleF(points[i].X - circleRadius, points[i].Y - circleRadius, circleRadius * 2, circleRadius * 2);
						graphics.DrawEllipse(rect, new SkyDemonSolidBrush(ColorUtility.White), new SkyDemonPen(ColorUtility.Black));
						// The label anchor is stretched vertically only, so labels sit above or
						// below the dot rather than on it.
						rect.Inflate(0, circleRadius);

						labels.AddLabel(new MapRequestedLabel(label, new SkyDemonLabelStyle(System.Drawing.Color.Black, 0, SkyDemonLabelStyle.SmallFontSize), MapLabelAlignmentStrategy.CreatePoint(Rectangle.Round(rect))));
					}

					labels.Draw(graphics, Rectangle.Empty);
					return;
				}

				// With results, only the left and right edges are kept free of labels.
				labels.AddAvoidRectangle(new Rectangle(bounds.Right, bounds.Y, 1, bounds.Height));
				labels.AddAvoidRectangle(new Rectangle(bounds.X - 1, bounds.Y, 1, bounds.Height));

				// POINTS
				WeightAndBalanceSituation situation = results.InitialSituation;
				// Landing, empty-fuel and full-fuel points are optional; PointF.Empty marks any
				// that results does not supply.
				PointF pointSitu = TransformEntry(situation.Total, bounds, minX, xScale, minY, yScale, makeMoment);
				PointF pointLand = results.Landing != null ? TransformEntry(results.Landing.Total, bounds, minX, xScale, minY, yScale, makeMoment) : PointF.Empty;
				PointF pointEmpt = results.EmptyFuel != null ? TransformEntry(results.EmptyFuel.Total, bounds, minX, xScale, minY, yScale, makeMoment) : PointF.Empty;
				PointF pointFull = results.FullFuel != null ? TransformEntry(results.FullFuel.Total, bounds, minX, xScale, minY, yScale, makeMoment) : PointF.Empty;
				// The arrow runs from empty fuel to full fuel. It has a translucent orange shaft,
				// a red outlined triangle at the empty end pointing away (angle + 180), and a
				// filled green triangle at the full end pointing along the shaft.
				if (pointEmpt != PointF.Empty && pointFull != PointF.Empty)
				{
					float shaftRadius = Math.Min(bounds.Width, bounds.Height) * 0.05f;
					shaftRadius = Math.Min(shaftRadius, 0.03937008f * dpi);
					graphics.DrawLine(new SkyDemonPen(ColorUtility.FromArgb(125, 255, 140, 0), shaftRadius), pointEmpt, pointFull);
					double angle = PolygonUtilities.GetAngleBetween(pointEmpt, pointFull);
					graphics.DrawPolygon(new[]
					{
						PolygonUtilities.GetCirclePoint(pointEmpt, shaftRadius * 1.5f, angle - 90),
						PolygonUtilities.GetCirclePoint(pointEmpt, shaftRadius * 1.5f, angle + 90),
						PolygonUtilities.GetCirclePoint(pointEmpt, shaftRadius * 1.5f, angle + 180)
					}, null, new SkyDemonPen(ColorUtility.Red, 1));
					SkyDemonBrush lineBrush = new SkyDemonSolidBrush(ColorUtility.Green);
					graphics.DrawPolygon(new[]
					{
						PolygonUtilities.GetCirclePoint(pointFull, shaftRadius * 1.5f, angle - 90),
						PolygonUtilities.GetCirclePoint(pointFull, shaftRadius * 1.5f, angle + 90),
						PolygonUtilities.GetCirclePoint(pointFull, shaftRadius * 1.5f, angle)
					}, lineBrush, null);
				}

				// The take-off cross is 5% of the shorter side, capped by DPI. Its thickness is a
				// fifth of the radius, but never under 2.
				float radius = Math.Min(bounds.Width, bounds.Height) * 0.05f;
				radius = Math.Min(radius, 0.05905512f * dpi);
				DrawCross(graphics, pointSitu, ColorUtility.Black, Math.Max(radius * 0.2f, 2), radius);
				// The label reads start when results.Takeoff is null and take-off otherwise,
				// followed by the formatted weight.
				string labelText = FlightLogPrinter.TrimColon(results.Takeoff == null ? Properties.LanguageStrings.LabelStart : Properties.LanguageStrings.LabelTakeoff);
				labelText += ": " + FormattingOptions.Default.FormatMass(situation.Total.Weight, true);

				RectangleF rs;

				// The avoid rectangle is 80% of the cross size, so labels are placed just beside
				// the cross.
				radius *= 0.8f;
				rs = new RectangleF(pointSitu.X - radius, pointSitu.Y - radius, radius * 2, radius * 2);
				Rectangle rs2 = RectangleRound(rs);
				labels.AddAvoidRectangle(rs2);
				labels.AddLabel(new MapRequestedLabel(labelText, new SkyDemonLabelStyle(System.Drawing.Color.Black, 0, 1), MapLabelAlignmentStrategy.CreatePoint(rs2)));
				// The second label repeats the x-axis quantity: moment divided by 1000 with no
				// decimals, or the arm to two decimals.
				labelText = makeMoment ? "Moment: " + (FormattingOptions.Default.ConvertMass(situation.Total.MomentLon) / 1000).ToString("f0") : "CoG: " + situation.Total.ArmLon.ToString("f2");
				labels.AddLabel(new MapRequestedLabel(labelText, new SkyDemonLabelStyle(System.Drawing.Color.Black, 0, 1), MapLabelAlignmentStrategy.CreatePoint(rs2)));

				if (pointLand != PointF.Empty)
				{
					radius = Math.Min(bounds.Width, bounds.Height) * 0.04f;
					radius = Math.Min(radius, 0.047244098f * dpi);
					// The landing cross is smaller (4%) and grey. Its thickness has no floor of 2.
					DrawCross(graphics, pointLand, ColorUtility.Gray, radius * 0.2f, radius);
					labelText = "Landing: " + FormattingOptions.Default.FormatMass(results.Landing.Total.Weight, true);

					radius *= 0.8f;
					rs = new RectangleF(pointLand.X - radius, pointLand.Y - radius, radius * 2, radius * 2);
					rs2 = RectangleRound(rs);
					labels.AddAvoidRectangle(rs2);
					labels.AddLabel(new MapRequestedLabel(labelText, new SkyDemonLabelStyle(System.Drawing.Color.Gray, 0, SkyDemonLabelStyle.SmallFontSize), MapLabelAlignmentStrategy.CreatePoint(rs2)));
					labelText = makeMoment ? "Moment: " + ((FormattingOptions.Default.ConvertMass(results.Landing.Total.MomentLon)) / 1000).ToString("f0") : "CoG: " + results.Landing.Total.ArmLon.ToString("f2");
					labels.AddLabel(new MapRequestedLabel(labelText, new SkyDemonLabelStyle(System.Drawing.Color.Gray, 0, SkyDemonLabelStyle.SmallFontSize), MapLabelAlignmentStrategy.CreatePoint(rs2)));
				}

				// Draw labels
				labels.Draw(graphics, Rectangle.Empty);

				#region Errors

				// Out of bounds shading
				if (!results.AllLongitudinalWithinLimits)
				{
					// If any longitudinal limit is breached, a translucent red wash is laid over
					// the whole plot area last, after the labels.
					SkyDemonBrush outOfBoundsColour = new SkyDemonSolidBrush(ColorUtility.FromArgb(50, ColorUtility.Red));
					graphics.DrawRectangle(bounds, outOfBoundsColour, null);
				}

				#endregion
			}
		}

		/// <summary>
		/// Maps one calculated entry with the same scales and offsets as the envelope points. In
		/// moment mode, it converts the entry's longitudinal moment and divides it by 1000, rather
		/// than multiplying arm by weight.
		/// </summary>
		static PointF TransformEntry(WeightBalanceCalculationEntry entry, Rectangle bounds, double minX, double xScale, double minY, double yScale, bool makeMoment)
		{
			float calcx = bounds.X
				// (momentXed in kg-m or lb-in)
				+ (float)(((makeMoment
					?
					FormattingOptions.Default.ConvertMass(entry.MomentLon) / 1000
					:
					entry.ArmLon) - minX) * xScale);
			float calcy = bounds.Bottom - (float)(
				  // Weight in user units (kg or lb)
				  (FormattingOptions.Default.ConvertMass(entry.Weight)
				  - minY) * yScale);
			return new PointF(calcx, calcy);
		}

		/// <summary>
		/// Tries 0 to 4 decimals and returns the first that reproduces the number within 0.0001.
		/// For example, 2.5 fails at 0 decimals (rounds to 3) and returns "2.5" at 1. The value
		/// 1.234567 returns "1.2346".
		/// </summary>
		public static string FormatNumberWithMinimumPrecision(double number)
		{
			for (int precision = 0; precision < 5; precision++)
			{
				int mult = (int)Math.Pow(10, precision);
				double rounded = Math.Round(number * mult) / mult;
				if (Math.Abs(number - rounded) < 0.0001)
				{
					return number.ToString("f" + precision.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentCulture);
				}
			}
			return number.ToString("f2");
		}

		/// <summary>
		/// Each of the four fields is rounded on its own with Math.Round, which uses banker's
		/// rounding by default, so 2.5 becomes 2.
		/// </summary>
		public static Rectangle RectangleRound(RectangleF r)
		{
			return new Rectangle(
				(int)Math.Round(r.X),
				(int)Math.Round(r.Y),
				(int)Math.Round(r.Width),
				(int)Math.Round(r.Height));
		}

		/// <summary>
		/// Draws an X from two diagonals spanning a square of side 2 * radius centred on the point.
		/// </summary>
		static void DrawCross(DrawingContext graphics, PointF point, Color color, float thickness, float radius)
		{
			SkyDemonPen pen = new SkyDemonPen(color, thickness);
			graphics.DrawLine(pen, new PointF(point.X - radius, point.Y - radius), new PointF(point.X + radius, point.Y + radius));
			graphics.DrawLine(pen, new PointF(point.X - radius, point.Y + radius), new PointF(point.X + radius, point.Y - radius));

		}

		/// <summary>
		/// Returns the first candidate step whose spacing in pixels (step * scale) reaches
		/// minimumPixels. For example, with scale 3 and a minimum of 40: 10 gives 30 pixels and 20
		/// gives 60, so the result is 20. If no candidate is large enough, it returns 100000.
		/// </summary>
		static double CalculateScaleStep(double scale, int minimumPixels)
		{
			foreach (double step in new[] { 0.1, 1, 2, 5, 10, 20, 25, 50, 100, 200, 250, 500, 1000, 2000, 5000, 10000, })
			{
				if (step * scale >= minimumPixels)
				{
					return step;
				}
			}
			return 100000;
		}
	}
}
