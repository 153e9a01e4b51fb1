/*
 * Draws a black status panel with the current time across the top and, below it, a GPS icon and a
 * battery icon side by side. Redraws are requested when the GPS device state, the GPS fix state or
 * the background loading status changes, and on every tick of a ten-second UI timer that also
 * re-reads the battery. Battery readings come from SystemInformation.PowerStatus, and an unknown
 * reading is stored as 0. When a falling level crosses a tens boundary at or below 30%, an alert
 * is posted to the warning service. Dispose detaches every handler attached in the constructor and
 * stops the timer.
 */
using System;
using System.Management;
using System.Windows.Forms;
using System.Drawing;
using System.Device;
using System.Drawing.Drawing2D;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	/// <summary>
	/// Status - clock, GPS and battery level icons
	/// </summary>
	internal class StatusInstrument : InstrumentBase
	{
		// private data:
		private DataManager				dataManager;
		private GpsServices				gpsServices;
		private NavigationData          navigationData;
		private WarningService			warningService;
		private InstrumentOptions       options;
		/// <summary>
		/// A Windows Forms timer raises Tick on the UI thread, so battery reads, alerts and redraw
		/// requests all happen there.
		/// </summary>
		private System.Windows.Forms.Timer	redrawTimer;
		/// <summary>
		/// Holds 0 to 100: the 255 "unknown" value from GetBatteryPercent is replaced by 0 before
		/// it is stored here.
		/// </summary>
		private byte					batteryLevelPercent;
		/// <summary>
		/// Written as an out parameter on every battery read, so it always matches the latest
		/// reading.
		/// </summary>
		private bool					batteryCharging;
		private Control					sync;

		// constructors:
		public StatusInstrument(DataManager dataManager, GpsServices gpsServices, NavigationData navigationData, WarningService warningService, System.Windows.Forms.Control sync, InstrumentOptions options)
		{
			this.dataManager = dataManager;
			this.gpsServices = gpsServices;
			this.navigationData = navigationData;
			this.warningService = warningService;
			this.sync = sync;
			this.options = options;

			// Each of these three subscriptions has a matching removal in Dispose, and the two
			// lists must be kept in step.
			gpsServices.DeviceStateChanged += new EventHandler(OnGpsDeviceStateChanged);
			navigationData.GpsFixStateChanged += new EventHandler(OnGpsFixStateChanged);
			dataManager.BackgroundLoadingStatusChanged += new EventHandler(OnBackgroundLoadingStatusChanged);
			redrawTimer = new System.Windows.Forms.Timer();
			redrawTimer.Tick += new EventHandler(OnRedrawTimerTick);
			// The timer interval is in milliseconds, so a redraw is requested and the battery
			// re-read every 10 seconds.
			redrawTimer.Interval = 10 * 1000;
			redrawTimer.Enabled = true;
			// Starting from 0 when the reading is unknown means the first tick cannot raise an
			// alert, because the new level can never be below 0.
			batteryLevelPercent = GetBatteryPercent(out batteryCharging);
			if (batteryLevelPercent == 255)
				batteryLevelPercent = 0;
		}

		private void OnBackgroundLoadingStatusChanged(object sender, EventArgs e)
		{
			RequestRedraw();
		}

		private byte GetBatteryPercent(out bool batteryCharging)
		{
			byte batteryLevelPercent;
			// A NaN or 255 reading is reported as 255, meaning unknown. Any other value is a
			// fraction scaled to percent and truncated, so 0.457 becomes 45.
			if (float.IsNaN(SystemInformation.PowerStatus.BatteryLifePercent) || SystemInformation.PowerStatus.BatteryLifePercent == 255) 
				batteryLevelPercent = 255;
			else
				batteryLevelPercent = (byte)(int)(SystemInformation.PowerStatus.BatteryLifePercent * 100);
			batteryCharging = SystemInformation.PowerStatus.BatteryChargeStatus == BatteryChargeStatus.Charging;
			return batteryLevelPercent;
		}
	
		// overrides:
		public override void Dispose()
		{
			// Removing a newly created delegate works because delegates compare equal when both
			// target and method match.
			gpsServices.DeviceStateChanged -= new EventHandler(OnGpsDeviceStateChanged);
			navigationData.GpsFixStateChanged -= new EventHandler(OnGpsFixStateChanged);
			dataManager.BackgroundLoadingStatusChanged -= new EventHandler(OnBackgroundLoadingStatusChanged);
			redrawTimer.Enabled = false;
			redrawTimer.Tick -= new EventHandler(OnRedrawTimerTick);
			redrawTimer.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// Handles a click on the instrument.
		/// </summary>
		protected internal override void NotifyClick(Point point)
		{
			ViewMessages();
		}

		public void ViewMessages()
		{
		}

		// private methods:
		// event handlers 
		private void OnGpsDeviceStateChanged(object sender, System.EventArgs e)
		{
			RequestRedraw();
		}

		private void OnGpsFixStateChanged(object sender, System.EventArgs e)
		{
			RequestRedraw();
		}

		/// <summary>
		/// The battery is read before the redraw is requested so that the icon drawn reflects the
		/// new level.
		/// </summary>
		private void OnRedrawTimerTick(object sender, EventArgs e)
		{
			UpdateBatteryLevel();			
			RequestRedraw();
		}

		/// <summary>
		/// Purple marks a state with no level to show: a closed GPS device, or a battery on charge.
		/// </summary>
		private Color IndeterminateColor
		{
			get { return Color.FromArgb(175, 0, 175); }
		}


		// protected methods:
		// virtual methods
		protected override void DrawBackground(DrawingContext context, Rectangle bounds)
		{
            context.Graphics.Clear(Color.Black);
		}

		protected override void DrawForeground(DrawingContext context, Rectangle bounds)
		{
		    // The area is shrunk by one pixel, then by the configured padding scaled for the
		    // display.
		    bounds.Inflate(-1, -1);
		    bounds.Inflate(-ScaledRendering.ScaleInt(options.LeftRightPadding), -ScaledRendering.ScaleInt(options.TopBottomPadding));

			using (Font headingFont = options.CreateHeadingFont())
			using (TextFormattingInformation formattingInfo = TextFormattingInformation.CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Center, true))
			{
			    string timeString = FormattingOptions.Default.FormatTime(DateTime.Now);

                Size stringSize = IndependentText.MeasureText(context.Graphics, timeString, headingFont, formattingInfo);
                if (stringSize.Width > bounds.Width)
                {
                    // Remove seconds from string
                    timeString = timeString.Substring(0, timeString.Length - 2);
                    // The shorter string is measured again so the clock row height matches the
                    // text actually drawn. There is only this one attempt to shorten it.
                    stringSize = IndependentText.MeasureText(context.Graphics, timeString, headingFont, formattingInfo);
                }

                Rectangle clockBounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, stringSize.Height);
                using (SolidBrush textBrush = new SolidBrush(Color.White))
                    IndependentText.DrawText(context.Graphics, timeString, headingFont, clockBounds, formattingInfo, Color.White);
			    
                // The remaining area starts below the clock row plus one more scaled padding gap.
                bounds.Y += stringSize.Height;
                bounds.Height -= stringSize.Height;

			    bounds.Y += ScaledRendering.ScaleInt(options.TopBottomPadding);
                bounds.Height -= ScaledRendering.ScaleInt(options.TopBottomPadding);

			    // Two square icons must fit side by side, so each side is capped at half the
			    // width. With 100×40 left, iconSize is 40 and the pair spans 80, which starts the
			    // GPS icon at X+10 and the battery at X+50, centring the pair.
			    int iconSize = Math.Min(bounds.Height, bounds.Width / 2);
			    const int padding = 0;

			    int wrapWidth = iconSize*2;

			    Rectangle gpsBounds = new Rectangle(bounds.X + bounds.Width/2 - wrapWidth/2, bounds.Y, iconSize, iconSize);
			    DrawGpsIcon(context.Graphics, gpsBounds,
			                gpsServices.IsDeviceOpen, navigationData.GpsFixState, gpsServices.LastPosition.FixQuality);

			    Rectangle batteryBounds = new Rectangle(gpsBounds.Right + padding, bounds.Y, iconSize, iconSize);
			    // int.MaxValue is the marker DrawBatteryIcon uses to pick the purple charging
			    // colour.
			    DrawBatteryIcon(context.Graphics, batteryBounds, Color.LightGray,
			                    batteryCharging ? int.MaxValue : batteryLevelPercent);
			}
		}

		private void DrawHardDriveIcon(Graphics graphics, Rectangle bounds, bool isBackgroundLoading)
		{
            // The icon is narrowed to the middle 56% of the width, starting 22% in from the left.
            bounds = new Rectangle(
				bounds.X + (int)(((float)bounds.Width) * .22), bounds.Y, 
				(int)(((float)bounds.Width) * .56), bounds.Height);


		    Color color = isBackgroundLoading ? Color.Yellow : Color.Gray;
            // Draw a filled ellipse if too small
            if (bounds.Height > 16)
            {
                using (Pen pen = new Pen(isBackgroundLoading ? Color.Yellow : Color.Gray, 1.0f))
                {
                    // Each end ellipse of the cylinder is 22% of the icon height.
                    int ellipseHeight = (int) (bounds.Height*.22f);
                    Rectangle bottomEllipse = new Rectangle(bounds.X, bounds.Bottom - ellipseHeight - 1, bounds.Width, ellipseHeight);
                    Rectangle topEllipse = new Rectangle(bounds.X, bounds.Y, bounds.Width, ellipseHeight);

                    Region oldClip = graphics.Clip;
                    // The clip keeps only the lower half of the bottom ellipse, giving the front
                    // edge of the cylinder base. The extra pixel of width keeps the right edge of
                    // the outline inside the clip.
                    graphics.Clip = new Region(new Rectangle(bottomEllipse.X, bottomEllipse.Top + (bottomEllipse.Height/2), bottomEllipse.Width+1, bottomEllipse.Height));
                    graphics.DrawEllipse(pen, bottomEllipse);
                    graphics.Clip = oldClip;
                        
                    graphics.DrawEllipse(pen, topEllipse);
                    // The side lines run from the middle of the top ellipse to the middle of the
                    // bottom one, joining the two ends.
                    graphics.DrawLine(pen, bounds.X, topEllipse.Y + (topEllipse.Height/2), bounds.X, bounds.Bottom - (bottomEllipse.Height/2) - 1);
                    graphics.DrawLine(pen, bounds.Right, topEllipse.Y + (topEllipse.Height / 2), bounds.Right, bounds.Bottom - (bottomEllipse.Height / 2) - 1);
                }
            }
            else
            {
                // At 16 pixels or less the outline would be too cramped, so a plain filled ellipse
                // is drawn, one pixel shorter than the bounds.
                bounds.Height -= 1;
                using (Brush brush = new SolidBrush(color))
                    graphics.FillEllipse(brush, bounds);
            }
		}

		private void UpdateBatteryLevel()
		{
			byte newBatteryLevelPercent = GetBatteryPercent(out batteryCharging);
			if (newBatteryLevelPercent == 255)
				newBatteryLevelPercent = 0;
			
			// Only a falling reading can alert, so a steady or rising level, charging included,
			// never does.
			if (newBatteryLevelPercent < batteryLevelPercent)
			{
				// fire event if battery value goes through 30, 20 or 10
				int previousThreshold = (((int)batteryLevelPercent) - 1) / 10 * 10; // '51' -> '50'; '50' -> '40'; etc.
				
				bool passedThreshold = false;
				// A drop that stays within one band, such as 28 to 25 (boundary 20), raises no
				// alert.
				if (newBatteryLevelPercent <= previousThreshold)
					passedThreshold = true;
				
				// A reading of 0, which includes the unknown reading, never raises an alert.
				if (passedThreshold && newBatteryLevelPercent <= 30 && newBatteryLevelPercent != 0)
				{
					// The level is rounded up to a multiple of ten. A drop from 33 to 28 gives
					// boundary 30 and an alert reading "Battery at 30%". A drop from 25 to 19
					// reports 20%.
					int percent = (int)(Math.Ceiling((float)newBatteryLevelPercent / 10) * 10);

				    SkyDemonSound sound = SkyDemonSound.AlarmNonUrgent;
                    // Only the 10% alert, reached for example by a drop from 12 to 9, uses the
                    // urgent sound.
                    if (percent == 10)
                        sound = SkyDemonSound.AlarmUrgent;
                    warningService.AddAlert(new Alert("Battery at " + percent + "%", sound));
				}
			}
			batteryLevelPercent = newBatteryLevelPercent;
		}

	    private void DrawBatteryIcon(Graphics graphics, Rectangle bounds, Color outlineColor, int percent)
	    {
	        // Disable anti-aliasing to allow fine line control
	        SmoothingMode oldSmoothingMode = graphics.SmoothingMode;
	        graphics.SmoothingMode = SmoothingMode.Default;

	        Color levelColour;
	        // Fill colour bands: purple for the charging marker, green at 50 or above, amber from
	        // 20 to 49, and red below 20.
	        if (percent == int.MaxValue)
	            levelColour = IndeterminateColor;
	        else if (percent >= 50)
	            levelColour = Color.FromArgb(4, 150, 3); // Green
	        else if (percent >= 20) // Orange
	            levelColour = Color.FromArgb(242, 209, 16);
	        else // Red
	            levelColour = Color.FromArgb(195, 36, 33);

	        // The inner cell covers 18.75% to 81.25% of the width and runs from 6.25% below the
	        // top down to the bottom.
	        Rectangle levelBounds = Rectangle.Round(new RectangleF(
	            bounds.X + bounds.Width*.1875f, bounds.Y + bounds.Height*.0625f,
	            bounds.Width*.625f, bounds.Height*.9375f));

	        // The fill height comes from the stored batteryLevelPercent, not from the percent
	        // argument, so charging changes only the colour. At 50% in a 30-pixel cell, a 15-pixel
	        // bar is drawn up from the bottom.
	        int levelHeight = (int) Math.Round(((double) batteryLevelPercent)/100.0*levelBounds.Height);
	        if (levelHeight > 0)
	        {
	            levelBounds.Y = levelBounds.Bottom - levelHeight;
	            levelBounds.Height = levelHeight;

	            FillShinyRectangle(graphics, levelBounds, levelColour);
	        }

            // The stroke is one sixteenth of the icon width, but never thinner than 1 pixel.
            float lineWidth = Math.Max(bounds.Width / 16f, 1f);
	        using (Pen pen = new Pen(outlineColor, lineWidth))
	        {
	            // The open polyline traces the left wall, the shoulder, the terminal nub, the
	            // right shoulder and the right wall. Its first and last points both sit at the
	            // bottom, and no bottom edge is drawn.
	            graphics.DrawLines(pen, new PointF[]
	                {
                        new PointF(bounds.X + bounds.Width*.1875f, bounds.Y + bounds.Height),
	                    new PointF(bounds.X + bounds.Width*.1875f, bounds.Y + bounds.Height*.0625f),
	                    new PointF(bounds.X + bounds.Width*.3125f, bounds.Y + bounds.Height*.0625f),
	                    new PointF(bounds.X + bounds.Width* .375f, bounds.Y),
	                    new PointF(bounds.X + bounds.Width* .625f, bounds.Y),
	                    new PointF(bounds.X + bounds.Width*.6875f, bounds.Y + bounds.Height*.0625f),
	                    new PointF(bounds.X + bounds.Width*.8125f, bounds.Y + bounds.Height*.0625f),
                        new PointF(bounds.X + bounds.Width*.8125f, bounds.Y + bounds.Height)
	                });
	        }

            // The caller's smoothing mode is restored so later drawing is not left without
            // anti-aliasing.
            graphics.SmoothingMode = oldSmoothingMode;
	    }

	    private void FillShinyRectangle(Graphics graphics, Rectangle bounds, Color color)
		{
			// The fill shades from a version brightened by 50 to one darkened by 20, and the
			// gradient bitmap is disposed once drawn.
			Color lighterColor = ColorUtility.AdjustColorBrightness(color, 50);
			Color darkerColor = ColorUtility.AdjustColorBrightness(color, -20);
			using (Bitmap gradient = ColorUtility.CreateLinearGradientBitmap(20, true, lighterColor, darkerColor))
			    ColorUtility.DrawGradient(graphics, gradient, bounds);
		}

        private void DrawGpsIcon(Graphics graphics, Rectangle bounds, bool deviceOpen, GpsFixState fixState, GpsFixQuality fixQuality)
		{
			Color fillColor;
            // This reads the fix state from navigationData directly; the fixState argument is not
            // consulted.
            if (!deviceOpen)
                fillColor = IndeterminateColor;
			else if (navigationData.GpsFixState == GpsFixState.Excellent)
			{
                // An excellent fix is blue when the quality is DGps and lime otherwise. Good is
                // yellow, Moderate or Poor is orange, and any other state is red.
                if (fixQuality == GpsFixQuality.DGps)
				    fillColor = Color.DodgerBlue;
                else
                    fillColor = Color.Lime;
			}
			else if (navigationData.GpsFixState == GpsFixState.Good)
				fillColor = Color.Yellow;
			else if (navigationData.GpsFixState == GpsFixState.Moderate || navigationData.GpsFixState == GpsFixState.Poor)
				fillColor = Color.Orange;
			else
				fillColor = Color.Red;
            
            DrawGpsIcon(graphics, bounds, fillColor);
		}
        
        private void DrawGpsIcon(Graphics graphics, Rectangle bounds, Color color)
        {
            PointF center = new PointF(bounds.X + (bounds.Width/2f), bounds.Y + (bounds.Height/2f));
            // The glyph is laid out in polar coordinates around the centre. Some points reach 1.2×
            // the radius, so the shape can extend slightly past the bounds.
            double radius = bounds.Width / 2f;
            
            using (Brush brush = new SolidBrush(color))
            {
                // Two filled polygons form the two opposite wings of the glyph.
                graphics.FillPolygon(brush, new PointF[]
                    {
                        GetCirclePoint(center, 0.58 * radius, -05.4),
                        GetCirclePoint(center, 1.06 * radius, +20.6),
                        GetCirclePoint(center, 1.20 * radius, +35.1),
                        GetCirclePoint(center, 1.20 * radius, +39.0),
                        GetCirclePoint(center, 0.42 * radius, +29.5)
                    });
                graphics.FillPolygon(brush, new PointF[]
                    {
                        GetCirclePoint(center, 0.58 * radius, -86.9),
                        GetCirclePoint(center, 0.38 * radius, -119.2),
                        GetCirclePoint(center, 1.20 * radius, -129.8),
                        GetCirclePoint(center, 1.20 * radius, -124.8),
                        GetCirclePoint(center, 1.06 * radius, -111.7)
                    });

                PointF ellipseCenter = GetCirclePoint(center, 0.25 * radius, -47.5);
                const float ellipseRadius = 0.11f;

                // The dot's radius is 11% of the icon width, centred a quarter-radius from the
                // middle.
                float left = bounds.Width * ellipseRadius;
                graphics.FillEllipse(brush, new RectangleF(ellipseCenter.X - left, ellipseCenter.Y - left, left * 2.0F, left * 2.0F));
            }
            
            using (Pen pen = new Pen(color))
            {
                // Four thin open polylines follow, a single straight segment and then three arcs
                // of increasing radius.
                graphics.DrawLines(pen, new PointF[]
                    {
                        GetCirclePoint(center, 0.6*radius, -108.9),
                        GetCirclePoint(center, 0.63*radius, +18.2),
                    });

                graphics.DrawLines(pen, new PointF[]
                    {
                        GetCirclePoint(center, 0.29*radius, -163),
                        GetCirclePoint(center, 0.19*radius, +138.4),
                        GetCirclePoint(center, 0.25*radius, +69.9)
                    });

                graphics.DrawLines(pen, new PointF[]
                    {
                        GetCirclePoint(center, 0.50*radius, -175.5),
                        GetCirclePoint(center, 0.44*radius, +149.4),
                        GetCirclePoint(center, 0.44*radius, +119.7),
                        GetCirclePoint(center, 0.46*radius, +92.9)
                    });

                graphics.DrawLines(pen, new PointF[]
                    {
                        GetCirclePoint(center, 0.79*radius, +179.4),
                        GetCirclePoint(center, 0.77*radius, +150.8),
                        GetCirclePoint(center, 0.74*radius, +120.3),
                        GetCirclePoint(center, 0.75*radius, +93.6),
                    });
            }
        }

        /// <summary>
        /// The angle is in degrees, measured clockwise from straight up, because x uses sine and y
        /// subtracts cosine on a y-down screen. With centre (10,10) and radius 5, 90° gives (15,10)
        /// and 0° gives (10,5).
        /// </summary>
        public static PointF GetCirclePoint(PointF centrePoint, double radius, double radial)
        {
            radial *= (System.Math.PI / 180);
            double y = centrePoint.Y - System.Math.Cos(radial) * radius;
            return new PointF(
                (float) (centrePoint.X + System.Math.Sin(radial) * radius),
                (float) (y));

        }
	}

}
