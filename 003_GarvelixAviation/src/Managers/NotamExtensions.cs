/*
 * Derives a graphical form for a NOTAM from its Code1 and Code2 values and from coordinates
 * scraped out of its cleaned item E text. Depending on the codes, the result is scraped geometry
 * (areas, polylines, points or a circle), a loose reference resolved later against existing
 * airspace, a hinted reference to an ATZ or MATZ, or null. Route detection relies on keyword
 * heuristics and on whether the coordinate list returns to its first point. A circle uses a nearby
 * stated distance when exactly one is found.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Garvelix.Mapping;
using Garvelix.PelroZo.Scraping;


namespace Garvelix.Aviation.Managers
{
	public static class NotamExtensions
	{
		/// <summary>
		/// requireCoordinates reports how many coordinates the chosen case looks for (0 when none),
		/// and warnings carries any text from GeometryScraping; both are set even when null is
		/// returned. A Radius of 999 returns null before any code is looked at.
		/// </summary>
		public static NotamRepresentation CreateImplicitGraphicalRepresentation(this Notam notam, out int requireCoordinates, out string warnings)
		{
			warnings = null;
			requireCoordinates = 0;

			// Check for special case
			if (notam.Radius == 999)
				return null;

			// Codes not listed, or listed codes whose Code2 or coordinates do not qualify, fall
			// through to the null at the end.
			switch (notam.Code1)
			{
				// Balloon Display

				case "AE":
				// AE and AC with Code2 CA only set requireCoordinates to 3; nothing is built, so
				// the result is null.
				case "AC":
					if (notam.Code2 == "CA")
					{
						requireCoordinates = 3;
					}
					break;

				// With two or more coordinates, text containing " AREA " is first scraped as areas
				// with the closing flag false. If that fails, the points become one directional
				// polyline in text order.
				case "WV":
				case "WT":
					{
						requireCoordinates = 2;

						string clean = CleanItemE(notam.ItemE);

						var positions = ScrapingUtilities.FindCleanCoordinateMatches(clean);

						if (positions.Length >= 2)
						{
							if (clean.IndexOf(" AREA ", StringComparison.InvariantCultureIgnoreCase) != -1)
							{
								var areaGeometries = GeometryScraping.GetNotamGeometriesFromText(clean, positions, null, false, out warnings);

								if (areaGeometries != null)
									return new NotamAlternateGeometryRepresentation(notam, areaGeometries, GraphicalNotamOriginalAction.HideOriginal);
							}

							return new NotamAlternateGeometryRepresentation(notam, new Geometry[]{
								new DirectionalPolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(positions), 0.5f) }, GraphicalNotamOriginalAction.HideOriginal);
						}
					}
					break;

				// Steps down by coordinate count. Three or more try the route check, then area
				// scraping, and a failed scrape falls through to the next step. Two or more show
				// the bare points and keep the original visible. A single point within 1.0 of the
				// NOTAM position becomes a circle.
				case "WC":
				case "WG":
				case "WY":
					{
						requireCoordinates = 3;

						string clean = CleanItemE(notam.ItemE);

						var positions = ScrapingUtilities.FindCleanCoordinateMatches(clean);

						if (positions.Length >= 3)
						{
							if (IsLikelyRoute(positions, notam.ItemE))
								return new NotamAlternateGeometryRepresentation(notam, new Geometry[]{
									new DirectionalPolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(positions), 0.5f) }, GraphicalNotamOriginalAction.HideOriginal);

							var geometries = GeometryScraping.GetNotamGeometriesFromText(clean, positions, null, false, out warnings);

							if (geometries != null)
								return new NotamAlternateGeometryRepresentation(notam, geometries, GraphicalNotamOriginalAction.HideOriginal);
						}

						if (positions.Length >= 2)
							return new NotamAlternateGeometryRepresentation(notam, PositionGeometry.CreateForPositions(ScrapingUtilities.ConvertCoordinateMatches(positions)), GraphicalNotamOriginalAction.ShowOriginal);

						if (positions.Length == 1 && GreatCircle.CalculateDistance(positions[0].Position, notam.Position) < 1.0)
							return CreatePreciseCircleRepresentation(positions[0], notam);
					}
					break;

				// Special broken polygon NOTAM

				case "WE":
				case "WB":
				case "WU":
				case "WZ":
				case "WD":
				case "WP":
				case "WA":
				case "WM":
				case "WW":
				case "RA":
				case "RO":
					// These codes go straight to CreatePolygonOrPolyline and return whatever it
					// builds, including null.
					requireCoordinates = 3;
					return CreatePolygonOrPolyline(notam, out warnings, out _);

				// Temporary/Permanent Restricted Area

				case "RT":
					requireCoordinates = 3;
					NotamRepresentation rrArea = CreatePolygonOrPolyline(notam, out warnings, out var coordinateMatches);
					// A loose reference is used only when nothing was built, item E held no
					// coordinates at all, and Code2 is neither XX nor TT. Text whose coordinates
					// failed to form a shape gives null.
					if (rrArea == null && notam.Code2 != "XX" && notam.Code2 != "TT" && coordinateMatches.Length == 0)
						rrArea = new NotamLooseReferenceToExistingAirspace(notam);
					return rrArea;

				// Temporary/Permanent Danger Area

				case "RD":
					requireCoordinates = 3;
					// Same as RT but without the Code2 exclusions. coordinateMatches reuses the
					// variable declared in the RT section, which works because all switch sections
					// share one scope.
					NotamRepresentation drArea = CreatePolygonOrPolyline(notam, out warnings, out coordinateMatches);
					if (drArea == null && coordinateMatches.Length == 0)
						drArea = new NotamLooseReferenceToExistingAirspace(notam);
					return drArea;

				// Temporary/Permanent Prohibited Area

				case "RP":
					// Only Code2 CA, CD or CH leads to a loose reference; any other RP code gives
					// null.
					if (notam.Code2 == "CA" || notam.Code2 == "CD" || notam.Code2 == "CH")
						return new NotamLooseReferenceToExistingAirspace(notam);
					break;

				// Temporary/Permanent Restricted Area

				case "RR":
				case "RM":
					if (notam.Code2 == "CA" || notam.Code2 == "CD" || notam.Code2 == "CH")
						return new NotamLooseReferenceToExistingAirspace(notam);
					break;

				// Aerial Work Activity

				case "AR":
					// Two or more coordinates become one plain polyline; fewer gives null.
					if (notam.Code2 == "CA")
					{
						requireCoordinates = 2;

						string clean = CleanItemE(notam.ItemE);

						var positions = ScrapingUtilities.FindCleanCoordinateMatches(clean);

						// Test: 1/8/07 09:35:39 "Exercise POYNTZ AR 6 CA 2/07 -SEE YSMB YMMB"
						if (positions.Length >= 2)
							return new NotamAlternateGeometryRepresentation(notam, new Geometry[]{
                                new PolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(positions)) }, GraphicalNotamOriginalAction.HideOriginal);
					}
					break;

				// Notice to Parachuting/Descending

				case "AZ":
					if (notam.Code2 == "CS")
					{
						requireCoordinates = 3;

						string clean = CleanItemE(notam.ItemE);

						var positions = ScrapingUtilities.FindCleanCoordinateMatches(clean);

						if (positions.Length >= 3)
						{
							var zareaGeometries = GeometryScraping.GetNotamGeometriesFromText(clean, positions, null, true, out warnings);

							if (zareaGeometries != null)
								return new NotamAlternateGeometryRepresentation(notam, zareaGeometries, GraphicalNotamOriginalAction.HideOriginal);
						}
					}

					// If we failed to scrape a boundary out of this AZ, we can at least link into its ATZ

					if (notam.SingleItemA != null)
					{
						// This also runs for AZ codes other than CS. The subtype is an empty
						// string rather than null, so when the identifier passes
						// IcaoEntity.IsValidIdentifier, IsMatch requires the candidate's SubType
						// to equal "" as well as its type to match.
						var hintAtz = new NotamAirspaceSearchHint(new NotamAirspaceTypeSearchHint(AirspaceType.Atz, string.Empty), new string[] { notam.SingleItemA.Identifier }, null);
						var hintMatz = new NotamAirspaceSearchHint(new NotamAirspaceTypeSearchHint(AirspaceType.Matz, string.Empty), new string[] { notam.SingleItemA.Identifier }, null);

						return new NotamHintedReferenceToExistingAirspace(notam, new NotamAirspaceSearchHint[] { hintAtz, hintMatz });
					}

					break;

				// Radiosonde measurements

				case "OB":
					// With scraped points, the points hide the original. With none, the NOTAM's
					// own position is shown using ShowOutlineOnly.
					if (notam.Code2 == "CE")
					{
						string clean = CleanItemE(notam.ItemE);

						var positions = ScrapingUtilities.FindCleanCoordinateMatches(clean);

						if (positions.Length >= 1)
							return new NotamAlternateGeometryRepresentation(notam, PositionGeometry.CreateForPositions(ScrapingUtilities.ConvertCoordinateMatches(positions)), GraphicalNotamOriginalAction.HideOriginal);
						else
							return new NotamAlternateGeometryRepresentation(notam, PositionGeometry.CreateForPositions(new EarthPosition[] { notam.Position }), GraphicalNotamOriginalAction.ShowOutlineOnly);
					}

					break;
			}

			return null;
		}

		/// <summary>
		/// With three or more coordinates, explicit route wording wins over a multiple-sites
		/// phrase, which wins over the looser route heuristic; only after those is area scraping
		/// tried. coordinateMatches is always set, so callers can tell no coordinates apart from
		/// coordinates that formed no shape.
		/// </summary>
		static NotamAlternateGeometryRepresentation CreatePolygonOrPolyline(Notam notam, out string warnings, out CoordinateScrapingMatch[] coordinateMatches)
		{
			warnings = null;

			// Coordinates are found in the cleaned text, so their Index values refer to it and not
			// to the raw item E.
			var itemE = CleanItemE(notam.ItemE);

			coordinateMatches = ScrapingUtilities.FindCleanCoordinateMatches(itemE);

			if (coordinateMatches.Length >= 3)
			{
				if (IsDefinitelyRoute(coordinateMatches, notam.ItemE))
					return new NotamAlternateGeometryRepresentation(notam, new Geometry[]{
                        new PolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(coordinateMatches)) }, GraphicalNotamOriginalAction.HideOriginal);
				else if (IsLikelyMultipleSites(notam, itemE))
					return new NotamAlternateGeometryRepresentation(notam, PositionGeometry.CreateForPositions(ScrapingUtilities.ConvertCoordinateMatches(coordinateMatches)), GraphicalNotamOriginalAction.ShowOutlineOnly);
				else if (IsLikelyRoute(coordinateMatches, notam.ItemE))
					return new NotamAlternateGeometryRepresentation(notam, new Geometry[]{
					new PolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(coordinateMatches)) }, GraphicalNotamOriginalAction.HideOriginal);
				else
				{
					var geometries = GeometryScraping.GetNotamGeometriesFromText(itemE, coordinateMatches, null, true, out warnings);

					if (geometries != null)
						return new NotamAlternateGeometryRepresentation(notam, geometries, GraphicalNotamOriginalAction.HideOriginal);
					else
						return null;
				}
			}
			else
			{
				if (coordinateMatches.Length == 2)
				{
					if (IsLikelyMultipleSites(notam, itemE))
						return new NotamAlternateGeometryRepresentation(notam, PositionGeometry.CreateForPositions(ScrapingUtilities.ConvertCoordinateMatches(coordinateMatches)), GraphicalNotamOriginalAction.ShowOutlineOnly);

					// Two identical points give no shape and fall through to null.
					if (coordinateMatches[0].Position != coordinateMatches[1].Position)
					{
						return new NotamAlternateGeometryRepresentation(notam, new Geometry[]{
						new PolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(coordinateMatches)) }, GraphicalNotamOriginalAction.HideOriginal);
					}
				}
				else if (coordinateMatches.Length == 1)
				{
					// A lone coordinate counts only when GreatCircle.CalculateDistance puts it
					// within 1.0 of the NOTAM position; otherwise the result is null.
					if (GreatCircle.CalculateDistance(coordinateMatches[0].Position, notam.Position) < 1.0)
					{
						return CreatePreciseCircleRepresentation(coordinateMatches[0], notam);
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Matches the words "following sites" separated by whitespace, ignoring case.
		/// </summary>
		static bool IsLikelyMultipleSites(Notam notam, string itemE)
		{
			// Test for multiple sites
			if (Regex.IsMatch(itemE, @"\bfollowing\ssites\b", RegexOptions.IgnoreCase))
				return true;

			return false;
		}

		/// <summary>
		/// Uses a stated distance only when exactly one qualifying distance is found and it is
		/// below Radius + 1; otherwise the circle takes the NOTAM's Radius. Example: Radius 5 with
		/// "WITHIN 3" near the point gives a circle of 3, while a stated 8, or two stated
		/// distances, gives 5.
		/// </summary>
		static NotamAlternateGeometryRepresentation CreatePreciseCircleRepresentation(CoordinateScrapingMatch coordinateMatch, Notam notam)
		{
			// The leading RADIUS or WITHIN and the trailing RADIUS, CENTERED or AROUND are
			// optional in the pattern, but the loop keeps only matches that had one of them.
			string distancePattern = @"\b((RADIUS|WITHIN)?\s+)?" + ScrapingUtilities.distanceMatch + @"(\s+(RADIUS|CENTERED|AROUND)?)?\b";
			var matches = Regex.Matches(notam.ItemE, distancePattern, RegexOptions.IgnoreCase);
			var distances = new List<double>();

			foreach (Match m in matches)
			{
				string distance = m.Value.Trim();

				bool haveTrimmed = false;

				if (distance.StartsWith("RADIUS", StringComparison.InvariantCultureIgnoreCase) || distance.StartsWith("WITHIN", StringComparison.InvariantCultureIgnoreCase))
				{
					distance = distance.Substring(distance.IndexOfAny(new char[] { ' ', '\r', '\n', '\t' }) + 1).Trim();
					haveTrimmed = true;
				}

				if (distance.EndsWith("RADIUS", StringComparison.InvariantCultureIgnoreCase) || distance.EndsWith("CENTERED", StringComparison.InvariantCultureIgnoreCase) || distance.EndsWith("AROUND", StringComparison.InvariantCultureIgnoreCase))
				{
					distance = distance.Substring(0, distance.LastIndexOfAny(new char[] { ' ', '\r', '\n', '\t' })).Trim();
					haveTrimmed = true;
				}

				if (haveTrimmed)
				{
					// This match is near in index to the coordinateMatch we are referring to

					bool isBeforeMatch = m.Index < coordinateMatch.Index && m.Index + m.Length >= coordinateMatch.Index - 30;
					// A match before the coordinate must end no more than 30 characters before the
					// coordinate starts. A match after it must start no more than 30 characters
					// after the coordinate ends.
					bool isAfterMatch = m.Index > coordinateMatch.Index && m.Index <= (coordinateMatch.Index + coordinateMatch.Length) + 30;

					if (isBeforeMatch || isAfterMatch)
					{
						double distanceValue = ScrapingUtilities.ScrapeDistance(distance);

						if (!double.IsNaN(distanceValue))
							distances.Add(distanceValue);
					}
				}
			}

			if (distances.Count == 1 && distances[0] < notam.Radius + 1)
				return new NotamAlternateGeometryRepresentation(notam, new Geometry[]{
                    new CircleGeometry(coordinateMatch.Position, distances[0])}, GraphicalNotamOriginalAction.HideOriginal);
			else
				return new NotamAlternateGeometryRepresentation(notam, new Geometry[]{
                    new CircleGeometry(coordinateMatch.Position, notam.Radius) }, GraphicalNotamOriginalAction.HideOriginal);
		}

		/// <summary>
		/// Turns CRLF and LF line breaks into spaces, then collapses double spaces until none
		/// remain: "A\r\n\r\nB" becomes "A  B" and then "A B". A lone CR and tabs are left as they
		/// are.
		/// </summary>
		public static string CleanItemE(string itemE)
		{
			itemE = itemE.Replace("\r\n", " ").Replace("\n", " ");

			while (itemE.IndexOf("  ") != -1)
				itemE = itemE.Replace("  ", " ");

			return itemE;
		}

		/// <summary>
		/// Matches "either side of line" (optionally "of a straight line") or "along the line",
		/// ignoring case and spacing. The positions are not consulted.
		/// </summary>
		static bool IsDefinitelyRoute(CoordinateScrapingMatch[] positions, string itemE)
		{
			if (Regex.IsMatch(itemE, @"\beither\s*side\s*of(\s*a\s*straight)?\s*line\b", RegexOptions.IgnoreCase))
				return true;

			if (Regex.IsMatch(itemE, @"\balong\s*the\s*line\b", RegexOptions.IgnoreCase))
				return true;

			return false;
		}

		/// <summary>
		/// Keyword checks run in a fixed order, and the first hit decides. WITHIN just before the
		/// first point, WITHIN AREA, or WI AREA give false. ROUTING or LOW LEVEL CORR give true,
		/// even alongside LATERAL LIMITS. LATERAL LIMITS alone gives false. With no keyword, a list
		/// that returns to its first point is an area and an open list is a route.
		/// </summary>
		static bool IsLikelyRoute(CoordinateScrapingMatch[] positions, string itemE)
		{
			// The list counts as closed when the last point repeats the first, or when any later
			// point does; for example, A,B,A,C is closed.
			bool closed = positions.Length >= 3 && positions[0].Position == positions[positions.Length - 1].Position;

			if (!closed)
			{
				for (int i = 1; i < positions.Length; i++)
				{
					if (positions[i].Position == positions[0].Position)
						closed = true;
				}
			}

			// Cleaning again aligns the text with the cleaned string the coordinate Index values
			// came from. The WITHIN check reads the six characters ending one before the first
			// point, which means "WITHIN " directly before it, and runs only when that point
			// starts past index 10.
			itemE = CleanItemE(itemE);

			// Test: 1/8/07 10:13:49 "" -- appears to define a circle about 3 sectors
			if (positions[0].Index > 10 && StringComparer.InvariantCultureIgnoreCase.Compare(itemE.Substring(positions[0].Index - 7, 6), "WITHIN") == 0)
				return false;

			// Case: 2/12/09 05:50:14 "" -- appears to be a lateral boundary declaration
			if (itemE.IndexOf("WITHIN AREA", StringComparison.OrdinalIgnoreCase) != -1 || itemE.IndexOf("WI AREA", StringComparison.OrdinalIgnoreCase) != -1)
				return false;

			if (itemE.IndexOf("ROUTING", StringComparison.OrdinalIgnoreCase) != -1)
				return true;

			// Case: 1/8/07 14:03:01 "Area established for routing purpose and containssection of airway R175."
			// Also
			// Case: 12/4/06 07:26:54: "Exercise SLATER 1 06 requires LOW LEVEL CORRIDOR"
			if (itemE.IndexOf("LOW LEVEL CORR", StringComparison.OrdinalIgnoreCase) != -1)
				return true;

			// Case: 16/08/09 00:57:05 "LATERAL LIMITS:2,5NM EITHER SIDE OF A LINE BETWEEN 40N120W, 40NORTH14ONWEST AND 40.0N16.00W." <-- careful!
			if (itemE.IndexOf("LATERAL LIMITS", StringComparison.OrdinalIgnoreCase) != -1)
				return false;

			return !closed;
		}
	}
}
