/*
 * Builds the frequency and timing lists shown on an in-flight pilot log: planned and in-range
 * radio aids, communication frequencies grouped as now, next, nearby ATIS and airfields, ETA/ATA
 * text for a turning point, and progress along a leg. The public methods read the live position,
 * altitude and speed from NavigationServices.NavigationData and return empty lists or null when
 * these are unknown. GetCommunicationFrequencies works out how far the aircraft has moved since
 * the approaching-features results were computed and passes that offset to the now/next pass. It
 * then adds airfield frequencies for the journey's start, destination and alternate. The class
 * keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.Briefing
{
	internal static class LivePlogPreparation
	{
		#region Navigation Frequencies
		/// <summary>
		/// Radio navigation frequencies that are planned.
		/// </summary>
		public static List<PlogFrequencyDetail> GetPlannedNavigationFrequencies(DataManager dataManager, PlogPreparation planningPlog)
		{
			// The same alreadyAdded list is passed to every AddRadioAid call, so all aids in one
			// call share it.
			List<PlogFrequencyDetail> sections = new List<PlogFrequencyDetail>();
			List<Aviation.RadioAid> alreadyAdded = new List<RadioAid>();
			
			// A null plan gives an empty list; -1 is passed as the distance because no live
			// distance is measured for planned aids.
			if(planningPlog != null)
			{
				foreach(RadioAid radioAid in planningPlog.PlannedRadioAids)
					PlogPreparation.AddRadioAid(radioAid, -1, alreadyAdded, sections);
			}
				
			return sections;
		}

		/// <summary>
		/// Radio navigation frequencies that are within range and not already planned
		/// </summary>
		public static List<PlogFrequencyDetail> GetTacticalNavigationFrequencies(DataManager dataManager, NavigationServices navigationServices, PlogPreparation planningPlog)
		{
			List<PlogFrequencyDetail> sections = new List<PlogFrequencyDetail>();
			List<RadioAid> alreadyAdded = new List<RadioAid>();
			
			// Both a known position and a non-NaN altitude are needed; otherwise the result is an
			// empty list.
			if(( navigationServices.NavigationData.Position != EarthPosition.Unknown ) && ( !float.IsNaN(navigationServices.NavigationData.Altitude) ))
			{
				var nearbyRadioAids = dataManager.WaypointManager.RadioAidManager.FindWithin(navigationServices.NavigationData.Position, 30);
				foreach(RadioAid radioAid in nearbyRadioAids)
				{
					// Aids already in the plan are skipped, so they are listed only by
					// GetPlannedNavigationFrequencies.
					if(( planningPlog == null ) || ( !planningPlog.PlannedRadioAids.Contains(radioAid) ))
					{
						// Within its operational range?
						double distanceNm = GreatCircle.CalculateDistance(navigationServices.NavigationData.Position, radioAid.Position);
						// A NaN or zero documented coverage counts as no limit; otherwise the test
						// is strict, so an aid with coverage 25 at exactly 25 nm is left out.
						if(( double.IsNaN(radioAid.DocumentedOperationalCoverage) ) || ( radioAid.DocumentedOperationalCoverage == 0 ) || ( distanceNm < radioAid.DocumentedOperationalCoverage ))
							PlogPreparation.AddRadioAid(radioAid, distanceNm, alreadyAdded, sections);
					}
				}
			}
			
			return sections;
		}
		#endregion
		
		#region Communication Frequencies
		/// <summary>
		/// All four out lists are assigned new empty lists before the early return, so callers
		/// always receive non-null lists.
		/// </summary>
		public static void GetCommunicationFrequencies(DataManager dataManager, NavigationServices navigationServices, Journey journey, out List<PlogFrequencyDetail> now, out List<PlogFrequencyDetail> next, out List<PlogFrequencyDetail> nearbyAtis, out List<PlogFrequencyDetail> airfields)
		{
			now = new List<PlogFrequencyDetail>();
			next = new List<PlogFrequencyDetail>();
			nearbyAtis = new List<PlogFrequencyDetail>();
			airfields = new List<PlogFrequencyDetail>();

			if(( !EarthPosition.IsValid(navigationServices.NavigationData.Position) ) || ( float.IsNaN(navigationServices.NavigationData.Altitude) ))
				return;
			
			ApproachingFeaturesData approaching = navigationServices.ApproachingFeaturesData;
			double aircraftDistanceAlongRoute = 0;
			
			InFlightParameters parameters = (InFlightParameters)approaching.Results.Parameters;
			// When the results' parameters match the current navigation data, the offset is the
			// distance from the position the results were computed at to the aircraft, e.g. 2 nm
			// if computed 2 nm back; otherwise it stays 0 and result distances are treated as
			// measured from the aircraft.
			if(parameters.IsCurrentDataAligned(navigationServices.NavigationData))
				aircraftDistanceAlongRoute = GreatCircle.CalculateDistance(parameters.Position, navigationServices.NavigationData.Position);
			
			// Get ATIS frequencies within 25nm
			if(navigationServices.SituationService.Situation == Garvelix.PelroZo.Navigation.FlightSituation.Flying)
			{
				// ATIS entries are gathered only while the situation is Flying, from aerodromes
				// within 25 of the aircraft.
				var close = dataManager.WaypointManager.AerodromeManager.FindWithin(navigationServices.NavigationData.Position, 25);
				foreach(Aerodrome ad in close)
				{
					foreach(RadioStation radioStation in ad.RadioServices)
					{
						// Only stations whose Designation is exactly "ATIS" are kept; an aerodrome
						// can add several if it lists several.
						if(radioStation.Designation != "ATIS")
							continue;
						
						PlogFrequencyDetail item = new PlogFrequencyDetail()
						{
							Callsign			= ad.FriendlyNameAndIdentifier,
							Designation			= radioStation.Qualifier,
							Distance			= GreatCircle.CalculateDistance(ad.Position, navigationServices.NavigationData.Position),
							Entity				= ad,
							FormattedFrequency	= RadioStation.FormatFrequency(radioStation.FrequencyMhz),
							OriginalRadioService = radioStation,
						};
						
						nearbyAtis.Add(item);
					}
				}
			}
			
			// Get NOW and NEXT frequencies
			PopulateNowAndNextFrequencies(now, next, dataManager, navigationServices, aircraftDistanceAlongRoute);

			// Nearby aerodrome frequencies
			PopulateNearbyAirfieldFrequencies(airfields, dataManager, navigationServices.NavigationData, journey);
		}
		
		/// <summary>
		/// Sorts airspace crossings into a now group and a next group around a reference point
		/// LowerBoundNM beyond startingDistance. Example: startingDistance 2 gives reference 3; an
		/// airspace entered at 1.5 whose geometry ends at 8 is now, one entered at 6 is next with a
		/// suffix of 3 nm. A crossing entered exactly at the reference falls in neither group.
		/// </summary>
		private static void PopulateNowAndNextFrequencies(List<PlogFrequencyDetail> nowFrequencies, List<PlogFrequencyDetail> nextFrequencies, DataManager dataManager, NavigationServices navigationServices, double startingDistance)
		{
			foreach(PassedGeometryEntity<AirspaceEntity> geometryResult in navigationServices.ApproachingFeaturesData.Results.GeometryEntityResults)
			{
				// Only airspaces the predicted route actually penetrates are considered, and each
				// penetration is handled separately, so one airspace can add entries more than
				// once.
				if(!geometryResult.Penetrated)
					continue;
				
				foreach(PassedEntityPenetration penetration in geometryResult.Penetrations)
				{
					const double LowerBoundNM = 1;

					// The now test uses the geometry's EndsDistance, not the end of this
					// penetration.
					bool nowSection = ( penetration.EnteredDistance < LowerBoundNM + startingDistance ) && (geometryResult.EndsDistance > LowerBoundNM + startingDistance );
					bool nextSection = ( penetration.EnteredDistance > LowerBoundNM + startingDistance );
					
					if(!( nowSection || nextSection ))
						continue;
					
					var targetSection = ( nowSection ) ? nowFrequencies : nextFrequencies;
					AirspaceEntity airspace = geometryResult.Airspace;
					
					string suffix = string.Empty;
					if(nextSection)
					{
						// Position of Enter relative to crossing now
						double distEnterNM = penetration.EnteredDistance - ( LowerBoundNM + startingDistance );

						suffix = ", " + FormattingOptions.Default.FormatDistance(distEnterNM);
						// Time is shown only at 10 or more, treating speed as distance per hour: 3
						// nm at 90 gives 2 minutes.
						if(( !float.IsNaN (navigationServices.NavigationData.Speed) ) && ( navigationServices.NavigationData.Speed >= 10 ))
						{
							double timeMinutes = ( distEnterNM / navigationServices.NavigationData.Speed ) * 60;
							suffix += ", " + FormattingOptions.Default.FormatTimeSpan(TimeSpan.FromMinutes(timeMinutes));
						}
					}

					// The checks run in order (UK listening squawk, German listening squawk, a
					// lone SAFETYCOM station, then any stations), and only the first match adds
					// entries for this penetration.
					if(airspace.IsUKListeningSquawk(out string squawkCode, out RadioService frequency))
					{
						targetSection.Add(new PlogFrequencyDetail()
						{
							Entity				= airspace,
							Callsign			= frequency.Callsign,
							Designation			= "Frequency Monitoring Code" + suffix,
							FormattedFrequency	= RadioStation.FormatFrequency(frequency.FrequencyMhz),
							Color				= PlogPreparation.GetFrequencyCategoryColor(airspace),
							Distance			= penetration.EnteredDistance,
							Category			= GetFriendlyDesignation(airspace) + suffix,
							FormattedSquawk		= squawkCode,
							OriginalRadioService = frequency,
						});
					}
					else if(airspace.IsGermanListeningSquawk(out squawkCode, out frequency))
					{
						targetSection.Add(new PlogFrequencyDetail()
						{
							Entity				= airspace,
							Callsign			= frequency.Callsign,
							Designation			= "Frequency Monitoring Code" + suffix,
							FormattedFrequency	= RadioStation.FormatFrequency(frequency.FrequencyMhz),
							Color				= PlogPreparation.GetFrequencyCategoryColor(airspace),
							Distance			= penetration.EnteredDistance,
							Category			= GetFriendlyDesignation(airspace) + suffix,
							FormattedSquawk		= squawkCode,
							OriginalRadioService = frequency,
						});
					}
					else if(airspace.RadioStations.Length == 1 && airspace.RadioStations[0].Designation == "SAFETYCOM")
					{
						// SAFETYCOM entries use the airspace Notes as both designation and
						// category and carry no distance or time suffix.
						frequency = airspace.RadioStations[0];
						PlogFrequencyDetail item = new PlogFrequencyDetail()
						{
							Entity				= airspace,
							Callsign			= frequency.Callsign,
							Designation			= airspace.Notes,
							FormattedFrequency	= RadioStation.FormatFrequency(frequency.FrequencyMhz),
							Color				= PlogPreparation.GetFrequencyCategoryColor(airspace),
							Distance			= penetration.EnteredDistance,
							Category			= airspace.Notes,
							OriginalRadioService = frequency,
						};

						targetSection.Add(item);
					}
					else if(airspace.HasRadioStations)
					{
						// Every station on the airspace gets its own entry with the same category
						// and suffix.
						foreach(RadioStation radioStation in airspace.RadioStations)
						{
							targetSection.Add(new PlogFrequencyDetail()
							{
								Entity				= airspace,
								Callsign			= radioStation.Callsign,
								Designation			= GetFriendlyDesignation(airspace) + suffix,
								FormattedFrequency	= RadioStation.FormatFrequency(radioStation.FrequencyMhz),
								Color				= PlogPreparation.GetFrequencyCategoryColor(airspace),
								Distance			= penetration.EnteredDistance,
								Category			= GetFriendlyDesignation(airspace) + suffix,
								OriginalRadioService = radioStation,
							});
						}
					}
				}
			}
			
			// Now entries sort by importance and then callsign; next entries sort by entered
			// distance, nearest first.
			if(nowFrequencies.Count > 0)
				nowFrequencies.Sort(CompareFrequencies);

			if(nextFrequencies.Count > 0)
				nextFrequencies.Sort(delegate(PlogFrequencyDetail s1, PlogFrequencyDetail s2)
				{
					return s1.Distance.CompareTo(s2.Distance);
				});
		}

		/// <summary>
		/// FIS becomes "Flight Information Service", the four listed subtypes are shown as they
		/// are, and every other airspace falls back to its name-only text.
		/// </summary>
		private static string GetFriendlyDesignation(AirspaceEntity airspace)
		{
			if(airspace.Type == AirspaceType.OtherRadioService)
			{
				if(airspace.SubType == "FIS")
					return "Flight Information Service";
				else if(airspace.SubType == "LARS" || airspace.SubType == "Listening Squawk" || airspace.SubType == "Frequency Monitoring Code" || airspace.SubType == "Area Control Service")
					return airspace.SubType;
			}
			
			return airspace.ToString(Garvelix.Mapping.EntityInformationFormattingType.NameOnly);
		}

		/// <summary>
		/// Lower importance values sort first; ties are ordered by callsign with string.CompareTo,
		/// which is culture-sensitive.
		/// </summary>
		private static int CompareFrequencies(PlogFrequencyDetail f1, PlogFrequencyDetail f2)
		{
			int result = GetFrequencyImportance(f1).CompareTo(GetFrequencyImportance(f2));
			if(result != 0)
				return result;
			
			return f1.Callsign.CompareTo(f2.Callsign);
		}

		/// <summary>
		/// Rank for sorting now entries: 0 prohibited, danger and restricted areas; 1 control and
		/// terminal; 2 listening squawks; 3 other airspace types; 4 other radio service or
		/// mandatory zones; 5 LARS; 999 for entities that are not airspace.
		/// </summary>
		private static int GetFrequencyImportance(PlogFrequencyDetail f)
		{
			if(f.Entity is AirspaceEntity airspace)
			{
				switch(airspace.Type)
				{
					case AirspaceType.ProhibitedArea:
					case AirspaceType.DangerArea:
					case AirspaceType.RestrictedArea:
						return 0;

					case AirspaceType.Control:
					case AirspaceType.Terminal:
						return 1;

					case AirspaceType.OtherRadioService:
					case AirspaceType.Mandatory:
					case AirspaceType.TransponderMandatoryZone:
						if(airspace.IsUKListeningSquawk() || airspace.IsGermanListeningSquawk())
							return 2;
						else if(airspace.SubType == "LARS")
							return 5;
						else
							return 4;

					default:
						return 3;
				}
			}

			return 999;
		}
		
		/// <summary>
		/// The start aerodrome is included only within 10 of the aircraft, while the destination
		/// and alternate are included at any distance; the Contains checks stop an aerodrome that
		/// resolves twice from being listed twice.
		/// </summary>
		private static void PopulateNearbyAirfieldFrequencies(List<PlogFrequencyDetail> sections, DataManager dataManager, NavigationData navigationData, Journey journey)
		{
			var airfields = new List<Aerodrome>();
			
			// Get start airfield, if within 10nm
			Aerodrome start = ( journey != null && EarthPosition.IsValid(journey.Start.Position) ) ? dataManager.WaypointManager.ResolveOrFindCloseWaypoint(journey.Start.Position) as Aerodrome : null;
			if(( start != null ) && ( GreatCircle.CalculateDistance(navigationData.Position, start.Position) <= 10 ) && !airfields.Contains(start))
				airfields.Add(start);

			// Destination airfield
			Aerodrome finish = ( journey != null && EarthPosition.IsValid(journey.FinishPosition)) ? dataManager.WaypointManager.ResolveOrFindCloseWaypoint(journey.FinishPosition) as Aerodrome : null;
			if(( finish != null ) && ( !airfields.Contains(finish) ))
				airfields.Add(finish);

			// Alternate airfield
			Aerodrome alt = ( journey != null && journey.Alternate != null && EarthPosition.IsValid(journey.Alternate.Finish.Position) ) ? dataManager.WaypointManager.ResolveOrFindCloseWaypoint(journey.Alternate.Finish.Position) as Aerodrome : null;
			if(( alt != null ) && ( !airfields.Contains(alt) ))
				airfields.Add(alt);
			
			// Show frequencies for active airfields...
			foreach(Aerodrome airfield in airfields)
			{
				// Since && binds tighter than ||, this is three alternatives; each needs an exact
				// position match, so an aerodrome found only near a journey point does not match
				// and falls back to the distance and altitude thresholds.
				bool fullData =	( journey != null ) && ( journey.Start.Position != EarthPosition.Unknown ) && ( journey.Start.Position == airfield.Position ) ||	// Explicit start of journey
								( journey != null ) && ( journey.FinishPosition != EarthPosition.Unknown ) && ( journey.FinishPosition == airfield.Position ) ||		// Explicit end of journey
								( journey != null ) && ( journey.Alternate != null ) && ( journey.Alternate.Finish.Position == airfield.Position );					// Explicit alternate of journey
				
				List<PlogFrequencyDetail> items = GetFrequenciesFromAirfield(airfield, dataManager.TerrainElevation, navigationData.Position, navigationData.Altitude, fullData);
				if(items.Count > 0)
				{
					// Category text includes distance.
					var category = airfield.Name + " (" + FormattingOptions.Default.FormatDistance(GreatCircle.CalculateDistance(airfield.Position, navigationData.Position)) + ")";
					
					foreach(PlogFrequencyDetail item in items)
					{
						// Every entry of an airfield gets the same category of name plus current
						// distance, and its designation is cleared.
						item.Category = category;
						item.Designation = string.Empty;
						sections.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// Returns either all of the airfield's stations or none: one qualifying station, or
		/// addAll, is enough to list every station. Thresholds: TWR within 12 and at most 5000
		/// above the aerodrome; A/G or A/A within 10 and at most 3000; RAD, APP, AFIS or ATIS
		/// within the larger of 25 and the station radius.
		/// </summary>
		private static List<PlogFrequencyDetail> GetFrequenciesFromAirfield(Aerodrome airfield, TerrainElevationProvider terrainElevation, EarthPosition position, float altitude, bool addAll)
		{
			List<PlogFrequencyDetail> result = new List<PlogFrequencyDetail>();

			// Get approach details, where the position and altitude are within thresholds.
			double distNm = GreatCircle.CalculateDistance(position, airfield.Position);
			// Altitude is made relative to the aerodrome's elevation before the height thresholds
			// are compared.
			float relativeAltitude = altitude - (float)airfield.GetElevation(terrainElevation);
			
			// Decide whether this frequency is specifically active
			bool show = addAll;
			foreach(RadioStation radioStation in airfield.RadioServices)
			{
				switch(radioStation.Designation)
				{
					case "TWR":
						// Visual approach
						show = show || (( distNm <= 12 ) && ( relativeAltitude <= 5000 ));
						break;
					
					case "A/G":
					case "A/A":
						// Aerodromes in uncontrolled airspace
						show = show || (( distNm <= 10 ) && ( relativeAltitude <= 3000 ));
						break;
												
					case "RAD":
					case "APP":
					case "AFIS":
					case "ATIS":
						// The station radius can only widen the 25 limit: radius 40 at distance 30
						// qualifies, and a NaN radius keeps 25.
						double distEffNm = 25;
						if(!double.IsNaN(radioStation.Radius))
							distEffNm = Math.Max(distEffNm, radioStation.Radius);
						show = show || (distNm <= distEffNm);
						break;
				}
			}
						
			// Show details?
			if(show)
			{
				foreach(RadioStation radioStation in airfield.RadioServices)
				{
					string prefix = string.Empty;
					// The ICAO identifier, when present, prefixes the designation, and a non-empty
					// qualifier is appended in brackets.
					if(airfield.IcaoEntity != null)
						prefix = airfield.IcaoEntity.Identifier + " ";
						
					string designation = prefix + radioStation.Designation;
					if(radioStation.Qualifier.Length > 0)
						designation += " (" + radioStation.Qualifier + ")";

					PlogFrequencyDetail item = new PlogFrequencyDetail()
					{
						Entity				= airfield,
						Designation			= designation,
						Callsign			= RadioService.GetCallsign(radioStation),
						FormattedFrequency	= RadioStation.FormatFrequency(radioStation.FrequencyMhz),
						Distance			= distNm,
						OriginalRadioService = radioStation,
					};

					result.Add(item);
				}
			}
			
			return result;
		}
		#endregion
		

		#region ETA/ATA Info
		/// <summary>
		/// Returns "DEP", "ARR", "ETA" or "ATA" followed by a time, or null when no time applies or
		/// a prerequisite is missing.
		/// </summary>
		public static string GetEtaOrAta(Turningpoint turningpoint, Garvelix.PelroZo.Navigation.NavigationServices navigationServices)
		{
			if((( turningpoint == null ) || ( turningpoint.Journey == null ) || ( turningpoint.Journey.Legs.Count == 0 )))
				return null;

			Journey journey = turningpoint.Journey;

			// Special case - origin
			if(turningpoint.RouteFinishingAt == null)
			{
				// A turning point that no leg finishes at is the origin; the logged takeoff time
				// is shown only if the log started within 2.5 of it.
				if(( navigationServices.JourneyLogger.DisplayLog != null ) && ( GreatCircle.CalculateDistance(navigationServices.JourneyLogger.DisplayLog.StartPosition, turningpoint.Position) <= 2.5 ))
				{
					DateTime dt = navigationServices.JourneyLogger.DisplayLog.TakeoffTime;
					return "DEP " + FormattingOptions.Default.FormatTime(dt, false);
				}
				
				return null;
			}
			
			// Special case - destination
			if(((( turningpoint == journey.Legs[journey.Legs.Count-1].Finish ) && ( navigationServices.JourneyLogger.DisplayLog != null ) && ( navigationServices.JourneyLogger.DisplayLog.LandingTime != DateTime.MinValue && ( GreatCircle.CalculateDistance(navigationServices.JourneyLogger.DisplayLog.LastPosition, turningpoint.Position) <= 2.5 )))))
			{
				// Reached only for the last leg's finish when a landing time is logged and the
				// last logged position is within 2.5 of that point.
				DateTime dt = navigationServices.JourneyLogger.DisplayLog.LandingTime;
				return "ARR " + FormattingOptions.Default.FormatTime(dt, false);
			}
			
			if(navigationServices.CourseGuard.Course == null)
				return null;
			
			// Validate pre-requisites - array same length as legs.			
			if(( navigationServices.CourseGuard.FutureWaypointArrivalDetails == null ) || ( navigationServices.CourseGuard.FutureWaypointArrivalDetails.Length != journey.Legs.Count ))
				return null;

			// Get index of active leg - both to workout active and whether target post is in the future!
			int activeIndex = journey.Legs.IndexOf(navigationServices.CourseGuard.Course);
			// An active course that is not one of this journey's legs gives null.
			if(activeIndex == -1)
				return null;

			// A leg index at or after the active one means the point lies ahead, including the
			// active leg's own finish.
			int intermediateIndex = journey.Legs.IndexOf(turningpoint.RouteFinishingAt);

			// Target turningpoint is in the future, report ETA.
			if(intermediateIndex >= activeIndex)
			{
				FutureWaypointArrivalDetails[] s = navigationServices.CourseGuard.FutureWaypointArrivalDetails;
				// A zero time or one of 24 hours or more gives null; otherwise the time is added
				// to UtcNow, so 42 minutes ahead shows now plus 42 minutes.
				if(( s == null ) || ( intermediateIndex > s.Length - 1 ) || ( s[intermediateIndex].Time == TimeSpan.Zero ) || ( s[intermediateIndex].Time.TotalHours >= 24 ))
					return null;

				DateTime dt = DateTime.UtcNow + s[intermediateIndex].Time;
				return "ETA " + FormattingOptions.Default.FormatTime(dt, false);
			}
			
			
			// Target turningpoint has been passed/missed.
			DateTime ata = navigationServices.CourseGuard.GetAta(turningpoint.RouteFinishingAt);
			// DateTime.MinValue means no actual arrival time was recorded for that leg.
			if(ata == DateTime.MinValue)
				return null;
			
			return "ATA " + FormattingOptions.Default.FormatTime(ata, false);
		}
		#endregion
		
		#region Progress of each leg
		/// <summary>
		/// Uses only the position from the navigation data.
		/// </summary>
		public static float GetRouteProgressPercentage(RhumbLineLeg leg, NavigationData navigationData, double maximumOffTrack)
		{
			return GetRouteProgressPercentage(leg, navigationData.Position, maximumOffTrack);
		}

		public static float GetRouteProgressPercentage(RhumbLineLeg leg, EarthPosition position, double maximumOffTrack)
		{
			// With an unknown position, a NaN distance, or a position more than maximumOffTrack
			// (nm) off the track, the result is NaN rather than a percentage.
			if(position == EarthPosition.Unknown)
				return float.NaN;

			// Get distance off-track, and the distance along the track to the abeam point
			CourseBase course = leg.CreateCourse();
			// The sign of the cross-track error is dropped by Math.Abs below, so either side of
			// the track counts the same.
			double XTE = course.CalculateCrossTrackError(position, out double alongTrack);
			
			// The result is a fraction clamped to 0..1: 15 along a 60 leg gives 0.25, a negative
			// along-track value gives 0, and 70 gives 1.
			if(!double.IsNaN(alongTrack) && Math.Abs(XTE) <= maximumOffTrack)
				return Math.Min(Math.Max((float)alongTrack / (float)course.Distance, 0), 1);
			
			return float.NaN;
		}
		#endregion
	}
}
