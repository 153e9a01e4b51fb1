/*
 * Describes one traffic level of a guidance line: the traffic kinds it covers as combinable flags,
 * a vertical position and an optional qualifier. The static helpers turn a level into display text
 * and map an airframe symbol to its traffic flag. IsSuitableForAircraft then tests that flag
 * against the stored ones, and GetFriendlyApplicableTraffic lists the stored flags as words.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldTrafficGuidanceLevel
    {
        private AirfieldTrafficGuidanceTrafficType traffic;
        private VerticalPosition level;
        private string qualifier;

        public AirfieldTrafficGuidanceLevel(AirfieldTrafficGuidanceTrafficType traffic, VerticalPosition level, string qualifier)
        {
            this.traffic = traffic;
            this.level = level;
            this.qualifier = qualifier;
        }

        public static string FormatCircuitLevel(VerticalPosition level)
        {
            // An invalid level gets a fixed placeholder.
            if (level == VerticalPosition.Invalid)
                return "Level Unknown";

            // Altitudes and heights are rounded to whole numbers in the invariant culture and
            // tagged MSL or AAL; for example, an altitude of 1000.4 gives "1000 MSL". Any other
            // type uses the position's own plain text.
            if (level.Type == VerticalPositionType.Altitude)
                return level.Value.ToString("f0", System.Globalization.CultureInfo.InvariantCulture) + " MSL";
            else if (level.Type == VerticalPositionType.Height)
                return level.Value.ToString("f0", System.Globalization.CultureInfo.InvariantCulture) + " AAL";
            return level.ToPlainString();
        }

        public static AirfieldTrafficGuidanceTrafficType GetGuidanceTypeFromAirframeType(AircraftSymbolType airframeType)
        {
            // Any airframe kind not listed in the switch maps to Unspecified.
            AirfieldTrafficGuidanceTrafficType traffic = AirfieldTrafficGuidanceTrafficType.Unspecified;
            switch (airframeType)
            {
                case AircraftSymbolType.Aeroplane:
                    traffic = AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft;
                    break;
                case AircraftSymbolType.Glider:
                    traffic = AirfieldTrafficGuidanceTrafficType.Gliders;
                    break;
                case AircraftSymbolType.Helicopter:
                    traffic = AirfieldTrafficGuidanceTrafficType.Helicopters;
                    break;
                case AircraftSymbolType.Microlight:
                    traffic = AirfieldTrafficGuidanceTrafficType.Microlights;
                    break;
                case AircraftSymbolType.AutoGyro:
                    traffic = AirfieldTrafficGuidanceTrafficType.AutoGyros;
                    break;
            }
            return traffic;
        }

        public bool IsSuitableForAircraft(AircraftSymbolType aircraftType)
        {
            // An Unspecified level suits every aircraft. Otherwise every bit of the aircraft's
            // flag must be present, so a level covering gliders and helicopters suits a glider but
            // not an aeroplane.
            AirfieldTrafficGuidanceTrafficType guidanceType = GetGuidanceTypeFromAirframeType(aircraftType);
            return Traffic == AirfieldTrafficGuidanceTrafficType.Unspecified ||
                (Traffic & guidanceType) == guidanceType;
        }

        public string GetFriendlyApplicableTraffic(string separator)
        {
            // Unspecified is reported as one word rather than an empty list.
            if (Traffic == AirfieldTrafficGuidanceTrafficType.Unspecified)
                return "Unspecified";

            // Set flags are listed in a fixed order regardless of how they were combined; for
            // example, gliders plus fixed-wing with ", " gives "Gliders, Fixed-Wing".
            List<string> strings = new List<string>();
            if ((Traffic & AirfieldTrafficGuidanceTrafficType.AutoGyros) == AirfieldTrafficGuidanceTrafficType.AutoGyros)
                strings.Add("Auto Gyros");
            if ((Traffic & AirfieldTrafficGuidanceTrafficType.Helicopters) == AirfieldTrafficGuidanceTrafficType.Helicopters)
                strings.Add("Helicopters");
            if ((Traffic & AirfieldTrafficGuidanceTrafficType.Gliders) == AirfieldTrafficGuidanceTrafficType.Gliders)
                strings.Add("Gliders");
            if ((Traffic & AirfieldTrafficGuidanceTrafficType.Microlights) == AirfieldTrafficGuidanceTrafficType.Microlights)
                strings.Add("Microlights");
            if ((Traffic & AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft) == AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft)
                strings.Add("Fixed-Wing");
            return string.Join(separator, strings.ToArray());
        }

        public AirfieldTrafficGuidanceTrafficType Traffic
        {
            get { return this.traffic; }
        }

        public VerticalPosition Level
        {
            get { return this.level; }
        }

        public string Qualifier
        {
            get { return this.qualifier; }
        }
    }
}
