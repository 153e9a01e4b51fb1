using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// The colours of the user interface, in one place: warning strips, headings, the route, the
	/// instruments, NOTAM items and weather. The weather colours are those WeatherDrawing grades
	/// conditions with.
	/// </summary>
	internal static class PelroZoColorTable
	{
		// States of an item that can be switched on and off or changed
		public static readonly Color ActivatedColor = Color.FromArgb(0, 153, 0);
		public static readonly Color DeactivatedColor = Color.FromArgb(128, 128, 128);
		public static readonly Color ChangedColor = Color.FromArgb(255, 140, 0);

		// Buttons
		public static readonly Color BlueButtonColor = Color.FromArgb(0, 122, 255);
		public static readonly Color GreenButtonColor = Color.FromArgb(52, 168, 83);
		public static readonly Color RedButtonColor = Color.FromArgb(220, 40, 40);

		// Toolbar: its colour and the alpha it is drawn with
		public static readonly Color ToolbarColor = Color.FromArgb(40, 40, 40);
		public static readonly float ToolbarOpacity = 230;

		// Headings
		public static readonly Color HeadingForegroundColor = Color.FromArgb(0, 51, 102);
		public static readonly Color HeadingGradientColor1 = Color.FromArgb(51, 102, 204);
		public static readonly Color HeadingGradientColor2 = Color.FromArgb(190, 210, 245);
		public static readonly Color MetarHeadingGradientColor = Color.FromArgb(0, 120, 215);
		public static readonly Color TafHeadingGradientColor = Color.FromArgb(0, 150, 120);
		public static readonly Color SigmetHeadingGradientColor = Color.FromArgb(200, 60, 0);

		// Arrows drawn over the map
		public static readonly Color ArrowLightColor = Color.FromArgb(255, 255, 255);
		public static readonly Color ArrowDarkColor = Color.FromArgb(190, 190, 190);
		public static readonly Color ArrowBorderColor = Color.FromArgb(64, 64, 64);

		// The route: magenta, with its turning points, direction markers and alternate
		public static readonly Color RouteFillColor = Color.FromArgb(255, 0, 255);
		public static readonly Color RouteEdgeColor = Color.FromArgb(128, 0, 128);
		public static readonly Color RouteEdgeDangerColor = Color.FromArgb(220, 0, 0);
		public static readonly Color RouteAlternateColor = Color.FromArgb(0, 120, 255);
		public static readonly Color RouteDirectionMarkerColor = Color.FromArgb(255, 255, 255);
		public static readonly Color RouteSelectionMarkerColor = Color.FromArgb(255, 255, 0);
		public static readonly Color RouteTurningpointFillColor = Color.FromArgb(255, 255, 255);
		public static readonly Color RouteTurningpointStrokeColor = Color.FromArgb(128, 0, 128);

		// User waypoints: a blue dot
		public static readonly Color UserWaypointBlueDotFillColor = Color.FromArgb(0, 122, 255);
		public static readonly Color UserWaypointBlueDotBorderColor = Color.FromArgb(255, 255, 255);
		public static readonly Color UserWaypointDarkColor = Color.FromArgb(0, 70, 160);
		public static readonly Color UserWaypointLightColor = Color.FromArgb(120, 180, 255);

		// Instruments: dark faces with a magenta course line
		public static readonly Color InstrumentBackColor1 = Color.FromArgb(20, 20, 20);
		public static readonly Color InstrumentMagentaLineColor = Color.FromArgb(255, 0, 255);
		public static readonly Color InstrumentTrackingColor = Color.FromArgb(0, 230, 0);

		// The approach information map and the area brief preview
		public static readonly Color ApproachInfoLandFillColor = Color.FromArgb(236, 232, 214);
		public static readonly Color ApproachInfoLandBorderColor = Color.FromArgb(160, 150, 120);
		public static readonly Color AreaBriefPreviewInsetColor = Color.FromArgb(80, 0, 0, 0);
		public static readonly Color AreaBriefPreviewOutlineColor = Color.FromArgb(0, 0, 0);

		// NOTAMs: item E text on a pale yellow, and the highlight of coordinates on the map
		public static readonly Color NotamItemEBackgroundColor1 = Color.FromArgb(255, 255, 235);
		public static readonly Color NotamItemEBackgroundColor2 = Color.FromArgb(255, 248, 200);
		public static readonly Color NotamItemEBorderColor = Color.FromArgb(200, 180, 100);
		public static readonly Color NotamItemETextColor = Color.FromArgb(0, 0, 0);

		/// <summary>
		/// The colours a NOTAM's text (item E) is shown in: every NOTAM takes the item E colours.
		/// </summary>
		public static void GetNotamColors(Garvelix.Aviation.Notam notam, out Color textColor, out Color borderColor, out Color backgroundColor1, out Color backgroundColor2)
		{
			textColor = NotamItemETextColor;
			borderColor = NotamItemEBorderColor;
			backgroundColor1 = NotamItemEBackgroundColor1;
			backgroundColor2 = NotamItemEBackgroundColor2;
		}

		public static readonly Color NotamTextTitleColor = Color.FromArgb(0, 0, 0);
		public static readonly Color NotamTextWhenColor = Color.FromArgb(90, 90, 90);
		public static readonly Color NotamCoordinateHighlightBackgroundColor = Color.FromArgb(0, 0, 0);
		public static readonly Color NotamCoordinateHighlightForegroundColor = Color.FromArgb(255, 255, 0);

		// List cells that hold a warning
		public static readonly Color WarningCellBackColor = Color.FromArgb(255, 200, 200);
		public static readonly Color WarningCellForeColor = Color.FromArgb(160, 0, 0);

		// Weather
		public static readonly Color WeatherOKColor = Color.FromArgb(145, 204, 27);
		public static readonly Color WeatherWarningColor = Color.FromArgb(223, 0, 35);
		public static readonly Color WeatherQnhColor = Color.FromArgb(0, 0, 160);
		public static readonly Color WeatherWindColor = Color.FromArgb(0, 90, 200);
		public static readonly Color WeatherWindBackgroundColor = Color.FromArgb(255, 255, 255);
		public static readonly Color WeatherWindBorderColor = Color.FromArgb(0, 0, 0);

		// Warning strips in flight: four backgrounds top to bottom, border, text and its shadow
		public static readonly SkyDemonWarningColors RedWarningColors = new SkyDemonWarningColors(
			Color.FromArgb(235, 70, 70), Color.FromArgb(210, 35, 35), Color.FromArgb(190, 0, 0), Color.FromArgb(160, 0, 0),
			Color.FromArgb(100, 0, 0), Color.White, Color.FromArgb(128, 0, 0, 0));
		public static readonly SkyDemonWarningColors YellowWarningColors = new SkyDemonWarningColors(
			Color.FromArgb(255, 235, 100), Color.FromArgb(255, 220, 40), Color.FromArgb(245, 200, 0), Color.FromArgb(225, 175, 0),
			Color.FromArgb(150, 110, 0), Color.Black, Color.FromArgb(128, 255, 255, 255));
		public static readonly SkyDemonWarningColors BlueWarningColors = new SkyDemonWarningColors(
			Color.FromArgb(100, 160, 235), Color.FromArgb(60, 125, 215), Color.FromArgb(30, 95, 190), Color.FromArgb(15, 70, 160),
			Color.FromArgb(10, 40, 100), Color.White, Color.FromArgb(128, 0, 0, 0));
		public static readonly SkyDemonWarningColors BlackWarningColors = new SkyDemonWarningColors(
			Color.FromArgb(80, 80, 80), Color.FromArgb(50, 50, 50), Color.FromArgb(25, 25, 25), Color.FromArgb(0, 0, 0),
			Color.FromArgb(0, 0, 0), Color.White, Color.FromArgb(128, 0, 0, 0));

		// Warning strips while planning: pale background, coloured border; one shade, no text shadow,
		// so the in-flight warnings and alerts can show them too
		public static readonly SkyDemonWarningColors RedPlanningWarningColors = new SkyDemonWarningColors(
			Color.FromArgb(255, 225, 225), Color.FromArgb(255, 225, 225), Color.FromArgb(255, 225, 225), Color.FromArgb(255, 225, 225), Color.FromArgb(200, 0, 0), Color.Black, Color.Transparent);
		public static readonly SkyDemonWarningColors YellowPlanningWarningColors = new SkyDemonWarningColors(
			Color.FromArgb(255, 246, 205), Color.FromArgb(255, 246, 205), Color.FromArgb(255, 246, 205), Color.FromArgb(255, 246, 205), Color.FromArgb(230, 180, 0), Color.Black, Color.Transparent);
		public static readonly SkyDemonWarningColors GreenPlanningWarningColors = new SkyDemonWarningColors(
			Color.FromArgb(225, 245, 220), Color.FromArgb(225, 245, 220), Color.FromArgb(225, 245, 220), Color.FromArgb(225, 245, 220), Color.FromArgb(0, 150, 0), Color.Black, Color.Transparent);
		public static readonly SkyDemonWarningColors BluePlanningWarningColors = new SkyDemonWarningColors(
			Color.FromArgb(225, 236, 255), Color.FromArgb(225, 236, 255), Color.FromArgb(225, 236, 255), Color.FromArgb(225, 236, 255), Color.FromArgb(60, 120, 200), Color.Black, Color.Transparent);
		public static readonly SkyDemonWarningColors WhitePlanningWarningColors = new SkyDemonWarningColors(
			Color.White, Color.White, Color.White, Color.White, Color.FromArgb(200, 200, 200), Color.Black, Color.Transparent);
	}
}
