/*
 * Builds an in-flight snapshot of radio information around the current position: a QNH from the
 * nearest recent METAR, frequencies split into those that apply now and those further along the
 * route, nearby ATIS while flying, and takeoff, landing and alternate aerodrome frequencies when
 * those aerodromes are close enough. Create calls FindPressureSetting and GatherCommFrequencies,
 * then splits, annotates and extends their results. The static dummyFis placeholder is the entity
 * under which fallback radar frequencies are grouped. GetEtaOrAta and
 * FindAirspaceInApproachingFeatures are separate static helpers that read navigation services or
 * penetration results.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Holds the result of Create. The first four properties are fixed at construction, while the
	/// three aerodrome containers are assigned afterwards by Create and stay null when their
	/// aerodrome does not qualify.
	/// </summary>
	internal class LivePilotLog
	{
		public PlogFrequency PressureSetting { get; private set; }
		public CommFrequencyContainer[] NowFrequencies { get; private set; }
		public CommFrequencyContainer[] NextFrequencies { get; private set; }
		public PlogFrequency[] NearbyAtis { get; private set; }

		public CommFrequencyContainer TakeoffFrequencies { get; set; }
		public CommFrequencyContainer LandingFrequencies { get; set; }
		public CommFrequencyContainer AlternateFrequencies { get; set; }

		private LivePilotLog(PlogFrequency pressureSetting, CommFrequencyContainer[] nowFrequencies,
			CommFrequencyContainer[] nextFrequencies, PlogFrequency[] nearbyAtis)
		{
			this.PressureSetting = pressureSetting;
			this.NowFrequencies = nowFrequencies;
			this.NextFrequencies = nextFrequencies;
			this.NearbyAtis = nearbyAtis;
		}

		/// <summary>
		/// Placeholder FIS airspace with a small circular geometry, used by GatherCommFrequencies
		/// as the entity for the nearby radar services container when no real FIS airspace is
		/// found.
		/// </summary>
		private static AirspaceEntity dummyFis = new AirspaceEntity(AirspaceType.FIS, AirspaceClassification.Unknown, AirspaceActive.Unspecified,
			AirspaceApplicability.Unspecified, string.Empty, string.Empty, "FIS", string.Empty, string.Empty, string.Empty,
			new CircleGeometry(EarthPosition.SkyDemon, 1.0), new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.Unlimited));

		/// <summary>
		/// Only navigationServices is checked for null. tafMetarContainer is dereferenced in
		/// FindPressureSetting, and only when an aerodrome with an ICAO entity is within range.
		/// </summary>
		public static LivePilotLog Create(NavigationServices navigationServices, TafMetarContainer tafMetarContainer)
		{
			if (navigationServices == null)
			{
				throw new ArgumentNullException("navigationServices");
			}

			EarthPosition lastKnownPosition = navigationServices.LastKnownPosition;

			PlogFrequency pressureEntity = null;
			Aerodrome bestAirfield;
			float pressure = FindPressureSetting(navigationServices.DataManager, tafMetarContainer, lastKnownPosition, out bestAirfield);
			// NaN means no qualifying METAR was found, so PressureSetting stays null.
			// FindPressureSetting sets bestAirfield together with every non-NaN pressure, so
			// bestAirfield.Name has a value here.
			if (float.IsNaN(pressure) == false)
			{
				pressureEntity = new PlogFrequency
				{
					Callsign = "QNH (" + bestAirfield.Name + ")",
					FormattedFrequency = FormattingOptions.Default.FormatPressure(pressure)
				};
			}

			// Where penetration results exist, GatherCommFrequencies has already rebased
			// DistanceAlongRoute to the current position and clamped it at 0.0.
			CommFrequencyContainer[] nowAndNextFrequencies = PilotLogFrequencies.SortAndMergeCommFrequencyContainers(GatherCommFrequencies(navigationServices, lastKnownPosition));
			List<CommFrequencyContainer> nowFrequencies = new List<CommFrequencyContainer>();
			List<CommFrequencyContainer> nextFrequencies = new List<CommFrequencyContainer>();
			foreach (CommFrequencyContainer frequencyContainer in nowAndNextFrequencies)
			{
				// Exact comparison with 0.0 works because the clamp uses Math.Max(..., 0.0), which
				// yields exactly zero for anything already reached.
				if (frequencyContainer.DistanceAlongRoute == 0.0)
				{
					nowFrequencies.Add(frequencyContainer);
				}
				else
				{
					nextFrequencies.Add(frequencyContainer);
				}
			}

			foreach (CommFrequencyContainer frequencyContainer in nextFrequencies)
			{
				string detailsText = FormattingOptions.Default.FormatDistance(frequencyContainer.DistanceAlongRoute);
				// Time is only added at speeds of 10 or more. At speed 0 the division would give
				// infinity, and TimeSpan.FromHours would throw. Example: a distance of 30 at speed
				// 120 gives FromHours(0.25), which is 15 minutes.
				if (navigationServices.NavigationData.Speed >= 10f)
				{
					TimeSpan time = TimeSpan.FromHours(frequencyContainer.DistanceAlongRoute / navigationServices.NavigationData.Speed);
					detailsText += ", " + FormattingOptions.Default.FormatTimeSpan(time, false);
				}
				frequencyContainer.Details = detailsText;
			}

			List<PlogFrequency> atisFrequencies = new List<PlogFrequency>();
			// ATIS is listed only while the situation is Flying and the position is valid. Every
			// ATIS-designated station of each aerodrome inside the 25.0 radius passed to
			// FindWithin is added, so one aerodrome can contribute several entries.
			if (navigationServices.SituationService.Situation == FlightSituation.Flying && EarthPosition.IsValid(lastKnownPosition))
			{
				foreach (Aerodrome aerodrome in navigationServices.DataManager.WaypointManager.AerodromeManager.FindWithin(lastKnownPosition, 25.0))
				{
					foreach (RadioStation radioStation in aerodrome.RadioServices)
					{
						if (radioStation.Designation != "ATIS")
						{
							continue;
						}
						PlogFrequency atisFrequency = new PlogFrequency
						{
							RadioService = radioStation,
							Callsign = aerodrome.FriendlyNameAndIdentifier,
							FormattedFrequency = RadioService.FormatFrequency(radioStation.FrequencyMhz, false)
						};
						atisFrequencies.Add(atisFrequency);
					}
				}
			}

			LivePilotLog livePilotLog = new LivePilotLog(pressureEntity, nowFrequencies.ToArray(),
				nextFrequencies.ToArray(), atisFrequencies.ToArray());

			// Without a valid position, none of the takeoff, landing or alternate containers are
			// built, and those three properties stay null.
			if (EarthPosition.IsValid(lastKnownPosition))
			{
				Journey journey = navigationServices.PlanningServices.Trip.SelectedJourney;
				// With no legs planned, the local flight centre stands in for both start and
				// finish, so the same aerodrome can produce both takeoff and landing frequencies.
				EarthPosition startPosition = (journey.Legs.Count > 0) ?
					journey.Start.Position : navigationServices.PlanningServices.LocalFlightCentre;

				if (EarthPosition.IsValid(startPosition))
				{
					Aerodrome startAerodrome = navigationServices.DataManager.WaypointManager.AerodromeManager.FindAt(startPosition);
					// Takeoff requires the start aerodrome to be strictly closer than 10.0, which
					// is tighter than the 50.0 used for landing and alternate. Aerodromes without
					// radio services are skipped.
					if (startAerodrome != null && startAerodrome.RadioServices.Length > 0 &&
						GreatCircle.CalculateDistance(startAerodrome.Position, lastKnownPosition) < 10.0)
					{
						livePilotLog.TakeoffFrequencies = new CommFrequencyContainer(PlogFrequencyEntity.Create(startAerodrome)) {DistanceAlongRoute = 0.0};
						// Every station of the aerodrome is added with no filtering by
						// designation, unlike the ATIS and radar lists.
						foreach (RadioStation radioStation in startAerodrome.RadioServices)
						{
							livePilotLog.TakeoffFrequencies.Frequencies.Add(PlogFrequency.FromRadioService(radioStation, true));
						}
					}
				}

				EarthPosition endPosition = (journey.Legs.Count > 0) ?
					journey.FinishPosition : navigationServices.PlanningServices.LocalFlightCentre;
				if (EarthPosition.IsValid(endPosition))
				{
					Aerodrome endAerodrome = navigationServices.DataManager.WaypointManager.AerodromeManager.FindAt(endPosition);
					if (endAerodrome != null && endAerodrome.RadioServices.Length > 0 &&
						GreatCircle.CalculateDistance(endAerodrome.Position, lastKnownPosition) <= 50.0)
					{
						livePilotLog.LandingFrequencies = new CommFrequencyContainer(PlogFrequencyEntity.Create(endAerodrome)) {DistanceAlongRoute = 99.0};
						// Details holds the straight-line distance from the current position to
						// the aerodrome, not a distance along the route.
						livePilotLog.LandingFrequencies.Details = FormattingOptions.Default.FormatDistance(GreatCircle.CalculateDistance(endAerodrome.Position, lastKnownPosition));
						foreach (RadioStation radioStation in endAerodrome.RadioServices)
						{
							livePilotLog.LandingFrequencies.Frequencies.Add(PlogFrequency.FromRadioService(radioStation, true));
						}
					}
				}

				// A journey without an alternate falls back to EarthPosition.Unknown and relies on
				// IsValid to skip the lookup.
				EarthPosition alternatePosition = (journey.Alternate != null) ?
					journey.Alternate.Finish.Position : EarthPosition.Unknown;
				if (EarthPosition.IsValid(alternatePosition))
				{
					Aerodrome altAerodrome = navigationServices.DataManager.WaypointManager.AerodromeManager.FindAt(alternatePosition);
					if (altAerodrome != null && altAerodrome.RadioServices.Length > 0 &&
						GreatCircle.CalculateDistance(altAerodrome.Position, lastKnownPosition) <= 50.0)
					{
						livePilotLog.AlternateFrequencies = new CommFrequencyContainer(PlogFrequencyEntity.Create(altAerodrome)) {DistanceAlongRoute = 99.0};
						livePilotLog.AlternateFrequencies.Details = FormattingOptions.Default.FormatDistance(GreatCircle.CalculateDistance(altAerodrome.Position, lastKnownPosition));
						foreach (RadioStation radioStation in altAerodrome.RadioServices)
						{
							livePilotLog.AlternateFrequencies.Frequencies.Add(PlogFrequency.FromRadioService(radioStation, true));
						}
					}
				}
			}

			return livePilotLog;
		}

		/// <summary>
		/// Collects frequencies for the airspace the route passes through, rebased to the current
		/// position. When no FIS airspace is among them, it adds a radar-service container from the
		/// nearest suitable aerodrome.
		/// </summary>
		private static List<CommFrequencyContainer> GatherCommFrequencies(NavigationServices navigationServices, EarthPosition lastKnownPosition)
		{
			List<CommFrequencyContainer> communicationFrequencies = new List<CommFrequencyContainer>();

			if (navigationServices.PenetrationCalculation.Results != null)
			{
				InFlightParameters parameters = (InFlightParameters) navigationServices.PenetrationCalculation.Results.Parameters;
				// Holds how far the aircraft has moved since the position stored in the
				// calculation parameters. It stays 0.0 when the parameters are not aligned with
				// current navigation data, which leaves distances as calculated.
				double distanceTravelled = 0.0;
				if (parameters.IsCurrentDataAligned(navigationServices.NavigationData))
				{
					distanceTravelled += GreatCircle.CalculateDistance(parameters.Position, navigationServices.NavigationData.Position);
				}

				HashSet<RadioService> radioServices = new HashSet<RadioService>();
				if (navigationServices.PenetrationCalculation.Results != null)
				{
					PilotLogFrequencies.GatherPenetratedAirspaceAndRadioFrequencies(navigationServices.PenetrationCalculation.Results,
						communicationFrequencies, radioServices, PassingOverlapType.StartsInside);
				}

				foreach (CommFrequencyContainer container in communicationFrequencies)
				{
					// Makes distances relative to now and clamps anything already reached to 0.0.
					// Example: a container at 12.0 with 5.0 travelled becomes 7.0, and one at 3.0
					// becomes 0.0.
					container.DistanceAlongRoute = Math.Max(container.DistanceAlongRoute - distanceTravelled, 0.0);
				}
			}

			bool hasFisService = false;
			foreach (CommFrequencyContainer container in communicationFrequencies)
			{
				AirspaceEntity airspace = container.Entity.Entity as AirspaceEntity;
				// Only an airspace whose type is FIS and whose subtype is the exact string FIS
				// counts. Any other container entity leaves the fallback enabled.
				if (airspace != null && airspace.Type == AirspaceType.FIS && airspace.SubType == "FIS")
				{
					hasFisService = true;
					break;
				}
			}

			if (!hasFisService && EarthPosition.IsValid(lastKnownPosition))
			{
				// Look for the nearest nearby airfield with an approach or arrival frequency within range
				Aerodrome nearest = navigationServices.DataManager.WaypointManager.AerodromeManager.FindNearest(lastKnownPosition, 50.0, DoesAirfieldHaveApproachOrSimilarRadioService);
				if (nearest != null)
				{
					// The fallback container keeps only the stations that
					// FrequencyCountsAsRadarService accepts, so other stations of that aerodrome
					// are left out. Its DistanceAlongRoute is not set here.
					PlogFrequencyEntity entity = PlogFrequencyEntity.Create(dummyFis);
					entity.Text = "Nearby Radar Services";

					CommFrequencyContainer nearbyFisContainer = new CommFrequencyContainer(entity);
					foreach (RadioStation radioStation in nearest.RadioServices)
					{
						if (FrequencyCountsAsRadarService(radioStation))
						{
							nearbyFisContainer.Frequencies.Add(PlogFrequency.FromRadioService(radioStation, true));
						}
					}
					communicationFrequencies.Add(nearbyFisContainer);
				}
			}

			return communicationFrequencies;
		}

		/// <summary>
		/// Accepts only the designations APP, ARR and RAD. String == is an ordinal, case-sensitive
		/// comparison.
		/// </summary>
		private static bool FrequencyCountsAsRadarService(RadioStation frequency)
		{
			string typeName = frequency.Designation;
			return typeName == "APP" || typeName == "ARR" || typeName == "RAD";
		}

		/// <summary>
		/// Serves as the filter passed to FindNearest, so only aerodromes with at least one
		/// radar-type station can be chosen as the fallback.
		/// </summary>
		private static bool DoesAirfieldHaveApproachOrSimilarRadioService(Aerodrome candidate)
		{
			foreach (RadioStation radioStation in candidate.RadioServices)
			{
				if (FrequencyCountsAsRadarService(radioStation))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the QNH of the nearest aerodrome within the 50.0 radius whose cached METAR is
		/// recent and has a decoded QNH. Returns NaN with bestAirfield null when none qualifies or
		/// the position is invalid.
		/// </summary>
		private static float FindPressureSetting(DataManager dataManager, TafMetarContainer tafMetarContainer, 
			EarthPosition lastKnownPosition, out Aerodrome bestAirfield)
		{
			bestAirfield = null;
			if (EarthPosition.IsValid(lastKnownPosition) == false)
			{
				return float.NaN;
			}

			float pressure = float.NaN;
			// NaN marks that nothing has been found yet, so the first qualifying aerodrome is
			// always taken. Later ones replace it only when strictly closer, so on a tie the
			// earlier one is kept.
			float smallestDistance = float.NaN;
			foreach (Aerodrome aerodrome in dataManager.WaypointManager.AerodromeManager.FindWithin(lastKnownPosition, 50.0))
			{
				Metar metar = aerodrome.IcaoEntity != null ? tafMetarContainer.GetCachedMetar(aerodrome.IcaoEntity) : null;
				if (metar == null)
				{
					continue;
				}
				// Observed is compared with UtcNow, so it is treated as UTC. A report observed 2
				// hours ago is skipped, and one observed 1 hour ago is kept if it has a QNH.
				if (metar.Observed < DateTime.UtcNow.AddHours(-1.5) ||
					float.IsNaN(metar.Decode.Qnh))
				{
					continue;
				}

				float distance = (float) GreatCircle.CalculateDistance(aerodrome.Position, lastKnownPosition);
				if (float.IsNaN(smallestDistance) || distance < smallestDistance)
				{
					pressure = metar.Decode.Qnh;
					bestAirfield = aerodrome;
					smallestDistance = distance;
				}
			}

			return pressure;
		}

		/// <summary>
		/// Finds the airspace named containerText in the results that has a radio station with the specified frequency.
		/// </summary>
		/// <param name="results">The penetration calculation results to search.</param>
		/// <param name="frequencyMhz">The frequency value used in filtering.</param>
		/// <param name="containerText">The airspace name used in filtering.</param>
		public static AirspaceEntity FindAirspaceInApproachingFeatures(PenetrationCalculationResults results, decimal frequencyMhz, string containerText)
		{
			// Returns the first airspace, in result order, whose name equals containerText and
			// that has a station on exactly frequencyMhz. Returns null when none matches. Decimal
			// equality compares the frequency exactly.
			foreach (PassedGeometryEntity<AirspaceEntity> passedEntity in results.GeometryEntityResults)
			{
				AirspaceEntity candidate = passedEntity.Airspace;
				string airspaceName = PilotLogFrequencies.GetEntityName(candidate);

				if (airspaceName == containerText && candidate.HasRadioStations)
				{
					foreach (RadioStation radioStation in candidate.RadioStations)
					{
						if (radioStation.FrequencyMhz == frequencyMhz)
						{
							return candidate;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the departure, arrival, ETA or ATA text for a turning point in an in-flight journey, or null if not appropriate to show.
		/// </summary>
		public static string GetEtaOrAta(Turningpoint turningpoint, NavigationServices navigationServices)
		{
			if (turningpoint == null || turningpoint.Journey == null || turningpoint.Journey.Legs.Count == 0)
			{
				return null;
			}

			Journey journey = turningpoint.Journey;
			// DEP is shown only when a display log exists and the flight's logged start position
			// is within 2.5 of this turning point.
			if (turningpoint.RouteFinishingAt == null)
			{
				// turningpoint is start of first leg => show Departure
				if (navigationServices.JourneyLogger.DisplayLog != null && 
					GreatCircle.CalculateDistance(navigationServices.JourneyLogger.DisplayLog.StartPosition, turningpoint.Position) <= 2.5)
				{
					DateTime takeoffTime = navigationServices.JourneyLogger.DisplayLog.TakeoffTime;
					return "DEP " + FormattingOptions.Default.FormatTime(takeoffTime, false);
				}
				else
				{
					return null;
				}
			}

			// ARR applies only to the last leg's finish, and only once a landing time other than
			// DateTime.MinValue is logged and the last logged position is within 2.5 of it.
			if (turningpoint == journey.Legs[journey.Legs.Count-1].Finish && 
				navigationServices.JourneyLogger.DisplayLog != null && 
				navigationServices.JourneyLogger.DisplayLog.LandingTime != DateTime.MinValue &&
				GreatCircle.CalculateDistance(navigationServices.JourneyLogger.DisplayLog.LastPosition, turningpoint.Position) <= 2.5)
			{
				DateTime landingTime = navigationServices.JourneyLogger.DisplayLog.LandingTime;
				return "ARR " + FormattingOptions.Default.FormatTime(landingTime, false);
			}

			if (navigationServices.CourseGuard.Course == null)
			{
				return null;
			}

			// Arrival details are indexed by leg below, so they must have exactly one entry per
			// leg.
			if (navigationServices.CourseGuard.FutureWaypointArrivalDetails == null ||
				navigationServices.CourseGuard.FutureWaypointArrivalDetails.Length != journey.Legs.Count)
			{
				return null;
			}

			int startLegIndex = journey.Legs.IndexOf(navigationServices.CourseGuard.Course);
			if (startLegIndex == -1)
			{
				return null;
			}

			// Legs at or after the current course leg get an ETA, and earlier legs fall through to
			// an ATA.
			int itemLegIndex = journey.Legs.IndexOf(turningpoint.RouteFinishingAt);

			if (itemLegIndex >= startLegIndex)
			{
				// This is ETA, as we're still looking at either this leg or future legs:
				FutureWaypointArrivalDetails[] fwrd = navigationServices.CourseGuard.FutureWaypointArrivalDetails;
				// A zero time, or one of 24 hours or more, means no usable estimate. Example: 1.5
				// hours remaining at 10:00 UTC gives ETA 11:30.
				if (fwrd == null || itemLegIndex > fwrd.Length-1 || fwrd[itemLegIndex].Time == TimeSpan.Zero || fwrd[itemLegIndex].Time.TotalHours >= 24)
				{
					return null;
				}

				DateTime eta = DateTime.UtcNow + fwrd[itemLegIndex].Time;
				return "ETA " + FormattingOptions.Default.FormatTime(eta, false);
			}

			// ATA:
			DateTime ata = navigationServices.CourseGuard.GetAta(turningpoint.RouteFinishingAt);
			// DateTime.MinValue from GetAta means no actual arrival time is recorded, so nothing
			// is shown.
			if (ata == DateTime.MinValue)
			{
				return null;
			}

			return "ATA " + FormattingOptions.Default.FormatTime(ata, false);
		}
	}
}
