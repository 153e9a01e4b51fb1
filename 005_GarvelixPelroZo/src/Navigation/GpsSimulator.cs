/*
 * Acts as a GPS provider backed by an AircraftSimulator instead of hardware. Each move of the own
 * aircraft becomes a fix with all DOP values 1 and every field marked valid, raised through
 * PositionChanged. It also keeps a list of other simulated aircraft, which are moved on every
 * one-second tick and reported to OtherAircraftService as one batch. LostFix detaches the own
 * aircraft and sends an empty fix, so GpsServices clears the navigation data until the fix is
 * restored.
 */
using System;
using System.Collections.Generic;

using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Navigation
{
	class GpsSimulator : IGpsProvider
	{
		TerrainElevationProvider terrainElevation;
		AircraftSimulator aircraft;
		List<AircraftSimulator> otherAircraft;
		int otherAircraftSeed;
		OtherAircraftService otherAircraftService;

		public event EventHandler<PositionChangedEventArgs> PositionChanged;
		public event EventHandler<AircraftSimulatorEventArgs> BeforeAircraftMove;
		public event EventHandler<AircraftSimulatorEventArgs> AfterAircraftMove;

		public GpsSimulator(OtherAircraftService otherAircraftService,
			TerrainElevationProvider terrainElevation, AtmosphericModelManager atmosphere, 
			EarthPosition startPosition, float altitude, float speed, float heading)
		{
			this.otherAircraftService = otherAircraftService;
			this.terrainElevation = terrainElevation;
			this.otherAircraft = new List<AircraftSimulator>();
			this.aircraft = new AircraftSimulator(terrainElevation, atmosphere, startPosition, altitude, speed, heading);
			this.aircraft.PositionChanged += OnSimulatedAircraftPositionChanged;
		}

		// Stop data going to Navigation layer if everything unplugged
		bool lostFix;
		public bool LostFix
		{
			get { return lostFix; }
			set 
			{
				if (value != lostFix)
				{
					lostFix = value;
					if (lostFix)
					{
						// Unsubscribing stops further fixes. The empty fix that follows makes
						// consumers drop the last known position.
						aircraft.PositionChanged -= OnSimulatedAircraftPositionChanged;
						// Clear information
						OnPositionChanged(new PositionChangedEventArgs(new NativeGpsPosition()));
					}
					else
					{
						aircraft.PositionChanged += OnSimulatedAircraftPositionChanged;
					}
				}
			}
		}

		protected virtual void OnBeforeAircraftMove(AircraftSimulatorEventArgs e)
		{
			if (BeforeAircraftMove != null) BeforeAircraftMove(this, e);
		}
		protected virtual void OnAfterAircraftMove(AircraftSimulatorEventArgs e)
		{
			if (AfterAircraftMove != null) AfterAircraftMove(this, e);
		}

		public void RemoveSimulatedAircraft(AircraftSimulator aircraft)
		{
			if (otherAircraft.Contains(aircraft))
			{
				otherAircraft.Remove(aircraft);
			}
		}

		public AircraftSimulator FindSimulatedAircraft(OtherAircraftIdentifier uniqueIdentifier)
		{
			// Only identifiers of the Simulated type can match. They are compared with the
			// aircraft's Number.
			if (uniqueIdentifier.Type != OtherAircraftIdentifierType.Simulated) return null;
			foreach (AircraftSimulator sa in otherAircraft)
			{
				if (sa.Number == (long)uniqueIdentifier.Value) return sa;
			}
			return null;
		}
		public AircraftSimulator SpawnOtherAircraft(EarthPosition position, float altitude, float track, AircraftSymbolType symbol, float verticalSpeedFpm, float speedKt)
		{
			// Other traffic is built without an atmosphere model, and track is passed as the
			// heading.
			AircraftSimulator sim = new AircraftSimulator(terrainElevation, null, position, altitude, speedKt, track);
			sim.SymbolType = symbol;
			// Numbers start at 1 and only increase, so a removed aircraft's number is never
			// reused.
			otherAircraftSeed++;
			sim.Number = otherAircraftSeed;
			sim.VerticalSpeedFpm = verticalSpeedFpm;
			otherAircraft.Add(sim);
			return sim;
		}

		public AircraftSimulator Aircraft
		{
			get { return aircraft; }
		}
		
		private void OnSimulatedAircraftPositionChanged(object sender, EventArgs e)
		{
			// An unknown position is sent with NaN coordinates and invalid flags. Altitude is
			// converted from feet to metres. Fixed DOP values of 1 make GpsServices rate the fix
			// Excellent with 20.5 m accuracy.
			Velocity velocity = aircraft.GetGroundSpeedAndTrack(aircraft.Heading, aircraft.Speed);
			NativeGpsPosition position = new NativeGpsPosition()
			{
				Latitude = (aircraft.Position == EarthPosition.Unknown) ? double.NaN : aircraft.Position.LatitudeInDegrees,
				LatitudeValid = (aircraft.Position != EarthPosition.Unknown),
				Longitude = (aircraft.Position == EarthPosition.Unknown) ? double.NaN : aircraft.Position.LongitudeInDegrees,
				LongitudeValid = (aircraft.Position != EarthPosition.Unknown),
				Speed = (float)velocity.Speed,
				SpeedValid = !double.IsNaN(velocity.Speed),
				Track = (float)velocity.Direction,
				TrackValid = !double.IsNaN(velocity.Direction),
				AltitudeMetres = aircraft.Altitude * 0.3048f,
				AltitudeValid = true,
				DateTime = DateTime.UtcNow,
				DateTimeValid = true,
				HorizontalDilutionOfPrecision = 1,
				HorizontalDilutionOfPrecisionValid = true,
				VerticalDilutionOfPrecision = 1,
				VerticalDilutionOfPrecisionValid = true,
				PositionDilutionOfPrecision = 1,
				PositionDilutionOfPrecisionValid = true,
			};

			OnPositionChanged(new PositionChangedEventArgs(position));
		}

		public NoLocationStatus GetNoLocationMessage(out string message, out string submessage)
		{
			submessage = null;
			if (lostFix)
			{
				message = "Seeking GPS Satellites";
			}
			else
			{
				message = "Waiting for Simulator";
			}
			return NoLocationStatus.NoFix;
		}

		public void DispatchOtherAircraftData()
		{
			// Every sighting is reported between BeginChanges and EndChanges, so the service
			// receives one batch per tick.
			otherAircraftService.BeginChanges();
			foreach (AircraftSimulator sim in otherAircraft)
			{
				// Each aircraft is advanced with an argument of 1000 once per tick before its
				// sighting is built. Its callsign is formed from its number.
				sim.Advance(1000);
				Velocity gs = sim.GetGroundSpeedAndTrack(sim.Heading, sim.Speed);
				OtherAircraftSighting sighting = new OtherAircraftSighting(
					new OtherAircraftIdentifier(OtherAircraftIdentifierType.Simulated, (uint)sim.Number),
					sim.SymbolType,
					sim.Altitude,
					sim.VerticalSpeedFpm,
					"SKD" + sim.Number,
					sim.Position,
					(float)gs.Direction, (float)gs.Speed);
				otherAircraftService.ReportPositionedTargetSighting(sighting);
			}
			otherAircraftService.EndChanges();
		}

		public void NotifyBeforeAircraftMove(AircraftSimulator simulatedAircraft)
		{
			OnBeforeAircraftMove(new AircraftSimulatorEventArgs(simulatedAircraft));
		}
		public void NotifyAfterAircraftMove(AircraftSimulator simulatedAircraft)
		{
			// Unless the fix is lost, a fix is sent after each move so the navigation layer sees
			// the new position before listeners of AfterAircraftMove run.
			if (!lostFix) OnSimulatedAircraftPositionChanged(this, EventArgs.Empty);
			OnAfterAircraftMove(new AircraftSimulatorEventArgs(simulatedAircraft));
		}

		public void OneSecondTimer()
		{
			DispatchOtherAircraftData();
		}

		public void DispatchOtherData()
		{
			// No need to do anything here
		}

		protected virtual void OnPositionChanged(PositionChangedEventArgs e)
		{
			if (PositionChanged != null) PositionChanged(this, e);
		}

		public bool SuspendUpdates
		{
			// Delegates to the own aircraft, which Close sets to null.
			get { return aircraft.SuspendUpdates; }
			set { aircraft.SuspendUpdates = value; }
		}

		public void Close()
		{
			if (aircraft != null)
			{
				// Stops the own aircraft and drops it. Later calls do nothing.
				aircraft.Stop();
				aircraft = null;
			}
		}
	}
}
