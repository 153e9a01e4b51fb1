/*
 * Draws headwind and tailwind arrows on the vertical radar view, spread over a grid of route
 * distances and altitudes. For each grid point it takes the wind for the current inspection time,
 * works out the part of that wind along the leg's track, and draws an arrow whose length and
 * direction follow that value. Each arrow's rectangle and tooltip text are stored, so HitTest can
 * report what lies under a point. The layer listens for time updates while it is attached to the
 * radar and invalidates itself when they arrive.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using PlannedRouteParameters = Garvelix.PelroZo.Planning.PlannedRouteParameters;

namespace Garvelix.PelroZo.Mapping
{
	internal class VirtualRadarWindUnderlay : VirtualRadarLayer
	{
		private AtmosphericModelManager atmosphericModel;
		private WeatherWarningOptions weatherOptions;
		private List<KeyValuePair<RectangleF, object>> inspectionObjects;

		public VirtualRadarWindUnderlay(AtmosphericModelManager atmosphericModel, WeatherWarningOptions weatherOptions)
		{
			this.atmosphericModel = atmosphericModel;
			this.weatherOptions = weatherOptions;
			this.inspectionObjects = new List<KeyValuePair<RectangleF, object>>();
			DrawingOrder = 19;
		}

		protected internal override void Draw(VirtualRadarRenderingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing)
		{
			// The list is rebuilt on every draw, so hit tests only match the arrows drawn last.
			// When wind is hidden the list stays empty.
			inspectionObjects.Clear();

			if (weatherOptions.ShowWind)
			{
				DrawWindsAloft(context.Context, clippingRectangle);
			}
		}

		private void DrawWindsAloft(DrawingContext context, RectangleF clippingRectangle)
		{
			int minimumTrackSpacing = (int)(ScaledRendering.DotsPerInch * 0.2);
			// The altitude rows run from the view's bottom, rounded up to the next thousand feet
			// and never below 1000, up to its top, rounded down. The interval grows in 1000 ft
			// steps until rows are at least 0.2 inch apart.
			int lowerAlt = (int)Math.Ceiling(VirtualRadar.LocalToWorldCore(new PointF(0, VirtualRadar.VerticalPixels)).Y / 1000) * 1000;
			lowerAlt = Math.Max(lowerAlt, 1000);
			int upperAlt = (int)Math.Floor(VirtualRadar.LocalToWorldCore(new PointF()).Y / 1000) * 1000;
			int altInterval = 1000;
			while (VirtualRadar.WorldToLocalCore(0, lowerAlt).Y - VirtualRadar.WorldToLocalCore(0, lowerAlt + altInterval).Y < minimumTrackSpacing)
			{
				altInterval += 1000;
			}

			PlannedRouteParameters parameters = (PlannedRouteParameters)VirtualRadar.Results.Parameters;
			int pixelsBetweenSamples = (int)(ScaledRendering.DotsPerInch * 1.5);

			double startDistance = parameters.StartBufferDistance;
			double endDistance = parameters.TotalDistance;

			double stepDistance = FormattingOptions.Default.ConvertDistance(5);
			// The ends are trimmed to the clip area, and the step is then widened until samples
			// are at least 1.5 inches apart.
			while (VirtualRadar.WorldToLocalCore(startDistance, 0).X < clippingRectangle.X)
			{
				startDistance += stepDistance;
			}

			while (VirtualRadar.WorldToLocalCore(endDistance, 0).X > clippingRectangle.Right)
			{
				endDistance -= stepDistance;
			}

			while (VirtualRadar.WorldToLocalCore(startDistance + stepDistance, 0).X - VirtualRadar.WorldToLocalCore(startDistance, 0).X < pixelsBetweenSamples)
			{
				stepDistance += FormattingOptions.Default.ConvertDistance(5);
			}

			// Snaps the first column back onto a multiple of the step counted from
			// StartBufferDistance, so columns stay put when the clip area moves. For example, with
			// a buffer of 0, a start of 35 and a step of 20, the remainder is 15 and the start
			// becomes 20.
			double remainder = (startDistance - parameters.StartBufferDistance) % stepDistance;
			if (remainder != 0)
			{
				startDistance -= remainder;
			}

			for (double distance = startDistance; distance <= endDistance; distance += stepDistance)
			{
				EarthPosition position = VirtualRadar.Results.Parameters.GetPosition(distance);
				CourseBase leg = VirtualRadar.Results.Parameters.GetLegFromDistance(distance, out double legDistance);

				if (position != EarthPosition.Unknown && leg != null)
				{
					for (int altitude = lowerAlt; altitude <= upperAlt; altitude += altInterval)
					{
						DateTime time = atmosphericModel.TimeService.EffectiveInspectionTime;
						Velocity windVelocity = atmosphericModel.GetWind(time, position, VerticalPosition.Altitude(altitude));
						if (windVelocity != Velocity.Invalid)
						{
							double windDirection = BearingUtilities.GetDifference(leg.Track, windVelocity.Direction);
							// This is the signed wind component along the track, positive for a
							// tailwind. For instance, a difference of 0 becomes 180 degrees, cos
							// is -1, and the full wind speed counts as a headwind.
							double windGutstSpeed = Math.Cos(BearingUtilities.Normalize(windDirection + 180) * (Math.PI / 180)) * windVelocity.Speed;
							// Half a millimetre per unit of speed. The sign is kept, so the arrow
							// below points forward for a tailwind and backward for a headwind.
							int windGutstPixels = (int)ScaledRendering.MM((float)windGutstSpeed * 0.5f);

							// Arrows shorter than 2 mm are neither drawn nor made hit-testable.
							if (Math.Abs(windGutstPixels) >= ScaledRendering.MM(2))
							{
								PointF centre = VirtualRadar.WorldToLocalCore(distance, altitude);
								float lineWidth = (Math.Abs(windGutstPixels) * 0.3f);
								float arrowWidth = Math.Min(lineWidth * 0.5f, ScaledRendering.MM(1.5f));

								context.DrawArrow(ChartRenderer.Current.VirtualRadarStyle.WindColor, new PointF(centre.X - windGutstPixels / 2, centre.Y), new PointF(centre.X + windGutstPixels / 2, centre.Y), Math.Abs(windGutstPixels) * 0.05f, arrowWidth, lineWidth);

								String tooltip = FormattingOptions.Default.FormatSpeed(Math.Abs(windGutstSpeed)) + " " + (windGutstSpeed > 0 ? "Tailwind" : "Headwind");

								windGutstPixels = (int)Math.Abs(windGutstPixels);
								// The hit rectangle is centred on the sample point, uses the
								// arrow's absolute length, and is twice the arrowhead width tall.
								RectangleF inspectionRectangle = new RectangleF(centre.X - windGutstPixels / 2, centre.Y - arrowWidth, windGutstPixels, arrowWidth * 2);
								inspectionObjects.Add(new KeyValuePair<RectangleF, object>(inspectionRectangle, tooltip));
							}
						}
					}
				}
			}
		}

		protected override void OnAddedToVirtualRadar()
		{
			// Wind is read at the effective inspection time, so a time change must redraw the
			// layer. The handler is removed in OnRemovedFromVirtualRadar.
			this.atmosphericModel.TimeService.TimeUpdated += OnDependentItemChanged;
		}

		protected override void OnRemovedFromVirtualRadar()
		{
			this.atmosphericModel.TimeService.TimeUpdated -= OnDependentItemChanged;
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			Invalidate();
		}

		public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
		{
			List<object> hits = new List<object>();

			foreach (KeyValuePair<RectangleF, object> obj in inspectionObjects)
			{
				// Returns the tooltip of each stored arrow whose rectangle contains the point.
				// When asked, each rectangle is first enlarged to the minimum hit-test size.
				RectangleF rectangle = enlargeRectangles ? ScaledRendering.EnsureHitTestSize(obj.Key) : obj.Key;
				if (rectangle.Contains(point))
				{
					hits.Add(obj.Value);
				}
			}

			return hits;
		}
	}
}
