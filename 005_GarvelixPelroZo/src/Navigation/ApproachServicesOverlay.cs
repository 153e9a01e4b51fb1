/*
 * Draws runway approach aids on a moving map for the airfield and approach held by an
 * ApproachServices object: labelled extended centrelines around the implicit airfield, and a
 * circuit diagram for a selected circuit approach. Draw runs each render pass, chooses which aids
 * fit the current map scale, and records the on-screen polygon of every runway label it draws.
 * WouldLikeGesture and TouchTap hit-test taps against those recorded polygons and raise
 * RunwayTouched with the matching runway. The overlay subscribes to three change events in its
 * constructor and removes them in Dispose, so any change there only triggers a redraw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Map overlay that turns approach state into drawn guidance and tap targets; it keeps no
    /// geometry between passes except the label polygons from the latest draw.
    /// </summary>
    class ApproachServicesOverlay : MapOverlay
    {
        /// <summary>
        /// Source of the implicit airfield, the selected approach and the options that decide what
        /// is drawn and how far centrelines reach.
        /// </summary>
        private ApproachServices approachServices;
        /// <summary>
        /// Screen polygon of each runway label drawn in the latest pass, paired with the runway it
        /// stands for. It is cleared at the start of every Draw and filled in label order, so
        /// hit-testing always matches what was last drawn, and new labels are placed to avoid the
        /// ones already listed.
        /// </summary>
        private List<KeyValuePair<PointF[], RunwayAtAirfield>> runwayLabels;

        /// <summary>
        /// Raised from TouchTap when a tap lands inside a runway label; the arguments carry the
        /// runway and the label polygon that was hit.
        /// </summary>
        public event EventHandler<RunwayEndEventArgs> RunwayTouched;

        /// <summary>
        /// Registers for redraws and sets display settings; the three event subscriptions here must
        /// stay matched one for one by the unsubscriptions in Dispose.
        /// </summary>
        public ApproachServicesOverlay(ApproachServices approachServices)
        {
            this.approachServices = approachServices;

            // The overlay is only visible while the map is not being touched.
            Visibility = MapOverlayVisibility.VisibleWhenNoTouch;
            // Fixes this overlay's position in the overlay stacking order relative to other map
            // overlays.
            Layer = 31;

            // Force a redraw whenever anything changes...
            approachServices.ImplicitAirfieldChanged += OnDrawingDependentItemChanged;
            approachServices.SelectedApproachChanged += OnDrawingDependentItemChanged;
            approachServices.Options.OptionsChanged += OnDrawingDependentItemChanged;

            // Starts empty, so taps are not claimed until the first Draw has placed labels.
            runwayLabels = new List<KeyValuePair<PointF[], RunwayAtAirfield>>();
        }

        /// <summary>
        /// Detaches the handlers added in the constructor; without this the services object would
        /// keep calling into a disposed overlay.
        /// </summary>
        public override void Dispose()
        {
            approachServices.ImplicitAirfieldChanged -= OnDrawingDependentItemChanged;
            approachServices.SelectedApproachChanged -= OnDrawingDependentItemChanged;
            approachServices.Options.OptionsChanged -= OnDrawingDependentItemChanged;

            base.Dispose();
        }

        /// <summary>
        /// Shared handler for all three change events; it only invalidates, and the real work
        /// happens in the next Draw.
        /// </summary>
        private void OnDrawingDependentItemChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Standard event-raising hook; the null check means taps with no subscriber do nothing.
        /// </summary>
        protected virtual void OnRunwayTouched(RunwayEndEventArgs e)
        {
            if (RunwayTouched != null)
            {
                RunwayTouched.Invoke(this, e);
            }
        }

        /// <summary>
        /// Runs once per render. It clears the label list first, may return early when the overlaid
        /// chart hides the airfield, then draws centrelines and circuit aids independently under
        /// their own scale windows, so both, either or neither can appear in one pass.
        /// </summary>
        protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
        {
            // Cleared before any early return, so a suppressed or out-of-scale pass also leaves no
            // tappable labels behind.
            runwayLabels.Clear();

            // First, see if the route itself should suppress the rest of this
            var overlayRenderSession = e.State as OverlayRenderSession;
            // Suppression only applies when the render state is an OverlayRenderSession over an
            // instrument plate and an implicit airfield exists; the check then asks whether the
            // airfield position itself should be left undrawn.
            if (overlayRenderSession != null
                && PlateFilteringOptions.IsInstrumentPlate(overlayRenderSession.OverlaidDocumentType)
                && approachServices.ImplicitAirfield != null
                && overlayRenderSession.ShouldSuppressDrawingAtPosition(approachServices.ImplicitAirfield.Position))
            {
                return;
            }

            var scale = e.Projection.Scale;

            // Centrelines need an implicit airfield and a scale from 50,000 to 1,000,000
            // inclusive; a scale of 40,000 or 1,200,000 skips them.
            if (approachServices.ImplicitAirfield != null && scale >= 50000 && scale <= 1000000)
            {
                var radiusForPixels = approachServices.Options.ApproachToolsDistance;

                // The region is a circle around the airfield with the configured centreline length
                // as radius, so centrelines are drawn whenever any part of them could reach the
                // visible area.
                var airfieldRegion = new SphereRegion(approachServices.ImplicitAirfield.Position, radiusForPixels);

                if (e.Projection.ClippingRegion.IntersectsWith(airfieldRegion))
                {
                    DrawExtendedCentrelines(context, e.Projection, approachServices.ImplicitAirfield);
                }
            }

            // Circuit aids use a narrower scale window, 25,000 to 350,000 inclusive, and need a
            // selected approach; its airfield, not the implicit one, anchors the test.
            if (approachServices.SelectedApproach != null && scale >= 25000 && scale <= 350000)
            {
                // Runway length divided by 1852 converts metres to nautical miles, times three,
                // with a floor of five. A 2,500 m runway gives about 1.35 × 3 = 4.05, so the
                // radius becomes 5; a 4,000 m runway gives about 6.48.
                double circuitDrawingRadius = Math.Max(5, approachServices.SelectedApproach.RunwayEnd.Runway.Length / 1852f * 3);

                var airfieldRegion = new SphereRegion(approachServices.SelectedApproach.Airfield.Position, circuitDrawingRadius);

                if (e.Projection.ClippingRegion.IntersectsWith(airfieldRegion))
                {
                    // Both casts are tried; the specific type is checked first, so an approach
                    // that is a specific circuit always gets the real circuit drawing. Any other
                    // approach type draws no circuit aids.
                    var genericCircuitApproach = approachServices.SelectedApproach as GenericCircuitApproach;
                    var specificCircuitApproach = approachServices.SelectedApproach as SpecificCircuitApproach;

                    if (specificCircuitApproach != null)
                    {
                        DrawActualCircuitApproachAids(context, e.Projection, specificCircuitApproach);
                    }
                    else if (genericCircuitApproach != null)
                    {
                        DrawFictionalCircuitApproachAids(context, e.Projection, genericCircuitApproach);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored threshold when valid. Otherwise it estimates one by travelling from
        /// the airfield reference position by the runway length (metres converted to nautical
        /// miles), along this end's back bearing or else the opposite end's bearing. It throws when
        /// neither end has a bearing.
        /// </summary>
        private EarthPosition GetThresholdPosition(Aerodrome airfield, RunwayEnd runway)
        {
            if (EarthPosition.IsValid(runway.ThresholdPosition))
            {
                return runway.ThresholdPosition;
            }

            double trueBearing = runway.GetTrueBearing();

            if (!Double.IsNaN(trueBearing))
            {
                // Going back from the airfield along the reciprocal of the landing bearing places
                // the estimate on the approach side of the airfield.
                return GreatCircle.CalculatePosition(
                    airfield.Position,
                    trueBearing - 180,
                    runway.Runway.Length / 1852);
            }

            // The opposite end's bearing points the same way as this end's reciprocal, so it is
            // used forward without the 180 degree turn.
            trueBearing = runway.OppositeEnd.GetTrueBearing();
            if (!double.IsNaN(trueBearing))
            {
                return GreatCircle.CalculatePosition(
                    airfield.Position,
                    trueBearing,
                    runway.Runway.Length / 1852);
            }

            // The message names the airfield and runway end so the failing data can be identified.
            throw new InvalidOperationException(airfield.FriendlyNameAndIdentifier + ", " + runway.Identifier);
        }

        /// <summary>
        /// Draws one centreline and label per runway end with a known bearing, and records each
        /// label polygon with a RunwayApproach for tap handling. Ends are visited in RunwayEnds
        /// order, and earlier labels push later ones outward when they overlap.
        /// </summary>
        private void DrawExtendedCentrelines(DrawingContext graphics, PortableProjection projection, Aerodrome airfield)
        {
            foreach (var runway in airfield.RunwayEnds)
            {
                double angle = runway.GetTrueBearing();

                if (Double.IsNaN(angle))
                {
                    // An end with no true bearing has no direction to extend along, so it gets
                    // neither centreline nor label.
                    continue;
                }

                // With an explicit approach chosen, only its runway end is drawn and every other
                // end is skipped.
                if (approachServices.IsExplicitApproach && approachServices.SelectedApproach.RunwayEnd != runway)
                {
                    continue;
                }

                var thresholdPosition = GetThresholdPosition(airfield, runway);

                // From here on work is in platform pixel coordinates.
                var pt = projection.WorldToLocalPlatform(thresholdPosition);

                // Marks the end belonging to the selected approach so it is drawn with chevrons
                // and a highlighted label.
                bool currentIndirectipoRunwayEnd =
                    approachServices.SelectedApproach != null
                    && approachServices.SelectedApproach.RunwayEnd == runway;

                // The angle is the reciprocal of the landing bearing minus the map rotation,
                // pointing from the threshold out along the approach. Bearing 270 with no rotation
                // gives 90, so a westbound runway's centreline extends east of its threshold.
                var labelPoly = DrawMapExtendedRunway(
                    graphics, projection, pt, (float)(angle - 180 - projection.Rotation), currentIndirectipoRunwayEnd, runway.Identifier, runwayLabels, approachServices.Options.ApproachToolsDistance);

                var suggestedApproach = new RunwayApproach(airfield, runway);

                // Added after drawing so the next runway's placement loop sees this label as
                // taken.
                runwayLabels.Add(
                    new KeyValuePair<PointF[], RunwayAtAirfield>(
                        labelPoly,
                        suggestedApproach));
            }
        }

        /// <summary>
        /// Finds a label spot that does not overlap existing labels, draws the centreline in active
        /// or inactive style, then the label box and rotated text. It returns the label polygon so
        /// the caller can record it for hit-testing.
        /// </summary>
        private static PointF[] DrawMapExtendedRunway(
            DrawingContext context,
            PortableProjection projection,
            PointF thresholdPosition,
            float angle,
            bool isActive,
            string text,
            List<KeyValuePair<PointF[], RunwayAtAirfield>> existingLabels,
            double extendedCentrelineLength)
        {
            // Both fonts are disposed when drawing ends, so they must not outlive this method.
            using (Font appFont = FontSizing.CreateReadingFont(SdFontSize.Medium))
            using (Font font = FontSizing.CreateFontVariant(appFont, true, false))
            {
                var textSize = context.MeasureText(text, font);
                // The measured size is raised to the hit-test minimum so short identifiers still
                // give a tappable label; height uses 70% of that minimum.
                textSize.Width = Math.Max(textSize.Width, ScaledRendering.HitTestSize);
                textSize.Height = Math.Max(textSize.Height, (int)(ScaledRendering.HitTestSize * 0.7));

                // The first label position is two nautical miles out in pixels, but never closer
                // than 20 mm on screen.
                float labelDistanceFromRunway = Math.Max((float)projection.RoughPixelsPerNauticalMile * 2, ScaledRendering.MM(20));

                PointF extendedThresholdPosition = PointF.Empty;
                PointF[] polygon = null;

                // Tries positions further and further out until the label fits; each rejected
                // attempt adds 1.1 label widths of distance.
                while (true)
                {
                    extendedThresholdPosition = thresholdPosition.GetCirclePoint(labelDistanceFromRunway, angle);

                    polygon = CreateLabelPolygon(extendedThresholdPosition, angle, textSize);

                    // Only corners 0, 3, 4 and 7 of the eight-point label are used, which form its
                    // end-to-end rectangle, so the overlap test is a rectangle-against-rectangle
                    // check.
                    if (!LabelConflicts(new Point[]
                    {
                        polygon[0].Round(),
                        polygon[3].Round(),
                        polygon[4].Round(),
                        polygon[7].Round()
                    }, existingLabels))
                    {
                        break;
                    }
                    else
                    {
                        // The extra tenth of a width leaves a gap between neighbouring labels.
                        labelDistanceFromRunway += textSize.Width * 1.1f; // Try again closer to the runway;
                    }
                }

                // The active end gets a filled wedge of chevrons along the whole configured
                // centreline length and a green label; other ends get a plain grey line up to the
                // label and a translucent white label.
                if (isActive)
                {
                    // Active
                    using (var chevronPath = new GraphicsPath())
                    {
                        var cbPoly = projection.GetClientBoundsInPlatformCoordinates();

                        // Chevron spacing is 0.2 nautical miles in pixels.
                        float chevronInterval = (float)projection.RoughPixelsPerNauticalMile * 0.2f;

                        PointF point1 = thresholdPosition;

                        float chevronSize = 0;

                        // The loop ends at the configured centreline length converted to pixels.
                        for (float position = chevronInterval; position <= projection.RoughPixelsPerNauticalMile * extendedCentrelineLength; position += chevronInterval)
                        {
                            var nextPoint = thresholdPosition.GetCirclePoint(position, angle);

                            point1 = nextPoint;

                            // Chevron size is the chord between this point and one 5 degrees off
                            // at the same distance, about 0.087 × distance, so chevrons widen with
                            // distance: about 8.7 px at 100 px out.
                            chevronSize = point1.CalculateDistance(thresholdPosition.GetCirclePoint(position, angle - 5));

                            // Each chevron is an open V with its arms 45 degrees either side of
                            // the centreline direction.
                            chevronPath.AddPolyline(new PointF[]
                            {
                                nextPoint.GetCirclePoint(chevronSize, angle - 45),
                                nextPoint,
                                nextPoint.GetCirclePoint(chevronSize, angle + 45),
                            });

                            // The header also adds an interval, so each pass moves two intervals
                            // and chevrons sit at one, three, five and so on intervals out.
                            position += chevronInterval;
                        }

                        // These two edges join the threshold to the arm tips of the last chevron,
                        // outlining a wedge that contains all chevrons.
                        chevronPath.AddLineSegment(
                                thresholdPosition,
                                point1.GetCirclePoint(chevronSize, angle - 45f));

                        chevronPath.AddLineSegment(
                            thresholdPosition,
                            point1.GetCirclePoint(chevronSize, angle + 45f));

                        var englishPixel = ScaledRendering.MM(0.4f);

                        // Fill area matching that wedge; if no chevron was drawn, point1 is still
                        // the threshold and chevronSize is zero, so the shape has no area.
                        PointF[] fillPoly = new PointF[]
                    {
                        thresholdPosition,
                        point1.GetCirclePoint(chevronSize, angle - 45f),
                        point1,
                        point1.GetCirclePoint(chevronSize, angle + 45f),
                    };

                        context.DrawPolygon(
                            fillPoly,
                            new SkyDemonSolidBrush(ColorUtility.FromArgb(20, 0, 200, 0)),
                            null);

                        context.DrawPath(chevronPath,
                            null,
                            new SkyDemonPen(ColorUtility.FromArgb(96, 0, 139, 0), englishPixel));
                    }

                    // Translucent yellow-green fill for the active label; the outline is a darker
                    // shade derived from it.
                    var fillColor = ColorUtility.FromArgb(220,
                        189, 237, 58);

                    var penColor = ColorUtility.AdjustColorBrightness(fillColor, -100);

                    context.DrawPolygon(polygon, new SkyDemonSolidBrush(fillColor), new SkyDemonPen(penColor));
                }
                else
                {
                    var linePen = new SkyDemonPen(ColorUtility.FromArgb(128, 128, 128, 128), ScaledRendering.MM(0.5f));

                    // The grey line stops at the label start, so it never crosses the label box.
                    context.DrawLine(linePen, thresholdPosition, extendedThresholdPosition);

                    var fillColor = ColorUtility.FromArgb(160,
                        ColorUtility.White);
                    var penColor = ColorUtility.AdjustColorBrightness(fillColor, -100);

                    context.DrawPolygon(polygon, new SkyDemonSolidBrush(fillColor), new SkyDemonPen(penColor));
                }

                // The text is centred at half the label width from where the box starts, so it
                // sits in the middle of the box.
                var fullTextPoint = extendedThresholdPosition.GetCirclePoint(textSize.Width / 2, angle);

                // Rotated 90 degrees from the centreline direction so the text lies along the
                // line.
                context.DrawRotatedLabel(font, text, fullTextPoint, angle - 90, TextVAlign.Middle, ColorUtility.Black, true);

                return polygon;
            }
        }

        /// <summary>
        /// Builds an eight-point box of the label's width along the direction given, its height
        /// split evenly either side of the line. The corners are cut by the standard padding,
        /// giving points that run along one long side and back along the other.
        /// </summary>
        private static PointF[] CreateLabelPolygon(PointF extendedThresholdPosition, float angle, Size labelSize)
        {
            var endPos = extendedThresholdPosition.GetCirclePoint(labelSize.Width, angle);

            var padding = UIElementSize.StandardPadding;

            // Points padding inside each end; the middle points on each long side sit here at full
            // half-height while the end points are pulled in by the padding.
            var endPos1 = extendedThresholdPosition.GetCirclePoint(padding, angle);

            var endPos2 = endPos.GetCirclePoint(padding, angle + 180);

            var polygon = new PointF[]
            {
                extendedThresholdPosition.GetCirclePoint(labelSize.Height / 2 - padding, angle - 90),
                endPos1.GetCirclePoint(labelSize.Height / 2, angle - 90),
                endPos2.GetCirclePoint(labelSize.Height / 2, angle - 90),
                endPos.GetCirclePoint(labelSize.Height / 2 - padding, angle - 90),
                endPos.GetCirclePoint(labelSize.Height / 2 - padding, angle + 90),
                endPos2.GetCirclePoint(labelSize.Height / 2, angle + 90),
                endPos1.GetCirclePoint(labelSize.Height / 2, angle + 90),
                extendedThresholdPosition.GetCirclePoint(labelSize.Height / 2 - padding, angle + 90)
            };

            return polygon;
        }

        /// <summary>
        /// Returns true as soon as the candidate rectangle meets any existing label rectangle; an
        /// empty list never conflicts.
        /// </summary>
        private static bool LabelConflicts(Point[] polygon, List<KeyValuePair<PointF[], RunwayAtAirfield>> existingLabels)
        {
            foreach (var existing in existingLabels)
            {
                // Reduces each stored eight-point label to the same four corners used for the
                // candidate, so both rectangles are built the same way.
                var existingPoly = new Point[4]
                {
                    existing.Key[0].Round(),
                    existing.Key[3].Round(),
                    existing.Key[4].Round(),
                    existing.Key[7].Round()
                };

                if (PolygonUtilities.CheckRectRectIntersection(polygon, existingPoly))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Draws the shaded dead side and a join arrow for a circuit with known geometry. It
        /// measures how far the circuit points reach across from the runway and ahead of or behind
        /// the runway midpoint. From those reaches it builds the circuit box corners in pixels and
        /// sizes everything else from them.
        /// </summary>
        private void DrawActualCircuitApproachAids(DrawingContext context, PortableProjection projection, SpecificCircuitApproach circuitApproach)
        {
            bool circuitReversed;
            // Also reports whether the stored geometry runs against this runway end, so the point
            // list is reversed to match the direction flown.
            var networkDirection = AirfieldTrafficGuidance.GetCircuitDirection(circuitApproach.Circuit.LateralCircuit, circuitApproach.RunwayEnd, out circuitReversed);
            var points = new List<EarthPosition>(circuitApproach.Circuit.LateralCircuit.Geometry.GetPointsUnfiltered());

            if (circuitReversed)
            {
                points.Reverse();
            }

            double ithresholdAngleBlahThing = circuitApproach.RunwayEnd.GetTrueBearing();

            var runwayEnd1 = GetThresholdPosition(circuitApproach.Airfield, circuitApproach.RunwayEnd);
            // The second position is the other end of the same runway: the base end when this is
            // the far end, the far end otherwise.
            var runwayEnd2 = GetThresholdPosition(circuitApproach.Airfield, circuitApproach.RunwayEnd.Far ? circuitApproach.RunwayEnd.Runway.BaseEnd : circuitApproach.RunwayEnd.Runway.FarEnd);

            // Midpoint of the runway, reached by going half the threshold-to-threshold distance
            // along the landing bearing.
            var runwayCenterLine = GreatCircle.CalculatePosition(runwayEnd1, ithresholdAngleBlahThing, GreatCircle.CalculateDistance(runwayEnd1, runwayEnd2) / 2);

            float angleSign = (circuitApproach.Direction == Garvelix.Aviation.CircuitDirection.LeftHand) ? -90 : +90;

            var pt1 = projection.WorldToLocalPlatform(runwayEnd1);
            var pt2 = projection.WorldToLocalPlatform(runwayEnd2);

            float screenAngle = (float)PolygonUtilities.GetAngleBetween(pt1, pt2);

            float runwayPixelLength = pt1.CalculateDistance(pt2);

            double maxCircuitAcross = double.MinValue;
            double maxCircuitForward = double.MinValue;
            double maxCircuitBackward = double.MinValue;

            // A point 0.5 NM to the left of the landing bearing, making a line at right angles to
            // the runway through its midpoint; cross-track from that line tells whether a circuit
            // point lies ahead of or behind the midpoint.
            var runwayCenterLine3NM = GreatCircle.CalculatePosition(runwayCenterLine, ithresholdAngleBlahThing - 90, 0.5);

            // Gathers three reaches over all circuit points: greatest distance either side of the
            // runway line, furthest ahead of the midpoint, and furthest behind it.
            foreach (var point in points)
            {
                maxCircuitAcross = Math.Max(maxCircuitAcross,
                    Math.Abs(GreatCircle.CalculateCrossTrackError(runwayEnd1, runwayEnd2, point)));

                double cte = GreatCircle.CalculateCrossTrackError(runwayCenterLine, runwayCenterLine3NM, point);

                if (cte < 0)
                {
                    maxCircuitBackward = Math.Max(maxCircuitBackward, Math.Abs(cte));
                }
                else
                {
                    maxCircuitForward = Math.Max(maxCircuitForward, cte);
                }
            }

            var extendedThreholdPixelPosition = projection.WorldToLocalPlatform(runwayCenterLine);

            // Circuit box corners: the forward edge on the centreline, the same edge shifted
            // across to the circuit side, the rear edge on the centreline, and the rear edge
            // shifted across.
            var circuitCentreThreshold = GreatCircle.CalculatePosition(runwayCenterLine, ithresholdAngleBlahThing, maxCircuitForward);
            var circuitCentreThresholdPixelPosition = projection.WorldToLocalPlatform(circuitCentreThreshold);

            var circuitCentreNearCorner = GreatCircle.CalculatePosition(circuitCentreThreshold, ithresholdAngleBlahThing + angleSign, maxCircuitAcross);
            var circuitCentreNearCornerPixel = projection.WorldToLocalPlatform(circuitCentreNearCorner);

            var circuitCentreFarCorner = GreatCircle.CalculatePosition(runwayCenterLine, ithresholdAngleBlahThing + 180, maxCircuitBackward);
            var circuitCentreFarCornerPixel = projection.WorldToLocalPlatform(circuitCentreFarCorner);

            var circuitCentreFarCornerNear = GreatCircle.CalculatePosition(circuitCentreFarCorner, ithresholdAngleBlahThing + angleSign, maxCircuitAcross);

            var circuitCentreFarCornerNearPixel = projection.WorldToLocalPlatform(circuitCentreFarCornerNear);

            // Box width comes from the forward edge to the rear circuit-side corner, and depth
            // from the forward edge to the forward circuit-side corner.
            float circuitDimX = circuitCentreThresholdPixelPosition.CalculateDistance(circuitCentreFarCornerNearPixel); // width
            float circuitDimY = circuitCentreThresholdPixelPosition.CalculateDistance(circuitCentreNearCornerPixel);   // depth

            // Corner rounding is a quarter of the smaller box side; arrow thickness is 15% of that
            // but at least 0.75 mm.
            float thickness = Math.Min(circuitDimX, circuitDimY) * 0.25f;
            float arrowThickness = Math.Max(thickness * 0.15f, ScaledRendering.MM(0.75f));

            // Pixel midpoint between the forward and rear centreline points, turned back into a
            // world position as the centre of the dead-side box.
            var threshPos = projection.LocalToWorldPlatform(
                    new PointF(
                            (circuitCentreThresholdPixelPosition.X + circuitCentreFarCornerPixel.X) / 2,
                            (circuitCentreThresholdPixelPosition.Y + circuitCentreFarCornerPixel.Y) / 2));

            if (circuitApproach.RunwayEnd.Runway.HasWidth)
            {
                // Runway width in metres, converted to nautical miles, moves the centre to the
                // dead side, away from the circuit.
                threshPos = GreatCircle.CalculatePosition(
                    threshPos, ithresholdAngleBlahThing + -angleSign, circuitApproach.RunwayEnd.Runway.Width / 1852);
            }

            var threshholdPixelPos = projection.WorldToLocalPlatform(threshPos);

            float paddingMM = ScaledRendering.MM(1);
            // A further half box depth plus 1 mm on the dead side puts the box beside the runway,
            // not over it.
            var labelPixelPos = threshholdPixelPos.GetCirclePoint(paddingMM + circuitDimY / 2, screenAngle + -angleSign);

            float insetFactor = 1.0f;
            using (var deadPath = labelPixelPos
                .CreateRoundedRectangle(screenAngle + 90, circuitDimX * insetFactor, circuitDimY * insetFactor, thickness * insetFactor))
            {
                context.DrawPath(deadPath, CreateDeadSideBrush(), null);
            }

            // The far runway end in pixels anchors the wide-join arrow; the three corners anchor
            // the turn-point arrows.
            DrawCircuitJoinIndicator(
                context, circuitApproach.JoinType,
                pt2, screenAngle, angleSign,
                circuitDimX, circuitDimY,
                circuitCentreNearCornerPixel, circuitCentreFarCornerNearPixel, circuitCentreFarCornerPixel,
                thickness, arrowThickness * 1.5f);
        }

        /// <summary>
        /// Draws a standard circuit when no geometry is stored: 1500 m beyond each runway end and
        /// 2000 m out from the runway, both measured in pixels by projecting from the threshold. It
        /// adds two curved arrows for the turns at the far side, then the dead side and join arrow
        /// as in the specific case.
        /// </summary>
        private void DrawFictionalCircuitApproachAids(DrawingContext context, PortableProjection projection, GenericCircuitApproach circuitApproach)
        {
            double ithresholdAngleBlahThing = circuitApproach.RunwayEnd.GetTrueBearing();
            var runwayEnd1 = GetThresholdPosition(circuitApproach.Airfield, circuitApproach.RunwayEnd);

            var runwayEnd2 = GetThresholdPosition(circuitApproach.Airfield, circuitApproach.RunwayEnd.Far ? circuitApproach.RunwayEnd.Runway.BaseEnd : circuitApproach.RunwayEnd.Runway.FarEnd);

            var pt1 = projection.WorldToLocalPlatform(runwayEnd1);
            var pt2 = projection.WorldToLocalPlatform(runwayEnd2);

            float screenAngle = (float)PolygonUtilities.GetAngleBetween(pt1, pt2);

            var runwayPixelLength = pt1.CalculateDistance(pt2);

            float angleSign = circuitApproach.Direction == Garvelix.Aviation.CircuitDirection.LeftHand ? -90 : 90;

            // Metre distances become pixels by projecting a real point and measuring on screen, so
            // map scale and projection are taken into account.
            float prelimDistance = pt1.CalculateDistance(
                projection.WorldToLocalPlatform(GreatCircle.CalculatePosition(runwayEnd1, ithresholdAngleBlahThing, 1500d / 1852)));

            float centralDistance = pt1.CalculateDistance(
                projection.WorldToLocalPlatform(GreatCircle.CalculatePosition(runwayEnd1, ithresholdAngleBlahThing, 2000d / 1852)));

            // Width is the runway plus 1500 m at each end, depth is 2000 m. With a 100 px runway,
            // 60 px for 1500 m and 80 px for 2000 m, the box is 220 by 80.
            float circuitDimX = prelimDistance * 2 + runwayPixelLength;
            float circuitDimY = centralDistance;

            // Despite the name, this is the runway midpoint in pixels: half the runway length from
            // the threshold.
            var threshholdPoixelPos = pt1.GetCirclePoint(runwayPixelLength / 2, screenAngle);
            // Corners walk around the box: half width ahead and depth across for the downwind
            // turn, width back for the base turn, then depth back towards the runway for the final
            // turn.
            var nearCornerPixelPos = threshholdPoixelPos.GetCirclePoint(circuitDimX / 2, screenAngle).GetCirclePoint(circuitDimY, screenAngle + angleSign);
            var farCornerPixelPos = nearCornerPixelPos.GetCirclePoint(circuitDimX, screenAngle + angleSign * 2);
            var finalCornerPixelPos = farCornerPixelPos.GetCirclePoint(circuitDimY, screenAngle + angleSign * 3);

            // Turn arrows are 0.15 NM thick in pixels but no more than 3 mm.
            float arrowThickness = Math.Min(
                (float)projection.RoughPixelsPerNauticalMile * 0.15f,
                ScaledRendering.MM(3));

            // Each turn arrow is centred half the depth out from the midpoint and moved half width
            // less half depth along the runway; its radius of half the depth makes the arc meet
            // both long sides of the box.
            var arrowEnd = threshholdPoixelPos.GetCirclePoint(circuitDimY / 2, screenAngle + angleSign);
            arrowEnd = arrowEnd.GetCirclePoint(circuitDimX / 2 - circuitDimY / 2, screenAngle - 180);
            // Swings from across-track to almost reversed (2.99 quarter turns) for a
            // near-half-circle; the next arrow does the same one half turn further round, at the
            // other end of the box.
            DrawCurvedArrow(context, arrowEnd, circuitDimY / 2, arrowThickness, arrowThickness, screenAngle + angleSign, screenAngle + angleSign * 2.99f, 0, new SkyDemonSolidBrush(ColorUtility.FromArgb(255, 176, 255)), new SkyDemonPen(SkyDemonColorTable.RouteEdgeColor));

            var arrow2End = threshholdPoixelPos.GetCirclePoint(circuitDimY / 2, screenAngle + angleSign);
            arrow2End = arrow2End.GetCirclePoint(circuitDimX / 2 - circuitDimY / 2, screenAngle);
            DrawCurvedArrow(context, arrow2End, circuitDimY / 2, arrowThickness, arrowThickness, screenAngle + angleSign * 3, screenAngle + angleSign * 4.99f, 0, new SkyDemonSolidBrush(ColorUtility.FromArgb(255, 176, 255)), new SkyDemonPen(SkyDemonColorTable.RouteEdgeColor));

            float thickness = Math.Min(circuitDimX, circuitDimY) * 0.25f;
            float ath = Math.Max(thickness * 0.15f, ScaledRendering.MM(0.75f));

            // Unlike the specific case, the dead side starts from the landing threshold and is
            // moved to the runway midpoint below.
            var threshPos = runwayEnd1;

            if (circuitApproach.RunwayEnd.Runway.HasWidth)
            {
                threshPos = GreatCircle.CalculatePosition(
                    runwayEnd1, ithresholdAngleBlahThing + -angleSign, circuitApproach.RunwayEnd.Runway.Width / 1852);
            }

            var threshholdPosPixelPos = projection.WorldToLocalPlatform(threshPos);

            float paddingMM = ScaledRendering.MM(1);
            var labelPixelPos = threshholdPosPixelPos.GetCirclePoint(paddingMM, screenAngle + -angleSign);

            float insetFactor = 1.0f;
            // The box is moved to the runway midpoint and half its depth onto the dead side.
            using (var deadPath = labelPixelPos.GetCirclePoint(runwayPixelLength / 2, screenAngle)
                .GetCirclePoint(circuitDimY * insetFactor / 2, screenAngle - angleSign)
                .CreateRoundedRectangle(screenAngle + 90, circuitDimX * insetFactor, circuitDimY * insetFactor, thickness * insetFactor))
            {
                context.DrawPath(deadPath, CreateDeadSideBrush(), null);
            }

            DrawCircuitJoinIndicator(
                context, circuitApproach.JoinType,
                pt2, screenAngle, angleSign,
                circuitDimX, circuitDimY,
                nearCornerPixelPos, farCornerPixelPos, finalCornerPixelPos, thickness, ath * 1.5f);
        }

        /// <summary>
        /// Draws one arrow showing how to join the circuit. circuitAngle is plus or minus 90, so
        /// multiples of it turn towards or away from the circuit side. Straight arrows start a
        /// little way off and point at the turn position for the join type. Join types with no case
        /// below draw nothing.
        /// </summary>
        private static void DrawCircuitJoinIndicator(
            DrawingContext context,
            CircuitJoinType joinType,
            PointF farPoint,
            float runwayScreenAngle,
            float circuitAngle,
            float circuitDimX,
            float circuitDimY,
            PointF turnToDownwind,
            PointF turnToBase,
            PointF turnToFinal,
            float arrowRadius,
            float arrowThickness)
        {
            // Three arrow thicknesses are passed as the starting shaft width of the straight
            // arrows, which then narrow to one thickness.
            float capLength = arrowThickness * 3;

            // The max dimension (width or depth) of the circuit
            float maxDimension = Math.Max(circuitDimX, circuitDimY);

            var arrowFillBrush = new SkyDemonSolidBrush(SkyDemonColorTable.RouteFillColor);
            var arrowOutlinePen = new SkyDemonPen(SkyDemonColorTable.RouteEdgeColor);

            switch (joinType)
            {
                case CircuitJoinType.WideRight:
                {
                    // A wide join replaces the passed radius with 40% of the circuit depth.
                    arrowRadius = circuitDimY * 0.4f;

                    // The arc centre sits two radii from the far runway end, first away from the
                    // circuit side and then back past the runway, so the arrow curves round the
                    // far end.
                    var origin = farPoint.GetCirclePoint(arrowRadius, runwayScreenAngle - circuitAngle);
                    origin = origin.GetCirclePoint(arrowRadius, runwayScreenAngle - circuitAngle * 2);

                    // Uses the circuit depth as a straight extension, so the arrowhead is pushed
                    // along a straight run before it points in.
                    DrawCurvedArrow(
                        context,
                        origin,
                        arrowRadius,
                        capLength,
                        arrowThickness,
                        runwayScreenAngle - circuitAngle * 1.2f,
                        runwayScreenAngle,
                        circuitDimY,
                        arrowFillBrush,
                        arrowOutlinePen);

                    break;
                }
                case CircuitJoinType.Straight:
                {
                    // Starts at the midpoint of the downwind leg, half the width back from the
                    // downwind turn; a straight join comes in from 45 degrees off the runway line,
                    // a downwind join from straight across.
                    var arrowStart = turnToDownwind.GetCirclePoint(circuitDimX / 2, runwayScreenAngle + 180);
                    var arrowEnd = arrowStart.GetCirclePoint(maxDimension, runwayScreenAngle + circuitAngle * 0.5f);
                    // Base is the outer end and tip the join point, so the arrowhead points at
                    // where the circuit is joined.
                    DrawStraightArrow(
                        context,
                        arrowFillBrush,
                        arrowEnd,
                        arrowStart,
                        capLength,
                        arrowThickness,
                        arrowThickness * 1.5f,
                        arrowThickness * 2.5f,
                        arrowOutlinePen);

                    break;
                }
                case CircuitJoinType.Downwind:
                {
                    var arrowStart = turnToDownwind.GetCirclePoint(circuitDimX / 2, runwayScreenAngle + 180);
                    var arrowEnd = arrowStart.GetCirclePoint(maxDimension, runwayScreenAngle + circuitAngle);
                    DrawStraightArrow(
                        context,
                        arrowFillBrush,
                        arrowEnd,
                        arrowStart,
                        capLength,
                        arrowThickness,
                        arrowThickness * 1.5f,
                        arrowThickness * 2.5f,
                        arrowOutlinePen);

                    break;
                }
                case CircuitJoinType.Crosswind:
                {
                    // The arrow comes in along the runway direction beyond the downwind turn and
                    // points back at it.
                    var arrowEnd = turnToDownwind.GetCirclePoint(maxDimension, runwayScreenAngle);
                    DrawStraightArrow(
                        context,
                        arrowFillBrush,
                        arrowEnd,
                        turnToDownwind,
                        capLength,
                        arrowThickness,
                        arrowThickness * 1.5f,
                        arrowThickness * 2.5f,
                        arrowOutlinePen);

                    break;
                }
                case CircuitJoinType.Base:
                {
                    // Arrives from further out on the circuit side and points at the base turn.
                    var arrowEnd = turnToBase.GetCirclePoint(maxDimension, runwayScreenAngle + circuitAngle);
                    DrawStraightArrow(
                        context,
                        arrowFillBrush,
                        arrowEnd,
                        turnToBase,
                        capLength,
                        arrowThickness,
                        arrowThickness * 1.5f,
                        arrowThickness * 2.5f,
                        arrowOutlinePen);

                    break;
                }
                case CircuitJoinType.LongFinals:
                {
                    // Twice the circuit angle is a half turn, so the arrow lies on the extended
                    // runway line and points at the final turn.
                    var arrowEnd = turnToFinal.GetCirclePoint(maxDimension, runwayScreenAngle + circuitAngle * 2);
                    DrawStraightArrow(
                        context,
                        arrowFillBrush,
                        arrowEnd,
                        turnToFinal,
                        capLength,
                        arrowThickness,
                        arrowThickness * 1.5f,
                        arrowThickness * 2.5f,
                        arrowOutlinePen);

                    break;
                }

            }
        }

        /// <summary>
        /// Translucent dull red fill shared by both circuit drawings for the dead side.
        /// </summary>
        private SkyDemonBrush CreateDeadSideBrush()
        {
            return new SkyDemonSolidBrush(ColorUtility.FromArgb(75, 128, 60, 60));
        }

        /// <summary>
        /// Draws one filled arrow as a nine-point polygon: the shaft changes from the first
        /// thickness at the base to the second at its midpoint, holds that width to the cap, and
        /// the cap reaches out to capWidth each side.
        /// </summary>
        private static void DrawStraightArrow(
            DrawingContext context,
            SkyDemonBrush fillBrush,
            PointF basePoint,
            PointF tipPoint,
            float shaftThickness1,
            float shaftThickness2,
            float capWidth,
            float capLength,
            SkyDemonPen pen)
        {
            float screenAngle = (float)PolygonUtilities.GetAngleBetween(basePoint, tipPoint);

            float arrowLineLength = PolygonUtilities.CalculateDistance(basePoint, tipPoint);

            // The cap is limited to half the arrow's length: a 40 px arrow asked for a 60 px cap
            // gets 20 px.
            capLength = Math.Min(capLength, arrowLineLength * 0.5f);

            var capBase = PolygonUtilities.GetCirclePoint(tipPoint, capLength, screenAngle + 180);

            // Halfway between base and cap base, where the shaft reaches its second thickness.
            var lineMid = PolygonUtilities.GetCirclePoint(
                basePoint,
                PolygonUtilities.CalculateDistance(basePoint, capBase) / 2,
                screenAngle);

            var polygon = new PointF[]
            {
                PolygonUtilities.GetCirclePoint(basePoint, shaftThickness1 / 2, screenAngle - 90),
                PolygonUtilities.GetCirclePoint(lineMid, shaftThickness2 / 2, screenAngle - 90),
                PolygonUtilities.GetCirclePoint(capBase, shaftThickness2 / 2, screenAngle - 90),
                PolygonUtilities.GetCirclePoint(capBase, capWidth, screenAngle - 90),
                tipPoint,
                PolygonUtilities.GetCirclePoint(capBase, capWidth, screenAngle + 90),
                PolygonUtilities.GetCirclePoint(capBase, shaftThickness2 / 2, screenAngle + 90),
                PolygonUtilities.GetCirclePoint(lineMid, shaftThickness2 / 2, screenAngle + 90),
                PolygonUtilities.GetCirclePoint(basePoint, shaftThickness1 / 2, screenAngle + 90)
            };



            context.DrawPolygon(polygon, fillBrush, pen);
        }

        /// <summary>
        /// Draws a curved arrow, facing towards finishAngle. Currently it is assumed to start from startAngle and proceed either
        /// clockwise or anticlockwise.
        /// </summary>
        /// <param name="straightExtension">If greater than zero, the arrow will be extended along a straight line to the point indicated.</param>
        public static void DrawCurvedArrow(
            DrawingContext context,
            PointF origin,
            float radius,
            float startThickness,
            float finishThickness,
            float startAngle,
            float finishAngle,
            float straightExtension,
            SkyDemonBrush brush,
            SkyDemonPen pen)
        {
            // The signed turn from start to finish angle sets the arc's sweep. The polygon has one
            // point per 10 degrees (rounded up) on each side of the arc plus five arrowhead
            // points; a 90 degree turn gives 9 steps and 23 points.
            float finalAngle = (float)BearingUtilities.GetDifference(startAngle, finishAngle);

            int numSteps = (int)Math.Ceiling(Math.Abs(finalAngle / 10));
            var poly = new PointF[numSteps * 2 + 5];

            // Direction is used only to decide which arc edge is outer, keeping the inner and
            // outer edges from swapping sides.
            bool clockwise = BearingUtilities.IsToTheLeftOf(startAngle, finishAngle);

            // One pass fills the outer edge forwards from the start of the array and the inner
            // edge backwards from the end, leaving the five middle slots for the head so the
            // polygon goes round in order.
            for (int step = 0; step < numSteps; step++)
            {
                // Fraction runs from 0 to 1 across the steps, so both the angle and the thickness
                // blend evenly from start to finish.
                float fraction = (float)step / (numSteps - 1);
                float angle = startAngle + finalAngle * fraction;

                poly[step] = PolygonUtilities.GetCirclePoint(origin, GetCurvedArrowRadius(radius, startThickness, finishThickness, fraction, clockwise, false), angle);
                poly[poly.Length - 1 - step] = PolygonUtilities.GetCirclePoint(origin, GetCurvedArrowRadius(radius, startThickness, finishThickness, fraction, clockwise, true), angle);
            }

            // origin
            var startPos = PolygonUtilities.GetCirclePoint(origin, radius, finishAngle);

            // The head points along the tangent at the finish angle, turned one way or the other
            // by the sign of the sweep.
            float angleOffset = finishAngle + (finalAngle > 0 ? 90 : -90);

            // A positive extension moves the head straight on along that tangent; the arc's end is
            // then joined to it by the polygon edges.
            if (straightExtension > 0)
            {
                startPos = PolygonUtilities.GetCirclePoint(startPos, straightExtension, angleOffset);
            }

            // Head points: the shaft edge, the wide barb, the tip at 2.5 times the finish
            // thickness ahead, the other barb and the other shaft edge.
            poly[numSteps + 0] = PolygonUtilities.GetCirclePoint(startPos, finishThickness / 2, angleOffset + 90);
            poly[numSteps + 1] = PolygonUtilities.GetCirclePoint(startPos, finishThickness * 1.5f, angleOffset + 90);
            poly[numSteps + 2] = PolygonUtilities.GetCirclePoint(startPos, finishThickness * 2.5f, angleOffset);
            poly[numSteps + 3] = PolygonUtilities.GetCirclePoint(startPos, finishThickness * 1.5f, angleOffset - 90);
            poly[numSteps + 4] = PolygonUtilities.GetCirclePoint(startPos, finishThickness / 2, angleOffset - 90);

            context.DrawPolygon(poly, brush, pen);
        }

        /// <summary>
        /// Returns the distance from the arc centre for one edge at a point along the arrow. The
        /// thickness is blended from start to finish, and the clockwise flag decides whether the
        /// inner edge lies inside or outside the radius.
        /// </summary>
        private static float GetCurvedArrowRadius(float radius, float startThickness, float finishThickness, float percentage, bool clockwise, bool inner)
        {
            // At percentage 0.5 with thicknesses 4 and 8 this gives 6, so the edges are radius
            // plus and minus 3.
            float thickness = startThickness + (finishThickness - startThickness) * percentage;

            float clockwiseOuter, clockwiseInner;

            if (clockwise)
            {
                clockwiseOuter = radius + thickness / 2;
                clockwiseInner = radius - thickness / 2;
            }
            else
            {
                clockwiseOuter = radius - thickness / 2;
                clockwiseInner = radius + thickness / 2;
            }

            if (inner)
            {
                return clockwiseInner;
            }
            else
            {
                return clockwiseOuter;
            }
        }

        /// <summary>
        /// Hit test for callers that only need the runway, not the polygon.
        /// </summary>
        private RunwayAtAirfield GetRunwayFromPoint(PointF location)
        {
            PointF[] dummy;
            return GetRunwayFromPoint(location, out dummy);
        }

        /// <summary>
        /// Returns the runway of the first recorded label containing the point, in drawing order,
        /// with its polygon; null when no label is hit or nothing has been drawn yet.
        /// </summary>
        private RunwayAtAirfield GetRunwayFromPoint(PointF location, out PointF[] labelPolygon)
        {
            labelPolygon = null;

            foreach (var runway in runwayLabels)
            {
                if (PolygonUtilities.PointInPolygon(runway.Key, location))
                {
                    labelPolygon = runway.Key;
                    return runway.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Claims a tap only when it lands on a runway label, so other taps pass to the base
        /// behaviour.
        /// </summary>
        public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
        {
            if (type == MapGestureType.Tap)
            {
                var runway = GetRunwayFromPoint(location);

                if (runway != null)
                {
                    return true;
                }
            }

            return base.WouldLikeGesture(type, location, data);
        }

        /// <summary>
        /// Repeats the hit test at the tapped point and raises RunwayTouched only on a hit; taps
        /// elsewhere are ignored.
        /// </summary>
        public override void TouchTap(PointF point)
        {
            PointF[] labelPolygon;

            var runway = GetRunwayFromPoint(point, out labelPolygon);

            // Force showing details about airfield...
            if (runway != null)
            {
                OnRunwayTouched(new RunwayEndEventArgs(runway, labelPolygon));
            }
        }
    }
}
