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
			CoordinateScrapingMatch[] array = ScrapingUtilities.FindCleanCoordinateMatches(body);
			// A closed polygon needs at least four points with the last repeating the first, as in
			// A B C A; it is returned unclipped.
			if (array.Length >= 4 && array[0].Position == array[array.Length - 1].Position)
			{
				return new Geometry[1]
				{
					new PolygonGeometry(ScrapingUtilities.ConvertCoordinateMatches(array))
				};
			}
			if (array.Length == 2)
			{
				string text = body.Substring(0, array[0].Index).Trim();
				// The two-point side-of-line forms compare only the text just before the first
				// coordinate, so wording elsewhere in the body has no effect.
				if (text.EndsWith(" N OF LINE") || text.EndsWith(" S OF LINE") || text.EndsWith(" SE OF LINE") || text.EndsWith(" SW OF LINE") || text.EndsWith(" NE OF LINE") || text.EndsWith(" NW OF LINE"))
				{
					bool flag = text.EndsWith(" N OF LINE") || text.EndsWith(" NE OF LINE") || text.EndsWith(" NW OF LINE");
					// Points are ordered west to east, so the line direction no longer depends on
					// the order they were written in.
					EarthPosition[] array2 = (array[0].Position.LongitudeInDegrees < array[1].Position.LongitudeInDegrees) ? new EarthPosition[2]
					{
						array[0].Position,
						array[1].Position
					} : new EarthPosition[2]
					{
						array[1].Position,
						array[0].Position
					};
					// With the line running west to east the right side is south, so the north
					// case reverses the line; diagonal sides are rounded to north or south.
					return ClipGeometryToFirGeometry(new PolygonGeometry(flag ? ProducePolygonRightSideOfLine(array2[1], array2[0]) : ProducePolygonRightSideOfLine(array2[0], array2[1])), geometry);
				}
				if (text.EndsWith(" W OF LINE") || text.EndsWith(" E OF LINE"))
				{
					bool flag2 = text.EndsWith(" E OF LINE");
					// For east or west of a line the points are ordered south to north, whose
					// right side is east, so the west case reverses it.
					EarthPosition[] array3 = (array[0].Position.LatitudeInDegrees < array[1].Position.LatitudeInDegrees) ? new EarthPosition[2]
					{
						array[0].Position,
						array[1].Position
					} : new EarthPosition[2]
					{
						array[1].Position,
						array[0].Position
					};
					return ClipGeometryToFirGeometry(new PolygonGeometry(flag2 ? ProducePolygonRightSideOfLine(array3[0], array3[1]) : ProducePolygonRightSideOfLine(array3[1], array3[0])), geometry);
				}
			}
			// Only a single match is used; two latitude limits, such as a band between two
			// latitudes, fall through to the later checks.
			MatchCollection matchCollection = Regex.Matches(body, "\\b(N|S) OF " + ScrapingUtilities.latitudeMatch + "\\b");
			if (matchCollection.Count == 1)
			{
				bool flag3 = matchCollection[0].Value[0] == 'N';
				// A dummy longitude is added so the latitude alone can be parsed as a full
				// position; only its latitude is used.
				EarthPosition earthPosition = EarthPosition.ParseForgiving(ScrapingUtilities.CleanCoordinate(matchCollection[0].Value.Substring(5).Trim()).Trim() + " W00000");
				// The rectangle spans the full width of the boundary's bounding box, from the
				// given latitude up to its north edge or down to its south edge, and is then
				// clipped to the real outline.
				return ClipGeometryToFirGeometry(new PolygonGeometry(flag3 ? new EarthPosition[4]
				{
					new EarthPosition(geometry.ClippingRegion.LongitudeStart, earthPosition.LatitudeInDegrees),
					new EarthPosition(geometry.ClippingRegion.LongitudeStart, geometry.ClippingRegion.FurthestNorth),
					new EarthPosition(geometry.ClippingRegion.LongitudeStart + geometry.ClippingRegion.LongitudeSpan, geometry.ClippingRegion.FurthestNorth),
					new EarthPosition(geometry.ClippingRegion.LongitudeStart + geometry.ClippingRegion.LongitudeSpan, earthPosition.LatitudeInDegrees)
				} : new EarthPosition[4]
				{
					new EarthPosition(geometry.ClippingRegion.LongitudeStart, earthPosition.LatitudeInDegrees),
					new EarthPosition(geometry.ClippingRegion.LongitudeStart + geometry.ClippingRegion.LongitudeSpan, earthPosition.LatitudeInDegrees),
					new EarthPosition(geometry.ClippingRegion.LongitudeStart + geometry.ClippingRegion.LongitudeSpan, geometry.ClippingRegion.FurthestSouth),
					new EarthPosition(geometry.ClippingRegion.LongitudeStart, geometry.ClippingRegion.FurthestSouth)
				}), geometry);
			}
			matchCollection = Regex.Matches(body, "\\b(E|W) OF " + ScrapingUtilities.longitudeMatch + "\\b");
			if (matchCollection.Count == 1)
			{
				bool flag4 = matchCollection[0].Value[0] == 'E';
				string text2 = matchCollection[0].Value.Substring(5).Trim();
				text2 = ScrapingUtilities.CleanCoordinate(text2).Trim();
				// The same idea for longitude: a dummy latitude is added and only the longitude is
				// kept.
				EarthPosition earthPosition2 = EarthPosition.ParseForgiving("N0000 " + text2);
				// A meridian drawn south to north has east on its right side, so the west case
				// draws it north to south.
				return ClipGeometryToFirGeometry(new PolygonGeometry(flag4 ? ProducePolygonRightSideOfLine(new EarthPosition(earthPosition2.LongitudeInDegrees, geometry.ClippingRegion.FurthestSouth), new EarthPosition(earthPosition2.LongitudeInDegrees, geometry.ClippingRegion.FurthestNorth)) : ProducePolygonRightSideOfLine(new EarthPosition(earthPosition2.LongitudeInDegrees, geometry.ClippingRegion.FurthestNorth), new EarthPosition(earthPosition2.LongitudeInDegrees, geometry.ClippingRegion.FurthestSouth))), geometry);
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
			double num = GreatCircle.CalculateHeading(p1, p2);
			EarthPosition earthPosition = GreatCircle.CalculatePosition(p1, num - 180.0, 0.0);
			EarthPosition earthPosition2 = GreatCircle.CalculatePosition(p2, num, 0.0);
			EarthPosition earthPosition3 = GreatCircle.CalculatePosition(earthPosition2, num + 90.0, 1000.0);
			EarthPosition earthPosition4 = GreatCircle.CalculatePosition(earthPosition, num + 90.0, 1000.0);
			return new EarthPosition[4]
			{
				earthPosition,
				earthPosition2,
				earthPosition3,
				earthPosition4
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
			List<List<ClipperLib.IntPoint>> list = new List<List<ClipperLib.IntPoint>>();
			ClipperBridge.AddPolygonsToPolygonList(list, null, projection, firGeometry);
			if (list.Count == 0)
			{
				return null;
			}
			List<List<ClipperLib.IntPoint>> list2 = new List<List<ClipperLib.IntPoint>>();
			ClipperBridge.AddPolygonsToPolygonList(list2, null, projection, targetGeometry);
			clipper.AddPaths(list, ClipperLib.PolyType.ptClip, closed: true);
			clipper.AddPaths(list2, ClipperLib.PolyType.ptSubject, closed: true);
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
			Geometry[] array = new Geometry[solution.Count];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = new PolygonGeometry(ClipperBridge.IntPointsToPositions(solution[i], projection));
			}
			return array;
		}
	}
}
