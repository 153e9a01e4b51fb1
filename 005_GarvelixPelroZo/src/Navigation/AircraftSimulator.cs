/*
 * Simulates an aircraft's motion in real time. A one-second timer calls Advance, which moves the
 * position along a great circle using the wind-corrected track and ground speed. It then reacts to
 * terrain below the aircraft, applies vertical speed and turn rate, and raises PositionChanged.
 * Each property setter raises the same event on a real change unless SuspendUpdates is set, and
 * clearing SuspendUpdates raises it once. Start must be called before any ticks occur; Stop
 * unsubscribes and drops the timer.
 */
using Garvelix.Aviation;
using Garvelix.Mapping;
using System;
using Garvelix.PelroZo.Briefing;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Navigation
{
	#region AircraftSimulator class

	/// <summary>
	/// Provides methods for simulating the position and altitude of an aircraft
	/// in real time, for demonstrations and field trials.
	/// </summary>
	internal class AircraftSimulator
    {
		#region Private fields

		private TerrainElevationProvider terrainElevation;
		private AtmosphericModelManager atmosphere;
		
		private IndependentTimer timer;
		private bool suspendUpdates;
		private int number;

		public AircraftSimulator(TerrainElevationProvider terrainElevation, AtmosphericModelManager atmosphere, EarthPosition startPosition, float altitude, float speed, float heading)
		{
			this.terrainElevation = terrainElevation;
			this.atmosphere = atmosphere;
			this.position = startPosition;
			this.initialPosition = startPosition;
			this.altitude = altitude;
			this.speed = speed;
			this.heading = heading;
		}

		#endregion

		#region Methods

		public void Start()
		{
			// Each tick advances by this interval, so simulated time keeps pace with wall time.
			this.timer = new IndependentTimer(TimeSpan.FromMilliseconds(1000));
			this.timer.Tick += new EventHandler(OnTimerElapsed);
			this.timer.Start();
		}

		public void Stop()
		{
			if (this.timer != null)
			{
				// Removing a freshly created delegate works because delegate equality compares the
				// target and the method.
				this.timer.Tick -= new EventHandler(OnTimerElapsed);
				this.timer.Stop();
				this.timer = null;
			}
		}

		protected virtual void OnPositionChanged(EventArgs e)
		{
			if (PositionChanged != null)
				PositionChanged(this, e);
		}

		#endregion

		#region Public properties

		public event EventHandler PositionChanged;

		public int Number
		{
			get { return this.number; }
			set { this.number = value; }
		}

		public float TurnRateDpm
		{
			get { return this.turnRateDpm; }
			set { this.turnRateDpm = value; }
		}

		public float VerticalSpeedFpm
		{
			get { return this.verticalSpeedFpm; }
			set { this.verticalSpeedFpm = value; }
		}

		public AircraftSymbolType SymbolType;

		private EarthPosition position;
		private EarthPosition initialPosition;
		private bool adjustForWind = true;
		private float verticalSpeedFpm;
		private float turnRateDpm;

		public EarthPosition InitialPosition
		{
			get { return this.initialPosition; }
		}

		public EarthPosition Position
		{
			get { return this.position; }
			set
			{
				if (value != this.position)
				{
					this.position = value;
					if (!this.SuspendUpdates)
						UpdatePosition();
				}
			}
		}

		private float altitude = 1700;

		public float Altitude
		{
			get { return this.altitude; }
			set  
			{ 
				if (value != this.altitude)
				{
					this.altitude = value;
					if (!this.SuspendUpdates)
						UpdatePosition();
				}
			}
		}

		private float heading;

		public float Heading
		{
			get { return this.heading; }
			set
			{
				if (value != this.heading)
				{
					this.heading = value;
					if (!this.SuspendUpdates)
						UpdatePosition();
				}
			}
		}

		private float speed = 115;

		public float Speed
		{
			get { return this.speed; }
			set 
			{
				// Negative speeds are clamped to zero before the change check, so setting -10 when
				// speed is already 0 raises no event.
				value = Math.Max(value, 0);

				if (value != this.speed)
				{
					this.speed = value;
					if (!this.SuspendUpdates)
						UpdatePosition();
				}
			}
		}

		public bool AdjustForWind
		{
			get 
			{
				return this.adjustForWind; 
			}
			set
			{
				if (value != this.adjustForWind)
				{
					this.adjustForWind = value;
					if (!this.suspendUpdates)
						UpdatePosition();
				}
			}
		}

		public bool SuspendUpdates
		{
			get { return this.suspendUpdates; }
			set 
			{
				if (value != this.suspendUpdates)
				{
					this.suspendUpdates = value;
					// Ending suspension publishes, in one event, everything changed while updates
					// were held back.
					if (!this.suspendUpdates)
						UpdatePosition();
				}
			}
		}

		private void UpdatePosition()
		{
			OnPositionChanged(EventArgs.Empty);
		}
		public Velocity GetGroundSpeedAndTrack(double heading, double speed)
		{
			Velocity airVelocity = new Velocity(heading, speed);

			// Wind correction needs the option enabled, an atmosphere model, and a speed of at
			// least 30; otherwise the plain air velocity is returned.
			if (AdjustForWind
				&& this.atmosphere != null
				&& this.Speed >= 30)
			{
				Velocity wind = this.atmosphere.GetWind
					(DateTime.UtcNow, this.position, VerticalPosition.Altitude((int)Altitude));

				// An invalid wind leaves the uncorrected air velocity in place.
				if (wind != Velocity.Invalid)
					airVelocity = Velocity.FindTrackAndGroundspeed(wind, Heading, Speed);
			}

			return airVelocity;
		}
		#endregion

		public void Advance(int milliseconds)
		{
			// Advance writes the backing fields directly rather than the setters, so a step raises
			// at most one event, at its end.
			if (this.position != EarthPosition.Unknown)
			{
				Velocity airVelocity = GetGroundSpeedAndTrack(this.Heading, this.Speed);

				// Distance is speed times hours elapsed; for example, 115 over 1000 ms gives 115 ×
				// 1/3600, about 0.032.
				this.position = GreatCircle.CalculatePosition
					(this.position, airVelocity.Direction, airVelocity.Speed * (milliseconds / 1000.0 / 3600.0));
			}

			if (this.terrainElevation != null)
			{
				float elevation = this.terrainElevation.GetPreciseElevationFeet(this.position);

				// A NaN elevation skips this check. When terrain is above the aircraft, a descent
				// is reversed into a climb; otherwise altitude is raised to the terrain elevation.
				if (!float.IsNaN(elevation) && elevation > Altitude)
				{
					if (this.verticalSpeedFpm < 0)
					{
						// Descent into terrain; bounce
						this.verticalSpeedFpm = -this.verticalSpeedFpm;
					}
					else
					{
						// Level off at the ground
						this.altitude = Math.Max(altitude, elevation);
					}
				}
			}

			if (!float.IsNaN(Altitude))
				this.altitude += this.verticalSpeedFpm * (milliseconds / 1000f / 60);

			if (TurnRateDpm != 0)
				this.heading = (float)BearingUtilities.Normalize(this.heading + TurnRateDpm * (milliseconds / 1000f / 60));

			if (!SuspendUpdates)
				UpdatePosition();
		}

		private void OnTimerElapsed(object sender, EventArgs e)
		{
			Advance((int)timer.Interval.TotalMilliseconds);
		}
	}

	#endregion
}
