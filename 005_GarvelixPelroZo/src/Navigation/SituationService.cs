/*
 * Classifies the aircraft as None, Stopped or Flying from GPS speed, altitude and position, and
 * raises events when the situation or flying state changes. Monitor events, device state changes
 * and a one-second timer all run AnalyseData; the timer is enabled only while an invalid-data or
 * low-speed period is being timed, so those timeouts run out even when no new data arrives.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.PelroZo.Navigation
{

	internal class SituationService
	{
		GpsServices gpsServices;
		NavigationData navigationData;
		DataManager dataManager;
		Trip trip;

		bool isFlying;
		bool reachedAltitude;
		FlightSituation situation;

		// if speed drops below 10 knots, this records when it began.
		DateTime dippedBelowTime;
		// if the GPS rejects data, this records when it began.
		DateTime dataInvalidTime;
		DateTime lastChangeTime;

		/// <summary>
		/// Enabled only while DataInvalidTime or DippedBelowTime holds a time, or until IsFlying
		/// becomes false.
		/// </summary>
		IndependentTimer updateTimer;

		const int LOWSPEED = 10;
		const int LOWHEIGHT = 300;

		public event EventHandler IsFlyingChanged;
		public event EventHandler SituationChanged;

		public SituationService(GpsServices gpsServices, NavigationData navigationData, DataManager dataManager, Trip trip)
		{
			this.gpsServices = gpsServices;
			this.navigationData = navigationData;
			this.dataManager = dataManager;
			this.trip = trip;

			updateTimer = new IndependentTimer(TimeSpan.FromMilliseconds(1000));
			updateTimer.Tick += OnDependentItemChanged;

			gpsServices.DeviceStateChanged += OnDependentItemChanged;
			
			navigationData.GetSpeedMonitor(2).ValueChanged += OnDependentItemChanged;
			navigationData.GetAltitudeMonitor(20).ValueChanged += OnDependentItemChanged;
			navigationData.GetPositionMonitor(2).ValueChanged += OnDependentItemChanged;

			AnalyseData();
		}

		protected virtual void OnSituationChanged(EventArgs e)
		{
			if (SituationChanged != null)
				SituationChanged(this, e);
		}

		public FlightSituation Situation
		{
			get { return situation; }
			// Every change resets reachedAltitude and stamps lastChangeTime, then raises
			// SituationChanged before IsFlying is updated.
			private set
			{
				if (value != situation)
				{
					situation = value;
					reachedAltitude = false;
					lastChangeTime = DateTime.UtcNow;
					OnSituationChanged(EventArgs.Empty);
					IsFlying = situation == FlightSituation.Flying;
				}
			}
		}

		public DateTime LastChangeTime
		{
			get { return lastChangeTime; }
		}

		public bool ReachedAltitude
		{
			get { return reachedAltitude; }
		}

		/// <summary>
		/// Returns null unless Stopped with a known position; otherwise gives the nearest aerodrome
		/// within 1.5, and the runway end whose threshold is nearest and inside searchRadius, or
		/// null.
		/// </summary>
		public Aerodrome GetAirfield(out RunwayEnd nearestRunway)
		{
			double searchRadius = 0.1619870364665985;
			nearestRunway = null;

			if (Situation != FlightSituation.Stopped || navigationData.Position == EarthPosition.Unknown)
				return null;

			Aerodrome result = dataManager.WaypointManager.AerodromeManager.FindNearest(navigationData.Position, 1.5);

			if (result != null)
			{
				double nearest = double.MaxValue;
				foreach (RunwayEnd runway in result.RunwayEnds)
				{
					if (runway.ThresholdPosition == EarthPosition.Unknown)
						continue;

					double distance = GreatCircle.CalculateDistance(navigationData.Position, runway.ThresholdPosition);
					if (distance < searchRadius && distance < nearest)
					{
						nearestRunway = runway;
						nearest = distance;
					}
				}
			}

			return result;
		}

		void OnDependentItemChanged(object sender, EventArgs e)
		{
			AnalyseData();
		}

		void AnalyseData()
		{
			if (gpsServices.IsDeviceOpen)
			{
				if (!float.IsNaN(navigationData.Speed) && !float.IsNaN(navigationData.Altitude) && EarthPosition.IsValid(navigationData.Position))
				{
					DataInvalidTime = DateTime.MinValue;
					AnalyseValidData();
				}
				else
				{
					// The first invalid sample starts the clock; only after 120 seconds of invalid
					// data does the situation fall back to None.
					if (DataInvalidTime == DateTime.MinValue)
						DataInvalidTime = DateTime.UtcNow;
					else if (DateTime.UtcNow > DataInvalidTime.AddSeconds(120))
						Situation = FlightSituation.None;
				}
			}
			else
				Situation = FlightSituation.None;
		}

		void AnalyseValidData()
		{
			// From None the aircraft becomes Stopped unless the flying criteria are already met; a
			// Stopped aircraft stays Stopped until they are met.
			if (Situation != FlightSituation.Flying)
			{
				// change state to Flying if we've reached the flying criteria, otherwise leave the unknown state as Stopped

				if (trip.Aircraft.ReachedFlyingCriteria(navigationData.Position, navigationData.Speed, navigationData.Altitude, navigationData.VerticalSpeed, dataManager.TerrainElevation))
					Situation = FlightSituation.Flying;
				else if (Situation == FlightSituation.None)
					Situation = FlightSituation.Stopped;
			}

			if (Situation == FlightSituation.Flying)
			{
				if (navigationData.Speed < LOWSPEED)
				{
					// Allow a longer time (20 seconds) before the aircraft stops when it hasn't yet reached altitude.
					int waitSeconds = reachedAltitude ? 5 : 20;

					if (DippedBelowTime == DateTime.MinValue)
						DippedBelowTime = DateTime.UtcNow;
					else if (DateTime.UtcNow > DippedBelowTime.AddSeconds(waitSeconds))
					{
						float terrain = dataManager.TerrainElevation.GetMaximumElevationFeet(navigationData.Position);

						// Stops only near the ground: with terrain at 500 feet, 750 is within 500
						// + 300 and gives Stopped, while 900 stays Flying; unknown terrain also
						// gives Stopped.
						if (float.IsNaN(terrain) || navigationData.Altitude <= terrain + LOWHEIGHT)
							Situation = FlightSituation.Stopped;
					}
				}
				else if (DippedBelowTime != DateTime.MinValue)
					DippedBelowTime = DateTime.MinValue;
			}

			if (Situation == FlightSituation.Flying && !reachedAltitude)
			{
				float elevation = dataManager.TerrainElevation.GetMaximumElevationFeet(navigationData.Position);
				// Altitude counts as reached above terrain + 400, e.g. above 900 feet over
				// 500-foot terrain.
				if (!float.IsNaN(elevation) && navigationData.Altitude > elevation + 400)
					reachedAltitude = true;
			}
		}

		DateTime DataInvalidTime
		{
			get { return dataInvalidTime; }
			set
			{
				if (value != dataInvalidTime)
				{
					dataInvalidTime = value;
					updateTimer.IsEnabled = dataInvalidTime != DateTime.MinValue || dippedBelowTime != DateTime.MinValue;
				}
			}
		}

		DateTime DippedBelowTime
		{
			get { return dippedBelowTime; }
			set
			{
				if (value != dippedBelowTime)
				{
					dippedBelowTime = value;
					updateTimer.IsEnabled = dataInvalidTime != DateTime.MinValue || dippedBelowTime != DateTime.MinValue;
				}
			}
		}

		public bool IsFlying
		{
			get { return isFlying; }
			private set
			{
				if (value != isFlying)
				{
					isFlying = value;
					// Leaving Flying clears both timing fields directly and disables the timer, so
					// a later Flying period starts its timeouts afresh.
					if (!isFlying)
					{
						updateTimer.IsEnabled = false;
						dippedBelowTime = DateTime.MinValue;
						dataInvalidTime = DateTime.MinValue;
					}
					OnIsFlyingChanged(EventArgs.Empty);
				}
			}
		}

		protected virtual void OnIsFlyingChanged(EventArgs e)
		{
			if (IsFlyingChanged != null)
				IsFlyingChanged(this, e);
		}
	}
}
