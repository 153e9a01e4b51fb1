/*
 * Draws shading and an altitude band over the inspection radar's three-leg route. The background
 * fades red across the lead-in leg and green across the lead-out leg. The foreground draws the
 * middle leg as a band at the current altitude. Nothing is drawn until results exist. The overlay
 * redraws on journey changes and altitude-monitor changes, and Dispose removes those same
 * handlers.
 */
using System;
using System.Drawing;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Mapping
{
	internal class InspectionVirtualRadarOverlay : VirtualRadarOverlay
	{
		private Trip trip;
		private NavigationData navigationData;

		public InspectionVirtualRadarOverlay(Trip trip,
			NavigationData navigationData)
		{
			this.trip = trip;
			this.navigationData = navigationData;

			trip.SelectedJourneyChanged += this.OnDependentItemChanged;
			// Dispose also unsubscribes through GetAltitudeMonitor(50f), so the two arguments must
			// stay equal.
			navigationData.GetAltitudeMonitor(50f).ValueChanged += this.OnDependentItemChanged;
		}

		public override void Dispose()
		{
			this.trip.SelectedJourneyChanged -= this.OnDependentItemChanged;
			this.navigationData.GetAltitudeMonitor(50f).ValueChanged -= this.OnDependentItemChanged;

			base.Dispose();
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			this.SetNeedsDisplay();
		}

		protected internal override void DrawBackground(DrawingContext context, RectangleF clippingRectangle)
		{
			if (this.VirtualRadar.Results == null)
				return;

			PointF point1 = this.VirtualRadar.WorldToLocalCore(0, 0);
			PointF point2 = this.VirtualRadar.WorldToLocalCore(this.VirtualRadar.Results.Parameters.Routes[0].Distance, 0);

			// Covers the full clip height from the route start to the end of Routes[0], going from
			// opaque red to transparent.
			RectangleF rectangle = new RectangleF(point1.X, clippingRectangle.Y, point2.X - point1.X, clippingRectangle.Height);

			context.DrawHorizontalGradient(rectangle,
				new System.Drawing.Color[2] { ColorUtility.Red, ColorUtility.FromArgb(0, ColorUtility.Red) },
				new float[2] { 0, 1 });

			// The second gradient runs from the end of the middle leg to TotalDistance, from
			// transparent to opaque green.
			point1 = this.VirtualRadar.WorldToLocalCore(this.VirtualRadar.Results.Parameters.Routes[0].Distance + this.VirtualRadar.Results.Parameters.Routes[1].Distance, 0);
			point2 = this.VirtualRadar.WorldToLocalCore(this.VirtualRadar.Results.Parameters.TotalDistance, 0);

			rectangle = new RectangleF(point1.X, clippingRectangle.Y, point2.X - point1.X, clippingRectangle.Height);

			context.DrawHorizontalGradient(rectangle,
					new System.Drawing.Color[2] { ColorUtility.FromArgb(0, ColorUtility.Green), ColorUtility.Green },
					new float[2] { 0, 1 });
		}

		protected internal override void DrawForeground(DrawingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing)
		{
			if (this.VirtualRadar.Results == null)
				return;

			// draw inspection whizzle

			float altitude;
			// Uses the same fallback as the radar constructor: live altitude first, otherwise the
			// journey level at distance 0.
			if (!float.IsNaN(this.navigationData.Altitude))
				altitude = this.navigationData.Altitude;
			else
			{
				VerticalPosition level = this.trip.SelectedJourney.Level;
				altitude = level.GetAltitude(0);
			}

			// The band is 150 ft thick in pixels, but at least 1 mm. For example, at 10 feet per
			// pixel it is 150/10 = 15 px.
			float size = Math.Max(150 / this.VirtualRadar.FeetPerPixel, ScaledRendering.MM(1));

			double distance1 = this.VirtualRadar.Results.Parameters.Routes[0].Distance;
			double distance2 = distance1 + this.VirtualRadar.Results.Parameters.Routes[1].Distance;

			PointF point1 = this.VirtualRadar.WorldToLocalCore(distance1, altitude);
			PointF point2 = this.VirtualRadar.WorldToLocalCore(distance2, altitude);

			// Offsets each end point by half the size at angles 0 and 180, giving a closed
			// quadrilateral from point1 to point2 and back.
			PointF[] points = new PointF[4]
			{
				RoundPoint(PolygonUtilities.GetCirclePoint(point1, size / 2, 0)),
				RoundPoint(PolygonUtilities.GetCirclePoint(point2, size / 2, 0)),
				RoundPoint(PolygonUtilities.GetCirclePoint(point2, size / 2, 180)),
				RoundPoint(PolygonUtilities.GetCirclePoint(point1, size / 2, 180))
			};

			RouteInteractionOverlay.DrawRoute(context, points, false, false, false, true, false);
		}

		private PointF RoundPoint(PointF point)
		{
			// Snaps Y to a pixel centre. For example, 10.3 gives Convert.ToInt32(9.8) = 10, then
			// adds 0.5 to give 10.5.
			point.Y = Convert.ToInt32(point.Y - 0.5) + 0.5f;
			return point;
		}
	}
}
