/*
 * Shows a two-line position readout on the navigation display and turns taps on it into events.
 * The constructor subscribes to waypoint, course, tracking-waypoint, final-approach, situation and
 * mapping-option changes, plus a position monitor whose coarseness depends on whether a tracking
 * waypoint is set. Each of these ends in CalculateFields, which rebuilds topLine and bottomLine
 * and requests a redraw only when either string changed. DrawForeground and GetRequiredSize
 * measure the two lines with the same fonts and text format, so the size reported matches what is
 * drawn. The public static GetFriendlyPosition overloads turn a position into text such as a
 * distance, a compass point and a place name.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Navigation.Instruments
{
    internal class PositionInstrument : InstrumentBase
    {
        private WaypointManager waypointManager;
        private NavigationServices navigationServices;
        private MagneticDeclination magneticDeclination;
        private InstrumentOptions options;
        private MappingOptions mappingOptions;

        public event EventHandler FindClick;
        public event EventHandler PositionClick;
        
        private Rectangle findBounds;

        private Color backgroundColor;
        /// <summary>
        /// Coarseness of the position monitor this instrument is subscribed to. It is 0.0 only
        /// before the first SetPositionCoarseness call, and that value tells the PositionCoarseness
        /// setter there is no earlier subscription to remove.
        /// </summary>
        private double positionCoarseness;
        private string bottomLine;
        private string topLine;
        /// <summary>
        /// Set by CalculateFields only when the top line describes the tracking waypoint.
        /// NotifyClick reads it to decide whether a click should do nothing more than clear that
        /// waypoint.
        /// </summary>
        private bool trackingWaypointDisplayed;

        public PositionInstrument(WaypointManager waypointManager, NavigationServices navigationServices, MagneticDeclination magneticDeclination, InstrumentOptions options, MappingOptions mappingOptions)
        {
            this.waypointManager = waypointManager;
            this.navigationServices = navigationServices;
            this.magneticDeclination = magneticDeclination;
            this.options = options;
            this.mappingOptions = mappingOptions;

            // Runs before the event subscriptions so positionCoarseness holds a real value.
            // Dispose unsubscribes from the monitor for whatever value the field holds at that
            // time.
            SetPositionCoarseness();

            waypointManager.WaypointsChanged += OnDependentItemChanged;
            navigationServices.CourseGuard.CourseChanged += OnDependentItemChanged;
            navigationServices.CourseGuard.TrackingWaypointChanged += OnTrackingWaypointChanged;
            navigationServices.ExtendedCentrelinePlotter.FinalApproachChanged += OnDependentItemChanged;
            navigationServices.SituationService.SituationChanged += OnDependentItemChanged;
            mappingOptions.OptionsChanged += OnDependentItemChanged;

            // Fills both lines at once, so the first draw and the first size request have text
            // rather than waiting for an event.
            CalculateFields();
        }

        /// <summary>
        /// Removes each handler that the constructor and the PositionCoarseness setter added. The
        /// position monitor is looked up with the current positionCoarseness, which matches the
        /// last subscription the setter made.
        /// </summary>
        public override void Dispose()
        {
            waypointManager.WaypointsChanged -= OnDependentItemChanged;
            navigationServices.CourseGuard.CourseChanged -= OnDependentItemChanged;
            navigationServices.CourseGuard.TrackingWaypointChanged -= OnTrackingWaypointChanged;
            navigationServices.NavigationData.GetPositionMonitor(positionCoarseness).ValueChanged -= OnDependentItemChanged;
            navigationServices.ExtendedCentrelinePlotter.FinalApproachChanged -= OnDependentItemChanged;
            navigationServices.SituationService.SituationChanged -= OnDependentItemChanged;
            mappingOptions.OptionsChanged -= OnDependentItemChanged;
            base.Dispose();
        }

        /// <summary>
        /// Setting or clearing a tracking waypoint changes both the monitor coarseness and the
        /// text, so both are refreshed, in that order.
        /// </summary>
        private void OnTrackingWaypointChanged(object sender, EventArgs e)
        {
            SetPositionCoarseness();
            OnDependentItemChanged(sender, e);
        }

        /// <summary>
        /// Picks 0.1 while a tracking waypoint exists and 1.0 otherwise. The setter moves the
        /// subscription only when the value actually changes.
        /// </summary>
        private void SetPositionCoarseness()
        {
            if (navigationServices.CourseGuard.TrackingWaypoint != null)
                PositionCoarseness = 0.1;
            else
                PositionCoarseness = 1.0;
        }

        private double PositionCoarseness
        {
            get { return positionCoarseness; }
            set 
            {
                // Equal values return early, so no further handler is added for the same
                // coarseness. Otherwise the old subscription is removed first, unless the field is
                // still 0.0 from construction, and then the handler is added for the new value.
                // For example, going from 1.0 to 0.1 unsubscribes from the 1.0 monitor and
                // subscribes to the 0.1 one.
                if (value != positionCoarseness)
                {
                    if (positionCoarseness != 0.0)
                        navigationServices.NavigationData.GetPositionMonitor(positionCoarseness).ValueChanged -= OnDependentItemChanged;

                    positionCoarseness = value;

                    navigationServices.NavigationData.GetPositionMonitor(positionCoarseness).ValueChanged += OnDependentItemChanged;
                }
            }
        }

        protected virtual void OnPositionClick(EventArgs e)
        {
            if (PositionClick != null)
                PositionClick(this, e);
        }

        /// <summary>
        /// Whether the instrument shows its own find control at this screen width. It draws none
        /// (findBounds stays empty) at any width, so the navigation menu always offers Find.
        /// </summary>
        public static bool ShouldDisplayFind(int screenWidth)
        {
            return false;
        }

        protected virtual void OnFindClick(EventArgs e)
        {
            if (FindClick != null)
                FindClick(this, e);
        }

        /// <summary>
        /// A hit inside findBounds raises FindClick and nothing else. Otherwise, a click while a
        /// tracking waypoint is set clears that waypoint. If the display was showing it, the click
        /// ends there. PositionClick is raised only when no tracking waypoint existed, or when the
        /// lines were not describing it.
        /// </summary>
        protected internal override void NotifyClick(Point point)
        {
            if (!findBounds.IsEmpty && findBounds.Contains(point))
            {
                OnFindClick(EventArgs.Empty);
                return;
            }

            // Captured before ClearTrackingWaypoint, so the decision reflects the text on screen
            // when the click happened rather than any state after the clear.
            bool shouldOpenPositionInstrument = this.trackingWaypointDisplayed;

            if (navigationServices.CourseGuard.TrackingWaypoint != null)
            {
                navigationServices.CourseGuard.ClearTrackingWaypoint();

                if (shouldOpenPositionInstrument)
                    return;
            }
            
            OnPositionClick(EventArgs.Empty);
        }

        protected override void DrawForeground(DrawingContext context, Rectangle bounds)
        {
            // Pulls both sides in by the same padding that GetRequiredSize adds to the width, so
            // the text area matches the measured size.
            bounds.Inflate(-options.LeftRightPadding, 0);
            int y = bounds.Y;

            using (TextFormattingInformation textFormat = CreateTextFormat())
            {
                if (topLine != null)
                {
                    using (Font font = CreateTopLineFont())
                    {
                        Size top = IndependentText.MeasureText(context.Graphics, topLine, font, textFormat);
                        // The top line's two colour arguments are swapped between a transparent
                        // background and a filled one.
                        if (BackgroundColor == Color.Transparent)
                            InstrumentDrawingUtilities.DrawGlowingText(context.Graphics, topLine, font, new Rectangle(bounds.X, y, bounds.Width, top.Height), textFormat, Color.Black, Color.White);
                        else
                            InstrumentDrawingUtilities.DrawGlowingText(context.Graphics, topLine, font, new Rectangle(bounds.X, y, bounds.Width, top.Height), textFormat, Color.White, Color.Black);
                        y += top.Height;
                    }
                }

                if (bottomLine != null)
                {
                    using (Font font = options.CreateHeadingFont())
                    {
                        Size bottom = IndependentText.MeasureText(context.Graphics, bottomLine, font, textFormat);
                        // A bottom line wider than the padded bounds switches from the centred
                        // format to left-centre alignment. It then starts at the left edge instead
                        // of spilling past both sides.
                        if (bottom.Width > bounds.Width)
                            IndependentText.DrawText(context.Graphics, bottomLine, font, new Rectangle(bounds.X, y, bounds.Width, bottom.Height), TextFormattingInformation.LeftCentreTextFormat, Color.Yellow);
                        else
                            IndependentText.DrawText(context.Graphics, bottomLine, font, new Rectangle(bounds.X, y, bounds.Width, bottom.Height), textFormat, Color.Yellow);
                        y += bottom.Height;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the lines as parameters, so callers can size text other than the current fields.
        /// Width is the wider line plus padding on both sides, and height is the sum of the line
        /// heights. For example, top 80x20, bottom 120x24 and padding 4 give 128x44. With both
        /// lines null the result stays 0x0 and no padding is added.
        /// </summary>
        public Size GetRequiredSize(Graphics graphics, string bottomLine, string topLine)
        {
            Size size = new Size(0, 0);

            using (TextFormattingInformation textFormat = CreateTextFormat())
            {
                if (topLine != null)
                {
                    using (Font font = CreateTopLineFont())
                    {
                        Size top = IndependentText.MeasureText(graphics, topLine, font, textFormat);
                        size.Width = Math.Max(size.Width, top.Width);
                        size.Height += top.Height;
                    }
                }

                if (bottomLine != null)
                {
                    using (Font font = options.CreateHeadingFont())
                    {
                        Size bottom = IndependentText.MeasureText(graphics, bottomLine, font, textFormat);
                        size.Width = Math.Max(size.Width, bottom.Width);
                        size.Height += bottom.Height;
                    }
                }
            }

            if (size.Width > 0 && size.Height > 0)
                size.Width += options.LeftRightPadding * 2;

            return size;
        }

        public override Size GetRequiredSize(Graphics graphics)
        {
            return GetRequiredSize(graphics, bottomLine, topLine);
        }

        protected override void DrawBackground(DrawingContext context, Rectangle bounds)
        {
            // A transparent colour draws nothing here, leaving whatever lies underneath behind the
            // glowing top line.
            if (backgroundColor != Color.Transparent)
            {
                SkyDemonBrush brush = new SkyDemonSolidBrush(backgroundColor);
                context.DrawRectangle(bounds, brush, null);
            }
        }

        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set 
            {
                // Only a real change calls RequestRedraw, and the redraw also picks the matching
                // colour pair for the top line in DrawForeground.
                if (value != backgroundColor)
                {
                    backgroundColor = value;
                    RequestRedraw();
                }
            }
        }

        private Font CreateTopLineFont()
        {
            FontStyle fontStyle = FontStyle.Bold;
            return FontSizing.CreateReadingFont(SdFontSize.Medium, fontStyle);
        }

        private TextFormattingInformation CreateTextFormat()
        {
            return TextFormattingInformation.CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Near, true);
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            CalculateFields();
        }

        /// <summary>
        /// Builds both lines from the first matching case: unknown position, stopped on the ground,
        /// tracking a waypoint, following a course, or no course. The locals shadow the fields so
        /// the comparison at the end can tell whether anything changed.
        /// </summary>
        private void CalculateFields()
        {
            string topLine = null;
            string bottomLine = null;

            // Cleared up front so that only the tracking branch below can leave it true.
            this.trackingWaypointDisplayed = false;

            if (navigationServices.NavigationData.Position == EarthPosition.Unknown)
            {
                topLine = "No Course";
                bottomLine = "Position Unknown";
            }
            else if (navigationServices.SituationService.Situation == FlightSituation.Stopped)
            {
                topLine = "On the Ground";

                RunwayEnd runway;
                // When the situation service reports an airfield, its name and identifier replace
                // the nearest-point description.
                Aerodrome aerodrome = navigationServices.SituationService.GetAirfield(out runway);
                if (aerodrome != null)
                    bottomLine = aerodrome.FriendlyNameAndIdentifier;
                else
                    bottomLine = GetFriendlyPosition(navigationServices.NavigationData.Position, waypointManager, mappingOptions.CurrentMappingOptions.EntityLabelling, mappingOptions.Features == ChartFeatures.Ifr, mappingOptions.CurrentMappingOptions.ShowInstrumentReportingPoints);
            }
            else if (navigationServices.CourseGuard.TrackingWaypoint != null)
            {
                trackingWaypointDisplayed = true;
                
                topLine = GetFriendlyPosition(navigationServices.NavigationData.Position, navigationServices.CourseGuard.TrackingWaypoint, mappingOptions.CurrentMappingOptions.EntityLabelling, waypointManager);

                MagneticDeclinationWarning warning;
                // Variation is computed for the aircraft's current position and time. It is
                // applied to both bearings only in magnetic display mode; for example, a true
                // bearing of 100 with variation 3 becomes 97M.
                float variation = magneticDeclination.CalculateDeclination(DateTime.Now, (float)navigationServices.NavigationData.Position.LatitudeInDegrees, (float)navigationServices.NavigationData.Position.LongitudeInDegrees, 0, out warning);

                double bearingTo = GreatCircle.CalculateHeading(navigationServices.NavigationData.Position, navigationServices.CourseGuard.TrackingWaypoint.Position);
                if (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
                    bearingTo -= variation;

                double bearingFrom = GreatCircle.CalculateHeading(navigationServices.CourseGuard.TrackingWaypoint.Position, navigationServices.NavigationData.Position);
                if (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
                    bearingFrom -= variation;

                string append = (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic) ? "M" : "T";

                // For a VOR the bottom line shows the radial instead. The bearing from the aid is
                // recomputed from scratch, dropping any local-variation adjustment, then corrected
                // by the aid's own declination and shown with no M or T suffix.
                if (navigationServices.CourseGuard.TrackingWaypoint is RadioAid radioAid && radioAid.IsVor)
                {
                    bearingFrom = GreatCircle.CalculateHeading(navigationServices.CourseGuard.TrackingWaypoint.Position, navigationServices.NavigationData.Position);
                    bearingFrom -= radioAid.MagneticDeclination;
                    bottomLine = "Radial: " + FormattingOptions.Default.FormatAngle(bearingFrom, true);
                }
                else
                {
                    bottomLine = "To: " + FormattingOptions.Default.FormatAngle(bearingTo, true) + append + ", From: " + FormattingOptions.Default.FormatAngle(bearingFrom, true) + append;
                }
            }
            else if (navigationServices.CourseGuard.Course != null)
            {
                // A course without a finish returns before the fallback and the comparison below,
                // so the lines already displayed stay as they were.
                if (navigationServices.CourseGuard.Course.Finish == null)
                    return;

                // The finish position is resolved to a waypoint so that an aerodrome with an ICAO
                // entity can be shown by name and identifier. Anything else uses the manager's
                // name for the finish position.
                Waypoint waypoint = waypointManager.ResolveOrFindCloseWaypoint(navigationServices.CourseGuard.Course.Finish.Position);

                topLine = LanguageStrings.LabelNext + " ";
                if (waypoint is Aerodrome aerodrome && aerodrome.IcaoEntity != null)
                    topLine += aerodrome.FriendlyNameAndIdentifier;
                else
                    topLine += waypointManager.GetPositionName(navigationServices.CourseGuard.Course.Finish);

                bottomLine = GetFriendlyPosition(navigationServices.NavigationData.Position, waypointManager, mappingOptions.CurrentMappingOptions.EntityLabelling, mappingOptions.Features == ChartFeatures.Ifr, mappingOptions.CurrentMappingOptions.ShowInstrumentReportingPoints);
            }
            else
            {
                topLine = "No Course";
                bottomLine = GetFriendlyPosition(navigationServices.NavigationData.Position, waypointManager, mappingOptions.CurrentMappingOptions.EntityLabelling, mappingOptions.Features == ChartFeatures.Ifr, mappingOptions.CurrentMappingOptions.ShowInstrumentReportingPoints);
            }

            // GetFriendlyPosition returns null for an unknown position or when no reference point
            // is found, so the bottom line falls back to the formatted coordinates.
            if (bottomLine == null)
                bottomLine = navigationServices.NavigationData.Position == EarthPosition.Unknown ? "Position Unknown" : FormattingOptions.Default.FormatPosition(navigationServices.NavigationData.Position);
                
            // Only a change to either line triggers a redraw, so repeated events that produce the
            // same text do not redraw.
            if (bottomLine != this.bottomLine || topLine != this.topLine)
            {
                this.bottomLine = bottomLine;
                this.topLine = topLine;
                RequestRedraw();
            }
        }

        /// <summary>
        /// Builds the text from a precomputed distance and bearing from the waypoint. The name
        /// follows the airfield labelling option, and a reporting point tied to exactly one valid
        /// ICAO identifier gets that aerodrome appended. Distances of 0.5 or less read as Overhead.
        /// Otherwise the result is distance, compass point and name. Precise mode uses
        /// FormatDistance; the rounded form converts the distance and prints whole units, so 12.4
        /// becomes 12.
        /// </summary>
        private static string GetFriendlyPositionCore(double distance, double bearingFrom, Waypoint waypoint, EntityLabellingOptions labellingOptions, WaypointManager waypointManager, bool precise)
        {
            string positionName = waypoint.GetNameForDisplay();
            Aerodrome aerodrome = waypoint as Aerodrome;
            if (aerodrome != null && aerodrome.IcaoEntity != null)
            {
                // IdentifierAndName puts the identifier in front of the display name and
                // IdentifierOnly replaces the name with it. Any other setting keeps the display
                // name.
                if (labellingOptions.AirfieldLabelling == AirfieldLabellingType.IdentifierAndName)
                    positionName = aerodrome.IcaoEntity.Identifier + " " + positionName;

                if (labellingOptions.AirfieldLabelling == AirfieldLabellingType.IdentifierOnly)
                    positionName = aerodrome.IcaoEntity.Identifier;
            }

            // For reporting points, see if the associated entity is an aerodrome, in which case add the aerodrome name
            if (waypoint is VisualReportingPoint visualReportingPoint)
            {
                string[] associatedEntity = visualReportingPoint.GetAssociatedEntities();
                if (associatedEntity.Length == 1 && IcaoEntity.IsValidIdentifier(associatedEntity[0]))
                {
                    aerodrome = waypointManager.AerodromeManager.FindByIcao(IcaoEntity.GetIcaoEntity(associatedEntity[0]));
                    if (aerodrome != null)
                        positionName = positionName + " (" + aerodrome.FriendlyNameAndIdentifier + ")";
                }
            }
                        
            if (distance <= 0.5)
                return "Overhead " + positionName;

            // The bearing runs from the waypoint to the position, so the compass point tells which
            // side of the waypoint the position lies on.
            string bearingName = BearingUtilities.GetCompassPoint(bearingFrom);

            string distanceName;
            if (precise)
            {
                distanceName = FormattingOptions.Default.FormatDistance(distance);
            }
            else
            {
                distance = FormattingOptions.Default.ConvertDistance(distance);
                distanceName = distance.ToString("f0") + " " + FormattingOptions.Default.GetDistanceUnits();
            }

            return distanceName + " " + bearingName + " " + positionName;
        }

        /// <summary>
        /// Describes the position relative to one given waypoint, using precise distance
        /// formatting. Returns null for an unknown position.
        /// </summary>
        public static string GetFriendlyPosition(EarthPosition position, Waypoint waypoint, EntityLabellingOptions labellingOptions, WaypointManager waypointManager)
        {
            if (position == EarthPosition.Unknown)
                return null;

            double distance = GreatCircle.CalculateDistance(position, waypoint.Position);
            double bearingFrom = GreatCircle.CalculateHeading(waypoint.Position, position);

            return GetFriendlyPositionCore(distance, bearingFrom, waypoint, labellingOptions, waypointManager, true);
        }

        /// <summary>
        /// Lets the waypoint manager choose the reference point, honouring the IFR and
        /// instrument-reporting-point flags, and uses whole-unit distances. Returns null when the
        /// position is unknown or PositionReport finds nothing.
        /// </summary>
        public static string GetFriendlyPosition(EarthPosition position, WaypointManager waypointManager, EntityLabellingOptions labellingOptions, bool ifr, bool allowIrps)
        {
            if (position == EarthPosition.Unknown)
                return null;

            Waypoint waypoint;
            double distance;
            double bearingFrom;
            if (!waypointManager.PositionReport(position, ifr, allowIrps, out waypoint, out distance, out bearingFrom))
                return null;

            return GetFriendlyPositionCore(distance, bearingFrom, waypoint, labellingOptions, waypointManager, false);
        }
    }
}
