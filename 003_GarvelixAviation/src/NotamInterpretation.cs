/*
 * Turns a Notam into short readable text: a timing phrase relative to the current UTC time, and a
 * subject built from the NOTAM's two code pairs through two lookup tables. GetNotamDescription
 * returns just the subject. GetNotamSubject relies on the two description lookups, which return
 * null for codes they don't list so the caller can fall back to generic wording. The same two
 * letters can mean different things in the two tables.
 */
using System;
using System.Diagnostics;

namespace Garvelix.Aviation
{
    public static class NotamInterpretation
    {
        /// <summary>
        /// The phrase has one of two shapes, chosen by whether the effective date has passed:
        /// started NOTAMs describe only their end, and future ones describe both start and end.
        /// </summary>
        public static string GetNotamWhen(Notam notam, bool includeItemD)
        {
            string retval = string.Empty;
            // Each comparison reads DateTime.UtcNow at the moment of the call, so the same NOTAM
            // yields different text as time passes.
            if (notam.EffectiveDate < DateTime.UtcNow)
            {
                // Expiry is checked before permanence, so HasExpired wins even when the until date
                // is DateTime.MaxValue.
                if (notam.HasExpired) retval = "Finished";
                else if (notam.UntilDate == DateTime.MaxValue) retval = "Permanent";
                else
                {
                    // An end three or more days away shows as a date only, and a closer end
                    // includes the time, so an end 2 days 23 hours away still shows its time.
                    if ((notam.UntilDate - DateTime.UtcNow).TotalDays >= 3) retval = "Until " + FormattingOptions.Default.FormatDate(notam.UntilDate, false);
                    else retval = "Until " + FormattingOptions.Default.FormatDateTime(notam.UntilDate, false);
                    // Only the started branch marks an estimated end with (EST).
                    if (notam.UntilEstimated) retval += " (EST)";
                }
            }
            else
            {
                // The start uses the same three-day rule as the end above.
                if ((notam.EffectiveDate - DateTime.UtcNow).TotalDays >= 3) retval = "Starts " + FormattingOptions.Default.FormatDate(notam.EffectiveDate, false);
                else retval = "Starts " + FormattingOptions.Default.FormatDateTime(notam.EffectiveDate, false);
                // Permanence here comes from HasUntilDate rather than a comparison with
                // DateTime.MaxValue, and an end on the same calendar date as the start shows only
                // its time.
                if (!notam.HasUntilDate) retval += "; Permanent";
                else if (notam.UntilDate.Date == notam.EffectiveDate.Date)
                {
                    retval = retval + "; Finishes " + FormattingOptions.Default.FormatTime(notam.UntilDate, false);
                }
                else
                {
                    retval = retval + "; Finishes " + FormattingOptions.Default.FormatDateTime(notam.UntilDate, false);
                }
            }
            // The decoded item D is appended after either branch, so it can follow Finished or
            // Permanent too.
            if (includeItemD && notam.ItemD.Length != 0) retval = retval + " (" + Notam.DecodeItemD(notam.ItemD) + ")";
            return retval;
        }

        /// <summary>
        /// Builds the code 1 description followed by the code 2 description, so Code1 MR with Code2
        /// LC gives 'Runway Closed'. For AE and AW scope NOTAMs with a single item A, the aerodrome
        /// identifier and a space come first.
        /// </summary>
        public static string GetNotamSubject(Notam notam)
        {
            if (notam == null) throw new ArgumentNullException("notam");

            // Parse the code to make something sensible out of it
            string subject = string.Empty;

            // Plain Aerodrome scope gets no identifier prefix; only the two combined aerodrome
            // scopes do.
            if (notam.Scope2 == NotamScope.AerodromeEnroute || notam.Scope2 == NotamScope.AerodromeWarning)
            {
                if (notam.SingleItemA != null)
                    subject = notam.SingleItemA.Identifier + " ";
            }

            // Code1 must be exactly two characters or the lookup throws; Code2 is only looked up,
            // and so only checked, when Code1 is known.
            string code1 = NotamInterpretation.GetCode1Description(notam.Code1, notam);
            if (code1 != null)
            {
                string code2 = NotamInterpretation.GetCode2Description(notam.Code2);
                // An unlisted Code2 falls back to Information, so MR with an unknown Code2 reads
                // 'Runway Information', while an unknown Code1 gives 'NOTAM' whatever Code2 is.
                if (code2 == null) code2 = "Information";
                subject = subject + code1 + " " + code2;
            }
            else
                subject += "NOTAM";

            return subject;
        }

        /// <summary>
        /// Returns exactly GetNotamSubject's text, so a NOTAM's display name and subject always
        /// match.
        /// </summary>
        public static string GetNotamDescription(Notam notam)
        {
            if (notam == null) throw new ArgumentNullException("notam");

            string retval = GetNotamSubject(notam);
            return retval;
        }

        /// <summary>
        /// Translates the second code pair to a short condition phrase. It throws on null or on any
        /// length other than two, and returns null for an unlisted code.
        /// </summary>
        public static string GetCode2Description(string code2)
        {
            if (code2 == null) throw new ArgumentNullException("code2");
            if (code2.Length != 2) throw new ArgumentException("code2");

            switch (code2)
            {
                // Entries run alphabetically within the A, C and L groups, and a repeated case
                // label fails to compile, so adding a code that is already listed fails at build
                // time.
                case "AC": return "Withdrawn (Maint)";
                case "AD": return "Available Day Ops";
                case "AF": return "Fltck Okay";
                case "AG": return "Opr Awaiting Fltck";
                case "AH": return "Hours of Service";
                case "AK": return "OK";
                case "AM": return "Mil Ops Only";
                case "AN": return "Available Night Ops";
                case "AO": return "Operational";
                case "AP": return "Available PPR";
                case "AR": return "Available O/R";
                case "AS": return "U/S";
                case "AU": return "Not Available";
                case "AW": return "Withdrawn";
                case "AX": return "Shutdown Cancelled";
                case "CA": return "Activated";
                case "CC": return "Completed";
                case "CD": return "Deactivated";
                case "CE": return "Erected";
                case "CF": return "Freq Change";
                case "CG": return "Downgraded";
                case "CH": return "Changed";
                case "CI": return "Ident Change";
                case "CL": return "Realigned";
                case "CM": return "Displaced";
                case "CO": return "Operating";
                case "CP": return "Opr Reduced Pwr";
                case "CR": return "Temp Replaced";
                case "CS": return "Installed";
                case "CT": return "On Test (Do Not Use)";
                case "LA": return "Opr Aux Pwr";
                case "LB": return "Reserved";
                case "LC": return "Closed";
                case "LD": return "Unsafe";
                case "LE": return "Opr Without Aux Pwr";
                case "LF": return "Interference From";
                case "LG": return "Opr Without Ident";
                case "LH": return "U/S Acft Heavier Than";
                case "LI": return "Closed IFR Ops";
                case "LK": return "Opr As Fixed Lgt";
                case "LL": return "Usable L/W";
                case "LN": return "Closed Night Ops";
                case "LP": return "Prohibited";
                case "LR": return "Acft Restricted Rwy Twy";
                case "LS": return "Subject to Interrupt";
                case "LT": return "Limited";
                case "LV": return "Closed VFR Ops";
                case "LW": return "Scheduled";
                case "LX": return "Operating (Caution)";
                // Unlisted two-letter codes return null rather than throwing, unlike codes of the
                // wrong length.
                default: return null;
            }
        }

        /// <summary>
        /// Only CA, CS and LP count as activating. Any other value, including null, falls to
        /// default and returns false, because this method makes none of the argument checks
        /// GetCode2Description makes.
        /// </summary>
        public static bool IsCode2Activated(string code2)
        {
            switch (code2)
            {
                case "CA": case "CS": case "LP": 
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Translates the first code pair to a subject name, with the same null and length checks
        /// as GetCode2Description. The notam argument may be null and is consulted only for WG and
        /// WP.
        /// </summary>
        public static string GetCode1Description(string code1, Notam notam)
        {
            if (code1 == null) throw new ArgumentNullException("code1");
            if (code1.Length != 2) throw new ArgumentException("code1");

            // Groups are ordered K, C, L, M, F, G, I, N, A, S, P, R, W, O rather than
            // alphabetically, so search the whole switch before adding a code. Several pairs also
            // appear in the Code2 table with another meaning: AC is CTR here but Withdrawn (Maint)
            // there.
            switch (code1)
            {
                case "KK": return "Checklist";
                case "CA": return "A/G Facility";
                case "CB": return "ADS-B";
                case "CC": return "ADS-C";
                case "CD": return "CPDLC";
                case "CE": return "RSR";
                case "CG": return "GGA";
                case "CL": return "SELCAL";
                case "CM": return "Surface Movement Radar";
                case "CP": return "PAR";
                case "CR": return "SRE";
                case "CS": return "SSR";
                case "CT": return "TAR";
                case "LA": return "Approach Light System";
                case "LB": return "Aerodrome Beacon";
                case "LC": return "Runway Centreline Lights";
                case "LD": return "LDI Lights";
                case "LE": return "Runway Edge Lights";
                case "LF": return "Sequenced Flashing Lights";
                case "LG": return "Pilot-Controlled Lighting";
                case "LH": return "High Intensity Rwy Lights";
                case "LI": return "Runway End ID Lights";
                case "LJ": return "Runway Alignment Lights";
                case "LK": return "ALS (CatII) Lights";
                case "LL": return "Low Intensity Rwy Lights";
                case "LM": return "Med Intensity Rwy Lights";
                case "LP": return "PAPI";
                case "LR": return "Landing Area Lights";
                case "LS": return "Stopway Lights";
                case "LT": return "Threshold Lights";
                case "LU": return "HAPI";
                case "LV": return "VASIS";
                case "LW": return "Heliport Lights";
                case "LX": return "Taxiway Centreline Lights";
                case "LY": return "Taxiway Edge Lights";
                case "LZ": return "Runway TDZ Lights";
                case "MA": return "Movement Area";
                case "MB": return "Bearing Strength";
                case "MC": return "Clearway";
                case "MD": return "Declared Distances";
                case "MG": return "Taxi Guidance System";
                case "MH": return "Runway Arresting Gear";
                case "MK": return "Parking Area";
                case "MM": return "Daylight Markings";
                case "MN": return "Apron";
                case "MO": return "Stopbar";
                case "MP": return "Aircraft Stands";
                case "MR": return "Runway";
                case "MS": return "Stopway";
                case "MT": return "Threshold";
                case "MU": return "Runway Turning Bay";
                case "MW": return "Strip";
                case "MX": return "Taxiway";
                case "MY": return "Rapid Exit Taxiway";
                case "FA": return "Aerodrome";
                case "FB": return "Friction Measurement Device";
                case "FC": return "Ceiling Measurement Eqpt";
                case "FD": return "Docking System";
                case "FE": return "Oxygen";
                case "FF": return "Fire and Rescue";
                case "FG": return "Ground Movement Control";
                case "FH": return "Hel Alighting Area";
                case "FI": return "Aircraft De-Icing";
                case "FJ": return "Oils";
                case "FL": return "Landing Direction Indicator";
                case "FM": return "Met Service";
                case "FO": return "Fog Dispersal System";
                case "FP": return "Heliport";
                case "FS": return "Snow Removal Equipment";
                case "FT": return "Transmissometer";
                case "FU": return "Fuel Availability";
                case "FW": return "Wind Direction Indicator";
                case "FZ": return "Customs";
                case "GA": return "GNSS Airfield Ops";
                case "GW": return "GNSS Area Ops";
                case "IC": return "ILS";
                case "ID": return "DME (ILS)";
                case "IG": return "Glide Path (ILS)";
                case "II": return "Inner Marker (ILS)";
                case "IL": return "Localizer (ILS)";
                case "IM": return "Middle Marker (ILS)";
                case "IN": return "Localizer";
                case "IO": return "Outer Marker (ILS)";
                case "IS": return "ILS (CatI)";
                case "IT": return "ILS (CatII)";
                case "IU": return "ILS (CatIII)";
                case "IW": return "MLS";
                case "IX": return "Outer Locator (ILS)";
                case "IY": return "Middle Locator (ILS)";
                case "NA": return "Radio Navigation Facilities";
                case "NB": return "NDB";
                case "NC": return "DECCA";
                case "ND": return "DME";
                case "NF": return "Fan Marker";
                case "NL": return "Locator";
                case "NM": return "VOR/DME";
                case "NN": return "TACAN";
                case "NO": return "OMEGA";
                case "NT": return "VORTAC";
                case "NV": return "VOR";
                case "NX": return "VDF";
                case "AA": return "Minimum Altitude";
                case "AC": return "CTR";
                case "AD": return "ADIZ";
                case "AE": return "CTA";
                case "AF": return "FIR";
                case "AH": return "UTA";
                case "AL": return "Minimum Level";
                case "AN": return "RNAV Route";
                case "AO": return "OCA";
                case "AP": return "Reporting Point";
                case "AR": return "ATS Route";
                case "AT": return "TMA";
                case "AU": return "UIR";
                case "AV": return "UDA";
                case "AX": return "Intersection";
                case "AZ": return "ATZ";
                case "SA": return "ATIS";
                case "SB": return "ATS Reporting Office";
                case "SC": return "ACC";
                case "SE": return "FIS";
                case "SF": return "AFIS";
                case "SL": return "Flow Control Centre";
                case "SO": return "OACC";
                case "SP": return "APP";
                case "SS": return "FSS";
                case "ST": return "TWR";
                case "SU": return "UACC";
                case "SV": return "VOLMET Broadcast";
                case "SY": return "Upper Advisory Service";
                case "PA": return "STAR";
                case "PB": return "VFR Arrival";
                case "PC": return "Contingency Procedures";
                case "PD": return "SID";
                case "PE": return "VFR Departure";
                case "PF": return "Flow Control Proc";
                case "PH": return "Holding Procedure";
                case "PI": return "Instrument Approach Procedure";
                case "PK": return "VFR Approach Procedure";
                case "PL": return "FPL Processing";
                case "PM": return "AD Operating Minima";
                case "PN": return "Noise Opr Restrictions";
                case "PO": return "Obstacle Clearance Alt";
                case "PP": return "Obstacle Clearance Height";
                case "PR": return "Radio Failure Proc";
                case "PT": return "Transition Altitude";
                case "PU": return "Missed Approach Procedure";
                case "PX": return "Minimum Holding Alt";
                case "PZ": return "ADIZ Procedure";
                case "RA": return "Airspace Reservation";
                case "RD": return "Danger Area";
                case "RM": return "Military Operating Area";
                case "RO": return "Overflying";
                case "RP": return "Prohibited Area";
                case "RR": return "Restricted Area";
                case "RT": return "RA(T)";
                case "WA": return "Air Display";
                case "WB": return "Aerobatics";
                case "WC": return "Captive Balloon/Kite";
                case "WD": return "Explosives Demolition";
                case "WE": return "Exercises";
                case "WF": return "Air Refueling";
                case "WG":
                    // A case-insensitive search of item E for 'paraglid' matches both paragliding
                    // and paraglider and replaces the glider wording; with a null notam the
                    // generic text is returned.
                    if (notam != null && notam.ItemE.IndexOf("paraglid", StringComparison.InvariantCultureIgnoreCase) != -1)
                        return "Paragliding";
                    return "Glider Flying";
                case "WH": return "Blasting";
                case "WJ": return "Banner/Target Towing";
                case "WL": return "Free Balloon";
                case "WM": return "Missile/Gun/Rocket Firing";
                case "WP":
                    // Uses the same item E check as WG, so a paragliding NOTAM filed under either
                    // code gets the same subject.
                    if (notam != null && notam.ItemE.IndexOf("paraglid", StringComparison.InvariantCultureIgnoreCase) != -1)
                        return "Paragliding";
                    return "Parachute Jumping";
                case "WR": return "Toxic Materials";
                case "WS": return "Gas";
                case "WT": return "Aircraft Mass Movement";
                case "WU": return "Unmanned Aircraft";
                case "WV": return "Formation Flight";
                case "WW": return "Volcanic Activity";
                case "WY": return "Aerial Survey";
                case "WZ": return "Model Flying";
                case "OA": return "AIS";
                case "OB": return "Obstacle";
                case "OE": return "Entry Requirements";
                case "OL": return "Obstacle Lighting";
                case "OR": return "RRC";
                // GetNotamSubject turns this null into the word NOTAM.
                default: return null;
            }
        }
    }
}
