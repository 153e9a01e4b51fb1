/*
 * Holds the value types used to request and place map labels, plus a helper that redraws labels
 * already placed. A MapRequestedLabel pairs text and style with a MapLabelAlignmentStrategy. Each
 * of that strategy's factory methods sets Type and only the fields that type uses, leaving the
 * rest at their defaults. LongPolygonEdge scores candidate polygon edges by length, discounted for
 * tilt, and QuadPolygon pairs a point polygon with a rectangle. LabelRedrawTools collects
 * polylines through AddPolyline, then RedrawLabels redraws the finished labels whose bounds any of
 * those polylines cross.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	internal struct LongPolygonEdge
	{
		/// <summary>
		/// Longer edges score higher, but steeper tilts cut the score. For Length 100, a Tilt of 50
		/// gives 30 and a Tilt of 70 gives 20. A Tilt of exactly 30 or less keeps the full 100.
		/// </summary>
		public float Suitability
		{
			get
			{
				var suit = Length;
				if (Tilt > 60f)
					suit = suit * 0.2f;
				else if (Tilt > 45f)
					suit = suit * 0.3f;
				else if (Tilt > 30f)
					suit = suit * 0.5f;

				return suit;
			}
		}

		// Extra fields
		public PointF[] Vertices;
		public float Length, Tilt, StartAngleDifference, FinishAngleDifference;
		public bool Straight;
	}

	// Used when looking for a rectangle avoiding all other rectangles and using quad polygons
	internal class QuadPolygon
	{
		public Rectangle Rectangle;
		public Point[] Polygon;
		public QuadPolygon( Point[] polygon, Rectangle rectangle )
		{
			Polygon = polygon;
			Rectangle = rectangle;
		}
	}

	internal class MapRequestedLabel
	{
		// Basic
		public string Text;
		public string AlternativeText;
		public int Index;
		public SkyDemonLabelStyle Style;
		public MapLabelAlignmentStrategy Alignment;
		public object Tag;

		public MapRequestedLabel( string text, SkyDemonLabelStyle style, MapLabelAlignmentStrategy alignment )
		{
			Text = text;
			Style = style;
			Alignment = alignment;
		}
	}

	internal struct MapLabelAlignmentStrategy
	{
		public static MapLabelAlignmentStrategy CreatePoint( Rectangle pointBounds )
		{
			return new MapLabelAlignmentStrategy()
			{
				Type = MapLabelAlignmentStrategyType.Point,
				AlignmentBounds = pointBounds,
			};
		}

		public static MapLabelAlignmentStrategy CreateCircle( Point centre, int radius, int padding, bool skipCenter )
		{
			return new MapLabelAlignmentStrategy()
			{
				Type = MapLabelAlignmentStrategyType.Circle,
				AlignmentCentre = centre,
				AlignmentRadius = radius,
				AlignmentPadding = padding,
				skipCenter = skipCenter,
			};
		}

		public static MapLabelAlignmentStrategy CreatePolygonEdge( PointF[] polygon, int padding )
		{
			return new MapLabelAlignmentStrategy()
			{
				Type = MapLabelAlignmentStrategyType.PolygonEdge,
				AlignmentPolygon = polygon,
				AlignmentPadding = padding
			};
		}

		public static MapLabelAlignmentStrategy CreatePolygonCentre( PointF[] polygon )
		{
			return new MapLabelAlignmentStrategy()
			{
				Type = MapLabelAlignmentStrategyType.PolygonCentre,
				AlignmentPolygon = polygon
			};
		}

		public static MapLabelAlignmentStrategy CreatePolyline( PointF[] polyline )
		{
			return new MapLabelAlignmentStrategy()
			{
				Type = MapLabelAlignmentStrategyType.Polyline,
				AlignmentPolygon = polyline
			};
		}

		/// <summary>
		/// The two end points are stored as a two-element AlignmentPolygon, so readers of this
		/// strategy see the segment as a polygon array.
		/// </summary>
		public static MapLabelAlignmentStrategy CreateUnderLineSegment( PointF point1, PointF point2 )
		{
			return new MapLabelAlignmentStrategy()
			{
				Type = MapLabelAlignmentStrategyType.UnderLineSegment,
				AlignmentPolygon = new PointF[] { point1, point2 },
			};
		}

		public static MapLabelAlignmentStrategy CreateRectangleUp( Rectangle bounds )
		{
			return new MapLabelAlignmentStrategy()
			{
				Type = MapLabelAlignmentStrategyType.RectangleUp,
				AlignmentBounds = bounds,
			};
		}

		public static MapLabelAlignmentStrategy CreateRectangleDown( Rectangle bounds )
		{
			return new MapLabelAlignmentStrategy()
			{
				Type = MapLabelAlignmentStrategyType.RectangleDown,
				AlignmentBounds = bounds,
			};
		}

		/// <summary>
		/// AlignmentCentre carries two unrelated integers here: the horizontal alignment as X and
		/// the text padding as Y. Code reading this type must unpack them rather than treat them as
		/// a point.
		/// </summary>
		public static MapLabelAlignmentStrategy CreateRectangleVRAirspace( Rectangle bounds,
			int labelPadding, int textPadding, TextHAlign hAlign )
		{
			return new MapLabelAlignmentStrategy()
			{
				Type = MapLabelAlignmentStrategyType.RectangleVRAirspace,
				AlignmentBounds = bounds,
				AlignmentPadding = labelPadding,
				AlignmentCentre = new Point( ( int ) hAlign, textPadding ), // yuck
			};
		}

		/// <summary>
		/// Decides which of the fields below mean anything. A strategy built without a factory
		/// method has the enum's zero value and all fields zero or null.
		/// </summary>
		public MapLabelAlignmentStrategyType Type;

		public Rectangle AlignmentBounds;

		public PointF[] AlignmentPolygon;
		public Point AlignmentCentre;
		public int AlignmentRadius;
		public int AlignmentPadding;
		public bool skipCenter;
		public object Tag;
	}

	internal class LabelRedrawTools
	{
		public LabelRedrawTools()
		{
			polylines = new List<PointF[]>();
		}

		private List<PointF[]> polylines;
		public void AddPolyline( PointF[] polyline )
		{
			polylines.Add( polyline );
		}

		/// <summary>
		/// Treats each consecutive pair of points as a segment and stops at the first hit. A
		/// polyline of zero or one point has no segments and so returns false.
		/// </summary>
		private static bool DoesPolylineIntersectRectangle( PointF[] polyline, RectangleF rectangle )
		{
			for (int i = 0; i < polyline.Length - 1; i++)
			{
				if ( PolygonUtilities.DoesLineIntersectRectangle( polyline[i], polyline[i + 1], rectangle ) )
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns without drawing when there are no label results or no polylines were added. It
		/// also returns when the job used a Mercator projection different from the one passed in,
		/// so labels are only redrawn against the projection they were placed with.
		/// </summary>
		public void RedrawLabels( DrawingContext context, MercatorProjection projection, MapRenderResult result )
		{
			if ( result.Labels == null || polylines.Count == 0 )
				return;

			if ( result.Job.Projection is MercatorProjection jobProjection &&
			     !MercatorProjection.AreProjectionsEqual(projection, jobProjection) )
				return;

			// The cache is sized from the labels' base font size and disposed after the loop.
			// Disposing it also releases every bold or italic variant created for individual
			// labels.
			using ( var fonts = new FontCache(result.Labels.BaseFontSize) )
			{
				foreach (var label in result.Labels.FinishedLabels)
				{
					if (RectangleIntersectsAnyPolylines(label.Alignment.AlignmentBounds))
					{
						var font = fonts.GetOrCreateFont( label.Style.FontSizeMultiplier, label.Style.Bold, label.Style.Italic );
						// The draw call reads AlignmentCentre as a Size passed for the tile
						// argument and casts AlignmentRadius to the horizontal alignment.
						var tile = new Size(label.Alignment.AlignmentCentre.X, label.Alignment.AlignmentCentre.Y);
						LabelContext.DrawLabel( context, label.Text, font, label.Style.ForeColor, (TextHAlign) label.Alignment.AlignmentRadius, 
							label.Alignment.AlignmentBounds, label.Alignment.skipCenter, tile, label.Style.OutlineColor, true );
					}
				}
			}
		}

		/// <summary>
		/// Returns true as soon as any registered polyline crosses the bounds, and false for an
		/// empty list.
		/// </summary>
		private bool RectangleIntersectsAnyPolylines( Rectangle bounds )
		{
			foreach (var polyline in polylines)
			{
				if ( DoesPolylineIntersectRectangle( polyline, bounds ) )
					return true;
			}

			return false;
		}
	}
}
