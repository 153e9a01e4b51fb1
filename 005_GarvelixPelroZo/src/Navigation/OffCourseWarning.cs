/*
 * Represents a dismissable warning tied to the CourseGuard that raised it, plus a version number
 * that can be changed later. It is presented with white planning colours, no detail text and no
 * further-information option. The header gives the absolute cross-track error, so being left or
 * right of course reads the same.
 */
using System;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// A warning raised when off course
	/// </summary>
	internal class OffCourseWarning : FlyingWarning
	{
        public OffCourseWarning(CourseGuard courseGuard, int version)
		{
            this.courseGuard = courseGuard;
            this.version = version;
		}
		
        public override void GetPresentationParameters(
            NavigationData navigationData,
            out SkyDemonWarningColors colors,
            out string headerText,
            out string detailText,
            out bool allowDismiss,
            out bool allowMoreInformation)
        {
            // The cross-track error is read from the CourseGuard each time parameters are
            // requested, so the header shows the current deviation rather than the one at
            // construction.
            headerText = string.Format(Properties.LanguageStrings.NoticeOffCourseBy, FormattingOptions.Default.FormatDistance(Math.Abs(CourseGuard.CourseDetails.CrossTrackError)));
            detailText = null;

            colors = SkyDemonColorTable.WhitePlanningWarningColors;
            allowDismiss = true;
            allowMoreInformation = false;
        }
	
		/// <summary>
        /// Gets the CourseGuard that raised this warning
		/// </summary>
        public CourseGuard CourseGuard
        {
            get { return courseGuard; }
        }

        /// <summary>
        /// Has a setter, so the holder can update the version after construction.
        /// </summary>
        internal int Version
        {
            get { return version; }
            set { version = value; }
        }

        private CourseGuard courseGuard;
        private int version;
    }
}
