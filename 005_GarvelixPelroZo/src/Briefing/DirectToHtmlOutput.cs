/*
 * Builds the HTML body for the Direct To list. If the current position is invalid it returns an
 * empty page, and otherwise it gets a glide-range polygon and picks the aerodromes to list: the
 * home airfield first when it is at least 5 distance units away, then up to 15 of the nearest
 * route targets with a long enough runway. Each aerodrome becomes a tappable row whose link
 * carries its index in the returned waypoint array, so row order and array order must stay the
 * same. A row shows a drawn airfield image, the name and identifier, the runways from longest to
 * shortest, and an arrow and distance measured from the current track.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using Android.Graphics;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Math = System.Math;
using Color = System.Drawing.Color;
using Bitmap = System.Drawing.Bitmap;

namespace Garvelix.PelroZo.Briefing;

internal static class DirectToHtmlOutput
	{
		public static HtmlParts GenerateDetailHtmlOutput(ApplicationEnvironment environment, out Waypoint[] resultWaypoints)
		{
			var sb = new StringBuilder();

			var navigation = environment.InFlightServices;
			// Without a valid position the waypoint array is null rather than empty, so whatever
			// reads it must check for null.
			if (!EarthPosition.IsValid(navigation.NavigationData.Position))
			{
				resultWaypoints = null;
				return HtmlParts.GenerateEmpty("Unknown Position");
			}

			GlideSafeResults glideResults;
			try
			{
				// Any exception is logged and treated as having no glide data, so the list still
				// renders and only the green can-glide highlight is lost.
				glideResults = environment.InFlightServices.GlideSafe.CalculateSync(500);
			}
			catch (Exception ex)
			{
				CrashReporter.LogException(ex, "While generating HTML for Direct To");
				glideResults = null;
			}
			EarthPosition[] glidePolygon = (glideResults == null) ? null : new EarthPosition[glideResults.Projection.Length];
			if (glidePolygon != null)
			{
				// Generates the points for the polygonal glide safe boundary
				for (int i = 0; i < glideResults.Projection.Length; ++i)
				{
					// Each projection entry gives a bearing and a distance from the current
					// position. It is turned into an earth position so the polygon uses the same
					// coordinates as airfield positions when PointInPolygon tests them.
					EarthPosition pos = GreatCircle.CalculatePosition(navigation.NavigationData.Position, glideResults.Projection[i].EventualBearing, glideResults.Projection[i].Distance);
					glidePolygon[i] = pos;
				}
			}

			var homeAirfieldPosition = environment.Options.PlanningOptions.HomeAirfieldPosition;
			List<Waypoint> resultWaypointsList = new List<Waypoint>();

			// Home airfield
			if (EarthPosition.IsValid(navigation.NavigationData.Position) && EarthPosition.IsValid(homeAirfieldPosition) && GreatCircle.CalculateDistance(navigation.NavigationData.Position, homeAirfieldPosition) >= 5)
			{
				// A close waypoint that is not an Aerodrome gives null here, and then there is no
				// home row.
				Aerodrome home = environment.DataManager.WaypointManager.ResolveOrFindCloseWaypoint(homeAirfieldPosition) as Aerodrome;
				if (home != null)
				{
					// Added before the nearest airfields, so the home row gets index 0.
					AddAirfields(sb, new Aerodrome[] { home }, environment, glidePolygon, resultWaypointsList);
				}
			}
			
			// Bearing friendly
			var friendly = new List<Aerodrome>(navigation.GetRouteDirectTargets(environment.Trip.SelectedJourney, environment.DataManager.WaypointManager));

			// Avoid airfields too short
			if (environment.Trip.Aircraft.AirframeType != AircraftSymbolType.Airship)
			{
				// The loop runs backwards so that RemoveAt does not shift entries that have not
				// been checked yet. Airships skip this runway filter entirely.
				for (int i = friendly.Count - 1; i >= 0; i--)
				{
					var af = friendly[i];
					// An aerodrome with no runways is dropped. Writing the test as a negated >=
					// means a length that fails the comparison, such as NaN, is dropped as well.
					if (af.LongestRunway == null || !(af.LongestRunway.Length >= environment.Trip.Aircraft.MinimumRunwayLengthMetres))
					{
						friendly.RemoveAt(i);
					}
				}
			}

			// Take the top 15, sorted by distance, but have home airfield be first
			friendly.Sort((s1, s2) =>
			{
				// Sorts in ascending order of great-circle distance from the current position. The
				// distance is recomputed for every comparison.
				return GreatCircle.CalculateDistance(navigation.NavigationData.Position, s1.Position).CompareTo(GreatCircle.CalculateDistance(navigation.NavigationData.Position, s2.Position));
			});
			// Cuts the list to 15 entries. For example, 20 remaining candidates lose indices 15 to
			// 19 and keep the 15 nearest. The home row is separate, so up to 16 rows can appear.
			while (friendly.Count >= 16)
			{
				friendly.RemoveAt(15);
			}

			// The indices carry on from the list's current count, so with a home row present the
			// first of these rows gets index 1.
			AddAirfields(sb, friendly.ToArray(), environment, glidePolygon, resultWaypointsList);

			resultWaypoints = resultWaypointsList.ToArray();

			var parts = new HtmlParts("SkyDemon Direct To", directToCss, sb.ToString());
			parts.EmbeddedStylesheets = new[] { "general.css", "buttons.css" };
			return parts;
		}

		/// <summary>
		/// Wraps the rows in one buttons div. Each row gets the list count as its index before the
		/// aerodrome is added, so the index always equals that aerodrome's position in
		/// resultWaypointsList.
		/// </summary>
		private static void AddAirfields(StringBuilder html, Aerodrome[] airfields, ApplicationEnvironment environment, EarthPosition[] glidePolygon, List<Waypoint> resultWaypointsList)
		{
			html.AppendLine("<div class=\"buttons\">");

			foreach (Aerodrome airfield in airfields)
			{
				AddAirfield(html, airfield, environment, glidePolygon, resultWaypointsList.Count);
				resultWaypointsList.Add(airfield);
			}

			html.AppendLine("</div>");
		}

		private static void AddAirfield(StringBuilder html, Aerodrome airfield, ApplicationEnvironment environment, EarthPosition[] glidePolygon, int index)
		{
			EarthPosition navPos = environment.InFlightServices.NavigationData.Position;

			// The index is formatted with the invariant culture to match the invariant int.Parse
			// that reads it back from the directTo command.
			html.AppendLine("<a class=\"button partofverticalbuttongroup\" href='ios:directTo(" + index.ToString(CultureInfo.InvariantCulture) + ")'>");
			// The canglide class, which the stylesheet colours green, is set only when a glide
			// polygon exists and contains the airfield.
			html.AppendLine("<table class=\"buttonlayout " + (glidePolygon != null && GeometryUtilities.PointInPolygon(glidePolygon, airfield.Position) ? "canglide" : String.Empty) + "\"><colgroup><col class=\"imagecolumn\" /><col /><col class=\"runwayscolumn\" /><col class=\"distancecolumn\" /></colgroup><tr>");
			
			// Add image
			html.Append("<td><div style=\"width: 11mm; height: 11mm; margin-left: 1mm; display: inline-block; position: relative;\">");
			// Drawn at 64 by 64 pixels and shown at 11 mm. Passing null live data means no rating
			// stars are drawn.
			Bitmap bitmap = ProduceAirfieldImage(airfield, new Size(64, 64), null);
			html.Append("<img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(bitmap) + "\" style='width: 11mm; height: 11mm' />");
			html.AppendLine("</div></td>");

			// Add name and other bits
			html.AppendLine("<td><div class=\"buttoncontent\">");
			html.AppendLine("<div class=\"buttontitle\">" + HtmlOutput.HtmlEncode(airfield.Name) + "</div>");
			// Uses the ICAO identifier when there is one and the local identifier otherwise. An
			// empty result gets no subtitle line.
			string subtitleText = airfield.IcaoEntity != null ? airfield.IcaoEntity.Identifier : airfield.LocalIdentifier;
			if (subtitleText.Length > 0)
			{
				html.AppendLine("<div class=\"buttonsubtitle\">" + HtmlOutput.HtmlEncode(subtitleText) + "</div>");
			}
			html.AppendLine("</div></td>");

			var sortedRwys = new List<Runway>(airfield.Runways);
			// Compares s2 with s1, so the runways come out longest first.
			sortedRwys.Sort((s1, s2) => { return s2.Length.CompareTo(s1.Length); });

			// Add runway details
			html.Append("<td style=\"position: relative\">");
			foreach (Runway rw in sortedRwys)
			{
				AppendRunway(html, rw);
			}
			html.AppendLine("</td>");

			// Add distance to the aerodrome
			html.Append("<td>");
			html.Append("<div class=\"arrowcontainer\">");
			// The arrow glyph points right at 0 degrees and CSS rotation turns clockwise, so
			// subtracting 90 makes a heading of 0 point up. Subtracting the track then makes the
			// arrow relative to the direction of travel. For example, heading 90 with track 90
			// gives -90, which points straight ahead. If the track is NaN the arrow stays
			// north-up.
			double direction = GreatCircle.CalculateHeading(navPos, airfield.Position) - 90; // Point down by default, since arrow points right
			if (!float.IsNaN(environment.InFlightServices.NavigationData.Track))
				direction -= environment.InFlightServices.NavigationData.Track;
			// The cast to int truncates the angle toward zero.
			html.Append("<span class=\"arrow\" style=\"transform: rotate(" + ((int)direction).ToString() + "deg)\">&#x279E;</span><br />");
			html.Append("<span>" + FormattingOptions.Default.FormatDistance(GreatCircle.CalculateDistance(navPos, airfield.Position)) + "</span>");
			html.Append("</div>");

			html.AppendLine("</td>");

			html.AppendLine("</tr></table></a>");
		}
		
		private static void AppendRunway(StringBuilder html, Runway runway)
		{
			// Bar width is 25 mm for every 1000 length units, capped at 1500. For example, 800
			// gives 20 mm, and 2000 is capped to give 37.5 mm.
			float width = (Math.Min(runway.Length, 1500f) / 1000f) * 25;

			Color fillColor, borderColor, textColor;
			// Fill, border and text colours depend on the runway surface type.
			AirfieldDetailRendering.GetRunwayColors(runway.SurfaceType, out fillColor, out borderColor, out textColor);

			html.Append("<div class=\"runway\" style=\"background: " + ColorUtility.GetHtmlColor(fillColor) + "; color: " + ColorUtility.GetHtmlColor(textColor) + "; border: " + ColorUtility.GetHtmlColor(borderColor) + "; width: " + width.ToString() + "mm\">");

			string text = FormattingOptions.Default.FormatLength(runway.Length, false);
			// The unit is added with no space between it and the number.
			text += FormattingOptions.Default.GetLengthUnits();

			html.Append(text);
			html.AppendLine("</div>");
		}

		static Bitmap ProduceAirfieldImage(Aerodrome airfield, Size size, AirfieldLiveData liveData)
		{
			return ExampleMapImages.CreateExampleImage(size.Width, size.Height, (context, bounds) =>
			{
				// The rating is divided by 10 and rounded, so 42 gives 4 stars. Math.Round rounds
				// half to even, so 25 gives 2.
				int stars = liveData != null ? (int)Math.Round(liveData.Rating / 10f) : 0;
				int starRegionHeight = bounds.Width / 5;
				// When stars are shown, the symbol area loses a band one fifth of the width high.
				// At 64 pixels that band is 12, leaving a symbol rectangle 63 wide and 51 high.
				DrawSymbol(context, airfield, new Rectangle(bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1 - ((stars > 0) ? starRegionHeight : 0)));
				if (stars > 0)
				{
					// The star band is placed 1.3 band heights above the bottom, which is 15
					// pixels for a 64-pixel image.
					AirfieldFeedbackOverlay.DrawStars(context, new Rectangle(bounds.X, bounds.Bottom - (int)(starRegionHeight * 1.3), bounds.Width, starRegionHeight), starRegionHeight, stars);
				}
			});
		}

		static void DrawSymbol(DrawingContext context, Aerodrome airfield, Rectangle bounds)
		{
			AirfieldMainPerimeter mainPerim = null;
			// If there are several main perimeters, the last one in MappedEntities is used.
			foreach (Entity item in airfield.MappedEntities)
			{
				if (item is AirfieldMainPerimeter) mainPerim = (AirfieldMainPerimeter)item;
			}

			if (mainPerim != null)
			{
				// Save and Restore keep the translation from carrying over into later drawing on
				// the same context.
				context.Save();
				context.Translate(bounds.X, bounds.Y);
				// The projection is fitted to the perimeter's clipping region at the size of the
				// bounds, so the perimeter and runways fill the image.
				MercatorProjection proj = MercatorProjection.CreateProjectionFor(mainPerim.Geometry.ClippingRegion, 0, bounds.Size, ScaledRendering.DotsPerInch);

				AirfieldDetailRendering.DrawMainPerimeter(context, null, proj, mainPerim, false);
				AirfieldDetailRendering.DrawRunways(context, proj, airfield, airfield.Runways, true);

				context.Restore();
			}
			else
			{
				// With no perimeter, a generic symbol is drawn at half the shorter side and
				// centred. For a 63 by 51 area that gives size 25 at an offset of 19, 13.
				int size = (int)(Math.Min(bounds.Width, bounds.Height) * 0.5);
				bounds = new Rectangle(bounds.X + (bounds.Width / 2) - (size / 2), bounds.Y + (bounds.Height / 2) - (size / 2), size, size);

				AirfieldSymbolRendering.RenderAirfieldSymbol(context, airfield, ChartRenderer.Current, bounds, true, true, 0f);
			}
		}
		
		/// <summary>
		/// The column classes match the colgroup written in AddAirfield. canglide gives rows within
		/// glide range their green background, and runway styles the bars that AppendRunway sizes.
		/// </summary>
		static string directToCss =
			"<style type='text/css'>\r\n" +
			".imagecolumn\r\n" +
			"{\r\n" +
				"\twidth: 11mm;\r\n" +
			"}\r\n" +
			"\r\n" +
			".runwayscolumn\r\n" +
			"{\r\n" +
				"\twidth: 6em;\r\n" +
			"}\r\n" +
			"\r\n" +
			".distancecolumn\r\n" +
			"{\r\n" +
				"\twidth: 4em;\r\n" +
			"}\r\n" +
			"\r\n" +
			"div.arrowcontainer\r\n" +
			"{\r\n" +
				"\ttext-align: center;\r\n" +
				"\tmargin: 0 0.3em;\r\n" +
			"}\r\n" +
			"\r\n" +
			"span.arrow\r\n" +
			"{\r\n" +
				"\tfont-size: 24pt;\r\n" +
				"\tdisplay: inline-block;\r\n" +
				"\tline-height: 100%;\r\n" +
			"}\r\n" +
			"\r\n" +
			"table.canglide\r\n" +
			"{\r\n" +
				"\tbackground: #DDFFDD;\r\n" +
			"}\r\n" +
			"\r\n" +
			"div.runway\r\n" +
			"{\r\n" +
				"\tfont-size: 80%;\r\n" +
				"\ttext-align: center;\r\n" +
				"\tmargin: 0.2em 0 0.2em auto;\r\n" +
				"\tpadding: 0.2em 0em;\r\n" +
				"\tborder: 1px solid;\r\n" +
				"\tborder-radius: 0.2em;\r\n" +
				"\ttext-overflow: clip; /* Needed so that tiny runways don't expand vertically while wrapping the text */\r\n" +
				"\twhite-space: nowrap; /* Needed so that tiny runways don't expand vertically while wrapping the text */\r\n" +
			"}\r\n" +
			"</style>\r\n";
	}
