/*
 * Shows a virtual radar slice between two positions, extended by a buffer before and after, at one
 * fixed altitude. The constructor picks that altitude, adds overlays, starts a 750 ms white flash
 * that fades out, and launches a penetration calculation on a background thread. The calculation
 * reads altitude and terrain through the data-supply members and posts work to this view. Results
 * are kept unless the view was disposed first. The three-leg route built in RunCalculation is the
 * layout that turning-point drawing and the overlay index as Routes[0], [1] and [2].
 */
using System;
using System.Drawing;
using System.Threading;

using Android.Views;
using Android.Views.Animations;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Mapping
{
	internal class InspectionVirtualRadar : VirtualRadarBase, IPenetrationDataSupply
	{
		private static WarningThresholdOptions thresholdOptions;

		private EarthPosition position1;
		private EarthPosition position2;

		private float altitude;

		private DataManager dataManager;

		private PenetrationCalculation calculation;
		/// <summary>
		/// Checked in SignalCalculationComplete so late results are dropped after disposal.
		/// Volatile keeps the write visible across threads.
		/// </summary>
		private volatile bool disposed;

		private View flashView;

		static InspectionVirtualRadar()
		{
			thresholdOptions = new WarningThresholdOptions(true);
			thresholdOptions.HorizontalTerrainClearance = 0.0;
		}

		public InspectionVirtualRadar(ApplicationEnvironment environment, PlanningScreen mainScreen, EarthPosition position1, EarthPosition position2)
			: base(environment.Interface, environment.DataManager, environment.HighlightingService, environment.Options.MappingOptions, environment.Options.NotamMappingOptions, thresholdOptions)
		{
			this.position1 = position1;
			this.position2 = position2;

			this.dataManager = environment.DataManager;

			// Live navigation altitude is preferred. When it is NaN, the selected journey's level
			// at distance 0 is used instead, and the value stays fixed for this view's lifetime.
			if (!float.IsNaN(environment.InFlightServices.NavigationData.Altitude))
				this.altitude = environment.InFlightServices.NavigationData.Altitude;
			else
				this.altitude = environment.Trip.SelectedJourney.Level.GetAltitude(0);

			this.AddOverlay(new InspectionVROverlay(environment));
			this.AddOverlay(new InspectionVirtualRadarOverlay(environment.Trip, environment.InFlightServices.NavigationData));

			// A white view over the whole radar. FillAfter keeps it at alpha 0 once the 750 ms
			// fade ends.
			this.flashView = new View(this.Context);
			this.flashView.SetBackgroundColor(Android.Graphics.Color.White);
			this.AddView(this.flashView);

			AlphaAnimation aa = new AlphaAnimation(1, 0);
			aa.Duration = 750;
			aa.FillAfter = true;
			this.flashView.StartAnimation(aa);

			RunCalculation();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				this.disposed = true;

			base.Dispose(disposing);
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			base.OnLayout(changed, left, top, right, bottom);

			var rectangle2 = new Rectangle(0, 0, right - left, bottom - top);

			// Sizes the flash view to the full area of this view on every layout pass.
			this.flashView.Layout(rectangle2);
		}

		protected override void DrawTurningpointsCore(DrawingContext context, Font detailFont, RectangleF screenRectangle)
		{
			// Marks both ends of the middle leg at Routes[0].Distance and Routes[0]+Routes[1]
			// along the profile. For example, a 5 buffer and a 20 leg give marks at 5 and 25.
			DrawTurningpoint(context, detailFont, screenRectangle,
					Results.Parameters.Routes[1].Start,
					Results.Parameters.Routes[0].Distance);
			DrawTurningpoint(context, detailFont, screenRectangle,
					Results.Parameters.Routes[1].Finish,
					Results.Parameters.Routes[0].Distance + Results.Parameters.Routes[1].Distance);
		}

		protected override void DrawNoResults(DrawingContext context)
		{
		}

		private void RunCalculation()
		{
			double distance = GreatCircle.CalculateDistance(this.position1, this.position2);
			double heading = GreatCircle.CalculateHeading(this.position1, this.position2);
			// The buffer is derived from the leg length and added at both ends of the route.
			double buffer = PlannedRouteParameters.GetBufferDistance(distance);

			// Bearing heading - 180 walks back from position1. For example, heading 90 gives -90,
			// behind the first point; finish continues forward past position2.
			EarthPosition start = GreatCircle.CalculatePosition(this.position1, heading - 180, buffer);
			EarthPosition finish = GreatCircle.CalculatePosition(this.position2, heading, buffer);

			RhumbLine[] routes = new RhumbLine[3]
			{
				new RhumbLine(start, position1),
				new RhumbLine(position1, position2),
				new RhumbLine(position2, finish)
			};

			PenetrationCalculationParameters parameters = new PenetrationCalculationParameters(routes,
					this.dataManager.AirspaceManager, this.dataManager.TerrainElevation, GetAltitude);

			parameters.ExpandTerrainElevations = false;

			this.calculation = new PenetrationCalculation(this, parameters);

			Thread thread = new Thread(this.calculation.CalculateAsync);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Altitude is constant along the whole route, so the parameters, position and distance are
		/// ignored.
		/// </summary>
		public float GetAltitude(PenetrationCalculationParameters parameters, EarthPosition position, double distance)
		{
			return this.altitude;
		}

		public int Version
		{ get { return 0; } }

		public Garvelix.Aviation.Managers.TerrainElevationProvider TerrainElevation
		{ get { return this.dataManager.TerrainElevation; } }

		public void Invoke(SkyDemonAction method)
		{
			// Queues the callback on this view's message loop instead of running it inline.
			this.Post(() =>
			{
				method();
			});
		}

		public void SignalCalculationComplete(PenetrationCalculationResults results)
		{
			if (this.disposed)
				return;

			this.Results = results;
		}

		public WarningThresholdOptions ThresholdOptions
		{ get { return thresholdOptions; } }
	}
}
