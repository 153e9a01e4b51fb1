using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Accepts update pulses telling of incoming signals from groundstations.
	/// </summary>
	internal class GroundstationMonitoring
	{
		private NavigationData navigationData;
		private List<Groundstation> groundstations;
		private IndependentTimer removalTimer;

		/// <summary>
		/// Signals that the groundstation details have changed.
		/// </summary>
		public event EventHandler GroundstationsChanged;

		/// <summary>
		/// Initialises a new instance of the GroundstationMonitoring class.
		/// </summary>
		/// <param name="navigationData">An object providing navigation information.</param>
		public GroundstationMonitoring(NavigationData navigationData)
		{
			this.navigationData = navigationData;
			groundstations = new List<Groundstation>();
			navigationData.NavigatingChanged += new EventHandler(OnNavigatingChanged);
			// Removal checks run every five seconds, and only while navigating; the handler on
			// NavigatingChanged switches the timer on and off.
			removalTimer = new IndependentTimer(TimeSpan.FromSeconds(5));
			removalTimer.Tick += new EventHandler(OnRemovalTimerTick);
		}

		/// <summary>
		/// Raises the event signalling the groundstation details have changed.
		/// </summary>
		/// <param name="e">Event parameters.</param>
		protected virtual void OnGroundstationsChanged(EventArgs e)
		{
			if (GroundstationsChanged != null)
				GroundstationsChanged(this, e);
		}

		/// <summary>
		/// Handles a change in the state of processing navigation information.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Event parameters.</param>
		private void OnNavigatingChanged(object sender, EventArgs e)
		{
			removalTimer.IsEnabled = navigationData.Navigating;
		}

		/// <summary>
		/// Handles the passage of time for removing lost groundstations.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Event parameters.</param>
		private void OnRemovalTimerTick(object sender, EventArgs e)
		{
			// A station is dropped once it has gone more than 30 seconds without a sighting. Its
			// older sighting history is trimmed to 60 seconds separately, so a kept station never
			// loses its most recent sighting.
			bool anyRemoved = groundstations.RemoveAll(s => (DateTime.UtcNow - s.LastSeen).TotalSeconds > 30) != 0;
			foreach (Groundstation groundstation in groundstations)
				groundstation.TrimOldSightings();

			// Trimming sightings alone raises no event; listeners hear only about stations added
			// or removed.
			if (anyRemoved)
				NotifyChange();
		}

		/// <summary>
		/// Gives an approximation of the number of groundstations in view.
		/// </summary>
		public int GroundstationCount
		{
			get
			{
				return groundstations.Count;
			}
		}

		/// <summary>
		/// Gives an approximation of the groundstations that are in view.
		/// </summary>
		public IEnumerable<Groundstation> Groundstations
		{
			get
			{
				// Yields the live list, so the caller must finish enumerating before the next
				// report or timer tick changes it, or the enumerator throws.
				foreach (Groundstation groundstation in groundstations)
					yield return groundstation;
			}
		}

		/// <summary>
		/// Fires a notification that the state contents have changed.
		/// </summary>
		private void NotifyChange()
		{
			OnGroundstationsChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Reports a set of positions in the last second.
		/// </summary>
		/// <param name="positions">The set of positions in the last second.</param>
		public void ReportGroundstationsInLastSecond(IEnumerable<EarthPosition> positions)
		{
			// Observe one point in time.
			DateTime now = DateTime.UtcNow;

			bool change = false;
			// The change event is raised at most once per batch, however many new stations it
			// contains.
			foreach (EarthPosition position in positions)
			{
				if (ReportGroundstation(position, now))
					change = true;
			}

			if (change)
				NotifyChange();
		}

		/// <summary>
		/// Reports a single position at a given time.
		/// </summary>
		/// <param name="position">The position of the signal, if there is one.</param>
		/// <param name="when">Time that the position was acquired.</param>
		/// <returns>True if there has been a change in the group of subscribed positions.</returns>
		private bool ReportGroundstation(EarthPosition position, DateTime when)
		{
			// Matching uses exact position equality. A station reported at a slightly different
			// position is added as a second station.
			foreach (Groundstation groundstation in groundstations)
				if (groundstation.Position == position)
				{
					groundstation.ReportSighting(when);
					// A repeat sighting changes only timing data, not the set of stations, so it
					// does not count as a change.
					return false;
				}

			Groundstation newStation = new Groundstation(position, when);
			groundstations.Add(newStation);
			return true;
		}
	}

	/// <summary>
	/// Represents and accumulates information about an observable groundstation with an ostensibly fixed location.
	/// </summary>
	internal class Groundstation
	{
		/// <summary>
		/// Position.
		/// </summary>
		public EarthPosition Position;

		/// <summary>
		/// Last time the station has been seen.
		/// </summary>
		public DateTime LastSeen;

		/// <summary>
		/// Sighting times.
		/// </summary>
		private List<DateTime> Sightings;

		/// <summary>
		/// Initialises a new instance of the Groundstation class.
		/// </summary>
		/// <param name="position">Position.</param>
		/// <param name="lastSighted">Last time of position receipt.</param>
		public Groundstation(EarthPosition position, DateTime lastSighted)
		{
			Position = position;
			// Routing the first sighting through ReportSighting creates the list and sets
			// LastSeen, so both are always set after construction.
			ReportSighting(lastSighted);
		}

		/// <summary>
		/// Reports a new sighting of the station.
		/// </summary>
		/// <param name="when">Time of the sighting.</param>
		public void ReportSighting(DateTime when)
		{
			LastSeen = when;
			if (Sightings == null)
				Sightings = new List<DateTime>(40);

			Sightings.Add(when);
		}

		/// <summary>
		/// Removes sightings that are over 60 seconds old.
		/// </summary>
		internal void TrimOldSightings()
		{
			// Can leave the list empty, but only for a station already past the 30 second removal
			// limit.
			Sightings.RemoveAll(s => (DateTime.UtcNow - s).TotalSeconds > 60);
		}

		/// <summary>
		/// Determines and returns the strength of groundstation observations.
		/// </summary>
		/// <returns>A groundstation strength value.</returns>
		public GroundstationStrength GetStrength()
		{
			// A new station with only one or two sightings is rated Good while its first sighting
			// is under 5 seconds old. Without this it would read Poor until it reached three
			// sightings.
			if (Sightings.Count == 1 || Sightings.Count == 2)
			{
				if ((DateTime.UtcNow - Sightings[0]).TotalSeconds < 5)
					return GroundstationStrength.Good;
			}

			// Three or more sightings in 5 seconds, about one per second on the reporting cadence,
			// means Good. Five in 15 seconds means Medium.
			if (GetSightingsInLast(TimeSpan.FromSeconds(5)) >= 3)
				return GroundstationStrength.Good;

			if (GetSightingsInLast(TimeSpan.FromSeconds(15)) >= 5)
				return GroundstationStrength.Medium;

			return GroundstationStrength.Poor;
		}

		/// <summary>
		/// Gets the number of position sightings in the last time period.
		/// </summary>
		/// <param name="span">the time period.</param>
		/// <returns>Number of sightings in the time period.</returns>
		private int GetSightingsInLast(TimeSpan span)
		{
			int sightings = 0;
			DateTime comparison = DateTime.UtcNow - span;
			foreach (DateTime sighting in Sightings)
				if (sighting > comparison)
					sightings++;

			return sightings;
		}
	}
}
