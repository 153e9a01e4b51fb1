using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Side-view profile of a saved flight log drawn beneath airspace and obstacles; the profile is
	/// only calculated when the view is interactive.
	/// </summary>
	internal class TrackLogVirtualRadar : VirtualRadarBase
	{
		private static WarningThresholdOptions analysisThresholdOptions;
		
		private SavedFlightLog flightLog;
		private DataManager dataManager;
		private bool interactive;
		
		private volatile bool disposed;
		
		private FlightLogVirtualRadarOverlay mainOverlay;
		
		static TrackLogVirtualRadar()
		{
			// A single shared threshold set is used for both the calculation and the spot-entity
			// layer, so the two agree on what counts as a warning.
			analysisThresholdOptions = new WarningThresholdOptions(true);
			// Horizontal terrain clearance is zeroed for log analysis, so only terrain directly
			// beneath the recorded track is considered.
			analysisThresholdOptions.HorizontalTerrainClearance = 0;
		}

		/// <summary>
		/// The calculation RunCalculation makes in the background, made at once, for printing.
		/// </summary>
		internal static PenetrationCalculationResults Calculate(SavedFlightLog flightLog, DataManager dataManager)
		{
			return new PenetrationCalculation(new LogAnalysisParameters(flightLog, dataManager), dataManager.TerrainElevation, analysisThresholdOptions).CalculateSync(System.Threading.CancellationToken.None);
		}
		
		public TrackLogVirtualRadar(ApplicationEnvironment environment, PlanningScreen mainScreen, SavedFlightLog flightLog, bool interactive, FlightLogsOverlay mapOverlay)
			: base(environment.DataManager, environment.Options.MappingOptions)
		{
			this.flightLog = flightLog;
			this.dataManager = environment.DataManager;
			this.interactive = interactive;
		
			this.AddOverlay(new InspectionVROverlay(environment));
			this.mainOverlay = new FlightLogVirtualRadarOverlay(flightLog, environment.Options.AircraftDisplayOptions, mapOverlay, interactive);
			this.AddOverlay(this.mainOverlay);
			this.AddOverlay(new MapCenteringVirtualRadarOverlay(environment.MapCentering));
			
			this.AddLayer(new TrackLogVirtualRadarAirspaceUnderlay(environment.DataManager, environment.Options.MappingOptions, environment.Options.NotamMappingOptions));
			this.AddLayer(new VirtualRadarSpotEntityLayer(environment.DataManager, environment.Options.MappingOptions, analysisThresholdOptions));
			
			// A non-interactive view never calls RunCalculation here, so Results stays null and
			// only the no-results text is drawn.
			if(interactive)
			{
				this.RunCalculation();
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Read after the background calculation finishes; the field is volatile because
				// that check can run after disposal has begun.
				this.disposed = true;
			}
			
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Taps inside the overlay's close area go straight to the overlay so they are not consumed
		/// by the base gesture handling.
		/// </summary>
		public override ITouchRecipient DetermineGestureRecipient(MapGestureType type, PointF untransformedLocation, PointF location, object data)
		{
			if(type == MapGestureType.Tap)
			{
				if(this.mainOverlay.CloseBounds.Contains(Point.Round(location)))
				{
					return this.mainOverlay;
				}
			}
			
			return base.DetermineGestureRecipient(type, untransformedLocation, location, data);
		}
		
		/// <summary>
		/// NaN tells the base class that this view cannot be resized by the user; SetNewUserSize is
		/// therefore left empty.
		/// </summary>
		protected override float StartUserResize()
		{
			return float.NaN;
		}
		
		protected override void SetNewUserSize(float value)
		{
		}
		
#if !__ANDROID__
		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);

			ApplicationEnvironment environment = (ApplicationEnvironment)this.dataManager.Host;
			environment.Interface.ClearStatusText();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			ApplicationEnvironment environment = (ApplicationEnvironment)this.dataManager.Host;

			// Chart area excludes the left axis margin and the bottom margin, so hovering over the
			// axis labels clears the status text.
			Rectangle chartBounds = new Rectangle(this.LeftMargin, 0, this.Bounds.Width - this.LeftMargin, this.Bounds.Height - this.BottomMargin);

			if(this.Results != null && chartBounds.Contains(e.X, e.Y))
			{
				// The pointer X is shifted by the scroll offset and the left margin before
				// conversion, so the result is a distance along the log.
				double distanceAtPointer = this.LocalToWorldCore(new Point(e.Location.X + (int)this.XOffset - this.LeftMargin, e.Location.Y)).X;

				// Past the end of the track there is nothing to show, so execution falls through
				// and the status text is cleared.
				if(distanceAtPointer <= this.Results.Parameters.TotalDistance)
				{
					double atPointerAltitude = this.flightLog.GetAltitudeSnapshot(distanceAtPointer);
					double atPointerSpeed = this.flightLog.GetSpeedSnapshot(distanceAtPointer);
					TimeSpan atPointerElapsed = this.flightLog.GetElapsedSnapshot(distanceAtPointer);
					
					string altitudeString = double.IsNaN(atPointerAltitude) ? "Not Available" : FormattingOptions.Default.FormatVerticalDistance(atPointerAltitude);
					string speedString = double.IsNaN(atPointerSpeed) ? "Not Available" : FormattingOptions.Default.FormatSpeed(atPointerSpeed);
					// A zero elapsed time is treated as unavailable, so the very first instant of
					// the log also shows "Not Available".
					string elapsedString = atPointerElapsed == TimeSpan.Zero ? "Not Available" : FormattingOptions.Default.FormatTimeSpan(atPointerElapsed);
			
					string toSet = "Altitude: " + altitudeString + "    Speed: " + speedString + "    Elapsed: " + elapsedString;

					environment.Interface.SetStatusText(toSet);
					
					return;
				}
			}

			environment.Interface.ClearStatusText();
		}
#endif

		protected override void DrawNoResults(DrawingContext context)
		{
			RectangleF dstRectangle = this.Bounds;
			
			if(ScaledRendering.IsPhone)
			{
				dstRectangle.Inflate(-UIElementSize.StandardPadding * 2, 0);
			}
			else
			{
				dstRectangle.Inflate(-dstRectangle.Width * 0.1f, 0f);
			}
			
			string noResultsText = "Flight Modelling in Progress";
			
			if(noResultsText != null)
			{
				noResultsText = noResultsText.Replace("\r\n", "\n");
				
				using(Font font = FontSizing.CreateReadingFont(SdFontSize.Large))
				{
					IndependentText.DrawTextToFit(context, noResultsText, font, dstRectangle, TextHAlign.Center, TextVAlign.Middle, ChartRenderer.Current.VirtualRadarStyle.TextColor, Color.Transparent);
				}
			}
		}
		
		/// <summary>
		/// Async void: the result is applied when the calculation completes, and any exception is
		/// not observed by a caller.
		/// </summary>
		private async void RunCalculation()
		{
			LogAnalysisParameters parameters = new LogAnalysisParameters(this.flightLog, this.dataManager);
			PenetrationCalculation calculation = new PenetrationCalculation(parameters, this.dataManager.TerrainElevation, analysisThresholdOptions);
			
			PenetrationCalculationResults results = await System.Threading.Tasks.Task.Run(() =>
		    {
				return calculation.CalculateSync(System.Threading.CancellationToken.None);
		    });
			
			if(results == null)
			{
				return;
			}
			
			// The control may have been disposed while the calculation ran in the background;
			// results are then dropped rather than assigned.
			if(!this.disposed)
			{
				this.Results = results;
			}
		}
		
		public event EventHandler CloseRequested;
		
		public void RequestClose()
		{
			this.OnCloseRequested(EventArgs.Empty);
		}
		
		protected virtual void OnCloseRequested(EventArgs e)
		{
			if(this.CloseRequested != null)
			{
				this.CloseRequested(this, e);
			}
		}
	}
	
	internal class TrackLogVirtualRadarAirspaceUnderlay : VirtualRadarAirspaceLayer
	{
		public TrackLogVirtualRadarAirspaceUnderlay(DataManager dataManager, MappingOptions mappingOptions, Garvelix.Aviation.Managers.NotamMappingOptions notamMappingOptions)
			: base(dataManager, mappingOptions, notamMappingOptions)
		{
		}
		
		/// <summary>
		/// Cloud airspace is hidden in this profile, while all other types follow the base rules.
		/// </summary>
		protected override bool ShouldDisplayAirspace(AirspaceEntity airspace)
		{
			if(airspace.Type == AirspaceType.Cloud)
			{
				return false;
			}
			
			return base.ShouldDisplayAirspace(airspace);
		}
	}
}
