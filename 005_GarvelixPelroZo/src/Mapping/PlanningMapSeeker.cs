/*
 * Waits for a GPS fix for the planning map. Go returns false if the GPS provider cannot be
 * created; otherwise it starts a 10 second timer. The first position with valid latitude and
 * longitude stops everything and reports success, and a timer tick stops and reports cancellation.
 * Stop does nothing once the provider has been cleared.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// This component is used to find the user's position given a GPS signal
	/// </summary>
	class PlanningMapSeeker
	{
		private AviationMapController controller;
		private IndependentTimer abortTimer;
		private GpsProvider gpsProvider;

		public PlanningMapSeeker(AviationMapController controller)
		{
			this.controller = controller;
		}

		public bool Go()
		{
			try
			{
				gpsProvider = new GpsProvider();
			}
			catch
			{
				return false;
			}
			gpsProvider.PositionChanged += OnPositionChanged;
	
			this.abortTimer = new IndependentTimer(TimeSpan.FromSeconds(10));
			this.abortTimer.Tick += OnConnectionLost;
			this.abortTimer.Start();
			return true;
		}

		// Note: called from outside of the UI context
		private void OnConnectionLost(object sender, EventArgs e)
		{
			Stop();
			controller.PlanningMapSeekerCancelled();
		}

		private void OnPositionChanged(object sender, PositionChangedEventArgs e)
		{
			if (e.Position.LatitudeValid && e.Position.LongitudeValid)
			{
				Stop();
				// EarthPosition takes longitude first, then latitude.
				controller.PlanningMapSeekerSucceeded(new EarthPosition(e.Position.Longitude, e.Position.Latitude));
			}
		}

		public void Stop()
		{
			if (gpsProvider != null)
			{
				abortTimer.Stop();
				abortTimer = null;
				this.gpsProvider.Close();
				this.gpsProvider.PositionChanged -= OnPositionChanged;
				this.gpsProvider = null;
			}
		}
	}
}
