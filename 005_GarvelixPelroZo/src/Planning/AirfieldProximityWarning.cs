/*
 * Builds one yellow notice that names every airfield the route passes close to, rendered as HTML
 * with one link per airfield. The provision service fills the set and hands it over whole. The
 * base text stays empty, so the set carries all of the notice's content and also tells two of
 * these warnings apart.
 */
namespace Garvelix.PelroZo.Planning
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using Garvelix.Aviation;
    using Garvelix.PelroZo.Briefing;
    using Garvelix.PelroZo.Drawing;
    using Garvelix.PelroZo.Mapping;
    using Garvelix.PelroZo.Properties;

    internal class AirfieldProximityWarning : PlanningWarning
    {
        /// <summary>
        /// Holds the caller's set itself; the constructor stores the reference it was given.
        /// </summary>
        public HashSet<Aerodrome> Airfields;

        public AirfieldProximityWarning(HashSet<Aerodrome> airfields)
            : base(string.Empty, SkyDemonColorTable.YellowWarningColors)
        {
            this.Airfields = airfields;
        }

        public override void AddHtml(StringBuilder html, ApplicationEnvironment environment, string linkHref)
        {
            html.Append("<div class=\"panel warningpanel\"><div>");

            string arrivalsText = string.Empty;

            foreach (Aerodrome airfield in this.Airfields)
            {
                // The separator goes before every name except the first, giving for example "A, B,
                // C" where the culture's list separator is a comma.
                if (arrivalsText.Length != 0)
                {
                    arrivalsText += CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ";
                }

                // Coordinates use the invariant culture, so the decimal point stays a dot inside
                // the link whatever the user's locale; the airfield name is HTML-encoded.
                arrivalsText += "<a href=\"ios:highlightPosition(" + airfield.Position.LatitudeInDegrees.ToString(CultureInfo.InvariantCulture) + "," + airfield.Position.LongitudeInDegrees.ToString(CultureInfo.InvariantCulture) + ")\">" + HtmlOutput.HtmlEncode(airfield.Name) + "</a>";
            }

            html.Append(string.Format(LanguageStrings.NoticeAirfieldProximity, arrivalsText));
            html.Append("</div></div>");
        }

        public override bool IsTheSameAs(PlanningWarning warning)
        {
            if (!base.IsTheSameAs(warning))
            {
                return false;
            }

            AirfieldProximityWarning typedWarning = warning as AirfieldProximityWarning;

            if (typedWarning == null)
            {
                return false;
            }

            // Compares the set by reference, not by contents, so two warnings built from separate
            // but equal sets count as different.
            return this.Airfields == typedWarning.Airfields;
        }
    }
}
