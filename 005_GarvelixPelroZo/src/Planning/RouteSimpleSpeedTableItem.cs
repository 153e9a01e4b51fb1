/*
 * Lets the user edit an aircraft's airspeed as a single number and applies it to the climb, cruise
 * and descent profiles together. The base field binds to the "Airspeed" value of the default
 * cruise profile. Values are converted to and from the chosen speed units and shown with no
 * decimals, so 105.6 displays as "106" followed by the unit.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using Color = System.Drawing.Color;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Planning
{
    internal class RouteSimpleSpeedTableItem : DoubleBoundTextField
    {
        private Aircraft aircraft;

        public RouteSimpleSpeedTableItem(Aircraft aircraft)
            : base(
                SettingsScreen.TrimColon(LanguageStrings.LabelSpeed),
                aircraft.GetDefaultCruiseProfile(),
                "Airspeed",
                "{0:n0} " + FormattingOptions.Default.GetSpeedUnits())
        {
            this.aircraft = aircraft;
            FormatFunction = FormattingOptions.Default.ConvertSpeed;
            ParseFunction = FormattingOptions.Default.ConvertSpeedBack;
            ClearsOnFocus = true;
        }

        protected override object CurrentValue
        {
            get
            {
                // The displayed value always comes from the first entry of the default cruise
                // profile.
                return aircraft.GetDefaultCruiseProfile().FirstEntry.Airspeed;
            }
            set
            {
                double airspeed = (double)value;
                // NaN leaves the aircraft unchanged. Any other value is written to all three
                // profiles inside one bulk change.
                if (!double.IsNaN(airspeed))
                {
                    aircraft.BeginBulkChanges();
                    aircraft.ClimbProfile.IndicatedAirspeed = airspeed;
                    aircraft.GetDefaultCruiseProfile().FirstEntry.Airspeed = airspeed;
                    aircraft.DescentProfile.IndicatedAirspeed = airspeed;
                    aircraft.EndBulkChanges();
                }
            }
        }
    }
}
