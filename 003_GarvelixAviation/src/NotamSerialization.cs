/*
 * Converts the letter codes for a NOTAM's traffic, purpose and scope to and from their enums.
 * Parsing is exact and case-sensitive. An unrecognised string throws NotSupportedException while a
 * debugger is attached, and otherwise maps to the Unknown member. The Format methods reject
 * Unknown, so unrecognised values cannot be written back.
 */
using System;

namespace Garvelix.Aviation
{
    public static class NotamSerialization
    {
        public static NotamTraffic ParseTraffic(string traffic)
        {
            // I=IFR; V=VFR; IV=IFR and VFR; K=checklist message type.
            switch (traffic)
            {
                // IV is the only combined traffic code accepted; VI does not match.
                case "I": return NotamTraffic.Ifr;
                case "V": return NotamTraffic.Vfr;
                case "IV": return NotamTraffic.IfrVfr;
                case "K": return NotamTraffic.Checklist;
            }
            // Unexpected codes surface during debugging, while normal runs continue with Unknown;
            // null also reaches this point because no case matches it.
            if (System.Diagnostics.Debugger.IsAttached) throw new NotSupportedException();
            return NotamTraffic.Unknown;
        }

        public static string FormatTraffic(NotamTraffic traffic)
        {
            switch (traffic)
            {
                case NotamTraffic.Ifr: return "I";
                case NotamTraffic.Vfr: return "V";
                case NotamTraffic.IfrVfr: return "IV";
                case NotamTraffic.Checklist: return "K";
            }
            // Unknown, and any other unlisted member, throws here, so a failed parse must be dealt
            // with before formatting.
            throw new NotSupportedException();
        }

        public static NotamPurpose ParsePurpose(string purpose)
        {
            // N=NOTAM selected for immediate attention; B=previous NOTAM(s) cancelled;
            // O=operationally significant information for pre-flight briefing;
            // M=miscellaneous; K=checklist message type.
            switch (purpose)
            {
                // Only these exact combinations are accepted, NB, BO and NBO in that letter order,
                // so NO or ON parse as Unknown.
                case "N": return NotamPurpose.N;
                case "B": return NotamPurpose.B;
                case "O": return NotamPurpose.O;
                case "M": return NotamPurpose.M;
                case "K": return NotamPurpose.Checklist;
                case "BO": return NotamPurpose.BO;
                case "NB": return NotamPurpose.NB;
                case "NBO": return NotamPurpose.NBO;
            }
            if (System.Diagnostics.Debugger.IsAttached) throw new NotSupportedException();
            return NotamPurpose.Unknown;
        }

        /// <summary>
        /// Each accepted member formats back to the string it was parsed from, so Parse and Format
        /// round-trip for every recognised code.
        /// </summary>
        public static string FormatPurpose(NotamPurpose purpose)
        {
            switch (purpose)
            {
                case NotamPurpose.N: return "N";
                case NotamPurpose.B: return "B";
                case NotamPurpose.O: return "O";
                case NotamPurpose.M: return "M";
                case NotamPurpose.Checklist: return "K";
                case NotamPurpose.BO: return "BO";
                case NotamPurpose.NB: return "NB";
                case NotamPurpose.NBO: return "NBO";
            }
            throw new NotSupportedException();
        }

        public static NotamScope ParseScope(string scope)
        {
            // A=NOTAM concerning an aerodrome;
            // E=NOTAM concerning navigation facilities or interest en-route only;
            // W=NOTAM concerning any warning;
            // AE=NOTAM concerning both an aerodrome and enroute facilities or interests;
            // AW=NOTAM concerning both an aerodrome and a warning; and K=checklist message type.
            switch (scope)
            {
                case "A": return NotamScope.Aerodrome;
                case "E": return NotamScope.Enroute;
                case "W": return NotamScope.Warning;
                // AE and AW map to their own members, so a test for Aerodrome with == does not
                // match them; GetNotamSubject checks the combined members explicitly.
                case "AE": return NotamScope.AerodromeEnroute;
                case "AW": return NotamScope.AerodromeWarning;
                case "K": return NotamScope.Checklist;
            }
            if (System.Diagnostics.Debugger.IsAttached) throw new NotSupportedException();
            return NotamScope.Unknown;
        }

        public static string FormatScope(NotamScope scope)
        {
            switch (scope)
            {
                case NotamScope.Aerodrome: return "A";
                case NotamScope.Enroute: return "E";
                case NotamScope.Warning: return "W";
                case NotamScope.AerodromeEnroute: return "AE";
                case NotamScope.AerodromeWarning: return "AW";
                case NotamScope.Checklist: return "K";
            }
            throw new NotSupportedException();
        }
    }
}
