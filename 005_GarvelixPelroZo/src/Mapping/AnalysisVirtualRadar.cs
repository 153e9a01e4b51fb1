/*
 * Shows a virtual radar profile for a recorded flight log. The constructor adds overlays and a red
 * close button, then starts a penetration calculation on a background thread. The calculation
 * calls back through the data-supply members: it reads altitudes from the log, terrain from the
 * data manager, and runs work on the host's UI thread. Results are stored on completion unless the
 * view was disposed first, and DrawNoResults shows a progress caption until then. Tapping the
 * close button raises CloseRequested.
 */
using System;
using System.Drawing;
using System.Threading;

using Android.Views;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	internal class AnalysisVirtualRadar : VirtualRadarBase, IPenetrationDataSupply
	{
		/// <summary>
		/// Shared by all instances and built once in the static constructor, with horizontal
		/// terrain clearance set to zero.
		/// </summary>
		private static WarningThresholdOptions analysisThresholdOptions;

		private FlightLog flightLog;
		private DataManager dataManager;
		private SkdColorButton closeButton;

		private PenetrationCalculation calculation;
		/// <summary>
		/// Read in SignalCalculationComplete so that results arriving after disposal are ignored.
		/// Volatile keeps the write visible across threads.
		/// </summary>
		private volatile bool disposed;

		static AnalysisVirtualRadar()
		{
			analysisThresholdOptions = new WarningThresholdOptions(true);
			analysisThresholdOptions.HorizontalTerrainClearance = 0;
		}

		public AnalysisVirtualRadar(ApplicationEnvironment environment, PlanningScreen mainScreen, FlightLog flightLog)
			: base(mainScreen.Context,
				environment.DataManager,
				environment.HighlightingService,
				environment.Options.MappingOptions,
				environment.Options.NotamMappingOptions,
				analysisThresholdOptions)
		{
			this.flightLog = flightLog;

			this.dataManager = environment.DataManager;

			this.closeButton = SkdColorButton.CreateRedButton(this.Context, "X");
			this.closeButton.Click += (sender, e) => { OnCloseRequested(EventArgs.Empty); };
			this.AddView(this.closeButton);

			this.AddOverlay(new InspectionVROverlay(environment));
			this.AddOverlay(new FlightLogVirtualRadarOverlay(flightLog));

			// Must come after flightLog and dataManager are assigned, because CreateParameters
			// reads both fields.
			RunCalculation(environment.FlightLogsOverlay);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				this.disposed = true;

			base.Dispose(disposing);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			base.OnLayout(changed, l, t, r, b);

			Rectangle bounds = new Rectangle(0, 0, r - l, b - t);

			// Places a square button of HitTestSize in the bottom-right corner, inset by
			// StandardPadding. For example, a 400x300 view with padding 8 and size 44 gives x =
			// 400-8-44 = 348 and y = 300-44-8 = 248.
			this.closeButton.Layout(new Rectangle(bounds.Right - UIElementSize.StandardPadding - (int)ScaledRendering.HitTestSize,
				bounds.Bottom - (int)ScaledRendering.HitTestSize - UIElementSize.StandardPadding,
				(int)ScaledRendering.HitTestSize, (int)ScaledRendering.HitTestSize));
		}

		protected override void DrawNoResults(DrawingContext context)
		{
			RectangleF rectangle = this.Bounds;

			// Phones get a fixed margin of twice the padding on each side. Other screens lose 10%
			// of the width on each side.
			if (ScaledRendering.IsPhone)
				rectangle.Inflate(-UIElementSize.StandardPadding * 2, 0);
			else
				rectangle.Inflate(-rectangle.Width * 0.1f, 0);

			string caption = "Flight Modelling in Progress";
			if (caption != null)
			{
				caption = caption.Replace("\r\n", "\n");
				using (Font font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Large))
					IndependentText.DrawTextToFit(context, caption, font, rectangle, TextHAlign.Center, TextVAlign.Middle,
						 ColorUtility.FromArgb(0, 0, 128), ColorUtility.FromArgb(225, 225, 255));
			}
		}

		private void RunCalculation(FlightLogsOverlay flightLogsOverlay)
		{
			PenetrationCalculationParameters parameters = FlightLogUtilities.CreateParameters(this.dataManager, this.flightLog);

			this.calculation = new PenetrationCalculation(this, parameters);

			// A background thread, so an unfinished calculation does not keep the process alive.
			Thread thread = new Thread(this.calculation.CalculateAsync);
			thread.IsBackground = true;
			thread.Start();
		}

		public float GetAltitudeBasedOnFlightLog(PenetrationCalculationParameters parameters, EarthPosition position, double distance)
		{
			// Uses the log's altitude at this distance along the route. A NaN snapshot is treated
			// as altitude 0, and the parameters and position are ignored.
			double altitude = this.flightLog.GetAltitudeSnapshot(distance);
			if (Double.IsNaN(altitude))
				altitude = 0;

			return (float)altitude;
		}

		protected virtual void OnCloseRequested(EventArgs e)
		{
			if (CloseRequested != null)
				CloseRequested(this, e);
		}

		protected override bool ShouldDisplayAirspace(AirspaceEntity airspace)
		{
			// NOTAM airspaces are never shown in this view; all other airspace follows the base
			// rule.
			Notam notam = airspace as Notam;
			if (notam != null)
				return false;

			return base.ShouldDisplayAirspace(airspace);
		}

		public event EventHandler CloseRequested;

		public int Version
		{ get { return 0; } }

		public Garvelix.Aviation.Managers.TerrainElevationProvider TerrainElevation
		{ get { return this.dataManager.TerrainElevation; } }

		public void Invoke(SkyDemonAction method)
		{
			// Hands the callback to the host's UI thread, whereas InspectionVirtualRadar posts it
			// to its own view.
			this.dataManager.Host.RunOnUIThread(method);
		}

		public void SignalCalculationComplete(PenetrationCalculationResults results)
		{
			if (this.disposed)
				return;

			this.Results = results;
		}

		public WarningThresholdOptions ThresholdOptions
		{ get { return analysisThresholdOptions; } }
	}
}
