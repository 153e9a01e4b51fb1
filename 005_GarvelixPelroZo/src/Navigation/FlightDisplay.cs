/*
 * Hosts the in-flight screen: a control that owns the flight instruments, an optional map with
 * zoom buttons, a virtual radar, an airfield brief, and warning, alert and message views, and
 * switches between a map (chart) layout and an instruments layout. The constructor builds every
 * child control and subscribes to option and warning events. Any change of options, map, display
 * type or warning state goes through SetInstrumentVisibility, which sets each child's Visible flag
 * and then calls LayoutControls; that picks LayoutForChartView or LayoutInstruments from
 * displayType and places the zoom buttons and message controls. The map arrives later through
 * MapController, and a swipe down animates between the two layouts using a cached screenshot of
 * the other view.
 */
using System.Collections.Generic;
using System;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Container for HSI and map views.
	/// </summary>
	internal class FlightDisplay : Control
	{
		#region Private Data

		/// <summary>
		/// Source of services, options and data for every instrument. It is also read on each
		/// visibility and layout pass, and Dispose uses it to unsubscribe.
		/// </summary>
		ApplicationEnvironment environment;
		/// <summary>
		/// Captured once at construction. LayoutInstrumentStrip reads it, while
		/// SetInstrumentVisibility goes through environment.Options.InstrumentOptions.
		/// </summary>
		InstrumentOptions instrumentOptions;

		/// <summary>
		/// Starts at the type's default value. Layout and visibility only act on Maps and
		/// Instruments, so any other value lays out neither view.
		/// </summary>
		FlightDisplayType displayType = new FlightDisplayType();
		/// <summary>
		/// Set to the construction time, so a start-button press within 500 ms of construction
		/// counts as a second press in ShowMenu.
		/// </summary>
		int lastMenuShowTime = Environment.TickCount;

		/// <summary>
		/// Screenshot of the view that was showing before the last transition.
		/// AnimateViewTransition uses it as the other frame of the next animation, then disposes it
		/// when a new screenshot replaces it.
		/// </summary>
		Bitmap otherViewBitmap = null;

		StartButton startButton;

		StartMenu startMenu;

		AviationMapController mapController;
		MapView map;
		/// <summary>
		/// Shown only in map view. LayoutControls pins them to the map's bottom corners.
		/// </summary>
		SkdButtonBase zoomIn, zoomOut;

		/// <summary>
		/// LayoutControls does nothing while this is null, which keeps resizes during construction
		/// from laying out half-built controls.
		/// </summary>
		NavigationVirtualRadar virtualRadar;

		/// <summary>
		/// Together with the altitude, track and wind hosts, these make up the instrument strip in
		/// map view. Distance and time visibility depends only on the options, so they also show in
		/// the instruments view.
		/// </summary>
		InstrumentHostControl speedSimpleHost;
		InstrumentHostControl distanceHost;
		InstrumentHostControl timeHost;
	
	
		InstrumentHostControl altitudeSimpleHost;

	
		InstrumentHostControl statusHost;
		InstrumentHostControl trackHost;
		InstrumentHostControl windHost;

		/// <summary>
		/// The HSI, the two tickertapes and the position host are visible only in the instruments
		/// view.
		/// </summary>
		InstrumentHostControl hsiHost;

		InstrumentHostControl speedTickerHost;
		InstrumentHostControl altitudeTickerHost;

		InstrumentHostControl positionHost;

		AirfieldBrief airfieldBrief;

		/// <summary>
		/// The warning view is visible while the warning service has a Warning, and the alert view
		/// while it has a CurrentAlert.
		/// </summary>
		WarningView warningInterface;
		AlertInterface alertInterface;

		#endregion

		#region Constructors

		/// <summary>
		/// Order matters here. SetInstrumentVisibility returns at once while startButton is null,
		/// so anything that triggers it before the start button exists does nothing, and the final
		/// call below does the first full visibility and layout pass once every child exists.
		/// </summary>
		public FlightDisplay(ApplicationEnvironment environment)
		{
			this.environment = environment;

			this.instrumentOptions = environment.Options.InstrumentOptions;

			BackColor = Color.Black;

			// Removed again in Dispose.
			environment.Options.InstrumentOptions.OptionsChanged += OnInstrumentOptionsChanged;

			// A warning change only re-lays out. Visibility of the warning view is refreshed
			// through its DisplayChanged event instead.
			environment.InFlightServices.WarningService.WarningChanged += this.OnWarningChanged;

			CreateFlightInstruments();
			CreateMaps();

			this.startButton = new StartButton();
			this.startButton.MouseDown += this.OnStartButtonMouseDown;
			Controls.Add(this.startButton);

			startMenu = new StartMenu(environment);

			// The view is added after the instruments and brought to the front, so it draws over
			// the instruments and the map.
			this.warningInterface = new WarningView(environment.InFlightServices.WarningService, 
				environment.DataManager, environment.InFlightServices.NavigationData, this);
			this.warningInterface.DisplayChanged += this.OnMeasureNeeded;
			Controls.Add(warningInterface);
			warningInterface.BringToFront();

			this.alertInterface = new AlertInterface(this, environment.InFlightServices.WarningService);
			// The alert view also asks for a new visibility pass, which re-lays it out, when its
			// content needs measuring again.
			this.alertInterface.MeasureNeeded += new EventHandler(OnMeasureNeeded);
			Controls.Add(this.alertInterface);
			alertInterface.BringToFront();

			SetInstrumentVisibility();
		}

		/// <summary>
		/// Shared by the warning and alert views. The visibility pass ends in LayoutControls, so
		/// the views get re-measured and re-placed.
		/// </summary>
		void OnMeasureNeeded(object sender, EventArgs e)
		{
			this.SetInstrumentVisibility();
		}

		private void OnWarningChanged(object sender, EventArgs e)
		{
			this.LayoutControls();
		}

		#endregion

		#region Maps

		/// <summary>
		/// The map itself is not created here; it is attached later through MapController. The
		/// radar and brief start hidden until SetInstrumentVisibility decides.
		/// </summary>
		private void CreateMaps()
		{
			this.zoomIn = SkdColorButton.CreateOrange("+");
			zoomIn.Font = FontSizing.CreateButtonFont(SdFontSize.ExtraHuge, 
				FontStyle.Bold);
			this.zoomIn.Activate += OnZoomButtonActivate;
			this.Controls.Add(zoomIn);

			this.zoomOut = SkdColorButton.CreateOrange("-");
			zoomOut.Font = FontSizing.CreateButtonFont(SdFontSize.ExtraHuge, 
				FontStyle.Bold);
			this.zoomOut.Activate += this.OnZoomButtonActivate;
			this.Controls.Add(zoomOut);

			this.virtualRadar = new NavigationVirtualRadar(environment, environment.Interface);
			virtualRadar.Visible = false;
			Controls.Add(virtualRadar);

			this.airfieldBrief = new AirfieldBrief(environment.InFlightServices, 
				environment.DataManager.NotamManager, environment.Trip);
			this.airfieldBrief.ShouldBeVisibleChanged += this.OnRunwayViewShouldBeVisibleChanged;
			this.airfieldBrief.Clicked += this.OnAirfieldBriefClicked;
			this.airfieldBrief.Visible = false;
			Controls.Add(airfieldBrief);

			// Gestures
			virtualRadar.MoveGestureType = MoveGestureType.Flick;
			// Radar flicks go to the same handler as the instruments. A right swipe on the radar
			// opens the direct-to window.
			virtualRadar.Gesture += this.OnInstrumentDrag;
		}

		private void OnAirfieldBriefClicked(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// A visibility pass also re-lays out, so the radar narrows or widens as the brief appears
		/// or disappears.
		/// </summary>
		private void OnRunwayViewShouldBeVisibleChanged(object sender, EventArgs e)
		{
			SetInstrumentVisibility();
		}

		#endregion

		#region Instruments

		/// <summary>
		/// Create all of the in-flight instruments.
		/// </summary>
		private void CreateFlightInstruments()
		{
			// Each instrument is built from the shared services and options, then wrapped in an
			// InstrumentHostControl. Layout and visibility work on the hosts, not on the
			// instruments.
			GroundSpeedInstrument speedSimple = new GroundSpeedInstrument(
				environment.InFlightServices.NavigationData, environment.Options.InstrumentOptions);

			DistanceInstrument distance = new DistanceInstrument(
				environment.Trip, 
				environment.InFlightServices.CourseGuard, 
				environment.InFlightServices.NavigationData, 
				environment.InFlightServices.ExtendedCentrelinePlotter, 
				environment.Options.InstrumentOptions);

			TimeInstrument time = new TimeInstrument(
				environment.Trip, 
				environment.InFlightServices.CourseGuard, 
				environment.InFlightServices.JourneyLogger, 
				environment.InFlightServices.NavigationData, 
				environment.InFlightServices.ExtendedCentrelinePlotter, 
				environment.Options.InstrumentOptions);


			AltitudeInstrument altitudeSimple = new AltitudeInstrument(
				environment.InFlightServices.NavigationData, 
				environment.InFlightServices.GpsServices, 
				environment.DataManager.TerrainElevation, 
				environment.Options.InstrumentOptions);

			StatusInstrument status = new StatusInstrument(
				environment.DataManager, 
				environment.InFlightServices.GpsServices, 
				environment.InFlightServices.NavigationData,
				environment.InFlightServices.WarningService, this, environment.Options.InstrumentOptions);

			TrackInstrument track = new TrackInstrument(
				environment.InFlightServices.NavigationData, 
				environment.DataManager.MagneticDeclination, 
				environment.Options.InstrumentOptions);

			WindInstrument wind = new WindInstrument(
				environment.InFlightServices.NavigationData, 
				environment.AtmosphericModelManager,
				environment.Options.InstrumentOptions);

			AltitudeTickertapeInstrument altitudeTicker = new AltitudeTickertapeInstrument(
				environment.InFlightServices.NavigationData,
				environment.Options.InstrumentOptions);
			SpeedTickertapeInstrument speedTicker = new SpeedTickertapeInstrument(
				environment.InFlightServices.NavigationData,
				environment.Options.InstrumentOptions);
			HsiInstrument hsiInstrument = new HsiInstrument(environment.InFlightServices, environment.Options.InstrumentOptions, environment.DataManager.MagneticDeclination);

			PositionInstrument position = new PositionInstrument(environment.DataManager.WaypointManager, 
				environment.InFlightServices, environment.DataManager.MagneticDeclination,
				environment.Options.InstrumentOptions, environment.Options.MappingOptions);
			position.BackgroundColor = Color.Black;
			// A click on the position readout opens the shortcut menu below it.
			position.PositionClick += this.OnPositionClick;

			speedSimpleHost = new InstrumentHostControl(speedSimple);
			distanceHost = new InstrumentHostControl(distance);
			timeHost = new InstrumentHostControl(time);
			altitudeSimpleHost = new InstrumentHostControl(altitudeSimple);
			statusHost = new InstrumentHostControl(status);
			trackHost = new InstrumentHostControl(track);
			windHost = new InstrumentHostControl(wind);
			this.altitudeTickerHost = new InstrumentHostControl(altitudeTicker);
			this.speedTickerHost = new InstrumentHostControl(speedTicker);
			this.hsiHost = new InstrumentHostControl(hsiInstrument);
			this.positionHost = new InstrumentHostControl(position);

			// Gestures
			speedSimpleHost.Gesture += this.OnInstrumentDrag;
			distanceHost.Gesture += this.OnInstrumentDrag;
			timeHost.Gesture += this.OnInstrumentDrag;
			altitudeSimpleHost.Gesture += this.OnInstrumentDrag;
			trackHost.Gesture += this.OnInstrumentDrag;
			windHost.Gesture += this.OnInstrumentDrag;
			altitudeTickerHost.Gesture += this.OnInstrumentDrag;
			speedTickerHost.Gesture += this.OnInstrumentDrag;
			hsiHost.Gesture += this.OnInstrumentDrag;

			Controls.Add(statusHost);
			Controls.Add(speedSimpleHost);
			Controls.Add(distanceHost);
			Controls.Add(timeHost);
			Controls.Add(altitudeSimpleHost);
			Controls.Add(trackHost);
			Controls.Add(windHost);
			Controls.Add(altitudeTickerHost);
			Controls.Add(speedTickerHost);
			Controls.Add(hsiHost);
			Controls.Add(positionHost);
		}

		/// <summary>
		/// Anchors the menu at the bottom centre of the position host. For example, a host 200
		/// pixels wide puts the anchor at x = 100 on its bottom edge.
		/// </summary>
		private void OnPositionClick(object sender, EventArgs e)
		{
			environment.Interface.ShowShortcutMenu(
				this.positionHost, new Point(
				this.positionHost.ClientRectangle.X + this.positionHost.ClientRectangle.Width / 2,
				this.positionHost.ClientRectangle.Bottom));
		}

		/// <summary>
		/// A right swipe from the radar opens direct-to. A down swipe from any sender toggles
		/// between the map and instruments views, but only when the current type is one of those
		/// two. Other swipes are ignored.
		/// </summary>
		private void OnInstrumentDrag(object sender, GestureEventArgs e)
		{
			if (sender == virtualRadar && e.Type == SwipeDirection.Right)
			{
				SkdButtonBase.PlayActivationSound();
				DirectToWindow.ShowShell(environment);
			}
			else if (DisplayType == FlightDisplayType.Maps && e.Type == SwipeDirection.Down)
				this.AnimateViewTransition();
			else if (DisplayType == FlightDisplayType.Instruments && e.Type == SwipeDirection.Down) 
				this.AnimateViewTransition();
		}

		#endregion

		#region Configuration

		/// <summary>
		/// Assigning the same controller does nothing. Assigning null clears Map as well, which
		/// removes the map control.
		/// </summary>
		public AviationMapController MapController
		{
			get { return this.mapController; }
			set
			{
				if (value != this.mapController)
				{
					mapController = value;
					Map = mapController != null ? mapController.MapView : null;
				}
			}
		}

		/// <summary>
		/// Swaps the map control in Controls, then runs a visibility pass so the new map is shown
		/// or hidden and laid out. The wind instrument gets the new map's projection; after a null
		/// map it keeps its old projection.
		/// </summary>
		public MapView Map
		{
			get { return this.map; }
			private set
			{
				if (value != this.map)
				{
					if (map != null)
						Controls.Remove(map);
					map = value;
					if (map != null)
						Controls.Add(map);

					SetInstrumentVisibility();

					if (map != null)
						((WindInstrument)this.windHost.Instrument).MapProjection = this.map.Projection;
				}
			}
		}

		/// <summary>
		/// Landscape includes a square control. In landscape the menu opens at the button's
		/// top-right corner; otherwise it opens at its bottom-left corner. Both points are
		/// converted to screen coordinates.
		/// </summary>
		private void OnStartButtonMouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				var landscape = Bounds.Width >= Bounds.Height;

				var menuPoint = this.startButton.PointToScreen(landscape ? 
					new Point(startButton.ClientRectangle.Right, startButton.ClientRectangle.Y) : 
					new Point(startButton.ClientRectangle.X, startButton.ClientRectangle.Bottom));

				this.ShowMenu(menuPoint);
			}
		}

		/// <summary>
		/// Detects a double press. If the last menu was shown less than 500 ms ago and the position
		/// is known, it opens direct-to instead of the menu. For example, a menu shown at tick
		/// 10000 and a press at 10300 gives 300 &lt; 500, so direct-to opens. lastMenuShowTime is
		/// only updated when a menu is shown.
		/// </summary>
		private void ShowMenu(Point menuOffset)
		{
			if ((Environment.TickCount - lastMenuShowTime < 500) && 
				environment.InFlightServices.NavigationData.Position != EarthPosition.Unknown)
			{
				SkdButtonBase.PlayActivationSound();
				DirectToWindow.ShowShell(environment);
				return;	
			}

			var menuLooper = new MenuLooper(this);
			menuLooper.StartPresentation(this.startMenu, new Point(menuOffset.X, menuOffset.Y));

			lastMenuShowTime = Environment.TickCount;
		}

		/// <summary>
		/// Any sender other than zoomIn zooms out. Both directions go through the controller's map
		/// follower.
		/// </summary>
		private void OnZoomButtonActivate(object sender, EventArgs e)
		{
			if (sender == this.zoomIn)
				PlanningShellFunctions.ZoomInFixed(this.map, this.mapController.MapFollower);
			else
				PlanningShellFunctions.ZoomOutFixed(this.map, this.mapController.MapFollower);
		}
		#endregion

		#region Dismissable messages

		/// <summary>
		/// Defaults to an orange border with white text.
		/// </summary>
		public void ShowDismissableMessage(string header, string message)
		{
			ShowDismissableMessage(header, message, Color.Orange, Color.White);
		}

		/// <summary>
		/// Each call adds a new control. SetInstrumentVisibility later forces every MessageControl
		/// visible again, for example after an animation has hidden all children.
		/// </summary>
		public void ShowDismissableMessage(string header, string message, Color borderColor, Color foregroundColor)
		{
			var control = new MessageControl(header, message, borderColor, foregroundColor);
			this.Controls.Add(control);
			control.BringToFront();
			LayoutControls();
		}

		#endregion

		#region Events

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				environment.Options.InstrumentOptions.OptionsChanged -= OnInstrumentOptionsChanged;

			base.Dispose(disposing);
		}

		private void OnInstrumentOptionsChanged(object sender, EventArgs e)
		{
			SetInstrumentVisibility();
		}

		/// <summary>
		/// Every resize re-runs the current layout.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			LayoutControls();
		}
		#endregion

		#region Layout

		/// <summary>
		/// Layout the instruments
		/// </summary>
		private void LayoutControls()
		{
			// Returns until CreateMaps has made the radar, and once the control is disposed.
			if (this.virtualRadar == null ||this.IsDisposed)
				return;

			// Layout instruments and map.
			using (var graphics = this.CreateGraphics())
				if (displayType == FlightDisplayType.Maps)
					LayoutForChartView(graphics, this.ClientRectangle);
				else if (displayType == FlightDisplayType.Instruments)
					this.LayoutInstruments(graphics, ClientRectangle);


			// Layout zoom buttons
			var size = SkdColorButton.MinimumButtonSize;
			// The zoom buttons are 10% larger than the minimum button size; for example, 60x60
			// becomes 66x66. They are placed at the map's bottom-left (out) and bottom-right (in)
			// corners even while the instruments view hides them.
			size.Width = (int)(size.Width * 1.1);
			size.Height = (int)(size.Height * 1.1);
			if (map != null)
			{
				zoomOut.Bounds = new Rectangle(map.Bounds.X, map.Bounds.Bottom - size.Height, size.Width, size.Height);
				zoomIn.Bounds = new Rectangle(map.Bounds.Right - size.Width, map.Bounds.Bottom - size.Height, size.Width, size.Height);
			}

			// Message controls are placed last, after the view that sits beneath them.
			MessageControl.LayoutMessageControls(this);
		}

		/// <summary>
		/// Layout all instruments (flight display).
		/// </summary>
		private void LayoutInstruments(Graphics graphics, Rectangle bounds)
		{
			// The time host's required size, at least the minimum button size, is the cell size
			// for the top row. offsetFromTop is the larger side of that cell: it is both the top
			// row's height and the start button's side. For example, a 120x50 cell gives a
			// 120-pixel row.
			var preferredSize = this.timeHost.GetRequiredSize(graphics);
			preferredSize.Width = Math.Max(preferredSize.Width, SkdColorButton.MinimumButtonSize.Width);
			preferredSize.Height = Math.Max(preferredSize.Height, SkdColorButton.MinimumButtonSize.Height);

			// Start button
			int offsetFromTop = Math.Max(preferredSize.Width, preferredSize.Height);
			startButton.Bounds = new Rectangle(bounds.X, bounds.Y, offsetFromTop, offsetFromTop);

			// Status host
			statusHost.Bounds = new Rectangle(
				bounds.Right - offsetFromTop, bounds.Y + (offsetFromTop / 2) - (preferredSize.Height / 2), 
				offsetFromTop, preferredSize.Height);

			// Distance and time hosts
			distanceHost.Bounds = new Rectangle(bounds.X + offsetFromTop + ScaledRendering.ScaleInt(10), bounds.Y + offsetFromTop / 2 - preferredSize.Height / 2,
				preferredSize.Width, preferredSize.Height);
			// Time sits two cell widths plus a 10-pixel scaled gap in from the right edge, left of
			// the status host. Distance sits the same gap right of the start button, and track is
			// centred; all three are vertically centred in the top row.
			timeHost.Bounds = new Rectangle(bounds.Right - (preferredSize.Width * 2) - ScaledRendering.ScaleInt(10), bounds.Y + offsetFromTop / 2 - preferredSize.Height / 2,
				preferredSize.Width, preferredSize.Height);

			// Track host
			trackHost.Bounds = new Rectangle(
				bounds.X + bounds.Width / 2 - preferredSize.Width / 2, bounds.Y + offsetFromTop / 2 - preferredSize.Height / 2,
				preferredSize.Width, preferredSize.Height);

			// Offset remaining
			bounds.Y += offsetFromTop;
			// Everything below is laid out in the area under the top row.
			bounds.Height -= offsetFromTop;

			// Position instrument
			var positionSize = ((PositionInstrument)this.positionHost.Instrument).GetRequiredSize(graphics, "BLAH", "BLAH");

			// Horizontal?
			Rectangle bottomStripBounds;
			// Landscape case. Example: a 1000x600 client with a 120 row leaves 1000x480 from y =
			// 120. Tickers are max(cell, 15%) = 150 wide each, leaving 700 wide from x = 150. A
			// 60-high position strip takes y 540-600, leaving 420 of height. The area is then
			// extended back up by 120 to y 0 with height 540, so the HSI is a 540 square at (230,
			// 0), overlapping the top row's middle.
			if (bounds.Width > bounds.Height)
			{
				// Tickers
				int tickerWidth = Math.Max(preferredSize.Width, (int)(bounds.Width * 0.15f));
				altitudeTickerHost.Bounds = new Rectangle(bounds.Right - tickerWidth, bounds.Y, tickerWidth, bounds.Height);
				speedTickerHost.Bounds = new Rectangle(bounds.X, bounds.Y, tickerWidth, bounds.Height);

				// Offset
				bounds.X += tickerWidth;
				bounds.Width -= tickerWidth * 2;

				// Position
				int positionHeight = positionSize.Height;
				bottomStripBounds = new Rectangle(bounds.X, bounds.Bottom - positionSize.Height, bounds.Width, positionSize.Height);
				ApplyBounds(positionHost, bottomStripBounds);

				// HSI
				bounds.Height -= positionHeight;

				bounds.Y -= offsetFromTop;
				bounds.Height += offsetFromTop;

				var centre = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
				int size = Math.Min(bounds.Width, bounds.Height);
				hsiHost.Bounds = new Rectangle(centre.X - size / 2, 
					centre.Y - size / 2, size, size);

			}
			else
			{
				// Tickers
				int availableHeight = Math.Max(bounds.Height - bounds.Width, 0);
				
				// Portrait case. availableHeight is the part below a width-sized square, floored
				// at 0. Example: 600x900 gives 300. Tickers are max(cell, 22%) = 132 wide and 300
				// + 10% of 600 = 360 high. The position strip sits between them at the top of the
				// lower area, and the HSI is a 600 square filling the upper part.
				int tickerWidth = Math.Max(preferredSize.Width, (int)(bounds.Width * 0.22f));
				int tickerHeight = availableHeight + (int)((bounds.Height - availableHeight) * 0.1);
				altitudeTickerHost.Bounds = new Rectangle(bounds.Right - tickerWidth, bounds.Bottom - tickerHeight, tickerWidth, tickerHeight);
				speedTickerHost.Bounds = new Rectangle(bounds.X, bounds.Bottom - tickerHeight, tickerWidth, tickerHeight);

				// Position
				bottomStripBounds = new Rectangle(bounds.X + tickerWidth, bounds.Bottom - availableHeight, 
					bounds.Width - (tickerWidth * 2), availableHeight);
				bounds.Height -= availableHeight;
				ApplyBounds(positionHost, new Rectangle(bottomStripBounds.X, bottomStripBounds.Y, bottomStripBounds.Width, positionSize.Height));

				// After the position strip is placed, the strip rectangle is moved below it and
				// widened to the full client width. The warning view is aligned to that area.
				bottomStripBounds.Y += positionSize.Height;
				bottomStripBounds.Height -= positionSize.Height;

				bottomStripBounds.X = this.ClientRectangle.X;
				bottomStripBounds.Width = this.ClientRectangle.Width;
				
				// HSI
				var hsiCentre = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
				var hsiSize = Math.Min(bounds.Width, bounds.Height);
				hsiHost.Bounds = new Rectangle(hsiCentre.X - hsiSize / 2, 
					hsiCentre.Y - hsiSize / 2, hsiSize, hsiSize);

				
			}

			// Warning
			if (this.environment.InFlightServices.WarningService.Warning != null)
			{
				// The warning is bottom-aligned in the strip area. In landscape that area is the
				// position strip itself, so the warning covers it.
				var requiredSize = Size.Truncate(this.warningInterface.Measure(bounds.Width, int.MaxValue));
				ApplyBounds(warningInterface, new Rectangle(bottomStripBounds.X, 
					bottomStripBounds.Bottom - requiredSize.Height,
					bottomStripBounds.Width, requiredSize.Height));
			}

			// Alert
			if (this.environment.InFlightServices.WarningService.CurrentAlert != null)
			{
				// The alert is centred on the whole client area at up to 75% of its width.
				var alertSize = this.alertInterface.GetRequiredSize(
					graphics, (int)(ClientRectangle.Width * 0.75));

				ApplyBounds(alertInterface, new Rectangle(ClientRectangle.X + ClientRectangle.Width / 2 - 
					alertSize.Width / 2, ClientRectangle.Y + ClientRectangle.Height / 2 - 
					alertSize.Height / 2, alertSize.Width, alertSize.Height));
			}
		}
		/// <summary>
		/// Layout all instruments (chart view).
		/// </summary>
		private void LayoutForChartView(Graphics graphics, Rectangle bounds)
		{
			// Measure
			var timeSize = this.timeHost.GetRequiredSize(graphics);
			// The strip cell is the larger of the time and distance required sizes, at least the
			// minimum button size.
			var distanceSize = this.distanceHost.GetRequiredSize(graphics);

			var size = new Size(Math.Max(timeSize.Width, distanceSize.Width),
				Math.Max(timeSize.Height, distanceSize.Height));
			size.Width = Math.Max(size.Width, SkdColorButton.MinimumButtonSize.Width);
			size.Height = Math.Max(size.Height, SkdColorButton.MinimumButtonSize.Height);

			// In landscape the start button and a vertical instrument strip form a left column one
			// cell wide, and the map area starts 2 pixels right of it. In portrait they form a top
			// row one cell high, with a 1-pixel gap above the map area.
			if (bounds.Width > bounds.Height)
			{
				ApplyBounds(this.startButton, new Rectangle(bounds.X, bounds.Y, size.Width, size.Width));

				this.LayoutInstrumentStrip(Rectangle.Round(new RectangleF(bounds.X, bounds.Y + size.Width, size.Width, bounds.Height - size.Width)));

				bounds.X += size.Width + 2;
				bounds.Width -= size.Width + 2;
			}
			else
			{
				ApplyBounds(this.startButton, new Rectangle(bounds.X, bounds.Y, size.Height, size.Height));

				this.LayoutInstrumentStrip(Rectangle.Round(new RectangleF(bounds.X + size.Height, bounds.Y, bounds.Width - size.Height, size.Height)));

				// Remaining space
				bounds.Y += size.Height + 1;
				bounds.Height -= size.Height + 1;
			}

			// Virtual radar
			if (virtualRadar.Visible)
			{
				// The radar band height is the smaller of 1.5 inches and 23% of the remaining
				// height. For example, at 96 dpi with 500 pixels left: min(144, 115) = 115. The
				// band spans the bottom of the map area.
				int height = (int)Math.Min(ScaledRendering.DotsPerInch * 1.5f, bounds.Height * 0.23f);

				// Bounds for radar and airfield brief
				var radarBounds = new Rectangle(bounds.X, bounds.Bottom - height, bounds.Width, height);

				// Airfield brief
				if (this.airfieldBrief.ShouldBeVisible)
				{
					// The brief takes its ideal width at the band's right end, and the radar
					// shrinks by that width plus a 1-pixel gap.
					var width = AirfieldBrief.GetIdealWidth(radarBounds.Width, radarBounds.Height);
					var airfieldBounds = new Rectangle(radarBounds.Right - width, radarBounds.Y, width, radarBounds.Height);
					ApplyBounds(this.airfieldBrief, airfieldBounds);

					// Clip radar bounds by appropriate width
					radarBounds.Width = radarBounds.Width - (width + 1);
				}

				ApplyBounds(virtualRadar, radarBounds);
				// The map gets what is left above the radar band, less a 1-pixel gap.
				bounds.Height -= (height + 1);
			}

			// Map
			if (this.map != null)
				ApplyBounds(map, bounds);

			// Warning
			if (this.environment.InFlightServices.WarningService.Warning != null && this.Map != null)
			{
				// The warning spans the map's width. It goes at 75% of the map's height when the
				// aircraft's projected position is in the map's upper half, otherwise at 25%,
				// which includes an unknown position. This puts it on the half away from the
				// aircraft.
				Rectangle warningBounds;
				var requiredSize = Size.Truncate(this.warningInterface.Measure(bounds.Width, int.MaxValue));
				if (environment.InFlightServices.NavigationData.Position != EarthPosition.Unknown &&
					Map.Projection.WorldToLocal(environment.InFlightServices.NavigationData.Position).Y < 
					Map.ClientRectangle.Y + Map.ClientRectangle.Height / 2)
					warningBounds = new Rectangle(Map.Bounds.X, 
						Map.Bounds.Y + (int)(Map.Bounds.Height * 0.75) - requiredSize.Height / 2, 
						Map.Bounds.Width, requiredSize.Height);
				else
					warningBounds = new Rectangle(Map.Bounds.X, 
						Map.Bounds.Y + (int)(Map.Bounds.Height * 0.25) - requiredSize.Height / 2, 
						Map.Bounds.Width, requiredSize.Height);

				// Keep the warning's bottom above the zoom-button row. For example, on a 600-pixel
				// map with 60-pixel buttons, any warning reaching below 540 is moved up to end at y
				// = 540.
				if (warningBounds.Bottom > Map.Bounds.Bottom - SkdColorButton.MinimumButtonSize.Height)
					warningBounds.Y = Map.Bounds.Bottom - SkdColorButton.MinimumButtonSize.Height - warningBounds.Height;

				// Uses ApplyBounds like the other placements here, so unchanged bounds are not
				// reassigned.
				ApplyBounds(this.warningInterface, warningBounds);
			}

			// Alert
			if (this.environment.InFlightServices.WarningService.CurrentAlert != null)
			{
				var alertSize = this.alertInterface.GetRequiredSize(
					graphics, (int)(bounds.Width * 0.75));

				// Centred on the map area, not the whole client, at up to 75% of the map width.
				ApplyBounds(alertInterface, new Rectangle(bounds.X + bounds.Width / 2 - 
					alertSize.Width / 2, bounds.Y + bounds.Height / 2 - 
					alertSize.Height / 2, alertSize.Width, alertSize.Height));
			}
		}

		/// <summary>
		/// Apply the specified bounds to the specified control
		/// if the bounds are different.
		/// </summary>
		void ApplyBounds(Control control, Rectangle bounds)
		{
			if (bounds != control.Bounds)
				control.Bounds = bounds;
		}
		/// <summary>
		/// Layout the instrument strip at the top of the flight display.
		/// </summary>
		private void LayoutInstrumentStrip(Rectangle bounds)
		{
			// Uses the time host's DesiredSize as a fixed cell; it is not re-measured here.
			var preferredSize = this.timeHost.DesiredSize;

			// Horizontal?
			var horizontal = bounds.Width > bounds.Height;

			// Measure content
			int insrumentExtent = 0;
			// Sums the strip-axis extent of every enabled instrument, for centring. For example,
			// four enabled instruments with 100-pixel cells give 400.
			AddInstrumentSizeIfNecessary(horizontal, preferredSize, instrumentOptions.ShowGroundspeed, ref insrumentExtent);
			AddInstrumentSizeIfNecessary(horizontal, preferredSize, instrumentOptions.ShowDistanceNext, ref insrumentExtent);
			AddInstrumentSizeIfNecessary(horizontal, preferredSize, instrumentOptions.ShowTimeNext, ref insrumentExtent);
			AddInstrumentSizeIfNecessary(horizontal, preferredSize, instrumentOptions.ShowAltitude, ref insrumentExtent);
			AddInstrumentSizeIfNecessary(horizontal, preferredSize, instrumentOptions.ShowTrack, ref insrumentExtent);
			AddInstrumentSizeIfNecessary(horizontal, preferredSize, instrumentOptions.ShowWind, ref insrumentExtent);

			// Allow for status
			if (horizontal)
			{
				// Horizontal strip: status takes the right end, plus a 1-pixel gap, and the
				// enabled instruments are centred in the rest. For example, width 800 leaves 699,
				// so X moves by (699 - 400) / 2 = 149.
				this.statusHost.Bounds = new Rectangle(bounds.Right - preferredSize.Width,
					bounds.Y, preferredSize.Width, preferredSize.Height);
				bounds.Width -= preferredSize.Width + 1;
				// Adjust for navigation instruments, to keep them centred.
				if (bounds.Width > insrumentExtent)
					bounds.X += (bounds.Width - insrumentExtent) / 2;
			}
			else
			{
				// Vertical strip: status takes the bottom cell, and the instruments are centred
				// vertically in what remains above it.
				this.statusHost.Bounds = new Rectangle(bounds.X, bounds.Bottom - preferredSize.Height, 
					preferredSize.Width, preferredSize.Height);
				bounds.Height -= preferredSize.Height;
				// Adjust for navigation instruments, to keep them centred.
				if (bounds.Height > insrumentExtent)
					bounds.Y += (bounds.Height - insrumentExtent) / 2;
			}
			
			// Layout in order
			LayoutInstrument(ref bounds, this.speedSimpleHost, preferredSize, instrumentOptions.ShowGroundspeed, horizontal);
			// Instruments are packed in this fixed order, each one consuming a cell from bounds.
			LayoutInstrument(ref bounds, this.distanceHost, preferredSize, instrumentOptions.ShowDistanceNext, horizontal);
			LayoutInstrument(ref bounds, this.timeHost, preferredSize, instrumentOptions.ShowTimeNext, horizontal);
			LayoutInstrument(ref bounds, this.altitudeSimpleHost, preferredSize, instrumentOptions.ShowAltitude, horizontal);
			LayoutInstrument(ref bounds, this.trackHost, preferredSize, instrumentOptions.ShowTrack, horizontal);
			LayoutInstrument(ref bounds, this.windHost, preferredSize, instrumentOptions.ShowWind, horizontal);
		}

		/// <summary>
		/// Allot bounds to an individual instrument.
		/// </summary>
		private void LayoutInstrument(ref Rectangle bounds, InstrumentHostControl control, Size size, bool visible, bool horizontal)
		{
			// An instrument that is disabled, or that no longer fits, gets an empty rectangle at
			// the origin. Once space runs out, every later instrument collapses even if enabled. A
			// placed instrument fills the strip's full cross-axis size.
			if (horizontal)
			{
				if (bounds.Width >= size.Width && visible)
				{
					control.Bounds = new Rectangle(bounds.X, bounds.Y,
						size.Width, bounds.Height);
					bounds.X += size.Width;
					bounds.Width -= size.Width;
				}
				else
					control.Bounds = new Rectangle(0, 0, 0, 0);
			}
			else
			{
				if (bounds.Height >= size.Height && visible)
				{
					control.Bounds = new Rectangle(bounds.X, bounds.Y,
						bounds.Width, size.Height);
					bounds.Y += size.Height;
					bounds.Height -= size.Height;
				}
				else
					control.Bounds = new Rectangle(0,0,0,0);
			}
		}

		/// <summary>
		/// Add the specified instrument size to the extent count if appropriate.
		/// </summary>
		private void AddInstrumentSizeIfNecessary(bool horizontal, Size instrumentSize, bool visible, ref int extent)
		{
			// Horizontal strips count widths and vertical strips count heights, matching how
			// LayoutInstrument consumes space.
			if (visible)
				extent += horizontal ? instrumentSize.Width : instrumentSize.Height;
		}

		/// <summary>
		/// Configure the visibility of different instruments based on the flight type.
		/// </summary>
		private void SetInstrumentVisibility()
		{
			// A null start button means the constructor has not finished creating the children.
			if (startButton == null)
				return;

			// The start button and status host show in both views.
			startButton.Visible = true;
			statusHost.Visible = true;

			// The radar also needs the en-route features option, and the brief needs its own
			// ShouldBeVisible.
			if (this.virtualRadar != null)
				virtualRadar.Visible = environment.Options.InstrumentOptions.ShowEnrouteFeatures && 
					displayType == FlightDisplayType.Maps;

			airfieldBrief.Visible = this.airfieldBrief.ShouldBeVisible && displayType == FlightDisplayType.Maps;

			if (this.map != null)
				map.Visible = this.displayType == FlightDisplayType.Maps;
			zoomOut.Visible = this.displayType == FlightDisplayType.Maps;
			zoomIn.Visible = this.displayType == FlightDisplayType.Maps;

			speedSimpleHost.Visible = this.displayType == FlightDisplayType.Maps && 
				environment.Options.InstrumentOptions.ShowGroundspeed;

			altitudeSimpleHost.Visible = this.displayType == FlightDisplayType.Maps && 
				environment.Options.InstrumentOptions.ShowAltitude;
			trackHost.Visible = this.displayType == FlightDisplayType.Maps && 
				environment.Options.InstrumentOptions.ShowTrack;
			windHost.Visible = this.displayType == FlightDisplayType.Maps && 
				environment.Options.InstrumentOptions.ShowWind;

			// The tickertapes, HSI and position readout make up the instruments view.
			altitudeTickerHost.Visible = displayType == FlightDisplayType.Instruments;
			speedTickerHost.Visible = displayType == FlightDisplayType.Instruments;
			hsiHost.Visible = displayType == FlightDisplayType.Instruments;
			positionHost.Visible = displayType == FlightDisplayType.Instruments;

			distanceHost.Visible = environment.Options.InstrumentOptions.ShowDistanceNext;
			timeHost.Visible = environment.Options.InstrumentOptions.ShowTimeNext;

			warningInterface.Visible = environment.InFlightServices.WarningService.Warning != null;
			alertInterface.Visible = environment.InFlightServices.WarningService.CurrentAlert != null;

			// Restores message controls that AnimateViewTransition hid along with every other
			// child.
			foreach (Control control in Controls)
				if (control is MessageControl)
					control.Visible = true;

			// Every visibility change is followed by a full relayout.
			LayoutControls();
		}

		#endregion

		public FlightDisplayType DisplayType
		{
			set
			{
				// Setting the current value does nothing. A change runs a visibility pass and
				// relayout.
				if (value != displayType)
				{
					displayType = value;
					SetInstrumentVisibility();
				}
			}
			get
			{
				return this.displayType;
			}
		}

		/// <summary>
		/// Captures the current view, then uses the cached screenshot of the other view as the
		/// second frame. If there is no cache or the client size has changed, it uses a black
		/// bitmap instead. All children are hidden so the animation draws on the bare control.
		/// Maps-to-instruments runs current to other with the flag true; the reverse swaps the
		/// frames and passes false. Changing DisplayType afterwards shows the new view.
		/// </summary>
		public void AnimateViewTransition()
		{
			Bitmap screenshot = BitmapAnimationTools.TakeScreenshot(this);

			Bitmap otherScreen = this.otherViewBitmap;

			// If bitmap not available, create an empty bitmap from the current screen.
			if (otherScreen == null || otherScreen.Width != this.ClientRectangle.Width ||
				otherScreen.Height != this.ClientRectangle.Height)
			{
				otherScreen = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height);
				using (var graphics = Graphics.FromImage(otherScreen))
					graphics.Clear(Color.Black);
			}

			foreach (Control control in this.Controls)
				control.Visible = false;

			if (this.displayType == FlightDisplayType.Maps)
			{
				BitmapAnimationTools.AnimateBitmaps(this, screenshot, otherScreen, true, 200);
				DisplayType = FlightDisplayType.Instruments;
			}
			else
			{
				BitmapAnimationTools.AnimateBitmaps(this, otherScreen, screenshot, false, 200);
				DisplayType = FlightDisplayType.Maps;
			}

			// The old cache is disposed, and the current screenshot becomes the other view's frame
			// for the next transition.
			if (this.otherViewBitmap != null)
				this.otherViewBitmap.Dispose();


			this.otherViewBitmap = screenshot;
		}
	}
}
