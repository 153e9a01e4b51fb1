/*
 * Shows a two-row table for the route from the current position to one waypoint: distance with a
 * compass point, the bearing there and back, and an estimated time. A timer invalidates the view
 * every second while it runs, so each draw recomputes the table from live navigation data. A tap
 * raises Clicked. Measure builds the same table against a canvas-less drawing context to report
 * the height it needs.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;
using TableCell = Garvelix.PelroZo.Drawing.TableCell;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	internal class QuickTrackView : BasicView
	{
		private NavigationData navigationData;
		private InstrumentOptions options;
		private MagneticDeclination magneticDeclination;
		private Waypoint waypoint;
        private AtmosphericModelManager atmosphericModel;

		private IndependentTimer updateTimer;

		public QuickTrackView(NavigationData navigationData, InstrumentOptions options, MagneticDeclination magneticDeclination, Waypoint waypoint, AtmosphericModelManager atmosphericModel)
		{
			this.navigationData = navigationData;
			this.options = options;
			this.magneticDeclination = magneticDeclination;
			this.waypoint = waypoint;
            this.atmosphericModel = atmosphericModel;

			SetBackgroundColor(ColorUtility.FromArgb(0, 69, 139));
			
			// Each tick invalidates the view; Start and Stop run and halt it.
			updateTimer = new IndependentTimer(TimeSpan.FromSeconds(1));
			updateTimer.Tick +=new EventHandler(OnDependentItemChanged);
		}

		public event EventHandler Clicked;

		protected virtual void OnClicked(EventArgs e)
		{
			if (Clicked != null)
				Clicked(this, e);
		}
		protected override void OnTap(System.Drawing.PointF point)
		{
			OnClicked(EventArgs.Empty);
		}

		public Waypoint Waypoint
		{
			get { return waypoint; }
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			Invalidate();
		}

		public void Start()
		{
			updateTimer.Start();
		}

		public void Stop()
		{
			updateTimer.Stop();
		}

		private System.Drawing.Font CreateFont()
		{
			return FontSizing.CreateReadingFont(SdFontSize.Medium);
		}

		private GraphicsTable CreateTable()
		{
			// Distance from the current position to the waypoint, formatted later for the first
			// value cell.
			double distanceNm = GreatCircle.CalculateDistance(navigationData.Position, waypoint.Position);

            MagneticDeclinationWarning warning;
			// Variation is taken for the current time at the current position with zero altitude;
			// the warning is not used.
			float variation = magneticDeclination.CalculateDeclination(DateTime.Now, (float)navigationData.Position.LatitudeInDegrees, (float)navigationData.Position.LongitudeInDegrees, 0f, out warning);

			double headingDegrees = GreatCircle.CalculateHeading(navigationData.Position, waypoint.Position);
			// In magnetic mode, variation is subtracted from both bearings; for example, 90 true
			// with 5 of variation becomes 85.
			if (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
				headingDegrees -= variation;

			// The heading from the waypoint back to the current position gives both the return
			// bearing and the compass point shown after the distance.
			double reverseHeadingDegrees = GreatCircle.CalculateHeading(waypoint.Position, navigationData.Position);
            if (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
                reverseHeadingDegrees -= variation;

			string trackIdentifier = (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic) ? "M" : "T";
			string time = "N/A";

			// A time is given only with a known speed of at least 1, a known altitude and a known
			// track; otherwise it stays N/A.
			if (!float.IsNaN(navigationData.Speed) && (navigationData.Speed >= 1f) && !float.IsNaN(navigationData.Altitude) && !float.IsNaN(navigationData.Track))
			{
				float groundspeedFeetPerSecond = navigationData.Speed;

				float altitude = navigationData.Altitude;

				Velocity wind = this.atmosphericModel.GetWind(DateTime.UtcNow, navigationData.Position, VerticalPosition.Altitude((int)altitude));
				// An invalid wind is treated as no wind, so the airspeed and groundspeed steps
				// still produce a value.
				if (wind == Velocity.Invalid)
					wind = Velocity.Empty;

				// The airspeed is recovered from the current track, speed and wind, then the
				// groundspeed is recomputed for the rhumb-line heading to the waypoint.
				double airspeedFeetPerSecond = Velocity.FindAirspeed(wind, navigationData.Track, navigationData.Speed);
				groundspeedFeetPerSecond = (float)Velocity.FindHeadingAndGroundspeed(wind, RhumbLine.CalculateHeading(navigationData.Position, waypoint.Position), airspeedFeetPerSecond).Speed;

				// A NaN or near-zero groundspeed is raised to 0.1 so the division below stays
				// finite.
				if (float.IsNaN(groundspeedFeetPerSecond) || (groundspeedFeetPerSecond < 0.1f))
					groundspeedFeetPerSecond = 0.1f;
				double timeHours = distanceNm / groundspeedFeetPerSecond;
				if (!double.IsNaN(timeHours))
					time = FormattingOptions.Default.FormatTimeSpan(TimeSpan.FromHours(timeHours));
			}

			System.Drawing.Color foreColor = ColorUtility.White;

			// The header row is drawn at 0.9 size and the value row at 1.2 bold, both centred in
			// white.
			return new GraphicsTable
			(
				new TableRow[] {
				new TableRow(new TableCell[] {
					new TableCell("Dist") { ForeColor = foreColor, FontSizeMultiplier = 0.9f, HorizontalAlignment = TextHAlign.Center },
					new TableCell("To/From ("+trackIdentifier+")") { ForeColor = foreColor, FontSizeMultiplier = 0.9f, HorizontalAlignment = TextHAlign.Center },
					new TableCell("Time") { ForeColor = foreColor, FontSizeMultiplier = 0.9f, HorizontalAlignment = TextHAlign.Center }
				}),


				new TableRow(new TableCell[] {
					new TableCell(FormattingOptions.Default.FormatDistance(distanceNm) + " " + BearingUtilities.GetCompassPoint(reverseHeadingDegrees)) { ForeColor = foreColor, FontSizeMultiplier = 1.2f, Bold = true, HorizontalAlignment = TextHAlign.Center },
					new TableCell(FormattingOptions.Default.FormatAngle(headingDegrees) + "/" + FormattingOptions.Default.FormatAngle(reverseHeadingDegrees)) { ForeColor = foreColor, FontSizeMultiplier = 1.2f, Bold = true, HorizontalAlignment = TextHAlign.Center },
					new TableCell(time) { ForeColor = foreColor, FontSizeMultiplier = 1.2f, Bold = true, HorizontalAlignment = TextHAlign.Center }
				})
				},
				0, 0
			);
		}

		protected override void Draw(DrawingContext context)
		{
			// Without a position, only the no-data flag is drawn.
			if (navigationData.Position == EarthPosition.Unknown)
			{
				InstrumentDrawingUtilities.DrawNoDataFlag(context.Graphics, Bounds);
				return;
			}

			GraphicsTable table = CreateTable();
			using (System.Drawing.Font font = CreateFont())
			{
				// The table is measured before drawing so that its layout is known for the view's
				// width.
				table.Measure(context, font, Bounds.Width);
				table.Draw(context, font, Bounds);
			}
		}
        public override System.Drawing.SizeF Measure(int availableWidth, int availableHeight)
        {
            // Returns an empty size when there is no navigation data to build a table from.
            if (navigationData == null)
                return System.Drawing.SizeF.Empty;

            GraphicsTable table = CreateTable();
            using (System.Drawing.Font font = CreateFont())
            {
                System.Drawing.Size size;
                // The context has no canvas and serves only for text measurement; the result
                // always takes the full available width and only the table's height.
                using (DrawingContext context = new DrawingContext((Android.Graphics.Canvas)null))
                {
                    size = table.Measure(context, font, availableWidth);
                }
                return new System.Drawing.SizeF(availableWidth, size.Height);
            }
        }
	}
}
