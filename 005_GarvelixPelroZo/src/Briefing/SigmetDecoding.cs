using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Scraping;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Decodes the lateral extent of a warning from its free text; each decoder returns on its
	/// first match, so the order of the checks sets the priority.
	/// </summary>
	internal static class SigmetDecoding
	{
#if false // Second copy of AbbreviationEntry (SigmetCasing in Sigmet.cs), out of the build: nothing here uses it.
		private struct AbbreviationEntry
		{
			public string Abbreviation;

			public string Expansion;

			public AbbreviationEntry(string abbreviation, string expansion)
			{
				Abbreviation = abbreviation;
				Expansion = expansion;
			}

			public AbbreviationEntry(string abbreviation)
				: this(abbreviation, null)
			{
			}

			/// <summary>
			/// Splits "ABBR^expansion" at the first caret; with no caret the whole entry is the
			/// abbreviation and the expansion stays null.
			/// </summary>
			public static AbbreviationEntry Parse(string entry)
			{
				int num = entry.IndexOf('^');
				if (num == -1)
				{
					return new AbbreviationEntry(entry);
				}
				return new AbbreviationEntry(entry.Substring(0, num), entry.Substring(num + 1));
			}
		}
#endif

		public static Geometry[] GetLateralGeometries(Sigmet sigmet, AirspaceManager airspaceManager, bool fallbackToFir)
		{
			string body = sigmet.Body;
			// Folds line breaks and repeated spaces into single spaces so the phrase tests below
			// can rely on exactly one space between words.
			body = body.Replace("\r\n", "\n").Replace("\n", " ");
			while (body.IndexOf("  ") != -1)
			{
				body = body.Replace("  ", " ");
			}
			AirspaceEntity flightInformationRegion = airspaceManager.GetFlightInformationRegion(sigmet.TargetFir);
			if (flightInformationRegion == null)
			{
				// With no known boundary for the region there is nothing to clip against, so even
				// the fallback is skipped.
				return null;
			}
			AreaGeometry geometry = flightInformationRegion.Geometry;
			CoordinateScrapingMatch[] coordinateMatches = ScrapingUtilities.FindCleanCoordinateMatches(body);
			// A closed polygon needs at least four points with the last repeating the first, as in
			// A B C A; it is returned unclipped.
			if (coordinateMatches.Length >= 4 && coordinateMatches[0].Position == coordinateMatches[coordinateMatches.Length - 1].Position)
			{
				return new Geometry[1]
				{
					new PolygonGeometry(ScrapingUtilities.ConvertCoordinateMatches(coordinateMatches))
				};
			}
			if (coordinateMatches.Length == 2)
			{
				string textBeforeLine = body.Substring(0, coordinateMatches[0].Index).Trim();
				// The two-point side-of-line forms compare only the text just before the first
				// coordinate, so wording elsewhere in the body has no effect.
				if (textBeforeLine.EndsWith(" N OF LINE") || textBeforeLine.EndsWith(" S OF LINE") || textBeforeLine.EndsWith(" SE OF LINE") || textBeforeLine.EndsWith(" SW OF LINE") || textBeforeLine.EndsWith(" NE OF LINE") || textBeforeLine.EndsWith(" NW OF LINE"))
				{
					bool northOfLine = textBeforeLine.EndsWith(" N OF LINE") || textBeforeLine.EndsWith(" NE OF LINE") || textBeforeLine.EndsWith(" NW OF LINE");
					// Points are ordered west to east, so the line direction no longer depends on
					// the order they were written in.
					EarthPosition[] westToEast = (coordinateMatches[0].Position.LongitudeInDegrees < coordinateMatches[1].Position.LongitudeInDegrees) ? new EarthPosition[2]
					{
						coordinateMatches[0].Position,
						coordinateMatches[1].Position
					} : new EarthPosition[2]
					{
						coordinateMatches[1].Position,
						coordinateMatches[0].Position
					};
					// With the line running west to east the right side is south, so the north
					// case reverses the line; diagonal sides are rounded to north or south.
					return ClipGeometryToFirGeometry(new PolygonGeometry(northOfLine ? ProducePolygonRightSideOfLine(westToEast[1], westToEast[0]) : ProducePolygonRightSideOfLine(westToEast[0], westToEast[1])), geometry);
				}
				if (textBeforeLine.EndsWith(" W OF LINE") || textBeforeLine.EndsWith(" E OF LINE"))
				{
					bool eastOfLine = textBeforeLine.EndsWith(" E OF LINE");
					// For east or west of a line the points are ordered south to north, whose
					// right side is east, so the west case reverses it.
					EarthPosition[] southToNorth = (coordinateMatches[0].Position.LatitudeInDegrees < coordinateMatches[1].Position.LatitudeInDegrees) ? new EarthPosition[2]
					{
						coordinateMatches[0].Position,
						coordinateMatches[1].Position
					} : new EarthPosition[2]
					{
						coordinateMatches[1].Position,
						coordinateMatches[0].Position
					};
					return ClipGeometryToFirGeometry(new PolygonGeometry(eastOfLine ? ProducePolygonRightSideOfLine(southToNorth[0], southToNorth[1]) : ProducePolygonRightSideOfLine(southToNorth[1], southToNorth[0])), geometry);
				}
			}
			// Only a single match is used; two latitude limits, such as a band between two
			// latitudes, fall through to the later checks.
			MatchCollection matchCollection = Regex.Matches(body, "\\b(N|S) OF " + ScrapingUtilities.latitudeMatch + "\\b");
			if (matchCollection.Count == 1)
			{
				bool northOfLatitude = matchCollection[0].Value[0] == 'N';
				// A dummy longitude is added so the latitude alone can be parsed as a full
				// position; only its latitude is used.
				EarthPosition latitudeLimit = EarthPosition.ParseForgiving(ScrapingUtilities.CleanCoordinate(matchCollection[0].Value.Substring(5).Trim()).Trim() + " W00000");
				// The rectangle spans the full width of the boundary's bounding box, from the
				// given latitude up to its north edge or down to its south edge, and is then
				// clipped to the real outline.
				return ClipGeometryToFirGeometry(new PolygonGeometry(northOfLatitude ? new EarthPosition[4]
				{
					new EarthPosition(geometry.ClippingRegion.LongitudeStart, latitudeLimit.LatitudeInDegrees),
					new EarthPosition(geometry.ClippingRegion.LongitudeStart, geometry.ClippingRegion.FurthestNorth),
					new EarthPosition(geometry.ClippingRegion.LongitudeStart + geometry.ClippingRegion.LongitudeSpan, geometry.ClippingRegion.FurthestNorth),
					new EarthPosition(geometry.ClippingRegion.LongitudeStart + geometry.ClippingRegion.LongitudeSpan, latitudeLimit.LatitudeInDegrees)
				} : new EarthPosition[4]
				{
					new EarthPosition(geometry.ClippingRegion.LongitudeStart, latitudeLimit.LatitudeInDegrees),
					new EarthPosition(geometry.ClippingRegion.LongitudeStart + geometry.ClippingRegion.LongitudeSpan, latitudeLimit.LatitudeInDegrees),
					new EarthPosition(geometry.ClippingRegion.LongitudeStart + geometry.ClippingRegion.LongitudeSpan, geometry.ClippingRegion.FurthestSouth),
					new EarthPosition(geometry.ClippingRegion.LongitudeStart, geometry.ClippingRegion.FurthestSouth)
				}), geometry);
			}
			matchCollection = Regex.Matches(body, "\\b(E|W) OF " + ScrapingUtilities.longitudeMatch + "\\b");
			if (matchCollection.Count == 1)
			{
				bool eastOfLongitude = matchCollection[0].Value[0] == 'E';
				string longitudeText = matchCollection[0].Value.Substring(5).Trim();
				longitudeText = ScrapingUtilities.CleanCoordinate(longitudeText).Trim();
				// The same idea for longitude: a dummy latitude is added and only the longitude is
				// kept.
				EarthPosition longitudeLimit = EarthPosition.ParseForgiving("N0000 " + longitudeText);
				// A meridian drawn south to north has east on its right side, so the west case
				// draws it north to south.
				return ClipGeometryToFirGeometry(new PolygonGeometry(eastOfLongitude ? ProducePolygonRightSideOfLine(new EarthPosition(longitudeLimit.LongitudeInDegrees, geometry.ClippingRegion.FurthestSouth), new EarthPosition(longitudeLimit.LongitudeInDegrees, geometry.ClippingRegion.FurthestNorth)) : ProducePolygonRightSideOfLine(new EarthPosition(longitudeLimit.LongitudeInDegrees, geometry.ClippingRegion.FurthestNorth), new EarthPosition(longitudeLimit.LongitudeInDegrees, geometry.ClippingRegion.FurthestSouth))), geometry);
			}
			// The surrounding spaces stop these phrases from matching inside longer words.
			if (body.IndexOf(" ENTIRE FIR ") != -1 || body.IndexOf(" ENTIRE FIR/UIR ") != -1 || body.IndexOf(" ENTIRE UIR ") != -1)
			{
				return new Geometry[1]
				{
					geometry
				};
			}
			if (!fallbackToFir)
			{
				return null;
			}
			return new Geometry[1]
			{
				geometry
			};
		}

		/// <summary>
		/// Builds a four-corner polygon on the right of the line from p1 to p2, reaching 1000
		/// distance units sideways. Zero extensions at each end leave the corners at p1 and p2.
		/// </summary>
		private static EarthPosition[] ProducePolygonRightSideOfLine(EarthPosition p1, EarthPosition p2)
		{
			// The distance result is discarded.
			GreatCircle.CalculateDistance(p1, p2);
			double heading = GreatCircle.CalculateHeading(p1, p2);
			EarthPosition lineStart = GreatCircle.CalculatePosition(p1, heading - 180.0, 0.0);
			EarthPosition lineEnd = GreatCircle.CalculatePosition(p2, heading, 0.0);
			EarthPosition lineEndOffset = GreatCircle.CalculatePosition(lineEnd, heading + 90.0, 1000.0);
			EarthPosition lineStartOffset = GreatCircle.CalculatePosition(lineStart, heading + 90.0, 1000.0);
			return new EarthPosition[4]
			{
				lineStart,
				lineEnd,
				lineEndOffset,
				lineStartOffset
			};
		}

		/// <summary>
		/// Intersects the area with the region outline in projected integer space. Returns null if
		/// the region gives no polygons or nothing overlaps, else one geometry per resulting
		/// polygon.
		/// </summary>
		private static Geometry[] ClipGeometryToFirGeometry(AreaGeometry targetGeometry, AreaGeometry firGeometry)
		{
			ClipperLib.Clipper clipper = new ClipperLib.Clipper();
			// Both shapes must use the same projection and scale, because the result is converted
			// back to positions with it.
			MercatorProjection projection = new MercatorProjection(ScaledRendering.DotsPerInch)
			{
				Scale = 250000.0
			};
			List<List<ClipperLib.IntPoint>> firPolygons = new List<List<ClipperLib.IntPoint>>();
			ClipperBridge.AddPolygonsToPolygonList(firPolygons, null, projection, firGeometry);
			if (firPolygons.Count == 0)
			{
				return null;
			}
			List<List<ClipperLib.IntPoint>> targetPolygons = new List<List<ClipperLib.IntPoint>>();
			ClipperBridge.AddPolygonsToPolygonList(targetPolygons, null, projection, targetGeometry);
			clipper.AddPaths(firPolygons, ClipperLib.PolyType.ptClip, closed: true);
			clipper.AddPaths(targetPolygons, ClipperLib.PolyType.ptSubject, closed: true);
			List<List<ClipperLib.IntPoint>> solution = new List<List<ClipperLib.IntPoint>>();
			clipper.Execute(ClipperLib.ClipType.ctIntersection, solution, ClipperLib.PolyFillType.pftEvenOdd);
			if (solution.Count == 1)
			{
				return new Geometry[1]
				{
					new PolygonGeometry(ClipperBridge.IntPointsToPositions(solution[0], projection))
				};
			}
			if (solution.Count == 0)
			{
				return null;
			}
			Geometry[] clippedGeometries = new Geometry[solution.Count];
			for (int i = 0; i < clippedGeometries.Length; i++)
			{
				clippedGeometries[i] = new PolygonGeometry(ClipperBridge.IntPointsToPositions(solution[i], projection));
			}
			return clippedGeometries;
		}
	}
}
