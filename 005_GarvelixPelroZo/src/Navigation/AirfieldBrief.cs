/*
 * Draws a briefing panel for one airfield: a sky gradient carrying the airfield name and radio
 * frequencies, and a land strip carrying a runway picture. The airfield comes from the
 * extended-centreline plotter's selected approach when there is one, otherwise from the ground
 * situation service's nearest airfield. Change events from those two services re-evaluate the
 * airfield, raise ShouldBeVisibleChanged when the chosen airfield, approach or runway differs, and
 * then repaint. Formatting and chart-renderer changes only repaint. Draw picks the approach or
 * ground layout from displayMode. The ground layout warps a rendered runway bitmap into
 * perspective and overlays surface-wind arrows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using Garvelix.PelroZo;
using Garvelix.PelroZo.UI;
using Math = System.Math;
using Garvelix.Aviation.Weather;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Briefing display shown for nearest airfields and selected approaches.
	/// </summary>
	internal class AirfieldBrief : BasicView
	{
		/// <summary>
		/// Supplies the selected approach, the ground situation and, through PlanningServices, the
		/// host whose weather data feeds the ground view's wind arrows.
		/// </summary>
		NavigationServices navigationServices;
		NotamManager notamManager;
		Trip trip;
		
		/// <summary>
		/// Set by the three Set methods and read only by Draw to choose a layout; the airfield
		/// field alone decides ShouldBeVisible.
		/// </summary>
		AirfieldBriefDisplayMode displayMode;
		Aerodrome airfield;
		/// <summary>
		/// After any Set call, at most one of groundRunway and approach is non-null: the approach
		/// setter clears groundRunway, the ground setter clears approach, and SetNoDisplay clears
		/// both.
		/// </summary>
		RunwayAtAirfield groundRunway;
		RunwayApproach approach;

		/// <summary>
		/// Fired when the result of <see cref="ShouldBeVisible"/> changes.
		/// </summary>
		public event EventHandler ShouldBeVisibleChanged;

		/// <summary>
		/// Fired when the brief is tapped.
		/// </summary>
		public event EventHandler Clicked;

		/// <summary>
		/// The first two subscriptions change what is shown and so re-evaluate the airfield, while
		/// the last two only affect appearance and just repaint; Dispose must remove exactly these
		/// four handlers.
		/// </summary>
		public AirfieldBrief(NavigationServices navigationServices, NotamManager notamManager, Trip trip)
		{
			this.navigationServices = navigationServices;
			this.notamManager = notamManager;
			this.trip = trip;

			navigationServices.ExtendedCentrelinePlotter.SelectedApproachChanged += this.OnVisibilityDependentItemChanged;
			navigationServices.GroundSituationService.GroundSituationChanged += this.OnVisibilityDependentItemChanged;

			FormattingOptions.Default.OptionsChanged += this.OnDrawingDependentItemChanged;
			ChartRenderer.ChartRendererChanged += this.OnDrawingDependentItemChanged;
		}

		/// <summary>
		/// Unhooks the same four handlers the constructor added, so the shared services and the
		/// static renderer event stop referring to this view once it is disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				navigationServices.ExtendedCentrelinePlotter.SelectedApproachChanged -= this.OnVisibilityDependentItemChanged;
				navigationServices.GroundSituationService.GroundSituationChanged -= this.OnVisibilityDependentItemChanged;

				FormattingOptions.Default.OptionsChanged -= this.OnDrawingDependentItemChanged;
				ChartRenderer.ChartRendererChanged -= this.OnDrawingDependentItemChanged;
			}

			base.Dispose(disposing);
		}

		protected virtual void OnClicked(EventArgs e)
		{
			if (Clicked != null)
				Clicked(this, e);
		}

		/// <summary>
		/// Gets the ideal width of the attention display based on the virtual radar size.
		/// </summary>
		public static int GetIdealWidth(int virtualRadarWidth, int virtualRadarHeight)
		{
			// Width is at least the radar height, at most 1.5 times it, and never above 40 mm. For
			// example, radar 800×100 gives max(200,100)=200, then min(200,150)=150, then the 40 mm
			// cap; radar 200×100 gives max(50,100)=100.
			return Math.Min(Math.Min(Math.Max((int)(virtualRadarWidth * 0.25), virtualRadarHeight), (int)(virtualRadarHeight * 1.5)), (int)ScaledRendering.MM(40));
		}

		/// <summary>
		/// Sends the <see cref="ShouldBeVisibleChanged"/> event.
		/// </summary>
		protected virtual void OnShouldBeVisibleChanged(EventArgs e)
		{
			if (ShouldBeVisibleChanged != null)
				ShouldBeVisibleChanged(this, e);
		}

		#region Data consistency

		/// <summary>
		/// Re-evaluation runs first, so listeners see ShouldBeVisibleChanged before the repaint is
		/// requested.
		/// </summary>
		void OnVisibilityDependentItemChanged(object sender, EventArgs e)
		{
			EvaluateAirfieldAndRunway();
			OnDrawingDependentItemChanged(sender, e);
		}

		/// <summary>
		/// A selected approach takes precedence over the nearest ground airfield; when there is
		/// neither, the brief is cleared.
		/// </summary>
		void EvaluateAirfieldAndRunway()
		{
			if (navigationServices.ExtendedCentrelinePlotter.SelectedApproach != null)
			{
				// The selected approach is cast to RunwayAtAirfield to reach its airfield. The
				// approach itself is passed only when it is explicit; otherwise null is passed,
				// and the approach view then shows the title with radios and no runway.
				SetApproachDisplay(((RunwayAtAirfield)navigationServices.ExtendedCentrelinePlotter.SelectedApproach).Airfield,
					navigationServices.ExtendedCentrelinePlotter.IsExplicitApproach ? navigationServices.ExtendedCentrelinePlotter.SelectedApproach : null);
			}
			else if (navigationServices.GroundSituationService.NearestAirfield != null)
			{
				SetGroundDisplay(navigationServices.GroundSituationService.NearestAirfield, navigationServices.GroundSituationService.NearestRunway);
			}
			else
			{
				SetNoDisplay();
			}
		}

		/// <summary>
		/// Raises ShouldBeVisibleChanged only when something was actually cleared, so repeated
		/// calls with nothing shown stay silent.
		/// </summary>
		void SetNoDisplay()
		{
			this.displayMode = AirfieldBriefDisplayMode.None;

			if (this.airfield != null || this.approach != null || this.groundRunway != null)
			{
				this.airfield = null;
				this.approach = null;
				this.groundRunway = null;

				OnShouldBeVisibleChanged(EventArgs.Empty);
			}
		}

		void SetApproachDisplay(Aerodrome airfield, RunwayApproach approach)
		{
			this.displayMode = AirfieldBriefDisplayMode.Approach;

			// The event fires when the airfield or approach differs from the current one, or when
			// switching away from ground mode, which leaves groundRunway set.
			if (airfield != this.airfield || approach != this.approach || this.groundRunway != null)
			{
				this.airfield = airfield;
				this.approach = approach;
				this.groundRunway = null;

				OnShouldBeVisibleChanged(EventArgs.Empty);
			}
		}

		void SetGroundDisplay(Aerodrome airfield, RunwayEnd runwayEnd)
		{
			this.displayMode = AirfieldBriefDisplayMode.Ground;

			// A new RunwayAtAirfield wrapper is built on every change, so the check compares its
			// airfield and runway end rather than the wrapper. It also fires when coming from
			// approach mode or when no ground runway exists yet.
			if (this.approach != null || this.groundRunway == null || this.groundRunway.Airfield != airfield || this.groundRunway.RunwayEnd != runwayEnd)
			{
				this.airfield = airfield;
				this.groundRunway = new RunwayAtAirfield(airfield, runwayEnd);
				this.approach = null;

				OnShouldBeVisibleChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the step up briefing should be visible.
		/// </summary>
		public bool ShouldBeVisible
		{
			// Depends only on the airfield; displayMode is not consulted.
			get { return airfield != null; }
		}

		#endregion

		#region Drawing

		protected override void Draw(DrawingContext context)
		{
			// The sky gradient fills the whole panel first, so the None mode leaves only this
			// background.
			context.DrawVerticalGradient(this.Bounds, new Color[] { ChartRenderer.Current.VirtualRadarStyle.SkyColor1, ChartRenderer.Current.VirtualRadarStyle.SkyColor2 }, new float[] { 0, 1 });

			switch (displayMode)
			{
				case AirfieldBriefDisplayMode.Approach:
					DrawApproachView(context);
					break;

				case AirfieldBriefDisplayMode.Ground:
					DrawGroundView(context);
					break;
			}
		}

		/// <summary>
		/// The upper half is sky, holding the title and the ground-type radios. The lower half is
		/// land, holding the runway picture and, when the wind is strong enough, wind arrows.
		/// </summary>
		void DrawGroundView(DrawingContext context)
		{
			Rectangle bounds = Bounds;

			int heightOfSky = (int)(bounds.Height * 0.5);
			Rectangle skyBounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, heightOfSky);
			DrawTitleInSky(context, ref skyBounds, true, true);

			Rectangle landBounds = new Rectangle(bounds.X, bounds.Y + heightOfSky, bounds.Width, bounds.Height - heightOfSky);
			DrawLand(context, landBounds);

			Rectangle runwayBounds;
			try
			{
				// If drawing the runway throws NullReferenceException, the method returns at once
				// and no wind is drawn.
				runwayBounds = DrawRunway(context, landBounds, groundRunway);
			}
			catch (NullReferenceException)
			{
				return;
			}

			// A null runway end is drawn as an outline without a bearing, and an empty rectangle
			// leaves nowhere to anchor arrows, so the wind step is skipped in both cases.
			if (groundRunway.RunwayEnd == null || runwayBounds.IsEmpty)
				return;

			double runwayTrueBearing = groundRunway.RunwayEnd.GetTrueBearing();
			if (!double.IsNaN(runwayTrueBearing))
			{
				ApplicationEnvironment host = (ApplicationEnvironment)navigationServices.PlanningServices.DataManager.Host;
				WindInformation surfaceWind = ApproachInformationHtmlOutput.GetSurfaceWind(airfield, host.TafMetarContainer, host.AtmosphericModelManager, out _);
				// Arrows are drawn only for a specific (not variable) direction with a speed of at
				// least 5.
				if (surfaceWind != null && surfaceWind.DirectionType == WindDirectionType.Specific && surfaceWind.Speed >= 5)
				{
					DrawSurfaceWindAroundRunway(context, landBounds, runwayBounds,
						runwayTrueBearing, surfaceWind);
				}
			}
		}

		/// <summary>
		/// Draws arrows around the runway indicating the surface wind, taking into account the runway orientation.
		/// </summary>
		static void DrawSurfaceWindAroundRunway(DrawingContext context, Rectangle landBounds, Rectangle runwayBounds, double trueBearing, WindInformation surfaceWind)
		{
			// The wind is rotated into runway coordinates by subtracting the runway bearing, so
			// that sine gives the crosswind and cosine the head/tail component. For example, wind
			// 030 at 20 on a runway of bearing 360 gives a relative angle of 30°, a crosswind of
			// 10 and a headwind of about 17.3.
			using (var font = FontSizing.CreateReadingFont(SdFontSize.Small))
			{
				// The cross-wind is the X axis, the tail-wind is aligned to the arrow direction
				var transposedWind = new Velocity(surfaceWind.Direction - trueBearing, surfaceWind.Speed);
				float arrowLength = ScaledRendering.MMPrecise(0.8f);
				float arrowHeadWidth = arrowLength * 1.2f;
				float arrowHeadLength = arrowLength * 3f;
				bool crossWindFromEast = false;

				// Horizontal (cross-wind) component
				{
					// 0.017453292 is π/180, converting the relative angle from degrees to radians.
					// A positive result means wind from the right of the runway direction,
					// recorded as crossWindFromEast.
					double horizontalComponent = transposedWind.Speed * Math.Sin(transposedWind.Direction * 0.017453292f);
					if (Math.Abs(horizontalComponent) >= 5)
					{
						crossWindFromEast = horizontalComponent > 0;
						string windText = FormattingOptions.Default.ConvertSpeed(Math.Abs(horizontalComponent)).ToString("f0") + " " + FormattingOptions.Default.GetSpeedUnits();
						var textSize = context.MeasureText(windText, font);

						Color windColor = WeatherDrawing.GetWindColor(new Velocity(0, 10), out Color windOutlineColor);
						int totalArrowWidth = runwayBounds.X - landBounds.X;
						// Arrow size scales with the component and saturates at 15: a crosswind of
						// 7.5 fills half the gap between the land's left edge and the runway's
						// left edge.
						float arrowSize = (float)Math.Min(Math.Abs(horizontalComponent) / 15, 1) * totalArrowWidth;
						// The arrow ends on the runway edge nearest the wind and starts arrowSize
						// further out, so it points in toward the runway; its label sits one text
						// height below it.
						var arrowEndPoint = new PointF(horizontalComponent > 0 ? runwayBounds.Right : runwayBounds.Left,
							landBounds.Y + textSize.Height / 2);
						var arrowStartPoint = new PointF(horizontalComponent > 0 ? arrowEndPoint.X + arrowSize : arrowEndPoint.X - arrowSize,
							arrowEndPoint.Y);

						context.DrawArrow(new SkyDemonSolidBrush(windColor), arrowStartPoint, arrowEndPoint, arrowLength, arrowHeadWidth, arrowHeadLength, new SkyDemonPen(windOutlineColor));

						var textRectangle = new Rectangle(horizontalComponent > 0 ? runwayBounds.Right : runwayBounds.Left - textSize.Width, landBounds.Y + textSize.Height,
							textSize.Width, textSize.Height);
						context.DrawText(windText, font, textRectangle, TextHAlign.Center, TextVAlign.Middle, false, Color.Black);
					}
				}

				// Vertical (tail/head) component
				{
					double verticalComponent = transposedWind.Speed * Math.Cos(transposedWind.Direction * 0.017453292f);
					if (Math.Abs(verticalComponent) >= 5)
					{
						// Since the wind direction is the direction it blows from, a negative
						// cosine means it blows from behind the runway heading, which is a
						// tailwind.
						bool isTailWind = verticalComponent < 0;
						string windText = FormattingOptions.Default.ConvertSpeed(Math.Abs(verticalComponent)).ToString("f0") + " " + FormattingOptions.Default.GetSpeedUnits();
						var textSize = context.MeasureText(windText, font);

						// The colour is chosen by passing a fixed speed to the wind-colour lookup,
						// 50 for a tailwind and 10 for a headwind, so the two cases are told apart
						// by colour.
						Color windColor = WeatherDrawing.GetWindColor(new Velocity(0, isTailWind ? 50 : 10), out Color windOutlineColor);

						int totalArrowLength = textSize.Height * 2;
						float arrowSize = (float)Math.Min(Math.Abs(verticalComponent) / 15, 1) * totalArrowLength;
						// The vertical arrow goes on the runway side opposite the crosswind arrow
						// so the two do not overlap; crosswind from the east puts it on the left
						// edge.
						var runwayCentrePoint = new PointF(crossWindFromEast ? runwayBounds.Left : runwayBounds.Right,
							landBounds.Top + totalArrowLength / 2);
						// The start and end points lie arrowSize/2 either side of the anchor
						// point, and their angles are swapped between tailwind and headwind, so
						// the arrow flips direction.
						var arrowStartPoint = PolygonUtilities.GetCirclePoint(runwayCentrePoint, arrowSize / 2, isTailWind ? 0 : 180);
						var arrowEndPoint = PolygonUtilities.GetCirclePoint(runwayCentrePoint, arrowSize / 2, isTailWind ? 180 : 0);

						context.DrawArrow(new SkyDemonSolidBrush(windColor), arrowEndPoint, arrowStartPoint, arrowLength, arrowHeadWidth, arrowHeadLength, new SkyDemonPen(windOutlineColor));

						// The label goes outside the arrow, to the left when anchored on the left
						// edge and to the right otherwise, offset by half a text height from the
						// anchor.
						var textRectangle = new Rectangle((crossWindFromEast ? (int)runwayCentrePoint.X - textSize.Height / 2 - textSize.Width : (int)runwayCentrePoint.X + textSize.Height / 2), (int)runwayCentrePoint.Y - textSize.Height / 2, textSize.Width, textSize.Height);
						context.DrawText(windText, font, textRectangle, TextHAlign.Center, TextVAlign.Middle, false, Color.Black);
					}
				}
			}
		}

		void DrawApproachView(DrawingContext context)
		{
			Rectangle bounds = Bounds;

			// The approach layout gives the sky 60% of the height to make room for the centreline
			// and circuit-height label.
			int heightOfSky = (int)(bounds.Height * 0.6);
			Rectangle skyBounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, heightOfSky);
			// Radios are shown only when there is no explicit approach; with an approach, the sky
			// instead holds the centreline drawn by DrawSelectedApproach.
			DrawTitleInSky(context, ref skyBounds, approach == null, false);

			// Don't continue if we don't have an approach
			if (approach == null)
				return;

			Rectangle landBounds = new Rectangle(bounds.X, bounds.Y + heightOfSky, bounds.Width, bounds.Height - heightOfSky);
			DrawLand(context, landBounds);
			DrawSelectedApproach(context, skyBounds, landBounds);
		}

		void DrawSelectedApproach(DrawingContext context, Rectangle skyBounds, Rectangle landBounds)
		{
			// The runway starts at the middle of the land strip and extends 4 mm past its right
			// edge, so it runs off the panel.
			int runwayEndBaseX = (int)(landBounds.X + landBounds.Width * 0.5f); // 50% under left
			int runwayEndBaseY = landBounds.Y + landBounds.Height / 2;
			int runwayThickness = (int)Math.Min(ScaledRendering.MM(8), landBounds.Height - UIElementSize.StandardPadding * 2);

			PointF runwayBasePoint = new PointF(runwayEndBaseX, runwayEndBaseY);
			PointF runwayTopPoint = new PointF(runwayEndBaseX + landBounds.Width * 0.5f + ScaledRendering.MM(4), runwayEndBaseY);

			// For a far-end approach the two points are swapped, so the runway's base end is drawn
			// at the right-hand point.
			DrawRunway(context, approach.RunwayEnd, approach.RunwayEnd.Far ? runwayTopPoint : runwayBasePoint, approach.RunwayEnd.Far ? runwayBasePoint : runwayTopPoint, runwayThickness);

			int briefColoumnEndBaseX = (int)(landBounds.X + landBounds.Width * 0.25f); // 25% under left
			int centreLineHeight = skyBounds.Y + skyBounds.Height / 2;
			
			// Draw the centreline
			float lineThickness = RouteDrawing.GetRouteThickness(ScaledRendering.MM(2));
			// The centreline runs level at mid-sky height from the left edge to 25% of the width,
			// then descends to the runway's start point.
			RouteSegmentDrawing segment = RouteSegmentDrawing.FromLine(new PointF[] 
			{ 
				new PointF(skyBounds.X, centreLineHeight),
				new PointF(briefColoumnEndBaseX, centreLineHeight),
				new PointF(runwayEndBaseX, runwayEndBaseY)
			}, lineThickness, true);

			RouteDrawing.DrawRouteSegment(context, segment, RouteSegmentDrawingFlags.None, true);

			using (var font = FontSizing.CreateReadingFont( SdFontSize.Medium ))
			{
				// Draw the circuit height
				var circuitApproach = approach as SpecificCircuitApproach;
				// The circuit label is shown only for circuit approaches with a valid traffic
				// level.
				if (circuitApproach != null && circuitApproach.Circuit.TrafficLevel != null && circuitApproach.Circuit.TrafficLevel.Level != VerticalPosition.Invalid)
				{
					string circuitHeightText = AirfieldTrafficGuidanceLevel.FormatCircuitLevel(circuitApproach.Circuit.TrafficLevel.Level);
					// If the height is MSL then convert it to height AAL for the user
					if (circuitApproach.Circuit.TrafficLevel.Level.Type == VerticalPositionType.Altitude && airfield.HasElevation)
					{
						// The bracketed figure is the circuit level value minus the airfield
						// elevation, formatted as a height.
						VerticalPosition absoluteCircuitHeight = VerticalPosition.Height(circuitApproach.Circuit.TrafficLevel.Level.Value - (int)airfield.Elevation);
						// For example, a circuit altitude of 1500 at an airfield of elevation 300
						// shows the altitude followed by a bracketed height of 1200.
						circuitHeightText += " (" + AirfieldTrafficGuidanceLevel.FormatCircuitLevel(absoluteCircuitHeight) + ")";
					}

					var textSize = context.MeasureText(circuitHeightText, font);
					var textRectangle = new Rectangle(briefColoumnEndBaseX + (int)lineThickness * 2, centreLineHeight - textSize.Height / 2, textSize.Width, textSize.Height);
					context.DrawText(circuitHeightText, font, textRectangle, TextHAlign.Left, TextVAlign.Middle, false, ChartRenderer.Current.TextAnnotationColor);
				}

				// The elevation label is right-aligned against the runway start point and clamped
				// so it never begins left of the land strip.
				if (airfield.HasElevation)
				{
					var altitudeText = FormattingOptions.Default.FormatVerticalDistance(airfield.Elevation, true);
					var textSize = context.MeasureText(altitudeText, font);
					var textRectangle = new Rectangle(runwayEndBaseX - (int)lineThickness * 2 - textSize.Width, runwayEndBaseY - textSize.Height / 2, textSize.Width, textSize.Height);
					textRectangle.X = Math.Max(textRectangle.X, landBounds.X);
					context.DrawText(altitudeText, font, textRectangle, TextHAlign.Right, TextVAlign.Middle, false, ChartRenderer.Current.TextAnnotationColor);
				}
			}
		}

		void DrawTitleInSky(DrawingContext context, ref Rectangle bounds, bool showRadio, bool ground)
		{
			using (var titleFont = FontSizing.CreateReadingFont(SdFontSize.Medium))
			using (var italicTitleFont = FontSizing.CreateFontVariant(titleFont, true, false, 1))
			{
				// The title is measured with the italic variant, the same font used to draw it, so
				// the fit test matches what is drawn.
				string text = airfield.FriendlyNameAndIdentifier;
				var entityStyle = ChartRenderer.Current.GetEntityLabelStyle(airfield);
				Size textSize = context.MeasureText(text, italicTitleFont);

				// If the text is large, don't centre it - instead draw it from the left inset
				
				if (textSize.Width > bounds.Width)
				{
					// A title wider than the area starts at the left edge rather than being
					// centred at a negative offset.
					IndependentText.DrawOutlinedTextSingleLine(context, text, italicTitleFont, bounds.Location, entityStyle.ForeColor, entityStyle.OutlineColor);
				}
				else
				{
					IndependentText.DrawOutlinedTextSingleLine(context, text, italicTitleFont, new Point(bounds.X + bounds.Width / 2 - textSize.Width / 2, bounds.Y), entityStyle.ForeColor, entityStyle.OutlineColor);
				}

				// The bounds are shrunk through ref so that the radio lines, and the caller,
				// continue below the title.
				bounds.Y += textSize.Height;
				bounds.Height -= textSize.Height;
			}

			if (showRadio)
			{
				DrawRadioInformation(context, ref bounds, airfield, ground);
			}
		}

		/// <summary>
		/// Picks up to two radios whose designation suits the mode, then tries three layouts in
		/// turn: one radio by callsign in a large font, wrapped; callsigns in a medium font that
		/// fit the width; or designations instead of callsigns, drawn whatever their size. Each
		/// layout moves the top of bounds down by the height drawn.
		/// </summary>
		void DrawRadioInformation(DrawingContext context, ref Rectangle bounds, Aerodrome airfield, bool ground)
		{
			List<RadioStation> radios = new List<RadioStation>();

			decimal previousFrequency = decimal.Zero;
			foreach (RadioStation radio in airfield.RadioServices)
			{
				if ((ground && (radio.Designation == "A/G" || radio.Designation == "GND" || radio.Designation == "TWR" || radio.Designation == "AFIS")) ||
					(!ground && (radio.Designation == "A/G" || radio.Designation == "APP" || radio.Designation == "TWR" || radio.Designation == "RAD" || radio.Designation == "A/A" || radio.Designation == "AFIS")))
				{
					// Duplicates are checked only against the first accepted frequency. For
					// example, TWR 118.1, A/G 118.1 and APP 120.2 yield TWR and APP.
					if (previousFrequency == decimal.Zero)
					{
						radios.Add(radio);
						previousFrequency = radio.FrequencyMhz;
					}
					else if (radio.FrequencyMhz != previousFrequency)
					{
						radios.Add(radio);
					}
				}

				// Only look for two (most can have 1 but can have 3)
				if (radios.Count == 2)
					break;
			}

			// If there are no radios then don't bother going any further
			if (radios.Count == 0)
				return;

			// If there is exactly ONE better radio option then make it a lot bigger
			if (radios.Count == 1)
			{
				// The large layout is used only if its wrapped height fits the remaining area;
				// otherwise the medium and small attempts follow.
				using (Font font = FontSizing.CreateReadingFont(SdFontSize.Large))
				{
					string text = ConcatenateRadioStations(radios, Environment.NewLine, true);
					var textSize = context.MeasureText(text, font, bounds.Width);

					if (textSize.Height <= bounds.Height)
					{
						context.DrawText(text, font, new Rectangle(bounds.X, bounds.Y, bounds.Width, textSize.Height), TextHAlign.Center, TextVAlign.Middle, true, ChartRenderer.Current.VirtualRadarStyle.TextColor, ColorUtility.Transparent);
						bounds.Y += textSize.Height;
						bounds.Height -= textSize.Height;

						return;
					}
				}
			}

			// Draw Medium-size two frequency names, one per line
			using (Font font = FontSizing.CreateReadingFont(SdFontSize.Medium))
			{
				string text = ConcatenateRadioStations(radios, Environment.NewLine, true);
				var textSize = context.MeasureText(text, font);

				// This measurement does not wrap, so the test is whether the longest line fits the
				// width.
				if (textSize.Width <= bounds.Width)
				{
					context.DrawText(text, font, new Rectangle(bounds.X, bounds.Y, bounds.Width, textSize.Height), TextHAlign.Center, TextVAlign.Middle, true, ChartRenderer.Current.VirtualRadarStyle.TextColor, ColorUtility.Transparent);
					bounds.Y += textSize.Height;
					bounds.Height -= textSize.Height;

					return;
				}
			}

			// Draw two-frequency designations, one per line
			using (Font font = FontSizing.CreateReadingFont(radios.Count == 1 ? SdFontSize.Medium : SdFontSize.Small))
			{
				// The last resort uses designations and a font that is medium for one radio and
				// small for two. It is drawn even if it overflows.
				string text = ConcatenateRadioStations(radios, Environment.NewLine, false);
				var textSize = context.MeasureText(text, font, bounds.Width);

				context.DrawText(text, font, new Rectangle(bounds.X, bounds.Y, bounds.Width, textSize.Height), TextHAlign.Center, TextVAlign.Middle, true, ChartRenderer.Current.VirtualRadarStyle.TextColor, ColorUtility.Transparent);
				bounds.Y += textSize.Height;
				bounds.Height -= textSize.Height;
			}
		}

		static string ConcatenateRadioStations(List<RadioStation> radios, string delimiter, bool useCallsigns)
		{
			// Each entry is a callsign or designation, a space, and the formatted frequency,
			// joined by the delimiter; an empty list gives an empty string.
			string temp = string.Empty;
			foreach (RadioStation radio in radios)
			{
				if (temp.Length != 0)
					temp += delimiter;

				temp += useCallsigns ? radio.Callsign : radio.Designation;
				temp += " " + RadioService.FormatFrequency(radio.FrequencyMhz, false);
			}

			return temp;
		}
	
		/// <summary>
		/// Builds a runway rectangle of the given thickness between the two points and hands it to
		/// the shared airfield renderer. Each threshold is placed at its runway end, and markings
		/// are drawn with the flag set to true.
		/// </summary>
		void DrawRunway(DrawingContext context, RunwayEnd runway, PointF basePoint, PointF farPoint, float thickness)
		{
			Color fillColor, outlineColor, textColor;
			AirfieldDetailRendering.GetRunwayColors(runway.Runway.SurfaceType, out fillColor, out outlineColor, out textColor);

			float angle = PolygonUtilities.GetAngleBetween(basePoint, farPoint);
			float length = PolygonUtilities.CalculateDistance(basePoint, farPoint);

			RunwayDrawingInformation draw = new RunwayDrawingInformation(runway.Runway.IsPrecise);
				draw.angle = angle;
				draw.baseEndPoint = basePoint;
				draw.baseThresholdPoint = draw.baseEndPoint;
				draw.borderColor = outlineColor;
				draw.farEndPoint = farPoint;
				draw.farThresholdPoint = draw.farEndPoint;
				draw.fillColor = fillColor;
				
				// Calculate polygon
				PointF shiftTransitionPoint = PolygonUtilities.GetCirclePoint(basePoint, thickness / 2, angle - 90);
				// The rectangle is traced by stepping half the thickness to one side of the base
				// point, then the runway length along the angle, then the full thickness across,
				// then the length back.
				PointF shiftTransitionPoint2 = PolygonUtilities.GetCirclePoint(shiftTransitionPoint, length, angle);
				PointF shiftTransitionPoint3 = PolygonUtilities.GetCirclePoint(shiftTransitionPoint2, thickness, angle + 90);
				PointF point4 = PolygonUtilities.GetCirclePoint(shiftTransitionPoint3, length, angle + 180);

				draw.polygon = new PointF[] { shiftTransitionPoint, shiftTransitionPoint2, shiftTransitionPoint3, point4 };
				
				draw.runway = runway.Runway;
				draw.runwayWidthInPixels = thickness;
				draw.textColor = textColor;

			List<RunwayDrawingInformation> drawList = new List<RunwayDrawingInformation>(new RunwayDrawingInformation[] { draw });
			AirfieldDetailRendering.DrawRunwayShapes(context, drawList);
			AirfieldDetailRendering.DrawRunwayMarkings(context, drawList, true);
		}

		void DrawLand(DrawingContext context, Rectangle bounds)
		{
			context.DrawVerticalGradient(bounds, new Color[] { ChartRenderer.Current.VirtualRadarStyle.ForegroundLandColor1, ChartRenderer.Current.VirtualRadarStyle.ForegroundLandColor2 }, new float[] { 0, 1 });

			// Draw horizon line
			float thickness = Math.Max(ScaledRendering.MM(0.3f), 1) / 2;
			// The horizon line is offset down by half of max(0.3 mm, 1) so it sits just inside the
			// land's top edge.
			context.DrawLine(new SkyDemonPen(ChartRenderer.Current.VirtualRadarStyle.ForegroundLandOutlineColor),
				new PointF(bounds.X, bounds.Y + thickness), new PointF(bounds.Right, bounds.Y + thickness));
		}

		/// <summary>
		/// Draws the elevation at bottom right and the runway centred in the land strip, then
		/// returns the runway rectangle for the wind arrows. Both the helipad-style outline and the
		/// perspective image use that rectangle.
		/// </summary>
		Rectangle DrawRunway(DrawingContext context, Rectangle landBounds, RunwayAtAirfield runway)
		{
			// Draw the airfield elevation, in land height area in the bottom right
			if (runway.Airfield.HasElevation)
			{
				using (Font titleFont = FontSizing.CreateReadingFont(SdFontSize.Small))
				{
					string text = FormattingOptions.Default.FormatVerticalDistance(runway.Airfield.Elevation);
					Size textSize = context.MeasureText(text, titleFont);
					
					var textRectangle = new Rectangle(landBounds.Right - textSize.Width - UIElementSize.StandardPadding,
						landBounds.Bottom - textSize.Height - UIElementSize.StandardPadding, textSize.Width, textSize.Height);
					context.DrawText(text, titleFont, textRectangle, TextHAlign.Center, TextVAlign.Middle, false, ChartRenderer.Current.VirtualRadarStyle.TextColor, ColorUtility.Transparent);
				}
			}

			// For example, a land width of 100 px (with 15 mm larger) gives a length of 40 and a
			// width of 20, and a 40-px rectangle starting 30 px in from the left at full land
			// height.
			int runwayLength = Math.Min((int)(landBounds.Width * 0.4), (int)ScaledRendering.MM(15));
			int runwayWidth = (int)(runwayLength * 0.5);
			Rectangle runwayBounds = new Rectangle(landBounds.X + landBounds.Width / 2 - runwayLength / 2, landBounds.Y, runwayLength, landBounds.Height);

			// If this was a helipad (or another runway without width, draw it differently)
			if (runway.RunwayEnd == null || runwayLength < 10)
			{
				// With no runway end, or a rectangle under 10 px wide, only two dashed sides of a
				// trapezoid are drawn, narrowing from the bottom corners to the top centre.
				PointF[] points = new PointF[]
				{
					new PointF(runwayBounds.X, runwayBounds.Bottom),
					new PointF(runwayBounds.X + runwayBounds.Width / 2 - runwayWidth / 2, runwayBounds.Y),
					new PointF(runwayBounds.X + runwayBounds.Width / 2 + runwayWidth / 2, runwayBounds.Y),
					new PointF(runwayBounds.Right, runwayBounds.Bottom),
				};

				SkyDemonPen pen = new SkyDemonPen(ChartRenderer.Current.VirtualRadarStyle.ForegroundLandOutlineColor, ScaledRendering.MM(0.4f));
				pen.DashStyle = SkyDemonDashStyle.Dash;
				context.DrawLine(pen, points[0], points[1]);
				context.DrawLine(pen, points[2], points[3]);

				return runwayBounds;
			}

			// Draw perspective transformed runway
			using (Image completeRunway = CreateRunwayImageForPerspectiveTransform(runway.RunwayEnd, runwayLength * 2, runwayLength * 12))
			using (Image transformedRunway = this.PerspectiveTransform(completeRunway, (float)runwayWidth / (float)runwayLength))
			{
				// The runway is rendered upright into a 2L×12L bitmap and warped so its top row is
				// about runwayWidth/runwayLength (0.5) as wide as its bottom. The result is then
				// scaled into the returned rectangle.
				context.DrawImage(transformedRunway, runwayBounds);
			}

			// Draw the runway length in the bottom left
			{
				Color fillColor, outlineColor, textColor;
				AirfieldDetailRendering.GetRunwayColors(runway.Runway.SurfaceType, out fillColor, out outlineColor, out textColor);
				
				using (Font titleFont = FontSizing.CreateReadingFont(SdFontSize.Small))
				{
					string text = FormattingOptions.Default.FormatLength(runway.Runway.Length);
					Size textSize = context.MeasureText(text, titleFont);
					// The padding is added to the width only, giving the label box room beside the
					// text.
					textSize.Width += UIElementSize.StandardPadding;

					var textRectangle = new Rectangle(landBounds.X + UIElementSize.StandardPadding,
						landBounds.Bottom - textSize.Height - UIElementSize.StandardPadding, textSize.Width, textSize.Height);
					context.DrawRectangle(textRectangle, new SkyDemonSolidBrush(fillColor), new SkyDemonPen(outlineColor));
					context.DrawText(text, titleFont, textRectangle, TextHAlign.Center, TextVAlign.Middle, false, textColor, ColorUtility.Transparent);
				}
			}

			return runwayBounds;
		}

		protected override void OnTap(PointF point)
		{
			this.OnClicked(EventArgs.Empty);
		}

		void OnDrawingDependentItemChanged(object sender, EventArgs e)
		{
			Invalidate();
		}


		#region Perspective transform

		/// <summary>
		/// With MPD at 45, MPC is tan 45° = 1, so it drops out of the row mapping; another MPD
		/// would change how fast rows compress toward the top.
		/// </summary>
		static int MPD = 45; //45 degrees off the horizon - we can manipulate this to manipulate the transform
		static float MPC = (float)Math.Tan(MPD * (float)(Math.PI / 180));    //Just do it once

		private Image PerspectiveTransform(Image originalImage, float ratio)
		{
			int width = originalImage.Width;
			int height = originalImage.Height;
			// The cast assumes the image is a Bitmap. Both bitmaps are locked as 32-bit ARGB so
			// each pixel is one int. Since 4-byte pixels need no row padding, the stride equals
			// the width, which lets rows be indexed as y×width.
			Bitmap bmp = (Bitmap)originalImage;
			Bitmap newImg = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			BitmapData newData = newImg.LockBits(new Rectangle(0, 0, newImg.Width, newImg.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			BitmapData currData = bmp.LockBits(new Rectangle(0, 0, originalImage.Width, originalImage.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			this.PerspectiveTransform(currData.Scan0, originalImage.Width, originalImage.Height, newData.Scan0, newImg.Width, newImg.Height, ratio);
			bmp.UnlockBits(currData);
			newImg.UnlockBits(newData);

			return newImg;
		}

		/// <summary>
		/// Does the processing of the perspective transform
		/// </summary>
		private unsafe void PerspectiveTransform(IntPtr oldData, int oldWidth, int oldHeight, IntPtr newData, int newWidth, int newHeight, float ratio)
		{
			int* oldPtr = (int*)oldData;
			int* newPtr = (int*)newData;
			int heightInPixels = oldHeight;

			for (int y = 0; y < newHeight; y++)
			{
				//Get the size of the row
				float position = (float)y / (float)newHeight;
				// For output row y, with p = y/height, the source row is (1 −
				// (tan((1−p)·MPD°)/MPC)²)·height. With MPD 45: p=0 gives row 0, and p=0.5 gives
				// tan 22.5° ≈ 0.414, so row ≈ 0.83·height. Because p < 1, the source row stays
				// below height.
				float rowWidth = (float)Math.Tan((1 - position) * MPD * (float)(Math.PI / 180));

				rowWidth /= MPC;
				rowWidth = (float)Math.Pow(rowWidth, 2);
				rowWidth = 1 - rowWidth;
				
				//Find the old "y" for the row
				int sourceY = (int)(rowWidth * heightInPixels);

				// The visible row fraction grows linearly from ratio at the top row to 1 at the
				// bottom row; with a ratio of 0.5, the middle row uses 0.75.
				float ratioRow = position * (1 - ratio) + ratio;

				for (int x = 0; x < newWidth; x++)
				{
					int sourceX = PerspectiveTransform(x, oldWidth, newWidth, ratio, ratioRow);
					if (sourceX != -1)
					{
						int newValue = oldPtr[(sourceY * oldWidth) + sourceX];
						newPtr[(y * newWidth) + x] = newValue;
					} else
					{
						// Output pixels with no source column are set to 0, which is fully
						// transparent in ARGB.
						newPtr[(y * newWidth) + x] = 0;
					}
				}
			}
		}

		/// <summary>
		/// Maps an output column to a source column for a row of the given width fraction, which is
		/// passed as rowWidth, and returns −1 when the column falls outside the source. With both
		/// widths 80 and a fraction of 0.5: x=0 gives (80−160)/2 = −40, so −1; x=20 gives 0; x=40
		/// gives 40, the centre. At the top row, only the middle half of the output holds runway.
		/// </summary>
		private int PerspectiveTransform(int newX, int oldWidth, int newWidth, float ratio, float rowWidth)
		{
			//Get the new x as a weight
			float xl = (float)((newWidth / 2) - newX) / (float)(newWidth / 2);

			//Now size the xl to the length of the row according to the ratio.
			int prog = (oldWidth - (int)((xl / rowWidth) * oldWidth)) / (2);

			//Just make sure it's valid
			if (prog < 0 || prog > oldWidth - 1)
				return -1;

			return prog;
		}

		static Image CreateRunwayImageForPerspectiveTransform(RunwayEnd runway, int width, int height)
		{
			// The delegate ignores the bounds it receives and draws with the captured width and
			// height.
			return ExampleMapImages.CreateExampleImage(width, height,
				delegate(DrawingContext context, Rectangle bounds)
				{
					DrawRunwayForPerspectiveTransform(runway,
						context, width, height);
				});
		}

		static void DrawRunwayForPerspectiveTransform(RunwayEnd runwayEnd, DrawingContext context, int width, int height)
		{
			Color fillColor;
			Color outlineColor;
			Color textColor;
			// Threshold is 12% of the image width: for example, 80 px gives 9 px (truncated from
			// 9.6).
			AirfieldDetailRendering.GetRunwayColors(runwayEnd.Runway.SurfaceType, out fillColor, out outlineColor, out textColor);

			// If the image width is N px, the overrun on each side should be N*0.12
			int threshold = (int)(width * 0.12);

			var runway = runwayEnd.Runway;

			// For a far-end approach, a reversed runway is built with identifiers and threshold
			// positions swapped, so its markings are drawn for the end being approached, at the
			// bottom of the image.
			if (runwayEnd.Far)
				runway = new Runway(
					runway.Length,
					runway.Width,
					runway.SurfaceType) {
						BaseIdentifier = runway.FarIdentifier,
						FarIdentifier = runway.BaseIdentifier,
						BaseThresholdPosition = runway.FarThresholdPosition,
						FarThresholdPosition = runway.BaseThresholdPosition,
					};

			RunwayDrawingInformation draw = new RunwayDrawingInformation(runway.IsPrecise);
				draw.angle = 0;
				// The runway spans from threshold pixels below the image to one image height above
				// it. Only the lower half of the polygon, which lies between y = −height and
				// height, falls inside the bitmap.
				draw.baseEndPoint = new PointF(width / 2, height + threshold);
				draw.baseThresholdPoint = draw.baseEndPoint;
				draw.borderColor = outlineColor;
				draw.farEndPoint = new PointF(width / 2, -height);
				draw.farThresholdPoint = draw.farEndPoint;
				draw.fillColor = fillColor;

				// Calculate polygon
				draw.polygon = new PointF[]
				{
					new PointF(0, height),
					new PointF(0, -height),
					new PointF(width, -height),
					new PointF(width, height),
				};
				
				draw.runway = runway;
				draw.runwayWidthInPixels = width;
				draw.textColor = textColor;

			List<RunwayDrawingInformation> drawList = new List<RunwayDrawingInformation>(new RunwayDrawingInformation[] { draw });
			AirfieldDetailRendering.DrawRunwayShapes(context, drawList);
			// Markings are drawn with the flag set to false here, unlike the approach view's
			// runway.
			AirfieldDetailRendering.DrawRunwayMarkings(context, drawList, false);
			// The shoulder pens are 8% of the width and centred on the image's side edges, so only
			// half of each stroke lands inside the bitmap.
			SkyDemonPen shoulderPen = new SkyDemonPen(outlineColor, width * 0.08f);
			context.DrawLine(shoulderPen, new PointF(0, 0), new PointF(0, height));
			context.DrawLine(shoulderPen, new PointF(width, 0), new PointF(width, height));
		}
		#endregion

		#endregion
	}
}
