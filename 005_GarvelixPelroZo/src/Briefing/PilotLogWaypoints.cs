/*
 * Builds the rows of a pilot log table from a journey: a header row, a takeoff row, one row per
 * leg with optional reminder rows, and a footer row. FromJourney first picks the columns to show.
 * It drops the level or speed column and writes a footer note instead when every leg shares one
 * value. It then walks the legs in order, updating running time, distance and fuel in a context
 * object that every column reads when it makes its cell. The row types carry the resolved
 * waypoint, its label text and style, and extra lines such as elevation, frequency and RNAV
 * bearing. Setting navigation services switches rows to live progress and leaves out those extra
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Briefing
{
    internal class PilotLogWaypoints
    {
        /// <summary>
        /// Used here only to look up label styles for resolved waypoints, so waypoint names in the
        /// log are styled the way this renderer styles them.
        /// </summary>
        public static readonly Mapping.ChartRenderer PlogChartRenderer = new Mapping.SkyDemonGroundCoverChartRenderer();
        /// <summary>
        /// Mutable static field, so any assignment changes the value for every later reader in the
        /// process.
        /// </summary>
        public static Color ControlColumnBackground = Printing.AlternateRowColor;

        /// <summary>
        /// Private, so instances come only from FromJourney, which supplies the finished row array.
        /// </summary>
        private PilotLogWaypoints(TableRow[] rows)
        {
            this.rows = rows;
        }

        /// <summary>
        /// Rows come out in a fixed order: header, takeoff, then for each leg its row and an
        /// optional reminder row, then the footer. Fuel starts at total planned fuel less taxi
        /// fuel, drops by each leg's burn, and drops by landing fuel before the footer is built. A
        /// journey with no legs throws ArgumentException.
        /// </summary>
        public static PilotLogWaypoints FromJourney(Journey journey, PilotLogWaypointParameters parameters)
        {
            if (journey.Legs.Count == 0)
            {
                throw new ArgumentException("journey");
            }

            // Collects sentences that stand in for columns hidden below; it ends up as the text of
            // the footer's first column cell.
            string footerNotes = string.Empty;

            bool showCruiseLevels = parameters.Columns.ShowPlannedCruiseLevel;
            // When every leg flies at the journey level, the level column adds nothing, so it is
            // hidden and the footer states that level once.
            if (showCruiseLevels && !JourneyHasDifferentCruiseLevels(journey))
            {
                showCruiseLevels = false;
                footerNotes = "Levels are " + FormattingOptions.Default.FormatLevel(journey.Level, true, true, false) + ".";
            }

            bool showCruisePower = parameters.Columns.ShowPlannedCruisePower;
            if (showCruisePower)
            {
                // Non-null only when every leg formats to the same speed text, in which case that
                // text goes in the footer and the speed column is hidden.
                string consistentSpeedUnit = GetConsistentSpeedForJourney(journey);
                if (consistentSpeedUnit != null)
                {
                    showCruisePower = false;
                    // The space is added only when a level note is already there, giving for
                    // example "Levels are … Speeds are …" as two sentences.
                    footerNotes += (footerNotes.Length != 0 ? " " : string.Empty) + "Speeds are " + consistentSpeedUnit + ".";
                }
            }

            // The order in which columns are added is their left-to-right order in every row. The
            // distance column is always added; the others depend on the options.
            List<PilotLogColumnBase> columns = new List<PilotLogColumnBase>();
            if (parameters.Columns.ShowMsa)
            {
                columns.Add(new PilotLogMsaColumn());
            }

            if (parameters.Columns.ShowAirspaceAbove)
            {
                columns.Add(new PilotLogAirspaceAboveColumn());
            }

            if (showCruiseLevels)
            {
                columns.Add(new PilotLogLevelColumn());
            }

            if (showCruisePower)
            {
                columns.Add(new PilotLogSpeedColumn());
            }

            if (parameters.Columns.ShowTrueTrack)
            {
                // The true track column receives the magnetic heading option as well.
                columns.Add(new PilotLogTrueTrackColumn(parameters.Columns.ShowMagHeading));
            }

            if (parameters.Columns.ShowMagTrack)
            {
                columns.Add(new PilotLogMagTrackColumn());
            }

            if (parameters.Columns.ShowWind)
            {
                columns.Add(new PilotLogWindColumn());
            }

            if (parameters.Columns.ShowMagHeading)
            {
                columns.Add(new PilotLogMagHeadingColumn());
            }

            if (parameters.Columns.ShowGroundSpeed)
            {
                columns.Add(new PilotLogGroundspeedColumn());
            }

            columns.Add(new PilotLogDistanceColumn(parameters.Columns.ShowCumulativeDistance));

            if (parameters.Columns.ShowTime)
            {
                columns.Add(new PilotLogTimeColumn(parameters.Columns.ShowCumulativeTime));
            }

            if (parameters.Columns.ShowFuelRemaining)
            {
                columns.Add(new PilotLogFuelRemainingColumn());
            }

            if (parameters.Columns.ShowMinimumFuel)
            {
                columns.Add(new PilotLogMinFuelColumn());
            }

            if (parameters.Columns.ShowEtaAta)
            {
                // With live navigation a single ETA/ATA column is used; without it, a preview ETA
                // column and an empty ATA column are added.
                if (parameters.NavigationServices != null)
                {
                    columns.Add(new PilotLogLiveEtaAtaColumn(parameters.NavigationServices));
                }
                else
                {
                    // Preview ETA
                    columns.Add(new PilotLogEtaColumn(parameters.Options.PopulateEta));

                    // Blank column
                    columns.Add(new PilotLogBlankColumn("ATA"));
                }
            }

            List<TableRow> rows = new List<TableRow>();

            // A single context is shared by all rows. Its running totals are changed in the loop
            // before each leg row is made, so a column sees totals that include the current leg.
            PilotLogWaypointsContext context = new PilotLogWaypointsContext(parameters, journey);

            rows.Add(CreateLegHeaderCells(columns, context));

            double untankeredFuel;
            // Fuel at takeoff is the planned total less the fuel used for taxiing.
            context.FuelRemaining = journey.WeightBalanceFuel.GetTotalPlannedFuel(out untankeredFuel) - journey.WeightBalanceFuel.FuelResults.TaxiFuel;

            // AllLegs is walked here, and any leg that equals the journey's alternate gets tinted
            // in CreateLegRow.
            foreach (RhumbLineLeg leg in journey.AllLegs)
            {
                LegModelBase model = leg.Journey.GetLegModel(leg);

                // Takeoff row.
                if (leg.Start == leg.Journey.Start)
                {
                    // Only a leg that begins at the journey's start gets this row, so it appears
                    // directly before that leg's row.
                    rows.Add(CreateTakeoffRow(columns, context, leg.Start));
                }

                // Next waypoint.
                TurningpointFunction function = TurningpointFunction.Enroute;
                // A finish is treated as a landing when no route continues from it, or when the
                // route that continues is the alternate. For example, the destination before an
                // alternate leg counts as a landing and so gets elevation details.
                if (leg.Finish.RouteStartingFrom == null || leg.Finish.RouteStartingFrom == journey.Alternate)
                {
                    function = TurningpointFunction.Landing;
                }

                // Extra time at the start of a leg counts toward the time at its finish. For
                // example, 10 minutes of extra time plus a 25-minute leg adds 35 minutes.
                context.CumulativeTime += leg.ExtraTimeAtStart + model.Time;
                context.CumulativeDistance += leg.Distance;
                context.FuelRemaining -= model.FuelBurn;

                rows.Add(CreateLegRow(columns, context, leg, function, parameters));

                if (!string.IsNullOrEmpty(leg.Finish.UserReminder))
                {
                    // The large span lets the reminder run across the remaining columns after the
                    // empty first cell.
                    TableCell cell = new TableCell(leg.Finish.UserReminder) { ColumnSpan = 99, Tag = "reminder" };
                    rows.Add(new TableRow(new[] { new TableCell(string.Empty), cell }));
                }
            }

            // Landing fuel is taken off only after the last leg, so the footer shows fuel after
            // landing while the leg rows do not.
            context.FuelRemaining -= journey.WeightBalanceFuel.FuelResults.LandingFuel;

            // Footers
            rows.Add(CreateLegFooterCells(columns, context, parameters, footerNotes));

            return new PilotLogWaypoints(rows.ToArray());
        }

        /// <summary>
        /// Returns true at the first leg whose effective level differs from the journey level.
        /// Returns false when every leg matches or there are no legs.
        /// </summary>
        private static bool JourneyHasDifferentCruiseLevels(Journey journey)
        {
            foreach (RhumbLineLeg leg in journey.AllLegs)
            {
                if (leg.EffectiveLevel != journey.Level)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the speed text shared by all legs, or null as soon as any leg differs. With no
        /// legs it also returns null, so the speed column is kept.
        /// </summary>
        private static string GetConsistentSpeedForJourney(Journey journey)
        {
            string units = null;
            foreach (RhumbLineLeg leg in journey.AllLegs)
            {
                string thisUnit = GetFormattedSpeedFromCruiseProfile(leg.EffectiveCruiseProfile, leg.EffectiveLevel);
                if (units == null)
                {
                    units = thisUnit;
                }
                else if (thisUnit != units)
                {
                    return null;
                }
            }

            return units;
        }

        /// <summary>
        /// Speed is read at the altitude that GetAltitude(0) gives for the level. Indicated
        /// profiles are labelled IAS; every other airspeed type is converted to true airspeed and
        /// labelled TAS.
        /// </summary>
        private static string GetFormattedSpeedFromCruiseProfile(CruiseProfile cruiseProfile, VerticalPosition level)
        {
            AirspeedType speedType = cruiseProfile.AirspeedType;
            int altitude = level.GetAltitude(0);

            switch (speedType)
            {
                case AirspeedType.Indicated:
                    return FormattingOptions.Default.FormatSpeed(cruiseProfile.GetIndicatedAirspeed(altitude)) + " IAS";

                default:
                    return FormattingOptions.Default.FormatSpeed(cruiseProfile.GetTrueAirspeed(altitude)) + " TAS";
            }
        }

        /// <summary>
        /// Visual reporting points use the chart renderer's label text, followed by the associated
        /// entity in brackets when there is one. Every other waypoint uses its friendly name and
        /// identifier.
        /// </summary>
        private static string GetWaypointText(Waypoint waypoint)
        {
            VisualReportingPoint reportingPoint = waypoint as VisualReportingPoint;
            if (reportingPoint != null)
            {
                string text, subText;
                GermanDfsChartRenderer.GetLabelTextFromReportingPoint(reportingPoint, out text, out subText);

                if (reportingPoint.AssociatedEntityRaw.Length != 0)
                {
                    text = text + " (" + reportingPoint.AssociatedEntityRaw + ")";
                }

                return text;
            }

            return waypoint.FriendlyNameAndIdentifier;
        }

        /// <summary>
        /// Builds a leg row. An empty first cell holds the place of the waypoint column and the
        /// columns fill the rest. The row is then tinted for the alternate, given its resolved
        /// waypoint and label, and, depending on options and navigation mode, given extra lines,
        /// live progress and a band colour.
        /// </summary>
        private static LegTableRow CreateLegRow(List<PilotLogColumnBase> columns, PilotLogWaypointsContext context, RhumbLineLeg leg, TurningpointFunction function, PilotLogWaypointParameters parameters)
        {
            List<TableCell> cells = new List<TableCell>();
            cells.Add(new TableCell(string.Empty));
            foreach (PilotLogColumnBase column in columns)
            {
                cells.Add(column.CreateLegCell(context, leg));
            }

            // Tint cells for alternate.
            if (leg == leg.Journey.Alternate)
            {
                foreach (TableCell cell in cells)
                {
                    // Cells already showing the warning colour keep it so warnings stay visible;
                    // the rest get a colour 20% of the way from white to orange.
                    if (cell.BackColor != SkyDemonColorTable.WarningCellBackColor)
                    {
                        cell.BackColor = ColorUtility.InterpolateColors(ColorUtility.White, ColorUtility.Orange, 0.2f);
                    }
                }
            }

            // Starting at 1 leaves the placeholder cell's alignment unchanged.
            for (int i = 1; i < cells.Count; i++)
            {
                cells[i].HorizontalAlignment = TextHAlign.Center;
            }

            LegTableRow row = new LegTableRow(leg, cells.ToArray());

            // Find a waypoint from the navlog database.
            row.Waypoint = parameters.DataManager.WaypointManager.ResolveOrFindCloseWaypoint(leg.Finish.Position);
            row.WaypointText = row.Waypoint != null ? GetWaypointText(row.Waypoint) : parameters.DataManager.WaypointManager.GetPositionName(leg.Finish);
            if (row.Waypoint != null)
            {
                SkyDemonLabelStyle style = PlogChartRenderer.GetEntityLabelStyle(row.Waypoint);
                // The renderer's style is used with its size multiplier set to 1.0; the fallback
                // style below uses 0.9.
                style.FontSizeMultiplier = 1.0f;
                row.WaypointStyle = style;
            }
            else
            {
                row.WaypointStyle = new SkyDemonLabelStyle(Color.Black, 0, 0.9f);
            }

            // Stay time, elevation and frequency lines are added only when no navigation services
            // are set.
            if (parameters.NavigationServices == null)
            {
                AddExtraInformationForTurningpoint(row.ExtraWaypointInformation, leg.Finish, row.Waypoint, function, parameters.DataManager);
            }

            // Coordinates are added only when a waypoint was resolved.
            if (parameters.Columns.ShowPosition && row.Waypoint != null)
            {
                row.ExtraWaypointInformation.Add(new TurningpointInformation(FormattingOptions.Default.FormatPosition(leg.Finish.Position)));
            }

            if (parameters.Columns.ShowRNav)
            {
                RadioAid rnavRadioAid;
                // Heading and distance use zero decimal places, and the line is added only when a
                // radio aid was found.
                string rnavValue = GetRNavString(parameters.DataManager.WaypointManager.RadioAidManager, leg.Finish.Position, 0, 0, out rnavRadioAid);
                if (rnavRadioAid != null)
                {
                    row.ExtraWaypointInformation.Add(new TurningpointInformation(rnavValue));
                }
            }

            // Applies only to the leg that is the course currently guarded. Progress is the
            // distance along track divided by the leg distance, for example 15 of 60 gives 0.25.
            // Zero over zero gives NaN, which is replaced by 0. Rows for other legs keep NaN from
            // the constructor.
            if (parameters.NavigationServices != null && parameters.NavigationServices.CourseGuard.Course == leg)
            {
                double navPos = parameters.NavigationServices.CourseGuard.CourseDetails.DistanceAlongTrack / leg.Distance;
                if (double.IsNaN(navPos))
                {
                    navPos = 0;
                }

                row.NavigationPercentage = navPos;
            }

            // Legs at even positions in Legs get a pale blue band. A leg not found in Legs gives
            // index -1, whose remainder is -1, so it is not banded.
            if (leg.Journey.Legs.IndexOf(leg) % 2 == 0)
            {
                row.BackColor = ColorUtility.FromArgb(245, 245, 255);
            }

            return row;
        }

        /// <summary>
        /// Formats the nearest RNAV radio aid as identifier, bearing and distance. The bearing is
        /// zero-padded to three digits: 45.3 with no decimals gives "045", and two decimals uses
        /// the format "000.00". The distance is converted to display units and formatted with the
        /// requested decimals. When the raw distance is exactly 0, only the identifier and a
        /// trailing space remain. With no aid found, the "none" text is returned and nearest is
        /// null.
        /// </summary>
        public static string GetRNavString(RadioAidManager radioAidManager, EarthPosition position, int headingDecimalPlaces, int distanceDecimalPlaces, out RadioAid nearest)
        {
            double heading, distance;
            radioAidManager.GetRNavRadioAid(position, out nearest, out heading, out distance);
            if (nearest != null)
            {
                double distanceToWaypointCaptain = FormattingOptions.Default.ConvertDistance(distance);
                string formatString = "000";
                if (headingDecimalPlaces > 0) formatString = formatString + "." + new string('0', headingDecimalPlaces);
                string distanceFormatString = distance == 0.0 ? string.Empty : heading.ToString(formatString) + "/" + distanceToWaypointCaptain.ToString("n" + distanceDecimalPlaces.ToString(CultureInfo.InvariantCulture));
                string rnavValue = nearest.Identifier + " " + distanceFormatString;
                return rnavValue;
            }
            else
            {
                return LanguageStrings.DataNone;
            }
        }


        /// <summary>
        /// Builds the takeoff row from each column's takeoff cell, then merges leading empty cells
        /// into the first cell. The row is labelled like a leg row, but its fallback style has size
        /// 1.0, it has no alternate tint or banding, and its extra lines use the takeoff function.
        /// </summary>
        private static WaypointTableRow CreateTakeoffRow(List<PilotLogColumnBase> columns, PilotLogWaypointsContext context, Turningpoint turningpoint)
        {
            List<TableCell> cells = new List<TableCell>();
            cells.Add(new TableCell(string.Empty));

            foreach (PilotLogColumnBase column in columns)
            {
                cells.Add(column.CreateTakeoffCell(context, turningpoint));
            }

            // Shorten the row.
            while (cells.Count > 3 && cells[1].Text.Length == 0)
            {
                cells[0].ColumnSpan++;
                cells.RemoveAt(1);
            }

            WaypointTableRow row = new WaypointTableRow(turningpoint, cells.ToArray());

            row.Waypoint = context.Parameters.DataManager.WaypointManager.ResolveOrFindCloseWaypoint(turningpoint.Position);
            row.WaypointText = row.Waypoint != null ? GetWaypointText(row.Waypoint) : context.Parameters.DataManager.WaypointManager.GetPositionName(turningpoint);
            row.WaypointStyle = row.Waypoint != null ? PlogChartRenderer.GetEntityLabelStyle(row.Waypoint) : new SkyDemonLabelStyle(Color.Black, 0, 1.0f);

            if (context.Parameters.NavigationServices == null)
            {
                AddExtraInformationForTurningpoint(row.ExtraWaypointInformation, turningpoint, row.Waypoint, TurningpointFunction.Takeoff, context.Parameters.DataManager);
            }

            return row;
        }

        /// <summary>
        /// The first calculation gives sunrise and the second, with its flag set to true, gives the
        /// MCT time. Each time is shown alone when it falls on the requested date, otherwise with
        /// its date. The MCT part is left out when that calculation returns DateTime.MinValue.
        /// </summary>
        private static string GetSunriseInformation(EarthPosition position, DateTime time)
        {
            SunCalculations sun = SunCalculations.ForDate(position.LatitudeInDegrees, position.LongitudeInDegrees, time, false);
            SunCalculations mct = SunCalculations.ForDate(position.LatitudeInDegrees, position.LongitudeInDegrees, time, true);

            string info = "SR ";
            if (sun.Sunrise.Date == time.Date)
            {
                info += FormattingOptions.Default.FormatTime(sun.Sunrise);
            }
            else
            {
                info += FormattingOptions.Default.FormatDateTime(sun.Sunrise);
            }

            if (mct.Sunrise != DateTime.MinValue)
            {
                info += ", MCT ";
                if (mct.Sunrise.Date == time.Date)
                {
                    info += FormattingOptions.Default.FormatTime(mct.Sunrise);
                }
                else
                {
                    info += FormattingOptions.Default.FormatDateTime(mct.Sunrise);
                }
            }

            return info;
        }

        /// <summary>
        /// Mirrors the sunrise text using sunset and ECT, with the same date display rules and the
        /// same omission of a DateTime.MinValue result.
        /// </summary>
        private static string GetSunsetInformation(EarthPosition position, DateTime time)
        {
            SunCalculations sun = SunCalculations.ForDate(position.LatitudeInDegrees, position.LongitudeInDegrees, time, false);
            SunCalculations ect = SunCalculations.ForDate(position.LatitudeInDegrees, position.LongitudeInDegrees, time, true);

            string info = "SS ";
            if (sun.Sunset.Date == time.Date)
            {
                info += FormattingOptions.Default.FormatTime(sun.Sunset);
            }
            else
            {
                info += FormattingOptions.Default.FormatDateTime(sun.Sunset);
            }

            if (ect.Sunset != DateTime.MinValue)
            {
                info += ", ECT ";
                if (ect.Sunset.Date == time.Date)
                {
                    info += FormattingOptions.Default.FormatTime(ect.Sunset);
                }
                else
                {
                    info += FormattingOptions.Default.FormatDateTime(ect.Sunset);
                }
            }

            return info;
        }

        /// <summary>
        /// Adds lines under a waypoint name: a stay time when the route leaving this point starts
        /// with extra time, and an elevation line for takeoff or landing points. A radio aid
        /// waypoint also gets its frequency.
        /// </summary>
        private static void AddExtraInformationForTurningpoint(List<TurningpointInformation> extraInformation, Turningpoint turningpoint, Waypoint waypoint, TurningpointFunction function, DataManager dataManager)
        {
            if (turningpoint.RouteStartingFrom != null && turningpoint.RouteStartingFrom.ExtraTimeAtStart != TimeSpan.Zero)
            {
                string stayForText = "Stay for " + FormattingOptions.Default.FormatTimeSpan(turningpoint.RouteStartingFrom.ExtraTimeAtStart);
                extraInformation.Add(new TurningpointInformation(stayForText));
            }

            // Elevation
            Aerodrome aerodrome = waypoint as Aerodrome;
            if (function == TurningpointFunction.Takeoff || function == TurningpointFunction.Landing)
            {
                // Terrain elevation is the default; a resolved aerodrome with a published
                // elevation overrides it. A NaN result leaves the line out.
                float elevation = dataManager.TerrainElevation.GetPreciseElevationFeet(turningpoint.Position);
                if (aerodrome != null && aerodrome.HasElevation)
                {
                    elevation = aerodrome.Elevation;
                }

                if (!float.IsNaN(elevation))
                {
                    // The value shown in brackets is 1013.25 hPa minus the pressure converted from
                    // the elevation, rounded to a whole number.
                    float pressure = 1013.25f - (float)Altimetry.ConvertAltitudeToPressure(elevation);
                    string altimetry = FormattingOptions.Default.FormatVerticalDistance(elevation) + " (" + pressure.ToString("n0") + " hPa)";
                    extraInformation.Add(new TurningpointInformation(altimetry));
                }
            }

            // Radio frequency
            RadioAid radioAid = waypoint as RadioAid;
            if (radioAid != null)
            {
                // VOR and NDB frequencies are printed with one decimal place, or two when needed.
                // Other aid types use the radio service formatting.
                string frequency = radioAid.Type == RadioAidType.Vor || radioAid.Type == RadioAidType.Ndb
                    ? radioAid.Frequency.ToString("000.0#")
                    : RadioService.FormatFrequency(radioAid.Frequency, false);

                extraInformation.Add(new TurningpointInformation(frequency));
            }
        }

        /// <summary>
        /// The first cell is small grey sunrise text for the start position, on the takeoff date or
        /// on today's UTC date when no takeoff time is set. Each column then supplies its header
        /// cell.
        /// </summary>
        private static TableRow CreateLegHeaderCells(List<PilotLogColumnBase> columns, PilotLogWaypointsContext context)
        {
            List<TableCell> cells = new List<TableCell>();
            cells.Add(new TableCell(GetSunriseInformation(context.Journey.Start.Position, (context.Journey.TakeoffTime != DateTime.MinValue
                ? context.Journey.TakeoffTime.Date
                : DateTime.UtcNow.Date))) { FontSizeMultiplier = 0.8f, ForeColor = Color.FromArgb(136, 136, 136) });

            foreach (PilotLogColumnBase column in columns)
            {
                cells.Add(column.CreateHeaderCell(context));
            }

            return new TableRow(cells.ToArray());
        }

        /// <summary>
        /// Builds the footer from sunset text and each column's footer cell. Cells with text are
        /// made bold and centred. Then cells after the first column cell are merged while empty,
        /// and the footer notes replace whatever text the first column cell held.
        /// </summary>
        private static TableRow CreateLegFooterCells(List<PilotLogColumnBase> columns, PilotLogWaypointsContext context, PilotLogWaypointParameters parameters, string footerNotes)
        {
            List<TableCell> cells = new List<TableCell>();
            cells.Add(new TableCell(GetSunsetInformation(context.Journey.FinishPosition, (context.Journey.TakeoffTime != DateTime.MinValue
                ? context.Journey.TakeoffTime.Date
                : DateTime.UtcNow.Date))) { FontSizeMultiplier = 0.8f, ForeColor = Color.FromArgb(136, 136, 136) });

            foreach (PilotLogColumnBase column in columns)
            {
                cells.Add(column.CreateFooterCell(context));
            }

            for (int i = 1; i < cells.Count; i++)
            {
                TableCell cell = cells[i];
                if (cell.Text.Length != 0)
                {
                    cell.Bold = true;
                    cell.HorizontalAlignment = TextHAlign.Center;
                }
            }

            // Shorten the row.
            while (cells.Count > 3 && cells[2].Text.Length == 0)
            {
                cells[1].ColumnSpan++;
                cells.RemoveAt(2);
            }

            cells[1].Text = footerNotes;
            cells[1].FontSizeMultiplier = 0.8f;

            return new TableRow(cells.ToArray());
        }

        /// <summary>
        /// The array built by FromJourney, in the row order it produced.
        /// </summary>
        public TableRow[] Rows
        {
            get
            {
                return rows;
            }
        }

        private TableRow[] rows = null;
    }

    /// <summary>
    /// A table row tied to a turning point. It carries the waypoint label text and style, and a
    /// list of extra lines that starts empty and is filled by the row builders.
    /// </summary>
    internal class WaypointTableRow : TableRow
    {
        public WaypointTableRow(Turningpoint turningpoint, TableCell[] cells)
            : base(cells)
        {
            this.Turningpoint = turningpoint;
            this.ExtraWaypointInformation = new List<TurningpointInformation>();
        }

        public Turningpoint Turningpoint { get; private set; }

        public Waypoint Waypoint { get; set; }

        public string WaypointText { get; set; }

        public SkyDemonLabelStyle WaypointStyle { get; set; }

        public List<TurningpointInformation> ExtraWaypointInformation { get; private set; }

    }

    /// <summary>
    /// A waypoint row for the finish of a leg. NavigationPercentage stays NaN unless the leg is the
    /// course currently being flown.
    /// </summary>
    internal class LegTableRow : WaypointTableRow
    {
        public LegTableRow(RhumbLineLeg leg, TableCell[] cells)
            : base(leg.Finish, cells)
        {
            this.Leg = leg;
            NavigationPercentage = Double.NaN;
        }

        public RhumbLineLeg Leg { get; private set; }

        public double NavigationPercentage { get; set; }
    }

    /// <summary>
    /// A single text line shown under a waypoint name.
    /// </summary>
    internal class TurningpointInformation
    {
        public TurningpointInformation(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    /// <summary>
    /// Options and services for building a log. DataManager is taken from the planning services
    /// once, at construction. NavigationServices can be set afterwards; while it is null, the log
    /// uses preview ETA and ATA columns and includes extra turning point lines.
    /// </summary>
    internal class PilotLogWaypointParameters
    {
        public PilotLogWaypointParameters(PlanningServices planningServices, PlogColumnOptions columns, PlogGenerationOptions options, PlanningWarningOptions planningWarningOptions)
        {
            PlanningServices = planningServices;
            DataManager = PlanningServices.DataManager;
            Columns = columns;
            Options = options;
            PlanningWarningOptions = planningWarningOptions;
        }

        public PlanningServices PlanningServices { get; private set; }

        public DataManager DataManager { get; private set; }

        public PlogColumnOptions Columns { get; private set; }

        public PlogGenerationOptions Options { get; private set; }

        public PlanningWarningOptions PlanningWarningOptions { get; private set; }

        public NavigationServices NavigationServices { get; set; }
    }
}
