using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Overlay for displaying route vertical navigation information when in flight
    /// </summary>
    internal class VerticalNavigationOverlay : VirtualRadarOverlay
    {
        private Trip trip;
        private readonly float LineThickness = ScaledRendering.MMPrecise(1.2f); //9123: increased from 0.6mm to 1.2mm
        private readonly float EllipseSize = ScaledRendering.MMPrecise(2.0f);   //9123: increased from 1.0mm to 2.0mm

        /// <summary>
        /// Built lazily on the next draw and cleared by any change to the journey, results, scales
        /// or size.
        /// </summary>
        private VerticalNavigationRouteProjection cachedRouteProjection;

        public VerticalNavigationOverlay(Trip trip)
        {
            this.trip = trip;
            // Subscribes to the trip with no unsubscribe, so the trip keeps this overlay alive.
            trip.SelectedJourneyChanged += OnSelectedJourneyChanged;
        }

        private void OnSelectedJourneyChanged(object sender, RouteChangeEventArgs e)
        {
            // Would ideally check differences between old and new journeys,
            // but likely quite rare occurrence if at all
            InvalidateCache();
        }

        private void InvalidateCache()
        {
            cachedRouteProjection = null;
            Invalidate();
        }

        protected internal override void DrawForeground(DrawingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing)
        {
            // Only draws when there are results, a non-empty journey and a flight model. The cast
            // below assumes in-flight parameters in that case.
            if (VirtualRadar.Results == null || trip.SelectedJourney.Legs.Count == 0 || trip.SelectedJourney.Model == null)
            {
                // Not in flight
                return;
            }

            InFlightParameters parameters = (InFlightParameters)VirtualRadar.Results.Parameters;

            FlightModel model = trip.SelectedJourney.Model;

            if (cachedRouteProjection == null)
            {
                // find first leg over which the current calculation is fitted

                // note that this leg is from A to B and the calculation is projected to B

                // if deviated, current calculation will have a new first leg which is longer
                // than the original one in the overall flight model

                // find the distance from starting point of the original leg to end of
                // previous leg (code taken from VirtualRadar.FindCurrentLegIndex)

                // create a course over all legs from the starting point of the first original
                // leg (plus additional buffer distance at the exact means that rounding errors
                // at lat/long conversion don't sneak past the first check)
                NavigatingCourse course = CourseGuard.GetNavigatingCourse(
                    trip.SelectedJourney.AllLegs, parameters.Legs[1].Start, (float)parameters.Legs[1].Track);

                if (course.IsEmpty)
                {
                    // during a quick drag and drop, results seem to be ahead of flight model,
                    // and NavigatingCourse cannot be built

                    // (and restart code is not correct)
                    return;
                }

                double distanceAlongRoute;
                int entryIndex;
                bool success = CourseGuard.GetModelEntriesForCourseDetails(course, out distanceAlongRoute, out entryIndex);

                if (!success)
                {
                    return;
                }

                // curves need more data than entryIndex, so start a bit earlier to make sure curves work
                int startIndex = entryIndex;
                // Steps back until the shown stretch before the current entry covers at least the
                // length of the first result leg, so curves before the aircraft have enough
                // points.
                while (startIndex > 0
                    && (model.LinearEntries[entryIndex].DistanceAlongRoute - model.LinearEntries[startIndex].DistanceAlongRoute)
                        < parameters.Legs[0].Distance)
                {
                    // make sure we show at least take of the original leg
                    startIndex--;
                }

                cachedRouteProjection = CreateRouteLineAndLabels(model, entryIndex, startIndex, distanceAlongRoute, course); ;
                if (cachedRouteProjection == null)
                {
                    // due to seen low-altitude calcualtion, model is very short for the selected leg
                    return;
                }
            }

            // Draw the actual route line
            RouteDrawing.DrawRouteSegment(context, cachedRouteProjection.StraightRouteSegment, RouteSegmentDrawingFlags.None, false);

            // Draw the turning line segment
            if (cachedRouteProjection.BentRouteSegment != null)
            {
                RouteDrawing.DrawRouteSegment(context, cachedRouteProjection.BentRouteSegment, RouteSegmentDrawingFlags.DragInProgress, false);
            }

            // Draw labels along route
            int ticklen = (int)(ScaledRendering.DotsPerInch * 0.10f);   //9123: set to fixed number of pixels regardless of high-DPI (this is how ACP code works too)
            PelroZoPen pen = new PelroZoPen(ChartRenderer.Current.VirtualRadarStyle.TextColor);
            foreach (VRRouteLabel routeLabel in cachedRouteProjection.Labels)
            {
                PointF start = VirtualRadar.WorldToLocalCore(routeLabel.Distance, routeLabel.Altitude);
                if (clippingRectangle.Contains(start))
                {
                    start.X = (float)Math.Round(start.X);

                    Size size = context.MeasureText(routeLabel.Text, fonts.SmallFont);

                    // this used to be upside down (visually shown below route), but 8701 changed it to the top
                    context.DrawLine(pen, new PointF(start.X, start.Y), new PointF(start.X, start.Y - ticklen));

                    Rectangle rect = new Rectangle((int)start.X - (size.Width / 2), (int)start.Y - ticklen - size.Height, size.Width, size.Height);
                    context.DrawText(routeLabel.Text, fonts.SmallFont, rect, TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.FromArgb(0, 0, 139), ColorUtility.Transparent);
                }
            }

            // Draw white circles over turning segments
            PelroZoSolidBrush ellipseBrush = new PelroZoSolidBrush(ColorUtility.White);   //9123: changed from Blue Violet (too eye-catching away from curve)
            PelroZoPen ellipsePen = new PelroZoPen(ColorUtility.Black);
            foreach (VRTurningPoint ellipserad in cachedRouteProjection.EllipsePoints)
            {
                if (clippingRectangle.Contains(ellipserad.Point))
                {
                    RectangleF rectangle = new RectangleF(
                            ellipserad.Point.X - EllipseSize / 2,
                            ellipserad.Point.Y - EllipseSize / 2,
                            EllipseSize, EllipseSize);
                    context.DrawEllipse(rectangle, ellipseBrush, ellipsePen);
                }
            }

        }

        /// <summary>
        /// Splits the modelled path at the first real turn after the current entry, more than 15
        /// degrees from the initial heading. The part before the turn goes into route1 and the rest
        /// into route2. It also collects turning-point circles and labels in view. Returns null
        /// when route1 has fewer than two points.
        /// </summary>
        private VerticalNavigationRouteProjection CreateRouteLineAndLabels(FlightModel model, int entryBeforeIndex, int startIndex, double distanceAlongRoute, NavigatingCourse course)
        {
            InFlightParameters parameters = (InFlightParameters)VirtualRadar.Results.Parameters;

            // search for any bent route line segments. note that this may likely be
            // a false positive because course is created above with up to 15 degree difference
            // thereby causing very minor course changes which won't really exist

            double initialHeading = GreatCircle.CalculateHeading(model.LinearEntries[entryBeforeIndex].Position, model.LinearEntries[entryBeforeIndex + 1].Position);
            int changePointIndex = -1;
            for (int i = entryBeforeIndex + 1; i < model.LinearEntries.Length - 1; i++)
                    {
                // check only TPs NOT virtual points on curve
                if (model.LinearEntries[i + 1].DistanceAlongRoute > model.LinearEntries[i].DistanceAlongRoute)
                    {

                    double hdg = GreatCircle.CalculateHeading(model.LinearEntries[i].Position, model.LinearEntries[i + 1].Position);

                    if (!BearingUtilities.AreAnglesClose(initialHeading, hdg, 15))
                    {
                        changePointIndex = i;
                        break;
                    }
                }
            }

            List<PointF> route1 = new List<PointF>();
            List<PointF> route2 = new List<PointF>();
            List<VRTurningPoint> ellipse = new List<VRTurningPoint>();

            for (int i = startIndex; i < model.LinearEntries.Length; i++)
            {
                // find any new TPs
                FlightModelPositionEntry entry = model.LinearEntries[i];
                List<PointF> route = changePointIndex < 0 || i < changePointIndex ? route1 : route2;

                // x is rebased so the current position sits at the end of the first result leg.
                // Example: an entry 5 ahead with a first leg of 2 gives x = 7.
                double distance = entry.DistanceAlongRoute - distanceAlongRoute + parameters.Legs[0].Distance;
                PointF start = VirtualRadar.WorldToLocalCore(distance, entry.Altitude);
                route.Add(start);

                if (i < model.LinearEntries.Length - 1)
                {
                    FlightModelPositionEntry nextEntry = model.LinearEntries[i + 1];
                    // Two entries at the same distance mark a turning point, and a circle is drawn
                    // there.
                    if (nextEntry.DistanceAlongRoute == entry.DistanceAlongRoute)
                    {
                        // draw a circle on turning points
                        ellipse.Add(new VRTurningPoint
                        {
                            Point = start
                        });
                    }
                }

                // Stops once past the total distance, keeping the first point beyond it so the
                // line reaches the edge.
                if (distance > parameters.TotalDistance)
                {
                    // we got some extra bits shown, but leave at least two
                    break;
                }
            }

            List<VRRouteLabel> labels = new List<VRRouteLabel>();
            foreach (VerticalNavigationLabel verticalNavigation in model.GetVerticalNavigationLabels())
                        {
                // Keeps only labels within the window from one first-leg length behind to the
                // total distance ahead.
                if (verticalNavigation.Entry.DistanceAlongRoute < distanceAlongRoute - parameters.Legs[0].Distance ||
                    verticalNavigation.Entry.DistanceAlongRoute > distanceAlongRoute + parameters.TotalDistance)
                {
                    // don't need to show off-screen labels
                    continue;
                }

                switch (verticalNavigation.LabelType)
                {
                    case VerticalNavigationLabelType.TopOfClimb:
                        {
                            labels.Add(new VRRouteLabel
                            {
                                Distance = verticalNavigation.Entry.DistanceAlongRoute - distanceAlongRoute + parameters.Legs[0].Distance,
                                Altitude = verticalNavigation.Entry.Altitude,
                                Text = "TOC " + Garvelix.Aviation.FormattingOptions.Default.FormatVerticalDistance(verticalNavigation.Entry.Altitude, false)
                            });
                            break;
                        }
                    case VerticalNavigationLabelType.TopOfDescent:
                        {
                            labels.Add(new VRRouteLabel
                            {
                                Distance = verticalNavigation.Entry.DistanceAlongRoute - distanceAlongRoute + parameters.Legs[0].Distance,
                                Altitude = verticalNavigation.Entry.Altitude,
                                Text = "TOD"
                            });
                            break;
                        }
                    case VerticalNavigationLabelType.BottomOfClimb:
                        {
                            labels.Add(new VRRouteLabel
                            {
                                Distance = verticalNavigation.Entry.DistanceAlongRoute - distanceAlongRoute + parameters.Legs[0].Distance,
                                Altitude = verticalNavigation.Entry.Altitude,
                                Text = "BOC"
                            });
                            break;
                        }
                    case VerticalNavigationLabelType.BottomOfDescent:
                        {
                            labels.Add(new VRRouteLabel
                            {
                                Distance = verticalNavigation.Entry.DistanceAlongRoute - distanceAlongRoute + parameters.Legs[0].Distance,
                                Altitude = verticalNavigation.Entry.Altitude,
                                Text = "BOD " + Garvelix.Aviation.FormattingOptions.Default.FormatVerticalDistance(verticalNavigation.Entry.Altitude, false)
                            });
                            break;
                        }
                }
                        }

            if (route1.Count < 2)
            {
                // not enough route, P1 route ended in the P0 line causing
                // major problems with drawing
                return null;
            }

            RouteSegmentDrawing drawing1 = RouteSegmentDrawing.FromLine(route1.ToArray(), LineThickness, true);
            // A bent segment with fewer than two points is dropped.
            RouteSegmentDrawing drawing2 = route2.Count >= 2 ? RouteSegmentDrawing.FromLine(route2.ToArray(), LineThickness, true) : null;

            return new VerticalNavigationRouteProjection
            {
                StraightRouteSegment = drawing1,
                BentRouteSegment = drawing2,
                Labels = labels,
                EllipsePoints = ellipse
            };
        }

        protected internal override void OnResultsChanged()
        {
            base.OnResultsChanged();
            this.InvalidateCache();
        }

        protected internal override void OnVerticalScaleChanged()
        {
            base.OnVerticalScaleChanged();
            this.InvalidateCache();
        }

        protected internal override void OnHorizontalScaleChanged()
        {
            base.OnHorizontalScaleChanged();
            this.InvalidateCache();
        }

        protected internal override void OnResize()
        {
            base.OnResize();
            this.InvalidateCache();
        }
    }

    internal class VerticalNavigationRouteProjection
    {
        public RouteSegmentDrawing StraightRouteSegment;
        public RouteSegmentDrawing BentRouteSegment;
        public List<VRRouteLabel> Labels;
        public List<VRTurningPoint> EllipsePoints;
    }
}
