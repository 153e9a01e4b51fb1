/*
 * Places map labels and draws them so that they do not overlap each other or registered obstacles.
 * Callers add obstacle rectangles and labels, then call Draw. Draw sorts the labels by style layer
 * and insertion index. It tries each label with its alignment strategy, and with its alternative
 * text if that fails. Every successful placement adds its footprint (an axis-aligned rectangle or
 * a rotated quadrilateral) to the shared avoid lists, so each later label treats earlier ones as
 * obstacles and drawing order sets priority. Polygon, polyline and clipped-circle placements use
 * GetSuitableLongEdgesFromPoints to split outlines into long, gently turning runs. Text is then
 * fitted straight or along a curve on those runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping {

	/// <summary>
	/// The scratch lists sharedList and circlesList are cleared and refilled by each placement
	/// call, so placement calls on one instance must not interleave.
	/// </summary>
	internal class LabelContext {
		
		/// <summary>
		/// baseFontSize is handed to the FontCache built in Draw. The shared point list starts with
		/// room for 50 points.
		/// </summary>
		public LabelContext(float baseFontSize) {
			this.baseFontSize = baseFontSize;
			this.avoidRectangles = new List<Rectangle>();
			this.avoidQuadpolygons = new List<QuadPolygon>();
			this.labels = new List<MapRequestedLabel>();
			this.sharedList = new DynamicList<PointF>(50);
			this.circlesList = new DynamicList<MapRequestedLabel>();
		}
		
		public float BaseFontSize {
			get {
				return this.baseFontSize;
			}
		}

		/// <summary>
		/// Evaluated lazily on each enumeration. Only TryDrawLabel and DrawRectangleLabelUpOrDown
		/// call FinishLabel, so labels placed along curves, straight edges or under line segments
		/// never appear here. After Draw, the order follows the sorted list.
		/// </summary>
		public IEnumerable<MapRequestedLabel> FinishedLabels {
			get {
				foreach (MapRequestedLabel label in this.labels) {
					if (label.Alignment.Type == MapLabelAlignmentStrategyType.Finished) {
						yield return label;
					}
				}
			}
		}

		/// <summary>
		/// Obstacles must be added before Draw to affect placement. Rectangle labels placed by
		/// DrawRectangleLabelUpOrDown and TryDrawLabel are appended to this same list.
		/// </summary>
		public void AddAvoidRectangle(Rectangle bounds) {
			this.avoidRectangles.Add(bounds);
		}

		/// <summary>
		/// Matches circle labels whose centre lies within the scaled 1 mm tolerance on both axes.
		/// This includes the label being placed, because it still has the Circle type while it is
		/// drawn.
		/// </summary>
		private IEnumerable<MapRequestedLabel> GetCircleLabels(PointF centre) {
			float tolerance = ScaledRendering.MM(1f);
			foreach (MapRequestedLabel label in this.labels) {
				if (label.Alignment.Type == MapLabelAlignmentStrategyType.Circle
				    && Math.Abs(label.Alignment.AlignmentCentre.X - centre.X) < tolerance
				    && Math.Abs(label.Alignment.AlignmentCentre.Y - centre.Y) < tolerance) {
					yield return label;
				}

			}
		}

		/// <summary>
		/// Index records insertion order and is the tie-breaker in CompareLabels, so labels on the
		/// same layer keep the order in which they were added.
		/// </summary>
		public void AddLabel(MapRequestedLabel label) {
			label.Index = labels.Count;
			this.labels.Add(label);
		}

		/// <summary>
		/// Lower layers sort first, so they are placed first and claim space before higher layers.
		/// </summary>
		private int CompareLabels(MapRequestedLabel label1, MapRequestedLabel label2) {
			int compare = label1.Style.Layer.CompareTo(label2.Style.Layer);
			if (compare != 0) {
				return compare;
			}
			return label1.Index.CompareTo(label2.Index);
		}

		/// <summary>
		/// Sorts the label list in place, then places labels one by one. The alternative text is
		/// tried only when the main text could not be placed, which includes empty main text. One
		/// font cache and one character-size cache serve the whole pass.
		/// </summary>
		public void Draw(DrawingContext context, Rectangle clipBounds) {
			this.labels.Sort(this.CompareLabels);
			using (FontCache cache = new FontCache(this.baseFontSize)) {
				GeographyRendering.FontCharSizeCacheManager fontCharSizeCacheManager = new GeographyRendering.FontCharSizeCacheManager(context);
				foreach (MapRequestedLabel label in this.labels) {
					// Fonts are shared per combination of size multiplier, bold and italic, scaled
					// from baseFontSize.
					Font font = cache.GetOrCreateFont(label.Style.FontSizeMultiplier, label.Style.Bold, label.Style.Italic);
					try {
						if (!this.DrawLabelWithAlignmentAndText(context, clipBounds, font, fontCharSizeCacheManager, label, label.Alignment, label.Text)) {
							if (label.AlternativeText != null) {
								this.DrawLabelWithAlignmentAndText(context, clipBounds, font, fontCharSizeCacheManager, label, label.Alignment, label.AlternativeText);
							}
						}
					} catch (ExternalException) {
						//most likely a GDI+ whoopsie
					} catch (Exception e) {
						// Non-empty text is wrapped with the alignment type and text for context.
						// Empty text rethrows the original exception unchanged.
						if (label.Text.Length >= 1) {
							throw new Exception("Rendering label with alignment " + label.Alignment.Type.ToString() + " and text " + label.Text, e);
						} else {
							throw;
						}
					}
				}
				cache.Dispose();
			}
		}

		/// <summary>
		/// Measures the text, then dispatches to the placement method for the alignment type.
		/// Returns whether the text was placed. A newline anywhere makes the text multiline.
		/// </summary>
		private bool DrawLabelWithAlignmentAndText(DrawingContext context, Rectangle clipBounds, Font font, GeographyRendering.FontCharSizeCacheManager cache, MapRequestedLabel label, MapLabelAlignmentStrategy alignment, string text) {
			if (text.Length == 0) {
				return false;
			}
			bool singleLine = true;
			if (text.IndexOf('\n') != -1) {
				//Multiline
				singleLine = false;
			}

			Size textSize;
			// Wrapping width: a circle with a positive radius wraps at its diameter.
			// RectangleVRAirspace wraps at the bounds width minus padding and AlignmentCentre.Y on
			// each side. Example: width 200, padding 5, centre Y 10 gives 200 - 10 - 20 = 170.
			int maxWidth = int.MaxValue;
			if (alignment.Type == MapLabelAlignmentStrategyType.Circle && alignment.AlignmentRadius > 0) {
				maxWidth = alignment.AlignmentRadius * 2;
			} else if (alignment.Type == MapLabelAlignmentStrategyType.RectangleVRAirspace) {
				maxWidth = alignment.AlignmentBounds.Width - alignment.AlignmentPadding * 2 - alignment.AlignmentCentre.Y * 2;
			}

			// Unwrapped single-line text uses the per-character size cache. Multiline or
			// width-limited text is measured by the drawing context.
			if (maxWidth == int.MaxValue) {
				if (singleLine) {
					textSize = cache.GetStringSize(font, text);
				} else {
					textSize = context.MeasureText(text, font);
				}
			} else {
				textSize = context.MeasureText(text, font, new Size(maxWidth, int.MaxValue));
			}
			// Adds back the two AlignmentCentre.Y margins. In the example above, a 170-wide
			// measurement becomes 190, which DrawRectangleLabelUpOrDown then checks against the
			// padded bounds.
			if (alignment.Type == MapLabelAlignmentStrategyType.RectangleVRAirspace) {
				textSize.Width += alignment.AlignmentCentre.Y * 2;
			}
			bool rendered;
			// PolygonEdge and Polyline accept only single-line text and throw for multiline, which
			// Draw wraps with context. UnderLineSegment uses the first two polygon points.
			// Rectangle types read the horizontal alignment from AlignmentCentre.X.
			switch (alignment.Type) {
				case MapLabelAlignmentStrategyType.Point:
					rendered = this.DrawLabelAroundRectangle(context, label, font, singleLine, text, textSize, alignment.AlignmentBounds, clipBounds);
					break;
				case MapLabelAlignmentStrategyType.PolygonEdge:
					if (singleLine == false)
						throw new InvalidOperationException();
					rendered = this.DrawLabelAroundPolygon(context, label, font, cache, text, textSize, alignment.AlignmentPolygon, clipBounds, alignment.AlignmentPadding);
					break;
				case MapLabelAlignmentStrategyType.Polyline:
					if (singleLine == false)
						throw new InvalidOperationException();
					rendered = this.DrawLabelsOnPolyline(context, label, font, cache, text, textSize, alignment.AlignmentPolygon, alignment.Tag as MapRequestedLabel, clipBounds);
					break;
				case MapLabelAlignmentStrategyType.UnderLineSegment:
					rendered = this.DrawLabelUnderLine(context, label, font, cache, text, textSize, alignment.AlignmentPolygon[0], alignment.AlignmentPolygon[1]);
					break;
				case MapLabelAlignmentStrategyType.Circle:
					rendered = this.DrawLabelInCircle(context, label, font, cache, singleLine, text, textSize, alignment.AlignmentCentre, alignment.AlignmentRadius, alignment.AlignmentPadding, alignment.skipCenter, clipBounds);
					break;
				case MapLabelAlignmentStrategyType.RectangleDown:
				case MapLabelAlignmentStrategyType.RectangleUp:
				case MapLabelAlignmentStrategyType.RectangleVRAirspace:
					rendered = this.DrawRectangleLabelUpOrDown(context, label, font, text, singleLine, textSize, alignment.AlignmentBounds, alignment.AlignmentPadding, (TextHAlign) alignment.AlignmentCentre.X, alignment.Type);
					break;
				default:
					throw new NotSupportedException();
			}
			return rendered;
		}

		/// <summary>
		/// normalTextSize is the unwrapped measurement, used wherever the text follows the circle
		/// edge as one line.
		/// </summary>
		private bool DrawLabelInCircle(DrawingContext context, MapRequestedLabel label, Font font, GeographyRendering.FontCharSizeCacheManager cache, bool singleLine, string text, Size textSize, Point centre, int radius, int edgePadding, bool skipCentre, Rectangle clipBounds) {
			Size normalTextSize = cache.GetStringSize(font, text);
			// The clipped fallback applies only when clip bounds are set and the circle crosses at
			// least one of their sides.
			if (!clipBounds.IsEmpty) {
				if (centre.X + radius > clipBounds.Right || centre.Y + radius > clipBounds.Bottom || centre.X - radius < clipBounds.X || centre.Y - radius < clipBounds.Y) {
					//Will go off side, label around a polygon instead
					int actualRadius = edgePadding + (int)(textSize.Height * 0.4f);
					// Gives up when the inset label ring would be smaller than minCircleRadius.
					// Example: padding 4 and text height 20 give 4 + 8 = 12, so the radius must be
					// at least minCircleRadius + 12.
					if ((radius - actualRadius) < minCircleRadius) {
						return false;
					}
					// One vertex per text height of circumference, clamped to 3..250. Example:
					// radius 100, height 20 gives 2π·100/20 ≈ 31.4, so 32 vertices. Because the
					// ratio runs from 0 to 1, the last point repeats the first, closing the ring
					// at 180 degrees.
					int resolution = textSize.Height;
					PointF[] polygon = new PointF[Math.Min(Math.Max((int)Math.Ceiling((float)(Math.PI * 2) * radius / resolution), 3), 250)];

					for (int i = 0; i < polygon.Length; i++) {
						float ratio = (float)i / (float)(polygon.Length - 1);
						polygon[i] = PolygonUtilities.GetCirclePoint(centre, radius, 180f + 360f * ratio);
					}
					return this.DrawLabelAroundPolygon(context, label, font, cache, text, normalTextSize, polygon, clipBounds, edgePadding);
				}
			}

			// Collects every concentric circle label, including this one.
			circlesList.Clear();
			foreach (MapRequestedLabel checkLabel in this.GetCircleLabels(label.Alignment.AlignmentCentre)) {
				circlesList.Add(checkLabel);
			}

			// A count of 1 means no other concentric rings. In that case the centre is tried
			// first, unless skipCentre is set, and the ring edge is the fallback. With other rings
			// present, the centre is never tried.
			if (circlesList.Count == 1) {
				// Always false, so DrawLabelInCircleMiddle draws through the multiline path of
				// DrawLabel.
				bool middlePointStuffThatIDoNotUnderstandThePurposeOf = false;

				bool rendered;
				if (!skipCentre) {
					rendered = this.DrawLabelInCircleMiddle(context, label, font, middlePointStuffThatIDoNotUnderstandThePurposeOf, text, textSize, centre, radius);
				} else {
					rendered = false;
				}

				if (!rendered) {
					rendered = this.DrawLabelAroundCircleEdge(context, label, font, circlesList.AsSpan(), cache, singleLine, text, normalTextSize, centre, radius, edgePadding);
				}
				return rendered;
			} else {
				return this.DrawLabelAroundCircleEdge(context, label, font, circlesList.AsSpan(), cache, singleLine, text, normalTextSize, centre, radius, edgePadding);
			}
		}

		/// <summary>
		/// True when some concentric circle label has a radius below this one by at most one text
		/// height. The label itself has an equal radius and is excluded by the strict comparison.
		/// Example: radius 100 and height 20 match a radius of 85 but not 79.
		/// </summary>
		private bool FindCircularLabelWithCentreAndSlightlySmallerRadius(ReadOnlySpan<MapRequestedLabel> circleLabels, int radius, int textHeight, float centreTolerance) {
			foreach (var labelUncast in circleLabels) {
				MapLabelAlignmentStrategy alignment = labelUncast.Alignment;
				if (alignment.Type == MapLabelAlignmentStrategyType.Circle && alignment.AlignmentRadius < radius && alignment.AlignmentRadius >= radius - textHeight) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Mirror of the smaller-radius search: matches radii above this one by at most one text
		/// height, such as 115 for radius 100 and height 20.
		/// </summary>
		private bool FindCircularLabelWithCentreAndSlightlyLargerRadius(ReadOnlySpan<MapRequestedLabel> circleLabels, int radius, int textHeight, float centreTolerance) {
			foreach (var labelUncast in circleLabels) {
				MapLabelAlignmentStrategy alignment = labelUncast.Alignment;
				if (alignment.Type == MapLabelAlignmentStrategyType.Circle && alignment.AlignmentRadius > radius && alignment.AlignmentRadius <= radius + textHeight) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Chooses a ring radius one gap inside or outside the circle, then lays the text along an
		/// arc of that ring. Example: padding 4 and height 20 give a gap of 4 + 8 = 12.
		/// </summary>
		private bool DrawLabelAroundCircleEdge(DrawingContext context, MapRequestedLabel label, Font font, ReadOnlySpan<MapRequestedLabel> circleLabels, GeographyRendering.FontCharSizeCacheManager cache, bool singleLine, string text, Size textSize, Point centre, int circleRadius, int padding) {
			int gap = padding + (int)(textSize.Height * 0.4f);
			float labelRadius;
			//Checks if another label has a matching centre and a radius slightly smaller
			if (this.FindCircularLabelWithCentreAndSlightlySmallerRadius(circleLabels, circleRadius, textSize.Height, ScaledRendering.MM(1f))) {
				//if it is, will position outside circle
				labelRadius = circleRadius + gap;
			} else {
				if (this.FindCircularLabelWithCentreAndSlightlyLargerRadius(circleLabels, circleRadius, textSize.Height, ScaledRendering.MM(1f))) {
					//if not, but it has a matching centre and slightly larger radius then position inside
					labelRadius = circleRadius - gap;
				} else {
					//Wasn't any of the aucillary mongrol circles (edges of other types of airspace etc). Go with your gut
					if (circleRadius - gap < minCircleRadius) {
						labelRadius = circleRadius + gap;
					} else {
						labelRadius = circleRadius - gap;
					}
				}
			}
			// Only reachable when the outward ring is chosen for a neighbour, or when both choices
			// are small. This rejects rings too tight for legible text.
			if (labelRadius < minCircleRadius) {
				return false;
			}
			// Rejects text longer than half the ring, since bending it further around the circle
			// would make it hard to read.
			float circumference = (labelRadius * (float)Math.PI * 2f);
			if (textSize.Width > circumference / 2f) {
				return false;
			}

			// The arc covers the whole ring plus the text width, centred on 180 degrees, so its
			// middle falls at 360 degrees and the ends overlap. Example: circumference 600 and
			// text 100 give an arc of 700, that is 420 degrees, from 150 to 570 degrees.
			float arcSize = circumference + textSize.Width;
			float arcDegrees = (arcSize / circumference) * 360f;
			float startDegrees = 180f - ((arcDegrees - 360f) / 2f);
			int resolution = textSize.Height;
			// Vertex spacing is about one text height, clamped to 3..250 points. Points are then
			// resampled in TryDrawLabelAlongCurve.
			PointF[] polygon = new PointF[Math.Min(Math.Max((int)Math.Ceiling(arcSize / resolution), 3), 250)];
			for (int i = 0; i < polygon.Length; i++) {
				float ratio = (float)i / (float)(polygon.Length - 1);
				polygon[i] = PolygonUtilities.GetCirclePoint(centre, labelRadius, startDegrees + arcDegrees * ratio);
			}
			// The start and finish angle differences stay 0, so TryDrawLabelAlongCurve trims
			// neither end of the arc.
			LongPolygonEdge edge = new LongPolygonEdge {
				Vertices = polygon,
				Length = arcSize
			};
			return this.TryDrawLabelAlongCurve(context, label, text, font, cache, textSize, edge);
		}

		/// <summary>
		/// Fits only if the circle's diameter is at least both text dimensions. Placement goes
		/// through TryDrawLabel, so the label is recorded as Finished and its rectangle joins the
		/// avoid list.
		/// </summary>
		private bool DrawLabelInCircleMiddle(DrawingContext context, MapRequestedLabel label, Font font, bool singleLine, string text, Size textSize, Point centre, int radius) {
			if (radius * 2 >= textSize.Width && radius * 2 >= textSize.Height) {
				return this.TryDrawLabel(context, label, text, font, TextHAlign.Center, new Rectangle(centre.X - textSize.Width / 2, centre.Y - textSize.Height / 2, textSize.Width, textSize.Height), singleLine, textSize);
			}
			return false;
		}
		
		/// <summary>
		/// Places a rectangle label and slides it away from obstacles instead of trying fixed
		/// positions. VR airspace text sits in a top corner inside the bounds. Down text is centred
		/// just below the bounds. Up text is centred just above them.
		/// </summary>
		protected bool DrawRectangleLabelUpOrDown(DrawingContext context, MapRequestedLabel label, Font font, string text, bool singleLine, Size textSize, Rectangle alignBounds, int padding, TextHAlign hAlign, MapLabelAlignmentStrategyType type) {
			bool goDown = type == MapLabelAlignmentStrategyType.RectangleDown || type == MapLabelAlignmentStrategyType.RectangleVRAirspace;

			Rectangle bounds;
			if (type == MapLabelAlignmentStrategyType.RectangleVRAirspace) {
				// VR airspace text must fit inside the padded bounds in both dimensions.
				if (alignBounds.Width - padding * 2 < textSize.Width || alignBounds.Height - padding * 2 < textSize.Height) {
					return false;
				}
				if (hAlign == TextHAlign.Left) {
					bounds = new Rectangle(alignBounds.X + padding, alignBounds.Top + padding, textSize.Width, textSize.Height);
				} else if (hAlign == TextHAlign.Right) {
					bounds = new Rectangle(alignBounds.Right - textSize.Width - padding, alignBounds.Top + padding, textSize.Width, textSize.Height);
				} else {
					throw new NotSupportedException();
				}
				// Forces the boxed path of DrawLabel so the text wraps within bounds, consistent
				// with the wrapped width measured earlier.
				singleLine = false;
			} else if (type == MapLabelAlignmentStrategyType.RectangleDown) {
				bounds = new Rectangle(alignBounds.X + alignBounds.Width / 2 - textSize.Width / 2, alignBounds.Bottom, textSize.Width, textSize.Height);
			} else {
				bounds = new Rectangle(alignBounds.X + alignBounds.Width / 2 - textSize.Width / 2, alignBounds.Y - textSize.Height, textSize.Width, textSize.Height);
			}
			Rectangle original = bounds;

			bool collision;
			// Each collision moves the box past that obstacle. Moving can create a new overlap, so
			// passes repeat until one pass finds no collision. Down gives up after moving more
			// than two text heights, as does Up in its direction. Example: original Y 100 and
			// height 20 fail Down once Y exceeds 140. VR fails once the text would pass the bottom
			// of the bounds.
			do {
				collision = false;
				foreach (Rectangle avoid in avoidRectangles) {
					if (bounds.IntersectsWith(avoid)) {
						collision = true;
						if (goDown) {
							bounds.Y = Math.Max(bounds.Y, avoid.Bottom);
							if (type == MapLabelAlignmentStrategyType.RectangleDown && bounds.Y > original.Y + bounds.Height * 2) {
								return false;
							}
							if (type == MapLabelAlignmentStrategyType.RectangleVRAirspace && bounds.Y > alignBounds.Bottom - textSize.Height) {
								return false;
							}
						} else {
							bounds.Y = Math.Min(bounds.Y, avoid.Y - bounds.Height);
							if (bounds.Y < original.Y - bounds.Height * 2) {
								return false;
							}
						}
					}
				}
			} while (collision);
			// Added directly rather than through TryOccupyRectangle, because the loop above has
			// already cleared the rectangle against avoidRectangles.
			this.avoidRectangles.Add(bounds);

			// The filled box is drawn only when the back colour has nonzero alpha, with a
			// ForeColor border. Text is drawn centred, while FinishLabel stores the requested
			// hAlign.
			if (label.Style.BackColor.A != 0) {
				context.DrawRectangle(bounds, new SkyDemonSolidBrush(label.Style.BackColor), new SkyDemonPen(label.Style.ForeColor));
			}

			DrawLabel(context, text, font, label.Style.ForeColor, TextHAlign.Center, bounds, singleLine, textSize, label.Style.OutlineColor, false);

			this.FinishLabel(label, text, bounds, hAlign, textSize, singleLine);

			return true;

		}

		/// <summary>
		/// Places text along a segment, centred on its midpoint. Text may be up to 25% longer than
		/// the segment. Example: a segment of 80 accepts widths up to 100.
		/// </summary>
		private bool DrawLabelUnderLine(DrawingContext context, MapRequestedLabel label, Font font, GeographyRendering.FontCharSizeCacheManager cache, string text, Size textSize, PointF point1, PointF point2) {

			float distance = PolygonUtilities.CalculateDistance(point1, point2);
			if (textSize.Width > distance * 1.25) {
				return false;
			}
			float angle = PolygonUtilities.GetAngleBetween(point1, point2);
			PointF centre = PolygonUtilities.GetCirclePoint(point1, distance / 2f, angle);
			// The collision quad is centred on the midpoint and uses 90% of the text height,
			// matching the trimming used in the curve paths.
			Span<Point> buffer = stackalloc Point[4];
			CreateRotatedPolygon(
				buffer,
				centre,
				textSize.Width,
				(int)(textSize.Height * 0.9),
				angle
			);
			
			if (!this.TryOccupyQuadpolygon(buffer)) {
				return false;
			}

			// Rotated a quarter turn from the segment bearing and anchored at its top edge, so the
			// text hangs to one side of the line. This path does not call FinishLabel.
			IndependentText.DrawRotatedLabel(context, font, text, centre, angle + 90, TextVAlign.Top, label.Style.ForeColor, true);

			return true;

		}

		/// <summary>
		/// Clipping first keeps placement in the visible part. Fewer than two remaining points
		/// means nothing is visible. Runs are found as an open line with no offset (buffer 0) and a
		/// 20 degree corner threshold. They are tried in discovery order, not sorted by
		/// suitability.
		/// </summary>
		private bool DrawLabelsOnPolyline(DrawingContext context, MapRequestedLabel label, Font font, GeographyRendering.FontCharSizeCacheManager cache, string text, Size textSize, PointF[] polyline, MapRequestedLabel buddyLabel, Rectangle clipBounds) {
			if (!clipBounds.IsEmpty) {
				polyline = PolygonUtilities.ClipPolylineToRectangle(polyline, clipBounds);
				if (polyline.Length < 2) {
					return false;
				}
			}

			List<LongPolygonEdge> allEdges = new List<LongPolygonEdge>(this.GetSuitableLongEdgesFromPoints(polyline, clipBounds, textSize, 0, false, 20));
			foreach (LongPolygonEdge edge in allEdges) {
				if (edge.Straight) {
					if (this.TryDrawLabelAlongStraightLine(context, label, text, font, textSize, edge)) {
						return true;
					}
				} else if (TryDrawLabelAlongCurve(context, label, text, font, cache, textSize, edge)) {
					return true;
				}
			}
			
			return false;

		}

		/// <summary>
		/// Builds a rotated rectangle of width × height centred on origin, with the width along
		/// angle. mid and end are the two ends of the centre line. The offset vector is half the
		/// height, perpendicular. The corners are written in order around the shape. Integer
		/// halving means a width of 101 extends 50 each way.
		/// </summary>
		private void CreateRotatedPolygon(Span<Point> buffer, PointF origin, int width, int height, float angle) {
			Point mid = PolygonUtilities.GetCirclePoint(origin, width / 2, angle + 180).Round();
			Point end = PolygonUtilities.GetCirclePoint(origin, width / 2, angle).Round();
			Point top = PolygonUtilities.GetCirclePoint(mid, height / 2, angle - 90).Round();
			int xOffset = mid.X - top.X;
			int yOffset = mid.Y - top.Y;
			buffer[0] = top;
			buffer[1] = new Point(end.X - xOffset, end.Y - yOffset);
			buffer[2] = new Point(end.X + xOffset, end.Y + yOffset);
			buffer[3] = new Point(mid.X + xOffset, mid.Y + yOffset);
		}

		/// <summary>
		/// Computes, for each segment of the run, a quad covering that segment at textHeight
		/// thickness, plus whether it collides. Results are cached per segment index. An empty
		/// cached bounds rectangle marks a segment not yet computed, so overlapping runs reuse
		/// results. Returns true only if no segment in the run collides. Every segment is still
		/// computed after the first collision.
		/// </summary>
		private bool EnsureOccupiedData(ReadOnlySpan<PointF> line, Point[] quadpolyBuffer, Rectangle[] cliprectBuffer, BitArray occupiedBuffer, int startIndex, int length, int textHeight) {
			bool hasRun = true;
			for (int i = startIndex; i < startIndex + length - 1; i++) {
				if (cliprectBuffer[i].IsEmpty) {
					float distance = PolygonUtilities.CalculateDistance(line[i], line[i + 1]);
					float angle = PolygonUtilities.GetAngleBetween(line[i], line[i + 1]);
					Point start = line[i].Round();
					Point end = line[i + 1].Round();
					Point top = PolygonUtilities.GetCirclePoint(start, textHeight / 2, angle - 90).Round();
					int xOffset = start.X - top.X;
					int yOffset = start.Y - top.Y;
					// Each segment owns four consecutive slots in quadpolyBuffer, at index i·4.
					int startOffset = i * 4;
					quadpolyBuffer[startOffset] = top;
					quadpolyBuffer[startOffset + 1] = new Point(end.X - xOffset, end.Y - yOffset);
					quadpolyBuffer[startOffset + 2] = new Point(end.X + xOffset, end.Y + yOffset);
					quadpolyBuffer[startOffset + 3] = new Point(start.X + xOffset, start.Y + yOffset);
					occupiedBuffer[i] = this.DoesQuadPolygonIntersectWithAnything(quadpolyBuffer.AsSpan(startOffset, 4), out cliprectBuffer[i]);
				}
				if (occupiedBuffer[i]) {
					hasRun = false;
				}
			}
			return hasRun;
		}

		/// <summary>
		/// Commits a collision-free run by adding one quad per segment to avoidQuadpolygons. Each
		/// quad is copied out, because the pooled buffer is returned and reused afterwards.
		/// </summary>
		private bool TryOccupySegmentRun(ReadOnlySpan<PointF> line, Point[] quadpolyBuffer, Rectangle[] cliprectBuffer, BitArray occupiedBuffer, int startIndex, int length, int textHeight) {
			if (!EnsureOccupiedData(line, quadpolyBuffer, cliprectBuffer, occupiedBuffer, startIndex, length, textHeight)) {
				return false;
			}
			for (int i = startIndex; i < startIndex + length - 1; i++) {
				Point[] polygon = new Point[4];
				Array.Copy(quadpolyBuffer, i * 4, polygon, 0, 4);
				avoidQuadpolygons.Add(new QuadPolygon(polygon, cliprectBuffer[i]));
			}
			return true;
		}

		/// <summary>
		/// Yields candidate start indices from the centre outward, alternating below and above.
		/// Example: lineLength 10 and sublineLength 4 give middle 3, then 3, 2, 4, 1, 5, 0, 6. The
		/// final case covers a line exactly one point longer than the run, such as 5 and 4, which
		/// otherwise yields only 0.
		/// </summary>
		private IEnumerable<int> GetOffsetsInSegmentRun(int lineLength, int sublineLength) {
			int middlePoint = (int)((float)lineLength / 2 - (float)sublineLength / 2);
			for (int i = middlePoint; i >= 0; i--) {
				yield return i;
				if (i != middlePoint) {
					yield return middlePoint +(middlePoint - i);
				}
			}
			if (middlePoint == 0 && lineLength == sublineLength + 1) {
				yield return 1;
			}
		}

		/// <summary>
		/// Fits text along a curved run. The run is resampled at spacing equal to 90% of the text
		/// height. The search looks for a collision-free window of consecutive samples, trying
		/// windows from the middle outward.
		/// </summary>
		private bool TryDrawLabelAlongCurve(DrawingContext context, MapRequestedLabel label, string text, Font font, GeographyRendering.FontCharSizeCacheManager cache, Size textSize, LongPolygonEdge edge) {
			textSize.Height = (int)(textSize.Height * 0.9);
			int resolution = textSize.Height;
			
			sharedList.Clear();
			PolygonUtilities.GetPointsOnLine(edge.Vertices, resolution, 0f, delegate (PolygonUtilities.LinePoint point) {
				sharedList.Add(point.Location);
			});
			// Resampling may stop short of the final vertex. Appending it keeps the full run
			// length available.
			if (sharedList[sharedList.Count - 1] != edge.Vertices[edge.Vertices.Length -1]) {
				sharedList.Add(edge.Vertices[edge.Vertices.Length - 1]);
			}
			// Drops the first or last sample when the run turns more than 100 degrees at that end,
			// keeping text off a sharp corner. Example: with 12 samples and both ends sharp, the
			// slice is indices 1..10.
			int startI = Math.Abs(edge.StartAngleDifference) > 100f ? 1 : 0;
			int endI = Math.Abs(edge.FinishAngleDifference) > 100f ? sharedList.Count - 2 : sharedList.Count - 1;
			Span<PointF> line = sharedList.AsSpan().Slice(startI, endI - startI + 1);
			if (line.Length < 2) {
				//Occasional error here with passedLine having length <2, even though it had sufficient clearance
				if (Debugger.IsAttached) {
					throw new InvalidOperationException();
				}
				return false;
			}

			// Rented arrays can be longer than requested and hold stale data. Clearing the used
			// rectangles matters because an empty rectangle is the not-yet-computed marker in
			// EnsureOccupiedData.
			Point[] quadpolyBuffer = System.Buffers.ArrayPool<Point>.Shared.Rent((line.Length - 1) * 4);
			Rectangle[] cliprectBuffer = System.Buffers.ArrayPool<Rectangle>.Shared.Rent(line.Length - 1);
			Array.Clear(cliprectBuffer, 0, line.Length - 1);
			BitArray occupiedBuffer = new BitArray(line.Length - 1);

			// Number of samples needed to span the text, plus one. Example: width 95 and
			// resolution 18 give ceil(5.28) + 1 = 7 points, capped at the line length.
			int minSublineQuadpolyLength = Math.Min((int)Math.Ceiling((float)textSize.Width / (float)resolution) + 1, line.Length);
			bool rendered = false;
			foreach (int offset in GetOffsetsInSegmentRun(line.Length, minSublineQuadpolyLength)) {
				if (TryOccupySegmentRun(line, quadpolyBuffer, cliprectBuffer, occupiedBuffer, offset, minSublineQuadpolyLength, textSize.Height)) {
					Span<PointF> subline = line.Slice(offset, minSublineQuadpolyLength);
					// Background and text share the same subline. DrawCurvedBackground restores
					// the points it adjusts before the text is drawn along them.
					if (label.Style.BackColor.IsEmpty == false) {
						DrawCurvedBackground(context, subline, textSize, label.Style.BackColor);
					}
					GeographyRendering.DrawTextAlongLine(context, text, font, cache, subline, label.Style.ForeColor, false);
					rendered = true;
					break;
				}
			}
			System.Buffers.ArrayPool<Point>.Shared.Return(quadpolyBuffer, false);
			System.Buffers.ArrayPool<Rectangle>.Shared.Return(cliprectBuffer, false);
			return rendered;
		}

		/// <summary>
		/// Paints a label background as one thick line with round ends. The pen width comes from
		/// the measured text height. The line is trimmed so it covers about the text width minus
		/// half a height before the caps are added. Example: width 100 and height 20 target 90, so
		/// a subline of 110 loses 10 at each end.
		/// </summary>
		private void DrawCurvedBackground(DrawingContext context, Span<PointF> subline, SizeF textSize, Color color) {
			SkyDemonPen pen = context.ConfigureSharedPen(color, FontSizing.GetActualCharacterHeightFromMeasuredTextHeight(textSize.Height));
			pen.RoundEnds = true;
			float sublengthInset = textSize.Width - (textSize.Height * 0.5f);
			float totalLength = PolygonUtilities.MeasureLine(subline);
			if (totalLength > sublengthInset) {
				float inset = (totalLength - sublengthInset);
				PointF originalStartPoint = subline[0];
				PointF originalEndPoint = subline[subline.Length - 1];
				// No end is trimmed by more than its own segment, so the end point never passes
				// the neighbouring vertex.
				float distance = Math.Min(inset / 2f, PolygonUtilities.CalculateDistance(subline[0], subline[1]));
				subline[0] = PolygonUtilities.GetCirclePoint(subline[0], distance, PolygonUtilities.GetAngleBetween(subline[0], subline[1]));
				distance = Math.Min(inset / 2f, PolygonUtilities.CalculateDistance(subline[subline.Length - 1], subline[subline.Length - 2]));
				subline[subline.Length - 1] = PolygonUtilities.GetCirclePoint(subline[subline.Length - 1], distance, PolygonUtilities.GetAngleBetween(subline[subline.Length - 1], subline[subline.Length - 2]));
				context.DrawLines(pen, subline);
				// The span may be a slice of sharedList that the caller reads afterwards, so both
				// end points are put back.
				subline[0] = originalStartPoint;
				subline[subline.Length - 1] = originalEndPoint;
			} else {
				context.DrawLines(pen, subline);
			}
		}

		/// <summary>
		/// Uses only the first and last vertices of a straight run. Each end where the run turns
		/// more than 100 degrees is pulled in by one text height. The remaining length must hold
		/// the text width.
		/// </summary>
		private bool TryDrawLabelAlongStraightLine(DrawingContext context, MapRequestedLabel label, string text, Font font, Size textSize, LongPolygonEdge edge) {
			textSize.Height = (int)(textSize.Height * 0.9);
			PointF start = edge.Vertices[0];
			PointF end = edge.Vertices[edge.Vertices.Length - 1];
			float angle = PolygonUtilities.GetAngleBetween(start, end);
			float length = edge.Length;

			if (Math.Abs(edge.StartAngleDifference) > 100f) {
				start = PolygonUtilities.GetCirclePoint(start, textSize.Height, angle);
				length -= textSize.Height;
			}
			if (Math.Abs(edge.FinishAngleDifference) > 100f) {
				end = PolygonUtilities.GetCirclePoint(end, textSize.Height, angle + 180f);
				length -= textSize.Height;
			}
			if (length < textSize.Width) {
				return false;
			}
			int resolution = textSize.Height;

			// Builds the rotated collision quad once around (0,0), using the same construction as
			// CreateRotatedPolygon. Each candidate position then only translates it.
			Point subRectMid = PolygonUtilities.GetCirclePoint(new PointF(0, 0), textSize.Width / 2, angle + 180).Round();
			Point subRectEnd = PolygonUtilities.GetCirclePoint(new PointF(0, 0), textSize.Width / 2, angle).Round();
			Point subRectTop = PolygonUtilities.GetCirclePoint(subRectMid, textSize.Height / 2, angle - 90).Round();
			int xOffset = subRectMid.X - subRectTop.X;
			int yOffset = subRectMid.Y - subRectTop.Y;

			Span<Point> normalSubRect = stackalloc Point[4];
			normalSubRect[0] = subRectTop;
			normalSubRect[1] = new Point(subRectEnd.X - xOffset, subRectEnd.Y - yOffset);
			normalSubRect[2] = new Point(subRectEnd.X + xOffset, subRectEnd.Y + yOffset);
			normalSubRect[3] = new Point(subRectMid.X + xOffset, subRectMid.Y + yOffset);

			Span<Point> subRect = stackalloc Point[4];

			// linePos is the distance from start to the text's start. Adding half the width gives
			// the text centre used to translate the quad and to anchor the rotated text.
			foreach (float linePos in GetSublinePositionsInLine(length, textSize.Width, resolution)) {
				Point linePoint = PolygonUtilities.GetCirclePoint(start, linePos + (textSize.Width / 2), angle).Round();

				subRect[0] = new Point(linePoint.X + normalSubRect[0].X, linePoint.Y + normalSubRect[0].Y);
				subRect[1] = new Point(linePoint.X + normalSubRect[1].X, linePoint.Y + normalSubRect[1].Y);
				subRect[2] = new Point(linePoint.X + normalSubRect[2].X, linePoint.Y + normalSubRect[2].Y);
				subRect[3] = new Point(linePoint.X + normalSubRect[3].X, linePoint.Y + normalSubRect[3].Y);

				if (this.TryOccupyQuadpolygon(subRect)) {
					if (label.Style.BackColor.IsEmpty == false) {
						Span<PointF> subLine = stackalloc PointF[2];
						subLine[0] = PolygonUtilities.GetCirclePoint(linePoint, textSize.Width / 2, angle);
						subLine[1] = PolygonUtilities.GetCirclePoint(linePoint, textSize.Width / 2, angle + 180);
						DrawCurvedBackground(context, subLine, textSize, label.Style.BackColor);
					}
					// Middle-aligned, so the text is centred on the line. This path does not call
					// FinishLabel.
					IndependentText.DrawRotatedLabel(context, font, text, linePoint, angle + 90, TextVAlign.Middle, label.Style.ForeColor, true);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Yields text start offsets from the centre outward, stepping by spacing, since i-- plus i
		/// -= spacing - 1 moves by spacing. Both extreme ends are tried last. Example: length 100,
		/// subline 40, spacing 18 yields 30, 12, 48, 0, 60.
		/// </summary>
		private IEnumerable<float> GetSublinePositionsInLine(float lineLength, float sublineLength, float spacing) {
			float middlePoint = (float) lineLength / 2 - (float)sublineLength / 2;
			for (float i = middlePoint; i >= 0; i--) {
				yield return i;
				if (i != middlePoint) {
					yield return middlePoint + (middlePoint - i);
				}
				i -= spacing - 1;
			}
			yield return 0f;
			yield return lineLength - sublineLength;
		}

		/// <summary>
		/// Clips the polygon and rejects one that collapses to a point. Edges are offset by padding
		/// plus half the text height, so text sits beside the outline rather than on it. Edges use
		/// a 15 degree corner threshold and are tried in descending Suitability order.
		/// </summary>
		private bool DrawLabelAroundPolygon(DrawingContext context, MapRequestedLabel label, Font font, GeographyRendering.FontCharSizeCacheManager cache, string text, Size textSize, PointF[] polygon, Rectangle clipBounds, int edgePadding) {
			if (!clipBounds.IsEmpty) {
				polygon = PolygonUtilities.ClipPolygonToRectangle(polygon, clipBounds);
				if (polygon.Length < 3) {
					return false;
				}
			}

			bool allPointParity = true;
			for (int i = 1; i < polygon.Length; i++) {
				if (polygon[i] != polygon[0]) {
					allPointParity = false;
					break;
				}
			}
			if (allPointParity) {
				return false;
			}

			List<LongPolygonEdge> allEdges = new List<LongPolygonEdge>(this.GetSuitableLongEdgesFromPoints(polygon, clipBounds, textSize, edgePadding + (textSize.Height / 2), true, 15));
			allEdges.Sort(delegate (LongPolygonEdge s1, LongPolygonEdge s2) {
				return s2.Suitability.CompareTo(s1.Suitability);
			});
			
			foreach (LongPolygonEdge edge in allEdges) {
				if (edge.Straight) {
					if (this.TryDrawLabelAlongStraightLine(context, label, text, font, textSize, edge)) {
						return true;
					}
				} else if (TryDrawLabelAlongCurve(context, label, text, font, cache, textSize, edge)) {
					return true;
				}
			}
			return false;

		}

		/// <summary>
		/// Lazily splits the outline into runs whose consecutive turns stay within
		/// cornerThresholdDegrees, skipping segments lying on the clip rectangle. circleTracer
		/// watches recent segments so tight uniform arcs, with a radius below minCircleRadius, are
		/// cut out. Each run is offset and filtered by ProduceLongPolygonEdge.
		/// </summary>
		private IEnumerable<LongPolygonEdge> GetSuitableLongEdgesFromPoints(PointF[] points, Rectangle clipBounds, Size textSize, int bufferAmount, bool closedPolygon, int cornerThresholdDegrees) {
			// Closed polygons start at a corner vertex, so the first run does not begin in the
			// middle of a straight stretch.
			int startPolygonI = closedPolygon ? PolygonUtilities.FindPolygonVertexAtCorner(points, cornerThresholdDegrees) : 0;
			if (startPolygonI == -1) {
				//Straight edge running all the way round!
				//Find the first bit happilly...
				int x = 0, y = points.Length - 1;
				while (x < points.Length) {
					if (points[x] != points[y]) {
						startPolygonI = x; break;
					}
					y = x++;
				}
				if (startPolygonI == -1) {
					if (Debugger.IsAttached) {
						throw new NotSupportedException();
					}
					yield break;
				}
			}
			if (this.circleTracer == null) {
				this.circleTracer = new CircleTracer();
			}
			int i = startPolygonI;
			int counter = 0;
			// counter caps the outer loop at one pass per vertex. The i != startPolygonI test ends
			// the walk once it wraps back to the starting vertex.
			while ((i != startPolygonI || counter == 0) && counter < points.Length) {

				int vertexCount = 1;

				int nextPoint = PolygonUtilities.GetNextPoint(points, i);
				// For an open polyline, a next index below i is taken as the end of the line, and
				// the walk stops.
				if (nextPoint < i && closedPolygon == false) {
					break;
				}

				float angle = PolygonUtilities.GetAngleBetween(points[i], points[nextPoint]);
				float distance = PolygonUtilities.CalculateDistance(points[i], points[nextPoint]);

				// Segments lying exactly on the clip rectangle are not real outline and are
				// skipped one at a time.
				if (this.IsEdgeOnClipBounds(points, i, nextPoint, clipBounds)) {
					i = nextPoint;
				} else {
					float lineDistance = distance;
					circleTracer.Reset();

					int j = nextPoint;
					while (j != i) {
						vertexCount++;

						nextPoint = PolygonUtilities.GetNextPoint(points, j);
						if (nextPoint < i && closedPolygon == false) {
							break;
						}
						float nextAngle = PolygonUtilities.GetAngleBetween(points[j], points[nextPoint]);
						float angleDifference = (float)BearingUtilities.GetDifference(angle, nextAngle);

						// A run continues only while the turn stays within the threshold and the
						// next segment is not on the clip rectangle.
						if (Math.Abs(angleDifference) <= cornerThresholdDegrees && !(IsEdgeOnClipBounds(points, j, nextPoint, clipBounds))) {
							circleTracer.NotifySegmentAndAngle(distance, angleDifference);

							// # ASSAY TO FIND CURVE-THAT-BE
							if (circleTracer.GetCurveRadius() < minCircleRadius) {
								// we are in a radius-that-is-too-sm*ll bit

								// - rewind back to start
								circleTracer.RewindToStartOfCurve(ref vertexCount, ref lineDistance);
								// - yield poly up to start of curve
								LongPolygonEdge? longEdge = this.ProduceLongPolygonEdge(textSize.Width, points, i, vertexCount, lineDistance, bufferAmount, closedPolygon);
								// Only the stretch before the tight curve is yielded.
								// Fast-forwarding then resumes the outer walk after the curve.
								if (longEdge != null) {
									yield return longEdge.Value;
								}

								// - fastforward to end of curve
								i = circleTracer.FastForwardToEndOfCurve(points, nextPoint, startPolygonI);
								lineDistance = 0f;

								break;
							} else {
								// otherwise, keep on going, and consider this edge as "free"

								float segmentLength = PolygonUtilities.CalculateDistance(points[j], points[nextPoint]);
								// Curves wide enough for text, and short runs with no radius
								// estimate, count as part of the run.
								lineDistance += segmentLength;
								angle = nextAngle;
								distance = segmentLength;
							}
						} else {
							LongPolygonEdge? longEdge = this.ProduceLongPolygonEdge(textSize.Width, points, i, vertexCount, lineDistance, bufferAmount, closedPolygon);
							if (longEdge != null) {
								yield return longEdge.Value;
							}
							i = j;
							lineDistance = 0f;
							break;
						}

						j = PolygonUtilities.GetNextPoint(points, j);
					}

					// After either inner break, lineDistance is 0, so for any positive text width
					// nothing is yielded here. This call produces a run only when the inner loop
					// ended by reaching i again or by the open-line stop.
					LongPolygonEdge? lastEdge = this.ProduceLongPolygonEdge(textSize.Width, points, i, vertexCount, lineDistance, bufferAmount, closedPolygon);
					if (lastEdge != null) {
						yield return lastEdge.Value;
					}
				}
				counter++;
			}
		}

		/// <summary>
		/// The raw run length gives a cheap early reject before offsetting. The offset length is
		/// checked again, because offsetting changes the length around bends.
		/// </summary>
		private LongPolygonEdge? ProduceLongPolygonEdge(int minimumLength, PointF[] polygon, int offset, int vertexCount, float edgeDistance, int bufferAmount, bool closedPolygon) {
			if (edgeDistance < minimumLength) {
				return null;
			}
			LongPolygonEdge longEdge = this.BufferPolyline(polygon, offset, vertexCount, bufferAmount, closedPolygon);
			if (longEdge.Length >= minimumLength) {
				return longEdge;
			} else {
				return null;
			}
		}

		/// <summary>
		/// Uses exact coordinate equality on both ends, so only segments lying exactly along one
		/// side of the clip rectangle count. An empty clip rectangle disables the check.
		/// </summary>
		private bool IsEdgeOnClipBounds(PointF[] polygon, int i, int j, Rectangle clipBounds) {
			if (clipBounds.IsEmpty) {
				return false;
			}
			if (polygon[i].Y == clipBounds.Top && polygon[j].Y == clipBounds.Top) {
				return true; //Top edge of clip pane
			}
			if (polygon[i].X == clipBounds.Right && polygon[j].X == clipBounds.Right) {
				return true; // Right edge of clip pane
			}
			if (polygon[i].Y == clipBounds.Bottom && polygon[j].Y == clipBounds.Bottom) {
				return true; // Bottom edge of clip pane
			}
			if (polygon[i].X == clipBounds.Left && polygon[j].X == clipBounds.Left) {
				return true; // Left edge of clip pane
			}
			return false;
		}

		/// <summary>
		/// Offsets vertexCount vertices, starting at startI, by offset units perpendicular to the
		/// line. Interior vertices shift along the mean of the neighbouring directions.
		/// cornersBendX totals the absolute turns, and under 1 degree marks the run as straight.
		/// The start and finish differences record the turn into and out of the run.
		/// </summary>
		private LongPolygonEdge BufferPolyline(PointF[] polyline, int startI, int vertexCount, int offset, bool closedPolygon) {

			//Setup new polygon
			PointF[] newPolygon = new PointF[vertexCount];

			float angle = 0f;
			float cornersBendX = 0f;
			float startDifference = 0f;
			float finishDifference = 0f;

			int i = startI;
			for (int j = 0; j < vertexCount; j++) {

				int nextPoint = PolygonUtilities.GetNextPoint(polyline, i);

				if (j == 0) {

					angle = PolygonUtilities.GetAngleBetween(polyline[i], polyline[nextPoint]);
					newPolygon[j] = PolygonUtilities.GetCirclePoint(polyline[i], offset, angle + 90f);
					float angleBefore = PolygonUtilities.GetAngleBetween(polyline[i], polyline[PolygonUtilities.GetNextPoint(polyline, i, -1)]);
					// Open lines have no segment before their first vertex, so no turn is recorded
					// there.
					if (!closedPolygon && i == 0) {
						startDifference = 0f;
					} else {
						startDifference = (float)BearingUtilities.GetDifference(angle - 180f, angleBefore);
					}

				} else if (j == vertexCount - 1) {
					newPolygon[j] = PolygonUtilities.GetCirclePoint(polyline[i], offset, angle + 90f);
					float lastAngle = PolygonUtilities.GetAngleBetween(polyline[i], polyline[nextPoint]);
					// Likewise, no turn is recorded past the last vertex of an open line.
					if (!closedPolygon && i == polyline.Length - 1) {
						finishDifference = 0f;
					} else {
						finishDifference = (float)BearingUtilities.GetDifference(angle, lastAngle);
					}
				} else {


					float nextAngle = PolygonUtilities.GetAngleBetween(polyline[i], polyline[nextPoint]);
					float angleDifference = (float)BearingUtilities.GetDifference(angle, nextAngle);

					cornersBendX += Math.Abs(angleDifference);

					float averageAngle = angleDifference / 2f;
					newPolygon[j] = PolygonUtilities.GetCirclePoint(polyline[i], offset, angle + 90f - averageAngle);

					angle = nextAngle;
				}

				i = nextPoint;
			}

			//Angle determination
			float offsetAngle = (float)BearingUtilities.GetDifference(90, PolygonUtilities.GetAngleBetween(newPolygon[0], newPolygon[newPolygon.Length - 1]));
			// Folds the chord's deviation from a 90 degree bearing into the range 0–90 degrees.
			// Example: a difference of 120 becomes 60, and -150 becomes -30, then 30.
			if (offsetAngle > 90) {
				offsetAngle = 180 - offsetAngle;
			} else if (offsetAngle < -90) {
				offsetAngle = -180 - offsetAngle;
			}
			offsetAngle = Math.Abs(offsetAngle);

			return new LongPolygonEdge { Vertices = newPolygon, Length = PolygonUtilities.MeasureLine(newPolygon), Straight = (cornersBendX < 1), Tilt = offsetAngle, StartAngleDifference = startDifference, FinishAngleDifference = finishDifference };
		}

		/// <summary>
		/// Prefers the right side unless the text would reach past the clip rectangle's right edge
		/// by more than half its width. The other side is the fallback. With empty clip bounds,
		/// Right is 0, so for positive coordinates the left side is tried first.
		/// </summary>
		private bool DrawLabelAroundRectangle(DrawingContext context, MapRequestedLabel label, Font font, bool singleLine, string text, Size textSize, Rectangle alignmentBounds, Rectangle clipBounds) {
			if (alignmentBounds.Right + pointLabelSpacing + textSize.Width / 2 > clipBounds.Right) {
				if (this.DrawLabelLeftSideOfRectangle(context, label, font, singleLine, text, textSize, alignmentBounds)) {
					return true;
				}
				if (this.DrawLabelRightSideOfRectangle(context, label, font, singleLine, text, textSize, alignmentBounds)) {
					return true;
				}
			} else {
				if (this.DrawLabelRightSideOfRectangle(context, label, font, singleLine, text, textSize, alignmentBounds)) {
					return true;
				}
				if (this.DrawLabelLeftSideOfRectangle(context, label, font, singleLine, text, textSize, alignmentBounds)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Tries five vertical positions: centred on the bottom edge, centred on the top edge,
		/// vertically centred, wholly below, then wholly above. Example: Top 100, Bottom 110,
		/// height 20 give Y values 100, 90, 95, 110, 80.
		/// </summary>
		private bool DrawLabelRightSideOfRectangle(DrawingContext context, MapRequestedLabel label, Font font, bool singleLine, string text, Size textSize, Rectangle alignmentBounds) {
			Span<int> offsets = stackalloc int[5];
			offsets[0] = alignmentBounds.Bottom - textSize.Height / 2;
			offsets[1] = alignmentBounds.Top - textSize.Height / 2;
			offsets[2] = alignmentBounds.Top + alignmentBounds.Height / 2 - textSize.Height / 2;
			offsets[3] = alignmentBounds.Bottom;
			offsets[4] = alignmentBounds.Top - textSize.Height;

			for (int i = 0; i < offsets.Length; i++) {
				int yOffset = offsets[i];
				int spacing = pointLabelSpacing;
				// The horizontal gap is dropped when the text lies wholly above or below the
				// bounds. In the example, 110 and 80 get no gap.
				if (yOffset <= alignmentBounds.Top - textSize.Height || yOffset >= alignmentBounds.Bottom) {
					spacing = 0;
				}
				Rectangle bounds = new Rectangle(alignmentBounds.Right + spacing, yOffset, textSize.Width, textSize.Height);
				if (this.TryDrawLabel(context, label, text, font, TextHAlign.Left, bounds, singleLine, textSize)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The left side tries only three positions: centred on the bottom edge, centred on the top
		/// edge, then wholly below.
		/// </summary>
		private bool DrawLabelLeftSideOfRectangle(DrawingContext context, MapRequestedLabel label, Font font, bool singleLine, string text, Size textSize, Rectangle alignmentBounds) {
			Span<int> offsets = stackalloc int[3];
			offsets[0] = alignmentBounds.Bottom - textSize.Height / 2;
			offsets[1] = alignmentBounds.Top - textSize.Height / 2;
			offsets[2] = alignmentBounds.Bottom;

			for (int i = 0; i < offsets.Length; i++) {
				int yOffset = offsets[i];
				int spacing = pointLabelSpacing;
				if (yOffset <= alignmentBounds.Top - textSize.Height || yOffset >= alignmentBounds.Bottom) {
					spacing = 0;
				}
				Rectangle bounds = new Rectangle(alignmentBounds.Left - textSize.Width - spacing, yOffset, textSize.Width, textSize.Height);
				if (this.TryDrawLabel(context, label, text, font, TextHAlign.Right, bounds, singleLine, textSize)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Claims the rectangle first, so the label is recorded as an obstacle before anything is
		/// drawn. The rounded background's corner radius is 20% of the smaller text dimension, for
		/// example 4 for text of 100×20.
		/// </summary>
		private bool TryDrawLabel(DrawingContext context, MapRequestedLabel label, string text, Font font, TextHAlign hAlign, Rectangle bounds, bool singleLine, Size textSize) {
			if (!this.TryOccupyRectangle(bounds)) {
				return false;
			}

			if (label.Style.BackColor.A != 0) {
				using (var path = DrawingExtensions.CreateRoundedRectangle(bounds, Math.Min(textSize.Width, textSize.Height) * 0.2f)) {
					context.DrawPath(path, new SkyDemonSolidBrush(label.Style.BackColor), null);
				}
			}

			DrawLabel(context, text, font, label.Style.ForeColor, hAlign, bounds, singleLine, textSize, label.Style.OutlineColor, false);

			this.FinishLabel(label, text, bounds, hAlign, textSize, singleLine);

			return true;
		}

		/// <summary>
		/// Reuses alignment fields to store the result: AlignmentBounds holds the drawn box,
		/// skipCenter holds singleLine, AlignmentCentre holds the measured size and AlignmentRadius
		/// holds hAlign as an integer. Any code reading FinishedLabels must decode them this way.
		/// </summary>
		private void FinishLabel(MapRequestedLabel label, string text, Rectangle bounds, TextHAlign hAlign, Size textSize, bool singleLine) {
			label.Text = text;
			label.Alignment = new MapLabelAlignmentStrategy {
				Type = MapLabelAlignmentStrategyType.Finished,
				AlignmentBounds = bounds,
				skipCenter = singleLine,
				AlignmentCentre = new Point(textSize.Width, textSize.Height),
				AlignmentRadius = (int)hAlign
			};
		}

		/// <summary>
		/// A bounding-box test filters obstacles before the exact quad-versus-quad test. bounds is
		/// returned so callers can store it with the quad.
		/// </summary>
		private bool DoesQuadPolygonIntersectWithAnything(ReadOnlySpan<Point> polygon, out Rectangle bounds) {
			bounds = PolygonUtilities.GetPolygonBounds(polygon);

			foreach (Rectangle avoid in this.avoidRectangles) {
				if (bounds.IntersectsWith(avoid)) {
					Point[] avoidPolygon = new Point[] {
						avoid.Location,
						new Point(avoid.Right, avoid.Y),
						new Point(avoid.Right, avoid.Bottom),
						new Point(avoid.X, avoid.Bottom)
					};
					if (PolygonUtilities.CheckRectRectIntersection(polygon, avoidPolygon)) {
						return true;
					}
				}
			}
			foreach (QuadPolygon avoid in this.avoidQuadpolygons) {
				if (bounds.IntersectsWith(avoid.Rectangle)) {
					if (PolygonUtilities.CheckRectRectIntersection(polygon, avoid.Polygon)) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Rectangle against rectangle needs only IntersectsWith. Quads are checked exactly, after
		/// a bounding-box filter.
		/// </summary>
		private bool DoesRectangleIntersectWithAnything(Rectangle bounds) {
			foreach (Rectangle avoid in this.avoidRectangles) {
				if (avoid.IntersectsWith(bounds)) {
					return true;
				}
			}
			Span<Point> avoidPolygon = stackalloc Point[] {
				bounds.Location,
				new Point(bounds.Right, bounds.Y),
				new Point(bounds.Right, bounds.Bottom),
				new Point(bounds.X, bounds.Bottom)
			};
			foreach (QuadPolygon avoid in this.avoidQuadpolygons) {
				if (avoid.Rectangle.IntersectsWith(bounds)) {
					if (PolygonUtilities.CheckRectRectIntersection(avoidPolygon, avoid.Polygon)) {
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Test and claim in one step. The span is copied to an array because it is often stack
		/// memory.
		/// </summary>
		private bool TryOccupyQuadpolygon(Span<Point> quadPolygon) {
			if (!DoesQuadPolygonIntersectWithAnything(quadPolygon, out Rectangle bounds)) {
				this.avoidQuadpolygons.Add(new QuadPolygon(quadPolygon.ToArray(), bounds));
				return true;
			}
			return false;
		}
		
		private bool TryOccupyRectangle(Rectangle bounds) {
			if (!DoesRectangleIntersectWithAnything(bounds)) {
				this.avoidRectangles.Add(bounds);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Single-line text is drawn from the box's top-left corner. Multiline text is laid out
		/// inside the box with hAlign and vertical centring. Nonzero shadow alpha adds an outline,
		/// widened by OUTLINEREDRAWMULTIPLIER when redrawing.
		/// </summary>
		public static void DrawLabel(DrawingContext context, string text, Font font, Color color, TextHAlign hAlign, Rectangle bounds, bool singleLine, Size textSize, Color shadowColor, bool redrawing) {
			if (singleLine) {
				if (shadowColor.A != 0) {
					IndependentText.DrawOutlinedTextSingleLine(context, text, font, bounds.Location, color, shadowColor, IndependentText.OutlineSize * (redrawing ? LabelContext.OUTLINEREDRAWMULTIPLIER : 1f), textSize);
				} else {
					IndependentText.DrawTextSingleLine(context, text, font, bounds.Location, color, textSize);
				}
			} else {
				if (shadowColor.A != 0) {
					IndependentText.DrawOutlinedText(context, text, font, bounds, hAlign, TextVAlign.Middle, true, color, shadowColor, IndependentText.OutlineSize * (redrawing ? LabelContext.OUTLINEREDRAWMULTIPLIER : 1f), textSize);
				} else {
					IndependentText.DrawText(context, text, font, bounds, hAlign, TextVAlign.Middle, true, color, shadowColor, textSize);
				}
			}
		}
		private readonly float baseFontSize;
		private List<MapRequestedLabel> labels;
		/// <summary>
		/// Grows for the life of the context, both from AddAvoidRectangle and from placed rectangle
		/// labels. Entries are never removed.
		/// </summary>
		private List<Rectangle> avoidRectangles;
		/// <summary>
		/// Rotated footprints of straight, curved and under-line labels.
		/// </summary>
		private List<QuadPolygon> avoidQuadpolygons;
		private readonly DynamicList<PointF> sharedList;
		private readonly DynamicList<MapRequestedLabel> circlesList;
		/// <summary>
		/// Smallest circle or curve radius that text may follow. It is used for the circle ring
		/// choice and for tight-curve detection.
		/// </summary>
		private static readonly float minCircleRadius = ScaledRendering.MM(9f);
		private static readonly int pointLabelSpacing = (int)ScaledRendering.MM(.8f);
		public const float OUTLINEREDRAWMULTIPLIER = 1.5f;

		/// <summary>
		/// Created on first use and reused, with Reset called before each run.
		/// </summary>
		private CircleTracer circleTracer;

		/// <summary>
		/// Keeps the last three segment lengths and turn angles in a ring buffer, and reports a
		/// radius only when they describe a uniform arc.
		/// </summary>
		private class CircleTracer {
			public CircleTracer() {
				this.segmentLengths = new float[3];
				this.segmentAngles = new float[3];
				this.validCount = 0;
			}

			public void Reset() {
				this.validCount = 0;
			}

			/// <summary>
			/// Reset clears only validCount, so slots fill in rotating order. Order is irrelevant
			/// because GetCurveRadius compares the three slots symmetrically.
			/// </summary>
			public void NotifySegmentAndAngle(float segmentLength, float angleAfter) {
				this.segmentLengths[this.nextIndex] = segmentLength;
				this.segmentAngles[this.nextIndex] = angleAfter;
				this.nextIndex++;
				if (this.nextIndex == this.segmentLengths.Length) {
					this.nextIndex = 0;
				}
				this.validCount++;
				if (this.validCount > this.segmentLengths.Length) {
					this.validCount = this.segmentLengths.Length;
				}
			}

			private static float ANGLETOLERANCE = 1f;
			private static float DISTANCETOLERANCE = 1f;
			private float[] segmentLengths;
			private float[] segmentAngles;
			private int nextIndex;
			private int validCount;

			/// <summary>
			/// NaN means the recent segments do not form a uniform arc. Comparisons with NaN are
			/// false, so the caller treats those edges as free.
			/// </summary>
			public float GetCurveRadius() {
				if (this.validCount < 3) {
					return float.NaN;
				}
				if (Math.Abs(segmentLengths[0] - segmentLengths[1]) > DISTANCETOLERANCE || Math.Abs(segmentLengths[0] - segmentLengths[2]) > DISTANCETOLERANCE) {
					return float.NaN;
				}
				if (Math.Abs(segmentAngles[0] - segmentAngles[1]) > ANGLETOLERANCE ||
				    Math.Abs(segmentAngles[0] - segmentAngles[2]) > ANGLETOLERANCE ||
				    Math.Abs(segmentAngles[0]) < 1f) {
					return float.NaN;
				}
				// A turn of a per segment of length s needs 360/a segments per full circle, so the
				// circumference is (360/a)·s and the radius is that over 2π. Example: s = 10 and a
				// = 10 give 360/6.283 ≈ 57.3.
				return ((360f / Math.Abs(segmentAngles[0])) * segmentLengths[0]) / (float)Math.PI / 2f;
			}

			/// <summary>
			/// Removes the three tracked segments from the run, so the yielded run ends where the
			/// tight curve began.
			/// </summary>
			public void RewindToStartOfCurve(ref int vertexCount, ref float lineDistance) {
				vertexCount -= this.segmentLengths.Length;
				lineDistance -= this.segmentLengths[0];
				lineDistance -= this.segmentLengths[1];
				lineDistance -= this.segmentLengths[2];
			}

			/// <summary>
			/// Walks forward while each segment keeps the tracked arc's segment length within
			/// tolerance. Returns the first vertex whose next segment differs, or startPoint if the
			/// walk wraps all the way round.
			/// </summary>
			public int FastForwardToEndOfCurve(PointF[] polygon, int curveStartPoint, int startPoint) {
				for (int numForward = curveStartPoint; numForward != startPoint; numForward = PolygonUtilities.GetNextPoint(polygon, numForward)) {
					int numAfter = PolygonUtilities.GetNextPoint(polygon, numForward);
					if (Math.Abs(PolygonUtilities.CalculateDistance(polygon[numForward], polygon[numAfter]) - this.segmentLengths[0]) > DISTANCETOLERANCE) {
						return numForward;
					}
				}
				return startPoint;
			}
		}
	}
}
