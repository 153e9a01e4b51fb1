/*
 * Builds the radio-frequency tables of a pilot log, either along a planned journey or around the
 * centre of a local flight. Each gather step appends to two shared lists: comm containers, one per
 * airfield or airspace entity, and nav containers, one per radio aid. A shared set of used radio
 * services lets each service be listed once, under whichever entity claims it first, so the order
 * of the gather calls decides where a frequency appears. FromRawContainerLists then sorts both
 * lists by distance along route and merges adjacent comm containers that show the same name and
 * colour.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using PlannedRouteParameters = Garvelix.PelroZo.Planning.PlannedRouteParameters;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Holds the finished comm and nav arrays. The constructor has no access modifier, so it is
    /// private, and instances come only from FromJourney or FromLocalFlight.
    /// </summary>
    class PilotLogFrequencies
    {
        PilotLogFrequencies(CommFrequencyContainer[] commContainers, NavFrequencyContainer[] navContainers)
        {
            this.CommContainers = commContainers;
            this.NavContainers = navContainers;
        }

        /// <summary>
        /// The order of the comm steps matters because usedRadioServices keeps only the first claim
        /// on a service. Route airfields claim their stations first, then the interested airfields,
        /// then airfields passed near the track, and finally penetrated airspaces. The
        /// route-airfield step also adds radio aids to the nav list, but only when comm frequencies
        /// are shown. The RNAV and enroute NAVAID steps add to the same nav list, and AddRadioAid
        /// keeps the first distance recorded for each aid.
        /// </summary>
        public static PilotLogFrequencies FromJourney(Journey journey, PilotLogFrequencyParameters parameters)
        {
            // A journey with no legs is rejected here, because GatherIntegralAirfieldFrequencies
            // later reads Legs[Count - 1].
            if (journey.Legs.Count == 0)
                throw new ArgumentException("journey");

            List<CommFrequencyContainer> commContainers = new List<CommFrequencyContainer>();
            List<NavFrequencyContainer> navContainers = new List<NavFrequencyContainer>();

            // Gather comm frequencies.
            PenetrationCalculationResults penetrationResults = parameters.PlanningServices.PenetrationCalculation.Results;
            if (parameters.Options.ShowCommunicationFrequencies)
            {
                // One set is shared by every comm gather in this call, so a service added under
                // one entity is skipped for all later entities.
                HashSet<RadioService> usedRadioServices = new HashSet<RadioService>();
                GatherIntegralAirfieldFrequencies(journey, parameters.PlanningServices.DataManager, commContainers, usedRadioServices, navContainers);
                GatherInterestedAirfieldFrequencies(parameters.PlanningServices, commContainers, usedRadioServices);
                if (penetrationResults != null)
                    GatherPassedAirfieldFrequencies(penetrationResults, parameters.PlanningServices.DataManager, commContainers, usedRadioServices);
                if (penetrationResults != null)
                    GatherPenetratedAirspaceAndRadioFrequencies(penetrationResults, commContainers, usedRadioServices, PassingOverlapType.All);
            }

            // Gather rNav frequencies.
            if (parameters.Columns.ShowRNav)
                GatherRNavFrequencies(journey, parameters.PlanningServices.DataManager, navContainers);

            // Gather enroute NAVAIDs frequencies.
            if (parameters.Options.ShowNavigationAidFrequencies)
                GatherEnrouteRadioAidFrequencies(journey, parameters.PlanningServices.DataManager, parameters.PlanningServices.PenetrationCalculation.Results, navContainers);

            return FromRawContainerLists(commContainers, navContainers);
        }

        /// <summary>
        /// The airfield at the centre, if there is one, is added first with container distance -1.
        /// That distance sorts it ahead of everything else, and it is treated as a destination, so
        /// all of its stations pass the relevance filter. Nearby airfields found later reuse that
        /// same container through GetOrCreateFrequencyContainer, and because its services are
        /// already marked used they are not added twice.
        /// </summary>
        public static PilotLogFrequencies FromLocalFlight(EarthPosition centre,
            double radius, PilotLogFrequencyParameters parameters)
        {
            // Invalid centre positions throw before any lookup is made.
            if (!EarthPosition.IsValid(centre))
                throw new ArgumentException("centre");

            List<CommFrequencyContainer> commContainers = new List<CommFrequencyContainer>();
            List<NavFrequencyContainer> navContainers = new List<NavFrequencyContainer>();
            HashSet<RadioService> usedRadioServices = new HashSet<RadioService>();

            // Get all relevant airfield radio services.
            if (parameters.Options.ShowCommunicationFrequencies)
            {
                Aerodrome airfield = parameters.PlanningServices.DataManager.WaypointManager.AerodromeManager.FindAt(centre);
                if (airfield != null)
                    AddAirfieldRadioServices(commContainers, usedRadioServices, airfield, -1, GetRelevantAirfieldFrequencies(airfield, 0, 0, 0, true, parameters.PlanningServices.DataManager.TerrainElevation));

                GatherLocalFlightAirfieldFrequencies(centre, radius, parameters.PlanningServices.DataManager, commContainers, usedRadioServices);
                GatherInterestedAirfieldFrequencies(parameters.PlanningServices, commContainers, usedRadioServices);
                AddLocalRadioServices(centre, radius, parameters.PlanningServices.DataManager, commContainers, usedRadioServices);
            }

            // Get all relevant enroute navigation aids.
            if (parameters.Options.ShowNavigationAidFrequencies)
            {
                // For a local flight, each aid's distance from the centre is stored as its
                // DistanceAlongRoute and used as its sort key.
                foreach (RadioAid rna in parameters.PlanningServices.DataManager.WaypointManager.RadioAidManager.FindWithin(centre, radius))
                    AddRadioAid(navContainers, rna, GreatCircle.CalculateDistance(centre, rna.Position));
            }

            return FromRawContainerLists(commContainers, navContainers);
        }

        /// <summary>
        /// Both factories end here. Nav containers are ordered only by distance, while comm
        /// containers go through the fuller sort and merge.
        /// </summary>
        private static PilotLogFrequencies FromRawContainerLists(List<CommFrequencyContainer> commContainers,
            List<NavFrequencyContainer> navContainers)
        {
            // Sort the enroute NAVAIDs.
            navContainers.Sort(delegate(NavFrequencyContainer s1, NavFrequencyContainer s2)
            {
                return s1.DistanceAlongRoute.CompareTo(s2.DistanceAlongRoute);
            });

            return new PilotLogFrequencies(SortAndMergeCommFrequencyContainers(commContainers), navContainers.ToArray());
        }

        /// <summary>
        /// The list passed in is changed in place: empty containers are removed and the rest
        /// sorted. After a merge the loop steps back one index, so the same container is compared
        /// with its new neighbour. For example, three adjacent containers with the same text and
        /// colour all fold into the first. Only neighbours after sorting are compared, and the
        /// merged container keeps the first one's distance.
        /// </summary>
        public static CommFrequencyContainer[] SortAndMergeCommFrequencyContainers(List<CommFrequencyContainer> commContainers)
        {
            // Remove empty containers.
            commContainers.RemoveAll(delegate(CommFrequencyContainer x) { return x.Frequencies.Count == 0; });

            // Sort the comm frequencies.
            commContainers.Sort(CommunicationFrequencySorter);

            // Merge bands.
            for (int i = 0; i < commContainers.Count - 1; ++i)
            {
                if (TryMergeCommFrequencyContainers(commContainers[i], commContainers[i + 1]))
                {
                    commContainers.RemoveAt(i + 1);
                    --i;
                }
            }

            return commContainers.ToArray();
        }

        /// <summary>
        /// The order is distance first, then entity kind from GetEntityComparisonKey, then the
        /// display text using string.CompareTo, which compares by the current culture.
        /// </summary>
        static int CommunicationFrequencySorter(CommFrequencyContainer x, CommFrequencyContainer y)
        {
            // Sort by distance along route.
            int ret = x.DistanceAlongRoute.CompareTo(y.DistanceAlongRoute);
            if (ret != 0)
                return ret;

            // Then by entity type.
            ret = GetEntityComparisonKey(x.Entity.Entity).CompareTo(GetEntityComparisonKey(y.Entity.Entity));
            if (ret != 0)
                return ret;

            // Then by name.
            ret = x.Entity.Text.CompareTo(y.Entity.Text);
            return ret;
        }

        /// <summary>
        /// Aerodromes get 0, non-radio airspaces 1, FIS 2, LARS 3, listening squawks 4 and
        /// SAFETYCOM 6. The squawk test comes before the subtype tests, so a squawk airspace gets 4
        /// whatever its subtype. Radio airspaces with any other subtype, and all other entity
        /// kinds, fall through to 99 and sort last within their distance.
        /// </summary>
        static int GetEntityComparisonKey(Entity e)
        {
            Aerodrome ad = e as Aerodrome;
            if (ad != null)
                return 0;

            AirspaceEntity ase = e as AirspaceEntity;
            if (ase != null)
            {
                if (ase.Type == AirspaceType.Radio)
                {
                    if (ase.IsUKListeningSquawk() || ase.IsGermanListeningSquawk())
                        return 4;
                    else if (ase.SubType == "SAFETYCOM")
                        return 6;
                    else if (ase.SubType == "FIS")
                        return 2;
                    else if (ase.SubType == "LARS")
                        return 3;
                }
                else
                    return 1;
            }

            return 99;
        }

        /// <summary>
        /// Two containers merge only when both the text and the label background colour match.
        /// Entities of different kinds that happen to share a name are therefore kept apart,
        /// because Create gives them different colours. The method returns true even if no new
        /// frequency was copied, so the caller always removes nextContainer.
        /// </summary>
        static bool TryMergeCommFrequencyContainers(CommFrequencyContainer mainContainer,
            CommFrequencyContainer nextContainer)
        {
            if (nextContainer.Entity.Text == mainContainer.Entity.Text
                && nextContainer.Entity.LabelStyle.BackColor == mainContainer.Entity.LabelStyle.BackColor)
            {
                // Merge missing frequencies.
                foreach (PlogFrequency nextFrequency in nextContainer.Frequencies)
                    mainContainer.AddFrequencyIfNotAlreadyThere(nextFrequency);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds all radio services like FIS, LARS, SAFETYCOM and UK listening squawks within the radius into the container list.
        /// </summary>
        private static void AddLocalRadioServices(EarthPosition centre, double radius, DataManager dataManager,
            List<CommFrequencyContainer> commContainers, HashSet<RadioService> usedRadioServices)
        {
            // Every airspace in the manager is scanned rather than a spatial query being used.
            // Only radio airspaces whose geometry lies strictly closer than radius are added, and
            // each one is placed at its distance from the centre.
            foreach (AirspaceEntity airspace in dataManager.AirspaceManager)
            {
                if (airspace.Type == AirspaceType.Radio)
                {
                    double distance = GeometryUtilities.DistanceFromGeometry(airspace.Geometry, centre);
                    if (distance < radius)
                        AddAirspaceFrequenciesAtDistance(commContainers, airspace, distance, usedRadioServices);
                }
            }
        }

        /// <summary>
        /// These calls use track distance 0 and altitude 0 and are not treated as destinations.
        /// Because the airfield's distance is never -1, only the TWR, A/G, A/A, RAD, APP, AFIS and
        /// ATIS stations can pass GetRelevantAirfieldFrequencies.
        /// </summary>
        private static void GatherLocalFlightAirfieldFrequencies(EarthPosition centre, double radius,
            DataManager dataManager, List<CommFrequencyContainer> commContainers,
            HashSet<RadioService> usedRadioServices)
        {
            foreach (Aerodrome airfield in dataManager.WaypointManager.AerodromeManager.FindWithin(centre, radius))
            {
                double distance = GreatCircle.CalculateDistance(centre, airfield.Position);
                AddAirfieldRadioServices(commContainers, usedRadioServices, airfield,
                    distance, GetRelevantAirfieldFrequencies(airfield, distance, 0, 0, false, dataManager.TerrainElevation));
            }
        }

        /// <summary>
        /// Aids come from two passes. The first takes aids the penetration calculation found beside
        /// the track, filtered by how far they are from the track. The second takes aids sitting
        /// exactly on leg finish points. An aid found in both passes keeps the distance from the
        /// first pass, because AddRadioAid ignores duplicates.
        /// </summary>
        private static void GatherEnrouteRadioAidFrequencies(Journey journey, DataManager dataManager,
            PenetrationCalculationResults penetrationResults, List<NavFrequencyContainer> containers)
        {
            // Gather NAVAIDs from penetration.
            if (penetrationResults != null)
            {
                foreach (PassedPositionedEntity item in penetrationResults.SpotEntityResults)
                {
                    RadioAid radioAid = item.Entity as RadioAid;
                    if (radioAid != null)
                        AddRadioAidIfCloseEnough(radioAid, item.DistanceAlongRoute, item.DistanceFromTrack, containers);
                }
            }

            // Gather from turning points.
            double distanceSinceLastCheck = 0;
            foreach (RhumbLineLeg leg in journey.Legs)
            {
                distanceSinceLastCheck += leg.Distance;

                RadioAid radioAid = dataManager.WaypointManager.RadioAidManager.FindAt(leg.Finish.Position);
                if (radioAid != null)
                    AddRadioAid(containers, radioAid, distanceSinceLastCheck);
            }
        }

        static void AddRadioAidIfCloseEnough(RadioAid radioAid, double distanceAlongRoute, double distanceFromTrack,
            List<NavFrequencyContainer> containers)
        {
            // The four types listed in the switch must be within 3 of the track. Every other type,
            // including any not listed, is allowed up to 15. For example, an aid 5 off track is
            // dropped if it is a VOR but kept if it is an NDB.
            const double DirectionalNavAidMaxDistance = 3;
            const double NonDirectionalNavAidMaxDistance = 15;

            bool relevant = false;
            switch (radioAid.Type)
            {
                // Directional radio aids have a max distance.
                case RadioAidType.Vor:
                case RadioAidType.Ils:
                case RadioAidType.DVOR:
                case RadioAidType.Dme:
                    relevant = (distanceFromTrack <= DirectionalNavAidMaxDistance);
                    break;
                default:
                    relevant = (distanceFromTrack <= NonDirectionalNavAidMaxDistance);
                    break;
            }

            if (relevant)
                AddRadioAid(containers, radioAid, distanceAlongRoute);
        }

        /// <summary>
        /// Distance builds up in the same way as for turning points. The start is skipped, both
        /// because it has no RouteFinishingAt leg and because no RNAV aid is looked up for it. Each
        /// later turning point contributes at most one aid, the one GetRNavRadioAid chooses for its
        /// position.
        /// </summary>
        private static void GatherRNavFrequencies(Journey journey, DataManager dataManager,
            List<NavFrequencyContainer> navContainers)
        {
            double distance = 0;
            foreach (Turningpoint turningPoint in journey.AllTurningpoints)
            {
                if (turningPoint != journey.Start)
                {
                    distance += turningPoint.RouteFinishingAt.Distance;

                    RadioAid radioAid;
                    double bearing;
                    double bearingDifference;
                    dataManager.WaypointManager.RadioAidManager.GetRNavRadioAid(turningPoint.Position,
                        out radioAid, out bearing, out bearingDifference);
                    if (radioAid != null)
                        AddRadioAid(navContainers, radioAid, distance);
                }
            }
            return;
        }

        /// <summary>
        /// Duplicates are found by a linear scan comparing references. The first distance recorded
        /// for an aid wins and later calls are ignored.
        /// </summary>
        static void AddRadioAid(List<NavFrequencyContainer> containers,
            RadioAid radioAid, double distanceAlongRoute)
        {
            // Avoid duplicates.
            foreach (NavFrequencyContainer existingContainer in containers)
            {
                if (existingContainer.RadioAid == radioAid)
                    return;
            }

            containers.Add(new NavFrequencyContainer(radioAid, distanceAlongRoute));
        }
        /// <summary>
        /// Interested airfields are given distance 999, which puts them after any route entry with
        /// a smaller distance. They are not destinations and their distance is not -1, so only the
        /// station types with explicit rules are listed. An interested airfield that is already a
        /// route airfield keeps its earlier container and distance.
        /// </summary>
        private static void GatherInterestedAirfieldFrequencies(PlanningServices planningServices,
            List<CommFrequencyContainer> containers, HashSet<RadioService> usedRadioServices)
        {
            foreach (Aerodrome airfield in planningServices.GetInterestedAirfields(false))
            {
                AddAirfieldRadioServices(containers, usedRadioServices, airfield, 999,
                    GetRelevantAirfieldFrequencies(airfield, 999, 0, 0, false, planningServices.DataManager.TerrainElevation));
            }
        }

        /// <summary>
        /// A radio airspace is named, in order of checks: the airspace name plus " FMC" for a UK
        /// listening squawk; its Notes when its only station is a SAFETYCOM; otherwise its subtype.
        /// Any entity that is neither an aerodrome nor an airspace throws NotSupportedException, so
        /// PlogFrequencyEntity.Create only works for those two kinds.
        /// </summary>
        public static string GetEntityName(Entity entity)
        {
            Aerodrome aerodrome = entity as Aerodrome;
            if (aerodrome != null)
                return aerodrome.FriendlyNameAndIdentifier;

            AirspaceEntity airspace = entity as AirspaceEntity;
            if (airspace != null)
            {
                if (airspace.Type == AirspaceType.Radio)
                {
                    if (airspace.IsUKListeningSquawk())
                        return airspace.Name + " FMC";
                    else if (airspace.RadioStations.Length == 1 && ((RadioService)airspace.RadioStations[0]).Designation == "SAFETYCOM")
                        return airspace.Notes;
                    return airspace.SubType;
                }
                else
                    return airspace.GetNameForDisplay();
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Airspaces entirely outside the usable stretch of route are dropped first. For planned
        /// routes that stretch runs from the start buffer to the total distance less the finish
        /// buffer; for in-flight parameters only a start limit applies. Radio-service airspaces are
        /// sorted ahead of ordinary ones before frequencies are added. That way they claim shared
        /// stations in usedRadioServices first, and ordinary airspaces only list stations the radio
        /// services did not cover. Each airspace's frequencies are placed at the distance where the
        /// route enters it.
        /// </summary>
        public static void GatherPenetratedAirspaceAndRadioFrequencies(PenetrationCalculationResults penetrationResults,
            List<CommFrequencyContainer> containers, HashSet<RadioService> usedRadioServices,
            PassingOverlapType removeRedundantRadioServices)
        {
            // Prepare thresholds for discarding or clamping airspaces outside segment from Waypoint of first change to Waypoint of last change.
            double startThresholdDistance = 0;
            // MaxValue means no finish cut-off when the parameters are neither
            // PlannedRouteParameters nor InFlightParameters.
            double finishThresholdDistance = double.MaxValue;
            PlannedRouteParameters plannedRouteParameters = penetrationResults.Parameters as PlannedRouteParameters;
            if (plannedRouteParameters != null)
            {
                startThresholdDistance = plannedRouteParameters.StartBufferDistance;
                finishThresholdDistance = plannedRouteParameters.TotalDistance - plannedRouteParameters.FinishBufferDistance;
            }
            InFlightParameters inFlightParameters = penetrationResults.Parameters as InFlightParameters;
            if (inFlightParameters != null)
                startThresholdDistance = inFlightParameters.StartBufferDistance;

            // Iterate tentatively penetrated airspaces.
            List<PassedGeometryEntity<AirspaceEntity>> passedAirspaces = new List<PassedGeometryEntity<AirspaceEntity>>(
                penetrationResults.GeometryEntityResults);
            passedAirspaces.RemoveAll(delegate(PassedGeometryEntity<AirspaceEntity> t)
                {
                    // Both comparisons are strict, so an airspace ending exactly at the start
                    // threshold, or beginning exactly at the finish threshold, is kept.
                    return !t.Penetrated                            // Skip non-penetrated airspace.
                        || !t.Airspace.HasRadioStations             // Skip airspaces without Radio Stations.
                        || t.EndsDistance < startThresholdDistance  // Skip airspaces entirely before start threshold.
                        || t.BeginsDistance > finishThresholdDistance;
                });

            // Remove redundant radio services where fully contained within others. This means that when one radio
            // frequency is fully object contained within a larger one, e.g. Daresbury or Birmingham Radar, they are
            // removed and replaced with the one larger one. Care is taken only to do this where the smaller one
            // does not actually start or end inside the larger one, so we still reflect where the controller might
            // suggest you contact them.
            if (removeRedundantRadioServices != PassingOverlapType.None)
            {
                // At most one entry is removed per pass, because removal shifts the list indices.
                // The outer loop restarts the scan and stops after a full pass removes nothing.
                for (; ; )
                {
                    bool removed = false;
                    for (int i = 0; i < passedAirspaces.Count; ++i)
                    {
                        if (TryRemoveRedundantDuplicateRadioService(passedAirspaces, i, removeRedundantRadioServices))
                        {
                            removed = true;
                            break;
                        }
                    }

                    if (!removed)
                        break;
                }
            }

            // Sort by type (radio service first).
            passedAirspaces.Sort(delegate(PassedGeometryEntity<AirspaceEntity> s1, PassedGeometryEntity<AirspaceEntity> s2)
            {
                return GetAirspaceComparisonKey(s1.Airspace).CompareTo(GetAirspaceComparisonKey(s2.Airspace));
            });

            // Unpack radio services and add them.
            foreach (PassedGeometryEntity<AirspaceEntity> passedAirspace in passedAirspaces)
            {
                AddAirspaceFrequenciesAtDistance(containers,
                    passedAirspace.Airspace, passedAirspace.BeginsDistance, usedRadioServices);
            }
        }

        /// <summary>
        /// Only radio versus non-radio is ranked. The order within each group is not fixed by this
        /// key, because List.Sort is not stable.
        /// </summary>
        static int GetAirspaceComparisonKey(AirspaceEntity airspace)
        {
            if (airspace.Type == AirspaceType.Radio)
                return 0;

            return 1;
        }

        /// <summary>
        /// Entry i is tested only against other radio services of the same subtype, and only LARS
        /// entries go on to the containment test. The method returns after the first removal, so
        /// the caller must rescan.
        /// </summary>
        static bool TryRemoveRedundantDuplicateRadioService(List<PassedGeometryEntity<AirspaceEntity>> passedAirspaces,
            int i, PassingOverlapType flags)
        {
            // Must have radio stations.
            AirspaceEntity firstAirspace = passedAirspaces[i].Airspace;
            if (!IsRadioService(firstAirspace))
                return false;

            for (int j = 0; j < passedAirspaces.Count; ++j)
            {
                if (j == i)
                    continue;

                AirspaceEntity otherAirspace = passedAirspaces[j].Airspace;

                // Must have radio stations.
                if (!IsRadioService(otherAirspace))
                    continue;

                // UK and German service can't be duplicated in this way.
                if (firstAirspace.SubType != otherAirspace.SubType)
                    continue;

                // Exclude German TRACON since it's not really in use.
                if (firstAirspace.SubType == "LARS")
                {
                    if (TryRemoveRedundantDuplicateRadioService(passedAirspaces, i, j, flags))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The inner entry is the one removed: j if it lies inside i, otherwise i if it lies inside
        /// j. Two entries with identical spans are both kept, because each test needs a 0.5 margin
        /// at some end.
        /// </summary>
        static bool TryRemoveRedundantDuplicateRadioService(List<PassedGeometryEntity<AirspaceEntity>> passedAirspaces,
            int i, int j, PassingOverlapType flags)
        {
            // Handle entirely contained entries and remove the larger one.
            PassedGeometryEntity<AirspaceEntity> ai = passedAirspaces[i];
            PassedGeometryEntity<AirspaceEntity> aj = passedAirspaces[j];

            if (IsYInsideX(ai, aj, flags))
            {
                passedAirspaces.RemoveAt(j);
                return true;
            }
            if (IsYInsideX(aj, ai, flags))
            {
                passedAirspaces.RemoveAt(i);
                return true;
            }

            return false;
        }

        /// <summary>
        /// There are three containment tests, each enabled by its own flag. StartsInside: both
        /// begin within 0.01 and y ends more than 0.5 before x. Enroute: y begins more than 0.5
        /// after x and ends more than 0.5 before it. FinishedInside: both end within 0.01 and y
        /// begins more than 0.5 after x. Example with x from 10 to 40: y from 10.005 to 30 matches
        /// StartsInside, and y from 12 to 30 matches only Enroute.
        /// </summary>
        static bool IsYInsideX(PassedGeometryEntity<AirspaceEntity> x, PassedGeometryEntity<AirspaceEntity> y, PassingOverlapType flags)
        {
            if ((flags & PassingOverlapType.StartsInside) == PassingOverlapType.StartsInside
                && Math.Abs(x.BeginsDistance - y.BeginsDistance) < 0.01
                && y.EndsDistance < x.EndsDistance - 0.5)
            {
                return true;
            }

            if ((flags & PassingOverlapType.Enroute) == PassingOverlapType.Enroute
                && y.BeginsDistance > x.BeginsDistance + 0.5
                && y.EndsDistance < x.EndsDistance - 0.5)
            {
                return true;
            }

            if ((flags & PassingOverlapType.FinishedInside) == PassingOverlapType.FinishedInside
                && Math.Abs(x.EndsDistance - y.EndsDistance) < 0.01
                && y.BeginsDistance > x.BeginsDistance + 0.5)
            {
                return true;
            }

            return false;
        }

        static bool IsRadioService(AirspaceEntity airspace)
        {
            return airspace.Type == AirspaceType.Radio;
        }

        /// <summary>
        /// A container is created even when no frequency ends up being added;
        /// SortAndMergeCommFrequencyContainers removes empty ones later. A German squawk service is
        /// added only if it is unused. A UK squawk service is marked used but added regardless,
        /// with duplicates checked only within this container. Both squawk kinds get their code
        /// appended to the displayed frequency.
        /// </summary>
        static void AddAirspaceFrequenciesAtDistance(List<CommFrequencyContainer> commContainers,
            AirspaceEntity airspace, double distance, HashSet<RadioService> usedRadioServices)
        {
            CommFrequencyContainer container = GetOrCreateFrequencyContainer(commContainers, airspace, distance);

            string code;
            RadioService svc;
            if (airspace.IsGermanListeningSquawk(out code, out svc))
            {
                if (usedRadioServices.Add(svc))
                {
                    PlogFrequency freq = PlogFrequency.FromRadioService(svc);
                    freq.FormattedFrequency = freq.FormattedFrequency + ", " + code;
                    container.Frequencies.Add(freq);
                }
            }
            else if (airspace.IsUKListeningSquawk(out code, out svc))
            {
                usedRadioServices.Add(svc);

                PlogFrequency freq = PlogFrequency.FromRadioService(svc);
                freq.FormattedFrequency = freq.FormattedFrequency + ", " + code;
                container.AddFrequencyIfNotAlreadyThere(freq);
            }
            else
            {
                foreach (RadioStation rStation in airspace.RadioStations)
                {
                    if (usedRadioServices.Add(rStation))
                        container.Frequencies.Add(PlogFrequency.FromRadioService(rStation));
                }
            }
        }

        /// <summary>
        /// Disused airfields are skipped. Altitude is read from the route parameters at the point
        /// passed, so the height limits in GetRelevantAirfieldFrequencies apply here. For the other
        /// callers altitude is 0.
        /// </summary>
        public static void GatherPassedAirfieldFrequencies(PenetrationCalculationResults penetrationResults,
            DataManager dataManager, List<CommFrequencyContainer> containers, HashSet<RadioService> usedRadioServices)
        {
            foreach (PassedPositionedEntity passedEntity in penetrationResults.SpotEntityResults)
            {
                Aerodrome airfield = passedEntity.Entity as Aerodrome;
                if (airfield != null && airfield.TrafficType != AirfieldPrimaryTrafficType.Disused)
                {
                    float altitude = penetrationResults.Parameters.GetAltitude(passedEntity.DistanceAlongRoute);
                    AddAirfieldRadioServices(containers, usedRadioServices, airfield,
                        passedEntity.DistanceAlongRoute,
                        GetRelevantAirfieldFrequencies(airfield, passedEntity.DistanceAlongRoute,
                            passedEntity.DistanceFromTrack, altitude, false, dataManager.TerrainElevation));
                }
            }
        }

        /// <summary>
        /// This is the first comm step in FromJourney, so route airfields claim their stations
        /// before any other source can. The start, the final leg's finish and the alternate's
        /// finish count as destinations and list every station type. The departure container uses
        /// distance -1 so it sorts first. Relevance for the departure is still judged at distance
        /// 0, with track distance and altitude also 0.
        /// </summary>
        private static void GatherIntegralAirfieldFrequencies(Journey journey, DataManager dataManager,
            List<CommFrequencyContainer> containers, HashSet<RadioService> usedRadioServices, List<NavFrequencyContainer> navContainers)
        {
            double distance = 0;
            foreach (Turningpoint turningPoint in journey.AllTurningpoints)
            {
                // This is the only place these frequencies are added so this is always done before the container is added.
                if (turningPoint != journey.Start)
                    distance += turningPoint.RouteFinishingAt.Distance;

                Aerodrome airfield = dataManager.WaypointManager.AerodromeManager.FindAt(turningPoint.Position);
                if (airfield != null)
                {
                    bool isDestination = turningPoint == journey.Start
                        || turningPoint == journey.Legs[journey.Legs.Count - 1].Finish
                        || (journey.HasAlternate && turningPoint == journey.Alternate.Finish);
                    AddAirfieldRadioServices(containers, usedRadioServices, airfield,
                        turningPoint == journey.Start ? -1 : distance,
                        GetRelevantAirfieldFrequencies(airfield, distance, 0, 0, isDestination, dataManager.TerrainElevation));

                    // look for RNAV approach aid within 1nm of airfield
                    var radioAids = dataManager.WaypointManager.RadioAidManager.FindWithin(airfield.Position, 1);
                    foreach (var radioAid in radioAids)
                    {
                        AddRadioAid(navContainers, radioAid, distance);
                    }
                }
            }
        }

        /// <summary>
        /// The container is created or reused before any filtering. An airfield whose services were
        /// all claimed earlier therefore leaves an empty container, which the final sort removes.
        /// radioServices may be a lazy sequence, and it is enumerated here.
        /// </summary>
        public static void AddAirfieldRadioServices(List<CommFrequencyContainer> containers,
            HashSet<RadioService> usedRadioServices, Aerodrome airfield, double distance,
            IEnumerable<RadioService> radioServices)
        {
            CommFrequencyContainer container = GetOrCreateFrequencyContainer(containers, airfield, distance);

            foreach (RadioService radioService in radioServices)
            {
                if (usedRadioServices.Add(radioService))
                    container.Frequencies.Add(PlogFrequency.FromRadioService(radioService));
            }
        }

        /// <summary>
        /// Containers are matched by entity reference. A container that already exists keeps its
        /// original distance; for example, an interested airfield that was already added as a route
        /// airfield keeps its route distance, not 999.
        /// </summary>
        static CommFrequencyContainer GetOrCreateFrequencyContainer(List<CommFrequencyContainer> containers, Entity entity, double distance)
        {
            CommFrequencyContainer entry = null;
            foreach (CommFrequencyContainer container in containers)
            {
                if (container.Entity.Entity == entity)
                    return container;
            }

            entry = new CommFrequencyContainer(PlogFrequencyEntity.Create(entity));
            entry.DistanceAlongRoute = distance;
            containers.Add(entry);
            return entry;
        }

        /// <summary>
        /// This is an iterator, so the rules run only when the caller enumerates the result.
        /// Altitudes are compared with the airfield elevation plus a margin. For example, at an
        /// airfield 500 high flown over at 6000, TWR fails because 6000 is above 5500, while RAD
        /// still passes if within 10 of the track. Designations not listed in the switch are
        /// included only for destinations or when distanceAlongRoute is exactly -1.
        /// </summary>
        public static IEnumerable<RadioService> GetRelevantAirfieldFrequencies(Aerodrome airfield,
            double distanceAlongRoute, double distanceFromTrack, float altitude, bool isDestination,
            TerrainElevationProvider terrainElevation)
        {
            const double MaxTowerDistanceFromTrackNm = 3, MaxAirfieldDistanceFromTrackNm = 10;
            const double MaxTowerRelativeAltitudeFt = 5000, MaxAirfieldRelativeAltitudeFt = 2000, MaxAirAirRelativeAltitudeFt = 3000;

            foreach (RadioStation radioStation in airfield.RadioServices)
            {
                bool relevant = false;
                switch (radioStation.Designation)
                {
                    case "TWR":
                        relevant = (distanceFromTrack <= MaxTowerDistanceFromTrackNm)
                            && (altitude <= airfield.GetElevation(terrainElevation) + MaxTowerRelativeAltitudeFt);
                        break;
                    case "A/G":
                        relevant = (distanceFromTrack <= MaxTowerDistanceFromTrackNm)
                            && (altitude <= airfield.GetElevation(terrainElevation) + MaxAirfieldRelativeAltitudeFt);
                        break;
                    case "A/A":
                        relevant = (distanceFromTrack <= MaxTowerDistanceFromTrackNm)
                            && (altitude <= airfield.GetElevation(terrainElevation) + MaxAirAirRelativeAltitudeFt);
                        break;
                    case "RAD":
                    case "APP":
                    case "AFIS":
                    case "ATIS":
                        relevant = distanceFromTrack <= MaxAirfieldDistanceFromTrackNm;
                        break;
                    default:
                        relevant = isDestination || distanceAlongRoute == -1;
                        break;
                }

                if (relevant)
                    yield return radioStation;
            }
        }

        /// <summary>
        /// Set only by the private constructor, from the sorted and merged comm list.
        /// </summary>
        public CommFrequencyContainer[] CommContainers { get; private set; }
        public NavFrequencyContainer[] NavContainers { get; private set; }
        /// <summary>
        /// Not read or written anywhere in this file.
        /// </summary>
        public bool BeginNewPage { get; set; }
    }

    /// <summary>
    /// Groups the frequencies listed under one airfield or airspace. Its DistanceAlongRoute is
    /// fixed when the container is created and is used as the sort key.
    /// </summary>
    class CommFrequencyContainer
    {
        public CommFrequencyContainer(PlogFrequencyEntity entity)
        {
            this.Entity = entity;
            this.Frequencies = new List<PlogFrequency>();
        }

        public override string ToString()
        {
            return Entity.Entity.GetNameForDisplay() + ", " + Frequencies.Count;
        }

        /// <summary>
        /// A frequency counts as a duplicate when both callsign and formatted text match. The same
        /// frequency with a different squawk code appended is therefore kept as a separate entry.
        /// </summary>
        public void AddFrequencyIfNotAlreadyThere(PlogFrequency frequency)
        {
            foreach (PlogFrequency existingFreq in this.Frequencies)
            {
                if (existingFreq.Callsign == frequency.Callsign
                    && existingFreq.FormattedFrequency == frequency.FormattedFrequency)
                {
                    return;
                }
            }

            this.Frequencies.Add(frequency);
        }

        public PlogFrequencyEntity Entity { get; private set; }
        public string Details { get; set; }
        public double DistanceAlongRoute { get; set; }
        public List<PlogFrequency> Frequencies { get; private set; }
    }

    class NavFrequencyContainer
    {
        public NavFrequencyContainer(RadioAid radioAid, double distanceAlongRoute)
        {
            this.RadioAid = radioAid;
            this.DistanceAlongRoute = distanceAlongRoute;

            // Custom numeric format strings pad to three integer digits. For example, 112.3 gives
            // "112.3", 112.35 gives "112.35", and a 338 aid of another type gives "338.000".
            switch (radioAid.Type)
            {
                case RadioAidType.Vor:
                case RadioAidType.DVOR:
                    // VOR and DVOR are shown to one decimal place (two on 50 kHz channels), and other aids to three.
                    this.FormattedFrequency = radioAid.Frequency.ToString("000.0#");
                    break;
                default:
                    this.FormattedFrequency = radioAid.Frequency.ToString("000.000");
                    break;
            }
        }

        public string FormattedFrequency { get; private set; }
        public RadioAid RadioAid { get; private set; }
        public double DistanceAlongRoute { get; private set; }
    }

    /// <summary>
    /// Pairs an entity with its display text and label style. The text and background colour
    /// together decide whether adjacent comm containers merge.
    /// </summary>
    class PlogFrequencyEntity
    {
        public Entity Entity { get; set; }
        public string Text { get; set; }
        public SkyDemonLabelStyle LabelStyle { get; set; }

        /// <summary>
        /// The background starts as the label's fore colour blended with white using factor 0.8,
        /// and is then overridden by kind. Listening-squawk radio airspaces get a red blend with
        /// black text; other radio airspaces get green. Non-radio airspaces take their outline pen
        /// colour when a pen exists, and aerodromes get orange blended at 0.7 with black text.
        /// GetEntityName supplies the text and throws for entities that are neither aerodromes nor
        /// airspaces.
        /// </summary>
        public static PlogFrequencyEntity Create(Entity entity)
        {
            SkyDemonLabelStyle layerStyle = PilotLogWaypoints.PlogChartRenderer.GetEntityLabelStyle(entity);

            // Set the result background colour.
            layerStyle.BackColor = ColorUtility.InterpolateColors(layerStyle.ForeColor, System.Drawing.Color.White, 0.8f);

            // Special colouring for comms.
            AirspaceEntity airspaceEntity = entity as AirspaceEntity;
            if (airspaceEntity != null)
            {
                if (airspaceEntity.Type == AirspaceType.Radio)
                {
                    if (airspaceEntity.IsUKListeningSquawk() || airspaceEntity.IsGermanListeningSquawk())
                    {
                        layerStyle.BackColor = ColorUtility.InterpolateColors(ColorUtility.Red, ColorUtility.White, 0.8f);
                        layerStyle.ForeColor = ColorUtility.Black;
                    }
                    else
                    {
                        layerStyle.BackColor = ColorUtility.InterpolateColors(ColorUtility.Green, ColorUtility.White, 0.8f);
                    }
                }
                else
                {
                    SkyDemonPen pen = PilotLogWaypoints.PlogChartRenderer.CreateAirspaceOutlinePen(airspaceEntity, 1, AirspaceRenderFlags.None);
                    if (pen != null)
                        layerStyle.BackColor = ColorUtility.InterpolateColors(pen.Color, System.Drawing.Color.White, 0.8f);
                }
            }
            if (entity is Aerodrome)
            {
                layerStyle.BackColor = ColorUtility.InterpolateColors(System.Drawing.Color.Orange, System.Drawing.Color.White, 0.7f);
                layerStyle.ForeColor = System.Drawing.Color.Black;
            }

            return new PlogFrequencyEntity{Entity = entity, LabelStyle = layerStyle, Text = PilotLogFrequencies.GetEntityName(entity)};
        }
    }

    /// <summary>
    /// One printable frequency line, holding its callsign, its formatted frequency text and the
    /// service it came from.
    /// </summary>
    class PlogFrequency
    {
        public string Callsign { get; set; }
        public string FormattedFrequency { get; set; }
        public RadioService RadioService { get; set; }
        public string Qualifier { get; set; }

        public static PlogFrequency FromRadioService(RadioService radioService)
        {
            return FromRadioService(radioService, false);
        }

        /// <summary>
        /// The qualifier is used only when the service is a RadioStation with a non-empty
        /// Qualifier. When separateQualifier is false, it is appended to the callsign in
        /// parentheses; for a callsign "X" and qualifier "Q" the result is "X (Q)". The
        /// one-argument overload always uses this appended form.
        /// </summary>
        public static PlogFrequency FromRadioService(RadioService radioService, bool separateQualifier)
        {
            PlogFrequency result = new PlogFrequency{RadioService = radioService};

            result.Callsign = RadioService.GetCallsign(radioService);
            result.FormattedFrequency = RadioService.FormatFrequency(radioService.FrequencyMhz, false);

            // Add the optional radio service qualifier, if applicable.
            RadioStation radioStation = radioService as RadioStation;
            if (radioStation != null && !string.IsNullOrEmpty(radioStation.Qualifier))
            {
                if (separateQualifier)
                    result.Qualifier = radioStation.Qualifier;
                else
                    result.Callsign += " (" + radioStation.Qualifier + ")";
            }

            return result;
        }

        /// <summary>
        /// Delegates to the underlying service, so the result depends on RadioService's own
        /// ToString.
        /// </summary>
        public override string ToString()
        {
            return RadioService.ToString();
        }
    }
}
