/*
 * Shows a labelled distance reading. When a final approach runway is set, it shows the distance to
 * that runway's threshold. Otherwise it shows the distance to the next target, or to the last
 * future waypoint when the mode is DistanceEnd. A click toggles between the next and end modes.
 * Changes to the target, position, final approach or formatting options rerun CalculateFields,
 * which sets HeadingText and ReadingText on the base.
 */
using Garvelix.Aviation;
using Garvelix.Mapping;
using System;

namespace Garvelix.PelroZo.Navigation.Instruments
{

    internal class DistanceInstrument	:	SimpleInstrumentBase
    {

        #region Constants

        private const string DistanceNextText = "DST NXT";
        private const string DistanceEndText = "DST END";
        private const string DistanceThresholdText = "DST THR";


        #endregion
        #region Fields


        private Trip trip;
        private CourseGuard courseGuard;
        private NavigationData navigationData;
        private ApproachServices extendedCentreline;
        private InstrumentOptions options;

        private DistanceInstrumentDisplayMode requestedDisplayMode;

        #endregion
        #region Construction

        public DistanceInstrument(Trip trip, CourseGuard courseGuard, NavigationData navigationData, ApproachServices extendedCentreline, InstrumentOptions options)
			:	base(options, DistanceEndText, "999")
        {

            this.trip = trip;
            this.courseGuard = courseGuard;
            this.navigationData = navigationData;
            this.extendedCentreline = extendedCentreline;
            this.options = options;


            courseGuard.TargetPositionChanged += new EventHandler(OnDependentItemChanged);
            courseGuard.FutureWaypointArrivalDetailsChanged += new EventHandler(OnFutureWaypointArrivalDetailsChanged);

            navigationData.GetPositionMonitor(0.1).ValueChanged += new EventHandler(OnDependentItemChanged);

			extendedCentreline.FinalApproachChanged += new EventHandler(OnDependentItemChanged);

            // FormattingOptions.Default is shared and outlives this instrument. The handler stays
            // registered, and keeps the instrument reachable, until Dispose removes it.
            FormattingOptions.Default.OptionsChanged += new EventHandler(OnDependentItemChanged);

			CalculateFields();

        }

        public override void Dispose()
        {

            courseGuard.TargetPositionChanged -= new EventHandler(OnDependentItemChanged);
            courseGuard.FutureWaypointArrivalDetailsChanged -= new EventHandler(OnFutureWaypointArrivalDetailsChanged);
            navigationData.GetPositionMonitor(0.1).ValueChanged -= new EventHandler(OnDependentItemChanged);
            extendedCentreline.FinalApproachChanged -= new EventHandler(OnDependentItemChanged);

            FormattingOptions.Default.OptionsChanged -= new EventHandler(OnDependentItemChanged);

            base.Dispose();

        }

        #endregion
        #region Event Handlers

        private void OnFutureWaypointArrivalDetailsChanged(object sender, EventArgs e)
        {
            // Arrival details only feed the DistanceEnd reading, so in other modes the event is
            // ignored.
            if (RequestedDisplayMode == DistanceInstrumentDisplayMode.DistanceEnd)
			{

				OnDependentItemChanged(sender, e);

			}
        }


        private void OnRouteChanged(object sender, RouteChangeEventArgs e)
        {

            if (e.ChangeType == RouteChangeType.Attributes)
			{

				OnDependentItemChanged(sender, e);

			}

        }



        private void OnDependentItemChanged(object sender, EventArgs e)
        {

            CalculateFields();

        }

        private void CalculateFields()
        {

            if (navigationData.Position != EarthPosition.Unknown && courseGuard.TargetPosition != EarthPosition.Unknown)
            {

                // A final approach runway takes priority over the requested mode. The heading
                // switches to the threshold label whatever mode is selected.
                if (extendedCentreline.FinalApproachRunway != null)
                {

                    HeadingText = DistanceThresholdText;

                    double calculatedDistance = GreatCircle.CalculateDistance(navigationData.Position, extendedCentreline.FinalApproachRunway.ThresholdPosition);
                    // The distance is floored at 0.01, so a position exactly on the threshold
                    // still formats as 0.01 rather than zero.
                    calculatedDistance = Math.Max(calculatedDistance, 0.01);
					ReadingText = FormattingOptions.Default.FormatDistance(calculatedDistance, false);

                    return;

                }


                double distanceToNext = GreatCircle.CalculateDistance(navigationData.Position, courseGuard.TargetPosition);
                distanceToNext = Math.Max(distanceToNext, 0.01);

                double distanceToEnd = distanceToNext;

                if (RequestedDisplayMode == DistanceInstrumentDisplayMode.DistanceEnd)
                {

                    FutureWaypointArrivalDetails[] waypointArrivalDetails = courseGuard.FutureWaypointArrivalDetails;
                    // When there are no arrival details, the end distance falls back to the
                    // distance to the next target.
                    if (waypointArrivalDetails != null)
                    {

                        distanceToEnd = waypointArrivalDetails[waypointArrivalDetails.Length - 1].Distance;

                    }

                }

                HeadingText = GetHeadingText(RequestedDisplayMode);
                // Any mode other than DistanceNext shows distanceToEnd. That value equals
                // distanceToNext unless the mode is DistanceEnd and arrival details exist.
                ReadingText = FormattingOptions.Default.FormatDistance(RequestedDisplayMode == DistanceInstrumentDisplayMode.DistanceNext ? distanceToNext : distanceToEnd, false);
				

			}

            else
            {

                // With no position or no target, the label stays but the reading is blank.
                HeadingText = GetHeadingText(RequestedDisplayMode);
                ReadingText = String.Empty;

            }

        }

        #endregion
        #region Utility

        private string GetHeadingText(DistanceInstrumentDisplayMode displayMode)
        {

            switch (displayMode)
            {

                case DistanceInstrumentDisplayMode.DistanceEnd:

                    return DistanceEndText;

                case DistanceInstrumentDisplayMode.DistanceNext:

                    return DistanceNextText;

				case DistanceInstrumentDisplayMode.DistanceThreshold:

					return DistanceThresholdText;

                default:

                    // A mode outside the three handled values throws here, and so it also throws
                    // from CalculateFields.
                    throw new NotSupportedException();

            }
        }

        #endregion
        #region Event Responses

        /// <summary>
        /// From DistanceNext a click moves to DistanceEnd. From any other mode, including
        /// DistanceThreshold, it moves to DistanceNext.
        /// </summary>
        protected internal override void NotifyClick(System.Drawing.Point point)
		{
			if (RequestedDisplayMode == DistanceInstrumentDisplayMode.DistanceNext)
			{

				RequestedDisplayMode = DistanceInstrumentDisplayMode.DistanceEnd;

			}
			else
			{

				RequestedDisplayMode = DistanceInstrumentDisplayMode.DistanceNext;

			}
		}

		#endregion

		public DistanceInstrumentDisplayMode RequestedDisplayMode
		{
			get { return requestedDisplayMode; }
			set
			
			{
				
				// Fields are recalculated only when the mode actually changes.
				if (value != requestedDisplayMode)
				{

					requestedDisplayMode = value;
					CalculateFields();
				
				}
			
			}
		}
    }
}
