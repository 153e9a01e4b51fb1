/*
 * Wraps a Notam as a map airspace. The geometry is either a circle built from the NOTAM's position
 * and radius, with vertical limits from its flight levels and items F and G, or geometry the
 * caller supplies. It adds NOTAM-specific culling through the NOTAM's manager filters and takes
 * its display name from NotamInterpretation. It also rewrites the information list to show limits,
 * radius, effective times, item D and item E.
 */
using System;
using System.Collections.Generic;

using Garvelix.Mapping;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
    /// <summary>
    /// NOTAMs without explicit GEO polygon data (item E) use an NotamDefaultAirspace
    /// to provide some overriden methods for custom smarts for default NOTAM objects
    /// </summary>
    public class NotamDefaultAirspace : AirspaceEntity
    {
        Notam notam;
        bool hasExplicitGeometry;

        /// <summary>
        /// The constructor is private, so instances come only from the two factories, and each
        /// factory sets hasExplicitGeometry after construction.
        /// </summary>
        NotamDefaultAirspace(Notam notam, string notes, AreaGeometry lateralGeometry, VerticalGeometry verticalGeometry)
            : base(
            AirspaceType.Notam, AirspaceClassification.Unknown, AirspaceActive.Unspecified, AirspaceApplicability.Unspecified,
            string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, notes, lateralGeometry, verticalGeometry)
        {
            this.notam = notam;
        }

        public static NotamDefaultAirspace CreateWithDefaultGeometry(Notam notam)
        {
            NotamDefaultAirspace airspace = new NotamDefaultAirspace(notam, string.Empty,
                Notam.CreateNotamLateralGeometry(notam.Position, notam.Radius),
                Notam.CreateNotamVerticalGeometry(notam.LowerFlightLevel, notam.UpperFlightLevel, notam.ItemF, notam.ItemG));
            airspace.hasExplicitGeometry = false;
            return airspace;
        }

        public static NotamDefaultAirspace CreateWithExplicitGeometry(Notam notam, AreaGeometry lateralGeometry, VerticalGeometry verticalGeometry, string notes)
        {
            NotamDefaultAirspace airspace = new NotamDefaultAirspace(notam, notes, lateralGeometry, verticalGeometry);
            airspace.hasExplicitGeometry = true;
            return airspace;
        }

        public bool HasExplicitGeometry { get { return hasExplicitGeometry; } }

        public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
        {
            // At higher zoom ranges remove any obstacles and obstacle lighting
            bool cull = base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);

            // Obstacle codes are culled above this scale even when the base would keep them, and
            // before the manager filters run.
            if ((notam.Code1 == "OB" || notam.Code1 == "OL") && scale > 750000)
                return true;

            NotamManager manager = notam.manager;
            // Manager filters can only cull what the base kept, and a NOTAM with no manager is
            // judged by the base alone. The size filter runs first, and the last-minute filter
            // runs only if the size filter passes.
            if (!cull && manager != null)
            {
                if (!manager.NotamPassesSizeMappingFilters(this.Notam)) cull = true;
                else if (!manager.NotamPassesLastMinuteMappingFilters(this.Notam)) cull = true;
            }

            return cull;
        }

        public override string GetNameForDisplay()
        {
            return NotamInterpretation.GetNotamDescription(notam);
        }

        protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
        {
            // This in effect copies and replaces the Vertical/Horizontal data, while still using
            // the base code for the identity info at the front of the Notes box.
            base.GetInformation(information, serviceProvider);

            // information[0] is read directly, so this relies on the base call having added at
            // least one entry. When that first entry holds the vertical limits, it is replaced in
            // place by a combined limits-and-radius line; otherwise a separate radius line is
            // appended.
            if (information[0].Key == "Vertical")
            {
                // Vertical limits are rebuilt from the NOTAM itself rather than from this
                // airspace's geometry, so an airspace with explicit geometry still shows the
                // NOTAM's own levels.
                VerticalGeometry verticalGeometry = Notam.CreateNotamVerticalGeometry(notam.LowerFlightLevel, notam.UpperFlightLevel, notam.ItemF, notam.ItemG);
                information[0] = new KeyValuePair<string, string>("Limits", FormatVerticalGeometry(verticalGeometry) + ", " + FormattingOptions.Default.FormatDistance((double)notam.Radius));
            }
            else
                information.Add(new KeyValuePair<string, string>("Radius", FormattingOptions.Default.FormatDistance((double)notam.Radius)));

            // A NOTAM that starts and ends on the same calendar date gets a single Effective line
            // with the end shown as a time only. Otherwise Effective and Until are separate lines,
            // and DateTime.MaxValue is shown as Permanent.
            if (notam.EffectiveDate.Date == notam.UntilDate.Date)
            {
                string effective = FormattingOptions.Default.FormatDateTime(notam.EffectiveDate) + " - " + FormattingOptions.Default.FormatTime(notam.UntilDate);
                if (notam.UntilEstimated) effective += " (EST)";
                information.Add(new KeyValuePair<string, string>("Effective", effective));
            }
            else
            {
                information.Add(new KeyValuePair<string, string>("Effective", FormattingOptions.Default.FormatDateTime(notam.EffectiveDate)));

                string until = notam.UntilDate == DateTime.MaxValue ? "Permanent" : FormattingOptions.Default.FormatDateTime(notam.UntilDate);
                if (notam.UntilEstimated) until += " (EST)";
                information.Add(new KeyValuePair<string, string>("Until", until));
            }
            if (notam.ItemD.Length != 0) information.Add(new KeyValuePair<string, string>("Times", notam.ItemD));

            string notes = Notam.FixNewlines(notam.ItemE);
            // Item E goes in at index 0 with an empty key, so the free text appears before every
            // entry added above.
            information.Insert(0, new KeyValuePair<string, string>(string.Empty, notes));
        }

        public Notam Notam { get { return notam; } }
    }
}
