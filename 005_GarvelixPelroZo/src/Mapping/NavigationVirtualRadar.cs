#nullable enable annotations
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The in-flight virtual radar.
	/// </summary>
	internal class NavigationVirtualRadar : VirtualRadarBase
	{
		/// <summary>
		/// The in-flight services. Note that this may be a VSPS or other service set.
		/// </summary>
		private NavigationServices inflightServices;

		/// <summary>
		/// The overlay that draws the vertical navigation representation.
		/// </summary>
		private VerticalNavigationOverlay verticalNavigationOverlay;

		/// <summary>
		/// The overlay that handles swipe gestures.
		/// </summary>
		private SwipeVROverlay swipeOverlay;

		/// <summary>
		/// The flight log that's currently selected for display (live/recorded.)
		/// </summary>
		private RecordingFlightLog? log;

		/// <summary>
		/// A timer that elapses once every 1 second, which is used to force a redraw of the
		/// "time in air" statistic whenever there's a flight log.
		/// </summary>
		private IndependentTimer logUpdateTimer;

		/// <summary>
		/// The bounds of the engines button in no-results mode.
		/// </summary>
		private Rectangle engineLoggingButtonBounds;

		/// <summary>
		/// The bounds of the blocks button in no-results mode.
		/// </summary>
		private Rectangle blocksLoggingButtonBounds;

		/// <summary>
		/// The bounds of the planning mode button in no-results mode.
		/// </summary>
		private Rectangle planningModeButtonBounds;

		/// <summary>
		/// Raised when the user has swiped across the virtual radar.
		/// </summary>
		public event EventHandler UserSwiped;

		/// <summary>
		/// Creates a new in-flight virtual radar.
		/// </summary>
		/// <param name="environment">The environment.</param>
		/// <param name="mainScreen">The main screen.</param>
		public NavigationVirtualRadar(ApplicationEnvironment environment, PlanningScreen mainScreen)
			: base(environment.DataManager!, environment.Options.MappingOptions)
		{
			// VSPS and other service sets are reached only through this reference, so every
			// subscription below hangs off whichever set the environment supplied at construction.
			inflightServices = environment.InFlightServices;
			BottomMargin = 0;

			// Overlays are added in this order, and the swipe overlay sits after the vertical
			// navigation overlay so that it only claims pans outside the left margin that overlay
			// occupies.
			AddOverlay(new InspectionVROverlay(environment));
			verticalNavigationOverlay = new VerticalNavigationOverlay(environment.Trip);
			AddOverlay(verticalNavigationOverlay);
			swipeOverlay = new SwipeVROverlay();
			AddOverlay(swipeOverlay);
			AddOverlay(new ApproachServicesVROverlay(environment.InFlightServices.ExtendedCentrelinePlotter, environment.Options.InstrumentOptions));
			AddOverlay(new WarningsVirtualRadarOverlay(environment.InFlightServices.WarningService));
			AddOverlay(new AircraftVROverlay(environment.Trip, environment.InFlightServices.GpsServices, environment.InFlightServices.NavigationData, environment.Options.AircraftDisplayOptions));
			AddOverlay(new VirtualRadarHighlightingOverlay(environment.HighlightingService, TimeSpan.FromSeconds(10.0)));
			AddOverlay(new MapCenteringVirtualRadarOverlay(environment.MapCentering));
			AddOverlay(new FisFrequencySelectionOverlay(environment.HighlightingService));

			AddLayer(new NavigationVirtualRadarAirspaceUnderlay(environment.DataManager!, environment.Options.MappingOptions, environment.Options.NotamMappingOptions));
			AddLayer(new VirtualRadarSpotEntityLayer(environment.DataManager!, environment.Options.MappingOptions, environment.Options.InFlightWarningThresholdOptions));

			logUpdateTimer = new IndependentTimer(TimeSpan.FromSeconds(1.0));
			logUpdateTimer.Tick += OnLogUpdateTimerTick;

			// The thresholds throttle redraws: position must move 0.25, speed 5, altitude 10 and
			// vertical speed 50 before a change is reported.
			inflightServices.NavigationData.GetPositionMonitor(0.25).ValueChanged += OnDrawingDependentItemChanged;
			inflightServices.NavigationData.GetSpeedMonitor(5.0F).ValueChanged += OnDrawingDependentItemChanged;
			inflightServices.NavigationData.GetAltitudeMonitor(10.0F).ValueChanged += OnDrawingDependentItemChanged;
			inflightServices.NavigationData.GetVerticalSpeedMonitor(50.0F).ValueChanged += OnDrawingDependentItemChanged;
			inflightServices.PenetrationCalculation.ResultsChanged += OnDataChanged;
			inflightServices.SituationService.IsFlyingChanged += OnDataChanged;

			// The log is picked up only when the display log changes, so it stays null until the
			// logger raises this event at least once.
			inflightServices.JourneyLogger.DisplayLogChanged += OnDisplayLogChanged;
		}

		/// <summary>
		/// Notifies us that the user has begun the dreaded resize operation.
		/// </summary>
		/// <returns></returns>
		protected override float StartUserResize()
			=> Single.NaN;

		/// <summary>
		/// Notifies us that the user wants to set a new size.
		/// </summary>
		/// <param name="value">The new value.</param>
		protected override void SetNewUserSize(float value)
		{
			// Nothing to see here
		}

		/// <summary>
		/// Handles the <see cref="JourneyLoggingService.DisplayLogChanged"/> event.
		/// </summary>
		private void OnDisplayLogChanged(object? sender, EventArgs e)
		{
			Log = inflightServices.JourneyLogger.DisplayLog;
		}

		/// <summary>
		/// Gets or sets the flight log that's currently selected for display.
		/// </summary>
		private RecordingFlightLog? Log
		{
			get => log;
			set
			{
				// Swapping logs unhooks the old log before hooking the new one, so events from a
				// replaced log never trigger redraws; setting the same log again does nothing.
				if (value != log)
				{
					if (log != null)
					{
						log.EventAdded -= OnLogDependentItemChanged;
					}
					log = value;
					if (log != null)
					{
						log.EventAdded += OnLogDependentItemChanged;
					}
					// The once-per-second timer runs only while a log exists, since with no log
					// the timers all show zero and never change.
					logUpdateTimer.IsEnabled = log != null;
					// Forces an immediate redraw so the new log's times and button labels appear
					// without waiting for a tick.
					OnLogDependentItemChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Handles <see cref="RecordingFlightLog.EventAdded"/>.
		/// </summary>
		private void OnLogDependentItemChanged(object? sender, EventArgs e)
		{
			// Log times are drawn only in no-results mode, so redraws are skipped while route
			// results are shown.
			if (Results == null)
			{
				Invalidate();
			}
		}

		/// <summary>
		/// Handles <see cref="logUpdateTimer.Tick"/>.
		/// </summary>
		private void OnLogUpdateTimerTick(object? sender, EventArgs e)
		{
			if (Results == null && Log != null)
			{
				// Force a redraw so that the running times are kept up to date.
				Invalidate();
			}
		}

		/// <summary>
		/// Handles a tap while in no results mode.
		/// </summary>
		protected override void OnNoResultsTap(PointF position)
		{
			// Bounds are Rectangle.Empty when a button is hidden, so taps there fall through; the
			// buttons never overlap, so test order does not matter.
			if (engineLoggingButtonBounds.Contains(Point.Round(position)))
			{
				OnEngineLogButtonClicked();
			}
			else if (blocksLoggingButtonBounds.Contains(Point.Round(position)))
			{
				OnBlocksLogButtonClicked();
			}
			else if (planningModeButtonBounds.Contains(Point.Round(position)))
			{
				// Closing the GPS device is how this view returns to planning mode.
				inflightServices.GpsServices.CloseDevice();
			}
		}

		/// <summary>
		/// Handles the blocks button being clicked.
		/// </summary>
		private void OnBlocksLogButtonClicked()
		{
			// Blocks button cycles: with no log it starts logging at off-blocks, then logs
			// off-blocks, then on-blocks.
			if (Log == null)
			{
				inflightServices.JourneyLogger.StartLoggingManually(FlightLogEventType.OffBlocks);
			}
			else if (Log.OffBlocksTime == DateTime.MinValue)
			{
				Log.LogEvent(FlightLogEventType.OffBlocks);
			}
			else
			{
				// The engine-on event is read before on-blocks is logged; if the engine was never
				// started, on-blocks ends the flight and logging stops here.
				FlightLogEvent? engineOnEvent = Log.FindEvent(FlightLogEventType.EngineOn);
				Log.LogEvent(FlightLogEventType.OnBlocks);
				if (engineOnEvent == null)
				{
					inflightServices.JourneyLogger.StopLogging();
				}
			}
		}

		/// <summary>
		/// Handles the engines button being clicked.
		/// </summary>
		private void OnEngineLogButtonClicked()
		{
			// Engine button cycles: with no log it starts logging at engine start, then logs
			// engine on, then engine off and stops logging.
			if (Log == null)
			{
				inflightServices.JourneyLogger.StartLoggingManually(FlightLogEventType.EngineOn);
			}
			else if (Log.EngineOnTime == DateTime.MinValue)
			{
				Log.LogEvent(FlightLogEventType.EngineOn);
			}
			else
			{
				// Fixup: If off blocks was logged without a matching on blocks, add an estimated on-blocks time
				// before stopping.
				if (Log.OffBlocksTime != DateTime.MinValue && Log.OnBlocksTime == DateTime.MinValue)
				{
					// The estimated on-blocks time is the blocks estimate plus the offset of
					// off-blocks from log start, e.g. a 1:30:00 estimate with off-blocks 0:05:00
					// after start gives 1:35:00.
					Log.LogEvent(FlightLogEventType.OnBlocks, Log.EstimateBlocksTime() + (Log.OffBlocksTime - Log.LogStartTime));
				}
				Log.LogEvent(FlightLogEventType.EngineOff);
				// Stopping after engine-off ends the log even if blocks were never logged, which
				// is why the on-blocks fixup above must run first.
				inflightServices.JourneyLogger.StopLogging();
			}
		}

		/// <summary>
		/// Gets the maximum text width for the provided texts and font.
		/// </summary>
		private int GetMaximumTextWidth(DrawingContext context, Font font, string[] texts)
		{
			int result = 0;
			foreach (var text in texts)
			{
				result = Math.Max(result, context.MeasureText(text, font).Width);
			}
			return result;
		}

		/// <summary>
		/// Draws expired results.
		/// </summary>
		protected override void DrawExpiredResults(DrawingContext context, RectangleF bounds)
		{
		}

		/// <summary>
		/// Draws "no results" data.
		/// </summary>
		protected override void DrawNoResults(DrawingContext context)
		{
			using Font standardReadingFont = FontSizing.CreateReadingFont(SdFontSize.Medium);
			using Font boldReadingFont = FontSizing.CreateFontVariant(standardReadingFont, true, false, 1.5F);
			// Bounds is inflated inward by the padding; all layout below is inside this viewport.
			Rectangle viewportBounds = Bounds;
			viewportBounds.Inflate(-UIElementSize.StandardPadding, -UIElementSize.StandardPadding);

			// Post-flight means a landing has been recorded; only then is the flight time cell and
			// the planning button considered.
			bool postFlight = Log != null && Log.LandingTime != DateTime.MinValue;

			// Compute text heights
			string engineTimeString = "Engine Time";
			string blocksTimeString = "Blocks Time";
			string flightTimeString = "Flight Time";
			string engineButtonStartString = LanguageStrings.LabelEngineStart;
			string engineButtonStopString = LanguageStrings.LabelEngineStop;
			string blocksButtonOffString = LanguageStrings.LabelOffBlocks;
			string blocksButtonOnString = LanguageStrings.LabelOnBlocks;
			int titleWidth = GetMaximumTextWidth(context, standardReadingFont, new string[] { engineTimeString, blocksTimeString, flightTimeString });
			int buttonWidth = GetMaximumTextWidth(context, standardReadingFont, new string[] { engineButtonStartString, engineButtonStopString, blocksButtonOffString, blocksButtonOnString }) + UIElementSize.StandardPadding * 2;
			int nominalCellWidth = Math.Max(titleWidth, buttonWidth) + UIElementSize.StandardPadding * 2;
			// Three cells only fit post-flight and when the viewport can hold three nominal cells;
			// otherwise only engine and blocks are shown.
			int cellCount = (viewportBounds.Width >= nominalCellWidth * 3 && postFlight) ? 3 : 2;
			int cellWidth = Math.Max(nominalCellWidth, (int)ScaledRendering.MM(40.0F));
			// Cells grow to at least 40 mm but are capped so the whole row fits the viewport,
			// which can make them narrower than the nominal width.
			cellWidth = Math.Min(cellWidth, viewportBounds.Width / cellCount);
			int totalWidth = cellWidth * cellCount;
			int titleHeight = context.MeasureText(engineTimeString, standardReadingFont).Height;
			// The sample string only sizes the number row; real values can exceed two hour digits,
			// as FormatLogTimeSpan does not cap hours.
			int numberHeight = context.MeasureText("00:00:00", boldReadingFont).Height;
			// Button height is the larger of 80% of the hit-test size and 6 mm on phones or 8 mm
			// otherwise, so it stays tappable.
			int loggingButtonHeight = Math.Max((int)(ScaledRendering.HitTestSize * 0.8), (int)ScaledRendering.MM(ScaledRendering.IsPhone ? 6 : 8));
			int stackHeight = titleHeight + numberHeight + UIElementSize.StandardPadding + loggingButtonHeight;
			int stackTop = viewportBounds.Y + (viewportBounds.Height / 2) - (stackHeight / 2);

			// If we're pre-flight, we can afford to draw a "how to use this thing" message at the top, and still have
			// enough space to draw the log controls
			if (!postFlight)
			{
				string prompt = LanguageStrings.HelpNavigationVirtualRadarPreFlight;
				var promptSize = context.MeasureText(prompt, standardReadingFont, new Size(viewportBounds.Width, int.MaxValue));
				// When the prompt leaves too little room, the titles are dropped first; the prompt
				// is drawn only if the stack then fits beneath it.
				if (viewportBounds.Height - promptSize.Height - UIElementSize.StandardPadding < stackHeight)
				{
					// It's too big. Hide the titles and try again.
					titleHeight = 0;
					stackHeight = titleHeight + numberHeight + UIElementSize.StandardPadding + loggingButtonHeight;
				}
				if (viewportBounds.Height - promptSize.Height - UIElementSize.StandardPadding >= stackHeight)
				{
					context.DrawText(prompt, standardReadingFont, new Rectangle(viewportBounds.X, viewportBounds.Y, viewportBounds.Width, promptSize.Height), TextHAlign.Center, TextVAlign.Middle, true, ChartRenderer.Current.VirtualRadarStyle.TextColor);
					viewportBounds.Y += promptSize.Height + UIElementSize.StandardPadding;
					viewportBounds.Height -= promptSize.Height + UIElementSize.StandardPadding;
				}
				// The stack is re-centred in whatever viewport remains, whether or not the prompt
				// was drawn.
				stackTop = viewportBounds.Y + (viewportBounds.Height / 2) - (stackHeight / 2);
			}

			// The row of cells is centred horizontally, each cell offset by one cell width from
			// the previous.
			Rectangle cellBounds = new(viewportBounds.X + (viewportBounds.Width / 2) - (totalWidth / 2), stackTop, cellWidth, stackHeight);
			cellBounds.Inflate(-UIElementSize.StandardPadding, 0);
			if (titleHeight != 0)
			{
				context.DrawText(engineTimeString, standardReadingFont, new Rectangle(cellBounds.X, cellBounds.Y, cellBounds.Width, titleHeight), TextHAlign.Center, TextVAlign.Middle, false, ChartRenderer.Current.VirtualRadarStyle.TextColor);

			}

			TimeSpan engineTimeSpan = TimeSpan.Zero;
			if (Log != null && Log.EngineOnTime != DateTime.MinValue)
			{
				// A running engine is timed against the current UTC time, so the value advances on
				// each timer redraw.
				engineTimeSpan = Log.EngineOffTime == DateTime.MinValue ? (DateTime.UtcNow - Log.EngineOnTime) : (Log.EngineOffTime - Log.EngineOnTime);
			}

			string engineTimeText = FormatLogTimeSpan(engineTimeSpan);
			context.DrawText(engineTimeText, boldReadingFont, new Rectangle(cellBounds.X, cellBounds.Y + titleHeight, cellBounds.Width, numberHeight), TextHAlign.Center, TextVAlign.Middle, false, ChartRenderer.Current.VirtualRadarStyle.TextColor);

			if (Log == null || Log.CanLogEngineStart() || Log.CanLogEngineStop())
			{
				engineLoggingButtonBounds = new(cellBounds.X, cellBounds.Y + titleHeight + numberHeight + UIElementSize.StandardPadding, cellBounds.Width, loggingButtonHeight);
				string buttonText = (Log != null && Log.CanLogEngineStop()) ? engineButtonStopString : engineButtonStartString;
				DrawButton(context, engineLoggingButtonBounds, ColorUtility.DarkRed, Color.White, buttonText, standardReadingFont);
			}
			else
			{
				// Empty bounds mark the button as hidden, both for tap tests and for the planning
				// button check below.
				engineLoggingButtonBounds = Rectangle.Empty;
			}

			Rectangle blocksCellBounds = new(viewportBounds.X + (viewportBounds.Width / 2) - (totalWidth / 2) + cellWidth, stackTop, cellWidth, stackHeight);
			blocksCellBounds.Inflate(-UIElementSize.StandardPadding, 0);
			if (titleHeight != 0)
			{
				context.DrawText(blocksTimeString, standardReadingFont, new Rectangle(blocksCellBounds.X, blocksCellBounds.Y, blocksCellBounds.Width, titleHeight), TextHAlign.Center, TextVAlign.Middle, false, ChartRenderer.Current.VirtualRadarStyle.TextColor);
			}

			TimeSpan blocksTimeSpan = TimeSpan.Zero;
			if (Log != null)
			{
				blocksTimeSpan = Log.EstimateBlocksTime();
			}
			string blocksTimeText = FormatLogTimeSpan(blocksTimeSpan);
			context.DrawText(blocksTimeText, boldReadingFont, new Rectangle(blocksCellBounds.X, blocksCellBounds.Y + titleHeight, blocksCellBounds.Width, numberHeight), TextHAlign.Center, TextVAlign.Middle, false, ChartRenderer.Current.VirtualRadarStyle.TextColor);

			if (Log == null || Log.CanLogOffBlocks() || Log.CanLogOnBlocks())
			{
				blocksLoggingButtonBounds = new(blocksCellBounds.X, blocksCellBounds.Y + titleHeight + numberHeight + UIElementSize.StandardPadding, blocksCellBounds.Width, loggingButtonHeight);
				string buttonText = (Log != null && Log.CanLogOnBlocks()) ? blocksButtonOnString : blocksButtonOffString;
				DrawButton(context, blocksLoggingButtonBounds, ColorUtility.DarkBlue, ColorUtility.White, buttonText, standardReadingFont);
			}
			else
			{
				blocksLoggingButtonBounds = Rectangle.Empty;
			}

			if (cellCount == 3)
			{
				Rectangle timeInAirCellBounds = new(viewportBounds.X + (viewportBounds.Width / 2) - (totalWidth / 2) + cellWidth * 2, stackTop, cellWidth, stackHeight);
				timeInAirCellBounds.Inflate(-UIElementSize.StandardPadding, 0);
				if (titleHeight != 0)
				{
					context.DrawText(flightTimeString, standardReadingFont, new Rectangle(timeInAirCellBounds.X, timeInAirCellBounds.Y, timeInAirCellBounds.Width, titleHeight), TextHAlign.Center, TextVAlign.Middle, false, ChartRenderer.Current.VirtualRadarStyle.TextColor);
				}

				TimeSpan timeInAirSpan = TimeSpan.Zero;
				if (Log != null && Log.TakeoffTime != DateTime.MinValue)
				{
					timeInAirSpan = Log.LandingTime != DateTime.MinValue ? (Log.LandingTime - Log.TakeoffTime) : (DateTime.UtcNow - Log.TakeoffTime);
				}

				string timeInAirText = FormatLogTimeSpan(timeInAirSpan);
				context.DrawText(timeInAirText, boldReadingFont, new Rectangle(timeInAirCellBounds.X, timeInAirCellBounds.Y + titleHeight, timeInAirCellBounds.Width, numberHeight), TextHAlign.Center, TextVAlign.Middle, false, ChartRenderer.Current.VirtualRadarStyle.TextColor);
			}

			// The planning button replaces the engine and blocks buttons only after landing and
			// when neither can be logged any longer.
			if (engineLoggingButtonBounds == Rectangle.Empty && blocksLoggingButtonBounds == Rectangle.Empty && postFlight)
			{
				// It spans the full row width and takes the same vertical slot as the logging
				// buttons.
				planningModeButtonBounds = new(viewportBounds.X + (viewportBounds.Width / 2) - (totalWidth / 2), stackTop + titleHeight + numberHeight + UIElementSize.StandardPadding, totalWidth, loggingButtonHeight);
				DrawButton(context, planningModeButtonBounds, ColorUtility.DarkGreen, Color.White, "Back to Planning Mode", standardReadingFont);
			}
			else
			{
				planningModeButtonBounds = Rectangle.Empty;
			}
		}

		/// <summary>
		/// Draws a stylised button for the buttons in no-result mode.
		/// </summary>
		/// <param name="context">The drawing context.</param>
		/// <param name="bounds">The button bounds.</param>
		/// <param name="backColor">The actual button colour.</param>
		/// <param name="foreColor">The button text colour.</param>
		/// <param name="text">The button text.</param>
		/// <param name="font">The nominal font.</param>
		private void DrawButton(DrawingContext context, Rectangle bounds, Color backColor, Color foreColor, string text, Font font)
		{
			// Corner radius is a quarter of the button height, e.g. 10 px for a 40 px button.
			using (var path = DrawingExtensions.CreateRoundedRectangle(bounds, bounds.Height * 0.25F))
			{
				context.DrawPath(path, new SkyDemonSolidBrush(backColor), null);
			}
			bounds.Inflate(-UIElementSize.StandardPadding, 0);
			var size = context.MeasureText(text, font);
			// Text wider than the padded button is drawn in a font shrunk to fit instead of being
			// clipped.
			if (size.Width > bounds.Width)
			{
				using Font adjustedStandardReadingFont = IndependentText.CreateFontToFitWidth(context, FontSizing.ReadingFontFamily, bounds.Width, text);
				context.DrawText(text, adjustedStandardReadingFont, bounds, TextHAlign.Center, TextVAlign.Middle, false, foreColor);
			}
			else
			{
				context.DrawText(text, font, bounds, TextHAlign.Center, TextVAlign.Middle, false, foreColor);
			}
		}

		/// <summary>
		/// Formats a time span according to the log-specific time span rules.
		/// </summary>
		/// <param name="value">The value to format.</param>
		/// <returns>A formatted string.</returns>
		private string FormatLogTimeSpan(TimeSpan value)
		{
			// Days are folded into hours so long spans keep counting, e.g. 1 day 2 h 3 min 4 s
			// shows as 26:03:04.
			int hours = value.Hours + value.Days * 24;
			return hours.ToString("0") + ":" + value.Minutes.ToString("00") + ":" + value.Seconds.ToString("00");
		}

		/// <summary>
		/// Notifies of the occurance of a swipe gesture.
		/// </summary>
		internal void NotifySwipe()
		{
			OnUserSwiped(EventArgs.Empty);
		}

		/// <summary>
		/// Raises the <see cref="UserSwiped"/> event.
		/// </summary>
		protected virtual void OnUserSwiped(EventArgs e)
		{
			UserSwiped?.Invoke(this, e);
		}

		/// <summary>
		/// Handles a property change to a drawing-dependent value.
		/// </summary>
		private void OnDrawingDependentItemChanged(object? sender, EventArgs e)
		{
			RequestRedraw();
		}

		/// <summary>
		/// Handles <see cref="NavigationModel.ResultsChanged"/>.
		/// </summary>
		private void OnDataChanged(object? sender, EventArgs e)
		{
			// Setting Results switches between profile and no-results mode; null results bring
			// back the log screen.
			Results = inflightServices.PenetrationCalculation.Results;
		}

		/// <summary>
		/// Gets a value indicating whether the results are still current.
		/// </summary>
		/// <remarks>
		/// In-flight, we are able to say that the results are no longer current if we
		/// have left the immediate area of the leg that we last saw reported.
		/// </remarks>
		public override bool AreResultsCurrent()
		{
			// Any missing or NaN navigation value makes the results stale rather than risking a
			// check against bad data.
			if ((Results != null) &&
				(EarthPosition.IsValid(inflightServices.NavigationData.Position)) &&
				(!Single.IsNaN(inflightServices.NavigationData.Altitude)) &&
				(!Single.IsNaN(inflightServices.NavigationData.VerticalSpeed)) &&
				(!Single.IsNaN(inflightServices.NavigationData.Speed)) &&
				(!Single.IsNaN(inflightServices.NavigationData.Track)))
			{
				// Index 1 is treated as the leg being flown, so results are expected to carry at
				// least two legs.
				CourseBase toLeg = Results.Parameters.Legs[1];
				double fromLegStart = GreatCircle.CalculateCrossTrackErrorWithDistance(toLeg.Start, toLeg.Finish, inflightServices.NavigationData.Position, out var distance);
				// Results stay current only within 0.25 of cross-track error and while the
				// along-track distance lies inside the leg.
				return Math.Abs(fromLegStart) < 0.25 && distance >= 0.0 && distance < toLeg.Distance;
			}
			return false;
		}

		/// <summary>
		/// Calculates the appropriate vertical scale based on the results.
		/// </summary>
		/// <remarks>
		/// Inflight, we aim for a golden target of having 3500 feet where no other
		/// calculation provides a better value, and we try to have enough room for
		/// the aircraft plus a thousand feet on the trailing edge of the graph. Finally,
		/// if the aircraft has a vertical speed, we aim for enough space for five times
		/// the vertical speed.
		/// </remarks>
		protected override float CalculateVerticalScaleFromResults(out float bottomAltitude)
		{
			InFlightParameters parameters = (InFlightParameters)Results!.Parameters;
			float baseAltitude = parameters.Altitude;
			if (Single.IsNaN(baseAltitude))
			{
				baseAltitude = 0.0F;
			}
			// One thousand metres per quarter inch of screen, e.g. at 96 DPI this is 1000 / 24,
			// about 41.7 per pixel.
			float metersPerPixel = 1000F / (ScaledRendering.DotsPerInch * 0.25F);
			float totalAltitude = Math.Max(3500, VerticalPixels * metersPerPixel);

			if (parameters.Altitude > 3500)
			{
				// Above 3500 the range follows altitude but is capped at 6000, so high cruise does
				// not flatten the profile.
				totalAltitude = Math.Max(totalAltitude, Math.Min(parameters.Altitude, 6000)); // Max 6000ft if we're above 3500. Otherwise can get silly ratios.
			}
			if (parameters.VerticalSpeed > 200.0)
			{
				totalAltitude = Math.Max(totalAltitude, parameters.VerticalSpeed * 5.0F);
			}
			else if (parameters.VerticalSpeed < -200.0F)
			{
				// In a descent the range covers five times the sink rate but no more than altitude
				// plus 1000, e.g. -500 at 2000 gives min(2500, 3000) = 2500.
				var totalMetersToDive = Math.Min(-parameters.VerticalSpeed * 5, parameters.Altitude + 1000);
				totalAltitude = Math.Max(totalAltitude, totalMetersToDive);
			}
			var plotScale = totalAltitude / VerticalPixels;
			// Zero vertical pixels would give an infinite or NaN scale, so 1 is used instead.
			if (Single.IsNaN(plotScale) || Single.IsInfinity(plotScale))
			{
				plotScale = 1;
			}
			float amountBelow;
			// Climbing keeps 20% of the range below the aircraft, descending 80%, and level flight
			// leaves 1000 above it.
			if (parameters.VerticalSpeed > 200)
			{
				amountBelow = totalAltitude * 0.2F;
			}
			else if (parameters.VerticalSpeed < -200)
			{
				amountBelow = totalAltitude * 0.8F;
			}
			else
			{
				amountBelow = totalAltitude - 1000;
			}
			bottomAltitude = baseAltitude - amountBelow;
			// The floor is held at -50 so the plot never reaches far below sea level.
			bottomAltitude = Math.Max(bottomAltitude, -50);
			return plotScale;
		}
	}
}
