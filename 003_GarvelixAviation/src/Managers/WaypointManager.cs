/*
 * Builds seven child managers from one MapDataManager and presents their contents as one set of
 * waypoints, enumerated in a fixed order. Resolution by exact position, nearest-waypoint search,
 * position reports, text search and position naming are all built on that enumeration. A change in
 * any child manager, or in the hints, clears the cache of exact-position lookups and then raises
 * WaypointsChanged. Only that cache is guarded by the sync lock; the hints and the enumerations
 * are not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    /// <remarks>Not all members in this class are guaranteed to be thread-safe.</remarks>
    public class WaypointManager
    {
        private readonly object sync = new();

        private readonly MapDataManager mapDataManager;
        private readonly AerodromeManager aerodromeManager;
        private readonly TownManager townManager;
        private readonly RadioAidManager radioAidManager;
        private readonly UserWaypointManager userWaypointManager;
        private readonly VisualReportingPointManager visualReportingPointManager;
        private readonly InstrumentReportingPointManager instrumentReportingPointManager;
        private readonly MiscWaypointManager miscWaypointManager;

        /// <summary>
        /// Caches exact-position lookups, including null for positions with no waypoint, so a
        /// repeated miss skips the full scan until the next change clears it.
        /// </summary>
        private readonly Dictionary<EarthPosition, Waypoint> waypointResolution;
        /// <summary>
        /// Names keyed by exact position, consulted only by GetPositionName(EarthPosition) once no
        /// waypoint sits at that position.
        /// </summary>
        private readonly Dictionary<EarthPosition, string> hints;

        public WaypointManager(MapDataManager mapDataManager)
        {
            this.mapDataManager = mapDataManager;

            aerodromeManager = new AerodromeManager(mapDataManager);
            townManager = new TownManager(mapDataManager);
            radioAidManager = new RadioAidManager(mapDataManager);
            userWaypointManager = new UserWaypointManager(mapDataManager);
            visualReportingPointManager = new VisualReportingPointManager(mapDataManager);
            instrumentReportingPointManager = new InstrumentReportingPointManager(mapDataManager);
            miscWaypointManager = new MiscWaypointManager(mapDataManager);
            waypointResolution = new Dictionary<EarthPosition, Waypoint>();
            hints = new Dictionary<EarthPosition, string>();

            // Every child change is routed through OnChildWaypointsPointsChanged, so the
            // resolution cache is cleared before listeners of WaypointsChanged are told.
            aerodromeManager.EntitiesChanged += OnChildWaypointsPointsChanged;
            townManager.EntitiesChanged += OnChildWaypointsPointsChanged;
            radioAidManager.EntitiesChanged += OnChildWaypointsPointsChanged;
            userWaypointManager.EntitiesChanged += OnChildWaypointsPointsChanged;
            visualReportingPointManager.EntitiesChanged += OnChildWaypointsPointsChanged;
            instrumentReportingPointManager.EntitiesChanged += OnChildWaypointsPointsChanged;
            miscWaypointManager.EntitiesChanged += OnChildWaypointsPointsChanged;
        }

        /// <summary>
        /// Performs a position report
        /// </summary>
        /// <param name="position">Position to report</param>
        /// <param name="ifr">Whether the pilot is flying around on instruments or not</param>
        /// <param name="allowIrps">Whether IRP's are alloved to be returned in the report</param>
        /// <param name="waypoint">If non-null, the waypoint the position was reported against</param>
        /// <param name="distance">Distance in nm</param>
        /// <param name="bearingFrom">True heading</param>
        /// <returns>Whether a report could be made or not</returns>
        public bool PositionReport(
            EarthPosition position,
            bool ifr,
            bool allowIrps,
            out Waypoint waypoint,
            out double distance,
            out double bearingFrom
            )
        {
            // don't optimize this and return early - it violates out parameter rules
            waypoint = null;
            distance = 0;

            // The region test runs first, and the great-circle distance is computed only for
            // waypoints that pass it; both use the same limit of 15.
            var searchRegion = new SphereRegion(position, 15);
            var distances = new List<KeyValuePair<Waypoint, double>>();

            // In IFR mode only radio aids and IRPs are enumerated, so aerodromes, towns and visual
            // points can never be reported against.
            var waypoints = ifr ? InstrumentWaypoints : AllWaypoints;

            foreach (Waypoint waypoint2 in waypoints)
            {
                var include = false;

                // An aerodrome qualifies when it is civilian, military or has an IcaoEntity, and
                // its traffic type is CivilIfrVfr or SeaplaneBase.
                var airfield = waypoint2 as Aerodrome;

                if (airfield != null)
                    include = (airfield.FacilityType == AirfieldFacilityType.Civilian || airfield.FacilityType == AirfieldFacilityType.Military || airfield.IcaoEntity != null)
                        && (airfield.TrafficType == AirfieldPrimaryTrafficType.CivilIfrVfr || airfield.TrafficType == AirfieldPrimaryTrafficType.SeaplaneBase);
                var visual = waypoint2 as VisualReportingPoint;

                if (visual != null)
                {
                    // Airways reporting points count only when allowIrps is set; other visual
                    // point types, such as helicopter points, are left out.
                    if (visual.Type == ReportingPointType.VisualReportingPoint) include = true;
                    else if (visual.Type == ReportingPointType.AirwaysReportingPoint && allowIrps) include = true;
                }
                var instrument = waypoint2 as InstrumentReportingPoint;

                // With ifr true and allowIrps false, this leaves only radio aids as possible
                // matches.
                if (instrument != null)
                    include = allowIrps;

                var town = waypoint2 as Town;
                // Towns whose Importance is at or below TownCrossroads in the enum's order
                // qualify; user and misc waypoints never set include.
                if (town != null && town.Importance <= TownImportance.TownCrossroads)
                    include = true;

                var radioAid = waypoint2 as RadioAid;
                if (radioAid != null)
                {
                    // Only these four radio aid types qualify; any other type stays excluded.
                    switch (radioAid.Type)
                    {
                        case RadioAidType.Vor:
                        case RadioAidType.Ndb:
                        case RadioAidType.VorDme:
                        case RadioAidType.VorTac:
                            include = true;
                            break;
                    }
                }
                if (include && searchRegion.Contains(waypoint2.Position))
                {
                    // The out parameter serves as scratch here; when a waypoint is chosen, it is
                    // recomputed below.
                    distance = GreatCircle.CalculateDistance(position, waypoint2.Position);

                    if (distance < 15)
                        distances.Add(new KeyValuePair<Waypoint, double>(waypoint2, distance));
                }
            }
            // sort by least distance from us
            distances.Sort((s1, s2) => s1.Value.CompareTo(s2.Value));

            // Prefers the nearest aerodrome, reporting point or radio aid under 10; if none, the
            // nearest candidate of any kind under 15 is used. Example: a town at 2 and a VOR at 8
            // gives the VOR; a town at 2 and a VOR at 12 gives the town.
            foreach (KeyValuePair<Waypoint, double> pair in distances)
            {
                if ((pair.Key is Aerodrome || pair.Key is ReportingPoint || pair.Key is RadioAid) && pair.Value < 10)
                {
                    waypoint = pair.Key;
                    break;
                }
            }
            if (waypoint == null)
            {
                waypoint = distances.Count > 0 ? distances[0].Key : null;
            }

            bool found;
            if (waypoint != null)
            {
                // Bearing is taken from the waypoint to the position, so it says where the
                // aircraft lies as seen from the waypoint.
                bearingFrom = GreatCircle.CalculateHeading(waypoint.Position, position);
                distance = GreatCircle.CalculateDistance(position, waypoint.Position);
                found = true;
            }
            else
            {
                // Nothing qualified within 15, so bearing is zeroed and the call reports failure.
                bearingFrom = 0;
                found = false;
            }
            return found;
        }

        public event EventHandler WaypointsChanged;

        /// <summary>
        /// Changing hints raises the change event, which also empties the resolution cache.
        /// </summary>
        public void ClearHints()
        {
            hints.Clear();
            OnWaypointsChanged(EventArgs.Empty);
        }

        public void AddHint(EarthPosition position, string name)
        {
            // A second hint at the same exact position replaces the first.
            hints[position] = name;
            OnWaypointsChanged(EventArgs.Empty);
        }

        public string GetPositionName(Turningpoint turningpoint)
        {
            // The waypoint's Name wins if non-empty, else its Identifier; then the turning point's
            // UserName; then formatted coordinates. Hints are not consulted here.
            Waypoint waypoint = ResolveWaypoint(turningpoint.Position);

            if (waypoint != null) return (waypoint.Name.Length > 0) ? waypoint.Name : waypoint.Identifier;
            if (turningpoint.UserName != null && turningpoint.UserName.Length > 0) return turningpoint.UserName;
            return FormattingOptions.Default.FormatPosition(turningpoint.Position);
        }

        public string GetPositionName(EarthPosition position)
        {
            Waypoint waypoint = ResolveWaypoint(position);

            if (waypoint != null) return (waypoint.Name.Length > 0) ? waypoint.Name : waypoint.Identifier;
            // Hints are reached only when no waypoint sits exactly at the position.
            if (hints.TryGetValue(position, out var value))
                return value;

            return FormattingOptions.Default.FormatPosition(position);
        }

        public Waypoint? ResolveWaypoint(EarthPosition position)
        {
            // The lock is held only around cache access; the full scan below runs without it.
            lock (sync)
            {
                if (waypointResolution.TryGetValue(position, out var waypoint))
                    return waypoint;
            }
            foreach (Waypoint w in AllWaypoints)
            {
                // Exact equality is required, and the first match in GetWaypoints order wins, so
                // an aerodrome beats a radio aid at the same position.
                if (w.Position == position)
                {
                    lock (sync)
                    {
                        waypointResolution[position] = w;
                    }
                    return w;
                }
            }
            lock (sync)
            {
                // A miss is cached as null, so the next lookup of this position returns null
                // without scanning.
                waypointResolution[position] = null;
            }
            return null;
        }

        public Waypoint? ResolveOrFindCloseWaypoint(EarthPosition position)
        {
            // The default radius is 0.055 nm, about 102 m.
            return ResolveOrFindCloseWaypoint(position, 0.055);
        }

        public Waypoint? ResolveOrFindCloseWaypoint(EarthPosition position, double distanceNM)
        {
            var resolved = ResolveWaypoint(position);

            // An exact match takes precedence; otherwise the nearest waypoint strictly inside
            // distanceNM is returned, or null.
            return resolved ?? FindNearest(position, distanceNM);
        }

        public UserWaypointManager UserWaypointManager => userWaypointManager;

        public TownManager TownManager => townManager;

        public AerodromeManager AerodromeManager => aerodromeManager;

        public RadioAidManager RadioAidManager => radioAidManager;

        public VisualReportingPointManager VisualReportingPointManager => visualReportingPointManager;

        public InstrumentReportingPointManager InstrumentReportingPointManager => instrumentReportingPointManager;

        public MiscWaypointManager MiscWaypointManager => miscWaypointManager;

        /// <summary>
        /// The cache is cleared before handlers run, so a handler calling ResolveWaypoint sees
        /// current data.
        /// </summary>
        protected virtual void OnWaypointsChanged(EventArgs e)
        {
            lock (sync)
            {
                waypointResolution.Clear();
            }
            WaypointsChanged?.Invoke(this, e);
        }

        private void OnChildWaypointsPointsChanged(object sender, EventArgs e)
        {
            OnWaypointsChanged(EventArgs.Empty);
        }

        public IEnumerable<Waypoint> InstrumentWaypoints
        {
            get
            {
                // Because default shares the listed cases, every radio aid is yielded whatever its
                // Type; all IRPs follow.
                foreach (RadioAid radioAid in radioAidManager)
                {
                    switch (radioAid.Type)
                    {
                        default:
                        case RadioAidType.Vor:
                        case RadioAidType.Ndb:
                        case RadioAidType.VorDme:
                        case RadioAidType.VorTac:
                            yield return radioAid;
                            break;
                    }
                }
                foreach (InstrumentReportingPoint point in instrumentReportingPointManager)
                    yield return point;
            }
        }

        /// <summary>
        /// Enumerates waypoints
        /// </summary>
        public IEnumerable<Waypoint> AllWaypoints => GetWaypoints(true);

        /// <summary>
        /// Enumerates waypoints
        /// </summary>
        public IEnumerable<Waypoint> GetWaypoints(bool includeTowns)
        {
            // Order matters: ResolveWaypoint takes the first exact match and FindNearest keeps the
            // earlier waypoint on a tie. Aerodromes come first, then radio aids, user waypoints,
            // visual and helicopter points, other reporting points, IRPs, misc waypoints, and
            // finally towns.
            foreach (Aerodrome waypoint in aerodromeManager)
                yield return waypoint;

            foreach (RadioAid waypoint in radioAidManager)
                yield return waypoint;

            foreach (UserWaypoint waypoint in userWaypointManager)
                yield return waypoint;

            // The visual point manager is walked twice, so visual and helicopter points come
            // before every other reporting point type.
            foreach (VisualReportingPoint waypoint in visualReportingPointManager)
                if (waypoint.Type == ReportingPointType.VisualReportingPoint || waypoint.Type == ReportingPointType.HelicopterReportingPoint)
                    yield return waypoint;

            foreach (VisualReportingPoint waypoint in visualReportingPointManager)
                if (waypoint.Type != ReportingPointType.VisualReportingPoint && waypoint.Type != ReportingPointType.HelicopterReportingPoint)
                    yield return waypoint;

            foreach (InstrumentReportingPoint waypoint in instrumentReportingPointManager)
                yield return waypoint;

            foreach (Waypoint waypoint in miscWaypointManager)
                yield return waypoint;

            if (includeTowns)
            {
                // Towns are split at MajorVillage in the enum's order, with lower values yielded
                // first.
                foreach (Town town in townManager)
                    if (town.Importance < TownImportance.MajorVillage)
                        yield return town;

                foreach (Town town in townManager)
                    if (town.Importance >= TownImportance.MajorVillage)
                        yield return town;
            }
        }

        public Waypoint FindNearest(EarthPosition position)
        {
            // A NaN radius means no limit.
            return FindNearest(position, double.NaN);
        }

        public Waypoint FindNearest(EarthPosition position, double maximumRadius)
        {
            return FindNearest(AllWaypoints, position, maximumRadius);
        }

        /// <summary>
        /// Finds the nearest waypoint of the kind given; a type that names no kind of waypoint
        /// (a plain position, or unknown) lets any waypoint match.
        /// </summary>
        public Waypoint FindNearest(EarthPosition position, double maximumRadius, ResolvedWaypointType waypointType)
        {
            // These six types filter the enumeration with Turningpoint.GetResolvedWaypointType;
            // any other value searches all waypoints.
            switch (waypointType)
            {
                case ResolvedWaypointType.Aerodrome:
                case ResolvedWaypointType.RadioAid:
                case ResolvedWaypointType.ReportingPoint:
                case ResolvedWaypointType.UserWaypoint:
                case ResolvedWaypointType.Town:
                case ResolvedWaypointType.OtherWaypoint:
                    return FindNearest(AllWaypoints.Where(w => Turningpoint.GetResolvedWaypointType(w) == waypointType), position, maximumRadius);
                default:
                    return FindNearest(position, maximumRadius);
            }
        }

        public Waypoint FindNearest(IEnumerable waypoints, EarthPosition position, double maximumRadius)
        {
            // Starting from MaxValue, any waypoint can become best; null is returned when the
            // sequence is empty or nothing lies within the radius.
            double bestDistance = double.MaxValue;
            Waypoint bestWaypoint = null;

            // An empty region stands for no limit, so every waypoint is measured.
            SphereRegion region = double.IsNaN(maximumRadius) ? SphereRegion.Empty : new SphereRegion(position, maximumRadius);

            // foreach casts each item to Waypoint, so a sequence holding other objects throws
            // InvalidCastException.
            foreach (Waypoint waypoint in waypoints)
            {
                if (region.IsEmpty || waypoint.IsInside(region))
                {
                    var distance = GreatCircle.CalculateDistance(position, waypoint.Position);

                    // Distance must be strictly below the radius, and a tie keeps the earlier
                    // waypoint. Example: with radius 0.055, a waypoint exactly 0.055 away is
                    // rejected.
                    if ((double.IsNaN(maximumRadius) || distance < maximumRadius) && distance < bestDistance)
                    {
                        bestDistance = distance;
                        bestWaypoint = waypoint;
                    }
                }
            }
            return bestWaypoint;
        }

        public IEnumerable<Waypoint> SearchByIdentifier(string identifier)
        {
            // As an iterator, this null check runs on the first MoveNext, not when the method is
            // called.
            if (identifier == null) throw new ArgumentNullException(nameof(identifier));

            // Input is upper-cased and trimmed, and an empty result yields nothing; towns are
            // excluded from the search.
            identifier = identifier.ToUpper().Trim();

            if (identifier.Length == 0)
            {
                yield break;
            }
            foreach (var waypoint in GetWaypoints(false))
            {
                var airfield = waypoint as Aerodrome;

                // == is an ordinal, case-sensitive comparison, so stored names match only if they
                // equal the upper-cased text; aerodromes also match on LocalIdentifier.
                if (waypoint.Identifier == identifier || waypoint.Name == identifier)
                    yield return waypoint;
                else if (airfield != null && airfield.LocalIdentifier == identifier)
                    yield return waypoint;
            }
        }

        /// <summary>
        /// Enumerates waypoints
        /// </summary>
        public IEnumerable<Waypoint> Search(string searchText, EarthPosition currentPosition, CancellationToken cancellationToken)
        {
            // As in SearchByIdentifier, this check is deferred until enumeration starts; empty
            // text yields nothing.
            if (searchText == null) throw new ArgumentNullException(nameof(searchText));
            if (searchText.Length == 0) yield break;

            // With a valid current position, IRPs within 60 whose identifier starts with the text,
            // ignoring case, are yielded first. Cancellation is not checked in this loop, and an
            // IRP yielded here can appear again below.
            if (EarthPosition.IsValid(currentPosition))
            {
                var searchRegion = new SphereRegion(currentPosition, 60);

                foreach (InstrumentReportingPoint waypoint in InstrumentReportingPointManager)
                {
                    if (!searchRegion.Contains(waypoint.Position)) continue;
                    if (!waypoint.Identifier.StartsWith(searchText, StringComparison.InvariantCultureIgnoreCase)) continue;
                    if (GreatCircle.CalculateDistance(waypoint.Position, currentPosition) >= 60) continue;
                    yield return waypoint;
                }
            }
            // Short texts are forced to upper case, so they always take the identifier branch:
            // "ab" becomes "AB". "Abc" stays mixed and uses name search, while "ABC" uses
            // identifier search.
            if (searchText.Length < 3)
                searchText = searchText.ToUpper();
            var compareInfo = System.Globalization.CultureInfo.InvariantCulture.CompareInfo;

            // Text with no lowercase letters is treated as an identifier and matched exactly
            // through SearchByIdentifier.
            if (searchText.ToUpper() == searchText)
            {
                foreach (Waypoint waypoint in SearchByIdentifier(searchText))
                {
                    yield return waypoint;

                    // Cancellation is checked only after a result is delivered, so the current
                    // result is always yielded.
                    if (cancellationToken != null && cancellationToken.Cancelled)
                        yield break;
                }
                yield break;
            }
            foreach (Waypoint waypoint in GetWaypoints(true))
            {
                var searchExactString = true;
                var searchWithinString = true;

                var vrp = waypoint as VisualReportingPoint;
                var irp = waypoint as InstrumentReportingPoint;
                // IRPs and airways reporting points match only on an exact identifier, ignoring
                // case. Other waypoints also match when their Name contains the text, ignoring
                // case and diacritics, so an unaccented search text finds an accented name.
                if (irp != null || (vrp != null && vrp.Type == ReportingPointType.AirwaysReportingPoint)) searchWithinString = false;
                if ((searchExactString && StringComparer.InvariantCultureIgnoreCase.Compare(waypoint.Identifier, searchText) == 0) ||
                    (searchWithinString && compareInfo.IndexOf(waypoint.Name, searchText, System.Globalization.CompareOptions.IgnoreCase | System.Globalization.CompareOptions.IgnoreNonSpace) != -1))
                    yield return waypoint;

                // Checked after every waypoint, matched or not, so a long scan with no hits can
                // still be stopped.
                if (cancellationToken != null && cancellationToken.Cancelled)
                    yield break;
            }
        }

        /// <summary>
        /// Performs any neccessary post-load taks after waypoints have been loaded
        /// </summary>
        /// <returns>Returns true if the main thread needs to process more tasks after this</returns>
        public bool PerformPostLoadTasks()
        {
            // Each manager gets its own if, so all seven run even after one returns true; the
            // result is true if any did.
            var result = false;

            if (AerodromeManager.PerformPostPackageLoadTasksForegroundThread()) result = true;
            if (TownManager.PerformPostPackageLoadTasksForegroundThread()) result = true;
            if (RadioAidManager.PerformPostPackageLoadTasksForegroundThread()) result = true;
            if (UserWaypointManager.PerformPostPackageLoadTasksForegroundThread()) result = true;
            if (VisualReportingPointManager.PerformPostPackageLoadTasksForegroundThread()) result = true;
            if (InstrumentReportingPointManager.PerformPostPackageLoadTasksForegroundThread()) result = true;
            if (MiscWaypointManager.PerformPostPackageLoadTasksForegroundThread()) result = true;
            return result;
        }
    }
}
