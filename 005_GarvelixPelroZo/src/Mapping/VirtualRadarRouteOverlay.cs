/*
 * Draws the planned route as leg lines on the vertical profile view and lets the user drag one leg
 * up or down to change its level. Every results, scale or size change rebuilds a cache of screen
 * geometry per leg plus the vertical navigation labels, and drawing and hit-testing both read that
 * cache. A pan that starts on a leg sets DraggingLeg, each move recomputes a snapped
 * HighlightPosition that redraws the geometry at the proposed level, and the stop commits that
 * level to the leg. Journey legs map to result legs by an index shift of one, which works only
 * while the leg counts match.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using PlannedRouteParameters = Garvelix.PelroZo.Planning.PlannedRouteParameters;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Unlike the in-flight overlay, it keys its cached geometry by result leg and adds touch
    /// handling for changing leg levels.
    /// </summary>
    internal class VirtualRadarRouteOverlay : VirtualRadarOverlay
    {
        private Trip trip;
        /// <summary>
        /// Keyed by the CourseBase objects of Results.Parameters.Legs, so an entry is found only by
        /// the same leg instance; rebuilt wholesale by CalculateRouteGeometries.
        /// </summary>
        private Dictionary<CourseBase, RouteSegmentDrawing> routeSegments;
        /// <summary>
        /// Held in world terms (distance along the view, altitude) and converted to screen points
        /// at draw time, so they stay valid across the scroll of a redraw.
        /// </summary>
        private List<VRRouteLabel> routeLabels;

        /// <summary>
        /// Written only through the DraggingLeg property so that a change triggers a repaint.
        /// </summary>
        private RhumbLineLeg draggingLeg;
        private PointF draggingStartPoint;
        /// <summary>
        /// SeaLevel serves as the idle value: CreateLegDrawing treats it as no drag in progress and
        /// draws the modelled climb and descent profile.
        /// </summary>
        private VerticalPosition highlightPosition = VerticalPosition.SeaLevel;
        /// <summary>
        /// Set to true when a second finger joins the pan and kept until the pan stops, so dragging
        /// then snaps to the fine step.
        /// </summary>
        private bool fineIncrement;

        /// <summary>
        /// Starts with empty caches; nothing is hit or drawn until a results or scale change fills
        /// them.
        /// </summary>
        public VirtualRadarRouteOverlay(Trip trip)
        {
            this.trip = trip;
            this.routeSegments = new Dictionary<CourseBase, RouteSegmentDrawing>();
            this.routeLabels = new List<VRRouteLabel>();
        }

        /// <summary>
        /// Yields either nothing or the single leg under the point.
        /// </summary>
        public override IEnumerable<object> HitTest(PointF point)
        {
            // return any RhumbLineLeg at the specified point
            List<object> hits = new List<object>();
            RhumbLineLeg leg = GetRhumbLineLegAt(point);
            if (leg != null)
            {
                hits.Add(leg);
            }
            return hits;
        }

        /// <summary>
        /// The leg under the pointer becomes the view's hot element, which DrawRoute marks with the
        /// Hot flag.
        /// </summary>
        protected internal override object GetHotElementAt(PointF point)
        {
            return GetRhumbLineLegAt(point);
        }

        /// <summary>
        /// Commits only when a leg was dragged and the snapped level differs from its current
        /// effective level; a pan that ends where it began leaves the leg untouched.
        /// </summary>
        public override void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
        {
            if (DraggingLeg != null && HighlightPosition != DraggingLeg.EffectiveLevel)
            {
                if (HighlightPosition == trip.SelectedJourney.Level)
                {
                    // same level as whole trip; clear override
                    DraggingLeg.Level = VerticalPosition.SeaLevel;
                }
                else
                {
                    // new altitude / FL
                    DraggingLeg.SetNewLevel(HighlightPosition);
                }

                // log feature usage
                ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.ChangedLegLevelByDragging);
            }
            // DraggingLeg is cleared before the highlight is reset, so the geometry rebuild in the
            // HighlightPosition setter already draws every leg at its committed level.
            DraggingLeg = null;
            HighlightPosition = VerticalPosition.SeaLevel;
            fineIncrement = false;
        }

        /// <summary>
        /// fineIncrement is set before the new highlight is computed, so the move on which the
        /// second finger arrives already snaps to the fine step.
        /// </summary>
        public override void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
        {
            if (DraggingLeg != null)
            {
                if (numberOfTouches == 2)
                {
                    fineIncrement = true;
                }
                HighlightPosition = GetHighlightPosition(currentPoint);
            }
        }

        /// <summary>
        /// The start point is kept as the reference for all later moves; the initial highlight
        /// normally snaps to the leg's own level because the offset is zero.
        /// </summary>
        public override void TouchPanStarted(PointF startPoint)
        {
            DraggingLeg = GetRhumbLineLegAt(startPoint);
            fineIncrement = false;
            if (DraggingLeg != null)
            {
                draggingStartPoint = startPoint;
                HighlightPosition = GetHighlightPosition(startPoint);
            }
        }

        /// <summary>
        /// Calculate the flight level to highlight based on where the user currently has his or her finger
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        private VerticalPosition GetHighlightPosition(PointF position)
        {
            // Fine dragging snaps to 100 unit steps, otherwise 500 unit steps
            int increment = fineIncrement ? 100 : 500;

            // move upward in view if finger above tapped point -- more upward motion to alter level
            float movement = position.Y - draggingStartPoint.Y;
            // Finger motion is damped, a quarter upward and a half downward: with a start Y of
            // 200, a finger at 160 reads as 190 and a finger at 240 reads as 220.
            if (position.Y < draggingStartPoint.Y)
            {
                position.Y = draggingStartPoint.Y + (movement / 4);
            }
            else
            {
                position.Y = draggingStartPoint.Y + (movement / 2);
            }

            // Only the vertical coordinate matters; X is fixed at zero because the level does not
            // depend on where along the leg the finger is.
            PointF world = VirtualRadar.LocalToWorldCore(new PointF(0, position.Y));
            // Snapping happens between this conversion and the reverse one below, so the steps
            // apply in the converted unit.
            double altitude = Garvelix.Aviation.FormattingOptions.Default.ConvertVerticalDistance(world.Y);

            // snap to nearest increment
            altitude = Math.Round(altitude / increment) * increment;

            // check conversion
            altitude = Garvelix.Aviation.FormattingOptions.Default.ConvertVerticalDistanceBack(altitude);

            // don't go up too high
            altitude = Math.Min(altitude, 50000d);

            // Math.Round uses banker's rounding: 3260 snaps to 3500 in coarse mode and 3300 in
            // fine mode, while 3250 becomes 6.5 steps and rounds to 3000. A value under one step,
            // such as 240 in coarse mode rounding to 0, falls back to the journey's own level.
            if (altitude < increment)
            {
                // return to level of trip
                return DraggingLeg.Journey.Level;
            }

            // return flight level or altitude
            return (DraggingLeg.EffectiveLevel.Type == VerticalPositionType.FlightLevel) ?
                VerticalPosition.FlightLevel((int)altitude / 100) :
                VerticalPosition.Altitude((int)altitude);
        }

        /// <summary>
        /// A pan is claimed only when it is more vertical than horizontal and starts on a leg; a
        /// delta of (3, 10) over a leg is taken, while (10, 3) goes to the base class, which leaves
        /// horizontal scrolling to it.
        /// </summary>
        public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
        {
            if (type == MapGestureType.Pan)
            {
                PointF delta = (PointF)data;
                if (Math.Abs(delta.Y) > Math.Abs(delta.X) && GetRhumbLineLegAt(location) != null)
                {
                    // would drag course
                    return true;
                }
            }
            return base.WouldLikeGesture(type, location, data);
        }

        /// <summary>
        /// Legs are tried in AllLegs order and the first enlarged outline that contains the point
        /// wins, so where outlines overlap the earlier leg is picked. Returns null while the cache
        /// is empty or the route does not match the results.
        /// </summary>
        private RhumbLineLeg GetRhumbLineLegAt(PointF location)
        {
            foreach (RhumbLineLeg leg in trip.SelectedJourney.AllLegs)
            {
                PointF[] polygon = GetRouteHitTestPolygon(leg, true);
                if (polygon != null && PolygonUtilities.PointInPolygon(polygon, location))
                {
                    return leg;
                }
            }
            return null;
        }

        /// <summary>
        /// With enlarge set, the drawn polygon is replaced by the centre line buffered by the
        /// hit-test size, giving a wider touch target than the visible line.
        /// </summary>
        private PointF[] GetRouteHitTestPolygon(RhumbLineLeg leg, bool enlarge)
        {
            CourseBase course = GetCourseFromRhumbLineLeg(leg);
            RouteSegmentDrawing routeSegment;
            if (course == null || !routeSegments.TryGetValue(course, out routeSegment))
            {
                return null;
            }

            PointF[] polygon = routeSegment.Polygon;
            if (enlarge)
            {
                polygon = PolygonUtilities.BufferPolylineNaive(routeSegment.Line, ScaledRendering.HitTestSize);
            }
            return polygon;
        }

        #region Properties

        /// <summary>
        /// Repaints only when the leg actually changes, so repeated assignment of the same value
        /// costs nothing.
        /// </summary>
        private RhumbLineLeg DraggingLeg
        {
            get { return this.draggingLeg; }
            set
            {
                if (this.draggingLeg != value)
                {
                    this.draggingLeg = value;
                    this.SetNeedsDisplay();
                }
            }
        }

        /// <summary>
        /// CreateLegDrawing reads this value, so every change in the snapped level rebuilds all leg
        /// geometry before the repaint.
        /// </summary>
        private VerticalPosition HighlightPosition
        {
            get { return this.highlightPosition; }
            set
            {
                if (this.highlightPosition != value)
                {
                    this.highlightPosition = value;
                    this.CalculateRouteGeometries();
                    this.SetNeedsDisplay();
                }
            }
        }

        #endregion Properties

        /// <summary>
        /// Each of these overrides rebuilds the cache, because the cached points are screen
        /// coordinates that depend on the results, both scales and the view size.
        /// </summary>
        protected internal override void OnResultsChanged()
        {
            base.OnResultsChanged();
            CalculateRouteGeometries();
        }

        protected internal override void OnVerticalScaleChanged()
        {
            base.OnVerticalScaleChanged();
            CalculateRouteGeometries();
        }

        protected internal override void OnHorizontalScaleChanged()
        {
            base.OnHorizontalScaleChanged();
            CalculateRouteGeometries();
        }

        protected internal override void OnResize()
        {
            base.OnResize();
            CalculateRouteGeometries();
        }

        /// <summary>
        /// With no results the old caches are kept, yet a repaint is still requested.
        /// </summary>
        private void CalculateRouteGeometries()
        {
            // cache geometry of route as drawn in local coordinate system
            if (this.Results != null)
            {
                routeSegments.Clear();
                int thickness = (int)ScaledRendering.MM(1.6f);    //9123: increased from 0.8mm to 1.6mm
                PlannedRouteParameters parameters = (PlannedRouteParameters)Results.Parameters;
                // Legs start after the start buffer and are laid end to end: with a buffer of 5
                // and legs of 20 and 30, leg 1 spans 5 to 25 and leg 2 spans 25 to 55. Index 0 and
                // the last index are the buffer legs and get no drawing.
                double distance = parameters.StartBufferDistance;
                for (int i = 1; i < parameters.Legs.Length - 1; i++)
                {
                    CourseBase leg = parameters.Legs[i];
                    routeSegments[leg] = this.CreateLegDrawing(parameters, leg, distance, thickness);
                    distance += leg.Distance;
                }

                // calculate route labels along route
                routeLabels.Clear();
                // Labels are offset only by the start buffer, as their DistanceAlongRoute counts
                // from the first real leg. Label types other than the four below are skipped.
                distance = parameters.StartBufferDistance;
                if (parameters.VerticalNavigation != null)
                {
                    // although this is run many times a second while dragging hitbox, not sure how much of an issue the extra GC would be
                    foreach (VerticalNavigationLabel label in parameters.VerticalNavigation.GetVerticalNavigationLabels())
                    {
                        switch (label.LabelType)
                        {
                            case VerticalNavigationLabelType.TopOfClimb:
                                {
                                    routeLabels.Add(new VRRouteLabel
                                    {
                                        Distance = label.Entry.DistanceAlongRoute + distance,
                                        Altitude = label.Entry.Altitude,
                                        Text = "TOC"
                                    });
                                    break;
                                }
                            case VerticalNavigationLabelType.TopOfDescent:
                                {
                                    routeLabels.Add(new VRRouteLabel
                                    {
                                        Distance = label.Entry.DistanceAlongRoute + distance,
                                        Altitude = label.Entry.Altitude,
                                        Text = "TOD"
                                    });
                                    break;
                                }
                            case VerticalNavigationLabelType.BottomOfClimb:
                                {
                                    routeLabels.Add(new VRRouteLabel
                                    {
                                        Distance = label.Entry.DistanceAlongRoute + distance,
                                        Altitude = label.Entry.Altitude,
                                        Text = "BOC"
                                    });
                                    break;
                                }
                            case VerticalNavigationLabelType.BottomOfDescent:
                                {
                                    routeLabels.Add(new VRRouteLabel
                                    {
                                        Distance = label.Entry.DistanceAlongRoute + distance,
                                        Altitude = label.Entry.Altitude,
                                        Text = "BOD"
                                    });
                                    break;
                                }
                        }
                    }
                }
            }

            SetNeedsDisplay();
        }

        /// <summary>
        /// The modelled profile is used only when vertical navigation data exists for the leg and
        /// no drag highlight is active; while a leg is dragged every leg falls back to a flat line
        /// at its level.
        /// </summary>
        private RouteSegmentDrawing CreateLegDrawing(PlannedRouteParameters parameters, CourseBase leg, double baseDistance, int thickness)
        {
            if (parameters.VerticalNavigation != null && HighlightPosition == VerticalPosition.SeaLevel)
            {
                // The vertical navigation array has no buffer entries, so result index 1 maps to
                // profile index 0.
                int index = Array.IndexOf(parameters.Legs, leg) - 1;
                if (index >= 0 && index < parameters.VerticalNavigation.RhumbLineVerticalNavigation.Length)
                {
                    // leg has the requisite vertical navigation data, so get the route drawing at the level it's actually flown
                    FullLegModel model = parameters.VerticalNavigation.RhumbLineVerticalNavigation[index];
                    RouteSegmentDrawing drawing = CreateLegDrawing(model, baseDistance, thickness);
                    if (drawing != null)
                    {
                        return drawing;
                    }
                }
            }
            // A flat line at the leg's planned level, replaced by the proposed level for the
            // dragged leg.
            VerticalPosition level = parameters.GetVerticalPosition(leg);
            if (DraggingLeg != null && GetCourseFromRhumbLineLeg(DraggingLeg) == leg)
            {
                level = HighlightPosition;
            }
            PointF start = VirtualRadar.WorldToLocalCore(baseDistance, level.GetAltitude(0));
            // Both ends are raised by half the thickness using integer division, so a thickness of
            // 7 raises them by 3.
            start.Y -= thickness / 2;
            PointF end = VirtualRadar.WorldToLocalCore(baseDistance + leg.Distance, level.GetAltitude(0));
            end.Y -= thickness / 2;
            return RouteSegmentDrawing.FromLine(new[] { start, end }, thickness, true);
        }

        /// <summary>
        /// Distances are rebased to the leg's first entry, so the profile starts at baseDistance
        /// whatever the model's own origin; altitudes are taken as modelled. Needs at least one
        /// entry.
        /// </summary>
        private RouteSegmentDrawing CreateLegDrawing(FullLegModel legModel, double baseDistance, int thickness)
        {
            ReadOnlySpan<FlightModelPositionEntry> entries = legModel.Entries;
            double initialDistanceAlongRoute = entries[0].DistanceAlongRoute;
            PointF[] line = new PointF[entries.Length];
            for (int i = 0; i < line.Length; i++)
            {
                PointF start = VirtualRadar.WorldToLocalCore(
                    baseDistance + (entries[i].DistanceAlongRoute - initialDistanceAlongRoute),
                    entries[i].Altitude);
                line[i] = start;
            }

            return RouteSegmentDrawing.FromLine(line, thickness, true);
        }

        /// <summary>
        /// Null while the overlay is not attached to a view or no calculation has finished.
        /// </summary>
        private PenetrationCalculationResults Results
        {
            get { return VirtualRadar == null ? null : VirtualRadar.Results; }
        }

        /// <summary>
        /// Base drawing goes first so that the route lines and labels are drawn on top of it.
        /// </summary>
        protected internal override void DrawForeground(DrawingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing)
        {
            // Draw legs
            base.DrawForeground(context, fonts, clippingRectangle, printing);

            // Draw route
            this.DrawRoute(context, fonts, clippingRectangle);
        }

        private CourseBase GetCourseFromRhumbLineLeg(RhumbLineLeg leg)
        {
            if (this.Results == null)
                return null;

            // The lookup holds only if journey legs plus any alternate equal the result legs minus
            // the two buffer legs: 3 legs plus an alternate need 6 result legs, and journey leg 2
            // then maps to result leg 3.
            int current = trip.SelectedJourney.Legs.Count + (trip.SelectedJourney.HasAlternate ? 1 : 0);
            if (current == Results.Parameters.Legs.Length - 2)
            {
                // route matches; do lookup
                List<RhumbLineLeg> legs = new List<RhumbLineLeg>(trip.SelectedJourney.AllLegs);
                int legIndex = legs.IndexOf(leg);
                if (legIndex != -1)
                {
                    return Results.Parameters.Legs[legIndex + 1];
                }
            }

            return null;
        }

        /// <summary>
        /// Reverse of the mapping above; it reads Results without a null check, and DrawRoute calls
        /// it only after RouteMatchesResults has passed.
        /// </summary>
        private RhumbLineLeg GetRhumbLineLegFromCourse(CourseBase rhumbLine)
        {
            int current = trip.SelectedJourney.Legs.Count + (trip.SelectedJourney.HasAlternate ? 1 : 0);
            if (current == Results.Parameters.Legs.Length - 2)
            {
                // route matches; do lookup
                int legIndex = Array.IndexOf(Results.Parameters.Legs, rhumbLine);
                if (legIndex != -1)
                {
                    legIndex--; // offset for buffer legs
                    List<RhumbLineLeg> legs = new List<RhumbLineLeg>(trip.SelectedJourney.AllLegs);
                    return legs[legIndex];
                }
            }

            return null;
        }

        /// <summary>
        /// Also used from outside as a guard; the cast expects planned-route parameters in the
        /// results.
        /// </summary>
        public static bool RouteMatchesResults(PenetrationCalculationResults results, Journey journey)
        {
            return results != null && journey.Legs.Count > 0 && ((PlannedRouteParameters)results.Parameters).MatchesJourney(journey);
        }

        private void DrawRoute(DrawingContext context, FontCache fonts, RectangleF clippingRectangle)
        {
            if (!RouteMatchesResults(Results, trip.SelectedJourney))
            {
                // don't draw route
                return;
            }

            PlannedRouteParameters parameters = (PlannedRouteParameters)this.Results.Parameters;

            // While a leg is dragged, route labels are hidden and per-leg level labels are drawn
            // instead.
            if (DraggingLeg == null)
            {
                // Draw labels along route (hidden while dragging)
                int ticklen = (int)(ScaledRendering.DotsPerInch * 0.10f);    //9123: set to fixed number of pixels regardless of high-DPI (this is how ACP code works too)
                PelroZoPen pen = new PelroZoPen(ChartRenderer.Current.VirtualRadarStyle.TextColor);
                foreach (VRRouteLabel routeLabel in routeLabels)
                {
                    PointF start = VirtualRadar.WorldToLocalCore(routeLabel.Distance, routeLabel.Altitude);
                    if (clippingRectangle.Contains(start))
                    {
                        start.X = (float)Math.Round(start.X);

                        // text and hitbox
                        Size size = IndependentText.MeasureTextSingleLine(context, routeLabel.Text, fonts.SmallFont);

                        Rectangle rect;
                        // The label sits above the line when its top edge stays inside the clip,
                        // otherwise it flips below with the tick pointing down.
                        if (clippingRectangle.Contains(new PointF(start.X, start.Y - ticklen - size.Height)))  //9123: fixed ticks that may run outside chart window, as per ACP code
                        {
                            // hitbox above route
                            context.DrawLine(pen, new PointF(start.X, start.Y), new PointF(start.X, start.Y - ticklen));
                            rect = new Rectangle((int)start.X - (size.Width / 2), (int)start.Y - ticklen - size.Height, size.Width, size.Height);
                        }
                        else
                        {
                            // hitbox below route, as there might not be enough room above the line
                            context.DrawLine(pen, new PointF(start.X, start.Y), new PointF(start.X, start.Y + ticklen));
                            rect = new Rectangle((int)start.X - (size.Width / 2), (int)start.Y + ticklen, size.Width, size.Height);
                        }
#pragma warning disable SDSDK0048 // User SandDock LabelControl instead
                        IndependentText.DrawTextSingleLine(context, routeLabel.Text, fonts.SmallFont, rect.Location, ChartRenderer.Current.VirtualRadarStyle.TextColor);
#pragma warning restore SDSDK0048 // User SandDock LabelControl instead
                    }
                }
            }

            // Relies on CalculateRouteGeometries having filled an entry for each middle leg of the
            // current results.
            for (int i = 1; i < parameters.Legs.Length - 1; i++)
            {
                CourseBase rhumbLine = Results.Parameters.Legs[i];
                RouteSegmentDrawing routeSegment = routeSegments[rhumbLine];
                // Assumes each line runs left to right, so the last point left of the clip or the
                // first point right of it means the whole leg is out of view.
                if (routeSegment.Line[routeSegment.Line.Length - 1].X < clippingRectangle.Left)
                    continue;
                if (routeSegment.Line[0].X > clippingRectangle.Right)
                    continue;

                RhumbLineLeg leg = GetRhumbLineLegFromCourse(rhumbLine);

                RouteSegmentDrawingFlags flags = RouteSegmentDrawingFlags.None;

                // Check MSA
                if (Results.Msa != null && Results.Msa.Length == Results.Parameters.Legs.Length)
                {
                    if (i < Results.Msa.Length)
                    {
                        // A leg whose effective level altitude is below the Msa value at the same
                        // result index is drawn with the Danger flag; the length check keeps the
                        // two arrays aligned.
                        if (leg.EffectiveLevel.GetAltitude(0) < Results.Msa[i])
                        {
                            flags |= RouteSegmentDrawingFlags.Danger;
                        }
                    }
                }

                if (VirtualRadar != null && VirtualRadar.HotElement == leg)
                    flags |= RouteSegmentDrawingFlags.Hot;

                // The alternate leg gets its own style but still carries the Danger and Hot flags.
                if (leg.IsAlternate)
                {
                    RouteDrawing.DrawAlternateRoute(context, routeSegment, flags);
                }
                else
                {
                    RouteDrawing.DrawRouteSegment(context, routeSegment, flags, false);
                }

                if (DraggingLeg != null)
                {
                    // Draw flight level label
                    string levelText = Garvelix.Aviation.FormattingOptions.Default.FormatLevel((leg == DraggingLeg) ? HighlightPosition : leg.EffectiveLevel, false, false, false);
#pragma warning disable SDSDK0048 // User SandDock LabelControl instead
                    Size textSize = IndependentText.MeasureTextSingleLine(context, levelText, fonts.MediumFont);
#pragma warning restore SDSDK0048 // User SandDock LabelControl instead
                    // Placed at half the measured length of the drawn line, then raised by one
                    // text height.
                    PointF location = PolygonUtilities.GetPointOnLine(routeSegment.Line, PolygonUtilities.MeasureLine(routeSegment.Line) / 2f).Location;
                    location.Y -= textSize.Height;

                    // Move left or right if the text would run off screen
                    if (location.X + textSize.Width > clippingRectangle.Right)
                    {
                        location.X = clippingRectangle.Right - textSize.Width;
                    }
                    else if (location.X < (VirtualRadar.XOffset + VirtualRadar.LeftMargin))
                    {
                        // The left limit is the plot's left edge after offset and margin, not the
                        // clip edge.
                        location.X = (VirtualRadar.XOffset + VirtualRadar.LeftMargin);
                    }

                    // Move down if the text would run off the top
                    location.Y = Math.Max(location.Y, 0f);

                    // The rectangle is centred on the adjusted X, so the clamps above limit the
                    // label's centre point.
                    Rectangle rectangle = new Rectangle((int)location.X - (textSize.Width / 2), (int)location.Y,
                        textSize.Width, textSize.Height);


                    context.DrawText(levelText, fonts.MediumFont, rectangle,
                        TextHAlign.Center, TextVAlign.Middle, false,
                        ChartRenderer.Current.VirtualRadarStyle.TextColor, Color.Empty);
                }
            }

            // Draw separators at bends
            float ellipseSize = ScaledRendering.MMPrecise(2.2f);    //9123: increased from 1.0mm to 2.2mm, proportional to line
            PelroZoSolidBrush ellipseBrush = new PelroZoSolidBrush(ColorUtility.White);   //9123: race over the circle should match that over legs
            PelroZoPen ellipsePen = new PelroZoPen(ColorUtility.Black);
            for (int i = 1; i < parameters.Legs.Length - 1; i++)
            {
                RouteSegmentDrawing routeSegment = routeSegments[Results.Parameters.Legs[i]];
                // Every leg but the first gets a circle at its start, except the alternate, whose
                // start at the last primary leg's end stays unmarked.
                if (i > 1)
                {
                    if (!parameters.HasAlternate || i != parameters.Legs.Length - 2)
                    {
                        DrawSeparator(context, ellipseBrush, ellipsePen, routeSegment.Line[0], ellipseSize);
                    }
                }
                // Every leg ends with a circle except the last primary leg and the alternate. With
                // 6 result legs and an alternate, start circles fall on legs 2 and 3 and end
                // circles on legs 1 and 2; without an alternate, starts fall on 2 to 4 and ends on
                // 1 to 3.
                if (i < parameters.Legs.Length - (parameters.HasAlternate ? 3 : 2))
                {
                    DrawSeparator(context, ellipseBrush, ellipsePen, routeSegment.Line[routeSegment.Line.Length - 1], ellipseSize);
                }
            }
        }

        /// <summary>
        /// The circle is centred on the point, with its bounding square sized by ellipseSize.
        /// </summary>
        private void DrawSeparator(DrawingContext context, PelroZoSolidBrush ellipseBrush, PelroZoPen ellipsePen, PointF point, float ellipseSize)
        {
            RectangleF rectangle = new RectangleF(point.X - ellipseSize / 2, point.Y - ellipseSize / 2, ellipseSize, ellipseSize);
            context.DrawEllipse(rectangle, ellipseBrush, ellipsePen);
        }

    }
}
