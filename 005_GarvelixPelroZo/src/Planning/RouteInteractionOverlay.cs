/*
 * Draws the trip's journeys on a map overlay as leg bands and turningpoint markers, and turns
 * touch gestures into route edits. Each Draw rebuilds the per-leg drawing cache when it is empty,
 * along with the turningpoint hit rectangles and the information box bounds. The gesture handlers
 * hit-test against exactly that state, so touches act on the last drawn frame. Taps start, extend
 * or clear the selected journey through snapped waypoints. Pans move turningpoints, split legs, or
 * drag an airfield information box away to hide it. While the GPS device is open, the
 * route-building taps are skipped and a drag needs a prior tap that highlights the leg.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using LanguageStrings = Garvelix.PelroZo.Properties.LanguageStrings;

#endregion

namespace Garvelix.PelroZo.Planning
{
    /// <summary>
    /// A MapOverlay whose event subscriptions are made in the constructor and undone in the same
    /// order in Dispose. Gesture state lives in fields between the TouchPanStarted, TouchPanMoved
    /// and TouchPanStopped calls, and Draw reads it to draw the drag preview.
    /// </summary>
    internal class RouteInteractionOverlay : MapOverlay
    {
        /// <summary>
        /// Radius, converted by ScaledRendering.Inches, within which SnapPosition pulls a position
        /// onto a rendered waypoint or an existing turningpoint. An aerodrome inside this radius
        /// beats any closer non-aerodrome target.
        /// </summary>
        private const float SNAPPROXIMITYINCHES = 0.15f;
        /// <summary>
        /// Compared against projection.Scale. Above it, DrawJourney draws each journey as one
        /// whole-route band and skips per-leg polygons unless a leg is hot, and DrawTurningpoints
        /// hides the turningpoints that have both an incoming and an outgoing leg.
        /// </summary>
        private const int DETAILEDROUTETHRESHOLD = 3000000;

        private PlanningServices planningServices;
        private Trip trip;
        private DataManager dataManager;
        private WarningThresholdOptions planningThresholdOptions;
        /// <summary>
        /// Backing field for SelectedTurningpoint. While it is non-null in planning mode, a tapped
        /// waypoint extends the route from it and the "tap another waypoint" bubble is drawn at its
        /// position.
        /// </summary>
        private Turningpoint selectedTurningpoint;
        private NavigationServices navigationServices;
        private MappingOptions mappingOptions;
        private MapHighlightingService highlightingService;
        private bool showInformationBoxes = true;
        /// <summary>
        /// Screen-space drawing per leg. EnsureRoutePolygons fills it only when it is empty, and
        /// camera or journey changes clear it. Legs whose course lies outside the projection clip
        /// region, or whose drawing could not be created, have no entry, so they are neither
        /// hit-testable nor drawn.
        /// </summary>
        private Dictionary<RhumbLineLeg, RouteSegmentDrawing> routeSegmentCache;
        /// <summary>
        /// Rebuilt on every Draw in drawing order, so GetTurningpointAtLocation searches it
        /// backwards to find the topmost marker. Turningpoints skipped while drawing, including the
        /// one being dragged, get no rectangle and cannot be hit.
        /// </summary>
        private List<KeyValuePair<Turningpoint, RectangleF>> turningpointRectangles;
        /// <summary>
        /// Hit areas of the airfield information boxes drawn in the last frame. Both are reset to
        /// empty at the start of each Draw, so they stay empty whenever no box was drawn.
        /// </summary>
        private RectangleF startInformationBounds;
        private RectangleF finishInformationBounds;
        /// <summary>
        /// Set by whichever bubble Draw paints last (the selection prompt, then the snapping hint)
        /// and exposed read-only through SpeechBubbleBounds.
        /// </summary>
        private RectangleF speechBubbleBounds;
        /// <summary>
        /// At most one of draggingLeg and draggingTurningpoint is the target of a pan.
        /// TouchPanStarted looks for a leg only when no turningpoint was hit, and TouchPanStopped
        /// clears both.
        /// </summary>
        private RhumbLineLeg draggingLeg;
        /// <summary>
        /// Leg whose statistics are redrawn on top of everything else. The 10-second timer and any
        /// journey change clear it. With the GPS device open, it also decides which leg and which
        /// turningpoints may be dragged.
        /// </summary>
        private RhumbLineLeg highlightLeg;
        private LegHighlightType legHighlightType;
        private Turningpoint draggingTurningpoint;
        /// <summary>
        /// Airfield whose information box was dragged away. DrawInformationBoxForLeg forgets it
        /// once Environment.TickCount has moved more than 300000 ms past hiddenAirfieldTime.
        /// </summary>
        private EarthPosition hiddenAirfieldPosition = EarthPosition.Unknown;
        /// <summary>
        /// Airfield whose information box is under the finger, or Unknown when no box is being
        /// dragged. While it is set, pans move the box instead of editing the route.
        /// </summary>
        private EarthPosition draggingAirfieldPosition = EarthPosition.Unknown;
        /// <summary>
        /// World position the drag preview is drawn to. While dragging it has already passed
        /// through SnapPosition, and it is reset to Unknown when a pan moves nothing.
        /// </summary>
        private EarthPosition targetPosition;
        /// <summary>
        /// Waypoint the current drag would land on. It gives the preview turningpoint its look and
        /// triggers the name-and-type hint bubble in Draw.
        /// </summary>
        private Waypoint snappingWaypoint;
        private IndependentTimer legHighlightTimer;
        /// <summary>
        /// Taken at pan start. TouchPanStopped treats a pan shorter than 250 ms as a tap and makes
        /// no edit.
        /// </summary>
        private DateTime panStartTime;
        /// <summary>
        /// 0 means nothing is pending. While a box is being dragged, 1 means the drag has passed
        /// the hide threshold. Once a hide is committed, the field holds the Environment.TickCount
        /// of that moment.
        /// </summary>
        private int hiddenAirfieldTime = 0;
        /// <summary>
        /// Holds the latest finger location from TouchPanMoved while an information box is dragged.
        /// The offset is the finger's distance from the airfield at pan start, subtracted so the
        /// box does not jump when the drag begins.
        /// </summary>
        private PointF hidingAirfieldDragDistance;
        private float hidingAirfieldDragStartOffset;

        /// <summary>
        /// Read only by WouldLikeGesture. When false, a tap on a waypoint with a legless selected
        /// journey is not claimed through the start-a-route branch, though other branches may still
        /// claim it.
        /// </summary>
        public bool CanStartRouteWithTap
        {
            get;
            set;
        } = true;

        /// <summary>
        /// planningServices and trip are dereferenced unconditionally. navigationServices,
        /// mappingOptions and PenetrationCalculation are null-checked here and again in Dispose, so
        /// each may be absent.
        /// </summary>
        public RouteInteractionOverlay(PlanningServices planningServices, Trip trip, DataManager dataManager, WarningThresholdOptions planningThresholdOptions, NavigationServices navigationServices, MappingOptions mappingOptions, MapHighlightingService highlightingService)
        {
            this.planningServices = planningServices;
            this.trip = trip;
            this.dataManager = dataManager;
            this.planningThresholdOptions = planningThresholdOptions;
            this.navigationServices = navigationServices;
            this.mappingOptions = mappingOptions;
            this.highlightingService = highlightingService;

            this.Layer = 20;
            this.routeSegmentCache = new Dictionary<RhumbLineLeg, RouteSegmentDrawing>();
            this.turningpointRectangles = new List<KeyValuePair<Turningpoint, RectangleF>>();

            // Only journey changes clear the leg drawing cache. The other subscriptions merely
            // redraw, because they change styling and labels but not leg geometry.
            trip.AnyJourneyChanged += OnAnyJourneyChanged;
            planningServices.LocalFlightChanged += OnDependentItemChanged;

            if (planningServices.PenetrationCalculation != null)
                planningServices.PenetrationCalculation.ResultsChanged += OnDependentItemChanged;

            if (navigationServices != null)
            {
                navigationServices.GpsServices.DeviceStateChanged += OnGpsDeviceStateChanged;
                navigationServices.CourseGuard.CourseChanged += OnDependentItemChanged;
                navigationServices.ExtendedCentrelinePlotter.SelectedApproachChanged += OnDependentItemChanged;
            }

            if (mappingOptions != null)
                mappingOptions.OptionsChanged += OnDependentItemChanged;
        }

        /// <summary>
        /// Unsubscribes exactly the handlers added in the constructor, under the same null checks,
        /// so each one is removed only where it was added.
        /// </summary>
        public override void Dispose()
        {
            trip.AnyJourneyChanged -= OnAnyJourneyChanged;
            planningServices.LocalFlightChanged -= OnDependentItemChanged;

            if (planningServices.PenetrationCalculation != null)
                planningServices.PenetrationCalculation.ResultsChanged -= OnDependentItemChanged;

            if (navigationServices != null)
            {
                navigationServices.GpsServices.DeviceStateChanged -= OnGpsDeviceStateChanged;
                navigationServices.CourseGuard.CourseChanged -= OnDependentItemChanged;
                navigationServices.ExtendedCentrelinePlotter.SelectedApproachChanged -= OnDependentItemChanged;
            }

            if (mappingOptions != null)
                mappingOptions.OptionsChanged -= OnDependentItemChanged;

            base.Dispose();
        }

        /// <summary>
        /// The cached leg drawings are in screen coordinates, so any camera move makes them stale
        /// and they must be re-projected on the next Draw.
        /// </summary>
        protected internal override void NotifyMapCameraChanged()
        {
            base.NotifyMapCameraChanged();

            ClearRouteDrawingCache();
        }

        /// <summary>
        /// Emptying the cache is what makes EnsureRoutePolygons rebuild it, because that method
        /// does no work while the cache holds any entry.
        /// </summary>
        private void ClearRouteDrawingCache()
        {
            routeSegmentCache.Clear();
            Invalidate();
        }

        public RectangleF SpeechBubbleBounds
        {
            get { return speechBubbleBounds; }
        }

        /// <summary>
        /// Redraws only on an actual change. When false, Draw leaves both information box bounds
        /// empty, so taps and pans on the old box positions stop matching.
        /// </summary>
        public bool ShowInformationBoxes
        {
            get { return showInformationBoxes; }
            set
            {
                if (value != showInformationBoxes)
                {
                    showInformationBoxes = value;
                    Invalidate();
                }
            }
        }

        private Turningpoint SelectedTurningpoint
        {
            get
            {
                return selectedTurningpoint;
            }
            set
            {
                if (value != selectedTurningpoint)
                {
                    selectedTurningpoint = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Opening or closing the GPS device changes which taps and drags are allowed, so the
        /// selection and any hidden information box are reset.
        /// </summary>
        private void OnGpsDeviceStateChanged(object sender, EventArgs e)
        {
            SelectedTurningpoint = null;
            hiddenAirfieldPosition = EarthPosition.Unknown;
            hiddenAirfieldTime = 0;
        }

        /// <summary>
        /// Runs after any edit to any journey. It drops the highlight, keeps the selection only if
        /// the turningpoint still belongs to some journey in the trip, then clears the drawing
        /// cache.
        /// </summary>
        private void OnAnyJourneyChanged(object sender, EventArgs e)
        {
            highlightLeg = null;

            if (SelectedTurningpoint != null)
            {
                // Confirm if the selected turningpoint was deleted
                bool found = false;
                // The break exits only the inner loop. Once found is true it stays true, so the
                // remaining journeys are scanned without effect.
                foreach (Journey journey in trip.Journeys)
                {
                    foreach (Turningpoint tp in journey.AllTurningpoints)
                    {
                        if (tp == selectedTurningpoint)
                        {
                            found = true;
                            break;
                        }
                    }
                }
                if (!found)
                {
                    SelectedTurningpoint = null;
                }
            }

            // A journey with a known start and no legs is a one-point route. Selecting its start
            // lets the next tapped waypoint extend the route from there.
            if (trip.SelectedJourney.Start.Position != EarthPosition.Unknown && trip.SelectedJourney.Legs.Count == 0 && SelectedTurningpoint == null)
            {
                // Select the start turningpoint as default
                SelectedTurningpoint = trip.SelectedJourney.Start;
            }

            ClearRouteDrawingCache();
            // ClearRouteDrawingCache has already invalidated the overlay, so this call adds no
            // further work.
            OnDependentItemChanged(sender, e);
        }

        /// <summary>
        /// Returns the turningpoint before the leg when both lie under the point. enlargeRectangles
        /// is not read: legs are always tested against their buffered hit polygon.
        /// </summary>
        public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
        {
            var results = new List<object>();
            Turningpoint tp = GetTurningpointAtLocation(point);

            if (tp != null)
                results.Add(tp);

            RhumbLineLeg leg = GetLegAtLocation(point);

            if (leg != null)
                results.Add(leg);

            return results;
        }

        /// <summary>
        /// Priority is turningpoint, then leg, then a snapped map waypoint. SnapPosition receives
        /// the trip, so a nearby turningpoint can win the snap. In that case the result is not a
        /// Waypoint and the base class answer is used instead.
        /// </summary>
        protected internal override object GetHotElementAt(PointF point)
        {
            Turningpoint tp = GetTurningpointAtLocation(point);

            if (tp != null)
                return tp;

            RhumbLineLeg leg = GetLegAtLocation(point);

            if (leg != null)
                return leg;

            object result;
            SnapPosition(Map, EntityRenderResults, (PortableProjection)Map.Projection, trip, Projection.LocalToWorldPlatform(point), out result);
            if (result != null)
            {
                Waypoint waypoint = result as Waypoint;
                if (waypoint != null)
                    return waypoint;
            }
            return base.GetHotElementAt(point);
        }

        /// <summary>
        /// Double taps open leg properties only for legs attached to a journey. WouldLikeGesture
        /// claims double taps only on non-alternate legs.
        /// </summary>
        public override void TouchDoubleTap(PointF point)
        {
            //Cannot rely on being passed Turningpoint as zero sized tiny waypoints are difficult to tap.
            RhumbLineLeg leg = GetLegAtLocation(point);	
            if (leg != null && leg.Journey != null){	//only interested in legs to show properties for...
                ShowLegProperties(leg);
            }
        }

        private void ShowLegProperties(RhumbLineLeg leg)
        {
            UserInterfaceHelpers.PushOnStack(new LegPropertiesTableView(leg, dataManager.WaypointManager));
        }

        /// <summary>
        /// The branches run in a fixed order and each returns once it acts: route building
        /// (planning mode only), information boxes, switching to another journey, selecting an end
        /// turningpoint, highlighting a leg, and finally clearing the selection.
        /// </summary>
        public override void TouchTap(PointF point)
        {
            #region Touch in ADIZ normally

            if (navigationServices == null || !navigationServices.GpsServices.IsDeviceOpen)
            {
                object result;
                // trip is passed as null, so only waypoints rendered by the map are snap
                // candidates. A tap on an existing turningpoint that sits on a waypoint yields the
                // waypoint.
                SnapPosition(Map, EntityRenderResults, Projection, null, Projection.LocalToWorldPlatform(point), out result);
                Waypoint touchedWaypoint = result as Waypoint;

                // If starting a new route, done
                if (trip.SelectedJourney.Start.Position == EarthPosition.Unknown && touchedWaypoint != null)
                {
                    trip.SelectedJourney.Start.SetPosition(touchedWaypoint);
                    SelectedTurningpoint = trip.SelectedJourney.Start;
                    return;
                }

                // If adding another point, done
                if (SelectedTurningpoint != null && touchedWaypoint != null)
                {
                    // ExtendRoute's result becomes the new selection, so consecutive waypoint taps
                    // chain legs onto the route. If the result is not a Turningpoint, the
                    // selection becomes null.
                    SelectedTurningpoint = RouteCreationServices.ExtendRoute(trip.SelectedJourney, dataManager, touchedWaypoint, planningThresholdOptions, false) as Turningpoint;
                    ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.PlannedRouteOnMap);
                    return;
                }

                // If clicking empty space after selecting something, clear any selection and done
                if (SelectedTurningpoint != null && touchedWaypoint == null)
                {
                    SelectedTurningpoint = null;

                    // Cancel the start selection if it's not really a route
                    if (trip.SelectedJourney.Legs.Count == 0)
                        trip.SelectedJourney.Start.ClearPosition();

                    return;
                }
            }

            #endregion

            #region Handle taps on information boxes

            // Reached with the GPS device open, or in planning mode when no route-building branch
            // returned. A tap on a box while a turningpoint is selected and no waypoint is near
            // was already consumed above as clear-selection.
            if (!startInformationBounds.IsEmpty && startInformationBounds.Contains(point))
            {
                ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedInformationBubble);
                ShowAirfield(trip.SelectedJourney.Start.Position);
                return;
            }

            if (!finishInformationBounds.IsEmpty && finishInformationBounds.Contains(point))
            {
                ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedInformationBubble);
                ShowAirfield(trip.SelectedJourney.FinishPosition);
                return;
            }

            #endregion

            // Determine what (if anything) they tapped on
            Turningpoint tapTP = GetTurningpointAtLocation(point);
            RhumbLineLeg tapLeg = GetLegAtLocation(point);

            #region Activate journey if any part thereof was touched

            // A first tap on another journey only makes it the selected journey and returns. A
            // second tap is needed to act on its turningpoint or leg.
            if (tapTP != null && tapTP.Journey != null)
            {
                if (trip.SelectedJourney != tapTP.Journey && trip.Journeys.Contains(tapTP.Journey))
                {
                    trip.SelectedJourney = tapTP.Journey;
                    return;
                }
            }

            if (tapLeg != null && tapLeg.Journey != null)
            {
                if (trip.SelectedJourney != tapLeg.Journey && trip.Journeys.Contains(tapLeg.Journey))
                {
                    trip.SelectedJourney = tapLeg.Journey;
                    return;
                }
            }

            #endregion

            // Select a single turningpoint
            if (tapTP != null && tapTP.RouteStartingFrom == null)
            {
                if (navigationServices == null || !navigationServices.GpsServices.IsDeviceOpen)
                {
                    SelectedTurningpoint = tapTP;
                    return;
                }
            }

            #region Show symbology highlight of tapped leg

            // A tapped leg shows its full statistics for 10 seconds. With the GPS device open,
            // this AllStatistics highlight is what TouchPanStarted requires before letting the leg
            // be dragged.
            if (tapLeg != null)
            {
                ShowLegHighlight(tapLeg, LegHighlightType.AllStatistics);
                return;
            }

            #endregion

            // Clear selection
            if (SelectedTurningpoint != null)
                SelectedTurningpoint = null;

            // Clear the start airfield if they don't intend to use it
            if (trip.SelectedJourney.Start.Position != EarthPosition.Unknown && trip.SelectedJourney.Legs.Count == 0)
                trip.SelectedJourney.Start.ClearPosition();
        }

        /// <summary>
        /// Positions that do not resolve to an Aerodrome are ignored, so only airfield boxes lead
        /// to a highlight request.
        /// </summary>
        private void ShowAirfield(EarthPosition position)
        {
            Aerodrome airfield = dataManager.WaypointManager.ResolveWaypoint(position) as Aerodrome;
            
            if (airfield == null)
                return;

            highlightingService.RequestHighlight(airfield);
        }

        /// <summary>
        /// The timer is created once and reused. Stopping and then restarting it makes every new
        /// highlight get a full 10 seconds, even when it replaces one that is still showing.
        /// </summary>
        private void ShowLegHighlight(RhumbLineLeg leg, LegHighlightType highlightType)
        {
            highlightLeg = leg;
            legHighlightType = highlightType;
            Invalidate();

            if (legHighlightTimer == null)
            {
                legHighlightTimer = new IndependentTimer(TimeSpan.FromSeconds(10));
                legHighlightTimer.Tick += OnLegHighlightTimerTick;
            }

            legHighlightTimer.Stop();
            legHighlightTimer.Start();
        }

        /// <summary>
        /// Stopped on its first tick so it acts as a one-shot. It redraws only if a highlight was
        /// still showing.
        /// </summary>
        private void OnLegHighlightTimerTick(object sender, EventArgs e)
        {
            legHighlightTimer.Stop();

            if (highlightLeg != null)
            {
                highlightLeg = null;
                Invalidate();
            }
        }

        /// <summary>
        /// Null when no primary map is attached. SnapPosition then considers only the trip's
        /// turningpoints.
        /// </summary>
        private List<EntityRenderResult> EntityRenderResults
        {
            get
            {
                if (Map != null && Map.PrimaryMap != null)
                    return Map.PrimaryMap.EntityRenderResults;

                return null;
            }
        }

        public static EarthPosition SnapPosition(MapView map, List<EntityRenderResult> entityRenderResults, PortableProjection projection, Trip trip, EarthPosition position)
        {
            object temp;
            return SnapPosition(map, entityRenderResults, projection, trip, position, out temp);
        }

        /// <summary>
        /// The input is projected with the primary map's job projection when one exists, because
        /// waypoint hit bounds come from that render. Turningpoints are projected with the given
        /// projection. If no candidate lies within the snap radius, the position comes back
        /// unchanged and snappedObject stays null.
        /// </summary>
        public static EarthPosition SnapPosition(MapView map, List<EntityRenderResult> entityRenderResults, PortableProjection projection, Trip trip, EarthPosition position, out object snappedObject)
        {
            snappedObject = null;
            float distance = float.MaxValue;
            float airfieldDistance = float.MaxValue;
            EarthPosition best = EarthPosition.Unknown;
            EarthPosition bestAirfield = EarthPosition.Unknown;
            PointF point = map != null && map.PrimaryMap != null ? map.PrimaryMap.Job.Projection.WorldToLocalPlatform(position) : projection.WorldToLocalPlatform(position);
            object tempObject = null;
            Aerodrome airfield = null;

            if (entityRenderResults != null)
            {
                foreach (EntityRenderResult result in entityRenderResults)
                {
                    Waypoint waypoint = result.Entity as Waypoint;

                    if (waypoint != null)
                    {
                        // A waypoint's snap point is the centre of its rendered hit-test bounds,
                        // not its own projected position.
                        PointF spotCentre = new PointF(result.HitTestBounds.X + result.HitTestBounds.Width / 2, result.HitTestBounds.Y + result.HitTestBounds.Height / 2);
                        float d = PolygonUtilities.CalculateDistance(point, spotCentre);

                        // Comparisons are strict, so on equal distance the first candidate keeps
                        // the place. Waypoints are scanned before turningpoints, so a waypoint
                        // wins such a tie.
                        if (d < distance)
                        {
                            distance = d;
                            best = waypoint.Position;
                            tempObject = waypoint;
                        }

                        // The nearest aerodrome is tracked separately so that it can win even when
                        // another target is closer to the finger.
                        if (waypoint is Aerodrome && d < airfieldDistance)
                        {
                            airfieldDistance = d;
                            bestAirfield = waypoint.Position;
                            airfield = (Aerodrome)waypoint;
                        }
                    }
                }
            }

            if (trip != null)
            {
                foreach (Journey journey in trip.Journeys)
                    foreach (Turningpoint turningpoint in journey.AllTurningpoints)
                    {
                        PointF spotCentre = projection.WorldToLocalPlatform(turningpoint.Position);
                        float d = PolygonUtilities.CalculateDistance(point, spotCentre);

                        if (d < distance)
                        {
                            distance = d;
                            best = turningpoint.Position;
                            tempObject = turningpoint;
                        }
                    }
            }

            // Say the radius comes to 30 px, an aerodrome is 20 px away and a turningpoint 5 px
            // away: the aerodrome is chosen. With the aerodrome at 40 px instead, the turningpoint
            // at 5 px wins.
            if (airfieldDistance < ScaledRendering.Inches(SNAPPROXIMITYINCHES))
            {
                position = bestAirfield;
                snappedObject = airfield;
            }
            else if (distance < ScaledRendering.Inches(SNAPPROXIMITYINCHES))
            {
                position = best;
                snappedObject = tempObject;
            }

            return position;
        }

        /// <summary>
        /// Nothing happens for a turningpoint detached from a journey or trip. Otherwise the point
        /// is either removed or moved, and a shared junction with the neighbouring journey is moved
        /// along with it.
        /// </summary>
        private static void MoveTurningpoint(Turningpoint turningpoint, EarthPosition newPosition, Waypoint newWaypoint)
        {
            if (turningpoint.Journey == null || turningpoint.Journey.Trip == null)
                return;

            Journey journey = turningpoint.Journey;
            Trip trip = journey.Trip;

            // Bulk changes get around the problem of changing the finish position , then causing the connection to the next leg to break 
            trip.BeginBulkChanges();

            // If the new position matches one of the connected legs, remove that instead 
            if (turningpoint.RouteStartingFrom != null && turningpoint.RouteStartingFrom.Finish.Position == newPosition ||
                 turningpoint.RouteFinishingAt != null && turningpoint.RouteFinishingAt.Start.Position == newPosition)
            {
                journey.DeleteTurningpoint(turningpoint, true);
            }
            else
            {
                EarthPosition oldPosition = turningpoint.Position;

                // Snapping to a waypoint adopts that waypoint. A free position is stored with an
                // Empty resolved type.
                if (newWaypoint != null)
                    turningpoint.SetPosition(newWaypoint);
                else
                    turningpoint.SetPosition(newPosition, ResolvedWaypointType.Empty);

                // Does the connected journey already start/end there?
                if (turningpoint == journey.Start && journey.PreviousJourney != null && journey.PreviousJourney.LastLeg != null && journey.PreviousJourney.LastLeg.Finish.Position == oldPosition)
                    MoveTurningpoint(journey.PreviousJourney.Legs[journey.PreviousJourney.Legs.Count - 1].Finish, newPosition, newWaypoint);

                // The mirror case: this journey's finish that was also the next journey's start
                // carries that start along.
                if (journey.LastLeg != null && turningpoint == journey.LastLeg.Finish && journey.NextJourney != null && journey.NextJourney.Legs.Count > 0 && journey.NextJourney.Start.Position == oldPosition)
                    MoveTurningpoint(journey.NextJourney.Start, newPosition, newWaypoint);
            }

            trip.EndBulkChanges();
        }

        public override void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
        {
            // The end of a box drag. If the drag passed the hide threshold (hiddenAirfieldTime was
            // 1), the time and airfield are recorded so the box stays hidden for five minutes.
            // Otherwise it snaps back.
            if (draggingAirfieldPosition != EarthPosition.Unknown)
            {
                if (hiddenAirfieldTime == 1)
                {
                    hiddenAirfieldTime = Environment.TickCount;
                    hiddenAirfieldPosition = draggingAirfieldPosition;
                }

                draggingAirfieldPosition = EarthPosition.Unknown;
                Invalidate();
                return;
            }

            #region Get ready

            // Drag state is captured and cleared before the edit, so redraws caused by the edit's
            // journey change events draw no drag preview.
            Turningpoint movingPoint = draggingTurningpoint;
            RhumbLineLeg movingLeg = draggingLeg;
            draggingTurningpoint = null;
            draggingLeg = null;
            snappingWaypoint = null;
            TimeSpan span = DateTime.UtcNow - panStartTime;

            // If it was a tap...
            if (span.TotalMilliseconds < 250)
            {
                Invalidate();
                return;
            }

            // A final point that does not map to a valid earth position ends the pan without any
            // edit.
            targetPosition = Projection.LocalToWorldPlatform(AdjustPointForFingers(finalPoint));

            if (!EarthPosition.IsValid(targetPosition))
            {
                Invalidate();
                return;
            }

            object snappedObject;
            // The trip is included in snapping, so a point can be dropped onto an existing
            // turningpoint. MoveTurningpoint then deletes it if the target is one of its own
            // neighbours.
            targetPosition = SnapPosition(Map, EntityRenderResults, Projection, trip, targetPosition, out snappedObject);
            Waypoint snapWaypoint = snappedObject as Waypoint;

            #endregion

            if (movingPoint != null)
            {
                // Nothing to do if they drop it on itself
                if (targetPosition != movingPoint.Position)
                    MoveTurningpoint(movingPoint, targetPosition, snapWaypoint);
            }

            #region Break a leg in two

            else if (movingLeg != null)
            {
                if (movingLeg.Journey == null)
                    return;

                // Dropping a leg onto one of its own ends would create a zero-length leg, so only
                // other targets split it.
                if (targetPosition != movingLeg.Start.Position && targetPosition != movingLeg.Finish.Position)
                {
                    // See if there's an airway to insert on this leg
                    FlightPlanRouting airway = FlightPlanExporter.FindAirwaysFlightPlanRouting(movingLeg.Start.Position, movingLeg.Finish.Position, movingLeg.EffectiveLevel.GetAltitude(0), this.dataManager, null);

                    if (!string.IsNullOrEmpty(airway.RouteIdentifier))
                        UserInterfaceServices.Instance.ShowYesNo(
                            string.Format(LanguageStrings.NoticeConfirmAirwayDogleg, airway.RouteIdentifier),
                            () => SplitLeg(movingLeg, targetPosition, snapWaypoint)
                    ); // Yes
                    else
                        SplitLeg(movingLeg, targetPosition, snapWaypoint); // No
                }
            }

            #endregion

            Invalidate();
        }

        /// <summary>
        /// The existing leg is redirected to end at the new turningpoint. A new leg, built from the
        /// old finish and the existing leg, is inserted right after it. For A→B dropped at C, the
        /// journey becomes A→C, then the inserted leg ending at B.
        /// </summary>
        private Turningpoint SplitLeg(RhumbLineLeg leg, EarthPosition position, Waypoint waypoint)
        {
            if (leg == null)
                throw new ArgumentNullException("leg");

            if (leg.Journey == null)
                throw new ArgumentException("leg.Journey");

            if (leg.Finish == null)
                throw new ArgumentException("leg.Finish");

            Journey journey = leg.Journey;
            RhumbLineLeg existingLeg = leg;
            Turningpoint oldNextStartpoint = existingLeg.Finish;
            // The new turningpoint takes its resolved type from the snapped waypoint, which may be
            // null for a free position.
            Turningpoint newStartpoint = new Turningpoint(position, Turningpoint.GetResolvedWaypointType(waypoint));

            // The redirect and the insert are made as one bulk change, so observers never see the
            // leg ending at C without the inserted leg after it.
            journey.BeginBulkChanges();

            // Redirect the existing leg, and add a new one
            existingLeg.Finish = newStartpoint;
            journey.Legs.Insert(journey.Legs.IndexOf(existingLeg) + 1, new RhumbLineLeg(oldNextStartpoint, existingLeg));

            journey.EndBulkChanges();

            return newStartpoint;
        }

        /// <summary>
        /// Three states: a box drag only stores the finger and leaves the geometry to Draw; a route
        /// drag re-snaps the target and records the snapping waypoint for the hint; anything else
        /// clears the preview.
        /// </summary>
        public override void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
        {
            if (draggingAirfieldPosition != EarthPosition.Unknown)
            {
                hidingAirfieldDragDistance = currentPoint;
            }
            else if (draggingLeg != null || draggingTurningpoint != null)
            {
                EarthPosition position = Projection.LocalToWorldPlatform(AdjustPointForFingers(currentPoint));

                // Off-projection points keep the previous target and skip the redraw, so the
                // preview stays at its last valid position.
                if (!EarthPosition.IsValid(position))
                    return;

                object snappedObject;
                targetPosition = SnapPosition(Map, EntityRenderResults, Projection, trip, position, out snappedObject);
                snappingWaypoint = snappedObject as Waypoint;
            }
            else
            {
                targetPosition = EarthPosition.Unknown;
                snappingWaypoint = null;
            }
            
            Invalidate();
        }

        private PointF AdjustPointForFingers(PointF currentPoint)
        {
            float y = 0;

            return new PointF(currentPoint.X, currentPoint.Y - y);
        }

        /// <summary>
        /// Information boxes take precedence over route elements under the finger. The selection is
        /// cleared first so its prompt bubble does not linger during the drag.
        /// </summary>
        public override void TouchPanStarted(PointF startPoint)
        {
            #region Get ready

            SelectedTurningpoint = null;

            // Take a note of whether they are dragging an airfield information box
            if (!startInformationBounds.IsEmpty && startInformationBounds.Contains(startPoint))
            {
                draggingAirfieldPosition = trip.SelectedJourney.Start.Position;
                // Storing the finger's distance from the airfield lets DrawInformationBoxForLeg
                // move the box only by how far the finger travels. For example, a pan starting 60
                // px out and reaching 100 px pushes the box out by (100 - 60) × 0.9 = 36 px.
                hidingAirfieldDragStartOffset = PolygonUtilities.CalculateDistance(Projection.WorldToLocalPlatform(draggingAirfieldPosition), startPoint);
                return;
            }

            if (!finishInformationBounds.IsEmpty && finishInformationBounds.Contains(startPoint))
            {
                draggingAirfieldPosition = trip.SelectedJourney.FinishPosition;
                hidingAirfieldDragStartOffset = PolygonUtilities.CalculateDistance(Projection.WorldToLocalPlatform(draggingAirfieldPosition), startPoint);
                return;
            }
            
            // Take a note of whether they are dragging a turningpoint
            draggingTurningpoint = GetTurningpointAtLocation(startPoint);

            // Dragging a turningpoint of another journey selects that journey at once, unlike a
            // tap, which only selects it.
            if (draggingTurningpoint != null && draggingTurningpoint.Journey != null && trip.Journeys.Contains(draggingTurningpoint.Journey))
                trip.SelectedJourney = draggingTurningpoint.Journey;

            // ADIZ rules
            if (draggingTurningpoint != null && navigationServices != null && navigationServices.GpsServices.IsDeviceOpen)
            {
                // If it's not to be unlocked, don't drag it
                if (highlightLeg == null || legHighlightType == LegHighlightType.None || (draggingTurningpoint.RouteStartingFrom != highlightLeg && draggingTurningpoint.RouteFinishingAt != highlightLeg))
                {
                    draggingTurningpoint = null;
                    return;
                }
            }

            // If it wasn't a turningpoint, maybe it's a leg
            if (draggingTurningpoint == null)
            {
                // Take a note of whether they are dragging a leg
                draggingLeg = GetLegAtLocation(startPoint);

                // Alternate legs can't be dragged
                if (draggingLeg != null && draggingLeg.IsAlternate)
                    draggingLeg = null;

                // ADIZ rules
                if (draggingLeg != null && navigationServices != null && navigationServices.GpsServices.IsDeviceOpen)
                {
                    // If it's not to be unlocked, don't drag it
                    if (highlightLeg != draggingLeg || legHighlightType != LegHighlightType.AllStatistics)
                    {
                        ShowLegHighlight(draggingLeg, LegHighlightType.UnlockHint);
                        draggingLeg = null;
                        return;
                    }
                }

                // Immediately select the dragged route
                if (draggingLeg != null && draggingLeg.Journey != null && trip.Journeys.Contains(draggingLeg.Journey))
                    trip.SelectedJourney = draggingLeg.Journey;
            }

            // The preview target starts at the raw, unsnapped touch point. TouchPanMoved replaces
            // it with snapped positions.
            targetPosition = Projection.LocalToWorldPlatform(startPoint);
            panStartTime = DateTime.UtcNow;
            Invalidate();

            #endregion

            // Only drags allowed through the GPS-mode unlock are counted for usage.
            if (navigationServices != null && navigationServices.GpsServices.IsDeviceOpen)
            {
                if (draggingLeg != null || draggingTurningpoint != null)
                    ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.ChangedRouteAfterUnlocking);
            }
        }

        /// <summary>
        /// Uses the rectangles from the last Draw, searched from the end so that the marker drawn
        /// last, which sits on top, wins.
        /// </summary>
        private Turningpoint GetTurningpointAtLocation(PointF location)
        {
            for (int t = turningpointRectangles.Count - 1; t >= 0; t--)
                if (turningpointRectangles[t].Value.Contains(location))
                    return turningpointRectangles[t].Key;

            return null;
        }

        /// <summary>
        /// Returns null for legs that have no cached drawing, meaning off-clip legs or legs not yet
        /// drawn since the cache was cleared.
        /// </summary>
        private RouteSegmentDrawing GetCachedRouteSegment(RhumbLineLeg leg)
        {
            RouteSegmentDrawing drawing;

            if (!routeSegmentCache.TryGetValue(leg, out drawing))
                drawing = null;

            return drawing;
        }

        /// <summary>
        /// Every matching leg overwrites result, so the last leg in trip and journey order wins.
        /// Alternate legs are included, and callers that must exclude them check IsAlternate.
        /// </summary>
        private RhumbLineLeg GetLegAtLocation(PointF location)
        {
            RhumbLineLeg result = null;

            foreach (Journey journey in trip.Journeys)
                foreach (RhumbLineLeg leg in journey.AllLegs)
                {
                    RouteSegmentDrawing drawing = GetCachedRouteSegment(leg);

                    if (drawing != null)
                    {
                        PointF[] polygon = GetRouteHitTestPolygon(drawing, true);

                        if (polygon != null)
                        {
                            if (PolygonUtilities.PointInPolygon(polygon, location))
                                result = leg;
                        }
                    }
                }

            return result;
        }

        /// <summary>
        /// With enlarge set, the drawn polygon is replaced by a buffer around the centreline,
        /// ScaledRendering.HitTestSize wide, so thin legs stay easy to touch.
        /// </summary>
        private PointF[] GetRouteHitTestPolygon(RouteSegmentDrawing segment, bool enlarge)
        {
            PointF[] poly = segment.Polygon;

            if (enlarge)
                poly = PolygonUtilities.BufferPolylineNaive(segment.Line, ScaledRendering.HitTestSize);

            return poly;
        }

        public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
        {
            #region Only take pans that start on route elements

            // Unclaimed pans go to the map and pan it. Locked legs in GPS mode are still claimed,
            // so that TouchPanStarted can show the unlock hint.
            if (type == MapGestureType.Pan)
            {
                if (!startInformationBounds.IsEmpty && startInformationBounds.Contains(location))
                    return true;

                if (!finishInformationBounds.IsEmpty && finishInformationBounds.Contains(location))
                    return true;

                if (GetTurningpointAtLocation(location) != null)
                    return true;

                RhumbLineLeg leg = GetLegAtLocation(location);

                if (leg != null && !leg.IsAlternate)
                    return true;

                return false;
            }

            #endregion

            // Mirrors TouchTap: claims a tap only when TouchTap would act on it. Unlike TouchTap,
            // snapping here includes the trip, so a tap near a turningpoint yields a non-Waypoint
            // result and skips the waypoint branches.
            if (type == MapGestureType.Tap)
            {
                Turningpoint tap = GetTurningpointAtLocation(location);
                
                if (tap != null && tap.RouteStartingFrom == null && (navigationServices == null || !navigationServices.GpsServices.IsDeviceOpen))
                    return true;

                object result;
                SnapPosition(Map, EntityRenderResults, Projection, trip, Projection.LocalToWorldPlatform(location), out result);
                Waypoint touchedWaypoint = result as Waypoint;

                if (touchedWaypoint != null)
                {
                    // The start-a-route case: the selected journey has no legs, planning mode is
                    // on, and starting by tap is allowed.
                    if (trip.SelectedJourney.Legs.Count == 0 && (navigationServices == null || !navigationServices.GpsServices.IsDeviceOpen) && CanStartRouteWithTap)
                        return true;

					// The extend-the-route case: the selection is an end turningpoint with no
					// outgoing leg.
					if (SelectedTurningpoint != null && SelectedTurningpoint.RouteStartingFrom == null)
					{
						return true;
					}
                }

                RhumbLineLeg leg = GetLegAtLocation(location);

                if (tap != null || leg != null)
                    return true;

				if (!startInformationBounds.IsEmpty && startInformationBounds.Contains(location))
				{
					return true;
				}

				if (!finishInformationBounds.IsEmpty && finishInformationBounds.Contains(location))
				{
					return true;
				}

                // An empty-space tap is claimed only when there is something to clear: a legless
                // start or a selection.
                if (touchedWaypoint == null && tap == null && leg == null)
                {
                    if (trip.SelectedJourney.Start.Position != EarthPosition.Unknown && trip.SelectedJourney.Legs.Count == 0)
                        return true;

                    if (SelectedTurningpoint != null)
                        return true;
                }
            }
            else if (type == MapGestureType.DoubleTap)
            {
                RhumbLineLeg leg = GetLegAtLocation(location);

                // Don't help with alternates as it could cause a lot of controversy
                return leg != null && !leg.IsAlternate;
            }
            
            return base.WouldLikeGesture(type, location, data);
        }

        /// <summary>
        /// Legs covered by the current drag are left out of normal drawing because
        /// DrawDraggingHighlights draws their moved replacement. That is the dragged leg itself, or
        /// both legs meeting at the dragged turningpoint.
        /// </summary>
        private bool IsLegPartOfDrag(RhumbLineLeg leg)
        {
            if (draggingLeg != null)
                return leg == draggingLeg;

            if (draggingTurningpoint != null)
                return leg == draggingTurningpoint.RouteFinishingAt || leg == draggingTurningpoint.RouteStartingFrom;

            return false;
        }

        /// <summary>
        /// Used for events that change styling or labels but not leg geometry, so it redraws
        /// without clearing the cache.
        /// </summary>
        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private bool IsCurrentLeg(RhumbLineLeg leg)
        {
            // True only while navigating and only for the leg that CourseGuard currently holds as
            // its course.
            return navigationServices != null && navigationServices.CourseGuard.Course == leg;
        }

        private bool IsHotElement(object element)
        {
            return Map != null && Map.HotElement == element;
        }

        /// <summary>
        /// Does nothing while the cache holds any entry. Only legs whose course clip region meets
        /// the projection's are cached. If no leg is in view, the cache stays empty and the scan
        /// repeats on every Draw.
        /// </summary>
        private void EnsureRoutePolygons(PortableProjection projection)
        {
            if (routeSegmentCache.Count > 0)
                return;

            // Half the distance to a nm at the middle of this map
            float thickness = RouteDrawing.GetRouteThickness((float)(projection.RoughPixelsPerNauticalMile / 2f));

            // Cache route polygons
            foreach (Journey journey in trip.Journeys)
                foreach (RhumbLineLeg leg in journey.AllLegs)
                {
                    CourseBase course = leg.CreateCourse();

                    if (course.ClippingRegion.IntersectsWith(projection.ClippingRegion))
                    {
                        RouteSegmentDrawing drawing = RouteDrawing.CreateRouteSegmentOnMap(course, projection, thickness);

                        if (drawing != null)
                            routeSegmentCache[leg] = drawing;
                    }
                }
        }

        /// <summary>
        /// Journeys are drawn in trip order, later ones on top, and invalid journeys are skipped.
        /// Every drawn leg's line is collected so that map labels can be redrawn against the routes
        /// afterwards.
        /// </summary>
        private void DrawRoute(OverlayRenderEventArgs e)
        {
            LabelRedrawTools labelRedrawing = new LabelRedrawTools();
            bool panInProgress = Map != null && Map.TouchInProgress;

            // Draw in ascending order of selection
            foreach (Journey journey in trip.Journeys)
                if (journey.IsValid)
                    DrawJourney(e.Context, e.Projection, journey, panInProgress, e.Printing, labelRedrawing);

            // Labels are redrawn only for a Mercator projection with a primary map, when no touch
            // is in progress and no airfield document is overlaid.
            if (Map != null && Map.PrimaryMap != null && !Map.TouchInProgress)
                if (e.Projection is MercatorProjection)
                {
                    OverlayRenderSession session = e.State as OverlayRenderSession;

                    if (session == null || session.OverlaidDocumentType == AirfieldDocumentType.Unknown)
                        labelRedrawing.RedrawLabels(e.Context, (MercatorProjection)e.Projection, this.Map.PrimaryMap);
                }

            // Draw the next waypoint if the user is approaching
            if (navigationServices != null && navigationServices.NavigationData.Navigating && navigationServices.CourseGuard.FutureWaypointArrivalDetails != null && navigationServices.CourseGuard.FutureWaypointArrivalDetails.Length == trip.SelectedJourney.Legs.Count)
            {
                int index = trip.SelectedJourney.Legs.IndexOf(navigationServices.CourseGuard.Course);

                if (index != -1)
                {
                    // The loop stops one short of the last leg so that the leg at i + 1 always
                    // exists.
                    for (int i = index; i < trip.SelectedJourney.Legs.Count - 1; i++)
                    {
                        if (navigationServices.CourseGuard.FutureWaypointArrivalDetails[i].Time < TimeSpan.FromMinutes(2))
                        {
                            RhumbLineLeg leg = trip.SelectedJourney.Legs[i + 1];
                            RouteSegmentDrawing segment = GetCachedRouteSegment(leg);

                            if (segment != null)
                                DrawRouteStatistics(e.Context, e.Projection, leg, segment, LegHighlightType.HeadingOnly, false);
                        }
                    }
                }
            }

            // Re-draw the selected leg's stats, in case its labels were obscured by other routes
            if (highlightLeg != null)
            {
                RouteSegmentDrawing drawing = GetCachedRouteSegment(highlightLeg);

                if (drawing != null)
                    DrawRouteStatistics(e.Context, e.Projection, highlightLeg, drawing, legHighlightType, e.Printing);
            }
        }

        /// <summary>
        /// The selected journey of a multi-journey trip gets a translucent underlay twice the route
        /// thickness, which is skipped while panning. Above the detail threshold the whole journey
        /// is drawn as one band at two-thirds thickness. Each cached leg is then drawn, except
        /// those covered by a drag.
        /// </summary>
        private void DrawJourney(DrawingContext context, PortableProjection projection, Journey journey, bool panInProgress, bool printing, LabelRedrawTools labelRedrawing)
        {
            // Half the distance to a nm at the middle of this map
            float thickness = RouteDrawing.GetRouteThickness((float)(projection.RoughPixelsPerNauticalMile / 2f));
            PointF[] projectedJourney = null;

            if (journey == trip.SelectedJourney && trip.Journeys.Count > 1 && journey.IsValid && !panInProgress)
            {
                projectedJourney = ProjectJourney(projection, journey, false);
                PelroZoPen p = new PelroZoPen(ColorUtility.FromArgb(100, 100, 149, 237), thickness * 2f);
                context.DrawLines(p, projectedJourney);
            }

            bool doneWrapperDrawing = false;

            if (projection.Scale > DETAILEDROUTETHRESHOLD)
            {
                if (projectedJourney == null)
                    projectedJourney = ProjectJourney(projection, journey, false);

                RouteSegmentDrawingFlags flags = RouteSegmentDrawingFlags.None;

                // In a multi-journey trip, journeys other than the selected one get the
                // DragInProgress flag, here and on their legs.
                if (trip.Journeys.Count > 1 && journey != trip.SelectedJourney)
                    flags |= RouteSegmentDrawingFlags.DragInProgress;

                RouteDrawing.DrawRouteEntirety(context, RouteSegmentDrawing.FromLine(projectedJourney, thickness * 0.66f, false), flags);
                doneWrapperDrawing = true;
            }

            foreach (RhumbLineLeg leg in journey.AllLegs)
            {
                RouteSegmentDrawing drawing = GetCachedRouteSegment(leg);

                if (drawing != null && !IsLegPartOfDrag(leg))
                {
                    CourseBase course = leg.CreateCourse();
                    RouteSegmentDrawingFlags flags = RouteSegmentDrawingFlags.None;

                    // Drag in progress, because it's been moved OR we've rendered selected route on top of background
                    if (trip.Journeys.Count > 1 && journey != trip.SelectedJourney || panInProgress)
                        flags |= RouteSegmentDrawingFlags.DragInProgress;
                    
                    // Applies only when an explicit approach is selected and its airfield, with
                    // the approach read as a RunwayAtAirfield, is this leg's finish. The leg is
                    // then cut short or skipped so it does not overrun the approach.
                    if (navigationServices != null && navigationServices.ExtendedCentrelinePlotter.IsExplicitApproach && ((RunwayAtAirfield)navigationServices.ExtendedCentrelinePlotter.SelectedApproach).Airfield.Position == leg.Finish.Position)
                    {
                        GenericCircuitApproach circuitApproach = navigationServices.ExtendedCentrelinePlotter.SelectedApproach as GenericCircuitApproach;

                        if (circuitApproach != null)
                        {
                            // A circuit approach shortens the leg by DistanceFromArp along its own
                            // track. For a leg of 10 with DistanceFromArp 3, the drawn leg ends 7
                            // along. If DistanceFromArp is 10 or more, the leg is not drawn at
                            // all.
                            if (circuitApproach.DistanceFromArp >= course.Distance)
                                continue;

                            EarthPosition newFinishPosition = course is GreatCircle
                                  ? GreatCircle.CalculatePosition(course.Start, course.Track, course.Distance - circuitApproach.DistanceFromArp)
                                  : RhumbLine.CalculatePosition(course.Start, course.Track, course.Distance - circuitApproach.DistanceFromArp);
                            course = course is GreatCircle
                                    ? (CourseBase)new GreatCircle(course.Start, newFinishPosition)
                                    : new RhumbLine(course.Start, newFinishPosition);

                            // The shortened drawing replaces only the local variable. The cache
                            // keeps the full leg, which is still what hit-testing uses.
                            drawing = RouteDrawing.CreateRouteSegmentOnMap(course, projection, drawing.Thickness);

                            if (drawing == null)
                                continue;

                            PointF end = projection.WorldToLocalPlatform(course.Finish);
                            // Draws an end bar across the cut leg. The track is taken from the 90%
                            // point to the new end, and the bar runs one thickness to either side
                            // of it, perpendicular, with round ends.
                            float track = (float)PolygonUtilities.GetAngleBetween(projection.WorldToLocalPlatform(course.GetPositionAtFraction(0.9)), end);
                            PelroZoPen p = new PelroZoPen(PelroZoColorTable.RouteDirectionMarkerColor, drawing.Thickness / 2f) { RoundEnds = true };
                            context.DrawLine(p, PolygonUtilities.GetCirclePoint(end, drawing.Thickness * 1f, track - 90), PolygonUtilities.GetCirclePoint(end, drawing.Thickness * 1f, track + 90));
                        }

                        InstrumentApproach instrumentApproach = navigationServices.ExtendedCentrelinePlotter.SelectedApproach as InstrumentApproach;

                        if (instrumentApproach != null)
                        {
                            // Terminate the route box at the airfield
                            EarthPosition[] plateBounds = new EarthPosition[]
                            {
                                instrumentApproach.Georef.PlateToWorld(0, 0),
                                instrumentApproach.Georef.PlateToWorld(1, 0),
                                instrumentApproach.Georef.PlateToWorld(1, 1),
                                instrumentApproach.Georef.PlateToWorld(0, 1)
                            };

                            if (GeometryUtilities.PointInPolygon(plateBounds, course.Finish))
                            {
                                // A leg lying wholly inside the plate is skipped. A leg entering
                                // it is cut where it crosses the outline. If no crossing is found,
                                // the leg is drawn unchanged.
                                if (GeometryUtilities.PointInPolygon(plateBounds, course.Start))
                                    continue;

                                EarthPosition boundaryIntersection = GeometryUtilities.FindPolygonLineIntersection(plateBounds, course);

                                if (boundaryIntersection != EarthPosition.Unknown)
                                {
                                    course = course is GreatCircle
                                    ? (CourseBase)new GreatCircle(course.Start, boundaryIntersection)
                                    : new RhumbLine(course.Start, boundaryIntersection);

                                    drawing = RouteDrawing.CreateRouteSegmentOnMap(course, projection, drawing.Thickness);

                                    if (drawing == null)
                                        continue;

                                    PointF end = projection.WorldToLocalPlatform(course.Finish);
                                    float track = (float)PolygonUtilities.GetAngleBetween(projection.WorldToLocalPlatform(course.GetPositionAtFraction(0.9)), end);
                                    PelroZoPen p = new PelroZoPen(PelroZoColorTable.RouteDirectionMarkerColor, drawing.Thickness / 2f) { RoundEnds = true };
                                    context.DrawLine(p, PolygonUtilities.GetCirclePoint(end, drawing.Thickness * 1f, track - 90), PolygonUtilities.GetCirclePoint(end, drawing.Thickness * 1f, track + 90));
                                }
                            }
                        }
                    }

                    if (IsHotElement(leg) && !leg.IsAlternate)
                        flags |= RouteSegmentDrawingFlags.Hot;

                    // After the whole-route band, each leg's own polygon is skipped unless the leg
                    // is hot, so the hot leg still stands out.
                    if (doneWrapperDrawing && !flags.HasFlag(RouteSegmentDrawingFlags.Hot))
                        flags |= RouteSegmentDrawingFlags.SkipPolygon;

                    if (IsCurrentLeg(leg))
                        flags |= RouteSegmentDrawingFlags.CurrentlyNavigating;

                    if (leg.IsAlternate)
                    {
                        // Alternate legs use their own style and never get statistics labels, even
                        // when printing.
                        RouteDrawing.DrawAlternateRoute(context, drawing, flags);
                    }
                    else
                    {
                        RouteDrawing.DrawRouteSegment(context, drawing, flags, true);

                        // Only label every leg when printing
                        if (printing)
                            DrawRouteStatistics(context, projection, leg, drawing, LegHighlightType.AllStatistics, printing);
                    }

                    labelRedrawing.AddPolyline(drawing.Line);
                }
            }
        }

        /// <summary>
        /// Builds a screen polyline of the journey by sampling each leg's course, dropping
        /// consecutive duplicate positions so the shared ends of adjacent legs appear once. The
        /// alternate's finish is appended only when includeAlternate is set.
        /// </summary>
        private PointF[] ProjectJourney(PortableProjection projection, Journey journey, bool includeAlternate)
        {
            List<PointF> points = new List<PointF>(100);
            EarthPosition lastPosition = journey.Start.Position;

            points.Add(projection.WorldToLocalPlatform(lastPosition));

            PointF mapCentre = new PointF(projection.ClientBounds.X + projection.ClientBounds.Width / 2, projection.ClientBounds.Y + projection.ClientBounds.Height / 2);
            // Measures the great-circle distance covered by ScaledRendering.MM(5) horizontally at
            // the map centre. Its reciprocal is passed to EnumeratePositions as the sampling
            // increment.
            double fivemmHorizontalInDegrees = GreatCircle.CalculateDistance(projection.LocalToWorldPlatform(mapCentre), projection.LocalToWorldPlatform(PolygonUtilities.GetCirclePoint(mapCentre, ScaledRendering.MM(5), 90)));
            double maxIncrement = 1 / fivemmHorizontalInDegrees;

            foreach (RhumbLineLeg leg in journey.Legs)
            {
                foreach (EarthPosition position in leg.CreateCourse().EnumeratePositions(maxIncrement))
                {
                    if (position == lastPosition)
                        continue;

                    lastPosition = position;
                    points.Add(projection.WorldToLocalPlatform(lastPosition));
                }
            }

            if (includeAlternate && journey.HasAlternate)
                points.Add(projection.WorldToLocalPlatform(journey.Alternate.Finish.Position));

            // A journey yielding fewer than two points, such as one with no legs, cannot form a
            // line and throws.
            if (points.Count < 2)
                throw new Exception("Not enough journey points");

            return points.ToArray();
        }

        protected internal override void NotifyMapRenderResultArrived(MapRenderResult result)
        {
            // Route labels are redrawn over map labels in DrawRoute, so a non-render-ahead result
            // that carries labels triggers a redraw while the selected journey is valid.
            if ((result.Job.Flags & MapRenderJobFlags.RenderAhead) != MapRenderJobFlags.RenderAhead && result.Labels != null)
                if (trip.SelectedJourney.IsValid)
                    Invalidate();
        }

        /// <summary>
        /// Labels a leg at the midpoint of its on-screen length, rotated along the line. It picks
        /// the longest statistics text that fits that length and draws nothing if none fits.
        /// </summary>
        private void DrawRouteStatistics(DrawingContext context, PortableProjection projection, RhumbLineLeg leg, RouteSegmentDrawing segment, LegHighlightType highlightType, bool printing)
        {
            FullLegModel model = leg.Journey.GetRouteModelData(leg);

            if (model == null)
                return;

            // A copy is made so that the trimming below does not alter the cached drawing.
            PointF[] line = new PointF[segment.Line.Length];
            Array.Copy(segment.Line, line, segment.Line.Length);

            // Pull route back from waypoint
            Waypoint legStartWaypoint = dataManager.WaypointManager.ResolveWaypoint(leg.Start.Position);
            RectangleF bounds = GetTurningpointBounds(leg.Start.Position, projection, legStartWaypoint);

            // Each end is pulled back by the start waypoint's marker width, so text does not run
            // under markers. If the first segment is 80 px and the width 20 px, the new first
            // point lies 60 px from line[1] on the same side. Ends shorter than the width are left
            // alone.
            if (PolygonUtilities.CalculateDistance(line[0], line[1]) > bounds.Width)
                line[0] = PolygonUtilities.GetCirclePoint(line[1], PolygonUtilities.CalculateDistance(line[0], line[1]) - bounds.Width, PolygonUtilities.GetAngleBetween(line[1], line[0]));

            if (PolygonUtilities.CalculateDistance(line[line.Length - 1], line[line.Length - 2]) > bounds.Width)
                line[line.Length - 1] = PolygonUtilities.GetCirclePoint(line[line.Length - 2], PolygonUtilities.CalculateDistance(line[line.Length - 2], line[line.Length - 1]) - bounds.Width, PolygonUtilities.GetAngleBetween(line[line.Length - 2], line[line.Length - 1]));

            // Clip far end to screen in case one end is onscreen but the rest is offscreen
            line = PolygonUtilities.ClipPolylineToRectangle(line, projection.GetClientBoundsInPlatformCoordinates());

            if (line.Length < 2)
                return;

            float totalDistance = PolygonUtilities.MeasureLine(line);

            PolygonUtilities.LinePoint mid = PolygonUtilities.GetPointOnLine(line, totalDistance / 2);

            if (mid.Location.IsEmpty)
                return;
            
            PointF labelLocation = mid.Location;
            // The rotation is the line's angle at the midpoint minus 90 degrees.
            float labelRotation = mid.AngleAtPoint - 90;

            using (Font font = FontSizing.CreateReadingFont(printing ? SdFontSize.Small : SdFontSize.Medium))
            {
                // A None highlight shows only the tap-to-unlock help. Other types show statistics,
                // in planning or navigating order depending on whether the GPS device is open.
                IEnumerable<string> options = highlightType == LegHighlightType.None 
                    ? new string[] { LanguageStrings.HelpTapToUnlock }
                    : GetRouteStatisticsStrings(leg, navigationServices == null || !navigationServices.GpsServices.IsDeviceOpen, highlightType);

                // Pick the first option that fits
                string statsText = null;

                foreach (string text in options)
                    if (context.MeasureText(text, font).Width <= totalDistance)
                    {
                        statsText = text;
                        break;
                    }

                if (statsText == null)
                    return;

                Size statsSize = context.MeasureText(statsText, font);
                // Padding is added on both sides of the text for the rounded background, whose
                // height equals the text height.
                statsSize.Width += UIElementSize.StandardPadding * 2;

                using (Android.Graphics.Path textBackground = DrawingExtensions.CreateRoundedRectangle(labelLocation, labelRotation, statsSize.Width, statsSize.Height, UIElementSize.StandardPadding))
                {
                    Color backColour = printing ? ColorUtility.FromArgb(160, ColorUtility.White) : ColorUtility.White;
                    context.DrawPath(textBackground, new PelroZoSolidBrush(backColour), new PelroZoPen(ColorUtility.Black));
                }

                IndependentText.DrawRotatedLabel(context, font, statsText, labelLocation, labelRotation, TextVAlign.Middle, ColorUtility.Black, true);
            }
        }

        /// <summary>
        /// A lazy iterator that yields label texts from longest to shortest. Planning mode puts
        /// distance first. Navigating puts heading first, and HeadingOnly yields only the heading.
        /// </summary>
        private static IEnumerable<string> GetRouteStatisticsStrings(RhumbLineLeg leg, bool planning, LegHighlightType highlightType)
        {
            FullLegModel model = leg.Journey.GetRouteModelData(leg);

            // Generate text in order of preference
            string distanceText = FormattingOptions.Default.FormatDistance(leg.Distance, true);
            string timeText = FormattingOptions.Default.FormatTimeSpan(model.Time, true);
            string headingText = FormattingOptions.Default.FormatAngle(model.MagneticHeading, true);
            // The culture's list separator is used and a trailing space added if missing. A
            // separator of "," becomes ", ".
            string separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;

            if (!separator.EndsWith(" "))
                separator += " ";

            if (planning)
            {
                yield return distanceText + separator + timeText + separator + headingText;
                yield return distanceText + separator + timeText;
                yield return distanceText;
            }
            else
            {
                if (highlightType != LegHighlightType.HeadingOnly)
                {
                    yield return headingText + separator + timeText + separator + distanceText;
                    yield return headingText + separator + timeText;
                }

                yield return headingText;
            }
        }

        /// <summary>
        /// Draws every visible turningpoint and records its enlarged hit rectangle. Turningpoints
        /// that are skipped (the dragged one, intermediate points above the detail threshold, and
        /// one at an explicit approach airfield) get no rectangle and cannot be tapped or dragged.
        /// </summary>
        private void DrawTurningpoints(DrawingContext context, PortableProjection projection)
        {
            foreach (Journey journey in trip.Journeys)
                foreach (Turningpoint turningpoint in journey.AllTurningpoints)
                {
                    if (turningpoint == draggingTurningpoint)
                        continue;

                    if (projection.ClippingRegion.Contains(turningpoint.Position))
                    {
                        if (projection.Scale > DETAILEDROUTETHRESHOLD)
                            if (turningpoint.RouteFinishingAt != null && turningpoint.RouteStartingFrom != null)
                                continue;

                        if (navigationServices != null && navigationServices.ExtendedCentrelinePlotter.IsExplicitApproach && ((RunwayAtAirfield)navigationServices.ExtendedCentrelinePlotter.SelectedApproach).Airfield.Position == turningpoint.Position)
                            continue;

                        Waypoint waypoint = dataManager.WaypointManager.ResolveWaypoint(turningpoint.Position);
                        RectangleF bounds = GetTurningpointBounds(turningpoint.Position, projection, waypoint);
                        // Locked styling marks journey starts and finishes only when the trip has
                        // several journeys, where those points are shared junctions.
                        bool lockedState = turningpoint == journey.Start || (journey.Legs.Count != 0 && turningpoint == journey.Legs[journey.Legs.Count - 1].Finish);
                        lockedState = lockedState && trip.Journeys.Count > 1;
                        RouteDrawing.DrawTurningPoint(context, bounds, lockedState, waypoint, projection, IsHotElement(turningpoint));
                        // EnsureHitTestSize enlarges only the hit rectangle, so small markers can
                        // still be touched while the drawn bounds stay unchanged.
                        turningpointRectangles.Add(new KeyValuePair<Turningpoint, RectangleF>(turningpoint, bounds.EnsureHitTestSize()));
                    }
                }
        }

        /// <summary>
        /// Unresolved positions use MM(3). Waypoints use their rendered size at this scale. Both
        /// are multiplied by the map's waypoint scale with the user's multiplier, then by 1.1. For
        /// example, 10 px × 1.5 × 1.1 gives a 16.5 px square centred on the position.
        /// </summary>
        private RectangleF GetTurningpointBounds(EarthPosition position, PortableProjection projection, Waypoint waypoint)
        {
            float size;

            if (waypoint == null)
                size = ScaledRendering.MM(3);
            else
                size = SpotEntityRendering.GetWaypointSize(waypoint, projection.Scale);

            size *= CommonRenderer.GetWaypointScale(projection, this.mappingOptions.WaypointSizeMultiplier);
            size *= 1.1F;


            PointF location = projection.WorldToLocalPlatform(position);
            return new RectangleF(location.X - size / 2, location.Y - size / 2, size, size);
        }

        /// <summary>
        /// Draws the rubber-band preview of a drag: the course from the previous point to the
        /// target and from the target to the next point, plus a marker at the target. Nothing is
        /// drawn without a valid target.
        /// </summary>
        private void DrawDraggingHighlights(DrawingContext context, PortableProjection projection)
        {
            if (!EarthPosition.IsValid(targetPosition))
                return;

            if (draggingTurningpoint != null && draggingTurningpoint.Journey == null)
                return;

            if (draggingLeg != null)
            {
                if (draggingLeg.Start == null)
                    throw new ArgumentNullException("draggingLeg.Start");

                if (draggingLeg.Finish == null)
                    throw new ArgumentNullException("draggingLeg.Finish");
            }

            if (draggingLeg != null || draggingTurningpoint != null)
            {
                // Half the distance to a nm at the middle of this map
                float thickness = RouteDrawing.GetRouteThickness((float)(projection.RoughPixelsPerNauticalMile / 2f));

                bool lockedState = false;

                EarthPosition fromPos;
                EarthPosition toPos;
                CourseBase course;

                // A leg drag previews its split: start to target to finish.
                if (draggingLeg != null)
                {
                    fromPos = draggingLeg.Start.Position;
                    toPos = draggingLeg.Finish.Position;
                    course = draggingLeg.CreateCourse();
                }
                else if (draggingTurningpoint != null)
                {
                    // For a journey's start, the previous point is the start of the previous
                    // journey's last leg, because that journey's finish moves along with this
                    // start. The next point is found the same way for a finish.
                    if (draggingTurningpoint.RouteFinishingAt != null)
                        fromPos = draggingTurningpoint.RouteFinishingAt.Start.Position;
                    else if (draggingTurningpoint.Journey.PreviousJourney != null && draggingTurningpoint.Journey.PreviousJourney.Legs.Count > 0)
                        fromPos = draggingTurningpoint.Journey.PreviousJourney.Legs[draggingTurningpoint.Journey.PreviousJourney.Legs.Count - 1].Start.Position;
                    else
                        fromPos = EarthPosition.Unknown;

                    if (draggingTurningpoint.RouteStartingFrom != null)
                        toPos = draggingTurningpoint.RouteStartingFrom.Finish.Position;
                    else if (draggingTurningpoint.Journey.NextJourney != null && draggingTurningpoint.Journey.NextJourney.Legs.Count > 0)
                        toPos = draggingTurningpoint.Journey.NextJourney.Legs[0].Finish.Position;
                    else
                        toPos = EarthPosition.Unknown;

                    lockedState = draggingTurningpoint == draggingTurningpoint.Journey.Start || (draggingTurningpoint.Journey.Legs.Count != 0 && draggingTurningpoint == draggingTurningpoint.Journey.Legs[draggingTurningpoint.Journey.Legs.Count - 1].Finish);
                    lockedState = lockedState && draggingTurningpoint.Journey.Trip.Journeys.Count > 1;
                    // The outgoing leg's course, or else the incoming leg's, supplies the course
                    // type. CreateNew keeps that type for both preview lines.
                    course = draggingTurningpoint.RouteStartingFrom != null ? draggingTurningpoint.RouteStartingFrom.CreateCourse() : draggingTurningpoint.RouteFinishingAt.CreateCourse();
                }
                else
                {
                    throw new NotSupportedException();
                }

                // A missing neighbour leaves that side of the preview undrawn, as for the start of
                // a trip's first journey.
                CourseBase line1 = EarthPosition.IsValid(fromPos) ? course.CreateNew(fromPos, targetPosition) : null;
                CourseBase line2 = EarthPosition.IsValid(toPos) ? course.CreateNew(targetPosition, toPos) : null;

                if (line1 != null)
                {
                    RouteSegmentDrawing segment1 = RouteDrawing.CreateRouteSegmentOnMap(line1, projection, thickness);

                    if (segment1 != null)
                        RouteDrawing.DrawRouteSegment(context, segment1, RouteSegmentDrawingFlags.DragInProgress, true);
                }

                if (line2 != null)
                {
                    RouteSegmentDrawing segment2 = RouteDrawing.CreateRouteSegmentOnMap(line2, projection, thickness);

                    if (segment2 != null)
                        RouteDrawing.DrawRouteSegment(context, segment2, RouteSegmentDrawingFlags.DragInProgress, true);
                }

                // Draw waypoint or incomplete waypoint (.Position set, but no .GridReference) intuitively if needed
                RouteDrawing.DrawTurningPoint(context, GetTurningpointBounds(targetPosition, projection, snappingWaypoint), lockedState, snappingWaypoint, projection, false);
            }
        }

        protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
        {
            // Every frame resets the hit state before drawing, so handlers never see rectangles or
            // bounds left from an earlier frame. Later draws here sit on top, and the snapping
            // hint comes last.
            EnsureRoutePolygons(e.Projection);
            turningpointRectangles.Clear();
            startInformationBounds = RectangleF.Empty;
            finishInformationBounds = RectangleF.Empty;
            speechBubbleBounds = RectangleF.Empty;

            // A local flight replaces route drawing with its boundary. Turningpoints are still
            // drawn afterwards.
            if (planningServices.LocalFlightCentre != EarthPosition.Unknown)
            {
                // Half the distance to a nm at the middle of this map
                float thickness = RouteDrawing.GetRouteThickness((float)(e.Projection.RoughPixelsPerNauticalMile / 2f));
                RouteDrawing.DrawLocalFlightBoundary(context, e.Projection, planningServices.LocalFlightCentre, planningServices.LocalFlightRadius, thickness, false);
            }
            else
            {
                DrawRoute(e);
            }

            DrawTurningpoints(context, e.Projection);

            // Information boxes appear only on screen, while not navigating and not dragging the
            // route. Otherwise their bounds stay empty and they cannot be tapped or dragged.
            if (!e.Printing && !printing)
            {
                if (navigationServices == null || !navigationServices.NavigationData.Navigating)
                {
                    if (draggingLeg == null && draggingTurningpoint == null)
                    {
                        if (showInformationBoxes)
                            DrawInformationBoxes(context, e.Projection);
                    }
                }
            }

            DrawDraggingHighlights(context, e.Projection);

            if (Map != null)
            {
                // The map's hot element is circled only when it is a Waypoint.
                Waypoint hotWaypoint = Map.HotElement as Waypoint;

                if (hotWaypoint != null)
                    DrawHotWaypoint(context, e.Projection, hotWaypoint);
            }

            if (SelectedTurningpoint != null && SelectedTurningpoint.Position != EarthPosition.Unknown)
                if (!e.Printing && !printing)
                    DrawHotPositionFlag(context, e.Projection, mapFonts, SelectedTurningpoint.Position);

            if (snappingWaypoint != null)
                DrawSnappingWaypointHint(context, e.Projection, mapFonts);
        }

        /// <summary>
        /// Builds a bubble naming the snapping waypoint and its type. Its width is the wider text
        /// plus padding, its height both texts plus padding, and it is centred on the waypoint with
        /// its bottom MM(4) above it, rounded to whole pixels.
        /// </summary>
        private void DrawSnappingWaypointHint(DrawingContext context, PortableProjection projection, FontCache mapFonts)
        {
            RectangleF mapBounds = projection.GetClientBoundsInPlatformCoordinates();

            int maxWidth = (int)mapBounds.Width - UIElementSize.StandardPadding * 2;
            string title = snappingWaypoint.FriendlyNameAndIdentifier;
            Size titleSize = context.MeasureText(title, mapFonts.MediumFont, new Size(maxWidth, int.MaxValue));
            string text = snappingWaypoint.FriendlyType;
            Size textSize = context.MeasureText(text, mapFonts.SmallFont, new Size(maxWidth, int.MaxValue));
            Size contentSize = new Size(
                    Math.Max(titleSize.Width, textSize.Width) + UIElementSize.StandardPadding * 2,
                    titleSize.Height + textSize.Height + UIElementSize.StandardPadding);

            PointF arrowAlign = projection.WorldToLocalPlatform(snappingWaypoint.Position);
            RectangleF bubbleBounds = new RectangleF((float)Math.Round(arrowAlign.X - contentSize.Width / 2), (float)Math.Round(arrowAlign.Y - contentSize.Height - (int)ScaledRendering.MM(4)), (float)contentSize.Width, (float)contentSize.Height);

            SpeechBubbles.DrawSpeechBubble(context, bubbleBounds, arrowAlign, UIElementSize.StandardPadding, PelroZoColorTable.NotamItemEBackgroundColor1, PelroZoColorTable.NotamItemEBackgroundColor2, Color.FromArgb(75, 75, 75), ScaledRendering.ThinPenSize);
            // The outer bubble bounds are saved before being inset for the text layout.
            speechBubbleBounds = bubbleBounds;

            bubbleBounds.Inflate(-UIElementSize.StandardPadding, -UIElementSize.StandardPadding / 2);
            int titleY = (int)bubbleBounds.Y;
            int titleX = (int)Math.Round(arrowAlign.X - titleSize.Width / 2);

            context.DrawText(title, mapFonts.MediumFont, new Rectangle(titleX, titleY, titleSize.Width, titleSize.Height), TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.Black);
            context.DrawText(text, mapFonts.SmallFont, new Rectangle((int)bubbleBounds.X, titleY + titleSize.Height, (int)bubbleBounds.Width, textSize.Height), TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.Gray);
        }

        private void DrawInformationBoxes(DrawingContext context, PortableProjection projection)
        {
            // Boxes are drawn only for airfield ends of a selected journey that has legs, and only
            // while the scale is between 250000 and 2000000.
            if (trip.SelectedJourney.Legs.Count == 0)
                return;

            // Only draw when we're looking at the route zoomed in
            if (projection.Scale < 250000 || projection.Scale > 2000000)
                return;

            // Draw a line long enough that we can't possibly see its end
            float distanceFromTurningpoint = GetTurningpointBounds(trip.SelectedJourney.Start.Position, projection, null).Width;
            // The box sits 1.2 marker widths out. The cases below raise this to at least the
            // projected distance to the point at track 0 and distance 2 from the airfield, and the
            // raised value carries over from the start box to the finish box.
            distanceFromTurningpoint *= 1.2F;

            // A round trip gets a single box at its shared start and finish, placed against the
            // first outgoing and last incoming legs.
            if (trip.SelectedJourney.Start.Position == trip.SelectedJourney.FinishPosition)
            {
                bool startIsAerodrome = dataManager.WaypointManager.ResolveWaypoint(trip.SelectedJourney.Start.Position) is Aerodrome;
                if (projection.ClippingRegion.Contains(trip.SelectedJourney.Start.Position) && startIsAerodrome)
                {
                    PointF startPoint = projection.WorldToLocalPlatform(trip.SelectedJourney.Start.Position);
                    PointF legStartPoint = projection.WorldToLocalPlatform(trip.SelectedJourney.Legs[0].Finish.Position);
                    PointF legFinishPoint = projection.WorldToLocalPlatform(trip.SelectedJourney.Legs[trip.SelectedJourney.Legs.Count - 1].Start.Position);

                    PointF onScreenPoint = projection.WorldToLocalPlatform(GreatCircle.CalculatePosition(trip.SelectedJourney.Start.Position, 0, 2));
                    distanceFromTurningpoint = Math.Max(distanceFromTurningpoint, PolygonUtilities.CalculateDistance(startPoint, onScreenPoint));

                    float legStartAngle = PolygonUtilities.GetAngleBetween(startPoint, legStartPoint);
                    float legFinishAngle = PolygonUtilities.GetAngleBetween(startPoint, legFinishPoint);

                    // When the two legs' screen angles are within 160 degrees of each other, the
                    // direction halfway between them is used, placed 100 px out. The box is then
                    // drawn opposite to it, away from both legs.
                    if (BearingUtilities.AreAnglesClose(legStartAngle, legFinishAngle, 160))
                    {
                        float angle = legStartAngle + (float)BearingUtilities.GetDifference(legStartAngle, legFinishAngle) / 2;
                        legStartPoint = PolygonUtilities.GetCirclePoint(startPoint, 100, angle);
                    }

                    startInformationBounds = DrawInformationBoxForLeg(context, trip.SelectedJourney.Start.Position, startPoint, legStartPoint, distanceFromTurningpoint);
                }
            }
            else
            {
                bool startIsAerodrome = dataManager.WaypointManager.ResolveWaypoint(trip.SelectedJourney.Start.Position) is Aerodrome;

                if (projection.ClippingRegion.Contains(trip.SelectedJourney.Start.Position) && startIsAerodrome)
                {
                    PointF startPoint = projection.WorldToLocalPlatform(trip.SelectedJourney.Start.Position);
                    PointF legStartPoint = projection.WorldToLocalPlatform(trip.SelectedJourney.Legs[0].Finish.Position);
                    PointF onScreenPoint = projection.WorldToLocalPlatform(GreatCircle.CalculatePosition(trip.SelectedJourney.Start.Position, 0, 2));

                    distanceFromTurningpoint = Math.Max(distanceFromTurningpoint, PolygonUtilities.CalculateDistance(startPoint, onScreenPoint));
                    startInformationBounds = DrawInformationBoxForLeg(context, trip.SelectedJourney.Start.Position, startPoint, legStartPoint, distanceFromTurningpoint);
                }

                bool finishIsAerodrome = dataManager.WaypointManager.ResolveWaypoint(trip.SelectedJourney.FinishPosition) is Aerodrome;

                if (projection.ClippingRegion.Contains(trip.SelectedJourney.FinishPosition) && finishIsAerodrome)
                {
                    PointF finishPoint = projection.WorldToLocalPlatform(trip.SelectedJourney.FinishPosition);
                    PointF legStartPoint = projection.WorldToLocalPlatform(trip.SelectedJourney.Legs[trip.SelectedJourney.Legs.Count - 1].Start.Position);
                    PointF onScreenPoint = projection.WorldToLocalPlatform(GreatCircle.CalculatePosition(trip.SelectedJourney.FinishPosition, 0, 2));

                    distanceFromTurningpoint = Math.Max(distanceFromTurningpoint, PolygonUtilities.CalculateDistance(finishPoint, onScreenPoint));
                    finishInformationBounds = DrawInformationBoxForLeg(context, trip.SelectedJourney.FinishPosition, finishPoint, legStartPoint, distanceFromTurningpoint);
                }
            }
        }

        /// <summary>
        /// Places a box on the far side of the airfield from its leg, or along the finger while it
        /// is being dragged, and returns its hit square. A box is skipped, returning empty bounds,
        /// while its airfield is hidden.
        /// </summary>
        private RectangleF DrawInformationBoxForLeg(
            DrawingContext context,
            EarthPosition airfieldPosition,
            PointF legStartPoint,
            PointF legFinishPoint,
            float distanceFromTurningpoint)
        {
            float size = ScaledRendering.HitTestSize * 0.5F;

            if (hiddenAirfieldPosition != EarthPosition.Unknown)
            {
                // 5 minutes
                if (Environment.TickCount - hiddenAirfieldTime > 300000)
                {
                    hiddenAirfieldPosition = EarthPosition.Unknown;
                    hiddenAirfieldTime = 0;
                }
            }

            if (hiddenAirfieldPosition == airfieldPosition)
                return RectangleF.Empty;

            // Adding 180 points the box away from the leg. An angle within 50 degrees of 0 on
            // either side is pushed out to 50 or -50.
            float angle = PolygonUtilities.GetAngleBetween(legStartPoint, legFinishPoint) + 180;
            double angleDifference = BearingUtilities.GetDifference(0, angle);

            if (angleDifference > 0 && angleDifference < 50)
                angle = 50;
            else if (angleDifference < 0 && angleDifference > -50)
                angle = -50;

            float opacity = 1;

            if (draggingAirfieldPosition != EarthPosition.Unknown)
                if (draggingAirfieldPosition == airfieldPosition)
                {
                    angle = (float)PolygonUtilities.GetAngleBetween(legStartPoint, hidingAirfieldDragDistance);
                    hiddenAirfieldTime = 0;

                    // The finger's travel beyond its starting offset, floored at zero and scaled
                    // by 0.9, pushes the box out and fades it. With a threshold of 80 px, a finger
                    // 100 px out that started 30 px out gives 63 px, opacity about 0.21, and no
                    // hide yet.
                    float distanceFromFinger = PolygonUtilities.CalculateDistance(legStartPoint, hidingAirfieldDragDistance) - hidingAirfieldDragStartOffset;

                    if (distanceFromFinger < 0)
                        distanceFromFinger = 0;

                    distanceFromFinger *= 0.9F;

                    distanceFromTurningpoint += distanceFromFinger;
                    opacity = 1 - Math.Min(distanceFromFinger / BubbleDragHideThresholdPixels, 1);
                    // Reaching the threshold sets the marker value 1, which TouchPanStopped turns
                    // into a five-minute hide.
                    hiddenAirfieldTime = distanceFromFinger >= BubbleDragHideThresholdPixels ? 1 : 0;
                }

            PointF midPoint = PolygonUtilities.GetCirclePoint(legStartPoint, distanceFromTurningpoint, angle);
            // The circle centre lies 1.9 sizes beyond the point where the pointer meets it. The
            // returned square is two sizes wide and is returned even when the box is fully faded.
            PointF informationCentre = PolygonUtilities.GetCirclePoint(midPoint, size * 1.9f, angle);

            if (opacity > 0)
                RouteDrawing.DrawInformationBox(context, midPoint, informationCentre, size, opacity);

            return new RectangleF(informationCentre.X - size, informationCentre.Y - size, size * 2, size * 2);
        }

        /// <summary>
        /// Distance a box must be dragged to fade out completely and be hidden: twice the hit-test
        /// size.
        /// </summary>
        private float BubbleDragHideThresholdPixels
        {
            get { return ScaledRendering.HitTestSize * 2; }
        }

        /// <summary>
        /// Circles the hot waypoint around its rendered bounds with an MM(2) margin. The bounds are
        /// mapped through the primary map's render projection to world and back to this projection.
        /// Without a render result, an MM(5) circle is drawn around its position.
        /// </summary>
        private void DrawHotWaypoint(DrawingContext context, PortableProjection projection, Waypoint hotWaypoint)
        {
            RectangleF waypointRectangle = RectangleF.Empty;
            EntityRenderResult rendered = this.Map.PrimaryMap.FindEntityRenderResult(hotWaypoint);

            if (rendered != null)
            {
                EarthPosition entityPosition = Map.PrimaryMap.Job.Projection.LocalToWorldPlatform(new PointF(rendered.HitTestBounds.X + rendered.HitTestBounds.Width / 2, rendered.HitTestBounds.Y + rendered.HitTestBounds.Height / 2));
                waypointRectangle = new RectangleF(projection.WorldToLocalPlatform(entityPosition), SizeF.Empty);
                waypointRectangle.Inflate(rendered.HitTestBounds.Width / 2, rendered.HitTestBounds.Height / 2);
                waypointRectangle.Inflate(ScaledRendering.MM(2), ScaledRendering.MM(2));
            }

            if (waypointRectangle.IsEmpty)
            {
                waypointRectangle = new RectangleF(projection.WorldToLocalPlatform(hotWaypoint.Position), SizeF.Empty);
                waypointRectangle.Inflate(ScaledRendering.MM(5), ScaledRendering.MM(5));
            }

            PelroZoBrush fillBrush = new PelroZoSolidBrush(ColorUtility.FromArgb(75, SystemColors.Highlight));
            PelroZoPen outlinePen = new PelroZoPen(SystemColors.Highlight);

            context.DrawEllipse(waypointRectangle, fillBrush, outlinePen);
        }

        /// <summary>
        /// Draws the "tap another waypoint" prompt at the selected turningpoint, MM(35) wide, and
        /// records the bubble bounds for SpeechBubbleBounds.
        /// </summary>
        private void DrawHotPositionFlag(
            DrawingContext context,
            PortableProjection projection,
            FontCache mapFonts,
            EarthPosition position)
        {
            PointF arrowAlign = projection.WorldToLocalPlatform(position);

            string text = Properties.LanguageStrings.NoticeClickAnotherWaypoint;
            speechBubbleBounds = SpeechBubbles.DrawSpeechBubble(context, text, mapFonts.MediumFont, arrowAlign, (int)ScaledRendering.MM(35));
        }

        /// <summary>
        /// Draws a text label inside a rounded rectangle whose corner radius is 20% of its height,
        /// using the route turningpoint colours.
        /// </summary>
        public static void DrawVirtualRadarTurningPoint(DrawingContext context, string text, Font font, RectangleF bounds)
        {
            using (Android.Graphics.Path path = DrawingExtensions.CreateRoundedRectangle(bounds, bounds.Height * 0.2f))
            {
                context.DrawPath(path, new PelroZoSolidBrush(PelroZoColorTable.RouteTurningpointFillColor), new PelroZoPen(PelroZoColorTable.RouteTurningpointStrokeColor));
            }

            context.DrawText(text, font, Rectangle.Round(bounds), TextHAlign.Center, TextVAlign.Middle, false, PelroZoColorTable.RouteTurningpointStrokeColor, ColorUtility.Transparent);
        }

        /// <summary>
        /// Draws a straight stretch of route given as the four corners of its band (along one side,
        /// then back along the other), as a leg is drawn. The flags are RouteSegmentDrawingFlags',
        /// drawPolygon false being SkipPolygon.
        /// </summary>
        public static void DrawRoute(DrawingContext context, PointF[] polygon, bool danger, bool hot, bool dragInProgress, bool drawPolygon, bool currentlyNavigating)
        {
            // The centreline runs between the midpoints of the band's ends, and the width is
            // corner 0 to corner 3. For corners (0,0), (100,0), (100,10), (0,10), the line is
            // (0,5) to (100,5) with width 10. The supplied polygon then replaces the one computed
            // from the line.
            PointF start = new PointF((polygon[0].X + polygon[3].X) / 2, (polygon[0].Y + polygon[3].Y) / 2);
            PointF end = new PointF((polygon[1].X + polygon[2].X) / 2, (polygon[1].Y + polygon[2].Y) / 2);
            RouteSegmentDrawing segment = RouteSegmentDrawing.FromLine(new PointF[] { start, end }, PolygonUtilities.CalculateDistance(polygon[0], polygon[3]), false);
            segment.Polygon = polygon;
            RouteSegmentDrawingFlags flags = (danger ? RouteSegmentDrawingFlags.Danger : 0) | (hot ? RouteSegmentDrawingFlags.Hot : 0) | (dragInProgress ? RouteSegmentDrawingFlags.DragInProgress : 0)
                | (drawPolygon ? 0 : RouteSegmentDrawingFlags.SkipPolygon) | (currentlyNavigating ? RouteSegmentDrawingFlags.CurrentlyNavigating : 0);
            RouteDrawing.DrawRouteSegment(context, segment, flags, false);
        }
    }
}
