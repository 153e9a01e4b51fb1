/*
 * Shows a vertical terrain and airspace profile along a ruler line between two map points. The
 * constructor fixes one altitude: the live navigation altitude, or the selected journey's level at
 * distance 0 when that is NaN. It then adds the overlays and layers and fades in a white flash.
 * The first draw with no results starts a background penetration calculation over three rhumb-line
 * legs: a lead-in buffer, the measured line, and a lead-out buffer. The drawing code finds the
 * measured segment by leg index 0, 1 and 2, so the legs must stay in that order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using PlannedRouteParameters = Garvelix.PelroZo.Planning.PlannedRouteParameters;
using System.Threading.Tasks;
using Android.Views.Animations;

namespace Garvelix.PelroZo.Mapping
{
	internal class MapRulerVirtualRadar : VirtualRadarBase
	{
		/// <summary>
		/// Calculation input that holds one fixed altitude and takes airspace and spot entities
		/// from the data manager.
		/// </summary>
		private sealed class InspectionPenetrationCalculationParameters : PenetrationCalculationParameters
		{
			private DataManager dataManager;
			private float altitude;

			public InspectionPenetrationCalculationParameters(CourseBase[] routes, DataManager dataManager, float altitude)
			{
				this.dataManager = dataManager;
				this.altitude = altitude;
				Legs = routes;
			}

			/// <summary>
			/// The distance is ignored, so every leg, buffers included, is checked at the same
			/// altitude.
			/// </summary>
			public override float GetAltitude(double distance)
			{
				return this.altitude;
			}

			public override System.Collections.Generic.IEnumerable<AirspaceEntity> InputAirspace
			{
				get { return this.dataManager.AirspaceManager; }
			}

			public override System.Collections.Generic.IEnumerable<SpotEntity> InputSpotEntities
			{
				get { return GetAllSpotEntities(dataManager); }
			}

			/// <summary>
			/// Returning false turns off terrain elevation expansion for this calculation.
			/// </summary>
			public override bool ExpandTerrainElevations
			{
				get { return false; }
			}
		}

		/// <summary>
		/// Shared by all instances and set once in the static constructor, with horizontal terrain
		/// clearance set to zero.
		/// </summary>
		private static WarningThresholdOptions thresholdOptions;

		private EarthPosition position1;
		private EarthPosition position2;
		private float altitude;
		private DataManager dataManager;
		/// <summary>
		/// Set in Dispose and read after the background calculation finishes, so a late result is
		/// not assigned to a disposed view.
		/// </summary>
		private volatile bool disposed;
		/// <summary>
		/// Set on the first DrawNoResults and never cleared, so the calculation starts once per
		/// instance even if it returns null.
		/// </summary>
		private volatile bool runCalculation;
		private Android.Views.View flashView;

		static MapRulerVirtualRadar()
		{
			thresholdOptions = new WarningThresholdOptions(true);
			thresholdOptions.HorizontalTerrainClearance = 0.0;
		}

		public MapRulerVirtualRadar(ApplicationEnvironment environment, PlanningScreen mainScreen, EarthPosition position1, EarthPosition position2) 
			: base(environment.DataManager, environment.Options.MappingOptions)
		{
			this.position1 = position1;
			this.position2 = position2;
			this.dataManager = environment.DataManager;
			// NaN means no live altitude is available, so the planned cruise level at distance 0
			// is used.
			if (!float.IsNaN(environment.InFlightServices.NavigationData.Altitude))
			{
				altitude = environment.InFlightServices.NavigationData.Altitude;
			}
			else
			{
				altitude = environment.Trip.SelectedJourney.Level.GetAltitude(0);
			}

			AddOverlay(new InspectionVROverlay(environment));
			AddOverlay(new VirtualRadarMapRulerOverlay(environment.Trip, environment.InFlightServices.NavigationData));

			AddLayer(new VirtualRadarCloudOverlay(environment.AtmosphericModelManager.TimeService, environment.CompositeTileManager, environment.Options.WeatherWarningOptions));
			AddLayer(new VirtualRadarAirspaceLayer(environment.DataManager, environment.Options.MappingOptions, environment.Options.NotamMappingOptions));
			AddLayer(new VirtualRadarSpotEntityLayer(environment.DataManager, environment.Options.MappingOptions, thresholdOptions));
			AddLayer(new VirtualRadarInspectionGradientLayer());
			
			// Full-size white view that fades from opaque to transparent over 750 ms; FillAfter
			// keeps it transparent once the animation ends.
			flashView = new Android.Views.View(this.Context);
			flashView.SetBackgroundColor(Android.Graphics.Color.White);
			this.AddView(flashView);
			AlphaAnimation animation = new AlphaAnimation(1.0f, 0.0f);
			animation.Duration = 750;
			animation.FillAfter = true;
			flashView.StartAnimation(animation);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				disposed = true;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Starts a resize from the parent's planning height in millimetres; the cast throws if the
		/// parent is another layout type.
		/// </summary>
		protected override float StartUserResize()
		{
			return ((SkyDemonTopLevelLayout)Parent).DesiredPlanningVirtualRadarHeightMM;
		}

		/// <summary>
		/// The new height goes to the navigation or planning setting, depending on the parent's
		/// current mode.
		/// </summary>
		protected override void SetNewUserSize(float value)
		{
			SkyDemonTopLevelLayout layout = (SkyDemonTopLevelLayout)Parent;
			if (layout.NavigationMode)
			{
				layout.DesiredNavigationVirtualRadarHeightMM = value;
			}
			else
			{
				layout.DesiredPlanningVirtualRadarHeightMM = value;
			}
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			base.OnLayout(changed, left, top, right, bottom);

			Rectangle viewBounds = new Rectangle(0, 0, right - left, bottom - top);
			// Keeps the flash view covering the whole radar area on every layout pass.
			flashView.Layout(viewBounds);
		}

		/// <summary>
		/// Markers sit at the start and end of the measured leg, measured from the profile origin;
		/// with a 5 NM lead-in and a 20 NM ruler they fall at 5 and 25.
		/// </summary>
		protected override void DrawTurningpointsCore(DrawingContext context, Font detailFont, System.Drawing.RectangleF screenRectangle)
		{
			DrawTurningpoint(context, detailFont, screenRectangle, Results.Parameters.Legs[1].Start, Results.Parameters.Legs[0].Distance);
			DrawTurningpoint(context, detailFont, screenRectangle, Results.Parameters.Legs[1].Finish, Results.Parameters.Legs[0].Distance + Results.Parameters.Legs[1].Distance);
		}

		/// <summary>
		/// Drawing with no results is what starts the calculation, so it runs lazily on the first
		/// paint.
		/// </summary>
		protected override void DrawNoResults(DrawingContext context)
		{
			if (!runCalculation)
			{
				runCalculation = true;
				RunCalculation();
			}
		}

		private async void RunCalculation()
		{
			// Distance and initial heading from position1 to position2 set the buffer size and the
			// direction in which both ends are extended.
			double distance = GreatCircle.CalculateDistance(position1, position2);
			double heading = GreatCircle.CalculateHeading(position1, position2);
			double bufferDistance = PlannedRouteParameters.GetBufferDistance(distance); // This causes position overshoot past the route start / end
			// Heading minus 180 goes backwards from position1, so the lead-in leg ends exactly at
			// the first ruler point.
			EarthPosition start = GreatCircle.CalculatePosition(position1, heading - 180, bufferDistance);
			EarthPosition end = GreatCircle.CalculatePosition(position2, heading, bufferDistance);
			// The order is lead-in, ruler, lead-out, which the turning-point, gradient and ruler
			// drawing code reach by index.
			CourseBase[] courses = new RhumbLine[]
			{
					new RhumbLine(start, this.position1),
					new RhumbLine(this.position1, this.position2),
					new RhumbLine(this.position2, end)
			};			
			InspectionPenetrationCalculationParameters parameters = new InspectionPenetrationCalculationParameters(courses, dataManager, altitude);
			PenetrationCalculation calculation = new PenetrationCalculation(parameters, dataManager.TerrainElevation, thresholdOptions);

			// The calculation runs on the thread pool and cannot be cancelled; only the result
			// assignment is guarded afterwards.
			PenetrationCalculationResults results = await Task.Run(() => calculation.CalculateSync(System.Threading.CancellationToken.None));
			
			// A null result leaves Results unset, and runCalculation stays true, so no second
			// attempt is made.
			if (results == null)
			{
				return;
			}

			// We may have been disposed at this point so recheck.
			if (!disposed)
			{
				Results = results;
			}
		}
	}

	/// <summary>
	/// Shades the lead-in leg red and the lead-out leg green so the buffer regions stand apart from
	/// the measured line.
	/// </summary>
	class VirtualRadarInspectionGradientLayer : VirtualRadarLayer
	{
		public VirtualRadarInspectionGradientLayer()
		{
			DrawingOrder = 50;
		}

		#region VirtualRadarLayer Members

		protected internal override void Draw(VirtualRadarRenderingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing)
		{
			if (VirtualRadar.Results == null) return;

			// World x is the distance along the legs and y is the altitude; y is 0 here because
			// only horizontal positions are needed.
			PointF origPoint = VirtualRadar.WorldToLocalCore(0, 0);
			PointF terminusPoint = VirtualRadar.WorldToLocalCore(VirtualRadar.Results.Parameters.Legs[0].Distance, 0);
			 
			// Spans the full clip height from distance 0 to the end of leg 0, going from solid red
			// to fully transparent.
			RectangleF startGradientRect = new RectangleF(origPoint.X, clippingRectangle.Y, terminusPoint.X - origPoint.X, clippingRectangle.Height);
			context.Context.DrawHorizontalGradient(startGradientRect,
				new Color[] { ColorUtility.Red, ColorUtility.FromArgb(0, ColorUtility.Red) },
				new float[] { 0.0f, 1.0f });


			// The lead-out gradient runs from the end of leg 1 to the total distance, going from
			// transparent to solid green.
			origPoint = VirtualRadar.WorldToLocalCore(VirtualRadar.Results.Parameters.Legs[0].Distance + VirtualRadar.Results.Parameters.Legs[1].Distance, 0);
			terminusPoint = VirtualRadar.WorldToLocalCore(VirtualRadar.Results.Parameters.TotalDistance, 0);

			RectangleF endGradientRect = new RectangleF(origPoint.X, clippingRectangle.Y, terminusPoint.X - origPoint.X, clippingRectangle.Height);
			context.Context.DrawHorizontalGradient(endGradientRect,
				new Color[] { ColorUtility.FromArgb(0,ColorUtility.Green), ColorUtility.Green },
				new float[] { 0.0f, 1.0f });
		}

		#endregion
	}

	/// <summary>
	/// Draws the measured leg as a thick line at the current altitude on top of the profile.
	/// </summary>
	class VirtualRadarMapRulerOverlay : VirtualRadarOverlay
	{
		private Trip trip;
		private NavigationData navigationData;

		public VirtualRadarMapRulerOverlay(Trip trip, NavigationData navigationData)
		{
			this.trip = trip;
			this.navigationData = navigationData;
			// Journey or altitude changes trigger a redraw; Dispose detaches the same handlers
			// with the same monitor argument.
			trip.SelectedJourneyChanged += OnDependentItemChanged;
			navigationData.GetAltitudeMonitor(50).ValueChanged += OnDependentItemChanged;
		}

		public override void Dispose()
		{
			trip.SelectedJourneyChanged -= OnDependentItemChanged;
			navigationData.GetAltitudeMonitor(50).ValueChanged -= OnDependentItemChanged;
			base.Dispose();
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			SetNeedsDisplay();
		}

		protected internal override void DrawForeground(DrawingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing)
		{
			if (VirtualRadar.Results == null) return;
			
			// The altitude is read again on each draw, so the line follows live altitude while the
			// calculation keeps the altitude fixed at construction.
			float altitude;
			if (!float.IsNaN(navigationData.Altitude))
			{
				altitude = navigationData.Altitude;
			}
			else
			{
				altitude = trip.SelectedJourney.Level.GetAltitude(0);
			}

			const float RulerPen = 150; // in feet
			// The pen is 150 ft thick but at least 1 mm; at 50 feet per pixel that gives 3 px, and
			// 1 mm is used if that is larger.
			float width = Math.Max(RulerPen / VirtualRadar.FeetPerPixel, ScaledRendering.MM(1));
			double lengthStart = VirtualRadar.Results.Parameters.Legs[0].Distance;
			double lengthEnd = lengthStart + VirtualRadar.Results.Parameters.Legs[1].Distance;
			PointF pointStart = VirtualRadar.WorldToLocalCore(lengthStart, altitude);
			PointF pointEnd = VirtualRadar.WorldToLocalCore(lengthEnd, altitude);
			RouteSegmentDrawing drawing = RouteSegmentDrawing.FromLine(new PointF[] { pointStart, pointEnd }, width, true);
			// Drawn with the drag-in-progress style, in the manner of a route segment being
			// edited.
			RouteDrawing.DrawRouteSegment(context, drawing, RouteSegmentDrawingFlags.DragInProgress, false);
		}
	}
}
