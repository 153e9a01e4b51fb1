/*
 * Turns a NOTAM's first code and the free text of its item E into a representation. The result is
 * replacement geometry scraped from coordinates in that text, a loose or hinted reference to known
 * airspace, or null when nothing can be drawn. CreateImplicitGraphicalRepresentation dispatches on
 * Code1. Most branches clean the text with CleanItemE, count the coordinate matches, and pick a
 * polyline, position set, polygon or circle by that count and by keyword tests on the raw text.
 * The requireCoordinates out value reports how many coordinates the chosen branch asks for, and
 * warnings carries any message from geometry scraping.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using System.Text.RegularExpressions;
using Garvelix.PelroZo.Scraping;

namespace Garvelix.Aviation.Managers
{
	public static class NotamExtensions
	{
		/// <summary>
		/// Sets both out values before any return, so callers get zero and null even on the early
		/// exits. The result is null for unlisted codes, 999 NM radii and texts with too few usable
		/// coordinates.
		/// </summary>
		public static NotamRepresentation CreateImplicitGraphicalRepresentation(Notam notam, out int requireCoordinates, out string warnings)
		{
			warnings = null;

			requireCoordinates = 0;

			if (notam.Radius == 999)
				return null; // 999 NM radius notams are a special case that implies the whole FIR is affected

			// Filled by CreatePolygonOrPolyline in the branches that call it. RT and RD read its
			// length to tell text with no coordinates at all from coordinates that formed no
			// shape.
			CoordinateScrapingMatch[] coordinateMatches;

			// Item E constructions
			switch (notam.Code1)
			{
				#region Controlled airspace

				case "AE":
				case "AC":
					{
						// Only this Code2 raises the count to three, but both paths still return
						// null, so callers see only requireCoordinates.
						if (notam.Code2 == "CA")
						{
							requireCoordinates = 3;
							return null;
						}

						return null;
					}

				#endregion

				#region Warnings

				case "WV":
				case "WT":
					{
						// Two points are enough for a directional line here; three coordinates in
						// the text give one three-vertex line that hides the original.
						requireCoordinates = 2;
						string cleanedE = CleanItemE(notam.ItemE);

						var coordMatches = ScrapingUtilities.FindCleanCoordinateMatches(cleanedE);

						if (coordMatches.Length >= 2)
						{
							return new NotamAlternateGeometryRepresentation(
									notam,
									new Geometry[] { new DirectionalPolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(coordMatches), 0.5f) },
									GraphicalNotamOriginalAction.HideOriginal);
						}

						return null;
					}

				case "WC":
				case "WG":
				case "WY":
					{
						// Tries shapes from the most coordinates down. Three or more give a route
						// line or scraped polygons, and two or more give a set of points shown
						// beside the original. One gives a circle only when it lies close to the
						// NOTAM position.
						requireCoordinates = 3;
						string cleanedE = CleanItemE(notam.ItemE);

						var coordMatches = ScrapingUtilities.FindCleanCoordinateMatches(cleanedE);

						if (coordMatches.Length >= 3)
						{
							if (IsLikelyRoute(coordMatches, notam.ItemE))
							{
								return new NotamAlternateGeometryRepresentation(
										notam,
										new Geometry[] { new DirectionalPolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(coordMatches), 0.5f) },
										GraphicalNotamOriginalAction.HideOriginal);
							}

							// Passes false as the fourth argument, where CreatePolygonOrPolyline
							// passes true. A null result falls through to the position set below,
							// since three matches also pass the two-match test.
							var geos = GeometryScraping.GetNotamGeometriesFromText(cleanedE, coordMatches, null, false, out warnings);
							if (geos != null)
							{
								return new NotamAlternateGeometryRepresentation(
										notam,
										geos,
										GraphicalNotamOriginalAction.HideOriginal);
							}
						}

						if (coordMatches.Length >= 2)
						{
							return new NotamAlternateGeometryRepresentation(
									notam,
									PositionGeometry.CreateForPositions(ScrapingUtilities.ConvertCoordinateMatches(coordMatches)),
									GraphicalNotamOriginalAction.ShowOriginal);
						}

						// A single coordinate is used only when it is less than 1 NM from the
						// NOTAM position; a farther one gives null.
						if (coordMatches.Length == 1 && GreatCircle.CalculateDistance(coordMatches[0].Position, notam.Position) < 1)
							return CreatePreciseCircleRepresentation(coordMatches[0], notam);

						return null;
					}

				case "WE":
				case "WB":
				case "WU":
				case "WZ":
				case "WD":
				case "WP":
				case "WA":
				case "RA":
				case "WM":
				case "WW":
				case "RO":
					requireCoordinates = 3; // Approximate for these
					// The out matches are discarded here, and warnings pass straight through to
					// the caller.
					return CreatePolygonOrPolyline(notam, out warnings, out coordinateMatches);

				#endregion

				#region Airspace

				case "RT":
					{
						requireCoordinates = 3;

						NotamRepresentation g = CreatePolygonOrPolyline(notam, out warnings, out coordinateMatches);
						// Falls back to a loose airspace reference only when no coordinates were
						// found and Code2 is neither XX nor TT. Text whose coordinates formed no
						// shape stays null.
						if (g == null && (notam.Code2 != "XX" && notam.Code2 != "TT") && coordinateMatches.Length == 0)
							g = new NotamLooseReferenceToExistingAirspace(notam);
						return g;
					}

				case "RD":
					{
						requireCoordinates = 3;

						NotamRepresentation g = CreatePolygonOrPolyline(notam, out warnings, out coordinateMatches);

						// Unlike RT, any Code2 may fall back to the loose reference here.
						if (g == null && coordinateMatches.Length == 0)
							g = new NotamLooseReferenceToExistingAirspace(notam);

						return g;
					}

				case "RP":
				case "RM":
				case "RR":
					{
						// These codes never scrape geometry. Only the three listed Code2 values
						// produce a reference, which is matched later against stored airspace.
						if (notam.Code2 == "CA" || notam.Code2 == "CD" || notam.Code2 == "CH")
						{
							return new NotamLooseReferenceToExistingAirspace(notam); ;
						}
						return null;
					}

				case "AR": // ATS ROUTE
					{
						if (notam.Code2 == "CA")
						{
							requireCoordinates = 2;

							string cleanedE = CleanItemE(notam.ItemE);
							var coordMatches = ScrapingUtilities.FindCleanCoordinateMatches(cleanedE);

							// Draws a plain polyline, not the directional one of the warning
							// branches, and runs no route test.
							if (coordMatches.Length >= 2)
							{
								return new NotamAlternateGeometryRepresentation(
										notam,
										new Geometry[] { new PolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(coordMatches)) },
										GraphicalNotamOriginalAction.HideOriginal);
							}
						}
						return null;
					}

				case "AZ":
					{
						// The single item A aerodrome's identifier seeds both hints; when it is
						// null, no reference is made.
						if (notam.SingleItemA != null)
						{
							// ATZ associated with the aerodrome
							NotamAirspaceSearchHint atzHint = new NotamAirspaceSearchHint(
								new NotamAirspaceTypeSearchHint(AirspaceType.Atz, string.Empty),
								new string[] { notam.SingleItemA.Identifier },
								null);

							// MATZ associated with the aerodrome
							NotamAirspaceSearchHint fraHint = new NotamAirspaceSearchHint(
								new NotamAirspaceTypeSearchHint(AirspaceType.Matz, string.Empty),
								new string[] { notam.SingleItemA.Identifier },
								null);

							// The two hints share the aerodrome identifier and differ only in
							// airspace type. This lets PerformSearch collect matches of either
							// type, skipping duplicates.
							return new NotamHintedReferenceToExistingAirspace(notam, new NotamAirspaceSearchHint[] { atzHint, fraHint });
						}

						return null;
					}

				#endregion

				#region Obstacles

				case "OB": // Obstacle report
					{
						if (notam.Code2 == "CE") // OBSTACLE—Erected
						{
							// Try and find some coordinates in the Item E text
							string cleanedE = CleanItemE(notam.ItemE);

							var coordMatches = ScrapingUtilities.FindCleanCoordinateMatches(cleanedE);

							// Any found coordinates are drawn as points that hide the original.
							// With none, the NOTAM's own position becomes a single point shown
							// with its outline only.
							if (coordMatches.Length >= 1)
							{
								return new NotamAlternateGeometryRepresentation(
										notam,
										PositionGeometry.CreateForPositions(ScrapingUtilities.ConvertCoordinateMatches(coordMatches)),
										GraphicalNotamOriginalAction.HideOriginal);
							}
							else
							{
								return new NotamAlternateGeometryRepresentation(
										notam,
										PositionGeometry.CreateForPositions(new EarthPosition[]{notam.Position}),
										GraphicalNotamOriginalAction.ShowOutlineOnly);
							}
						}
						return null;
					}

				#endregion

				default:
					{
						return null;
					}
			}
		}

		/// <summary>
		/// Always sets coordinateMatches, even when it returns null, so callers can check its
		/// length. With three or more matches, the checks run in a fixed order. An explicit line
		/// phrase wins over "following sites", which wins over the route heuristic, which wins over
		/// polygon scraping.
		/// </summary>
		private static NotamAlternateGeometryRepresentation CreatePolygonOrPolyline(Notam notam, out string warnings, out CoordinateScrapingMatch[] coordinateMatches)
		{
			warnings = null;

			string cleanedE = CleanItemE(notam.ItemE);

			coordinateMatches = ScrapingUtilities.FindCleanCoordinateMatches(cleanedE);

			if (coordinateMatches.Length >= 3)
			{
				// If the NOTAM resembles a route, always draw it as such
				if (IsDefinitelyRoute(coordinateMatches, notam.ItemE))
				{
					return new NotamAlternateGeometryRepresentation(
						notam,
						new Geometry[] { new PolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(coordinateMatches)) },
						GraphicalNotamOriginalAction.HideOriginal);
				}

				if (IsLikelyMultipleSites(notam, cleanedE))
				{
					return new NotamAlternateGeometryRepresentation(
						notam,
						PositionGeometry.CreateForPositions(ScrapingUtilities.ConvertCoordinateMatches(coordinateMatches)),
						GraphicalNotamOriginalAction.ShowOutlineOnly);
				}

				// If the NOTAM could either be a route or a polyline, but looks like a route, also draw it as such
				if (IsLikelyRoute(coordinateMatches, notam.ItemE))
				{
					return new NotamAlternateGeometryRepresentation(
						notam,
						new Geometry[] { new PolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(coordinateMatches)) },
						GraphicalNotamOriginalAction.HideOriginal);
				}

				// Reached only when none of the three text tests fired. A null from the scraper
				// falls through to the final null return.
				var geos = GeometryScraping.GetNotamGeometriesFromText(cleanedE, coordinateMatches, null, true, out warnings);
				if (geos != null)
				{
					return new NotamAlternateGeometryRepresentation(
						notam,
						geos,
						GraphicalNotamOriginalAction.HideOriginal);
				}
			}
			else if (coordinateMatches.Length == 2)
			{
				if (IsLikelyMultipleSites(notam, cleanedE))
				{
					return new NotamAlternateGeometryRepresentation(
						notam,
						PositionGeometry.CreateForPositions(ScrapingUtilities.ConvertCoordinateMatches(coordinateMatches)),
						GraphicalNotamOriginalAction.ShowOutlineOnly);
				}

				// Two equal positions would make a zero-length line, so that case returns null
				// instead.
				if (coordinateMatches[0].Position != coordinateMatches[1].Position)
				{
					return new NotamAlternateGeometryRepresentation(
						notam,
						new Geometry[] { new PolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(coordinateMatches)) },
						GraphicalNotamOriginalAction.HideOriginal);
				}
			}
			else if (coordinateMatches.Length == 1 && GreatCircle.CalculateDistance(coordinateMatches[0].Position, notam.Position) < 1)
			{
				return CreatePreciseCircleRepresentation(coordinateMatches[0], notam);
			}
			return null;
		}

		/// <summary>
		/// Only the phrase "following sites", with any whitespace between the words and in any
		/// case, decides the result.
		/// </summary>
		private static bool IsLikelyMultipleSites(Notam notam, string itemE)
		{
			// Assume that a Notam with multiple coordinates represents multiple sites
			if (Regex.IsMatch(itemE, @"\bfollowing\ssites\b", RegexOptions.IgnoreCase))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Looks in the raw item E for distances tagged by a radius word near the coordinate. The
		/// circle uses that distance when exactly one is found and it is below the NOTAM radius
		/// plus 1; otherwise the circle takes the NOTAM radius. For example, with a radius of 5 and
		/// one tagged distance of 3, the circle radius is 3.
		/// </summary>
		private static NotamAlternateGeometryRepresentation CreatePreciseCircleRepresentation(CoordinateScrapingMatch coordinateMatch, Notam notam)
		{
			// Try to find a distance that refers to the circle
			// This distance should be within 30 chacaters of the match and should be either preceded by RADIUS/WITHIN or followed by RADIUS/CENTERED/AROUND
			string distanceRadiusIndicatorMatch = @"\b((RADIUS|WITHIN)?\s+)?" + ScrapingUtilities.distanceMatch + @"(\s+(RADIUS|CENTERED|AROUND)?)?\b";
			var matches = Regex.Matches(notam.ItemE, distanceRadiusIndicatorMatch, RegexOptions.IgnoreCase);

			var preciseDistances = new List<double>();
			foreach (Match m in matches)
			{
				string v = m.Value.Trim();
				bool hadIndicator = false;
				if (v.StartsWith("RADIUS", StringComparison.InvariantCultureIgnoreCase) || v.StartsWith("WITHIN", StringComparison.InvariantCultureIgnoreCase))
				{
					// Strips the leading word up to the first whitespace, so "WITHIN 5" leaves
					// "5", and records that the distance was tagged.
					v = v.Substring(v.IndexOfAny(new char[] { ' ', '\r', '\n', '\t' }) + 1).Trim();
					hadIndicator = true;
				}
				if (v.EndsWith("RADIUS", StringComparison.InvariantCultureIgnoreCase) ||
					v.EndsWith("CENTERED", StringComparison.InvariantCultureIgnoreCase) ||
					v.EndsWith("AROUND", StringComparison.InvariantCultureIgnoreCase))
				{
					// Strips the trailing word after the last whitespace. A distance with neither
					// tag is ignored.
					v = v.Substring(0, v.LastIndexOfAny(new char[] { ' ', '\r', '\n', '\t' })).Trim();
					hadIndicator = true;
				}

				// A match before the coordinate counts when its end lies no more than 30
				// characters before the coordinate starts.
				if (hadIndicator)
				{
					// Consider it part of the same 'phrase' as the coordinate match if it is within 30 characters, preceding or following
					bool isBeforeCoordinate = m.Index < coordinateMatch.Index &&
						! (m.Index + m.Length < coordinateMatch.Index - 30);
					// For a coordinate at index 100 with length 15, a match starting at 140 counts
					// as following it, but one starting at 146 does not.
					bool isAfterCoordinate = m.Index > coordinateMatch.Index &&
						! (m.Index > coordinateMatch.Index + coordinateMatch.Length + 30);

					if (isBeforeCoordinate || isAfterCoordinate)
					{
						double dist = ScrapingUtilities.ScrapeDistance(v);
						if (!double.IsNaN(dist))
						{
							// Found it
							preciseDistances.Add(dist);
						}
					}
				}
			}

			// Two or more tagged distances are treated as ambiguous. A single one not below radius
			// plus 1 is rejected, so radius 5 accepts 5.5 but not 6.
			if (preciseDistances.Count == 1 && preciseDistances[0] < notam.Radius + 1)
			{
				// Using the a precise radius
				return new NotamAlternateGeometryRepresentation(
					notam,
					new Geometry[] { new CircleGeometry(coordinateMatch.Position, preciseDistances[0]) },
					GraphicalNotamOriginalAction.HideOriginal);
			}

			// Fall back to the given radius
			return new NotamAlternateGeometryRepresentation(
				notam,
				new Geometry[] { new CircleGeometry(coordinateMatch.Position, notam.Radius) },
				GraphicalNotamOriginalAction.HideOriginal);
		}

		private static string GetWordAfter(string s, ref int start)
		{
			while (start < s.Length - 1 && char.IsWhiteSpace(s, start))
				start++;

			if (start == (s.Length - 1))
				return null;

			// Find the next space
			int end = start + 1;
			for (; end < (s.Length - 1) && !char.IsWhiteSpace(s, end); end++)
			{ }

			// If end did move, back it up a little so it points to the last character of the word we found
			// (If it didn't move, the last character of the string was a letter, so we've found the whole word)
			if (end < (s.Length - 1) && char.IsWhiteSpace(s, end))
				end--;

			string o = s.Substring(start, end - start + 1);

			start = Math.Min(end + 1, s.Length - 1);

			return o;
		}

		private static string GetWordBefore(string s, ref int start)
		{
			while (start > 0 && char.IsWhiteSpace(s, start))
				start--;

			if (start == 0)
				return null;

			// Find the previous space
			int end = start - 1;
			for (; end > 0 && !char.IsWhiteSpace(s, end); end--)
			{ }

			// If end did move, forward it up a little so it points to the first character of the word we found
			// (If it didn't move, the first character of the string was a letter, so we've found the whole word)
			if (end >= 0 && char.IsWhiteSpace(s, end))
				end++;

			string o = s.Substring(end, start - end + 1);

			start = Math.Max(end - 1, 0);

			return o;
		}

		/// <summary>
		/// Newlines become spaces and runs of spaces shrink to one, so later scraping sees
		/// single-spaced text; tabs are kept as they are.
		/// </summary>
		public static string CleanItemE(string itemE)
		{
			// Remove new lines
			itemE = itemE.Replace("\r\n", " ").Replace("\n", " ");

			// Remove duplicate spaces
			while (itemE.IndexOf("  ") != -1)
				itemE = itemE.Replace("  ", " ");

			return itemE;
		}

		/// <summary>
		/// Only the two phrases, matched in any case on the raw text, decide the result.
		/// </summary>
		private static bool IsDefinitelyRoute(CoordinateScrapingMatch[] positions, string itemE)
		{
			if (Regex.IsMatch(itemE, @"\beither\sside\sof\sline\b", RegexOptions.IgnoreCase))
			{
				return true;
			}

			if (Regex.IsMatch(itemE, @"\balong\sthe\sline\b", RegexOptions.IgnoreCase))
			{
				return true;
			}

			return false;
		}

		private static bool IsLikelyRoute(CoordinateScrapingMatch[] positions, string itemE)
		{
			// Counts the coordinates as a loop when the last position, or any later one, repeats
			// the first; A, B, A, C is also a loop.
			bool isLoop = positions.Length >= 3 && positions[0].Position == positions[positions.Length - 1].Position;
			if (!isLoop)
			{
				for (int i = 1; i < positions.Length; i++)
				{
					if (positions[i].Position == positions[0].Position)
						isLoop = true;
				}
			}

			// The keyword tests run in this order, so "WITHIN AREA" beats "ROUTING", and "LATERAL
			// LIMITS" matters only when no route word appeared. With none of them present, an open
			// sequence counts as a route and a loop counts as an area.
			if (itemE.IndexOf("WITHIN AREA", StringComparison.OrdinalIgnoreCase) != -1 ||
				itemE.IndexOf("WI AREA", StringComparison.OrdinalIgnoreCase) != -1)
				return false;

			if (itemE.IndexOf("ROUTING", StringComparison.OrdinalIgnoreCase) != -1)
				return true;

			if (itemE.IndexOf("LOW LEVEL CORR", StringComparison.OrdinalIgnoreCase) != -1)
				return true;

			if (itemE.IndexOf("LATERAL LIMITS", StringComparison.OrdinalIgnoreCase) != -1)
				return false;

			return !isLoop;
		}
	}
}
