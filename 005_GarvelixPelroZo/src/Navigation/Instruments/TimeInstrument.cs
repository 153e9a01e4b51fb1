/*
 * Shows one time figure for the flight, switched by clicking: either a clock time of arrival or a
 * time remaining, for the next target or for the end of the route. Target, position, speed,
 * final-approach and formatting changes all go to CalculateFields, which sets the heading and
 * reading text; arrival-details changes do so only in the end modes. A one-second timer also
 * drives CalculateFields. ProduceTimeSpanReading enables that timer only while the remaining time
 * is under ten minutes, when the reading shows seconds. During a final approach the threshold time
 * replaces whichever mode is selected.
 */
using System;
using System.Drawing;
using System.Globalization;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Navigation.Instruments
{
    internal class TimeInstrument : SimpleInstrumentBase
    {
        private const string EteNextText = "ETE NXT";
        private const string EtaNextText = "ETA NXT";
        private const string EteEndText = "ETE END";
        private const string EtaEndText = "ETA END";
        private const string EteThresholdText = "ETE THR";
        private const string AtdText = "ATD";

        private Trip trip;
        private CourseGuard courseGuard;
        private JourneyLogger journeyLogger;
        private NavigationData navigationData;
        private InstrumentOptions options;
        private ApproachServices extendedCentreline;
        private EtaEteDisplayMode displayMode;
        private IndependentTimer updateTimer;
        
        public TimeInstrument(Trip trip, CourseGuard courseGuard, JourneyLogger journeyLogger, NavigationData navigationData, ApproachServices extendedCentreline, InstrumentOptions options)
            : base(options, EtaNextText, "99:99")
        {
            this.trip = trip;
            this.courseGuard = courseGuard;
            this.journeyLogger = journeyLogger;
            this.navigationData = navigationData;
            this.extendedCentreline = extendedCentreline;
            this.options = options;

            courseGuard.TargetPositionChanged += OnDependentItemChanged;
            courseGuard.FutureWaypointArrivalDetailsChanged += OnFutureWaypointArrivalDetailsChanged;
            navigationData.GetPositionMonitor(0.1).ValueChanged += OnDependentItemChanged;
            navigationData.GetSpeedMonitor(2).ValueChanged += OnDependentItemChanged;
            extendedCentreline.FinalApproachChanged += OnDependentItemChanged;
            FormattingOptions.Default.OptionsChanged += OnDependentItemChanged;

            updateTimer = new IndependentTimer(TimeSpan.FromMilliseconds(1000));
            updateTimer.Tick += OnDependentItemChanged;

            CalculateFields();
        }

        /// <summary>
        /// Removes the same handlers, using the same monitor arguments as the constructor, and
        /// disposes the timer the constructor created.
        /// </summary>
        public override void Dispose()
        {
            courseGuard.TargetPositionChanged -= OnDependentItemChanged;
            courseGuard.FutureWaypointArrivalDetailsChanged -= OnFutureWaypointArrivalDetailsChanged;
            navigationData.GetPositionMonitor(0.1).ValueChanged -= OnDependentItemChanged;
            navigationData.GetSpeedMonitor(2).ValueChanged -= OnDependentItemChanged;
            extendedCentreline.FinalApproachChanged -= OnDependentItemChanged;
            FormattingOptions.Default.OptionsChanged -= OnDependentItemChanged;
            updateTimer.Dispose();
            
            base.Dispose();
        }

        /// <summary>
        /// Only the end modes read FutureWaypointArrivalDetails, so changes to it are ignored in
        /// the next modes.
        /// </summary>
        private void OnFutureWaypointArrivalDetailsChanged(object sender, EventArgs e)
        {
            if (DisplayMode == EtaEteDisplayMode.EtaEnd || DisplayMode == EtaEteDisplayMode.EteEnd)
                OnDependentItemChanged(sender, e);
        }

        /// <summary>
        /// Turns a remaining span into a clock time measured from the current UTC time. Spans of
        /// 240 minutes or more show blank. For example, 25 minutes at 14:10 UTC gives 14:35 in
        /// FormatTime's format.
        /// </summary>
        private void ProduceTimeReading(TimeSpan span)
        {
            if (span.TotalMinutes >= 240.0)
            {
                ReadingText = string.Empty;
            }
            else
            {
                DateTime eta = DateTime.UtcNow + span;
                ReadingText = FormattingOptions.Default.FormatTime(eta, false);
            }
        }

        /// <summary>
        /// Shows hours:minutes from ten minutes up, minutes:seconds below that, and blank at 13
        /// hours or more. For example, 1h35m20s gives 01:35 and 7m05s gives 7:05.
        /// </summary>
        private void ProduceTimeSpanReading(TimeSpan span)
        {
            if (span.TotalHours >= 13.0)
            {
                ReadingText = string.Empty;
            }
            else if (span.TotalMinutes >= 10.0)
            {
                ReadingText = ((int)span.TotalHours).ToString("00", CultureInfo.InvariantCulture) + ":" + span.Minutes.ToString("00", CultureInfo.InvariantCulture);
            }
            else
            {
                ReadingText = ((int)span.TotalMinutes).ToString("0", CultureInfo.InvariantCulture) + ":" + span.Seconds.ToString("00", CultureInfo.InvariantCulture);
            }

            // Per-second updates are needed only while seconds are shown, so the timer runs just
            // below ten minutes. The check avoids resetting the flag when it already matches.
            bool isEnabled = span.TotalMinutes < 10;
            if (updateTimer.IsEnabled != isEnabled)
                updateTimer.IsEnabled = isEnabled;
        }        

        private void OnRouteChanged(object sender, RouteChangeEventArgs e)
        {
            if (e.ChangeType == RouteChangeType.FlightLeg)
                CalculateFields();
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            CalculateFields();
        }

        private void CalculateFields()
        {
            // A reading needs a known position, a known target and a speed that is not NaN.
            // Otherwise the heading still follows the mode and the reading is blank.
            if (navigationData.Position != EarthPosition.Unknown && courseGuard.TargetPosition != EarthPosition.Unknown && !float.IsNaN(navigationData.Speed))
            {
                double speed = Math.Max(navigationData.Speed, 0.001); // otherwise, we get an overflow exception on land
                TimeSpan eteNext;
                TimeSpan eteEnd = TimeSpan.Zero;
                if (extendedCentreline.FinalApproachRunway != null)
                {
                    HeadingText = EteThresholdText;
                    // Distance is clamped to at least 0.01 and divided by speed to give hours. For
                    // example, a distance of 30 at speed 120 gives 0.25 hours, shown as 00:15.
                    eteNext = TimeSpan.FromHours(Math.Max(GreatCircle.CalculateDistance(navigationData.Position, extendedCentreline.FinalApproachRunway.ThresholdPosition), 0.01) / speed);
                    ProduceTimeSpanReading(eteNext);
                }
                else
                {
                    eteNext = TimeSpan.FromHours(Math.Max(GreatCircle.CalculateDistance(navigationData.Position, courseGuard.TargetPosition), 0.01) / speed);

                    if (DisplayMode == EtaEteDisplayMode.EtaEnd || DisplayMode == EtaEteDisplayMode.EteEnd)
                    {
                        // The end time is the Time of the last arrival entry. With no details it
                        // stays zero, so ETA END shows the current time and ETE END shows 0:00.
                        FutureWaypointArrivalDetails[] details = courseGuard.FutureWaypointArrivalDetails;
                        if (details != null)
                            eteEnd = details[details.Length - 1].Time;
                    }

                    HeadingText = GetHeadingText(DisplayMode);

                    switch (DisplayMode)
                    {
                        case EtaEteDisplayMode.EtaEnd: ProduceTimeReading(eteEnd); break;
                        case EtaEteDisplayMode.EtaNext: ProduceTimeReading(eteNext); break;
                        case EtaEteDisplayMode.EteEnd: ProduceTimeSpanReading(eteEnd); break;
                        case EtaEteDisplayMode.EteNext: ProduceTimeSpanReading(eteNext); break;
                        default: throw new NotSupportedException();
                    }
                }
            }
            else
            {
                HeadingText = GetHeadingText(DisplayMode);
                ReadingText = string.Empty;
            }
        }

        private string GetHeadingText(EtaEteDisplayMode displayMode)
        {
            switch (displayMode)
            {
                case EtaEteDisplayMode.EtaEnd: return EtaEndText;
                case EtaEteDisplayMode.EtaNext: return EtaNextText;
                case EtaEteDisplayMode.EteEnd: return EteEndText;
                case EtaEteDisplayMode.EteNext: return EteNextText;
                default: throw new NotSupportedException();
            }
        }

        public EtaEteDisplayMode DisplayMode
        {
            get { return displayMode; }
            set
            {
                if (value != displayMode)
                {
                    displayMode = value;
                    CalculateFields();
                }
            }
        }

        /// <summary>
        /// Each click moves the mode from ETA NXT to ETE NXT, ETA END, ETE END and back to ETA NXT.
        /// The DisplayMode setter recomputes the text at once.
        /// </summary>
        protected internal override void NotifyClick(Point point)
        {
            switch (DisplayMode)
            {
                case EtaEteDisplayMode.EtaNext:
                    DisplayMode = EtaEteDisplayMode.EteNext;
                    break;
                case EtaEteDisplayMode.EteNext:
                    DisplayMode = EtaEteDisplayMode.EtaEnd;
                    break;
                case EtaEteDisplayMode.EtaEnd:
                    DisplayMode = EtaEteDisplayMode.EteEnd;
                    break;
                case EtaEteDisplayMode.EteEnd:
                    DisplayMode = EtaEteDisplayMode.EtaNext;
                    break;
                default:
                    break;
            }
        }
    }
}
