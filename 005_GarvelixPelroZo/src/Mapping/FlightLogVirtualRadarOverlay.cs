/*
 * Draws a saved flight log's altitude profile over the virtual radar and lets the user drag along
 * it to inspect single points. Each draw builds a table of cumulative leg distances. It then
 * projects the visible stretch of legs into screen points, split into continuous parts and gap
 * parts, and caches them until the scroll offset, scale or size changes. Pan gestures turn the
 * finger's X into a distance along the log and store it in InspectionDistance, whose setter
 * redraws and mirrors the inspection onto the chart overlay. Dragging near either edge pages the
 * radar sideways and suspends inspection until the finger moves back inward. With no drag active,
 * an aircraft symbol at the top marks where the last drag ended, and it is the only area where
 * this overlay claims a drag start.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	internal class FlightLogVirtualRadarOverlay : VirtualRadarOverlay
	{
		private SavedFlightLog flightLog;
		private AircraftDisplayOptions aircraftOptions;
		private FlightLogsOverlay chartFlightLogsOverlay;
		private bool interactive;
		
		/// <summary>
		/// NaN means no inspection is in progress; otherwise it holds a distance along the log, on
		/// the same scale as the leg distances.
		/// </summary>
		private double inspectionDistance = double.NaN;
		/// <summary>
		/// Distance where the last drag ended, kept so the idle aircraft symbol stays there; it is
		/// NaN before any drag, or when a drag ended with no inspection active.
		/// </summary>
		private double inspectionTriggerDistance = double.NaN;
		
		/// <summary>
		/// Entry i is the sum of legs 0 to i, which is the distance at the end of leg i.
		/// </summary>
		private double[] cumulativeDistanceLookup;
		/// <summary>
		/// Screen-space profile for the scroll offset, scale and size it was built at; null makes
		/// the next draw call ProjectLine.
		/// </summary>
		private FlightLogProfileGeometryPart[] projectedLine;
		private float cachedXOffset;
		private Rectangle infoBounds;
		private Rectangle closeBounds;
		/// <summary>
		/// True while a drag is treated as a page scroll; it blocks further paging and inspection
		/// until the finger moves back inside the edge bands.
		/// </summary>
		private bool causedScroll;
		
		public FlightLogVirtualRadarOverlay(SavedFlightLog flightLog, AircraftDisplayOptions aircraftOptions, FlightLogsOverlay chartFlightLogsOverlay, bool interactive)
		{
			this.flightLog = flightLog;
			this.aircraftOptions = aircraftOptions;
			this.chartFlightLogsOverlay = chartFlightLogsOverlay;
			this.interactive = interactive;
		}
		
		public Rectangle CloseBounds
		{
			get { return this.closeBounds; }
		}
		
		private float ScrollMargin
		{
			// Width of the edge band, 5 mm scaled to pixels, inside which a drag pages the radar
			// sideways.
			get
			{
				return ScaledRendering.MM(5f);
			}
		}
		
		public override void TouchTap(PointF point)
		{
			// Taps outside the close area only show a usage hint, since inspection happens by
			// dragging.
			if(!this.CloseBounds.Contains(point.Round()))
			{
				string message = "Drag the aircraft along the flight log to inspect it in detail.";
				UserInterfaceServices.Instance.ShowMessage(message);
			}
		}
		
		public override void TouchPanStarted(PointF startPoint)
		{
			// A pan that starts left of XOffset begins in scroll mode, so it neither pages nor
			// inspects until it is well inside both edges.
			this.causedScroll = startPoint.X < this.VirtualRadar.XOffset;
		}
		
		public override void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
		{
			if(!this.causedScroll)
			{
				// Entering the left band pages once; causedScroll then stops later moves in the
				// band from paging again.
				if(this.VirtualRadar.CanScrollLeft && currentPoint.X - this.VirtualRadar.XOffset < this.ScrollMargin)
				{
					this.causedScroll = true;
					this.VirtualRadar.ScrollPageLeft();
				}
				
				if(this.VirtualRadar.CanScrollRight && currentPoint.X - this.VirtualRadar.XOffset > this.VirtualRadar.HorizontalPixels - this.ScrollMargin)
				{
					this.causedScroll = true;
					this.VirtualRadar.ScrollPageRight();
				}
				
				if(this.causedScroll)
				{
					this.InspectionDistance = double.NaN;
					return;
				}
			}

			// Scroll mode ends only once the point is more than 1.2 margins from both edges, which
			// is wider than the band that triggers paging. With a 5 mm margin the finger must come
			// back past 6 mm, so a finger resting at the edge does not page repeatedly.
			if(this.causedScroll && currentPoint.X - this.VirtualRadar.XOffset > this.ScrollMargin * 1.2 && currentPoint.X - this.VirtualRadar.XOffset < this.VirtualRadar.HorizontalPixels - this.ScrollMargin * 1.2)
			{
				this.causedScroll = false;
			}
			else if(this.causedScroll)
			{
				return;
			}
			
			// Only the X of the world point is used, as a distance along the log; an empty result
			// counts as off the profile and ends the inspection.
			PointF value = this.VirtualRadar.LocalToWorldCore(currentPoint);
			
			if(value.IsEmpty)
			{
				this.InspectionDistance = double.NaN;
				return;
			}
			
			this.InspectionDistance = value.X;
		}
		
		public override void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
		{
			// The distance is copied before clearing so the idle symbol is redrawn where the drag
			// ended; with no inspection active the copy is NaN and the symbol goes back to the
			// center.
			this.inspectionTriggerDistance = this.InspectionDistance;
			this.InspectionDistance = double.NaN;
		}
		
		private double InspectionDistance
		{
			get { return this.inspectionDistance; }
			set
			{
				// NaN never equals NaN, so setting NaN while it is already NaN still redraws and
				// calls ClearInspection again.
				if(value == this.inspectionDistance)
				{
					return;
				}
				this.inspectionDistance = value;
				
				this.SetNeedsDisplay();
				
				if(!double.IsNaN(this.inspectionDistance))
				{
					this.chartFlightLogsOverlay.ShowInspection(this.flightLog, this.inspectionDistance);
				}
				else
				{
					this.chartFlightLogsOverlay.ClearInspection();
				}
			}
		}

		public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
			// Drag starts are claimed only on the idle aircraft symbol and taps are always
			// claimed; other gestures follow the base rules.
			if(type == MapGestureType.DragStart)
			{
				return this.infoBounds.Contains(location.Round());
			}
			
			if(type == MapGestureType.Tap)
			{
				return true;
			}
			
			return base.WouldLikeGesture(type, location, data);
		}
		
		protected internal override void OnHorizontalScaleChanged()
		{
			base.OnHorizontalScaleChanged();
			
			// Projected points are in pixels, so a change of scale or size makes them stale.
			this.projectedLine = null;
		}
		
		protected internal override void OnVerticalScaleChanged()
		{
			base.OnVerticalScaleChanged();
			
			this.projectedLine = null;
		}

		protected internal override void OnResize()
		{
			base.OnResize();
			
			this.projectedLine = null;
		}
		
		protected internal override void DrawChrome(DrawingContext context)
		{
		}
		
		protected internal override void DrawForeground(DrawingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing)
		{
			if(this.VirtualRadar.Results == null)
			{
				return;
			}
			
			// Rebuilt before projection because ProjectLine and
			// FindIndexWithCumulativeDistanceBefore read the table.
			this.EnsureCumulativeDistanceLookup();
			
			// Scrolling moves the visible distance range, so a changed XOffset discards the cached
			// projection.
			if(this.VirtualRadar.XOffset != this.cachedXOffset)
			{
				this.projectedLine = null;
				this.cachedXOffset = this.VirtualRadar.XOffset;
			}
			
			if(this.projectedLine == null)
			{
				// The visible distance range comes from the clip rectangle's left and right edges;
				// only X is used, so the Y of 0 has no effect.
				double startDistance = this.VirtualRadar.LocalToWorldCore(new PointF(clippingRectangle.X, 0)).X;
				double finishDistance = this.VirtualRadar.LocalToWorldCore(new PointF(clippingRectangle.Right, 0)).X;
			
				this.projectedLine = this.ProjectLine(context, startDistance, finishDistance);
			}
			
			float penSize = ScaledRendering.MM(1f);
			SkyDemonPen fillPen = new SkyDemonPen(ColorUtility.FromArgb(100, 149, 237), penSize, ColorUtility.Black);
			float brokenSize = penSize * 0.8f;
			SkyDemonSolidBrush fillBrush = new SkyDemonSolidBrush(ColorUtility.Red);
			SkyDemonPen fillBrushPen = new SkyDemonPen(ColorUtility.Black, ScaledRendering.MM(0.2f));
			
			// Continuous parts are drawn first and gap parts second, so the red end markers sit on
			// top of the line.
			foreach(FlightLogProfileGeometryPart part in this.projectedLine)
			{
				if(part.Broken)
				{
					continue;
				}
				
				context.DrawLines(fillPen, part.Points);
			}
			
			foreach(FlightLogProfileGeometryPart part in this.projectedLine)
			{
				if(!part.Broken)
				{
					continue;
				}
				
				// Every part ProjectLine emits has at least two points, so the first and last
				// points are the two ends of the gap.
				PointF point = part.Points[0];
				context.DrawEllipse(new RectangleF(point.X - brokenSize, point.Y - brokenSize, brokenSize * 2, brokenSize * 2), fillBrush, fillBrushPen);
				
				point = part.Points[part.Points.Length - 1];
				context.DrawEllipse(new RectangleF(point.X - brokenSize, point.Y - brokenSize, brokenSize * 2, brokenSize * 2), fillBrush, fillBrushPen);
			}

			if(this.interactive)
			{
				if(!double.IsNaN(this.InspectionDistance))
				{
					this.DrawInspectionResult(context, clippingRectangle);
					// Emptying infoBounds stops a new drag start from being claimed while the
					// inspection label is shown.
					this.infoBounds = Rectangle.Empty;
				}
				else
				{
					int symbolSizePixels = (int)ScaledRendering.MM(FlightLogsOverlay.AircraftSymbolSizeMM);
					
					AircraftDisplayOptions aircraftOptions = new AircraftDisplayOptions()
					{
						SymbolSizeMM = FlightLogsOverlay.AircraftSymbolSizeMM,
						FillColor = ColorUtility.White,
	                    OutlineColor = ColorUtility.Black
					};
					
					Point center;
					
					// With no earlier drag the symbol is centered horizontally; otherwise it sits
					// at the X where the last drag ended. In both cases it is one symbol size
					// below the clip top.
					if(double.IsNaN(this.inspectionTriggerDistance))
					{
						center = new PointF(clippingRectangle.X + clippingRectangle.Width / 2, clippingRectangle.Y + symbolSizePixels).Round();
					}
					else
					{
						PointF triggerPoint = this.VirtualRadar.WorldToLocalCore(this.inspectionTriggerDistance, 0);
						center = new PointF(triggerPoint.X, clippingRectangle.Y + symbolSizePixels).Round();
					}
					
					// Clamping keeps the whole symbol inside the clip: with clip X 0, Right 400
					// and a 20 px symbol, an X of 5 becomes 20 and an X of 395 becomes 380.
					center.X = (int)Math.Max(center.X, (int)clippingRectangle.X + symbolSizePixels);
					center.X = (int)Math.Min(center.X, (int)clippingRectangle.Right - symbolSizePixels);
					
					AircraftRendering.DrawProfileAircraft(context, this.chartFlightLogsOverlay.AircraftSymbolType, aircraftOptions, center, 90);
					
					this.infoBounds = new Rectangle(center.X - symbolSizePixels, center.Y - symbolSizePixels, symbolSizePixels * 2, symbolSizePixels * 2);
				}
			}
		}
		
		/// <summary>
		/// Builds running sums of leg distances, so legs of 2, 3 and 5 give 2, 5 and 10; the array
		/// is reallocated on every call.
		/// </summary>
		private void EnsureCumulativeDistanceLookup()
		{
			PenetrationCalculationParameters parameters = this.VirtualRadar.Results.Parameters;
			
			this.cumulativeDistanceLookup = new double[parameters.Legs.Length];
			
			double value = 0;
			
			for(int i = 0; i < parameters.Legs.Length; i++)
			{
				value += parameters.Legs[i].Distance;
				this.cumulativeDistanceLookup[i] = value;
			}
		}
		
		/// <summary>
		/// Coarse search that samples every 100th entry and returns the last sampled index whose
		/// cumulative distance is below the target, or 0. With 350 legs and a target between
		/// entries 200 and 300 it returns 200, and ProjectLine then walks forward one leg at a
		/// time.
		/// </summary>
		private int FindIndexWithCumulativeDistanceBefore(double distance)
		{
			PenetrationCalculationParameters parameters = this.VirtualRadar.Results.Parameters;
			
			int result = 0;

			for(int i = 0; i < parameters.Legs.Length; i += 100)
			{
				if(this.cumulativeDistanceLookup[i] < distance)
				{
					result = i;
				}
				else
				{
					break;
				}
			}
			
			return result;
		}

		/// <summary>
		/// Rejects NaN and readings outside the open range -10000 to 100000; the caller then keeps
		/// the previous good altitude.
		/// </summary>
		private static bool IsGoodAltitude(float altitude)
		{
			return !float.IsNaN(altitude) && altitude > -10000 && altitude < 100000;
		}
		
		/// <summary>
		/// Turns the legs overlapping the visible distance range into screen points, one per leg
		/// start, grouped into parts that share the same gap state.
		/// </summary>
		private FlightLogProfileGeometryPart[] ProjectLine(DrawingContext context, double startDistance, double finishDistance)
		{
			PenetrationCalculationParameters parameters = this.VirtualRadar.Results.Parameters;
			
			int startLeg = 0;
			int finishLeg = parameters.Legs.Length - 1;

			int testI = this.FindIndexWithCumulativeDistanceBefore(startDistance);
			
			// Start of leg testI, since each lookup entry holds the distance at a leg's end.
			double atLegStart = this.cumulativeDistanceLookup[testI] - parameters.Legs[testI].Distance;
			
			// Here atLegStart becomes each leg's end. When a leg ends before startDistance,
			// startDistance is moved back to that leg's start and later legs compare against the
			// moved value. The first leg ending past finishDistance sets finishLeg one leg
			// further, clamped to the last leg, and stops the scan.
			for(int i = testI; i < parameters.Legs.Length; i++)
			{
				atLegStart += parameters.Legs[i].Distance;
				
				if(atLegStart < startDistance)
				{
					startLeg = i;
					startDistance = atLegStart - parameters.Legs[i].Distance;
				}
				else if(atLegStart > finishDistance)
				{
					finishLeg = Math.Min(i + 1, parameters.Legs.Length - 1);
					break;
				}
			}
			
			List<FlightLogProfileGeometryPart> results = new List<FlightLogProfileGeometryPart>();
			List<PointF> pending = new List<PointF>();
			
			// Start with the bits from the (generally partially occluded) route leg
			atLegStart = this.cumulativeDistanceLookup[startLeg] - parameters.Legs[startLeg].Distance;
			
			bool pendingBroke = false;
			// Altitude used for projection; NaN or out-of-range samples keep the last good value,
			// which is 0 before any good sample.
			float lastAlt = 0;
			
			for(int routeLeg = startLeg; routeLeg <= finishLeg; routeLeg++)
			{
				float altitude = (float)this.flightLog.GetAltitudeSnapshot(atLegStart);
				if(IsGoodAltitude(altitude))
				{
					lastAlt = altitude;
				}

				if(routeLeg == startLeg)
				{
					// Project into local coordinates
					pending.Add(this.VirtualRadar.WorldToLocalCore(atLegStart, lastAlt));
					// The first point's gap state depends only on whether its altitude is missing,
					// because no snapshot pair is looked up for it.
					pendingBroke = float.IsNaN(altitude);
				}
				else
				{
					int startSnapshotIndex;
					int endSnapshotIndex;
					NewFlightLogSnapshot startSnapshot;
					NewFlightLogSnapshot endSnapshot;
					double interpolation;
					this.flightLog.GetSnapshotFromDistance(atLegStart + 0.001, out startSnapshotIndex, out endSnapshotIndex, out startSnapshot, out endSnapshot, out interpolation);
					TimeSpan timeBetween = TimeSpan.FromMilliseconds(endSnapshot.ElapsedTime - startSnapshot.ElapsedTime);
					// A leg start counts as a gap when its bracketing snapshots are 45 s or more
					// apart, or when its altitude is missing.
					bool isBroken = timeBetween.TotalSeconds >= 45 || float.IsNaN(altitude);
					// On a change of gap state, the current point closes the pending part with the
					// old state and, after the clear, opens the next part. Adjacent parts
					// therefore share that point and the drawn profile has no hole.
					if(isBroken != pendingBroke)
					{
						// Project into local coordinates
						pending.Add(this.VirtualRadar.WorldToLocalCore(atLegStart, lastAlt));
						results.Add(new FlightLogProfileGeometryPart(pending.ToArray(), pendingBroke));
						pending.Clear();
					}
					
					// Project into local coordinates
					pending.Add(this.VirtualRadar.WorldToLocalCore(atLegStart, lastAlt));
					pendingBroke = isBroken;
				}
				
				atLegStart += parameters.Legs[routeLeg].Distance;
			}
			
			// A trailing part with a single point cannot be drawn as a line, so it is dropped.
			if(pending.Count >= 2)
			{
				results.Add(new FlightLogProfileGeometryPart(pending.ToArray(), pendingBroke));
			}
			
			return results.ToArray();
		}
		
		/// <summary>
		/// Builds two lines: the elapsed time, then altitude and speed joined by the culture's list
		/// separator with a trailing space, so "," becomes ", ".
		/// </summary>
		public static string GetInspectionText(SavedFlightLog log, NewFlightLogSnapshot snapshot)
		{
			string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
			if(!separator.EndsWith(" "))
			{
				separator += " ";
			}
			
			string result = FormatTimeSpan(TimeSpan.FromMilliseconds(snapshot.ElapsedTime)) + Environment.NewLine;
			result += FormattingOptions.Default.FormatVerticalDistance(snapshot.Altitude) + separator;
			
			result += FormattingOptions.Default.FormatSpeed(snapshot.SpeedKnots);
			
			return result;
		}
		
		private void DrawInspectionResult(DrawingContext context, RectangleF clippingRectangle)
		{
			int startSnapshot;
			int finishSnapshot;
			NewFlightLogSnapshot snapshotA;
			NewFlightLogSnapshot snapshotB;
			double interpolationAmount;
			
			// Returns without drawing when no snapshot pair covers the distance or when either
			// snapshot lacks an altitude.
			if(!this.flightLog.GetSnapshotFromDistance(this.InspectionDistance, out startSnapshot, out finishSnapshot, out snapshotA, out snapshotB, out interpolationAmount))
			{
				return;
			}
			
			if(float.IsNaN(snapshotA.Altitude) || float.IsNaN(snapshotB.Altitude))
			{
				return;
			}
			
			// Text and symbol use snapshotA without interpolation, so the aircraft snaps to the
			// earlier snapshot's distance and altitude rather than the finger's exact X.
			string text = GetInspectionText(this.flightLog, snapshotA);
			
			int symbolSizePixels = (int)ScaledRendering.MM(FlightLogsOverlay.AircraftSymbolSizeMM);
			
			AircraftDisplayOptions aircraftOptions = new AircraftDisplayOptions()
			{
				SymbolSizeMM = FlightLogsOverlay.AircraftSymbolSizeMM,
				FillColor = ColorUtility.White,
	            OutlineColor = ColorUtility.Black
			};
			
			Point center = this.VirtualRadar.WorldToLocalCore(this.flightLog.GetCulumativeDistanceFromSnapshotIndex(startSnapshot), snapshotA.Altitude).Round();

			AircraftRendering.DrawProfileAircraft(context, this.chartFlightLogsOverlay.AircraftSymbolType, aircraftOptions, center, 90);
			
			using(Font font = FontSizing.CreateReadingFont(SdFontSize.Small))
			{
				Size textSize = context.MeasureText(text, font);
				textSize.Width += UIElementSize.StandardPadding * 2;
				textSize.Height += UIElementSize.StandardPadding * 2;
				
				// The label sits left of the symbol with a gap of 1.3 symbol sizes and its bottom
				// at the symbol center, then is clamped vertically to the radar height.
				Rectangle dstRect = new Rectangle(center.X - (int)(symbolSizePixels * 1.3) - textSize.Width, center.Y - textSize.Height, textSize.Width, textSize.Height);
				dstRect.Y = (int)Math.Max(dstRect.Y, 0);
				dstRect.Y = Math.Min(dstRect.Y, (int)this.VirtualRadar.VerticalPixels - dstRect.Height);
				
				// When the label would cross the clip's left edge it flips to the right of the
				// symbol: a center X of 50, a 20 px symbol and a label width of 100 give X -76, so
				// X becomes 70.
				if(dstRect.X < clippingRectangle.X)
				{
					dstRect.X = center.X + symbolSizePixels;
				}

				using(var path = ((RectangleF)dstRect).CreateRoundedRectangle(UIElementSize.StandardPadding))
				{
					context.DrawPath(path, new SkyDemonSolidBrush(SkyDemonColorTable.NotamItemEBackgroundColor1),  new SkyDemonPen(ColorUtility.FromArgb(76, 76, 76)));
				}
				
				context.DrawText(text, font, dstRect, TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.Black, ColorUtility.White);
			}
		}

		/// <summary>
		/// Hours are whole total hours, so 26 hours shows "26 hr …" and 90 minutes shows "1 hr 30
		/// min 0 sec"; under an hour the hour part is dropped, as in "12 min 7 sec".
		/// </summary>
		private static string FormatTimeSpan(TimeSpan elapsed)
		{
			if(elapsed.TotalHours >= 1)
			{
				return ((int)elapsed.TotalHours).ToString() + " hr " + elapsed.Minutes.ToString("n0") + " min " + elapsed.Seconds.ToString("n0") + " sec";
			}
			else
			{
				return elapsed.Minutes.ToString("n0") + " min " + elapsed.Seconds.ToString("n0") + " sec";
			}
		}
	}
}
