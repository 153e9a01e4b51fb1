/*
 * Builds the planning page's virtual radar by stacking weather, wind, airspace, spot-entity,
 * route, highlighting and map-centering layers on top of the base class's imagery, and then keeps
 * the base Results in step with the planning penetration calculation. Each ResultsChanged event
 * copies the calculation's latest results into Results, and a change of selected journey only
 * invalidates the map. When there are no results, a help message is drawn that depends on whether
 * the selected journey has a start position and any legs. Taps on that empty view are tested
 * against two stored rectangles to launch route creation or destination search.
 */
namespace Garvelix.PelroZo.Mapping
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using Garvelix.Aviation;
	using Garvelix.Mapping;
    using Garvelix.PelroZo.Drawing;
	using Garvelix.PelroZo.Planning;
    using Garvelix.PelroZo.Properties;

	// The virtual radar layer for the planning page
	internal class PlanVirtualRadar : VirtualRadarBase
	{
		// Datamembers
		ApplicationEnvironment environment;
		Trip trip;
		PlanningPenetrationCalculation penetrationData;
        Rectangle createRouteBounds = Rectangle.Empty;
        Rectangle findDestinationBounds = Rectangle.Empty;
        VirtualRadarRouteOverlay routeOverlay;

		// Public constructor
		public PlanVirtualRadar(ApplicationEnvironment environment, PlanningScreen mainScreen) : base(environment.DataManager, environment.Options.MappingOptions)
		{
			this.environment = environment;
			this.trip = environment.Trip;
			this.penetrationData = environment.PlanningServices.PenetrationCalculation;

            // Full screen
            if (ScaledRendering.IsPhone)
            {
                // On a phone the bottom margin is zero, which also makes DrawTurningpointsCore
                // skip drawing turning points.
                this.BottomMargin = 0;
            }

			// ...imagery layers are created by base class
            this.AddOverlay(new InspectionVROverlay(environment));
			this.AddLayer(new VirtualRadarCloudOverlay(environment.AtmosphericModelManager.TimeService, environment.CompositeTileManager, environment.Options.WeatherWarningOptions));
			VirtualRadarTafMetarLayer tafMetarLayer = new VirtualRadarTafMetarLayer(environment.Trip, environment.DataManager, environment.TafMetarContainer, environment.Options.WeatherWarningOptions, environment.AtmosphericModelManager);
			this.AddLayer(tafMetarLayer);
			this.AddLayer(new VirtualRadarWindUnderlay(this.environment.AtmosphericModelManager, this.environment.Options.WeatherWarningOptions));
            // Airspace layer
			this.AddLayer(new VirtualRadarAirspaceLayer(environment.DataManager, environment.Options.MappingOptions, environment.Options.NotamMappingOptions));
			this.AddLayer(new VirtualRadarSpotEntityLayer(environment.DataManager, environment.Options.MappingOptions, environment.Options.PlanningWarningThresholdOptions));
            // ...and the route, highlighting and map centering
			this.routeOverlay = new VirtualRadarRouteOverlay(trip);
			this.AddOverlay(routeOverlay);
            this.AddOverlay(new VirtualRadarHighlightingOverlay(environment.HighlightingService, TimeSpan.FromSeconds(10)));
            this.AddOverlay(new MapCenteringVirtualRadarOverlay(environment.MapCentering));

			// Event handlers
			this.trip.SelectedJourneyChanged += OnSelectedJourneyChanged;
			// The handler is wrapped in a new EventHandler here and again in Dispose; two
			// delegates for the same method and target compare equal, so the later removal still
			// finds this one.
			this.environment.PlanningServices.PenetrationCalculation.ResultsChanged += new EventHandler(OnPenetrationDataDataChanged);
            this.environment.DocumentManagement.RouteCleared += OnRouteCleared;

			// First assignment
			if (this.penetrationData.Results != null)
			{
				// Results that already exist before the subscription would raise no event, so they
				// are applied here; otherwise the radar would stay empty until the next
				// recalculation.
				SetResults(this.penetrationData.Results);
			}
		}

        void OnRouteCleared(object sender, EventArgs e)
        {
            this.AutoFit = true;
        }

		// Cleanup
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.trip.SelectedJourneyChanged -= OnSelectedJourneyChanged;
				// Only these two subscriptions are removed here; base.Dispose is still called
				// afterwards for both disposing and finalizer paths.
				this.environment.PlanningServices.PenetrationCalculation.ResultsChanged -= new EventHandler(OnPenetrationDataDataChanged);
			}

			base.Dispose(disposing);
		}

		// Overriden by derived classes to allow the size to be changed
		protected override float StartUserResize()
		{
			// Returns NaN instead of a size, and SetNewUserSize ignores whatever value it is
			// given.
			return float.NaN;
		}

		// Overriden by derived classes to allow the size to be changed
		protected override void SetNewUserSize(float value)
		{
		}

        protected override void DrawTurningpointsCore(DrawingContext context, Font detailFont, RectangleF screenRectangle)
        {
            // Only if they want to see the route
            if (this.BottomMargin != 0)
            {
                // Distances add up leg by leg: with leg distances 5, 20, 30 and 4, Legs[1].Start
                // is drawn at 5, Legs[1].Finish at 25 and Legs[2].Finish at 55. The finish of the
                // last leg is never drawn, and at least two legs are needed for Legs[1] to exist.
                double distanceThusFar = this.Results.Parameters.Legs[0].Distance;
                this.DrawTurningpoint(context, detailFont, screenRectangle, this.Results.Parameters.Legs[1].Start, distanceThusFar);
                for (int i = 1; i < this.Results.Parameters.Legs.Length - 1; ++i)
                {
                    CourseBase leg = this.Results.Parameters.Legs[i];
                    distanceThusFar += leg.Distance;
                    this.DrawTurningpoint(context, detailFont, screenRectangle, leg.Finish, distanceThusFar);
                }
            }
        }

        protected override void OnNoResultsTap(PointF position)
        {
            // The tap point is rounded because the stored bounds are integer Rectangles.
            if (this.createRouteBounds.Contains(position.Round()))
            {
                this.environment.Interface.MainScreen.LaunchFeature(MajorFeature.CreateRoute, null);
            }
            else if (this.findDestinationBounds.Contains(position.Round()))
            {
                this.environment.Interface.MainScreen.LaunchFeature(MajorFeature.FindDestination, null);
            }
        }

        // Show whatever information we can when there are no penetration results
        protected override void DrawNoResults(DrawingContext context)
        {
            // Calculate some rectangles
            Rectangle middle = this.Bounds;
            // Negative values shrink the rectangle, by twice the standard padding on the left and
            // right and by one padding on the top and bottom.
            middle.Inflate(-UIElementSize.StandardPadding * 2, -UIElementSize.StandardPadding);
            // Both tap rectangles are cleared on every redraw, so a tap only hits bounds set
            // during the current no-results drawing.
            this.createRouteBounds = Rectangle.Empty;
            this.findDestinationBounds = Rectangle.Empty;

            // General test calculation for the message to display
            string message = null;
            // With no known start the first help text is chosen; with a start but no legs, the
            // second. With a start and legs, message stays null and nothing is drawn.
            if (this.trip.SelectedJourney.Start.Position == EarthPosition.Unknown)
            {
                message = LanguageStrings.HelpPlanningVirtualRadarDesktopFirst;
            }
            else if (this.trip.SelectedJourney.Start.Position != EarthPosition.Unknown && this.trip.SelectedJourney.Legs.Count == 0)
            {
                message = LanguageStrings.HelpPlanningVirtualRadarDesktopSecond;
            }

            // Draw the message
            if (message != null)
            {
                message = message.Replace("\r\n", "\n");
                // The reading font is created for each draw and released by the using block once
                // the text is drawn.
                using (Font font = FontSizing.CreateReadingFont(SdFontSize.Large))
                {
                    IndependentText.DrawTextToFit(context, message, font, middle, TextHAlign.Center, TextVAlign.Middle, ChartRenderer.Current.VirtualRadarStyle.TextColor, ColorUtility.Transparent);
                }
            }
        }

		// Return true if our current results match the selected route
		public override bool AreResultsCurrent()
		{
			// Compares the current Results with the selected journey through the route overlay's
			// static matching test.
			return VirtualRadarRouteOverlay.RouteMatchesResults(Results, this.trip.SelectedJourney);
		}

		// Called when the penetration results change
		private void OnPenetrationDataDataChanged(object sender, EventArgs e)
		{
			this.SetResults(this.penetrationData.Results);
		}

		// Sets results
		private void SetResults(PenetrationCalculationResults results)
		{
			Results = results;
		}

		// Called when the selected journey changes
		private void OnSelectedJourneyChanged(object sender, RouteChangeEventArgs e)
		{
			// Only a redraw is requested here; new results come separately through the
			// calculation's ResultsChanged event.
			InvalidateMap();
		}
	}
}
