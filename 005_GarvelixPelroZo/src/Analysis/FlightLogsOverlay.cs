/*
 * Draws one saved flight log on the map, with an optional planned route or local flight boundary
 * underneath it and an optional aircraft symbol at an inspected distance. The flown track is split
 * into parts wherever new points are 45 seconds or more apart: continuous runs are drawn as solid
 * lines, and each gap is drawn as a dotted red line with a dot at both ends. The parts are
 * simplified to about two pixels and cached until the map scale changes, but not while a touch
 * gesture is in progress. FlightLogUtilities merges two logs in start-time order, and only when
 * they have the same registration, do not overlap, are at most ten minutes apart and the later log
 * reaches 30 knots within its first ten seconds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Analysis
{
	internal class FlightLogsOverlay : MapOverlay
	{

		/// <summary>
		/// When showPlannedRoute is set, the saved route status fills either the planned trip or
		/// the local flight centre and radius. The symbol type comes from the trip's aircraft
		/// unless that aircraft is a placeholder; otherwise it keeps its default value.
		/// </summary>
		public FlightLogsOverlay(DataManager dataManager, AircraftDisplayOptions aircraftOptions, SavedFlightLog flightLog, bool showPlannedRoute)
		{
			this.dataManager = dataManager;
			this.aircraftOptions = aircraftOptions;
			this.flightLog = flightLog;
			this.Layer = 29;

			if (showPlannedRoute)
			{
				FlightLogSerialization.DeserializePlannedRouteStatus(flightLog, dataManager, out this.plannedTrip, out this.localFlightCentre, out this.localFlightRadius);
				if (plannedTrip != null && !plannedTrip.Aircraft.IsPlaceholder)
				{
					this.aircraftSymbolType = plannedTrip.Aircraft.AirframeType;
				}
			}
		}

		/// <summary>
		/// Size of the inspection aircraft symbol; it does not depend on the aircraftOptions passed
		/// to the constructor.
		/// </summary>
		public static readonly float AircraftSymbolSizeMM = 10f;

		/// <summary>
		/// Stores the log and distance that Draw reads, then recentres the map on the inspected
		/// point if that point lies outside the visible client bounds.
		/// </summary>
		public void ShowInspection(SavedFlightLog inspectionLog, double inspectionDistance)
		{
			this.inspectionLog = inspectionLog;
			this.inspectionDistance = inspectionDistance;
			Invalidate();

			int previousIndex;
			int nextIndex;
			NewFlightLogSnapshot previousSnapshot;
			NewFlightLogSnapshot nextSnapshot;
			double t;
			// If the distance cannot be resolved to snapshots, the map is not moved, and
			// DrawInspectionResult will draw nothing.
			if (inspectionLog.GetSnapshotFromDistance(inspectionDistance, out previousIndex, out nextIndex, out previousSnapshot, out nextSnapshot, out t))
			{
				PointF thing = this.Map.Projection.WorldToLocalPlatform(previousSnapshot.Position);
				// Recentring only when the point is off-screen keeps the map still while the
				// inspected point stays visible.
				if (!this.Map.Projection.GetClientBoundsInPlatformCoordinates().Contains(thing))
				{
					Map.Projection.CentrePoint = previousSnapshot.Position;
				}
			}
		}

		/// <summary>
		/// With inspectionLog null, Draw skips the inspection symbol.
		/// </summary>
		public void ClearInspection()
		{
			this.inspectionLog = null;
			this.inspectionDistance = double.NaN;
			Invalidate();
		}

		public AircraftSymbolType AircraftSymbolType { get { return this.aircraftSymbolType; } }

		/// <summary>
		/// The cache depends only on the projection scale, not on which log is passed in. Because
		/// cachedScale starts at 0 and geometries starts null, the first call always builds the
		/// parts.
		/// </summary>
		public FlightLogLateralGeometryPart[] GetGeometryParts(SavedFlightLog flightLog, PortableProjection projection)
		{
			// Keep the cached geometry while a touch gesture is in progress.
			if (Math.Abs(projection.Scale - this.cachedScale) > 0.01)
			{
				// During a gesture, cachedScale is not updated either, so the first call after the
				// gesture ends sees the scale difference and rebuilds.
				if (this.Map == null || !this.Map.TouchInProgress)
				{
					this.geometries = null;
					this.cachedScale = projection.Scale;
				}
			}

			if (this.geometries == null)
			{
				// The simplification level can be in miles, relative to this projection.
				// This lets us show highly complex log files on-screen without smashing
				// the plotter during pan and zoom operations.
				double nmSimplicityDistance = GreatCircle.CalculateDistance(projection.LocalToWorldPlatform(new PointF(0, 0)), projection.LocalToWorldPlatform(new PointF(2, 2)));
				// The loop below adds each valid position that differs from the last kept one, and
				// closes the current run whenever the time gap before the new point is 45 seconds
				// or more.
				List<FlightLogLateralGeometryPart> parts = new List<FlightLogLateralGeometryPart>();
				List<EarthPosition> currentTempGeom = new List<EarthPosition>();
				// Note that here we don't look at intra-part distances or track changes,
				// because we want to draw the whole trace, not just the bit in between tape downloads.
				// We consider the log "broken" if there's a large gap between points brand new to the file, that's it.
				for (int i = 0; i < flightLog.Snapshots.Count; i++)
				{
					// Invalid positions are skipped entirely; they neither extend a run nor split
					// it.
					if (EarthPosition.IsValid(flightLog.Snapshots[i].Position))
					{
						if (currentTempGeom.Count == 0)
						{
							currentTempGeom.Add(flightLog.Snapshots[i].Position);
						}
						else if (flightLog.Snapshots[i].Position != currentTempGeom[currentTempGeom.Count - 1])
						{
							// ElapsedTime is in milliseconds and is compared with the snapshot
							// just before this one, which may be an invalid or repeated position.
							// For example, 10000 and 60000 give 50 s, which splits the run. Here i
							// is at least 1, because a kept position must come from an earlier
							// snapshot.
							if (TimeSpan.FromMilliseconds(flightLog.Snapshots[i].ElapsedTime - flightLog.Snapshots[i - 1].ElapsedTime).TotalSeconds >= 45)
							{
								// A one-point run is not emitted as a solid part because the part
								// constructor needs at least two positions. The gap part below
								// still links that point onward.
								if (currentTempGeom.Count >= 2)
								{
									parts.Add(new FlightLogLateralGeometryPart(currentTempGeom.ToArray(), false, nmSimplicityDistance));
								}
								// The broken part bridges the last kept position and the new
								// point, so the gap stays visible as a dotted line.
								parts.Add(new FlightLogLateralGeometryPart(new[] { currentTempGeom[currentTempGeom.Count - 1], flightLog.Snapshots[i].Position }, true, nmSimplicityDistance));
								currentTempGeom.Clear();
							}
							// After a split, the new point starts the next run.
							currentTempGeom.Add(flightLog.Snapshots[i].Position);
						}
					}
				}
				// Emits the final run; a single leftover point is dropped.
				if (currentTempGeom.Count >= 2)
				{
					parts.Add(new FlightLogLateralGeometryPart(currentTempGeom.ToArray(), false, nmSimplicityDistance));
				}
				this.geometries = parts.ToArray();
			}
			return this.geometries;
		}

		/// <summary>
		/// The track is drawn before the inspection symbol, so the symbol stays on top.
		/// </summary>
		protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
		{
			DrawFlightLog(context, this.flightLog, e.Projection);

			if (this.inspectionLog != null)
			{
				DrawInspectionResult(context, e.Projection);
			}
		}

		private void DrawInspectionResult(DrawingContext context, PortableProjection projection)
		{
			int previousIndex;
			int nextIndex;
			NewFlightLogSnapshot previousSnapshot;
			NewFlightLogSnapshot nextSnapshot;
			double t;
			if (!this.inspectionLog.GetSnapshotFromDistance(this.inspectionDistance, out previousIndex, out nextIndex, out previousSnapshot, out nextSnapshot, out t))
			{
				return;
			}

			// The symbol uses fixed white fill and black outline at AircraftSymbolSizeMM.
			AircraftDisplayOptions options = new AircraftDisplayOptions()
			{
				SymbolSizeMM = AircraftSymbolSizeMM,
				FillColor = ColorUtility.White,
				OutlineColor = ColorUtility.Black
			};
			// The symbol sits at the previous snapshot's position; the interpolation factor t is
			// not used.
			PointF screenPos = projection.WorldToLocalPlatform(previousSnapshot.Position);
			float heading = previousSnapshot.TrackDegrees;
			// A NaN track means no recorded track for this snapshot.
			if (float.IsNaN(heading))
			{
				// With no recorded track, heading comes from the bearing between the snapshots
				// either side of the inspected distance in the inspection log.
				heading = (float)GreatCircle.CalculateHeading(this.inspectionLog.Snapshots[previousIndex].Position, this.inspectionLog.Snapshots[nextIndex].Position);
			}
			// Subtracting the map rotation keeps the symbol pointing along the true heading on a
			// rotated map.
			AircraftRendering.DrawPlanAircraft(context, this.aircraftSymbolType, options, screenPos, heading - projection.Rotation);
		}

		/// <summary>
		/// Draws in layers: planned route first, then every solid part, then every broken part, so
		/// the dotted gaps and their dots are never covered by the track.
		/// </summary>
		private void DrawFlightLog(DrawingContext context, SavedFlightLog flightLog, PortableProjection projection)
		{
			DrawPlannedRoute(context, flightLog, projection);

			FlightLogLateralGeometryPart[] parts = this.GetGeometryParts(flightLog, projection);
			float penSize = ScaledRendering.MM(1.0f);
			PelroZoPen pathOutline = new PelroZoPen(ColorUtility.FromArgb(100, 149, 237), penSize, ColorUtility.Black)
			{
				RoundEnds = true
			};
			var dottedWhatever = new PelroZoPen(ColorUtility.Red, penSize / 2.0f)
			{
				DashStyle = PelroZoDashStyle.Dot
			};
			// With a 1 mm pen, each end dot is 0.8 mm in radius, so 1.6 mm across.
			float dotRadius = penSize * 0.8f;
			PelroZoSolidBrush dotBrush = new PelroZoSolidBrush(ColorUtility.Red);
			PelroZoPen dotPen = new PelroZoPen(ColorUtility.Black, ScaledRendering.MM(0.2f));
			foreach (FlightLogLateralGeometryPart part in parts)
			{
				if (!part.Broken)
				{
					MapDrawingUtilities.DrawTwoDimensionalGeometry(context, null, projection, part.Geometry, null, pathOutline);
				}
			}
			// A separate second pass puts every gap above every solid part.
			foreach (FlightLogLateralGeometryPart part in parts)
			{
				if (part.Broken)
				{
					MapDrawingUtilities.DrawTwoDimensionalGeometry(context, null, projection, part.Geometry, null, dottedWhatever);
					// Dots mark the first and last point of the gap.
					PointF dotPoint = projection.WorldToLocalPlatform(part.Geometry.Points[0]);
					context.DrawEllipse(new RectangleF(dotPoint.X - dotRadius, dotPoint.Y - dotRadius, dotRadius * 2, dotRadius * 2), dotBrush, dotPen);
					dotPoint = projection.WorldToLocalPlatform(part.Geometry.Points[part.Geometry.Points.Length - 1]);
					context.DrawEllipse(new RectangleF(dotPoint.X - dotRadius, dotPoint.Y - dotRadius, dotRadius * 2, dotRadius * 2), dotBrush, dotPen);
				}
			}
		}

		/// <summary>
		/// Draws nothing when neither a trip nor a local flight centre was loaded.
		/// </summary>
		private void DrawPlannedRoute(DrawingContext context, SavedFlightLog flightLog, PortableProjection projection)
		{
			if (this.plannedTrip == null && this.localFlightCentre == EarthPosition.Unknown)
			{
				return;
			}

			float penSize = ScaledRendering.MM(1.0f);

			// When a local flight centre is known, only its boundary is drawn and the trip's legs
			// are skipped.
			if (this.localFlightCentre != EarthPosition.Unknown)
			{
				RouteDrawing.DrawLocalFlightBoundary(context, projection, this.localFlightCentre, this.localFlightRadius, penSize, true);
				return;
			}
			foreach (RhumbLineLeg leg in this.plannedTrip.SelectedJourney.AllLegs)
			{
				// Don't do any time or fuel status.
				RouteSegmentDrawing rsd = RouteDrawing.CreateRouteSegmentOnMap(leg.CreateCourse(), projection, penSize);
				// Legs that yield no segment are skipped.
				if (rsd != null)
				{
					// Alternate legs use their own drawing style.
					if (leg.IsAlternate)
					{
						RouteDrawing.DrawAlternateRoute(context, rsd, RouteSegmentDrawingFlags.None);
					}
					else
					{
						RouteDrawing.DrawRouteSegment(context, rsd, RouteSegmentDrawingFlags.None, true);
					}
				}
			}
		}


		private DataManager dataManager;
		private AircraftDisplayOptions aircraftOptions;
		private SavedFlightLog flightLog;
		private AircraftSymbolType aircraftSymbolType;

		/// <summary>
		/// Cached parts from GetGeometryParts, valid for cachedScale.
		/// </summary>
		private FlightLogLateralGeometryPart[] geometries;
		private Trip plannedTrip;
		private double localFlightRadius;
		/// <summary>
		/// Unknown means no local flight was loaded; DrawPlannedRoute tests this value.
		/// </summary>
		private EarthPosition localFlightCentre = EarthPosition.Unknown;
		private double cachedScale;

		/// <summary>
		/// This can be a different log from flightLog; its snapshots give the position and heading
		/// of the symbol.
		/// </summary>
		private SavedFlightLog inspectionLog;
		private double inspectionDistance;
	}

	/// <summary>
	/// Holds one simplified stretch of track and whether it stands for a time gap. Fewer than two
	/// positions, or any invalid position, throws ArgumentOutOfRangeException before
	/// simplification.
	/// </summary>
	internal class FlightLogLateralGeometryPart
	{
		private PolylineGeometry geometry;
		private bool broken;

		public FlightLogLateralGeometryPart(EarthPosition[] positions, bool broken, double precision)
		{
			if (positions.Length < 2)
			{
				throw new ArgumentOutOfRangeException("positions");
			}
			foreach (var pos in positions)
			{
				if (!EarthPosition.IsValid(pos))
				{
					throw new ArgumentOutOfRangeException("position not valid");
				}
			}
			this.broken = broken;
			// Simplification comes after validation, so the check always sees the raw positions.
			positions = GeometryUtilities.ReduceLineComplexity(positions, precision, false);
			this.geometry = new PolylineGeometry(positions);
		}

		public PolylineGeometry Geometry { get { return this.geometry; } }
		public bool Broken { get { return this.broken; } }
	}

	internal static class FlightLogUtilities
	{
		/// <summary>
		/// The airspace check along a flown track, at the altitudes the log recorded.
		/// </summary>
		public static PenetrationCalculationParameters CreateParameters(DataManager dataManager, FlightLog flightLog)
		{
			return new LogAnalysisParameters(flightLog, dataManager);
		}

		/// <summary>
		/// Throws InvalidOperationException when the pair fails IsSuitableMergeCandidate. The
		/// earlier-starting log is passed first, so the caller's primary/secondary roles do not
		/// change the merged order.
		/// </summary>
		public static SavedFlightLog Merge(SavedFlightLog primaryLog, SavedFlightLog secondaryLog, out TimeSpan gap)
		{
			if (primaryLog == null)
			{
				throw new ArgumentNullException("primaryLog");
			}
			if (secondaryLog == null)
			{
				throw new ArgumentNullException("secondaryLog");
			}
			if (!IsSuitableMergeCandidate(primaryLog, secondaryLog, out gap))
			{
				throw new InvalidOperationException();
			}
			SavedFlightLog firstLog;
			SavedFlightLog secondLog;
			// With equal start times, the primary log goes first.
			if (secondaryLog.LogStartTime < primaryLog.LogStartTime)
			{
				firstLog = secondaryLog;
				secondLog = primaryLog;
			}
			else
			{
				firstLog = primaryLog;
				secondLog = secondaryLog;
			}
			return SavedFlightLog.Merge(firstLog, secondLog);
		}

		/// <summary>
		/// Orders the two logs by start time and then applies each rule in turn. If a rule fails
		/// before the gap is measured, gap stays at TimeSpan.Zero.
		/// </summary>
		public static bool IsSuitableMergeCandidate(SavedFlightLog primaryLog, SavedFlightLog secondLog, out TimeSpan gap)
		{
			if (primaryLog == null)
			{
				throw new ArgumentNullException("primaryLog");
			}
			if (secondLog == null)
			{
				throw new ArgumentNullException("secondLog");
			}

			gap = TimeSpan.Zero;

			SavedFlightLog firstLog;
			SavedFlightLog secondLog2;
			if (secondLog.LogStartTime < primaryLog.LogStartTime)
			{
				firstLog = secondLog;
				secondLog2 = primaryLog;
			}
			else
			{
				firstLog = primaryLog;
				secondLog2 = secondLog;
			}

			if (secondLog2.AircraftRegistration != firstLog.AircraftRegistration)
			{
				return false;
			}

			// no overlaps please
			if (secondLog2.LogStartTime < firstLog.LogStopTime)
			{
				// Rejects a later log that starts before the earlier one stops.
				return false;
			}

			// Takes the highest speed in the later log's first ten seconds; NaN means no snapshot
			// falls in that window.
			float startSpeed = GetMaxSpeedBeforeTime(secondLog2.Snapshots, TimeSpan.FromSeconds(10));
			// if this dataset is super-slow at the start we don't merge it
			// (broken Horus setting where speed is never sent, or bench-testing with handheld).
			if (float.IsNaN(startSpeed) || startSpeed < 30)
			{
				return false;
			}

			// Don't merge logs from the next day, vague threshold but good enough.
			gap = secondLog2.LogStartTime - firstLog.LogStopTime;
			// For example, a gap of 8 minutes passes, while 11 minutes is rejected; exactly 10
			// minutes passes.
			if (gap.TotalMinutes > 10)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Stops at the first snapshot past the window, so snapshots are expected in elapsed-time
		/// order. Snapshots exactly at the limit count. A NaN first speed is replaced by the next
		/// snapshot's speed.
		/// </summary>
		private static float GetMaxSpeedBeforeTime(IList<NewFlightLogSnapshot> snapshots, TimeSpan timeSpan)
		{
			float maxSpeed = float.NaN;
			foreach (var snapshot in snapshots)
			{
				if (snapshot.ElapsedTime > timeSpan.TotalMilliseconds)
				{
					break;
				}
				if (float.IsNaN(maxSpeed))
				{
					maxSpeed = snapshot.SpeedKnots;
				}
				else if (snapshot.SpeedKnots > maxSpeed)
				{
					maxSpeed = snapshot.SpeedKnots;
				}
			}
			return maxSpeed;
		}
	}
}
