using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.PelroZo.Navigation
{

	internal class GroundSituationService
	{
		SituationService situationService;
		NavigationData navigationData;

		bool coarseTracking;
		bool fineTracking;

		Aerodrome nearestAirfield;
		RunwayEnd nearestRunway;
		EligibleRunway[] eligibleRunways;

		Runway insideRunway;

		public event EventHandler InsideRunwayChanged;
		public event EventHandler GroundSituationChanged;

		public GroundSituationService(SituationService situationService, NavigationData navigationData)
		{
			this.situationService = situationService;
			this.navigationData = navigationData;

			situationService.SituationChanged += OnSituationChanged;
		}

		protected virtual void OnInsideRunwayChanged(EventArgs e)
		{
			if (InsideRunwayChanged != null)
				InsideRunwayChanged(this, e);
		}

		protected virtual void OnGroundSituationChanged(EventArgs e)
		{
			if (GroundSituationChanged != null)
				GroundSituationChanged(this, e);
		}

		// for coarse tracking, we will look around for an airfield when we stop for a significant period of time.
		// we have to wait this way because - for example - aerodrome thresholds often are over 50m from actual runway ends
		// so any kind of this calculation is pretty hopeless, but it's required for when people park off to one side on the apron.
		// we want to give them a chance to do that without having the runway pictured onto their ground picture.
		// for fine tracking, we will track navigation data positions.
		// we ignore navigation data position changes at some times, so that for example moving back off the runway and stopping again
		// won't cause the ground picture to re-appear.

		void OnSituationChanged(object sender, EventArgs e)
		{
			// Coarse tracking, on a 0.5 position monitor, runs only while stopped; leaving Stopped
			// makes GetAirfield return null, which clears the airfield and runway.
			CoarseTracking = situationService.Situation == FlightSituation.Stopped;
		}

		bool CoarseTracking
		{
			get { return coarseTracking; }
			set
			{
				if (value != coarseTracking)
				{
					coarseTracking = value;

					if (coarseTracking)
						navigationData.GetPositionMonitor(0.5).ValueChanged += OnPositionChanged;
					else
						navigationData.GetPositionMonitor(0.5).ValueChanged -= OnPositionChanged;

					// Runs once on each switch, so the airfield is looked up straight after
					// stopping and cleared straight after leaving Stopped.
					OnPositionChanged(this, EventArgs.Empty);
				}
			}
		}

		bool FineTracking
		{
			get { return fineTracking; }
			set
			{
				if (value != fineTracking)
				{
					fineTracking = value;
					if (fineTracking)
						navigationData.PositionSource.ValueChanged += OnPositionChanged;
					else
						navigationData.PositionSource.ValueChanged -= OnPositionChanged;
				}
			}
		}

		public Aerodrome NearestAirfield
		{
			get { return nearestAirfield; }
		}

		public RunwayEnd NearestRunway
		{
			get { return nearestRunway; }
		}

		void OnPositionChanged(object sender, EventArgs e)
		{
			RunwayEnd runway;
			Aerodrome airfield = situationService.GetAirfield(out runway);
			SetNearestAirfield(airfield, runway);
			DetermineInsideRunway();
		}

		void SetNearestAirfield(Aerodrome airfield, RunwayEnd runway)
		{
			// A change of airfield raises the ground situation event and recompiles the eligible runways;
			// a change of runway only raises the ground situation event.

			if (airfield != NearestAirfield)
			{
				nearestAirfield = airfield;
				nearestRunway = runway;
				// Fine tracking follows every raw position update only while an airfield is known,
				// so entering or leaving a runway is caught without waiting for the coarse
				// monitor.
				FineTracking = NearestAirfield != null;
				OnGroundSituationChanged(EventArgs.Empty);

				if (airfield == null)
				{
					eligibleRunways = null;
					// Set before returning because DetermineInsideRunway returns early when
					// eligibleRunways is null and would leave the old runway in place.
					InsideRunway = null;
				}
				else
					CompileEligibleRunways();
			}
			else if (runway != NearestRunway)
			{
				nearestRunway = runway;
				OnGroundSituationChanged(EventArgs.Empty);
			}
		}

		void CompileEligibleRunways()
		{
			List<EligibleRunway> list = new List<EligibleRunway>();

			foreach (Runway runway in nearestAirfield.Runways)
			{
				// Runways without precise end positions are never eligible, so being on one can't
				// be detected.
				if (!runway.IsPrecise)
					continue;

				// Width in metres converted to nautical miles, with 18 m assumed when none is
				// given; e.g. 18/1852 is about 0.0097 NM.
				float widthInNM = (runway.HasWidth ? runway.Width : 18f) / 1852f;
				// 10 m overrun, also added sideways, so the polygon is the runway grown by 10 m on
				// every side.
				double overrunInNM = 10d / 1852d;

				EarthPosition end1 = GreatCircle.CalculatePosition(runway.BaseEndPosition, runway.BaseTrueBearing - 180, overrunInNM);
				EarthPosition end2 = GreatCircle.CalculatePosition(runway.FarEndPosition, runway.BaseTrueBearing, overrunInNM);

				EarthPosition[] polygon = new EarthPosition[4];

				polygon[0] = GreatCircle.CalculatePosition(end1, runway.BaseTrueBearing - 90, (widthInNM / 2) + overrunInNM);
				polygon[1] = GreatCircle.CalculatePosition(end2, runway.BaseTrueBearing - 90, (widthInNM / 2) + overrunInNM);

				polygon[2] = GreatCircle.CalculatePosition(end2, runway.BaseTrueBearing + 90, (widthInNM / 2) + overrunInNM);
				polygon[3] = GreatCircle.CalculatePosition(end1, runway.BaseTrueBearing + 90, (widthInNM / 2) + overrunInNM);

				list.Add(new EligibleRunway { Runway = runway, Polygon = polygon });
			}

			eligibleRunways = list.ToArray();

			DetermineInsideRunway();
		}

		public Runway InsideRunway
		{
			get { return insideRunway; }
			set
			{
				if (value != insideRunway)
				{
					insideRunway = value;
					OnInsideRunwayChanged(EventArgs.Empty);
				}
			}
		}

		void DetermineInsideRunway()
		{
			if (navigationData.Position == EarthPosition.Unknown || eligibleRunways == null)
				return;

			// The current runway is kept while the position stays inside it, even where polygons
			// overlap, so it doesn't flicker between crossing runways.
			if (InsideRunway != null)
			{
				EarthPosition[] polygon = GetPolygonFromEligibleRunway(InsideRunway);
				if (polygon != null && !GeometryUtilities.PointInPolygon(polygon, navigationData.Position))
					InsideRunway = null;
			}

			if (InsideRunway == null)
			{
				foreach (EligibleRunway eligibleRunway in eligibleRunways)
				{
					if (GeometryUtilities.PointInPolygon(eligibleRunway.Polygon, navigationData.Position))
					{
						// With overlapping polygons the first eligible runway in listing order
						// wins.
						InsideRunway = eligibleRunway.Runway;
						break;
					}
				}
			}
		}

		EarthPosition[] GetPolygonFromEligibleRunway(Runway runway)
		{
			foreach (EligibleRunway eligibleRunway in eligibleRunways)
			{
				if (eligibleRunway.Runway == runway)
					return eligibleRunway.Polygon;
			}

			return null;
		}
	}
}
