using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
	/// <summary>Represents a complete flight trip with one or more route journeys.</summary>
	public class Trip
	{
		IFlightModelDataSupply dataSupply;
		Aircraft aircraft;
		List<Journey> journeys;
		Journey selectedJourney;
		
		/// <summary>Occurs when the selected journey within the route has changed.</summary>
		/// <remarks>It is the responsibility of any code that changes to the selected journey to raise this event.</remarks>
		public event EventHandler<RouteChangeEventArgs> SelectedJourneyChanged;

		/// <summary>Occurs when any journey within the route has changed.</summary>
		/// <remarks>It is the responsibility of any code that changes the journey to raise this event.</remarks>
		public event EventHandler AnyJourneyChanged;
		
		/// <summary>Event occurs when the aircraft has been replaced with a new one.</summary>
		public event EventHandler AircraftChanged;

		/// <summary>Event occurs when a property on an Aircraft has changed.</summary>
		public event EventHandler AircraftPropertiesChanged;

		/// <summary>Occurs when journeys have been added or removed</summary>
		/// <remarks>It is the responsibility of any code that changes the journey to raise this event.</remarks>
		public event EventHandler JourneysChanged;
		
		/// <summary>Initializes a new instance of the Trip class.</summary>
		public Trip(IFlightModelDataSupply dataSupply)
		{
			if(dataSupply == null)
				throw new ArgumentNullException("dataSupply");
			this.dataSupply = dataSupply;
			journeys = new List<Journey>();
			// Journeys read the trip aircraft on creation, so the aircraft must be assigned first.
			Aircraft = Aircraft.Default; // Must set this before calling CreateJourney()
			// Setting SelectedJourney checks membership, and CreateJourney has already added the
			// journey to the list.
			SelectedJourney = CreateJourney(null, false);
		}
		
		/// <summary>Create and return a string representing the Start and End waypoints</summary>
		public string ToString(WaypointManager waypointManager)
		{
			if(waypointManager == null)
				throw new ArgumentNullException("waypointManager");

			// This assumes at least one journey exists. The constructor, Clear and RemoveJourney
			// keep one, except when RemoveJourney removes the last journey.
			if(Journeys[0].Start.Position != EarthPosition.Unknown && Journeys[Journeys.Count-1].Legs.Count > 0)
			{
				return waypointManager.GetPositionName(Journeys[0].Start.Position) + " - " + waypointManager.GetPositionName(Journeys[Journeys.Count-1].FinishPosition);
			}
			else	
				return string.Empty;
		}

		/// <summary>
		/// Calls nest through a counter. Suppressed events are remembered and raised once when the
		/// outermost EndBulkChanges runs.
		/// </summary>
		int bulkChangeCount = 0;
		bool bulkSuppressedSelectedJourneyChanged = false;
		bool bulkSuppressedAnyJourneyChanged = false;

		/// <summary>Suppresses all change events until EndBulkChange() is called.</summary>
		public void BeginBulkChanges()
		{
			bulkChangeCount++;

			// Only the outermost Begin resets the flags, so events suppressed at inner levels are
			// not lost.
			if(bulkChangeCount == 1)
			{
				bulkSuppressedSelectedJourneyChanged = false;
				bulkSuppressedAnyJourneyChanged = false;
			}
		}

		/// <summary>Resumes regular change events until EndBulkChange() is called.</summary>
		public void EndBulkChanges()
		{
			if(bulkChangeCount == 0)
				throw new InvalidOperationException();
			bulkChangeCount--;

			if(bulkChangeCount == 0)
			{
				if(bulkSuppressedSelectedJourneyChanged)
					OnSelectedJourneyChanged(new RouteChangeEventArgs(SelectedJourney, RouteChangeType.Geography));

				if(bulkSuppressedAnyJourneyChanged)
					OnAnyJourneyChanged(new RouteChangeEventArgs(SelectedJourney, RouteChangeType.Geography));
			}
		}

		/// <summary>Raises the JourneysChanged event.</summary>
		/// <param name="e">The event args passed to the event</param>
		protected virtual void OnJourneysChanged(EventArgs e)
		{
			if (JourneysChanged != null)
				JourneysChanged(this, e);
		}

		/// <summary>Removes all journeys and sets an empty default journey.</summary>
		public void Clear()
		{
			var simplePlanLevel = VerticalPosition.Invalid;
			// A lone journey's level is kept across Clear only while the aircraft is a
			// placeholder.
			if(journeys.Count == 1 && Aircraft.IsPlaceholder)
				simplePlanLevel = journeys[0].Level;
			
			foreach(Journey journey in journeys)
			{
				journey.RouteChanged -= OnJourneyRouteChanged;
				// Detach each journey so stale journeys stop raising events into this trip.
				journey.Trip = null;
			}
			
			journeys.Clear();
			SelectedJourney = CreateJourney(null, true);
			
			if(simplePlanLevel != VerticalPosition.Invalid)
				SelectedJourney.Level = simplePlanLevel;
			
			OnJourneysChanged(EventArgs.Empty);
		}

		/// <summary>Gets the list of journeys in the trip.</summary>
		public IList<Journey> Journeys
		{
			get { return journeys; }
		}

		public Journey CreateJourney(Journey after, bool setSelectedJourney)
		{
			Journey journey = new Journey(this);
			if(after != null)
			{
				int index = journeys.IndexOf(after);
				// If after is not in the list, IndexOf returns -1 and the new journey is inserted
				// at the front.
				journeys.Insert(index + 1, journey);
				journey.CourseType = after.CourseType;
			}
			else
			{
				journeys.Add(journey);
			}
			journey.RouteChanged += OnJourneyRouteChanged;
			
			if(setSelectedJourney)
			{
				selectedJourney = journey;
				OnSelectedJourneyChanged(new RouteChangeEventArgs(selectedJourney, RouteChangeType.Geography)); 
			}
			OnJourneysChanged(EventArgs.Empty);
			OnAnyJourneyChanged(EventArgs.Empty);

			return journey;
		}

		/// <summary>Removes the specified journey from the list of journeys.</summary>
		public void RemoveJourney(Journey journey)
		{
			if(journey == null)
				throw new ArgumentNullException("journey");

			journeys.Remove(journey);
			journey.RouteChanged -= OnJourneyRouteChanged;
			journey.Trip = null;
			
			if(selectedJourney == journey)
			{
				// This assumes another journey remains. Removing the only selected journey throws
				// here.
				selectedJourney = journeys[0];
				OnSelectedJourneyChanged(new RouteChangeEventArgs(selectedJourney, RouteChangeType.Geography));
			}
			
			OnJourneysChanged(EventArgs.Empty);
			OnAnyJourneyChanged(EventArgs.Empty);
		}

		protected virtual void OnAnyJourneyChanged(EventArgs e)
		{
			if(bulkChangeCount > 0)
			{
				bulkSuppressedAnyJourneyChanged = true;
			}
			else
			{
				if(AnyJourneyChanged != null)
					AnyJourneyChanged(this, e);
			}
		}
		
		void OnJourneyRouteChanged(object sender, RouteChangeEventArgs e)
		{
			OnAnyJourneyChanged(e);
			
			if(sender == SelectedJourney)
				OnSelectedJourneyChanged(e);
		}

		protected virtual void OnSelectedJourneyChanged(RouteChangeEventArgs e)
		{
			if(bulkChangeCount > 0)
			{
				bulkSuppressedSelectedJourneyChanged = true;
			}
			else
			{
				if(SelectedJourneyChanged != null)
					SelectedJourneyChanged(this, e);
			}
		}

		/// <summary>Gets the data supply used by this route.</summary>
		public IFlightModelDataSupply DataSupply
		{
			get { return dataSupply; }
		}

		/// <summary>Gets or sets the aircraft used by the trip.</summary>
		public Aircraft Aircraft
		{
			get { return aircraft; }
			set { 
				if(value == null)
					throw new ArgumentNullException("value");
				if(value != aircraft)
				{
					if(aircraft != null)
						aircraft.PropertiesChanged -= OnAircraftPropertiesChanged;
					aircraft = value; 
					if(aircraft != null)
						aircraft.PropertiesChanged += OnAircraftPropertiesChanged;
					OnAircraftChanged(EventArgs.Empty); 
					OnAircraftPropertiesChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>Raises the AircraftPropertiesChanged event.</summary>
		/// <param name="e">The event args passed to the event</param>
		protected virtual void OnAircraftPropertiesChanged(EventArgs e)
		{
			if (AircraftPropertiesChanged != null) 
				AircraftPropertiesChanged(this, e);
		}

		void OnAircraftPropertiesChanged(object sender, EventArgs e)
		{
			// Property changes reach journeys with true, while a replaced aircraft is reported
			// with false in OnAircraftChanged.
			foreach (Journey j in journeys)
				j.NotifyTripAircraftChanged(true);
			OnAircraftPropertiesChanged(e);
		}

		protected virtual void OnAircraftChanged(EventArgs e)
		{
			foreach(Journey j in journeys)
				j.NotifyTripAircraftChanged(false);

			if (AircraftChanged != null)
				AircraftChanged(this, e);
		}

		/// <summary>Gets or sets the currently selected journey in the trip.</summary>
		public Journey SelectedJourney
		{
			get { return selectedJourney; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				if (!journeys.Contains(value))
					throw new ArgumentOutOfRangeException("value");
				
				if (value != selectedJourney)
				{
					selectedJourney = value;
					OnAnyJourneyChanged(new RouteChangeEventArgs(selectedJourney, RouteChangeType.Geography));
					OnSelectedJourneyChanged(new RouteChangeEventArgs(selectedJourney, RouteChangeType.Geography));
				}
			}
		}

		/// <summary>Notifies all journeys of a change to the data supplied by the data supply.</summary>
		public void NotifyDataSupplyChanged()
		{
			foreach (Journey j in Journeys)
				j.NotifyDataSupplyChanged();
		}

		/// <summary>Joins two journeys at the specified turningpoint.</summary>
		/// <returns>A new journey if one was created, otherwise null.</returns>
		public Journey JoinJourneys(Turningpoint turningpoint)
		{
			if(turningpoint == null)
				throw new ArgumentNullException("turningpoint");
			
			Journey journey = turningpoint.Journey;
			// Validation happens before bulk changes begin, so a throw leaves the counter
			// balanced.
			if (!Journey.CanJoinAtTurningpoint(turningpoint))
				throw new InvalidOperationException();
			
			BeginBulkChanges();
			
			Journey startJourney = null;
			Journey endJourney = null;
			// Joining at a journey's start merges it into the previous journey. Any other point
			// merges the next journey into this one.
			if (turningpoint == journey.Start)
			{
				startJourney = journey.PreviousJourney;
				endJourney = journey;
			}
			else
			{
				startJourney = journey;
				endJourney = journey.NextJourney;
			}
			
			if (startJourney != null && endJourney != null)
			{
				startJourney.BeginBulkChanges();
				endJourney.BeginBulkChanges();
				
				foreach (RhumbLineLeg leg in endJourney.Legs)
				{
					// Legs get fresh turningpoints, because a turningpoint may finish only one
					// leg.
					startJourney.Legs.Add(new RhumbLineLeg(new Turningpoint(leg.Finish.Position), leg.Level) { CruiseProfile = leg.CruiseProfile});
				}
				
				// endJourney is removed while still inside its own bulk scope. Its EndBulkChanges
				// runs after detachment.
				journey.Trip.RemoveJourney(endJourney);
				
				endJourney.EndBulkChanges();
				startJourney.EndBulkChanges();
			}
			
			EndBulkChanges();			
			// Returns null when there is no neighbour to join, with nothing changed.
			return startJourney;
		}
		
		/// <summary>Splits a journey in two at the specified turningpoint.</summary>
		public void SplitJourney(Turningpoint turningpoint)
		{
			if(turningpoint == null)
				throw new ArgumentNullException("turningpoint");
			
			Journey journey = turningpoint.Journey;
			if(!journey.CanSplitAtTurningpoint(turningpoint))
				throw new InvalidOperationException();

			BeginBulkChanges();
			journey.BeginBulkChanges();
			
			List<RhumbLineLeg> legCopies = new List<RhumbLineLeg>();
			int thisLegIndex = journey.Legs.IndexOf(journey.Legs.FindLegFromFinishTurningpoint(turningpoint));
			
			int t = thisLegIndex + 1;
			// The loop removes legs at the same index until only the legs up to the split point
			// remain.
			while(journey.Legs.Count > t)
			{
				RhumbLineLeg leg = journey.Legs[t];
				// Copies keep only finish position, level and cruise profile. Override wind, MSA
				// and user names are dropped.
				legCopies.Add(new RhumbLineLeg(new Turningpoint(leg.Finish.Position), leg.Level) { CruiseProfile = leg.CruiseProfile });
				journey.Legs.RemoveAt(t);
			}
			
			var newJourney = journey.Trip.CreateJourney(journey, false);
			newJourney.BeginBulkChanges();
			// The new journey starts where the shortened one now finishes.
			newJourney.Start.Position = journey.FinishPosition;
			newJourney.CruiseProfile = journey.CruiseProfile; // Copy cruise profile
			foreach (RhumbLineLeg leg in legCopies)
				newJourney.Legs.Add(leg);
			newJourney.EndBulkChanges();
			
			journey.EndBulkChanges();
			
			EndBulkChanges();
		}

		/// <summary>Reverses the order of all journeys in the trip and all legs inside the journeys.</summary>
		public void Reverse()
		{
			BeginBulkChanges();
			
			foreach(Journey journey in Journeys)
				journey.Reverse();
			
			// Legs are reversed within each journey first, then the journey order is flipped.
			journeys.Reverse();
			EndBulkChanges();
		}
		
		/// <summary>Creates a snapshot that can be used for later undo</summary>
		internal List<JourneySnapshot> CreateSnapshot()
		{
			var snapShot = new List<JourneySnapshot>();
			foreach(var journey in journeys)
			{
				// Only positions and alternate presence are recorded. Levels and profiles are not
				// part of the snapshot.
				var snapshotJourney = new JourneySnapshot() { Alternate = journey.Alternate != null };
				foreach(var turningpoint in journey.AllTurningpoints)
					snapshotJourney.Positions.Add(turningpoint.Position);
				snapShot.Add(snapshotJourney);
			}
			return snapShot;
		}
	}
	
	/// <summary>Holds the positions of a journey and whether it has an alternate (no other data, this is a snapshot).</summary>
	internal class JourneySnapshot
	{
		public bool Alternate;
		public List<EarthPosition> Positions = new List<EarthPosition>();
		public override string ToString()
		{
			string[] posstrings = new string[Positions.Count];
			for(int t=0; t < posstrings.Length; t++)
				posstrings[t] = Positions[t].ToPlainString();
			
			return "Journey (" + string.Join(", ", posstrings) + " a: " + Alternate.ToString() + ")";
		}
	}
}
