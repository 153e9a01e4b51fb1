/*
 * Orders the airfields of interest from the route for the TAF/METAR bulletin list. Sorting is
 * either alphabetical by aerodrome name or by distance. Distance means straight-line distance from
 * the local flight centre when one is set, and otherwise how far along the selected journey each
 * airfield is passed. The static comparison methods take their context from two static fields that
 * GetSortedAirfieldsForBulletinList fills before sorting. Those fields must be set before the
 * comparers are used, and sorts running at the same time would share them.
 */
using System;
using System.Collections.Generic;

using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Briefing {

	internal static class TafMetarSorter {

		/// <summary>
		/// The comparison methods read these because List.Sort passes them only two entities; they
		/// must be assigned before CompareIcaoEntitiesAlphabetically or
		/// CompareIcaoEntitiesByDistance runs.
		/// </summary>
		public static WaypointManager WaypointManagerForComparing;
		public static Dictionary<IcaoEntity, double> PassingDistancesForComparing;

		public static List<IcaoEntity> GetSortedAirfieldsForBulletinList(PlanningServices planningServices, TafMetarSortType sortType) {
			List<IcaoEntity> airfields = new List<IcaoEntity>(PlanningServices.GetTafMetarInterestFromRoute(planningServices, false));
			WaypointManagerForComparing = planningServices.DataManager.WaypointManager;

			// Any other sort type returns the airfields in the order the route lookup gave them.
			if(sortType == TafMetarSortType.Alphabetical) {
				airfields.Sort(CompareIcaoEntitiesAlphabetically);
			} else if(sortType == TafMetarSortType.Distance) {

				// Centre overrides distance from route.
				if(planningServices.LocalFlightCentre != EarthPosition.Unknown) {
					airfields.Sort(
						delegate(IcaoEntity s1, IcaoEntity s2) {
							return GetDistanceFromCentre(s1, planningServices.DataManager, planningServices.LocalFlightCentre).
									CompareTo(GetDistanceFromCentre(s2, planningServices.DataManager, planningServices.LocalFlightCentre));
					});
				}
				else {
					// Airfields with no aerodrome, or more than 30 from the route, get no entry;
					// they sort after those that have one and are ordered alphabetically among
					// themselves.
					Dictionary<IcaoEntity, double> tempDistances = new Dictionary<IcaoEntity,double>();
					foreach(IcaoEntity entity in airfields) {
						Aerodrome espot = planningServices.DataManager.WaypointManager.AerodromeManager.FindByIcao(entity);
						if(espot != null) {
							double dist = CalculateDistanceAlongRoute(planningServices.Trip.SelectedJourney, ((SpotEntity) espot).Position, 30);
							if(!double.IsNaN(dist)) {
								tempDistances[entity] = dist;
							}
						}
					}

					PassingDistancesForComparing = tempDistances;
					airfields.Sort(CompareIcaoEntitiesByDistance);
				}
			}

			return airfields;
		}

		private static double GetDistanceFromCentre(IcaoEntity entity, DataManager dataManager, EarthPosition centre) {
			Aerodrome espot = dataManager.WaypointManager.AerodromeManager.FindByIcao(entity);
			if(espot != null) {
				return GreatCircle.CalculateDistance(((SpotEntity) espot).Position, centre);
			}
			// An airfield with no matching aerodrome is given 999, so it sorts behind any airfield
			// found nearer than that.
			return 999;
		}

		public static double CalculateDistanceFromLeg(CourseBase leg, EarthPosition position, double maximumDistanceFromLeg, out double alongLegDistance) {
			// The sign of the cross-track error is dropped, so either side of the leg counts the
			// same. alongLegDistance is set even when NaN is returned.
			double xtk = Math.Abs(leg.CalculateCrossTrackError(position, out alongLegDistance));
			if(xtk > maximumDistanceFromLeg) {
				return double.NaN;
			}
			return xtk;
		}

		public static double CalculateDistanceAlongRoute(Journey journey, EarthPosition position, int maximumDistanceFromLine) {
			if(journey.Legs.Count == 0) {
				return double.NaN;
			}
			RhumbLineLeg firstLeg = journey.Legs[0];
			// An airfield whose bearing from the first waypoint is within 90 degrees of the
			// reversed first track lies behind the start. With a track of 090, an airfield bearing
			// 300 is behind; it gets the negative of its distance from the journey start, so it
			// sorts before every airfield along the route.
			if(BearingUtilities.AreAnglesClose(firstLeg.Track + 180, GreatCircle.CalculateHeading(firstLeg.Start.Position, position), 90.0) == true) {

				double distanceFromFirstWp = GreatCircle.CalculateDistance(journey.Start.Position, position);
				if(distanceFromFirstWp > maximumDistanceFromLine) {
					return double.NaN;
				}
				return -distanceFromFirstWp ;
			}

			// rv stays NaN unless some leg or leg end is within the limit. minimum is shared by
			// both checks, so the nearest match across all legs wins, and a tie keeps the earlier
			// one.
			double rv = double.NaN;
			double minimum = double.MaxValue;
			double distanceFromFirstWaypoint = 0.0;

			// Check the distance along the leg to the nearest point on that leg; if it's close enough, to the leg.
			foreach(RhumbLineLeg leg in journey.AllLegs) {
				bool isAlternateLeg = (journey.Alternate != null ? leg == journey.Alternate : leg == journey.Legs[journey.Legs.Count - 1]);
				double alongLegDistance;
				double distanceFromLeg = CalculateDistanceFromLeg(leg.CreateCourse(), position, maximumDistanceFromLine, out alongLegDistance);
				if(!double.IsNaN(distanceFromLeg)) {
					if(distanceFromLeg < minimum) {
						minimum = distanceFromLeg;
						// For legs of 40 and 60 and an airfield 10 off the second leg at 25 along
						// it, the result is 40 + 25 = 65.
						rv = distanceFromFirstWaypoint + alongLegDistance;
					}			
				}

				// The second check is to see if the airfield is close to the end of a leg, when the leg isn't actually
				// close enough to the airfield.
				double distanceFromFinishWp = GreatCircle.CalculateDistance(leg.Finish.Position, position);
				if(distanceFromFinishWp < maximumDistanceFromLine && distanceFromFinishWp < minimum) {
					minimum = distanceFromFinishWp;
					// An airfield near a leg's end is placed at the end of that leg. For the
					// alternate leg, or the last leg when there is no alternate, its distance past
					// the end is added, so it sorts after that end.
					rv = distanceFromFirstWaypoint + leg.Distance + (isAlternateLeg ? distanceFromFinishWp : 0);
				}

				distanceFromFirstWaypoint += leg.Distance;
			}
			return rv;
		}

		public static int CompareIcaoEntitiesByDistance(IcaoEntity e1, IcaoEntity e2) {
			// Airfields with a passing distance come before those without one; when neither has
			// one, the alphabetical comparison decides.
			if(PassingDistancesForComparing.ContainsKey(e1) == true && PassingDistancesForComparing.ContainsKey(e2) == true) {
				return PassingDistancesForComparing[e1].CompareTo(PassingDistancesForComparing[e2]);
			}
			if(PassingDistancesForComparing.ContainsKey(e1) == true) {
				return -1;
			}
			if(PassingDistancesForComparing.ContainsKey(e2) == true) {
				return 1;
			}
			return CompareIcaoEntitiesAlphabetically(e1, e2);
		}

		public static int CompareIcaoEntitiesAlphabetically(Garvelix.Aviation.IcaoEntity e1, Garvelix.Aviation.IcaoEntity e2) {
			Aerodrome speed1 = WaypointManagerForComparing.AerodromeManager.FindByIcao(e1);
			Aerodrome speed2 = WaypointManagerForComparing.AerodromeManager.FindByIcao(e2);
			// Aerodrome names are compared with string.CompareTo, which is culture-sensitive.
			// Airfields whose aerodrome is found sort before those not found, and two unfound ones
			// fall back to identifier order.
			if(speed1 != null && speed2 != null) {
				return speed1.Name.CompareTo(speed2.Name);
			}
			if(speed1 != null && speed2 == null) {
				return -1;
			}
			if(speed1 == null && speed2 != null) {
				return 1;
			}

			return e1.Identifier.CompareTo(e2.Identifier);
		}
	}
}
