/*
 * Draws a latitude and longitude grid with edge readings over the map, plus hatched bands north of
 * 84 degrees and south of 60 degrees. Draw fades the grid out as the projection scale grows, then
 * adds a band for each of those limits the clipping region crosses. DrawGrid projects parallels
 * and meridians and clips them to the client bounds below TopMargin with a CohenSutherlandFloat
 * clipper. It collects them in one path stroked with a single translucent pen and writes a reading
 * where each clipped line meets an edge. The 180th meridian is drawn on its own with a stronger
 * pen.
 */
using System;
using System.Buffers;
using System.Drawing;
using System.Drawing.Drawing2D;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	internal class MapGridOverlay : MapOverlay
	{
		public MapGridOverlay()
		{
			Layer = 5; // Over all annotation but under labels
		}

		private int topMargin;
		/// <summary>
		/// Setting the margin calls Invalidate, so the grid is redrawn with its clipping area
		/// shifted down by the new value.
		/// </summary>
		public int TopMargin
		{
			get { return topMargin; }
			set
			{
				topMargin = value;
				Invalidate();
			}
		}

		protected internal override void Draw( OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing )
		{
			// Draw the grid
			const double scaleMax = 10000000f;
			// Above a scale of 10,000,000 no grid is drawn, though the polar bands below still
			// are.
			if ( e.Projection.Scale <= scaleMax )
			{
				float opacity = 1f;
				// Opacity fades from full at 3,000,000 to zero at 10,000,000
				if ( e.Projection.Scale > scaleMax * 0.3 )
				{
					// The fade is linear across the 7,000,000 between the two scales. For example,
					// a scale of 6,500,000 gives 1 - 3,500,000 / 7,000,000 = 0.5.
					opacity = 1f - ( ( float ) e.Projection.Scale - ( float ) ( scaleMax * 0.3 ) ) / ( float ) ( scaleMax * 0.7 );
					opacity = Math.Min( opacity, 1f );
				}
				DrawGrid( context, e.Projection, mapFonts, opacity );
			}

			if ( e.Projection.ClippingRegion.FurthestNorth > 84 )
			{
				// Longitudes of ±9999 make the band span the whole visible width before clipping
				// trims it, and latitude stops at 89.9 rather than the pole.
				var earthPolygon = new EarthPosition[]
				{
					new EarthPosition( 9999,84 ),
					new EarthPosition( -9999,84 ),
					new EarthPosition( -9999, 89.9 ),
					new EarthPosition( 9999, 89.9 ),
				};
				DrawProjectionLimitsPolygon( e.Projection, context, earthPolygon );
			}

			if ( e.Projection.ClippingRegion.FurthestSouth < -60 )
			{
				var earthPolygon = new EarthPosition[]
				{
					new EarthPosition( -9999, -60 ),
					new EarthPosition( 9999, -60 ),
					new EarthPosition( 9999, -89.9 ),
					new EarthPosition( -9999, -89.9 ),
				};
				DrawProjectionLimitsPolygon( e.Projection, context, earthPolygon );
			}
		}

		/// <summary>
		/// Needs at least one position, because the first one is passed to EnterCoordinateGroup.
		/// Every point is then converted before the group is left.
		/// </summary>
		private static PointF[] ProjectPositions( PortableProjection projection, EarthPosition[] positions )
		{
			var results = new PointF[positions.Length];
			projection.EnterCoordinateGroup(positions[0], false);
			for (int i = 0; i < positions.Length; i++)
				results[i] = projection.WorldToLocalPlatform(positions[i]);
			projection.LeaveCoordinateGroup();
			return results;
		}

		private void DrawProjectionLimitsPolygon( PortableProjection projection, DrawingContext context, EarthPosition[] earthPolygon )
		{
			var polygon = ProjectPositions( projection, earthPolygon );
			var bounds = projection.GetClientBoundsInPlatformCoordinates();
			float border = ScaledRendering.MM( 5 );
			// Growing the bounds by twice the 5 mm hatch width pushes the polygon's clipped edges
			// 10 mm beyond the visible area.
			bounds.Inflate( border * 2f, border * 2f );

			polygon = PolygonUtilities.ClipPolygonToRectangle( polygon, bounds );
			// A band lying off-screen can clip down to fewer than three points, which cannot form
			// a polygon, so nothing is drawn.
			if ( polygon.Length < 3 )
				return;

			// Work out a contrasting colour
			var anno = ChartRenderer.Current.TextAnnotationColor;

			using ( var path = new GraphicsPath() )
			{
				path.AddPolygon( polygon );
				context.FillPathEdges( path, new SkyDemonHatchBrush( SkyDemonHatchStyle.DiagonalCross,
					Color.FromArgb( 64, anno ),	Color.Empty ), border );
				context.DrawPolygon( polygon, null,
					new SkyDemonPen( Color.FromArgb( 128, anno ), ScaledRendering.MM( 0.5f ) ) );
			}
		}

		private void DrawGrid( DrawingContext context, PortableProjection projection, FontCache fonts, float opacity )
		{
			// Grid lines use the annotation colour at an alpha of 75 scaled by opacity, so half
			// opacity gives 37.
			var bluePen = new SkyDemonPen( Color.FromArgb( ( int ) ( 75 * opacity ),
				ChartRenderer.Current.TextAnnotationColor ) );

			var bounds = projection.ClippingRegion;
			var westEdge = bounds.LongitudeStart;
			var longSpan = bounds.LongitudeSpan;
			// Longitudes are widened outward to whole degrees, so a view from 2.3 to 4.6 east
			// gives meridians 2 through 5.
			var leftEdge = ( int ) Math.Floor( westEdge );
			var rightEdge = ( int ) Math.Ceiling( westEdge + longSpan );

			// Parallels run from lineStop up to lineCount - 1. For south 51.2 and north 53.7 that
			// gives 51, 52 and 53, plus 51.5, 52.5 and 53.5 when zoomed in.
			int lineCount = ( int ) Math.Ceiling( bounds.FurthestNorth );
			int lineStop = ( int ) Math.Floor( bounds.FurthestSouth );

			// Moving the top edge down by TopMargin and shrinking the height by the same amount
			// keeps the bottom edge fixed, so lines and readings stop short of the top strip.
			var cohenBounds = Rectangle.Round( projection.GetClientBoundsInPlatformCoordinates() );
			cohenBounds.Y += TopMargin;
			cohenBounds.Height -= TopMargin;

			var cohen = new CohenSutherlandFloat( cohenBounds );

			// Meridian readings appear only when one degree of longitude at the equator spans more
			// than 10 mm on screen.
			bool showLongitudeReadings = PolygonUtilities.CalculateDistance( projection.WorldToLocalPlatform( new EarthPosition( 0, 0 ) ),
				projection.WorldToLocalPlatform( new EarthPosition( 1, 0 ) ) ) > ScaledRendering.MM( 10 );

			float correction = 0f;

			using ( var font = fonts.GetOrCreateFont( 0.8f, false, false ) )
			using ( var gp = new GraphicsPath() )
			{
				for ( int i = lineStop; i < lineCount; i++ )
				{
					var point = projection.WorldToLocalPlatform( new EarthPosition( leftEdge, i ) );
					var end = projection.WorldToLocalPlatform( new EarthPosition( rightEdge, i ) );
					if ( cohen.Clip( ref point, ref end ) )
					{
						// Rounding the clipped y coordinates puts each parallel on a whole pixel
						// row before the correction is added.
						point.Y = ( float ) ( Math.Round( point.Y ) + correction );
						end.Y = ( float ) ( Math.Round( end.Y ) + correction );
						gp.AddLineSegment( point, end );

						// A reading shows the absolute degree with a hemisphere letter, so -5
						// becomes 5S.
						string gridReading = Math.Abs( i ) + ( i >= 0 ? "N" : "S" );
						DrawGridReading( context, cohenBounds, RoundPoint(point), gridReading, font );
					}

					// Only add supplemental lines if we are zoomed in
					if (projection.Scale <= 2e+006)
					{
						point = projection.WorldToLocalPlatform(new EarthPosition(leftEdge, i + 0.5));
						end = projection.WorldToLocalPlatform(new EarthPosition(rightEdge, i + 0.5));
						if ( cohen.Clip( ref point, ref end ) )
						{
							point.Y = ( float ) ( Math.Round( point.Y ) + correction );
							end.Y = ( float ) ( Math.Round( end.Y ) + correction );
							gp.AddLineSegment( point, end );

							// The hemisphere letter comes from i rather than the half-degree
							// value, so for i = -1 the line at -0.5 reads 0.5S.
							string gridReading = Math.Abs( i + 0.5 ) + ( i >= 0 ? "N" : "S" );
							DrawGridReading( context, cohenBounds, RoundPoint(point), gridReading, font );
						}
					}
				}
				for ( int i = leftEdge; i <= rightEdge; i++ )
				{
					// Each meridian spans from lineCount to lineStop, the same latitude range the
					// parallels cover.
					var point = projection.WorldToLocalPlatform( new EarthPosition( i, lineCount ) );
					var end = projection.WorldToLocalPlatform( new EarthPosition( i, lineStop ) );

					if ( cohen.Clip( ref point, ref end ) )
					{
						point.X = ( float ) ( Math.Round( point.X ) + correction );
						end.X = ( float ) ( Math.Round( end.X ) + correction );

						// The 180th meridian is drawn straight away at alpha 100 instead of
						// joining the shared path, so it stands out from the alpha-75 lines.
						if (i == 180)
						{
							// Noncontinuous to draw
							context.DrawLine(
								new SkyDemonPen(
									Color.FromArgb( ( int ) ( 100 * opacity ),
										ChartRenderer.Current.TextAnnotationColor ),
									ScaledRendering.MMPrecise( 0.5f ) ),
								point, end );
						}
						else
						{
							gp.AddLineSegment( point, end );
						}

						// Only show longitude readings if the meridians are far enough apart
						if ( showLongitudeReadings )
						{
							// Longitude readings
							string longitude = GetLongitudeString( i );
							DrawGridReading( context, cohenBounds, RoundPoint(point), longitude, font );
						}
					}
				}

				// All the other lines are stroked in this one call, after their readings have
				// already been drawn.
				context.DrawPath( gp, null, bluePen );
			}
		}

		private string GetLongitudeString(int value)
		{
			// The loop can pass 180, so the value goes through BearingUtilities.Normalize180 and
			// is rounded before its sign picks E or W.
			value = (int) Math.Round(BearingUtilities.Normalize180(value));
			return Math.Abs( value ) + ( value >= 0 ? "E" : "W" );
		}

		private static Point RoundPoint(PointF pointf)
		{
			return Point.Round(pointf);
		}

		/// <summary>
		/// Placement depends on which clip edge the point lies within one pixel of, checked left,
		/// top, right, then bottom, so a corner uses the first match. A point on none of these
		/// edges gets no reading. The text sits right of a left-edge point, below a top-edge one,
		/// right-aligned to a right-edge one and above a bottom-edge one, centred across the line
		/// each time.
		/// </summary>
		private void DrawGridReading( DrawingContext context, Rectangle clipRectangle, Point point, string text, Font font )
		{
			var stringSize = Size.Ceiling(IndependentText.MeasureTextSingleLine(context, text, font));

			// Check which edge of the map the lines touch and draw appropriately

			if ( Math.Abs( point.X - clipRectangle.X ) <= 1 )
				IndependentText.DrawTextSingleLine(context, text, font,
					new Point( point.X, point.Y - stringSize.Height / 2 ), ChartRenderer.Current.TextAnnotationColor );
			else if ( Math.Abs( point.Y - clipRectangle.Y ) <= 1 )
				IndependentText.DrawTextSingleLine(context, text, font,
					new Point( point.X - stringSize.Width / 2, point.Y ), ChartRenderer.Current.TextAnnotationColor );
			else if ( Math.Abs( point.X - clipRectangle.Right ) <= 1 )
				IndependentText.DrawTextSingleLine(context, text, font,
					new Point( point.X - stringSize.Width, point.Y - stringSize.Height / 2 ), ChartRenderer.Current.TextAnnotationColor );
			else if ( Math.Abs( point.Y - clipRectangle.Bottom ) <= 1 )
				IndependentText.DrawTextSingleLine(context, text, font,
					new Point( point.X - stringSize.Width / 2, point.Y - stringSize.Height ), ChartRenderer.Current.TextAnnotationColor );
		}
	}
}
