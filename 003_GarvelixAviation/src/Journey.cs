/*
 * Models one journey of a trip: a start turningpoint, an ordered list of rhumb-line legs and an
 * optional alternate leg chained after the last leg. Every edit reaches OnRouteChanged, which
 * marks the flight model stale and either raises RouteChanged at once or, inside a
 * BeginBulkChanges/EndBulkChanges pair, remembers whether geography changed and raises one event
 * when the outermost pair closes. Time, fuel and per-leg figures are built lazily by EnsureModels,
 * which reruns the simulation and refills the per-leg cache only after such a change. Edits at a
 * journey's first or last point coordinate with neighbouring journeys through Trip.JoinJourneys
 * under trip-level bulk changes.
 */
namespace Garvelix.Aviation;

using Garvelix.Mapping;
using Garvelix.Aviation.Loaders;

using System;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics.CodeAnalysis;

public class Journey
{
    /// <summary>
    /// Owning trip; it supplies the aircraft, the data supply and the journey list used to find
    /// neighbouring journeys.
    /// </summary>
    private Trip trip;
    private LegCollection legs;
    /// <summary>
    /// Sum of the main legs' distances only, without the alternate; CalculateTotalDistance
    /// recomputes it on each geography change, not on read.
    /// </summary>
    private double totalDistance;
    private Turningpoint start;
    /// <summary>
    /// Kept outside Legs, but ChainLegsTogether starts it at the last main leg's finish and AllLegs
    /// yields it last.
    /// </summary>
    private RhumbLineLeg? alternate;
    public static CourseType DefaultCourseType { get { return CourseType.GreatCircle; } }
    private CourseType courseType = DefaultCourseType;
    /// <summary>
    /// DateTime.MinValue means no takeoff time is set: Serialize then omits the Time attribute and
    /// EnsureModels uses the current UTC time instead.
    /// </summary>
    private DateTime takeoffTime = DateTime.MinValue;
    private JourneyFlightRules flightRules = JourneyFlightRules.Vfr;
    private WeightBalanceFuel weightBalanceFuel;
    private WeakAirfieldCollection? referencedAirfields;
    /// <summary>
    /// Simple flight data keyed by leg instance; cleared and refilled for every leg in AllLegs on
    /// each model rebuild.
    /// </summary>
    private Dictionary<RhumbLineLeg, FlightData> simpleDataCache;
    private FlightModel? model;
    /// <summary>
    /// Set false by every route change; EnsureModels reruns the simulation only while this is
    /// false.
    /// </summary>
    private bool modelValid;
    private CruiseProfile? cruiseProfile;
    private VerticalPosition level;

    /// <summary>
    /// Supplies the PlannedFuel attribute from the weight of the aircraft's first fuel loading
    /// point; an aircraft with no fuel loading point yields 1.0.
    /// </summary>
    private static double GetLegacyPlannedFuel(Journey journey)
    {
        foreach (LoadingPointBase lp in journey.Trip.Aircraft.LoadingPoints)
            if (lp is FuelLoadingPoint loadingPoint)
                return journey.WeightBalanceFuel.GetLoadingPointValue(loadingPoint);

        return 1.0;
    }

    /// <summary>
    /// Writes one element named elementName holding the journey attributes, then one child per leg
    /// in AllLegs, then WeightBalance and ReferencedAirfields. Cruise profiles and loading-point
    /// weights are written only when the aircraft is not a placeholder.
    /// </summary>
    public static void Serialize(Journey journey, XmlWriter writer, string elementName)
    {
        writer.WriteStartElement(elementName);
        writer.WriteAttributeString("CourseType", journey.CourseType.ToString());
        writer.WriteAttributeString("Start", journey.Start.Position.ToPlainString());
        writer.WriteAttributeString("StartType", journey.Start.WaypointType.ToString());
        writer.WriteAttributeString("Level", journey.Level.ToPlainString());

        if (!journey.Trip.Aircraft.IsPlaceholder)
            writer.WriteAttributeString("CruiseProfile", journey.CruiseProfile.Text);

        if (journey.TakeoffTime != System.DateTime.MinValue)
            // Use this format because it's independant of the system locale,
            // and much shorter.
            writer.WriteAttributeString("Time", journey.TakeoffTime.ToFileTimeUtc().ToString(System.Globalization.CultureInfo.InvariantCulture));

        writer.WriteAttributeString("Rules", journey.FlightRules.ToString());
        // Six decimals in the invariant culture, so 12.5 is written as "12.500000" whatever the
        // system locale.
        writer.WriteAttributeString("PlannedFuel", GetLegacyPlannedFuel(journey).ToString("f6", System.Globalization.CultureInfo.InvariantCulture));

        foreach (RhumbLineLeg leg in journey.AllLegs)
        {
            // The reference comparison marks the alternate with its own element name although it
            // is written in the same loop as the main legs.
            writer.WriteStartElement(leg == journey.Alternate ? "Alternate" : "RhumbLineRoute");

            writer.WriteAttributeString("To", leg.Finish.Position.ToPlainString());
            writer.WriteAttributeString("ToType", leg.Finish.WaypointType.ToString());
            if (leg.Finish.UserName != null && leg.Finish.UserName.Length != 0)
                writer.WriteAttributeString("UserName", leg.Finish.UserName);

            writer.WriteAttributeString("Level", leg.Level.ToPlainString());
            // Reduced to one letter: "F" for Forward and "B" for any other direction.
            writer.WriteAttributeString("LevelChange", leg.AltitudeChangeDirection == AltitudeChangeDirection.Forward ? "F" : "B");

            if (!journey.Trip.Aircraft.IsPlaceholder)
            {
                // A leg with no cruise profile of its own writes no attribute.
                if (leg.CruiseProfile != null)
                    writer.WriteAttributeString("CruiseProfile", leg.CruiseProfile.Text);
            }

            writer.WriteEndElement();
        }

        if (!journey.Trip.Aircraft.IsPlaceholder)
        {
            writer.WriteStartElement("WeightBalance");
            foreach (LoadingPointBase lp in journey.Trip.Aircraft.LoadingPoints)
            {
                writer.WriteStartElement("LoadingPoint");
                writer.WriteAttributeString("Name", lp.Name);
                writer.WriteAttributeString("Weight", SerializationUtilities.ConvertToString(journey.WeightBalanceFuel.GetLoadingPointValue(lp)));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        writer.WriteStartElement("ReferencedAirfields");
        // Reading ReferencedAirfields creates the collection when needed, so a journey without
        // references writes an empty element here.
        foreach (WeakAirfieldReference reference in journey.ReferencedAirfields.AirfieldReferences)
        {
            writer.WriteStartElement("Airfield");
            // ICAO is optional per airfield; Position is always written.
            if (reference.Icao != null)
                writer.WriteAttributeString("ICAO", reference.Icao.Identifier);
            writer.WriteAttributeString("Position", reference.Position.ToPlainString());
            writer.WriteEndElement();
        }

        writer.WriteEndElement(); // ReferencedAirfields

        writer.WriteEndElement(); // Journey
    }

    /// <summary>
    /// Returns null when there is no trip, when this journey is not in the trip's list, or when it
    /// is the first journey.
    /// </summary>
    public Journey? PreviousJourney
    {
        get
        {
            if (this.Trip == null)
                return null;

            int index = this.Trip.Journeys.IndexOf(this);
            
            if (index == -1 || index == 0)
                return null;

            return (Journey?)this.Trip.Journeys[index - 1];
        }
    }

    public Journey? NextJourney
    {
        get
        {
            if (this.Trip == null)
                return null;
            
            int index = this.Trip.Journeys.IndexOf(this);
            // Returns null when this journey is not in the trip's list or is the last journey.
            if (index == -1 || index == this.Trip.Journeys.Count - 1)
                return null;
            
            return (Journey?)this.Trip.Journeys[index + 1];
        }
    }

    /// <summary>
    /// Created on first read, and the change handler is attached at that moment, so
    /// resolved-airfield changes are reported as condition changes from then on.
    /// </summary>
    public WeakAirfieldCollection ReferencedAirfields
    {
        get
        {
            if(referencedAirfields == null)
            {
                referencedAirfields = new WeakAirfieldCollection();
                referencedAirfields.ResolvedAirfieldsChanged += OnReferencedAirfieldsChanged;
            }

            return referencedAirfields;
        }
    }

    private void OnReferencedAirfieldsChanged(object? sender, EventArgs e)
    {
        OnRouteChanged(new RouteChangeEventArgs(this, RouteChangeType.Conditions));
    }

    public WeightBalanceFuel WeightBalanceFuel
    {
        get { return weightBalanceFuel; }
    }

    /// <summary>
    /// Legs and the cache exist before the start turningpoint is created from this journey; the
    /// cruise profile and level start from the trip aircraft's defaults.
    /// </summary>
    internal Journey(Trip trip)
    {
        this.trip = trip;
        legs = new LegCollection(this);
        simpleDataCache = new Dictionary<RhumbLineLeg, FlightData>();
        start = Turningpoint.CreateStartingTurningpoint(this);
        // Moving the start raises a geography route change through OnStartPositionChanged.
        start.PositionChanged += OnStartPositionChanged;
        cruiseProfile = trip.Aircraft.GetDefaultCruiseProfile();
        level = trip.Aircraft.DefaultLevel;
        weightBalanceFuel = new WeightBalanceFuel(this);
    }

    public Trip Trip
    {
        get { return trip; }
        internal set { trip = value; }
    }

    private IFlightModelDataSupply? DataSupply { get { return trip.DataSupply; } }

    /// <summary>
    /// Passes the new data supply notice to every leg, alternate included; the geography change,
    /// which also recomputes TotalDistance, is raised only when there are main legs.
    /// </summary>
    internal void NotifyDataSupplyChanged()
    {
        foreach (RhumbLineLeg leg in AllLegs)
            leg.NotifyDataSupplyChanged();
        if (Legs.Count != 0)
            OnGeographyChanged();
    }

    private void InvalidateModel()
    {
        modelValid = false;
    }

    /// <summary>
    /// Rebuilds the model and the simple data cache only while modelValid is false; throws
    /// InvalidOperationException when there is no trip or no data supply, even if the model is
    /// current.
    /// </summary>
    private void EnsureModels()
    {
        if (trip == null)
            throw new InvalidOperationException("No Trip!");
        if (DataSupply == null)
            throw new InvalidOperationException("No DataSupply");

        if (!modelValid)
        {
            try
            {
                // With no takeoff time set, results depend on the moment they are first computed
                // after a change.
                DateTime takeoffTime = TakeoffTime;
                if (takeoffTime == DateTime.MinValue)
                    takeoffTime = DateTime.UtcNow;

                RhumbLineLeg[] legs = new RhumbLineLeg[Legs.Count];
                Legs.CopyTo(legs, 0);

                FlightModelSimulation simulation = new FlightModelSimulation(
                    this,
                    DataSupply,
                    trip.Aircraft.ClimbProfile,
                    trip.Aircraft.DescentProfile,
                    takeoffTime);

                model = simulation.RunFlightModel();
                simpleDataCache.Clear();

                // The cache covers the alternate too, computed with the journey-level cruise
                // profile and the same takeoff time as the simulation.
                foreach (RhumbLineLeg leg in AllLegs)
                    simpleDataCache[leg] = FlightData.Calculate(leg, DataSupply, this.CruiseProfile, takeoffTime);
            }
            finally
            {
            }

            // Reached only when the rebuild did not throw; after an exception the flag stays false
            // and the next read tries again.
            modelValid = true;
        }
    }

    /// <summary>
    /// Uses the model's total when there is one; otherwise sums ExtraTimeAtStart plus simple time
    /// over the main legs only, so legs of 0:30 and 0:20 with 0:05 extra on the first give 0:55.
    /// </summary>
    public TimeSpan TotalTime
    {
        get
        {
            EnsureModels();

            if (Model != null)
                return Model.TotalTime;
            
            TimeSpan time = TimeSpan.Zero;
            foreach (RhumbLineLeg leg in Legs)
                time += leg.ExtraTimeAtStart + GetRouteSimpleData(leg).Time;
            
            return time;
        }
    }

        /// <summary>
        /// The alternate's share always comes from simple data, even when a full model exists.
        /// </summary>
        public TimeSpan TotalTimeWithAlternate
        {
            get
            {
                var time = this.TotalTime;
                if (Alternate != null)
                    time += this.GetRouteSimpleData(Alternate).Time;

                return time;
            }
        }

        /// <summary>
        /// Taken from the model when present, otherwise the sum of the main legs' simple fuel burn;
        /// the alternate is excluded either way.
        /// </summary>
        public double TotalFuel
    {
        get
        {
            EnsureModels();

            if (Model != null)
                return Model.TotalFuel;
            
            double fuel = 0;
            foreach (RhumbLineLeg leg in Legs)
                fuel += this.GetRouteSimpleData(leg).FuelBurn;

            return fuel;
        }
    }

    /// <summary>
    /// Each read runs EnsureModels, so it may trigger a simulation and throws when there is no trip
    /// or data supply.
    /// </summary>
    public FlightModel? Model
    {
        get
        {
            EnsureModels();
            return model;
        }
    }

    /// <summary>
    /// The bulk pair turns the three edits into one geography RouteChanged at the end.
    /// </summary>
    public void ClearGeography()
    {
        BeginBulkChanges();
        Legs.Clear();
        Start.Position = EarthPosition.Unknown;
        Alternate = null;
        EndBulkChanges();
    }

    /// <summary>
    /// ClearGeography's own bulk pair is nested here, so its End only lowers the count; the
    /// geography flag survives because only the outermost Begin resets it, and one event is raised
    /// by the final End.
    /// </summary>
    public void Clear()
    {
        BeginBulkChanges();
        ClearGeography();
        TakeoffTime = DateTime.MinValue;
        Level = this.Trip.Aircraft.DefaultLevel;
        this.WeightBalanceFuel.Reset();
        EndBulkChanges();
    }

    /// <summary>
    /// The setter accepts only profiles the trip's aircraft has, and raises a conditions change
    /// only when the reference differs.
    /// </summary>
    public CruiseProfile CruiseProfile
    {
        get
        {
            return cruiseProfile!;
        }
        set
        {
            if (value == null) throw new ArgumentNullException("value");
            if (!trip.Aircraft.HasCruiseProfile(value))
                throw new ArgumentOutOfRangeException("value");

            if (value != cruiseProfile)
            {
                cruiseProfile = value;
                OnConditionsChanged();
            }
        }
    }

    /// <summary>
    /// Main legs in order, then the alternate when one is set.
    /// </summary>
    public IEnumerable<RhumbLineLeg> AllLegs
    {
        get
        {
            foreach (RhumbLineLeg leg in Legs)
                yield return leg;

            if (Alternate != null)
                yield return Alternate;
        }
    }

    private void OnStartPositionChanged(object? sender, EventArgs e)
    {
        OnRouteChanged(new RouteChangeEventArgs(this, RouteChangeType.Geography));
    }

    /// <summary>
    /// Replacing the alternate detaches the old one from this journey and its start, attaches the
    /// new one, re-chains so it starts at the last main leg's finish or at Start, then raises a
    /// geography change.
    /// </summary>
    public RhumbLineLeg? Alternate
    {
        get { return alternate; }
        set
        {
            if(value != alternate)
            {
                if(alternate != null)
                {
                    alternate.SetJourney(null);
                    alternate.SetStart(null);
                }

                alternate = value;

                if(alternate != null)
                    alternate.SetJourney(this);

                ChainLegsTogether();
                OnGeographyChanged();
            }
        }
    }

    /// <summary>
    /// An alternate on its own does not count; at least one main leg is required.
    /// </summary>
    public bool HasAlternate
    {
        get
        {
            return Legs.Count != 0 && Alternate != null;
        }
    }

    /// <summary>
    /// Marked obsolete as an error, so any call to it fails to compile.
    /// </summary>
    [Obsolete("Use the TotalTimeWithAlternate property instead.", true)]
    public TimeSpan GetTotalTimeWithAlternate()
    {
        TimeSpan time = TotalTime;
        if (Alternate != null)
            time += this.GetRouteSimpleData(Alternate).Time;

        return time;
    }

    /// <summary>
    /// Maps a distance along the route, alternate included, to elapsed time: full ExtraTimeAtStart
    /// plus time for each earlier leg, then the target leg's extra time plus a proportional share.
    /// Legs of 10 and 20 nm taking 0:06 and 0:12 give 0:06 + 0:12 × 5/20 = 0:09 at 15 nm. A
    /// distance beyond the route returns zero.
    /// </summary>
    public TimeSpan GetTimeFromDistance(double miles)
    {
        TimeSpan time = TimeSpan.Zero;

        double distanceAlongLeg;
        RhumbLineLeg? leg = GetLegFromDistance(miles, out distanceAlongLeg);
        if (leg != null)
        {
            foreach (RhumbLineLeg current in this.AllLegs)
            {
                time += current.ExtraTimeAtStart;
                if (current == leg)
                {
                    // A zero-length leg adds only its extra time, avoiding a division by zero.
                    if (leg.Distance > 0)
                    {
                        // The alternate is not in Legs, so GetLegModel falls back to simple data
                        // for it.
                        TimeSpan extra = TimeSpan.FromSeconds(this.GetLegModel(leg)!.Time.TotalSeconds * distanceAlongLeg / leg.Distance);
                        time += extra;
                    }
                    break;
                }

                time += this.GetLegModel(current)!.Time;
            }
        }

        return time;
    }

    /// <summary>
    /// Walks AllLegs with a running total and returns the first leg whose end reaches miles. A
    /// point exactly on a boundary belongs to the earlier leg: 10 on legs of 10 and 20 gives the
    /// first leg, 10 along it. Negative miles give the first leg with a negative offset; past the
    /// end gives null and NaN.
    /// </summary>
    public RhumbLineLeg? GetLegFromDistance(double miles, out double distanceAlongLeg)
    {
        double distanceUpToStartOfLeg = 0;

        foreach (RhumbLineLeg leg in AllLegs)
        {
            if (miles <= distanceUpToStartOfLeg + leg.Distance)
            {
                distanceAlongLeg = miles - distanceUpToStartOfLeg;
                return leg;
            }

            distanceUpToStartOfLeg += leg.Distance;
        }

        distanceAlongLeg = double.NaN;
        return null;
    }

    public EarthPosition GetPosition(double miles)
    {
        double distanceAlongLeg;
        RhumbLineLeg? leg = GetLegFromDistance(miles, out distanceAlongLeg);

        if (leg != null)
            return leg.GetPositionAtFraction(distanceAlongLeg / leg.Distance);

        return EarthPosition.Unknown;
    }

    /// <summary>
    /// Empty when there are no legs, even if Start has a position; otherwise Start, each leg's
    /// finish, then the alternate's finish.
    /// </summary>
    public IEnumerable<Turningpoint> AllTurningpoints
    {
        get
        {
            if (Legs.Count != 0)
            {
                yield return Start;

                foreach (RhumbLineLeg leg in Legs)
                    yield return leg.Finish;

                if (HasAlternate)
                    yield return Alternate!.Finish;
            }
        }
    }

    /// <summary>
    /// Builds a new list each call; Start is left out when its position is unknown, and with no
    /// legs the list is empty.
    /// </summary>
    public ICollection<Turningpoint> GetWaypoints()
    {
        List<Turningpoint> waypoints = new List<Turningpoint>();
        if (Start.Position != EarthPosition.Unknown && Legs.Count != 0)
            waypoints.Add(Start);
        foreach (RhumbLineLeg leg in Legs)
            waypoints.Add(leg.Finish);

        if (HasAlternate)
            waypoints.Add(Alternate!.Finish);

        return waypoints;
    }

    /// <summary>
    /// Prefers the detailed model data for the leg and falls back to simple data.
    /// </summary>
    public LegModelBase? GetLegModel(RhumbLineLeg leg)
    {
        RhumbLineLegFlightModel? model = GetRouteModelData(leg);
        if (model != null)
            return model;
        else
            return GetRouteSimpleData(leg);
    }

    /// <summary>
    /// A leg's index in Legs selects its entry in RhumbLineVerticalNavigation, so model entries are
    /// read as one per main leg in order; the alternate and foreign legs get null. Reading Model
    /// may run the simulation.
    /// </summary>
    public RhumbLineLegFlightModel? GetRouteModelData(RhumbLineLeg leg)
    {
        int index = Legs.IndexOf(leg);
        if (index != -1 && Model != null)
            return Model.RhumbLineVerticalNavigation[index];
        else
            return null;
    }

    /// <summary>
    /// After EnsureModels every leg of AllLegs is cached, so the fallback serves only legs not in
    /// this journey, computed at the current UTC time and not stored.
    /// </summary>
    public FlightData GetRouteSimpleData(RhumbLineLeg leg)
    {
        EnsureModels();
        FlightData data;
        if (simpleDataCache.TryGetValue(leg, out data))
            return data;
        else
        {
            data = FlightData.Calculate(leg, DataSupply!, this.CruiseProfile, DateTime.UtcNow);
            return data;
        }
    }

    public Turningpoint Start
    {
        get { return start; }
    }

    /// <summary>
    /// True once the journey has a start position, so it can be drawn and written out.
    /// </summary>
    public bool IsValid
    {
        get { return start.Position != EarthPosition.Unknown; }
    }

    /// <summary>
    /// Unknown when there are no legs; the alternate is ignored.
    /// </summary>
    public EarthPosition FinishPosition
    {
        get
        {
            if (Legs.Count == 0)
                return EarthPosition.Unknown;
            else
                return Legs[Legs.Count - 1].Finish.Position;
        }
    }

    /// <summary>
    /// Nesting depth of bulk changes; RouteChanged is held back while it is above zero.
    /// </summary>
    private int bulkChangeCount = 0;
    /// <summary>
    /// Remembers whether any held-back change was geography, so the single closing event carries
    /// that type.
    /// </summary>
    private bool bulkChangeGeographyChanged;

    /// <summary>
    /// Only the outermost Begin resets the flag, so nested pairs accumulate into it.
    /// </summary>
    public void BeginBulkChanges()
    {
        bulkChangeCount++;
        if (bulkChangeCount == 1)
            bulkChangeGeographyChanged = false;
    }

    /// <summary>
    /// An unmatched End throws. The outermost End invalidates fuel and raises one RouteChanged,
    /// Geography if any held-back change was geography and otherwise Conditions, even when nothing
    /// changed; with no trip it raises nothing.
    /// </summary>
    public void EndBulkChanges()
    {
        if (bulkChangeCount == 0)
            throw new InvalidOperationException();
        bulkChangeCount--;
        if (bulkChangeCount == 0)
        {
            if (this.Trip == null)
                return;

            this.WeightBalanceFuel.InvalidateFuel();
            OnRouteChanged(new RouteChangeEventArgs(this, bulkChangeGeographyChanged ? RouteChangeType.Geography : RouteChangeType.Conditions));
        }
    }

    /// <summary>
    /// After the trip's aircraft changes, maps the journey's and each leg's cruise profile to the
    /// new aircraft's profile with the same Text, or its default. When properties is false and no
    /// leg has its own level, the level resets to the aircraft default. A conditions change is
    /// always raised.
    /// </summary>
    internal void NotifyTripAircraftChanged(bool properties)
    {
        if(!trip.Aircraft.HasCruiseProfile(cruiseProfile))
        {
            CruiseProfile? existing = trip.Aircraft.FindCruiseProfile(CruiseProfile.Text);
            cruiseProfile = (existing != null) ? existing : trip.Aircraft.GetDefaultCruiseProfile();
        }

        foreach (RhumbLineLeg leg in AllLegs)
        {
            if (leg.CruiseProfile != null && !trip.Aircraft.HasCruiseProfile(leg.CruiseProfile))
            {
                CruiseProfile? existing = trip.Aircraft.FindCruiseProfile(leg.CruiseProfile.Text);
                leg.CruiseProfile = (existing != null) ? existing : trip.Aircraft.GetDefaultCruiseProfile();
            }
        }

        if (weightBalanceFuel != null)
            weightBalanceFuel.NotifyTripAircraftChanged(properties);

        // ensure our altitude is sensible
        if (!properties && !HasLegsWithExplicitLevel())
        {
            Level = trip.Aircraft.DefaultLevel;
        }

        OnConditionsChanged();
    }

    /// <summary>
    /// SeaLevel counts as no explicit level here, matching the value SetLevel writes into a leg.
    /// </summary>
    bool HasLegsWithExplicitLevel()
    {
        foreach (RhumbLineLeg leg in this.Legs)
        {
            if (leg.Level != VerticalPosition.SeaLevel)
                return true;
        }

        return false;
    }

    public event EventHandler<RouteChangeEventArgs>? RouteChanged;

    /// <summary>
    /// The model is invalidated on every change, even inside a bulk pair; only outside one are fuel
    /// invalidated and RouteChanged raised at once.
    /// </summary>
    protected virtual void OnRouteChanged(RouteChangeEventArgs e)
    {
        InvalidateModel();

        if (bulkChangeCount == 0)
        {
            this.WeightBalanceFuel.InvalidateFuel();
            if(RouteChanged != null)
                RouteChanged(this, e);
        }
        else if(e.ChangeType == RouteChangeType.Geography)
            bulkChangeGeographyChanged = true;
    }

    internal void OnConditionsChanged()
    {
        OnRouteChanged(new RouteChangeEventArgs(this, RouteChangeType.Conditions));
    }

    /// <summary>
    /// Distance is recomputed before the event so handlers read the new TotalDistance.
    /// </summary>
    internal void OnGeographyChanged()
    {
        CalculateTotalDistance();
        OnRouteChanged(new RouteChangeEventArgs(this, RouteChangeType.Geography));
    }

    private void CalculateTotalDistance()
    {
        totalDistance = 0;
        foreach (RhumbLineLeg leg in Legs)
            totalDistance += leg.Distance;
    }

    public JourneyFlightRules FlightRules
    {
        get
        {
            return flightRules;
        }
        set
        {
            if (value != flightRules)
            {
                flightRules = value;
                OnConditionsChanged();
            }
        }
    }

    public DateTime TakeoffTime
    {
        get
        {
            return takeoffTime;
        }
        set
        {
            if (value != takeoffTime)
            {
                takeoffTime = value;
                OnConditionsChanged();
            }
        }
    }

    /// <summary>
    /// A new course type is passed to every leg, alternate included, and counts as a geography
    /// change.
    /// </summary>
    public CourseType CourseType
    {
        get
        {
            return courseType;
        }
        set
        {
            if (value != courseType)
            {
                courseType = value;
                foreach (RhumbLineLeg leg in AllLegs)
                    leg.NotifyDataSupplyChanged();
                OnGeographyChanged();
            }
        }
    }

    /// <summary>
    /// The desired cruise altitude (flight level or altitude.)
    /// </summary>
    public void SetLevel(VerticalPosition level)
    {
        // For a single-leg journey whose leg has its own level, the leg level is cleared to
        // SeaLevel and the journey level set in one bulk pair, so only one event is raised.
        if (Legs.Count == 1 && Legs[0].Level != VerticalPosition.SeaLevel)
        {
            BeginBulkChanges();
            Legs[0].Level = VerticalPosition.SeaLevel;
            Level = level;
            EndBulkChanges();
        }
        else
            Level = level;
    }

    /// <summary>
    /// Heights, Invalid and Unlimited are rejected; a real change counts as geography, not
    /// conditions.
    /// </summary>
    public VerticalPosition Level
    {
        get { return level; }
        set
        {
            if (value.Type == VerticalPositionType.Height)
                throw new ArgumentException("Value cannot be a height.");
            if (value == VerticalPosition.Invalid)
                throw new ArgumentException("Value cannot be invalid.");
            if (value == VerticalPosition.Unlimited)
                throw new ArgumentException("Value cannot be unlimited.");

            if (value != level)
            {
                level = value;
                OnGeographyChanged();
            }
        }
    }

    /// <summary>
    /// Returns the distance in nautical miles of the whole route.
    /// </summary>
    public double TotalDistance { get { return totalDistance; } }

    /// <summary>
    /// The alternate's distance is added only when HasAlternate, which also needs at least one main
    /// leg.
    /// </summary>
    public double TotalDistanceWithAlternate
    {
        get
        {
            if (HasAlternate)
                return TotalDistance + Alternate!.Distance;
            else
                return TotalDistance;
        }
    }

    public RhumbLineLeg? LastLeg
    {
        get
        {
            return Legs.Count != 0 ? Legs[Legs.Count - 1] : null;
        }
    }

    public LegCollection Legs { get { return legs; } }

    /// <summary>
    /// Captures every waypoint's position and name and every leg's level, profile and direction,
    /// clears the legs, puts Start at the old last point and adds legs back toward the old start.
    /// New leg i ends at old point i and covers the same pair as old leg i, taking its level and
    /// profile. For A-B-C: Start becomes C, then legs to B and to A.
    /// </summary>
    public void Reverse()
    {
        if (Legs.Count == 0)
            return;

        Turningpoint[] waypoints = new Turningpoint[Legs.Count + 1];
        waypoints[0] = Start;
        for (int i = 0; i < Legs.Count; i++)
            waypoints[i + 1] = Legs[i].Finish;

        EarthPosition[] positions = new EarthPosition[waypoints.Length];
        string?[] positionNames = new string[positions.Length];

        for (int i = 0; i < waypoints.Length; i++)
        {
            positions[i] = waypoints[i].Position;
            positionNames[i] = waypoints[i].UserName;
        }

        VerticalPosition[] altitudes = new VerticalPosition[Legs.Count];
        CruiseProfile?[] cruiseProfiles = new CruiseProfile[Legs.Count];
        AltitudeChangeDirection[] forwardAlt = new AltitudeChangeDirection[Legs.Count];

        for (int i = 0; i < Legs.Count; i++)
        {
            altitudes[i] = Legs[i].Level;
            cruiseProfiles[i] = Legs[i].CruiseProfile;
            forwardAlt[i] = Legs[i].AltitudeChangeDirection;
        }

        BeginBulkChanges();

        RhumbLineLeg[] oldLegs = new RhumbLineLeg[Legs.Count];
        Legs.CopyTo(oldLegs, 0);
        Legs.Clear();
        foreach (RhumbLineLeg leg in oldLegs)
        {
            leg.Finish = null!;
        }

        Level = level;
        Start.Position = positions[positions.Length - 1];

        for (int i = positions.Length - 2; i >= 0; i--)
        {
            RhumbLineLeg leg = new RhumbLineLeg(new Turningpoint(positions[i]), altitudes[i]);

            leg.Finish.UserName = positionNames[i];
            // The direction is the reverse of old leg i+1; the first new leg, where i is the last
            // index, keeps the constructor's direction.
            if (i < forwardAlt.Length - 1)
            {
                if (forwardAlt[i + 1] == AltitudeChangeDirection.Forward)
                    leg.AltitudeChangeDirection = AltitudeChangeDirection.Backward;
                else
                    leg.AltitudeChangeDirection = AltitudeChangeDirection.Forward;
            }

            leg.CruiseProfile = cruiseProfiles[i];

            Legs.Add(leg);
        }

        EndBulkChanges();
    }

    /// <summary>
    /// Removing the alternate only clears it; other legs must be in Legs. At a boundary with a
    /// neighbour that keeps enough legs, the shared point is moved onto the surviving geometry and
    /// the journeys are joined under trip bulk changes; a first leg otherwise moves Start to its
    /// finish before removal.
    /// </summary>
    public void DeleteLeg(RhumbLineLeg leg)
    {
        if (leg == null)
            throw new ArgumentNullException("leg");

        if (Alternate != null && leg == Alternate)
        {
            Alternate = null;
            return;
        }

        if (!Legs.Contains(leg))
            throw new ArgumentOutOfRangeException("leg");

        if (leg.Start == Start)
        {
            if (PreviousJourney != null && PreviousJourney.Legs.Count != 0 && Legs.Count >= 2)
            {
                var trip = Trip;
                trip.BeginBulkChanges();
                PreviousJourney.Legs[PreviousJourney.Legs.Count - 1].Finish.Position = leg.Finish.Position;
                Legs.Remove(leg);
                Start.Position = PreviousJourney.Legs[PreviousJourney.Legs.Count - 1].Finish.Position;
                this.Trip.JoinJourneys(Start);
                trip.EndBulkChanges();
            }
            else
            {
                BeginBulkChanges();
                Start.Position = leg.Finish.Position;
                Legs.Remove(leg);
                EndBulkChanges();
            }
        }
        else if (leg == Legs[Legs.Count - 1] && NextJourney != null && NextJourney.Legs.Count >= 2)
        {
            var trip = Trip;
            trip.BeginBulkChanges();
            NextJourney.Start.Position = leg.Start.Position;
            Legs.Remove(leg);
            this.Trip.JoinJourneys(NextJourney.Start);
            trip.EndBulkChanges();
        }
        else
        {
            Legs.Remove(leg);
        }
    }

    /// <summary>
    /// Boundary points shared with a neighbour are handled by joining the journeys and deleting the
    /// same point, found by index, from the joined journey as an interior point. Interior deletion
    /// removes the leg, then any leg whose start equals its finish; with
    /// resetStartPositionIfNecessary and no legs left, start, time and alternate are cleared.
    /// </summary>
    public void DeleteTurningpoint(Turningpoint turningpoint, bool resetStartPositionIfNecessary)
    {
        if (turningpoint == null)
            throw new ArgumentNullException("waypoint");

        if (Alternate != null && turningpoint == Alternate.Finish)
        {
            Alternate = null;
        }
        else if (turningpoint == Start && Legs.Count != 0 && PreviousJourney != null)
        {
            var trip = Trip;
            trip.BeginBulkChanges();
            // The previous journey's start is at index 0 and its finishes at 1..n, so index n is
            // the shared point: with 3 previous legs it is index 3.
            int startIndex = PreviousJourney.Legs.Count;
            Journey joined = trip.JoinJourneys(turningpoint);
            turningpoint = new List<Turningpoint>(joined.AllTurningpoints)[startIndex];
            joined.DeleteTurningpoint(turningpoint, resetStartPositionIfNecessary);
            trip.EndBulkChanges();
        }
        else if (Legs.Count != 0 && turningpoint == Legs[Legs.Count - 1].Finish && NextJourney != null)
        {
            var trip = Trip;
            trip.BeginBulkChanges();
            // This journey's start is at index 0 and its finishes at 1..n, so index n is its last
            // finish.
            int startIndex = Legs.Count;
            Journey joined = trip.JoinJourneys(turningpoint);       // joins at the end, new item will appear at the end.
            turningpoint = new List<Turningpoint>(joined.AllTurningpoints)[startIndex];
            joined.DeleteTurningpoint(turningpoint, resetStartPositionIfNecessary);
            trip.EndBulkChanges();
        }
        else if(Legs.Count == 0 && turningpoint == Start)
        {
            Start.Position = EarthPosition.Unknown;
        }
        else
        {
            BeginBulkChanges();

            if (turningpoint == Start)
                DeleteLeg(Legs[0]);
            else
                Legs.Remove(turningpoint.RouteFinishingAt!);

            // Walks backwards so removals do not shift the legs still to be checked.
            for (int i = Legs.Count - 1; i >= 0; i--)
            {
                if (Legs[i].Start.Position == Legs[i].Finish.Position)
                    Legs.RemoveAt(i);
            }
            if (Legs.Count == 0 & resetStartPositionIfNecessary)
            {
                // only do this if explicit - not when dragging the turningpoint out.
                // quite a dodgy hack, this...
                Start.Position = EarthPosition.Unknown;
                TakeoffTime = DateTime.MinValue;
                Alternate = null;
            }

            EndBulkChanges();
        }
    }

    /// <summary>
    /// Sets each main leg's start to the previous finish, beginning at Start; the alternate is
    /// detached first and then started at the last main leg's finish, or at Start when there are no
    /// legs.
    /// </summary>
    internal void ChainLegsTogether()
    {
        if (Alternate != null)
            Alternate.SetStart(null!);

        Turningpoint current = Start;
        foreach (RhumbLineLeg leg in Legs)
        {
            leg.SetStart(current);
            current = leg.Finish;
        }

        if (Legs.Count == 0)
            Start.SetRouteStartingFrom(null!);

        if (Alternate != null)
        {
            Alternate.SetStart(current);
            current = Alternate.Finish;
        }
    }

    /// <summary>
    /// Empty string when there are no legs, otherwise the start and finish names joined by " - ".
    /// </summary>
    public string ToString(Managers.WaypointManager waypointManager)
    {
        if (waypointManager == null) throw new ArgumentNullException("waypointManager");
        if (Legs.Count != 0)
        {
            return waypointManager.GetPositionName(Start.Position) + " - " + waypointManager.GetPositionName(FinishPosition);
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// The first call with an unknown start sets Start; later calls append a leg ending at the
    /// position. A position equal to the current end adds nothing and returns null.
    /// </summary>
    public Turningpoint? AddTurningpoint(EarthPosition position)
    {
        if (Start.Position == EarthPosition.Unknown)
        {
            Start.Position = position;
            return Start;
        }
        else if (Legs.Count == 0)
        {
            if (position != Start.Position)
            {
                Legs.Add(new RhumbLineLeg(new Turningpoint(position)));
                return Legs[0].Finish;
            }
        }
        else
        {
            RhumbLineLeg lastLeg = Legs[Legs.Count - 1];
            if (position != lastLeg.Finish.Position)
            {
                Legs.Add(new RhumbLineLeg(new Turningpoint(position), lastLeg));
                return Legs[Legs.Count - 1].Finish;
            }
        }
        return null;
    }

    /// <summary>
    /// Raises the level to at least the given altitude, rounded up. A flight level compares in
    /// hundreds rounded up, so 4550 gives FL46.
    /// </summary>
    public void ApplyMinimumAltitude(double altitude)
    {
        // Only ever raises the level. An altitude of 3000.2 gives 3001 ft; against a flight level
        // it gives ceil(30.01) = FL31.
        int minAlt = (int)Math.Ceiling(altitude);

        if (Level.Type == VerticalPositionType.Altitude && Level.Value < minAlt)
            Level = VerticalPosition.Altitude(minAlt);
        else if (Level.Type == VerticalPositionType.FlightLevel && Level.Value < (int)Math.Ceiling(minAlt / 100.0))
            Level = VerticalPosition.FlightLevel((int)Math.Ceiling(minAlt / 100.0));
    }

    /// <summary>
    /// Only interior points qualify: not Start, not the last leg's finish, and Legs must find a leg
    /// finishing at it.
    /// </summary>
    public bool CanSplitAtTurningpoint(Turningpoint turningpoint)
    {
        if (turningpoint == Start)
            return false; // this is never possible
        if (Legs.Count != 0 && turningpoint == Legs[Legs.Count - 1].Finish)
            return false; // this is never possible either

        if (Legs.FindLegFromFinishTurningpoint(turningpoint) == null)
            return false;
        return true;
    }

    /// <summary>
    /// True when the point is its journey's Start and a previous journey exists, or its last leg's
    /// finish and a next journey exists; throws for a point with no journey or trip.
    /// </summary>
    public static bool CanJoinAtTurningpoint(Turningpoint turningpoint)
    {
        if (turningpoint == null) throw new ArgumentNullException("turningpoint");
        if (turningpoint.Journey == null || turningpoint.Journey.trip == null) throw new InvalidOperationException();

        bool canJoinBefore, canJoinAfter;

        canJoinBefore = turningpoint == turningpoint.Journey.Start && turningpoint.Journey.PreviousJourney != null;
        canJoinAfter = turningpoint.Journey.legs.Count != 0 &&
            turningpoint == turningpoint.Journey.legs[turningpoint.Journey.Legs.Count - 1].Finish &&
            turningpoint.Journey.NextJourney != null;

        return canJoinBefore || canJoinAfter;
    }
}
