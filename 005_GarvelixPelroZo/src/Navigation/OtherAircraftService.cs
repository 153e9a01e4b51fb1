/*
 * Tracks nearby traffic in three keyed collections: positioned aircraft, bearingless targets and
 * an ignore set. Incoming reports pass through the two Report methods. These drop the own
 * aircraft's code, reconcile TIS-B and ADS-B entries for the same code, store the sighting and
 * call NotifyChange. NotifyChange either raises the change at once or defers it while a
 * BeginChanges/EndChanges block is open. Each raised change recomputes the threat verdict of every
 * positioned aircraft before subscribers hear of it, and switches the one-second removal timer on
 * only while something is tracked. The timer drops entries whose last report is over five seconds
 * old.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Aviation;
using System.Diagnostics;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Service that provides access to Mode S traffic information.
	/// </summary>
	internal class OtherAircraftService
	{
		/// <summary>
		/// Raised when the list of tracked aircraft changes.
		/// </summary>
		public event EventHandler AircraftChanged;

		/// <summary>
		/// Raised whenever <see cref="TrafficReceived"/> changes.
		/// </summary>
		public event EventHandler TrafficReceivedChanged;

		/// <summary>
		/// Source of the vertical and lateral thresholds used by CalculateThreatAnalysis.
		/// </summary>
		private OtherAircraftThreatOptions options = OtherAircraftThreatOptions.Instance;
	
		/// <summary>
		/// Creates a new instance of <see cref="OtherAircraftService"/>.
		/// </summary>
		public OtherAircraftService(Trip trip, NavigationData navigationData, SituationService situationService)
		{
			this.trip = trip;
			this.navigationData = navigationData;
			this.situationService = situationService;

			aircraftDictionary = new Dictionary<OtherAircraftIdentifier, OtherAircraft>();
			bearinglessTargets = new Dictionary<OtherAircraftIdentifier, BearinglessTarget>();
			// Used as a set: the stored value is always true and only key presence matters.
			ignoredAircraft = new Dictionary<OtherAircraftIdentifier, bool>();

			navigationData.NavigatingChanged += OnNavigatingChanged;

			// Ticks every second, and OnAircraftChanged switches it on or off, so stale entries
			// are purged within about a second of passing the five-second limit.
			removalTimer = new IndependentTimer(TimeSpan.FromSeconds(1.0f));
			removalTimer.Tick += OnRemovalTimerTick;
		}

		/// <summary>
		/// Remove the ignore on a specific aircraft.
		/// </summary>
		public void ClearIgnoreAircraft(OtherAircraftIdentifier identifier)
		{
			// Notifies only when an entry was actually removed, so the next threat pass includes
			// the aircraft again.
			if (ignoredAircraft.ContainsKey(identifier))
			{
				ignoredAircraft.Remove(identifier);
				NotifyChange();
			}
		}

		/// <summary>
		/// Returns true if an aircraft is currently being ignored.
		/// </summary>
		public bool IsAircraftIgnored(OtherAircraftIdentifier identifier)
		{
			return ignoredAircraft.ContainsKey(identifier);
		}

		/// <summary>
		/// Sets a particular aircraft identifier as part of the ignore list.
		/// </summary>
		public void SetIgnoreAircraft(OtherAircraftIdentifier identifier, bool ignore)
		{
			if (ignore)
			{
				if (!ignoredAircraft.ContainsKey(identifier))
				{
					ignoredAircraft[identifier] = ignore;
					NotifyChange();
				}
			}
			else
			{
				if (ignoredAircraft.ContainsKey(identifier))
				{
					ignoredAircraft.Remove(identifier);
					NotifyChange();
				}
			}
		}

		/// <summary>
		/// A change of navigation state starts afresh: TrafficReceived drops to false and every
		/// ignore is cleared. No NotifyChange follows, so existing verdicts stand until the next
		/// change.
		/// </summary>
		private void OnNavigatingChanged(object sender, EventArgs e)
		{
			TrafficReceived = false;
			ignoredAircraft.Clear();
		}

		/// <summary>
		/// Raises the <see cref="TrafficReceivedChanged"/> event.
		/// </summary>
		protected virtual void OnTrafficReceivedChanged(EventArgs e)
		{
			TrafficReceivedChanged?.Invoke(this, e);
		}

		/// <summary>
		/// True if at least one traffic report has been received.
		/// </summary>
		public bool TrafficReceived
		{
			get
			{
				return trafficReceived;
			}
			private set
			{
				// Raises TrafficReceivedChanged only on a real transition, so repeated reports do
				// not fire it again.
				if (value != trafficReceived)
				{
					trafficReceived = value;
					OnTrafficReceivedChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Resets <see cref="TrafficReceived"/>. Whilst stays false until the next traffic report is received.
		/// </summary>
		public void ResetTrafficReceived()
		{
			TrafficReceived = false;
		}

		private void CalculateThreatTimes()
		{
			// Without valid own-ship data no verdict is recomputed, and each aircraft keeps the
			// one from its last pass.
			if (!navigationData.AllValid)
				return;

			foreach (OtherAircraft otherAircraft in AircraftWithPosition)
			{
				var result = CalculateThreatAnalysis(navigationData, otherAircraft, out var debugData);

				result.DebugData = debugData;

				otherAircraft.ThreatAnalysis = result;

			}
		}

		/// <summary>
		/// Ignored aircraft and surface vehicles are never threats. The closing velocity is
		/// own-ship velocity along angle 0 added to the intruder's velocity at its track relative
		/// to own track. The intruder is first dead-reckoned from its last report to the present,
		/// then both aircraft are projected forward by tauHorizontal seconds.
		/// </summary>
		private AircraftThreatAnalysis CalculateThreatAnalysis(NavigationData navigationData, OtherAircraft aircraft, out EarthPosition[] debugData)
		{
			debugData = null;

			if (IsAircraftIgnored(aircraft.UniqueIdentifier))
				return AircraftThreatAnalysis.NoThreat;

			if (!IsAddressTypeConsideredForThreatAnalysis(aircraft.UniqueIdentifier.Type))
				return AircraftThreatAnalysis.NoThreat;

			var ownShipVelocity = new Velocity(0, navigationData.Speed);
			var closingLateralVelocity = Velocity.Add(new Velocity(aircraft.LastSighting.Track - navigationData.Track, aircraft.LastSighting.GroundSpeed), ownShipVelocity);
			// Moves the intruder along its track by ground speed times report age in hours; for
			// example 120 and a 3 s old report gives 120 * 3/3600 = 0.1 distance units.
			var predictedAircraftPosition = GreatCircle.CalculatePosition(aircraft.LastSighting.Position, aircraft.LastSighting.Track, aircraft.LastSighting.GroundSpeed * aircraft.LastSighting.Age.TotalHours);

			var separationDistance = GreatCircle.CalculateDistance(navigationData.Position, predictedAircraftPosition);
			// Time to cover the current separation at the closing speed, scaled by 3600 from hours
			// to seconds; for example 2 units at 240 gives 2/240*3600 = 30 s.
			var tauHorizontal = (separationDistance / closingLateralVelocity.Speed) * 60.0f * 60.0f;

			// An intruder more than 1500 ft above or below that is not closing vertically (its
			// climb rate is not converging on own vertical speed) is rejected before any
			// projection.
			if (aircraft.LastSighting.Altitude > navigationData.Altitude + options.InterestVerticalProximity && aircraft.LastSighting.ClimbRate >= navigationData.VerticalSpeed)
				return AircraftThreatAnalysis.NoThreat;
			if (aircraft.LastSighting.Altitude < navigationData.Altitude - options.InterestVerticalProximity && aircraft.LastSighting.ClimbRate <= navigationData.VerticalSpeed)
				return AircraftThreatAnalysis.NoThreat;

			// Rates are per minute, so dividing by 60 gives feet per second over tau seconds; for
			// example own 1000 ft climbing 600 fpm with tau 30 gives 1000 + 10*30 = 1300 ft.
			var predictedOwnShipAltitude = navigationData.Altitude + ((float)navigationData.VerticalSpeed / 60.0f) * tauHorizontal;
			var predictedOtherAircraftAltitude = aircraft.LastSighting.Altitude + (aircraft.LastSighting.ClimbRate / 60.0f) * tauHorizontal;

			var verticalProximity = Math.Abs(predictedOtherAircraftAltitude - predictedOwnShipAltitude);

			if (verticalProximity > options.InterestVerticalProximity)
				return AircraftThreatAnalysis.NoThreat;

			// Speed divided by 3600 gives distance per second, so both aircraft are carried
			// forward by the same tau seconds.
			var ownshipFuturePos = GreatCircle.CalculatePosition(navigationData.Position, navigationData.Track, ((navigationData.Speed / 60.0f) / 60.0f) * tauHorizontal);

			var aircraftFuturePos = GreatCircle.CalculatePosition(predictedAircraftPosition, aircraft.LastSighting.Track, ((aircraft.LastSighting.GroundSpeed / 60.0f) / 60.0f) * tauHorizontal);

			// Despite its name, tauCpa holds the distance between the two projected positions.
			// Above 2 rules out any threat, and the 0.5 and 1.0 limits below gate Urgent and
			// Important.
			var tauCpa = GreatCircle.CalculateDistance(ownshipFuturePos, aircraftFuturePos) / 1.0f;

			if (tauCpa > 2)
			{
				return AircraftThreatAnalysis.NoThreat;
			}

			// Vertical separation between 600 and 1500 ft can reach only LowLevel, and then only
			// when current separation is under 3.
			if (verticalProximity > options.AlertVerticalProximity)
			{
				if (separationDistance < options.InterestLateralProximityNm)
					return new AircraftThreatAnalysis(AircraftThreatType.LowLevel, closingLateralVelocity, tauHorizontal);
				return AircraftThreatAnalysis.NoThreat;
			}

			GetThresholdTaus(closingLateralVelocity.Speed, out var importantTau, out var urgentTau, out var notifyTau);

			// Checked most severe first, so an aircraft that meets several bands takes the worst
			// one. Severity is tauHorizontal, so a smaller value means a nearer encounter.
			if (tauHorizontal <= urgentTau && tauCpa < 0.5f)
				return new AircraftThreatAnalysis(AircraftThreatType.Urgent, closingLateralVelocity, tauHorizontal);
			else if (tauHorizontal <= importantTau && tauCpa < 1.0f)
				return new AircraftThreatAnalysis(AircraftThreatType.Important, closingLateralVelocity, tauHorizontal);
			else if (tauHorizontal <= notifyTau && separationDistance < options.InterestLateralProximityNm)
				return new AircraftThreatAnalysis(AircraftThreatType.LowLevel, closingLateralVelocity, tauHorizontal);

			return AircraftThreatAnalysis.NoThreat;
		}

		private bool IsAddressTypeConsideredForThreatAnalysis(OtherAircraftIdentifierType type)
		{
			if (type == OtherAircraftIdentifierType.SurfaceVehicle)
				return false;

			return true;
		}

		private void GetThresholdTaus(double closingSpeed, out double importantTau, out double urgentTau, out double notifyTau)
		{
			// https://en.wikipedia.org/wiki/Traffic_collision_avoidance_system#Collision_risk

			if (closingSpeed < 30.0f)
			{
				// 1.2.3 - Though table only specifies up to 30 closing speed.
				urgentTau = 60.0f;
			}
			else if (closingSpeed < 100.0f)
			{
				// Between 30 and 100, urgentTau falls linearly from 60 to 30. For example, closing
				// speed 65 gives 35/70 = 0.5, inverted to 0.5, so urgentTau = 45 and the other two
				// are 90 and 180.
				var dv0_interp = (closingSpeed - 30.0f) / (100.0f - 30.0f);
				dv0_interp = Math.Min(Math.Max(dv0_interp, 0), 1.0f);

				dv0_interp = 1.0f - dv0_interp;

				urgentTau = 30.0f + dv0_interp * (60.0f - 30.0f);
			}
			else
			{
				urgentTau = 30.0f;
			}

			// The important and notify thresholds are fixed multiples of the urgent one.
			importantTau = urgentTau * 2;
			notifyTau = urgentTau * 4;
		}

		/// <summary>
		/// Removes aircraft and targets that haven't been reported for 5 seconds
		/// </summary>
		private void OnRemovalTimerTick(object sender, EventArgs e)
		{
			// Stale keys are collected first, because removing from a Dictionary while enumerating
			// it throws. The list is only allocated once something is stale, and an empty array
			// stands in when it is null.
			List<OtherAircraftIdentifier> removalList = null;

			foreach (var kvp in aircraftDictionary)
			{
				var age = kvp.Value.LastSighting.Age;
				
				if (age.TotalSeconds > 5.0f)
				{
					if (removalList == null)
						removalList = new List<OtherAircraftIdentifier>();
					removalList.Add(kvp.Key);
				}
			}

			foreach (var identifier in removalList ?? (IEnumerable<OtherAircraftIdentifier>)new OtherAircraftIdentifier[0])
			{
				aircraftDictionary.Remove(identifier);
			}

			bool aircraftChanged = removalList != null && removalList.Count != 0;
			// The variable is reused for the bearingless pass, so it is reset here to keep the
			// first pass's keys out of the second count.
			removalList = null;

			foreach (var kvp in bearinglessTargets)
			{
				var age = kvp.Value.Age;
				if (age.TotalSeconds > 5.0f)
				{
					if (removalList == null)
						removalList = new List<OtherAircraftIdentifier>();
					removalList.Add(kvp.Key);
				}
			}

			foreach (var identifier in removalList ?? (IEnumerable<OtherAircraftIdentifier>)new OtherAircraftIdentifier[0])
			{
				bearinglessTargets.Remove(identifier);
			}

			bool bearinglessChanged = removalList != null && removalList.Count != 0;

			// Both passes share one notification, so a purge raises at most one change.
			if (aircraftChanged || bearinglessChanged)
				NotifyChange();
		}

		/// <summary>
		/// Raises the <see cref="AircraftChanged"/> event.
		/// </summary>
		protected virtual void OnAircraftChanged(EventArgs e)
		{
			// Verdicts are refreshed before the event, so handlers always read current threat
			// analyses.
			CalculateThreatTimes();

			// When the last entry is purged the timer stops; the next report restarts it through
			// NotifyChange, or at EndChanges inside a bulk block.
			removalTimer.IsEnabled = aircraftDictionary.Count != 0 || bearinglessTargets.Count != 0;

			AircraftChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Gets the number of aircraft currently being tracked.
		/// </summary>
		public int AircraftCount
		{
			get
			{
				return aircraftDictionary.Count;
			}
		}

		/// <summary>
		/// Gets the <see cref="BearinglessTarget"/>s currently being tracked.
		/// </summary>
		public IEnumerable<BearinglessTarget> BearinglessTargets
		{
			get
			{
				// A live view of the dictionary: enumerating it while reports are being added or
				// removed throws.
				return bearinglessTargets.Values;
			}
		}

		/// <summary>
		/// Gets the aircraft with positional data available.
		/// </summary>
		public IEnumerable<OtherAircraft> AircraftWithPosition
		{
			get
			{
				return aircraftDictionary.Values;
			}
		}

		/// <summary>
		/// Reports a bearingless traffic target.
		/// </summary>
		public void ReportBearinglessTargetSighting(BearinglessTarget sighting)
		{
			// A nonzero own hex code filters out ADS-B reports of the own aircraft; with code 0,
			// nothing is filtered.
			if (trip != null)
			{
				Debug.Assert(trip != null);
				if (trip.Aircraft.HexCodeNumber != 0)
				{
					if (sighting.UniqueIdentifier.Type == OtherAircraftIdentifierType.AdsBIcao)
					{
						if (sighting.UniqueIdentifier.Value == trip.Aircraft.HexCodeNumber)
							return;
					}
				}
			}

			// A target that is now reported without bearing loses its positioned entry, so it is
			// never shown twice.
			if (aircraftDictionary.ContainsKey(sighting.UniqueIdentifier))
			{
				aircraftDictionary.Remove(sighting.UniqueIdentifier);
			}

			// Only one bearingless target is ever held: the newest report replaces any previous
			// one, even under a different identifier.
			bearinglessTargets.Clear();

			bearinglessTargets[sighting.UniqueIdentifier] = sighting;

			NotifyChange();
			// Set after NotifyChange, so on the first report AircraftChanged handlers still see
			// TrafficReceived as false.
			TrafficReceived = true;
		}

		/// <summary>
		/// Reports a traffic target.
		/// </summary>
		public void ReportPositionedTargetSighting(OtherAircraftSighting sighting)
		{
			if (trip != null)
			{
				Debug.Assert(trip != null);
				if (trip.Aircraft.HexCodeNumber != 0)
				{
					if (sighting.UniqueIdentifier.Type == OtherAircraftIdentifierType.AdsBIcao)
					{
						if (sighting.UniqueIdentifier.Value == trip.Aircraft.HexCodeNumber)
							return;
					}
					if (sighting.UniqueIdentifier.Type == OtherAircraftIdentifierType.TisBIcao)
					{
						if (sighting.UniqueIdentifier.Value == trip.Aircraft.HexCodeNumber)
							return;
					}
				}
			}

				// The reverse of the bearingless case: a positioned report drops any bearingless
				// entry under the same identifier.
				bearinglessTargets.Remove(sighting.UniqueIdentifier);

			// Handle switching between TIS-B and ADS-B for a specific aircraft.
			if (sighting.UniqueIdentifier.Type == OtherAircraftIdentifierType.TisBIcao)
			{
				var adsbIdentifier = new OtherAircraftIdentifier(OtherAircraftIdentifierType.AdsBIcao, sighting.UniqueIdentifier.Value);

				// An ADS-B entry reported within the last 5 s outranks TIS-B for the same code; an
				// older one is replaced by the TIS-B entry.
				if (aircraftDictionary.TryGetValue(adsbIdentifier, out var foundAircraft))
				{
					if (foundAircraft.LastSighting.Age.TotalSeconds < 5.0f)
					{
						// ignore TIS-B reports for an aircraft that is reporting ADS-B info...
						return;
					}
					else
					{
						// Remove the ADS-B report and use the TIS-B report instead.
						aircraftDictionary.Remove(adsbIdentifier);
					}
				}
			}
			else if (sighting.UniqueIdentifier.Type == OtherAircraftIdentifierType.AdsBIcao)
			{
				var tisbIdentifier = new OtherAircraftIdentifier(OtherAircraftIdentifierType.TisBIcao, sighting.UniqueIdentifier.Value);
				// An ADS-B report always displaces a TIS-B entry with the same code.
				aircraftDictionary.Remove(tisbIdentifier);
			}

			// A known aircraft gets the sighting appended to its ring buffer; an unknown one gets
			// a new record.
			if (aircraftDictionary.TryGetValue(sighting.UniqueIdentifier, out var aircraft))
			{
				aircraft.ReportSighting(sighting);
			}
			else
			{
				aircraftDictionary[sighting.UniqueIdentifier] = new OtherAircraft(sighting);
			}

			NotifyChange();
			TrafficReceived = true;
		}

		/// <summary>
		/// Returns the specified aircraft - or null if it is unknown.
		/// </summary>
		public OtherAircraft FindAircraft(OtherAircraftIdentifier identifier)
		{
			if (aircraftDictionary.TryGetValue(identifier, out var aircraft))
			{
				return aircraft;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Notifies only if the aircraft was tracked; any later report for it adds it back.
		/// </summary>
		public void RemoveAircraft(OtherAircraftIdentifier identifier)
		{
			if (aircraftDictionary.ContainsKey(identifier))
			{
				aircraftDictionary.Remove(identifier);
				NotifyChange();
			}
		}

		/// <summary>
		/// Inside a bulk block the change is only recorded, and EndChanges raises it once.
		/// </summary>
		private void NotifyChange()
		{
			if (bulkChangeCount == 0)
				OnAircraftChanged(EventArgs.Empty);
			else
				bulkChangesMade = true;
		}

		/// <summary>
		/// Set aircraft list changes can be committed in bulk.
		/// </summary>
		public void BeginChanges()
		{
			// Blocks can nest, and the pending flag resets only when the outermost block opens.
			++bulkChangeCount;

			if (bulkChangeCount == 1)
				bulkChangesMade = false;
		}

		/// <summary>
		/// Commit changes to aircraft list.
		/// </summary>
		public void EndChanges()
		{
			// An EndChanges without a matching BeginChanges throws instead of driving the count
			// negative.
			if (bulkChangeCount <= 0)
				throw new InvalidOperationException();

			--bulkChangeCount;

			// Only the outermost EndChanges raises the change, and only if a change was recorded
			// meanwhile.
			if (bulkChangeCount == 0)
			{
				if (bulkChangesMade)
					OnAircraftChanged(EventArgs.Empty);
			}
		}

		private Trip trip;
		private NavigationData navigationData;
		private SituationService situationService;

		private Dictionary<OtherAircraftIdentifier, OtherAircraft> aircraftDictionary;
		private Dictionary<OtherAircraftIdentifier, BearinglessTarget> bearinglessTargets;

		/// <summary>
		/// Depth of open BeginChanges blocks; zero means changes are raised immediately.
		/// </summary>
		private int bulkChangeCount;
		private bool bulkChangesMade;
		private bool trafficReceived;

		private IndependentTimer removalTimer;
		private Dictionary<OtherAircraftIdentifier, bool> ignoredAircraft;
	}
}
