using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;

using Garvelix.PelroZo.Drawing;

using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;

using DrawingMatrix = System.Drawing.Drawing2D.Matrix;
using DrawingPen = System.Drawing.Pen;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Provides methods for rendering airfield surroundings,
	/// such as movement areas and runways.
	/// </summary>
	static class AirfieldDetailRendering
	{
		/* ********************************************************
		 * Static Fields
		 * ******************************************************** */
		private static string numbersFontName;

		static AirfieldDetailRendering()
		{
			// Initialise the numbersFontName field
			numbersFontName = GetValidFont(new string[] { "Arial Narrow", "Tahoma" });
		}

		/// <summary>
		/// A font name the system cannot supply is substituted by GDI+ rather than rejected, so the
		/// returned Name is compared with the one requested. The last name is returned unchecked as
		/// the fallback.
		/// </summary>
		private static string GetValidFont( string[] names )
		{
			// Go through all provided names and return the first one that can be created correctly, as a Font
			foreach ( string name in names )
			{
				// Creation failures are swallowed so that the next candidate is tried.
				try
				{
					using ( Font check = new Font( name, 10 ) )
					{
						if ( check.Name == name )
							return name;
					}
				}
				catch
				{
				}
			}

			// Return the last one as a default
			return names[names.Length - 1];
		}

		/// <summary>
		/// Pre-processes, tidies up, and draws mapped entities onto a map using a rendering environment, a chart renderer, and a set of
		/// rendering options.
		/// </summary>
		public static List<RunwayDrawingInformation> RenderAirfieldRunwaysAndEntities( RenderEntityEventArgs e, ChartRenderer renderer, Aerodrome airfield,
			WindInformation wind, AirfieldDetailRenderingOptions options )
		{
			// Initialise some variables
			double mapscale = e.Projection.Scale;
			float MMValue = ScaledRendering.MM( 1 );
			// A rough map length per pixel, passed to each entity's culling test together with the
			// scale and the 1 mm value.
			float RoughPixelLength = ( MMValue / ScaledRendering.DotsPerInch * (float) e.Projection.Scale / 72913.4f );

			// Only include airfield entities which we may be interested in rendering
			var mes = new List<Entity>( airfield.MappedEntities.Length );
			// Culled entities are removed before the loop. Runs of consecutive centrelines or
			// guidance are therefore counted over visible entities only.
			foreach ( var mapped in airfield.MappedEntities )
				if ( !mapped.ShouldCull( e.Projection.ClippingRegion, mapscale, MMValue, RoughPixelLength ) )
					mes.Add( mapped );

			var groundSurfaces = new List<List<ClipperLib.IntPoint>>();
			bool navaidsDrawn = false;

			// Now draw all of the mapped entities
			// The list of entities is sorted on z-order
			for ( int i = 0; i < mes.Count; i++ )
			{
				Entity entity = mes[i];
				// In aerial-photo mode only the types accepted by
				// ShouldDrawMappedEntityOnNativeMap are drawn. Runways are skipped as well,
				// further down.
				if ( options != null && options.AerialPhotography && !ShouldDrawMappedEntityOnNativeMap( entity ) )
					continue;

				// Draw the runway detail outlines, if we've reached them in the list (they're sorted by z-order)
				if ( entity.MapLayer > 62 && !navaidsDrawn )  // The outline is 15, holding positions, etc are 49, so 50 through to 62 inclusive are above the outline and below things such as the aprons, centrelines and holding points. Things above this - beginning at 63, when the taxiway centreline starts - are things like freetext, navaids, etc, which need to be rendered after the taxiway centreline.
				{
					// The outlines collected so far are drawn once, just before the first entity
					// above layer 62, so they sit under centrelines and higher layers. If no
					// entity reaches that layer, the check after the loop draws them instead.
					if ( groundSurfaces.Count != 0 )
						DrawGroundSurfaceOutlines( e.Context, groundSurfaces );

					navaidsDrawn = true;
				}

				if ( entity is AirfieldTaxiwayCentreline || entity is AirfieldTrafficGuidance )     // Ground features such as centrelines and traffic guidance are rendered in consecutive blocks to reduce the calculations involved in drawing aesthetic effects such as shadows
				{
					// Work out how many of these guidance entities there are in one go
					int lastPosition = i;
					// Relies on the z-order sort placing same-type entities next to each other.
					// Only exact runtime types are grouped, so subclasses start a new run.
					while ( lastPosition < mes.Count - 1 && mes[lastPosition + 1].GetType() == entity.GetType() )
						lastPosition++;

					if ( entity is AirfieldTaxiwayCentreline )
					{
						// Extract the taxiway centrelines from the list
						AirfieldTaxiwayCentreline[] centrelines = new AirfieldTaxiwayCentreline[lastPosition - i + 1];
						// List.CopyTo into a typed array works because every element in the run
						// has this exact type.
						mes.CopyTo( i, centrelines, 0, centrelines.Length );

						// Draw taxiway centrelines
						DrawTaxiwayCentrelines( e.Context, e.RenderingEnvironment, e.Projection, centrelines );
					}
					else if ( entity is AirfieldTrafficGuidance )
					{
						// Extract the traffic guidance from the list
						AirfieldTrafficGuidance[] guideLines = new AirfieldTrafficGuidance[lastPosition - i + 1];
						mes.CopyTo( i, guideLines, 0, guideLines.Length );

						// Draw traffic guidance
						if ( options == null || options.ShowTrafficGuidance )
							TrafficGuidanceRendering.DrawTrafficGuidances( e.Context, e.Projection, airfield, airfield.Runways, guideLines, options,
								e.Fonts.SmallFont, renderer );
					}

					// Jump past all consecutive entities of the same type
					i = lastPosition;
				}
				else if ( !( entity is AirfieldNoiseSensitiveArea ) || options == null || options.ShowTrafficGuidance )
				{
					EntityRenderResult renderResult = RenderAirfieldDetail( airfield, airfield.Runways, e.Context, renderer, e.RenderingEnvironment, e.Projection, entity,
						e.Fonts, wind, false, e.Printing, options );

					if ( renderResult != null )
						e.AddResult( renderResult );

					if ( entity is AirfieldSurfaceDetail )
					{
						AirfieldSurfaceDetail surfaceDetail = (AirfieldSurfaceDetail) entity;

						// Outlines are collected only at 1:10000 or larger scales, and only for
						// paved and unpaved surfaces.
						if ( e.Projection.Scale <= 10000 && ShouldDrawOutlineAroundSurface( surfaceDetail.Surface ) )
							Drawing.ClipperBridge.AddPolygonsToPolygonList( groundSurfaces, e.RenderingEnvironment, e.Projection, (AreaGeometry) surfaceDetail.Geometry );
					}
				}
			}

			// Covers lists with no entity above layer 62, where the in-loop draw never ran.
			if ( !navaidsDrawn && groundSurfaces.Count != 0 )
				DrawGroundSurfaceOutlines( e.Context, groundSurfaces );

			// Aerial-photo mode returns null instead of runway information, and callers must allow
			// for that.
			if ( options != null && options.AerialPhotography )
				return null;

			// Draw runways
			return DrawRunways( e.Context, e.Projection, airfield, airfield.Runways, true );
		}

		/// <summary>
		/// Gets a value indicating whether a given mapped entity should be drawn on a native map (not ad chart, not aerial photography, not blank), in any context.
		/// </summary>
		/// <param name="entity">The mapped entity to check.</param>
		public static bool ShouldDrawMappedEntityOnNativeMap ( Entity entity )
		{
			// An allow-list for native maps. All 2D details other than these types, and business
			// markers, are excluded.
			return ( ( entity is AirfieldTrafficGuidance ) ||
				( entity is AirfieldNoiseSensitiveArea ) ||
				( entity is AirfieldLineLabel ) ||
				( entity is AirfieldTaxiwayCentreline ) ||
				( entity is AirfieldHold ) ||
				( entity is AirfieldMainPerimeter ) ||
				( entity is AirfieldSpotEntity && ( ( (AirfieldSpotEntity) entity ).Type == AirfieldSpotEntityType.FuelPump ||
				  ( (AirfieldSpotEntity) entity ).Type == AirfieldSpotEntityType.YellowC ||
				  ( (AirfieldSpotEntity) entity ).Type == AirfieldSpotEntityType.Windsock ||
				  ( (AirfieldSpotEntity) entity ).Type == AirfieldSpotEntityType.Freetext ) ) );
		}

		/// <summary>
		/// Touching surfaces are merged first, so one outline follows their combined edge instead
		/// of each piece.
		/// </summary>
		private static void DrawGroundSurfaceOutlines( DrawingContext context, List<List<ClipperLib.IntPoint>> outlinePolygons )
		{
			// Draw the outlines around things that need outlines (we group together touching ones so that the borders can get dashed in the right places and such)
			try
			{
				// Buffer the polygons to join runway/taxiway borders and remove concave points
				List<List<ClipperLib.IntPoint>> finalOutlinePolygons = Drawing.ClipperBridge.BufferPolygons( outlinePolygons, 0.1f );

				if ( finalOutlinePolygons.Count != 0 )
				{
					// Convert the polygons to PointFs, so that we can use them for drawing
					PointF[][] outlineShapes = new PointF[finalOutlinePolygons.Count][];

					for ( int i = 0; i < outlineShapes.Length; i++ )
						outlineShapes[i] = Drawing.ClipperBridge.IntPointsToPoints( finalOutlinePolygons[i] );

					// Draw the outlines
					foreach ( var outline in outlineShapes )
					{
						context.DrawPolygon( outline, null, new PelroZoPen( ColorUtility.FromArgb( 160, 105, 28 ) ) );
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Return whether or not the surface type supports an outline around it, in addition to the regular borders (e.g. paved, unpaved).
		/// </summary>
		private static bool ShouldDrawOutlineAroundSurface( AirfieldSurfaceType surface )
		{
			return surface == AirfieldSurfaceType.PavedMovementArea || surface == AirfieldSurfaceType.Unpaved;
		}

		/// <summary>
		/// Renders an airfield detail and returns its render result, if any
		/// </summary>
		/// <returns></returns>
		public static EntityRenderResult RenderAirfieldDetail( Aerodrome airfield, IEnumerable<Runway> runways, DrawingContext context, ChartRenderer renderer, MapRenderingEnvironment projectedDataCache, PortableProjection projection, Entity entity,
			FontCache fonts, WindInformation wind, bool draft, bool printing, AirfieldDetailRenderingOptions options )
		{
			EntityRenderResult renderResult = null;

			AirfieldDetail2D detail2D = entity as AirfieldDetail2D;
			AirfieldSpotEntity detail1D = entity as AirfieldSpotEntity;

			if ( detail2D != null )
			{
				renderResult = RenderAirfield2DDetail( airfield, runways, context, renderer, projectedDataCache, projection, detail2D, fonts, draft, printing, options );
			}
			else if ( detail1D != null )
			{
				renderResult = RenderAirfield1DDetail( context, projection, detail1D, fonts, wind );
			}

			return renderResult;
		}

		/// <summary>
		/// Renders a 2D airfield detail
		/// </summary>
		/// <returns></returns>
		private static EntityRenderResult RenderAirfield2DDetail( Aerodrome airfield, IEnumerable<Runway> runways, DrawingContext context, ChartRenderer renderer, MapRenderingEnvironment projectedDataCache, PortableProjection projection, AirfieldDetail2D detail,
			FontCache fonts, bool draft, bool printing, AirfieldDetailRenderingOptions options )
		{
			// These types have dedicated drawers and return early. The code below this switch
			// projects positions only for the remaining types.
			switch ( detail.Type )
			{
				case AirfieldDetail2DType.Surface:
					DrawAirfieldSurface( context, projectedDataCache, projection, (AreaGeometry) detail.Geometry, ( (AirfieldSurfaceDetail) detail ).Surface, AirfieldSurfaceBorderType.Unknown, draft, renderer );
					return null;
				case AirfieldDetail2DType.BorderedSurface:
					DrawAirfieldSurface( context, projectedDataCache, projection, (AreaGeometry) detail.Geometry, ( (AirfieldBorderedSurface) detail ).Surface, ( (AirfieldBorderedSurface) detail ).Border, draft, renderer );
					return null;
				case AirfieldDetail2DType.NoiseSensitiveArea:
					return DrawNoiseSensitiveArea( context, projectedDataCache, projection, airfield, (AirfieldNoiseSensitiveArea) detail );
				case AirfieldDetail2DType.MainPerimeter:
					// Aerial-photo mode draws the perimeter like draft, as an outline without
					// fill.
					return DrawMainPerimeter( context, projectedDataCache, projection, detail, draft || ( options != null && options.AerialPhotography ) );
				case AirfieldDetail2DType.Building:
					return DrawBuilding( context, projectedDataCache, projection, detail );
				case AirfieldDetail2DType.Hold:
					return DrawHold( context, projectedDataCache, projection, (AirfieldHold) detail, fonts.SmallFont, printing );
				case AirfieldDetail2DType.Text:
					return DrawLineLabel( context, projectedDataCache, projection, (AirfieldLineLabel) detail, fonts.SmallFont, draft, printing, options );
				case AirfieldDetail2DType.BorderLine:
					return DrawBorderLine( context, projectedDataCache, projection, detail, ( (AirfieldBorderLine) detail ).Border );
				case AirfieldDetail2DType.LeadInLine:
					TrafficGuidanceRendering.DrawTrafficGuidance( context, projection, runways, (AirfieldTrafficGuidance) detail, new AirfieldTrafficGuidance[] { (AirfieldTrafficGuidance) detail }, options,
						fonts.SmallFont, renderer );
					return null;
			}

			ReadOnlySpan<PointF> detailPositions = MapDrawingUtilities.ProjectPositions( projectedDataCache, projection, detail.Geometry );

			switch ( detail.Type )
			{
				case AirfieldDetail2DType.Runway:
					context.DrawLines( new PelroZoPen( ColorUtility.Orange ), detailPositions );
					break;
				case AirfieldDetail2DType.Hardpan:
					context.DrawPolygon( detailPositions, new PelroZoSolidBrush( ColorUtility.Black ), new PelroZoPen( ColorUtility.Yellow ) );
					break;
				case AirfieldDetail2DType.TaxiwayCentreline:
					DrawTaxiwayCentrelines( context, projectedDataCache, projection, new AirfieldTaxiwayCentreline[] { (AirfieldTaxiwayCentreline) detail } );
					break;
				case AirfieldDetail2DType.Unknown:
					if ( detail.Geometry is PolygonGeometry )
						context.DrawPolygon( detailPositions, null, new PelroZoPen( ColorUtility.Gray ) );
					else if ( detail.Geometry is PolylineGeometry )
						context.DrawLines( new PelroZoPen( ColorUtility.Gray ), detailPositions );
					break;
				// Types not named here are drawn only in draft, as dashed gray outlines.
				default:
					if ( draft )
					{
						if ( detail.Geometry is PolygonGeometry )
							context.DrawPolygon( detailPositions, null, new PelroZoPen( ColorUtility.Gray, PelroZoDashStyle.Dash ) );
						else if ( detail.Geometry is PolylineGeometry )
							context.DrawLines( new PelroZoPen( ColorUtility.Gray, PelroZoDashStyle.Dash ), detailPositions );
					}
					break;
			}

			return null;
		}

		private static EntityRenderResult DrawNoiseSensitiveArea ( DrawingContext context, MapRenderingEnvironment projectedDataCache, PortableProjection projection, Aerodrome airfield, AirfieldNoiseSensitiveArea nsa )
		{
			PelroZoBrush fill = new PelroZoSolidBrush ( ColorUtility.FromArgb ( 128, 255, 128, 128 ) );
			// Width is at least 1 px however small the scaled 0.25 mm becomes.
			PelroZoPen border = new PelroZoPen ( ColorUtility.FromArgb ( 255, 51 + 9, 0 + 0 * 4 ) , Math.Max ( ScaledRendering.MM ( 0.25f ), 1 ) );

			MapDrawingUtilities.DrawTwoDimensionalGeometry ( context, projectedDataCache, projection, nsa.Geometry, fill, border );

			// Records which aerodrome last drew this area. The hit-test result returned below
			// covers its whole geometry.
			nsa.LastDrawnAirfield = airfield;

			return EntityRenderResult.CreateHitTestAreaGeometry ( nsa, (AreaGeometry) nsa.Geometry );
		}

		private static void DrawTaxiwayCentrelines( DrawingContext context, MapRenderingEnvironment projectedDataCache, PortableProjection projection, AirfieldTaxiwayCentreline[] centrelines )
		{
			// Scale depending on zoom level
			float TaxiwayCentrelineWidth = ( projection.Scale <= 5000 ? ScaledRendering.MM( 0.5f ) : ScaledRendering.MM( 0.3f ) );
			float TaxiwayCentrelineOutlineWidth= TaxiwayCentrelineWidth + ScaledRendering.ThinPenSize * 2;

			// Draw taxiway centrelines
			PelroZoPen pen = context.ConfigureSharedPen( Color.Black, TaxiwayCentrelineOutlineWidth );
			pen.RoundEnds = true;

			foreach ( AirfieldTaxiwayCentreline centreline in centrelines )
			{
				MapDrawingUtilities.DrawTwoDimensionalGeometry( context, null, projection, centreline.Geometry, null, pen );
			}

			pen = context.ConfigureSharedPen( Color.Yellow, TaxiwayCentrelineWidth );
			pen.RoundEnds = true;

			foreach ( AirfieldTaxiwayCentreline centreline in centrelines )
			{
				MapDrawingUtilities.DrawTwoDimensionalGeometry( context, null, projection, centreline.Geometry, null, pen );
			}
		}

		private static void DrawLineWithinLine( DrawingContext context, ReadOnlySpan<PointF> parentLine, float parentLineThickness, float positionInParent, PelroZoPen pen )
		{
			// Shifts the 0 to 1 position within the parent so it is relative to the centreline,
			// from -0.5 to +0.5 of the thickness. Negative values lie on one side and positive on
			// the other.
			positionInParent -= 0.5f;

			// For each node in the array of points, calculate the angle of the line between it and the previous node,
			// and calculate the angle of the line between it and the next node
			// Once we have those angles, find out which of the two would place the line in front of the other
			// Once we know which line is closer to the screen, the line must be drawn either on the outside of our
			// turn (relative to our line) or the inside, depending on the angles
			// Finally, calculate the angle that this specific line fragment needs to be drawn at, and add a new
			// point to the array with the new line fragment's end - when all points are done, draw the inner line
			List<PointF> innerLine = new List<PointF>( parentLine.Length + 1 );

			// Needs at least two points, since the first point reads parentLine[i + 1].
			for ( int i = 0; i < parentLine.Length; i++ )
			{
				if ( i == 0 )
				{
					// Get the angle between this point and the next - we know that for the end point we draw it 90 degrees to the inner angle between this and the next point, but in or out depends on the circumstaces
					float angleBetweenCurrentPointAndNext = PolygonUtilities.GetAngleBetween( parentLine[i], parentLine[i + 1] );

					// Add the shifted point to the line we're drawing
					innerLine.Add( PolygonUtilities.GetCirclePoint( parentLine[i], parentLineThickness * positionInParent, angleBetweenCurrentPointAndNext + 90 ) );
				}
				else if ( i == parentLine.Length - 1 )
				{
					// This is the last point - get the angle between the last point and this one - draw in or out depends
					float angleBetweenLastPointAndCurrent = PolygonUtilities.GetAngleBetween( parentLine[i - 1], parentLine[i] );

					// Add the shifted point to the line we're drawing
					innerLine.Add( PolygonUtilities.GetCirclePoint( parentLine[i], parentLineThickness * positionInParent, angleBetweenLastPointAndCurrent + 90 ) );
				}
				else
				{
					// A regular point, so get the angle between the last point and this one, and between this point and the next and figure out which of the two angles will draw this line closer to the viewer
					float angleBetweenLastPointAndCurrent = PolygonUtilities.GetAngleBetween( parentLine[i - 1], parentLine[i] );
					float angleBetweenCurrentPointAndNext = PolygonUtilities.GetAngleBetween( parentLine[i], parentLine[i + 1] );
					// Unwraps the two bearings to within 180° of each other, so the turn angle is
					// signed and small. For example, 350° and 10° become 350° and 370°, a turn of
					// +20°.
					if ( angleBetweenCurrentPointAndNext < angleBetweenLastPointAndCurrent - 180 )
						angleBetweenCurrentPointAndNext += 360;
					if ( angleBetweenLastPointAndCurrent < angleBetweenCurrentPointAndNext - 180 )
						angleBetweenLastPointAndCurrent += 360;

					// The the inner angle (the one between the two) - this tells us the shape of the inner part of the turn's polygon
					double innerAngle = angleBetweenCurrentPointAndNext - angleBetweenLastPointAndCurrent;

					// Our range is 20 degrees to the left or 20 degrees to the right - if however our inner angle is bigger than this, that means this point's gradient is too sudden compared
					// to the points it is between - so 'killing' or just not rendering the line here fixes this issue, by not rendering the line
					if ( innerAngle < 160 && innerAngle > -160 )
					{
						// If the line the line is a left turn, we need to draw the line 'outside' the line (thus more than positionInParent units away) and vice versa if it is to the right
						if ( innerAngle >= 0 )
						{
							// On the outside of a bend the offset line gets two points, one per
							// segment normal, leaving a square-cut corner. On the inside it gets
							// one point on the bisector.
							if ( positionInParent < 0 )
							{
								innerLine.Add( PolygonUtilities.GetCirclePoint( parentLine[i], parentLineThickness * positionInParent, angleBetweenLastPointAndCurrent + 90 ) );
								innerLine.Add( PolygonUtilities.GetCirclePoint( parentLine[i], parentLineThickness * positionInParent, angleBetweenCurrentPointAndNext + 90 ) );
							}
							else
							{
								innerLine.Add( PolygonUtilities.GetCirclePoint( parentLine[i], parentLineThickness * positionInParent, ( angleBetweenLastPointAndCurrent + 90 ) + ( innerAngle / 2 ) ) );
							}
						}
						else
						{
							if ( positionInParent > 0 )
							{
								innerLine.Add( PolygonUtilities.GetCirclePoint( parentLine[i], parentLineThickness * positionInParent, angleBetweenLastPointAndCurrent + 90 ) );
								innerLine.Add( PolygonUtilities.GetCirclePoint( parentLine[i], parentLineThickness * positionInParent, angleBetweenCurrentPointAndNext + 90 ) );
							}
							else
							{
								innerLine.Add( PolygonUtilities.GetCirclePoint( parentLine[i], parentLineThickness * positionInParent, ( angleBetweenLastPointAndCurrent + 90 ) + ( innerAngle / 2 ) ) );
							}
						}
					}
					else
						return;
				}
			}

			// Draw the inner line
			context.DrawLines( pen, innerLine.ToArray() );
		}

		private static EntityRenderResult DrawHold( DrawingContext context, MapRenderingEnvironment projectedDataCache, PortableProjection projection, AirfieldHold hold, Font font, bool printing )
		{
			// Drawing variables
			ReadOnlySpan<PointF> detailPositions = MapDrawingUtilities.ProjectPositions( projectedDataCache, projection, hold.Geometry );
			// Undefined hold types draw only a thin outlined line, with no label.
			if ( !Enum.IsDefined( typeof( AirfieldHoldType ), hold.HoldType ) )
			{
				// Draw the locating line only
				PelroZoPen pen = new PelroZoPen( ColorUtility.Yellow, 1, ColorUtility.Black );
				context.DrawLines( pen, detailPositions );
				return null;
			}

			float MM2 = ScaledRendering.MM( 0.5f ) ;

			// Shorten the line (we extend it to assist the user in selecting holds in close quarters with taxiways), using the arrowhead size as a base for the pull-back distance
			PointF[] trimmedPoints = new PointF[detailPositions.Length];
			detailPositions.CopyTo( trimmedPoints );
			// Each end is pulled back 0.5 mm along its segment. Holds need at least two points.
			trimmedPoints[0] = PolygonUtilities.GetCirclePoint( detailPositions[0], MM2, PolygonUtilities.GetAngleBetween( detailPositions[1], detailPositions[0] ) );
			trimmedPoints[detailPositions.Length - 1] = PolygonUtilities.GetCirclePoint( detailPositions[detailPositions.Length - 1], MM2,
				PolygonUtilities.GetAngleBetween( detailPositions[detailPositions.Length - 2], detailPositions[detailPositions.Length - 1] ) );

			// Scale the thickness of the outer line dynamically - use a number derived from how zoomed in the chart is
			float lineThickness = Math.Max( ScaledRendering.MM( 1.75f ), (float) projection.RoughPixelsPerNauticalMile * 0.0016198704f );
			if ( hold.HoldType == AirfieldHoldType.Temporary )
				lineThickness /= 2;
			else if ( hold.HoldType == AirfieldHoldType.Extended )
				lineThickness *= 2;

			// Regardless of hold type, draw the surrounding thick line
			context.DrawLines( new PelroZoPen( ColorUtility.Black, lineThickness ), trimmedPoints );

			// Draw the inner lines the hold type requires
			switch ( hold.HoldType )
			{
				case AirfieldHoldType.StandardHold:

					// Normal holds draw a solid yellow line in one half of the band and a dashed
					// one in the other.
					DrawLineWithinLine( context, detailPositions, lineThickness, 0.75f, new PelroZoPen( ColorUtility.Yellow, lineThickness * 0.25f ) );
					DrawLineWithinLine( context, detailPositions, lineThickness, 0.25f, new PelroZoPen( ColorUtility.Yellow, lineThickness * 0.25f ) { DashStyle = PelroZoDashStyle.Dash } );

					break;

				case AirfieldHoldType.IntermediateRunwayHold:

					PelroZoPen outlinePen = new PelroZoPen( ColorUtility.Yellow, lineThickness * 0.25f );
					DrawLineWithinLine( context, detailPositions, lineThickness, 0.75f, outlinePen );
					DrawLineWithinLine( context, detailPositions, lineThickness, 0.25f, outlinePen );

					// If it's a lead-in line (has zero "area" extent), then we need to draw the hold marks crossing the line like an absolute hold, to find the center
					if ( detailPositions.Length == 2 )
					{
						float holdLineBearing = PolygonUtilities.GetAngleBetween( detailPositions[0], detailPositions[1] );
						float length = PolygonUtilities.CalculateDistance( detailPositions[0], detailPositions[1] );

						// Modify the starting point of our line, so that the lines we draw are centered
						PointF modifiedStartPoint = PolygonUtilities.GetCirclePoint( detailPositions[0], lineThickness * 0.25f, holdLineBearing - 90 );

						// 6 lines
						for ( int i = 0; i <= 5; i++ )
						{
							PointF center = PolygonUtilities.GetCirclePoint( modifiedStartPoint, length * ( (float) i / 5 ), holdLineBearing );

							// Work out the end point of the line
							PointF lineEnd = PolygonUtilities.GetCirclePoint( center, lineThickness * 0.5f, holdLineBearing + 90 );

							// Draw
							context.DrawLine( outlinePen, center, lineEnd );
						}
					}

					break;

				case AirfieldHoldType.Extended:

					// Extended holds draw four quarter-width lines at 1/8, 3/8, 5/8 and 7/8 across
					// the band. The outer two are dashed.
					DrawLineWithinLine( context, detailPositions, lineThickness, 0.125f, new PelroZoPen( ColorUtility.Yellow, lineThickness * 0.125f ) { DashStyle = PelroZoDashStyle.Dash } );
					DrawLineWithinLine( context, detailPositions, lineThickness, 0.375f, new PelroZoPen( ColorUtility.Yellow, lineThickness * 0.125f ) );
					DrawLineWithinLine( context, detailPositions, lineThickness, 0.625f, new PelroZoPen( ColorUtility.Yellow, lineThickness * 0.125f ) );
					DrawLineWithinLine( context, detailPositions, lineThickness, 0.875f, new PelroZoPen( ColorUtility.Yellow, lineThickness * 0.125f ) { DashStyle = PelroZoDashStyle.Dash } );

					break;

				case AirfieldHoldType.Temporary:

					context.DrawLines( new PelroZoPen( ColorUtility.Yellow, lineThickness * 0.5f ) { DashStyle = PelroZoDashStyle.Dash }, detailPositions );

					break;
			}

			if ( hold.Text.Length == 0 )
				return null;

			// Don't show the holding point label if the scale is above 1:10000, unless we're printing
			if ( projection.Scale > 10000 && !printing )
				return null;

			Color backColor = ColorUtility.Black;
			Color borderColor = ColorUtility.Yellow;
			Color textColor = ColorUtility.Yellow;

			// If it is a "temporary hold", don't use black backgrounds etc
			if ( hold.HoldType == AirfieldHoldType.Temporary )
			{
				backColor = ColorUtility.Red;
				borderColor = ColorUtility.Red;
				textColor = ColorUtility.White;
			}

			// Draw the hold point title
			Size textSize = context.MeasureText( hold.Text, font );
			// The box is at least as wide as it is tall, so short identifiers get a square.
			textSize.Width = Math.Max( textSize.Width, textSize.Height );

			PointF centerOfInnermostPoint = detailPositions[detailPositions.Length - 1];
			float rotationAngle = PolygonUtilities.GetAngleBetween( detailPositions[detailPositions.Length - 2], centerOfInnermostPoint );
			// FlipLabel moves the label from the last point to the first, pointing outwards from
			// that end.
			if ( hold.FlipLabel )
			{
				centerOfInnermostPoint = detailPositions[0];
				rotationAngle = PolygonUtilities.GetAngleBetween( detailPositions[1], centerOfInnermostPoint );
			}

			// The label centre sits 0.75 of the box's larger side beyond the chosen end.
			PointF targetCenter = PolygonUtilities.GetCirclePoint( centerOfInnermostPoint, Math.Max( textSize.Width, textSize.Height ) * 0.75f, rotationAngle );

			// Draw the background and border
			Rectangle newRect = new Rectangle( (int) targetCenter.X - ( textSize.Width / 2 ), (int) targetCenter.Y - ( textSize.Height / 2 ), textSize.Width, textSize.Height );
			newRect = newRect.InflateI( (int) ScaledRendering.MM( 0.5f ), (int) ScaledRendering.MM( 0.5f ) );
			context.DrawRectangle( newRect, new PelroZoSolidBrush( backColor ), new PelroZoPen( borderColor ) );

			// Draw the identifier at the end of the hold bar
			context.DrawText( hold.Text, font, newRect, TextHAlign.Center, TextVAlign.Middle, false, textColor, ColorUtility.Transparent );

			return null;
		}

		private static EntityRenderResult DrawLineLabel( DrawingContext context, MapRenderingEnvironment projectedDataCache, PortableProjection projection, AirfieldLineLabel label, Font font, bool draft, bool printing, AirfieldDetailRenderingOptions options )
		{
			// Line labels use the same 1:10000 limit, waived when printing.
			if ( projection.Scale > 10000 && !printing )
				return null;

			ReadOnlySpan<PointF> mappedPoints = MapDrawingUtilities.ProjectPositions( projectedDataCache, projection, label.Geometry );

			if ( draft )
				context.DrawLines( new PelroZoPen( ColorUtility.FromArgb( 64, ColorUtility.White ), PelroZoDashStyle.Dot ), mappedPoints );

			// Take a few things into account and create some dynamically changing variables here
			float arrowLineLength = Math.Max( ScaledRendering.MM( 0.5f ), projection.Metre * 2 );
			float arrowHeadSize = Math.Max( ScaledRendering.MM( 1 ), projection.Metre * 4 );

			// Measure the label, so that it can be positioned relative to the arrow
			Size labelSize = context.MeasureText( label.Text, font );

			// Draw the text along the path of the line
			// Draw an arrow pathing the line's route, and then draw a line in the middle of the line's route, slightly above it
			Color drawColor = ( options != null && options.AerialPhotography ? ColorUtility.White : ColorUtility.Black );
			switch ( label.LabelType )
			{
				case LineLabelType.Text:

					GeographyRendering.DrawTextAlongLine( context, label.Text, font, mappedPoints, drawColor, false );

					break;

				case LineLabelType.DownArrow:
				case LineLabelType.UpArrow:

					// Only the first and last points are used, so arrows are straight whatever
					// shape the line has.
					float angleOfLineTrue = PolygonUtilities.GetAngleBetween( mappedPoints[0], mappedPoints[mappedPoints.Length - 1] );

					// Get a point in the middle of the line
					PointF lineCenter = PolygonUtilities.GetCirclePoint( PolygonUtilities.GetCirclePoint( mappedPoints[0], PolygonUtilities.CalculateDistance( mappedPoints[0], mappedPoints[mappedPoints.Length - 1] ) / 2, angleOfLineTrue ), arrowLineLength / 2 + labelSize.Height / 2, label.LabelType == LineLabelType.UpArrow ? ( angleOfLineTrue - 90 ) : ( angleOfLineTrue + 90 ) );

					// Draw the arrow line
					context.DrawArrow( drawColor, mappedPoints[0], mappedPoints[mappedPoints.Length - 1], arrowLineLength, arrowHeadSize, arrowHeadSize * 2 );

					// Draw the text label above the line, in a vertically align position relative to the line
					IndependentText.DrawRotatedLabel( context, font, label.Text, lineCenter, angleOfLineTrue - 90, TextVAlign.Middle, drawColor, true );

					break;

				case LineLabelType.OneWay:

					float angleOfLine = PolygonUtilities.GetAngleBetween( mappedPoints[0], mappedPoints[mappedPoints.Length - 1] );
					// One-way labels sit behind the start point, half the text width plus the
					// arrow line length back.
					PointF labelCenter = PolygonUtilities.GetCirclePoint( mappedPoints[0], ( labelSize.Width / 2 + arrowLineLength ), angleOfLine + 180 );

					context.DrawArrow( drawColor, mappedPoints[0], mappedPoints[mappedPoints.Length - 1], arrowLineLength, arrowHeadSize, arrowHeadSize * 2 );
					IndependentText.DrawRotatedLabel( context, font, label.Text, labelCenter, angleOfLine - 90, TextVAlign.Middle, drawColor, true );

					break;
			}

			return null;
		}

		private static EntityRenderResult DrawBorderLine ( DrawingContext context, MapRenderingEnvironment projectedDataCache, PortableProjection projection, AirfieldDetail2D detail, AirfieldSurfaceBorderType border )
		{
			ReadOnlySpan<PointF> detailPositions = MapDrawingUtilities.ProjectPositions ( projectedDataCache, projection, detail.Geometry );

			// The hedgerow style draws a 0.5 mm band with ticks every 1 mm. It is handled here
			// because CreateBorderPen returns no pen for it.
			if ( border == AirfieldSurfaceBorderType.EmbankmentDitch )
			{
				// Create a scaled pen to use
				float barWidth = ScaledRendering.MM( 0.5f );
				Color backColor = ColorUtility.FromArgb( 127, 51, 0 );
				context.DrawLines ( new PelroZoPen ( backColor, barWidth ), detailPositions );
				PelroZoPen centerRenderingPen = new PelroZoPen ( backColor, 1 );
				GeographyRendering.DrawTicksAlongLine ( context, detailPositions, centerRenderingPen, ScaledRendering.MM( 1 ), barWidth * 1.5f, -barWidth * 3, RectangleF.Empty );
			}
			else
			{
				PelroZoPen pen = null;
				if ( border != AirfieldSurfaceBorderType.Unknown )
					pen = CreateBorderPen ( border );

				if ( pen != null )
					context.DrawLines ( pen, detailPositions );
			}

			return null;
		}

		public static EntityRenderResult DrawMainPerimeter ( DrawingContext context, MapRenderingEnvironment projectedDataCache, PortableProjection projection, AirfieldDetail2D detail, bool draft )
		{
			// Draw the boundary line around the main area
			MapDrawingUtilities.DrawTwoDimensionalGeometry ( context, projectedDataCache, projection, detail.Geometry,
				!draft ? new PelroZoSolidBrush ( ColorUtility.FromArgb ( 203, 228, 150 ) ) : null, new PelroZoPen ( ColorUtility.FromArgb ( 94, 171, 42 ),
				projection.Scale > 50000 ? 1 : Math.Max( 2.0f, projection.Metre * 4 ) ) );

			return null;
		}

		private static EntityRenderResult DrawBuilding( DrawingContext context, MapRenderingEnvironment projectedDataCache, PortableProjection projection, AirfieldDetail2D detail )
		{
			PelroZoSolidBrush buildingFill = new PelroZoSolidBrush ( ColorUtility.FromArgb ( 48, 49, 146 ) );
			// Building borders appear only at 1:15000 or larger.
			PelroZoPen buildingBorder = projection.Scale <= 15000 ? new PelroZoPen ( ColorUtility.FromArgb ( 99, 230, 255 ) ) : null;

			MapDrawingUtilities.DrawTwoDimensionalGeometry ( context, projectedDataCache, projection, detail.Geometry, buildingFill, buildingBorder );

			return null;
		}

		/// <summary>
		/// Draws an area making up a surface on an aerodrome
		/// </summary>
		private static void DrawAirfieldSurface( DrawingContext context, MapRenderingEnvironment projectedDataCache, PortableProjection projection, AreaGeometry geometry, AirfieldSurfaceType surface,
			AirfieldSurfaceBorderType border, bool draft, ChartRenderer renderer )
		{
			// Surface values from 128 upwards are ground cover types
			if ( (int) surface >= 128 )
			{
				GroundCoverType groundCover = (GroundCoverType) ( (int) surface - 128 );

				GeographyRendering.RenderGroundCover( context, projectedDataCache, projection, geometry, groundCover, false, 1, draft, renderer );
			}
			else
			{
				// Get the drawing brush and border
				PelroZoBrush drawingBrush = null;
				// Draft drops the fill. Without a border type it outlines the area in the surface
				// colour instead.
				if ( !draft )
					drawingBrush = new PelroZoSolidBrush( GetSurfaceColor( surface ) );
				PelroZoPen borderPen = null;
				if ( border != AirfieldSurfaceBorderType.Unknown )
					borderPen = CreateBorderPen( border );
				else if ( draft )
					borderPen = new PelroZoPen( GetSurfaceColor( surface ), 2 );

				// Draw the area onto the bitmap
				MapDrawingUtilities.DrawTwoDimensionalGeometry( context, projectedDataCache, projection, geometry, drawingBrush, borderPen );
			}
		}

		/// <summary>
		/// Gets the colour to draw the filling of a surface
		/// </summary>
		private static Color GetSurfaceColor( AirfieldSurfaceType surface )
		{
			switch ( surface )
			{
				// Unknown surfaces share the paved colour.
				default:
				case AirfieldSurfaceType.PavedMovementArea:
					return ColorUtility.FromArgb( 211, 185, 148 );
				case AirfieldSurfaceType.Unpaved:
					return ColorUtility.FromArgb( 191, 197, 204 );
				case AirfieldSurfaceType.GrassMovementArea:
					return ColorUtility.FromArgb( 146, 185, 99 );
				case AirfieldSurfaceType.Snow:
					return ColorUtility.FromArgb( 240, 240, 240 );
			}
		}

		/// <summary>
		/// Creates the border drawing pen for an airfield surface
		/// </summary>
		private static PelroZoPen CreateBorderPen( AirfieldSurfaceBorderType border )
		{
			switch ( border )
			{
				case AirfieldSurfaceBorderType.BlackFence:
					return new PelroZoPen( ColorUtility.Black );
				case AirfieldSurfaceBorderType.BrownFence:
					return new PelroZoPen( ColorUtility.Brown );
				case AirfieldSurfaceBorderType.Footpath:
					// DashedGray is a 25% alpha black dash. DashedDarkGreen, despite its name, is
					// drawn solid.
					return new PelroZoPen( ColorUtility.FromArgb( 64, ColorUtility.Black ), ScaledRendering.MM( 0.5f ) ) { DashStyle = PelroZoDashStyle.Dash };
				case AirfieldSurfaceBorderType.Hedge:
					return new PelroZoPen( ColorUtility.DarkGreen, ScaledRendering.MM( 0.5f ) );

				// No pen for these two types
				case AirfieldSurfaceBorderType.EmbankmentDitch:
				case AirfieldSurfaceBorderType.Unknown:
					return null;
			}

			return null;
		}

		/// <summary>
		/// Renders a 1D airfield detail
		/// </summary>
		/// <returns></returns>
		private static EntityRenderResult RenderAirfield1DDetail ( DrawingContext context, PortableProjection projection, Entity entity,
			FontCache fonts, WindInformation wind )
		{
			AirfieldSpotEntity spotEntity = (AirfieldSpotEntity) entity;

			try
			{
				// Work out radius - use the constant * some number derived from how zoomed in the user's chart is
				float radius = Math.Min( (float) ( (float) projection.RoughPixelsPerNauticalMile / 8f * 0.06 ), ScaledRendering.MM( 3 ) );

				// Draw the required dot depending on the type
				switch ( spotEntity.Type )
				{
					case AirfieldSpotEntityType.Windsock:
						return DrawWindsock( context, projection, radius * 2, fonts.SmallFont, (AirfieldWindsock) entity, wind );
					case AirfieldSpotEntityType.YellowC:
						DrawYellowC( context, projection.WorldToLocalPlatform( spotEntity.Position ), radius );
						break;
					case AirfieldSpotEntityType.FuelPump:
						DrawFuelPump( context, projection.WorldToLocalPlatform( spotEntity.Position ), radius * 0.8f );
						break;
					case AirfieldSpotEntityType.Freetext:
						DrawCharacterBox( context, projection.WorldToLocalPlatform( spotEntity.Position ), radius, ( (IAirfieldDetailText) entity ).Text, ColorUtility.Orange, ColorUtility.Black, ColorUtility.Black, true );
						break;
					case AirfieldSpotEntityType.Business:
						return DrawBusiness( context, projection.WorldToLocalPlatform( spotEntity.Position ), (AirfieldBusiness) entity, projection.Scale );
				}
			}
			catch ( Exception ex )
			{
				// Rethrows with the entity's position as the message, so a failing spot entity can
				// be found.
				throw new Exception ( spotEntity.Position.ToString (), ex );
			}

			return null;
		}

		/// <summary>
		/// Draws a business symbol and returns a rendering information object
		/// </summary>
		private static EntityRenderResult DrawBusiness( DrawingContext context, PointF point, AirfieldBusiness business, double scale )
		{
			// Calculate bubble size
			int size = (int) ScaledRendering.MM( scale <= 5000 ? 5 : 2 );
			int lineSize = (int) ScaledRendering.MM( 1 );
			int distance = (int) ScaledRendering.MM( 2.5f );

			// Calculate bubble
			RectangleF bubble = new RectangleF( point.X - ( size / 2 ) - lineSize, point.Y - size - ( lineSize * 2 ) - distance, size + ( lineSize * 2 ), size + ( lineSize * 2 ) );

			// Draw speech bubble
			SpeechBubbles.DrawSpeechBubble( context, bubble, point, UIElementSize.StandardPadding, PelroZoColorTable.NotamItemEBackgroundColor1, PelroZoColorTable.NotamItemEBackgroundColor2, PelroZoColorTable.NotamItemEBorderColor, Math.Max( ScaledRendering.MM( 0.25f ), 1 ) );

			if ( scale <= 5000 )
			{
				// Inflate rectangle
				bubble.Inflate( -lineSize, -lineSize );

				// Draw icons
				Image image = GetImageForBusinessType( business.BusinessType );
				if ( image != null )
					context.DrawImage( image, bubble );
			}

			// The hit area is the bubble rectangle. At large scales that rectangle has already
			// been shrunk by the margin.
			return EntityRenderResult.CreateHitTestRectangle( business, bubble );
		}

		/// <summary>
		/// Returns the image representing a supplied business type
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		private static Image GetImageForBusinessType( AirfieldBusinessType type )
		{
			switch ( type )
			{
				case AirfieldBusinessType.FlyingClub:
					return PelroZoGraphicResources.BusinessFlyingClubImage;
				case AirfieldBusinessType.CafeRestaurant:
					return PelroZoGraphicResources.BusinessRestaurantImage;
				default:
					return null;
			}
		}

		private static void DrawFuelPump(DrawingContext context, PointF position, float radius)
		{
			DrawCharacterBox(context, position, radius, "F", ColorUtility.Orange, ColorUtility.Black, ColorUtility.Black, false);
		}

		private static void DrawYellowC(DrawingContext context, PointF position, float radius)
		{
			DrawCharacterBox(context, position, radius, "C", ColorUtility.Yellow, ColorUtility.Black, ColorUtility.Black, false);
		}

		private static void DrawCharacterBox(DrawingContext context, PointF position, float radius, string s, Color backgroundColor, Color borderColor, Color textColor, bool circle)
		{
			// Points that cannot be projected come back as NaN and are skipped.
			if (float.IsNaN(position.X) || float.IsNaN(position.Y))
				return;

			if (radius < 6.0)
				return;

			try
			{
				// Round the coordinates to avoid anti-aliasing as much as possible, since we're drawing small sharp shapes!
				RectangleF rect = new RectangleF(position.X - radius, position.Y - radius, radius * 2F, radius * 2F).Round();

				PelroZoBrush fillBrush = new PelroZoSolidBrush(backgroundColor);
				PelroZoPen outlinePen = new PelroZoPen(borderColor);

				// Offset the coordinates to 'pixel center' - this stops clipping etc and fixes aliasing issues
				rect = new RectangleF ( rect.X + 0.5f, rect.Y + 0.5f, rect.Width, rect.Height );
				if (circle)
					context.DrawEllipse(rect, fillBrush, outlinePen);
				else
					context.DrawRectangle(rect, fillBrush, outlinePen);
				rect = new RectangleF(rect.X - 0.5f, rect.Y - 0.5f, rect.Width, rect.Height);

				// Get a font that fits inside 60% of the rectangle
				const string fontFamily = "Tahoma";
				FontStyle fontStyle = FontStyle.Bold;
				// The text is fitted to 60% of the box width. If no font fits, only the box is
				// drawn.
				using (Font renderFont = IndependentText.CreateFontToFitWidth(context.Graphics, fontFamily, fontStyle, rect.Width * 0.6f, s))
				{
					if (renderFont != null)
						IndependentText.DrawText(context.Graphics, s, renderFont, Rectangle.Round(rect), TextFormattingInformation.CentreCentreTextFormat, textColor);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Draws a windsock
		/// </summary>
		private static EntityRenderResult DrawWindsock( DrawingContext context, PortableProjection projection, float radius, Font font, AirfieldWindsock windsock, WindInformation wind )
		{
			EntityRenderResult result = null;

			// Draw nothing if the radius is too small
			if ( radius < 6 )
				return result;

			// Get position
			PointF position = projection.WorldToLocalPlatform( windsock.Position );
			PointF[] polygonPoints;

			// Use the wind if it has a true direction
			if ( wind != null && wind.DirectionType == WindDirectionType.Specific )
			{
				// Set the last wind so that the print dialog can use it
				windsock.LastDisplayedWind = wind;

				// Calculate sizes
				radius = ScaledRendering.MM( 5 );

				// Draw center
				context.DrawEllipse( new RectangleF( position.X - ( radius * 0.1f ), position.Y - ( radius * 0.1f ), radius * 0.2f, radius * 0.2f ), new PelroZoSolidBrush( ColorUtility.FromArgb ( 165, 42, 42 ) ), new PelroZoPen ( ColorUtility.Black ) );

				// Calculate sizes
				float fillSize = Math.Max( ScaledRendering.MM( (float) wind.Speed ) * 0.5f, ScaledRendering.MM( 1 ) );
				float stickHalfHeight = radius * 0.2f;

				// Calculate angle
				float angle = PolygonUtilities.GetAngleBetween( position, projection.WorldToLocalPlatform( GreatCircle.CalculatePosition( windsock.Position, wind.Direction + 180, 1 ) ) );

				// Calculate points
				PointF screenpoint = PolygonUtilities.GetCirclePoint( position, stickHalfHeight, angle );
				PointF targetCenter = PolygonUtilities.GetCirclePoint( screenpoint, fillSize, angle );

				// Draw windsock
				polygonPoints = new PointF[4];
				polygonPoints[0] = PolygonUtilities.GetCirclePoint( screenpoint, ( radius * 0.25f ), angle - 90 );
				polygonPoints[1] = PolygonUtilities.GetCirclePoint( targetCenter, ( radius * 0.1f ), angle - 90 );
				polygonPoints[2] = PolygonUtilities.GetCirclePoint( targetCenter, ( radius * 0.1f ), angle + 90 );
				polygonPoints[3] = PolygonUtilities.GetCirclePoint( screenpoint, ( radius * 0.25f ), angle + 90 );

				// Create results
				result = EntityRenderResult.CreateHitTestPolygon( windsock, polygonPoints );

				// Draw wind text
				string text = FormattingOptions.Default.ConvertSpeed( wind.Speed ).ToString( "0" ) + " " + FormattingOptions.Default.GetSpeedUnits();
				Size textSize = context.MeasureText( text, font );
				float rotationAngle = angle;
				PointF centerPoint = PolygonUtilities.GetCirclePoint( position, ( stickHalfHeight * 2 ) + ( textSize.Width / 2 ), angle + 180 );

				// Flip around text?
				rotationAngle = (float) BearingUtilities.Normalize( rotationAngle - 90 );
				if ( rotationAngle > 90 && rotationAngle < 270 )
					rotationAngle += 180;

				// Draw text
				IndependentText.DrawRotatedLabel( context, font, text, centerPoint, rotationAngle, TextVAlign.Middle, ColorUtility.Black );
			}
			else
			{
				// Make the last displayed wind null, so that we don't use it in the printing dialog
				windsock.LastDisplayedWind = null;

				// Draw base
				PelroZoPen pen = new PelroZoPen( ColorUtility.FromArgb( 169, 169, 169 ), radius * 0.02f );
				context.DrawEllipse( new RectangleF( position.X - ( radius * 0.3f ), position.Y - ( radius * 0.1f ), radius * 0.6f, radius * 0.2f ), null, pen );

				// Draw pole
				float stickWidth = radius * 0.1f;
				pen = new PelroZoPen( ColorUtility.FromArgb( 165, 42, 42 ), stickWidth );
				context.DrawLine( pen, position, new PointF( position.X, position.Y - radius ) );

				// Draw sock
				float halfWidth = radius * 0.3f;
				float halfHeight = halfWidth * 0.5f;
				float sockLength = radius;
				polygonPoints = new PointF[4];
				polygonPoints[0] = new PointF( position.X + stickWidth, position.Y - radius );
				polygonPoints[1] = new PointF( position.X + stickWidth + sockLength, ( position.Y - radius ) + ( halfWidth / 2 ) - ( halfHeight / 2 ) );
				polygonPoints[2] = new PointF( position.X + stickWidth + sockLength, ( position.Y - radius ) + ( halfWidth / 2 ) + ( halfHeight / 2 ) );
				polygonPoints[3] = new PointF( position.X + stickWidth, ( position.Y - radius ) + halfWidth );
			}

			// Draw sock
			try
			{
				// A failing gradient fill is ignored. The outline below is still drawn.
				context.DrawGradient( polygonPoints, polygonPoints[0], polygonPoints[3], new Color[] { ColorUtility.AdjustColorBrightness( ColorUtility.Orange, 40 ), ColorUtility.AdjustColorBrightness( ColorUtility.Orange, -30 ) }, new float[] { 0, 1 } );
			}
			catch
			{
			}

			context.DrawPolygon( polygonPoints, null, new PelroZoPen( ColorUtility.FromArgb( 64, 64, 64 ), 1 ) );

			return result;
		}

		/// <summary>
		/// Draws any required runway outlines, surfaces and text
		/// </summary>
		/// <param name="context">The drawing context to draw onto</param>
		/// <param name="projection"></param>
		/// <param name="airfield"></param>
		/// <param name="removeEstimatedRunways">If true, then we will check to see if we can get away and remove any estimate runways with no defined thresholds, if we have drawn one with some defined, using the longest one if there are none with defined points.</param>
		public static List<RunwayDrawingInformation> DrawRunways ( DrawingContext context, PortableProjection projection, Aerodrome airfield, IEnumerable<Runway> runways, bool removeEstimatedRunways )
		{
			// Get a list of the runways on the airfield
			List<RunwayDrawingInformation> runwayDrawingInformation = new List<RunwayDrawingInformation>();

			// Keep track of the number of runways that were mapped precisely, versus were just estimated
			int runwaysMappedPrecisely = 0;
			int runwaysMappedApproximately = 0;

			// Create runway drawing information objects for all runways
			foreach ( Runway runway in runways )
			{
				RunwayDrawingInformation newInformation = CreateRunwayDrawingInformation( projection, airfield, runway );

				// Was the creation successful?
				if ( newInformation != null )
				{
					// Add the information to our list
					runwayDrawingInformation.Add( newInformation );

					// Change the tally
					if ( !newInformation.MappedPrecisely )
						runwaysMappedApproximately++;
					else if ( newInformation.MappedPrecisely )
						runwaysMappedPrecisely++;
				}
			}

			// Remove the estimated runways? (and do we need to?)
			if ( removeEstimatedRunways )
			{
				// Determine what runways are 'correct', and which ones are estimated and need to be removed
				if ( runwaysMappedApproximately != 0 && runwaysMappedPrecisely != 0 )
				{
					// Remove all approximated runways
					RemoveEstimatedRunways ( runwayDrawingInformation, null );
				}
				else if ( runwaysMappedApproximately > 1 )   // Only needed when there is more than one estimated runway
				{
					// Keep the longest runway, and remove information on all other estimated runways
					RemoveEstimatedRunways ( runwayDrawingInformation, airfield.LongestRunway );
				}
			}

			// Sort the runway drawing information by draw order (the runway.SortOrder field)
			runwayDrawingInformation.Sort ( delegate ( RunwayDrawingInformation rdi1, RunwayDrawingInformation rdi2 )
			{
				return rdi1.runway.SortOrder.CompareTo ( rdi2.runway.SortOrder );
			} );

			// Now we have the information up-to-date, draw the surfaces of the runways
			// Out of memory conditions are caught and ignored
			try
			{
				DrawRunwayShapes( context, runwayDrawingInformation );
			}
			catch ( OutOfMemoryException )
			{
			}

			// Set hinting, which only a GDI+ Graphics has (a canvas, as the printed page's, has none)
			Graphics graphics = context.Graphics;
			TextRenderingHint originalTextRenderingHint = graphics != null ? graphics.TextRenderingHint : TextRenderingHint.SystemDefault;
			if ( graphics != null )
				graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

			// Now draw the markings and text, if appropriate
			if ( projection.Scale <= 25000 )
				DrawRunwayMarkings( context, runwayDrawingInformation, true );

			if ( graphics != null )
				graphics.TextRenderingHint = originalTextRenderingHint;

			// Indicate that renderings were completed
			return runwayDrawingInformation;
		}

		/// <summary>
		/// Draws the runway markings from the RunwayDrawingInformation
		/// </summary>
		public static void DrawRunwayMarkings ( DrawingContext context, List<RunwayDrawingInformation> rdis, bool drawDimensions )
		{
			// Now we have the information up-to-date, draw the 'dressings' of the runways if there is space - e.g. displaced thresholds, identifiers, centrelines, info around centreline, such as the length and width and surface type used
			foreach ( RunwayDrawingInformation rdi in rdis )
			{
				// Disused runways get no thresholds, identifiers, centreline or dimensions.
				if ( rdi.runway.Disused )
					continue;

				// If there is a base displacement then draw it
				if ( rdi.baseEndPoint != rdi.baseThresholdPoint )
					DrawDisplacedThresholdMarkings ( context, rdi.textColor, rdi.baseEndPoint, rdi.baseThresholdPoint, rdi.runwayWidthInPixels,
						rdi.runway.BaseThresholdDisplacementMetres );

				// If there is a far displacement then draw it
				if ( rdi.farEndPoint != rdi.farThresholdPoint )
					DrawDisplacedThresholdMarkings ( context, rdi.textColor, rdi.farEndPoint, rdi.farThresholdPoint, rdi.runwayWidthInPixels,
						rdi.runway.FarThresholdDisplacementMetres );

				// Draw the relevant text and centerline between the two points if there is enough space
				PointF centralLineBasePoint = rdi.baseThresholdPoint;
				PointF centralLineFarPoint = rdi.farThresholdPoint;
				// Starts as the full end-to-end length. Each identifier's height is subtracted so
				// that the dimension text and centreline only appear in the space left between
				// labels.
				float distance = PolygonUtilities.CalculateDistance ( rdi.baseEndPoint, rdi.farEndPoint );

				// Draw the first threshold if necessary
				string baseText = GetRunwayIdentifierWithNewline(rdi.runway.BaseIdentifier);
				using ( Font font = CreateRunwayDesignatorFont ( context, rdi.runwayWidthInPixels, baseText ) )
				{
					if ( font != null )
					{
						// Draw the text vertically just above the runway threshold
						Size labelRenderedSize = IndependentText.DrawRotatedLabel ( context, font, baseText, rdi.baseThresholdPoint,
							rdi.angle, TextVAlign.Bottom, rdi.textColor );

						// Modify the distance between the two points, and change the centerline drawing base point to account for the text
						centralLineBasePoint = PolygonUtilities.GetCirclePoint ( centralLineBasePoint, labelRenderedSize.Height, rdi.angle );
						distance -= labelRenderedSize.Height;

						// Draw only required if there was an identifier for the far side
						if ( rdi.runway.FarIdentifier.Length != 0 )
						{
							string farText = GetRunwayIdentifierWithNewline(rdi.runway.FarIdentifier);
							Size labelRenderedSize2 = IndependentText.DrawRotatedLabel ( context, font, farText, rdi.farThresholdPoint,
								rdi.angle + 180, TextVAlign.Bottom, rdi.textColor );
							centralLineFarPoint = PolygonUtilities.GetCirclePoint ( centralLineFarPoint, labelRenderedSize2.Height, rdi.angle + 180 );
							distance -= labelRenderedSize2.Height;
						}
					}
				}

				// Draw dimensions line only if there is enough room
				if ( distance >= ScaledRendering.MM( 10 ) )
				{
					// Draw centerline only for surfaces that have one, and only if it is mapped precisely
					if ( ShouldDrawCentrelinesForSurface ( rdi.runway.SurfaceType ) && rdi.MappedPrecisely )
					{
						// Create and scale the pen accordingly
						float lineThickness = rdi.runwayWidthInPixels * 0.05f;
						if ( lineThickness >= 1 )
						{
							PelroZoPen penCentral = new PelroZoPen ( ColorUtility.FromArgb ( 128, rdi.borderColor ), lineThickness ) { DashStyle = PelroZoDashStyle.Dash12_10 };
							context.DrawLine ( penCentral, centralLineBasePoint, centralLineFarPoint );
						}
					}
				}

				// Draw the length and width in the center of the centerline between base and far
				string text = FormattingOptions.Default.FormatLength ( rdi.runway.Length, false );
				// Units are appended only after a single length. With a width, the units come from
				// FormatLength called with false, as shown.
				if ( !rdi.runway.HasWidth )
					text += FormattingOptions.Default.GetLengthUnits ();
				else
					text += " x " + FormattingOptions.Default.FormatLength ( rdi.runway.Width, false );
				using ( Font font = CreateRunwayDimensionsFont ( context, rdi.runwayWidthInPixels ) )
				{
					if ( font != null )
					{
						Size textSize = context.MeasureText ( text, font );
						// Uses the non-short-circuit &, so both sides are always evaluated. The
						// label is drawn only when it fits the remaining length and dimensions are
						// requested.
						if ( distance >= textSize.Width & drawDimensions )
						{
							// Calculate the middle of the runway
							PointF markingPoint = PolygonUtilities.GetCirclePoint ( rdi.baseThresholdPoint,
								PolygonUtilities.CalculateDistance ( rdi.baseThresholdPoint, rdi.farThresholdPoint ) / 2,
								PolygonUtilities.GetAngleBetween ( rdi.baseThresholdPoint, rdi.farThresholdPoint ) );

							// Calculate the ends of the label's background, which is 1 mm either side of the text
							PointF leftRectangleSide = PolygonUtilities.GetCirclePoint ( markingPoint, ( textSize.Width / 2 ) +
								ScaledRendering.MM( 1 ), rdi.angle - 180 );
							leftRectangleSide = PolygonUtilities.GetCirclePoint ( leftRectangleSide, textSize.Height * 0.3f, rdi.angle - 90 );
							PointF rightRectangleSide = PolygonUtilities.GetCirclePoint ( leftRectangleSide, textSize.Width + ScaledRendering.MM( 2 ), rdi.angle );

							// Draw the polygon filling color - fills from 30% down to 60% down
							PointF[] polygon = new PointF[] { leftRectangleSide, rightRectangleSide, PolygonUtilities.GetCirclePoint ( rightRectangleSide, textSize.Height * 0.6f, rdi.angle + 90 ), PolygonUtilities.GetCirclePoint ( leftRectangleSide, textSize.Height * 0.6f, rdi.angle + 90 ) };
							context.DrawPolygon ( polygon, new PelroZoSolidBrush ( ColorUtility.AdjustColorBrightness ( rdi.fillColor, 30 ) ), null );

							// Draw the main text
							IndependentText.DrawRotatedLabel ( context, font, text, markingPoint, rdi.angle - 90, TextVAlign.Middle, rdi.textColor, true );
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns whether or not the surface of this runway is one that is appropriate, on a chart, to draw the centreline on.
		/// </summary>
		/// <returns></returns>
		private static bool ShouldDrawCentrelinesForSurface ( RunwaySurfaceType surface )
		{
			switch ( surface )
			{
				case RunwaySurfaceType.Paved:
				case RunwaySurfaceType.Unknown:

					return true;

				default:
					break;
			}

			return false;
		}

		/// <summary>
		/// Returns a string the includes a newline after the first two digits of the runway designator if it is longer than two characters - otherwise, returns the designator unchanged
		/// </summary>
		/// <param name="designator">The runway designator to base the string on.</param>
		/// <returns></returns>
		public static string GetRunwayIdentifierWithNewline ( string designator )
		{
			string newLine = Environment.NewLine;

			// Add the new line after the first two digits if there were more than two digits
			if ( designator.Length > 2 && char.IsDigit( designator, 0 ) && char.IsDigit( designator, 1 ) )
				return designator.Substring ( 0, 2 ) + newLine + designator.Substring( 2 );
			else
				return designator;
		}

		/// <summary>
		/// Draws displaced threshold markings, which include a bar separating the displaced part of the runway from the actual thresholds, and a series of arrows pointing down the runway
		/// </summary>
		private static void DrawDisplacedThresholdMarkings ( DrawingContext context, Color markingColor, PointF endPoint, PointF thresholdPoint, float runwayWidthInPixels, float displacementMetres )
		{
			// Draw a perpendicular line across the runway at the threshold
			float angle = PolygonUtilities.GetAngleBetween ( endPoint, thresholdPoint );

			// Draw the line, which spans the runway width
			PelroZoPen penDashes = new PelroZoPen ( markingColor, Math.Max( 2f, ScaledRendering.MM( 0.5f ) ) ) ;
			context.DrawLine ( penDashes, PolygonUtilities.GetCirclePoint ( thresholdPoint, runwayWidthInPixels / 2, angle - 90 ), PolygonUtilities.GetCirclePoint ( thresholdPoint, runwayWidthInPixels / 2, angle + 90 ) );

			// Draw the arrows too, only if there is at least 50m of displacement
			if ( displacementMetres >= 50 )
			{
				// Calculate how many arrows we're going to draw on the measured distance between the two points
				float distance = PolygonUtilities.CalculateDistance ( endPoint, thresholdPoint ) ;
				// One arrow per full 55 m, with at least one. For example, 170 m gives 3 arrows,
				// each centred in a third of the on-screen displaced length.
				int numberOfArrows = (int)Math.Max ( (Math.Floor ( displacementMetres / ( 55F ))), 1 );
				float distancePerArrow = ( distance / numberOfArrows );

				// The dimensions of the arrows, derived from the runway width
				float arrowThickness = Math.Max( runwayWidthInPixels * 0.05f, 1 );
				float arrowSize = runwayWidthInPixels * 0.1f;

				// Only draw the arrows if they are large enough
				if ( arrowSize >= ScaledRendering.MM( 0.2f ) )
				{
					// Draw the arrows
					for ( int i = 0 ; i < numberOfArrows ; ++i )
					{
						// Calculate where to draw
						PointF position = PolygonUtilities.GetCirclePoint ( endPoint, distancePerArrow * ( (float) i + 0.5F), angle );

						// Draw an arrow
						PointF startPoint = PolygonUtilities.GetCirclePoint ( position, distancePerArrow * 0.25f , angle - 180 );
						// Mirrors startPoint through the arrow's centre, so each arrow spans half
						// its slot, centred in it.
						PointF endPoint2 = new PointF ( position.X + ( position.X - startPoint.X ), position.Y + ( position.Y - startPoint.Y ) );
						context.DrawArrow ( markingColor, startPoint, endPoint2, arrowThickness, arrowSize, distancePerArrow * 0.17f );
					}
				}
			}
		}

		/// <summary>
		/// Creates the runway dimensions font.
		/// </summary>
		private static Font CreateRunwayDimensionsFont ( DrawingContext context, float runwayWidthInPixels )
		{
			// Get the size required
			float desiredHeight = runwayWidthInPixels * 0.5f;

			// Try to create font with normal height
			Font font = FontSizing.CreateReadingFont( SdFontSize.Small );
			// The standard small reading font is kept if its measured height fits half the runway
			// width. Otherwise a font is sized to that height.
			if ( context.MeasureText( "AaBbCc", font ).Height <= desiredHeight )
			{
				return font;
			}

			// Otherwise, try to create a smaller font to fit the height
			font.Dispose();
			return IndependentText.CreateFontToFitHeight ( context, FontSizing.ReadingFontFamily, FontStyle.Regular, desiredHeight, "AaBbCc" );
		}

		/// <summary>
		/// Creates the runway designator (first designator / number) font.
		/// </summary>
		private static Font CreateRunwayDesignatorFont ( DrawingContext context, float runwayWidthInPixels, string designator )
		{
			// The minimum font size that we return under normal circumstances
			const float minimumSize = 6f;

			// Try to create font that fits 60% of the runway
			Font result = IndependentText.CreateFontToFitWidth ( context.Graphics, numbersFontName, FontStyle.Bold, runwayWidthInPixels * 0.6f, designator );

			// Was the font creation successful, and is the font not too small?
			if ( result != null )
			{
				// Yes it was, so if we're not too small just return
				if ( result.Size >= minimumSize )
					return result;

				// Otherwise, dispose the font because we're going to create a new one
				result.Dispose ();
			}

			// Create a font that is the size of the runway (minus the 1px margin from edges)
			result = IndependentText.CreateFontToFitWidth ( context.Graphics, numbersFontName, FontStyle.Bold, runwayWidthInPixels - 2f, designator );

			return result;
		}

		/// <summary>
		/// Draws runway outlines using an array of RunwayDrawingInformation objects
		/// </summary>
		/// <param name="context"></param>
		/// <param name="rdis"></param>
		public static void DrawRunwayShapes ( DrawingContext context, List<RunwayDrawingInformation> rdis )
		{
			// Firstly, draw all the runway borders as their own polygon, so that their joints are beveled
			// Look at all the runways that have borders and draw them (only if they are 1.5mm wide, to reduce scale issues for really small ones)
			foreach (RunwayDrawingInformation rdi in rdis)
			{
				// Skip runways that are too narrow
				if ( rdi.runwayWidthInPixels < ScaledRendering.MM ( 1.5f ) )
					continue;

				// Scale the border with the runway width
				float borderLineMinSize = Math.Max(rdi.runwayWidthInPixels * 0.08f, 2);

				// Draw the border
				PelroZoPen borderPen = new PelroZoPen(rdi.borderColor, borderLineMinSize);
				// Disused runways get a dashed border only. The fill and highlight loops skip
				// them, so they appear as outlines.
				if ( rdi.runway.Disused )
					borderPen.DashStyle = PelroZoDashStyle.Dash;

				context.DrawPolygon(rdi.polygon, null, borderPen);
			}

			// Now draw the fillings, which don't have any borders
			foreach (RunwayDrawingInformation rdi in rdis)
			{
				// Skip the disused runways
				if ( rdi.runway.Disused )
					continue;

				context.DrawPolygon(rdi.polygon, new PelroZoSolidBrush(rdi.fillColor), null);
			}

			// Once all the background colors are drawn, draw the 'highlight' for each runway - a polygon rectangle drawn from one end to the other (to put a shine on the runway)
			foreach (RunwayDrawingInformation rdi in rdis)
			{
				// Skip the disused runways
				if ( rdi.runway.Disused )
					continue;

				// Draw a highlight on the surface of the runway - do this by creating a new color, which is the FillColor lighted by 30%
				Color runwayShine = ColorUtility.AdjustColorBrightness(rdi.fillColor, 30);
				Color runwayShine0Percent = ColorUtility.FromArgb(128, runwayShine);
				Color runwayShine100Percent = ColorUtility.FromArgb(0, runwayShine);

				// For a horizontal gradient we need to use the four outside points
				PointF gradientBasePointCenter = PolygonUtilities.GetCirclePoint(rdi.polygon[0], PolygonUtilities.CalculateDistance(rdi.polygon[0], rdi.polygon[1]) / 2, rdi.angle);
				PointF gradientFarPointCenter = PolygonUtilities.GetCirclePoint(gradientBasePointCenter, rdi.runwayWidthInPixels, rdi.angle + 90);

				// Circular precision issues fix; round to three points after the decimal point, which is probably smaller than a pixel's precision
				gradientFarPointCenter.X = (float)Math.Round(gradientFarPointCenter.X, 3);
				gradientFarPointCenter.Y = (float)Math.Round(gradientFarPointCenter.Y, 3);

				// Draw the runway highlight gradient
				context.DrawGradient(rdi.polygon, gradientBasePointCenter, gradientFarPointCenter, new Color[] { runwayShine100Percent, runwayShine0Percent, runwayShine, runwayShine, runwayShine0Percent, runwayShine100Percent }, new float[] { 0, 0.1f, 0.3f, 0.7f , 0.9f, 1f});
			}
		}

		private static void RemoveEstimatedRunways(List<RunwayDrawingInformation> rdis, Runway notThisOne)
		{
			// Remove all estimated runways from the RDI list, except for 'this one', the runway parameter supplied by this function already
			for (int i = rdis.Count - 1; i >= 0; i--)
			{
				// Compares by reference, so only the exact Runway instance passed as notThisOne
				// survives. A null notThisOne removes every runway that was not mapped precisely.
				if (!rdis[i].MappedPrecisely && ((object)rdis[i].runway) != ((object)notThisOne))
					rdis.RemoveAt(i);
			}
		}

		/// <summary>
		/// Creates the rendering information object for one runway, and reports the bearing back. Returns null if the bearing could not be calculated.
		/// </summary>
		private static RunwayDrawingInformation CreateRunwayDrawingInformation( PortableProjection projection, Aerodrome airfield, Runway runway )
		{
			// Work out the true bearing of the runway
			float trueBearing = runway.EstimateBaseTrueBearing( airfield.Position );

			// Not a valid true bearing? Skip it
			if ( double.IsNaN( trueBearing ) )
				return null;

			// Check if mapped to a 'true' (actual, reliable) specific bearing
			bool mappedPrecisely = EarthPosition.IsValid( runway.BaseThresholdPosition ) && EarthPosition.IsValid( runway.FarThresholdPosition );

			// Get the base/far position, estimating them if there are none
			EarthPosition basePosition = runway.BaseThresholdPosition ;
			// A runway may have one threshold known and the other estimated. Each missing end is
			// placed half the runway length from the aerodrome position, along the estimated
			// bearing. For example, a 1000 m runway puts each estimated end 500 / 1852 ≈ 0.27 NM
			// from the aerodrome position.
			if ( basePosition == EarthPosition.Unknown ) 
				basePosition = GreatCircle.CalculatePosition( airfield.Position, (double) ( trueBearing - 180 ), ( runway.Length / 2f ) / 1852.0 );
			EarthPosition farPosition = runway.FarThresholdPosition ;
			if ( farPosition == EarthPosition.Unknown ) 
				farPosition = GreatCircle.CalculatePosition( airfield.Position, (double) trueBearing, ( runway.Length / 2f ) / 1852.0 );

			// Transform the base/far positions to local position points
			PointF baseScreenPoint = projection.WorldToLocalPlatform( basePosition );
			PointF farScreenPoint = projection.WorldToLocalPlatform( farPosition );

			// Work out dimensions - first, the width
			float runwayWidth = (runway.HasWidth ? runway.Width : 18f);	// Estimate 18m if the width is unknown
			EarthPosition widthBasePosition = GreatCircle.CalculatePosition( basePosition, trueBearing - 90, ( runwayWidth / 1852.0 ) );
			float pixelRunwayWidth = PolygonUtilities.CalculateDistance( baseScreenPoint, projection.WorldToLocalPlatform( widthBasePosition ) );
            // Clamped to at least 2 px so that very small scales still give a visible,
            // non-degenerate polygon.
            pixelRunwayWidth = Math.Max(pixelRunwayWidth, 2);

			float angle = PolygonUtilities.GetAngleBetween( baseScreenPoint, farScreenPoint );

			// Work out the endpoint and startpoint of the runway once weve taken into account the runway displacement
			PointF newBaseScreenPoint = baseScreenPoint;
			PointF newFarScreenPoint = farScreenPoint;

			// The threshold points stay where they are. The end points move outwards, away from
			// the far end for the base and beyond the far end for the far side. The displaced
			// section therefore lies between end and threshold, which DrawRunwayMarkings relies
			// on.
			if ( runway.BaseThresholdDisplacement != 0 )
			{
				// Base
				EarthPosition displacedBasePoint = GreatCircle.CalculatePosition( basePosition, trueBearing - 180, ( runway.BaseThresholdDisplacementMetres / 1852f ) );
				float displacementInPixels = PolygonUtilities.CalculateDistance( baseScreenPoint, projection.WorldToLocalPlatform( displacedBasePoint ) );
				newBaseScreenPoint = PolygonUtilities.GetCirclePoint( newBaseScreenPoint, displacementInPixels, angle - 180 );
			}

			if ( runway.FarThresholdDisplacement != 0 )
			{
				// Far
				EarthPosition displacedFarPoint = GreatCircle.CalculatePosition( farPosition, trueBearing, ( runway.FarThresholdDisplacementMetres / 1852f ) );
				float displacementInPixels = PolygonUtilities.CalculateDistance( farScreenPoint, projection.WorldToLocalPlatform( displacedFarPoint ) );
				newFarScreenPoint = PolygonUtilities.GetCirclePoint( newFarScreenPoint, displacementInPixels, angle );
			}

			// Calculate our polygon, by shifting the baseScreenPoint and farScreenPoiint by runwayWidth / 2, perpendicular to the angle
			PointF[] corners = new PointF[]
			{
				PolygonUtilities.GetCirclePoint( newBaseScreenPoint, pixelRunwayWidth / 2, angle - 90 ),
				PolygonUtilities.GetCirclePoint( newFarScreenPoint, pixelRunwayWidth / 2, angle - 90 ),
				PolygonUtilities.GetCirclePoint( newFarScreenPoint, pixelRunwayWidth / 2, angle + 90 ),
				PolygonUtilities.GetCirclePoint( newBaseScreenPoint, pixelRunwayWidth / 2, angle + 90 )
			};

			// Based on the runway type, the border color will be different
			Color runwayFillColor, runwayBorderColor, textColor;
			GetRunwayColors( runway.SurfaceType, out runwayFillColor, out runwayBorderColor, out textColor );

			// If this runway was not mapped accurately, draw it in red
			if ( !mappedPrecisely )
				runwayBorderColor = ColorUtility.Red;

			return new RunwayDrawingInformation( mappedPrecisely )
			{
				angle = angle,
				borderColor = runwayBorderColor,
				fillColor = runwayFillColor,
				textColor = textColor,
				baseThresholdPoint = baseScreenPoint,
				farThresholdPoint = farScreenPoint,
				baseEndPoint = newBaseScreenPoint,
				farEndPoint = newFarScreenPoint,
				polygon = corners,
				basePosition = basePosition,
				farPosition = farPosition,
				runway = runway,
				runwayWidthInPixels = pixelRunwayWidth
			};
		}
		
		/// <summary>
		/// Text is white unless a surface type sets another colour. Unlisted types fall to brown
		/// with a sandy border.
		/// </summary>
		public static void GetRunwayColors ( RunwaySurfaceType runwaySurfaceType, out Color fillColor, out Color borderColor, out Color textColor )
		{
			textColor = ColorUtility.White;
			switch ( runwaySurfaceType )
			{
				case RunwaySurfaceType.Paved:
					fillColor = ColorUtility.FromArgb ( 50, 50, 50 );
					borderColor = ColorUtility.White;
					break;
				case RunwaySurfaceType.Unknown:
					fillColor = ColorUtility.FromArgb ( 120, 120, 120 );
					borderColor = ColorUtility.White;
					break;
				case RunwaySurfaceType.Grass:
					fillColor = ColorUtility.FromArgb ( 50 + 56, 112 + 39, 14 + 50 );
					borderColor = ColorUtility.FromArgb ( 155 + 100, 255, 128 );
					break;
				case RunwaySurfaceType.Snow:
					fillColor = ColorUtility.White;
					borderColor = ColorUtility.Gray;
					textColor = ColorUtility.Black;
					break;
				case RunwaySurfaceType.Water:
					fillColor = ColorUtility.FromArgb ( 207, 236, 251 );
					borderColor = ColorUtility.FromArgb ( 159, 206, 249 );
					textColor = ColorUtility.FromArgb ( 86, 161, 247 );
					break;
				case RunwaySurfaceType.Undefined:
					fillColor = ColorUtility.FromArgb ( 244, 164, 96 );
					borderColor = ColorUtility.Brown;
					textColor = ColorUtility.Brown;
					break;
				default:
					fillColor = ColorUtility.Brown;
					borderColor = ColorUtility.FromArgb ( 244, 164, 96 );
					break;
			}
		}
	}
}
