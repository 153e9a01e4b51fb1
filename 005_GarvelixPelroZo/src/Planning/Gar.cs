/*
 * Decides what advance notice the UK rules coded here require for a flight between two positions:
 * hours of GAR notice, hours of police notice, or a prohibited result. It also decides whether the
 * Netherlands gendec check applies, and builds the JSON request sent to the Gar/GetUrl API.
 * IsGarRequiredForFlight sorts each end of the flight into one of the fixed polygons at the
 * bottom, then hands off to one of four direction-specific rule methods. Those methods read
 * per-aerodrome designation flags, which are parsed from DATA into two static dictionaries on the
 * first lookup. The Netherlands check instead scans the FIR airspaces held by the AirspaceManager.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using LightJson;
using System;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Planning
{
    /// <summary>
    /// All members are static, and the flag dictionaries are the only state built at run time, so
    /// every caller shares one parsed copy of DATA.
    /// </summary>
    internal static class Gar
    {
        /// <summary>
        /// Holds designation flags keyed by aerodrome ICAO entity, four per entry in the order
        /// customs, immigration, police, certificate of agreement, which are the indexes the
        /// Is...Designated helpers read. It stays null until EnsureData runs, and that null check
        /// is the only test EnsureData makes.
        /// </summary>
        private static Dictionary<IcaoEntity, bool[]> FlagsByIcao;
        /// <summary>
        /// Holds flags for strips without an ICAO entry, keyed by position. Besides the DATA
        /// entries, it gains an entry for each queried position that GetData(EarthPosition, int)
        /// matched to a nearby entry.
        /// </summary>
        private static Dictionary<EarthPosition, bool[]> FlagsByPosition;

        /// <summary>
        /// Builds a ServerQuery for the Gar/GetUrl API whose upload body is the journey, aircraft
        /// and pilot details as UTF-8 JSON; the caller runs the query. takeoffTime is written as
        /// given, and the other fields are read from journey and options.
        /// </summary>
        public static ServerQuery CreateGarJob(DataManager dataManager, Journey journey, Options options, DateTime takeoffTime)
        {
            // A journey with no legs is rejected with a message-less exception before anything
            // else is read.
            if (journey.Legs.Count == 0)
            {
                throw new InvalidOperationException();
            }

            var start = journey.Start.Position;
            var finish = journey.FinishPosition;
            // Stays an empty string unless a home airfield position is set, so the payload then
            // carries an empty Airfield value.
            var airfield = string.Empty;
            if (options.PlanningOptions.HomeAirfieldPosition != EarthPosition.Unknown)
            {
                airfield = GetAirfieldDescription(dataManager.WaypointManager, options.PlanningOptions.HomeAirfieldPosition);
            }
            // True when the start lies in mainLandPolygon, the same region IsGarRequiredForFlight
            // treats as Great Britain. This flag is the only direction signal in the payload.
            var outbound = GeometryUtilities.PointInPolygon(mainLandPolygon, start);
            var startDescription = GetAirfieldDescription(dataManager.WaypointManager, start);
            var finishDescription = GetAirfieldDescription(dataManager.WaypointManager, finish);

            // Falls back to the aircraft name when Type is an empty string.
            string aircraftType = journey.Trip.Aircraft.Type.Length != 0 ? journey.Trip.Aircraft.Type : journey.Trip.Aircraft.Name;

            // The content type passed here is replaced by application/json a few lines below,
            // which matches the JSON body.
            var job = new ServerQuery(InternetConnectivity.GetUrlForApi("Gar/GetUrl"), "text/plain");
            // JourneyLengthMinutes is TotalMinutes, so it can be fractional: a journey of 1 h 30
            // min 30 s sends 90.5. Positions go out as separate latitude and longitude numbers in
            // degrees, next to their text descriptions.
            var payload = new JsonObject()
                                .Add("AircraftRegistration", journey.Trip.Aircraft.Registration)
                                .Add("AircraftType", aircraftType)
                                .Add("Owner", options.FlightPlanGenerationOptions.PilotName)
                                .Add("Telephone", options.FlightPlanGenerationOptions.PilotTelephone)
                                .Add("Airfield", airfield)
                                .Add("Outbound", outbound)
                                .Add("TakeoffTime", takeoffTime)
                                .Add("JourneyLengthMinutes", journey.TotalTime.TotalMinutes)
                                .Add("StartDescription", startDescription)
                                .Add("FinishDescription", finishDescription)
                                .Add("StartLatitude", start.LatitudeInDegrees)
                                .Add("StartLongitude", start.LongitudeInDegrees)
                                .Add("FinishLatitude", finish.LatitudeInDegrees)
                                .Add("FinishLongitude", finish.LongitudeInDegrees)
                                .ToString(true);
            // The body is the UTF-8 encoding of the serialised JSON text.
            job.UploadBytes = System.Text.Encoding.UTF8.GetBytes(payload);
            job.ContentType = "application/json";

            return job;
        }

        /// <summary>
        /// Labels a position by its nearest aerodrome under the 0.5 search limit passed to
        /// FindNearest: the ICAO identifier, a space, then the name. Aerodromes without an ICAO
        /// entity get the ZZZZ prefix instead, and when no aerodrome is found the fixed label below
        /// is returned.
        /// </summary>
        private static string GetAirfieldDescription(WaypointManager waypointManager, EarthPosition position)
        {
            var aerodrome = waypointManager.AerodromeManager.FindNearest(position, 0.5);
            if (aerodrome != null)
            {
                var name = aerodrome.Name;
                if (aerodrome.IcaoEntity != null)
                {
                    name = aerodrome.IcaoEntity.Identifier + " " + name;
                }
                else
                {
                    name = "ZZZZ " + name;
                }

                return name;
            }
            else
            {
                return "ZZZZ Unnamed Strip";
            }
        }

        /// <summary>
        /// Returns true when one end is outside every FIR prefix tested by IsPositionInSchengen and
        /// the other end is inside the EHAA FIR; both directions are checked. A flight with both
        /// ends inside the listed FIRs, or both outside them, returns false.
        /// </summary>
        public static bool IsNetherlandsGendecRequiredForFlight(DataManager dataManager, EarthPosition start, EarthPosition finish)
        {
            // Takes the first FIR whose identifier is exactly EHAA. If the loaded airspace data
            // has no such FIR, the answer is false for every flight.
            AirspaceEntity eha = null;
            foreach (var airspace in dataManager.AirspaceManager)
            {
                if (airspace.Type == AirspaceType.Fir && airspace.Identifier == "EHAA")
                {
                    eha = airspace;
                    break;
                }
            }
            if (eha == null)
            {
                return false;
            }

            // Example: a start outside all the listed prefixes and a finish inside EHAA returns
            // true here, without evaluating the reverse test.
            if (!IsPositionInSchengen(dataManager, start) && eha.Geometry.ContainsPosition(finish))
            {
                return true;
            }
            if (!IsPositionInSchengen(dataManager, finish) && eha.Geometry.ContainsPosition(start))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests the position against FIRs whose identifiers start with one of 24 two-letter
        /// prefixes, stopping at the first match. Each prefix test scans the whole airspace list,
        /// so a position outside all of them costs 24 full scans.
        /// </summary>
        private static bool IsPositionInSchengen(DataManager dataManager, EarthPosition position)
        {
            // Any position within 1.0 of this fixed point, as GreatCircle.CalculateDistance
            // measures it, counts as outside even if a listed FIR contains it. This check runs
            // first, so it overrides every prefix below.
            if (GreatCircle.CalculateDistance(EarthPosition.Parse("N541100.00 E0075400.00"), position) <= 1.0)
            {
                return false;
            }

            return IsPositionInCountry(dataManager, position, "LO") ||
                    IsPositionInCountry(dataManager, position, "EB") ||
                    IsPositionInCountry(dataManager, position, "LK") ||
                    IsPositionInCountry(dataManager, position, "EK") ||
                    IsPositionInCountry(dataManager, position, "EE") ||
                    IsPositionInCountry(dataManager, position, "EF") ||
                    IsPositionInCountry(dataManager, position, "LF") ||
                    IsPositionInCountry(dataManager, position, "ED") ||
                    IsPositionInCountry(dataManager, position, "LG") ||
                    IsPositionInCountry(dataManager, position, "LH") ||
                    IsPositionInCountry(dataManager, position, "BI") ||
                    IsPositionInCountry(dataManager, position, "LI") ||
                    IsPositionInCountry(dataManager, position, "EV") ||
                    IsPositionInCountry(dataManager, position, "EY") ||
                    IsPositionInCountry(dataManager, position, "LM") ||
                    IsPositionInCountry(dataManager, position, "EH") ||
                    IsPositionInCountry(dataManager, position, "EN") ||
                    IsPositionInCountry(dataManager, position, "EP") ||
                    IsPositionInCountry(dataManager, position, "LP") ||
                    IsPositionInCountry(dataManager, position, "LZ") ||
                    IsPositionInCountry(dataManager, position, "LJ") ||
                    IsPositionInCountry(dataManager, position, "LE") ||
                    IsPositionInCountry(dataManager, position, "ES") ||
                    IsPositionInCountry(dataManager, position, "LS");
        }

        /// <summary>
        /// Uses a prefix match on FIR identifiers, so a code such as ED matches any FIR identifier
        /// beginning with ED. Only FIRs are considered; other airspace types are skipped even when
        /// their geometry contains the position.
        /// </summary>
        private static bool IsPositionInCountry(DataManager dataManager, EarthPosition position, string icaoCountryCode)
        {
            foreach (var airspace in dataManager.AirspaceManager)
            {
                if (airspace.Type == AirspaceType.Fir && airspace.Identifier.StartsWith(icaoCountryCode, StringComparison.InvariantCulture) && airspace.Geometry.ContainsPosition(position))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the rules for a flight leaving the mainLandPolygon region, chosen by which
        /// polygon contains finish. The polygons are tested in the order Ireland, then Northern
        /// Ireland or Isle of Man, then Channel Islands, then anything else. Notice fields a branch
        /// does not set stay as the UkGarRequirements constructor left them.
        /// </summary>
        public static UkGarRequirements IsGarRequiredForMainlandDeparture(Aerodrome departureAirfield, EarthPosition finish, DataManager dataManager)
        {
            UkGarRequirements requirements = new UkGarRequirements();

            // Ireland gets 2 hours of GAR notice, plus 12 hours of police notice unless the
            // departure aerodrome has the police flag. A null departure aerodrome counts as not
            // designated.
            if (GeometryUtilities.PointInPolygon(irelandPolygon, finish))
            {
                requirements.GarHoursNotice = 2;
                if (!IsPoliceDesignated(departureAirfield))
                {
                    requirements.PoliceHoursNotice = 12;
                }

                return requirements;
            }
            else if (GeometryUtilities.PointInPolygon(northernIrelandPolygon, finish) || GeometryUtilities.PointInPolygon(isleOfManPolygon, finish))
            {
                // Northern Ireland or Isle of Man sets no GAR hours; this branch only decides
                // police notice.
                if (!IsPoliceDesignated(departureAirfield))
                {
                    requirements.PoliceHoursNotice = 12;
                }

                // For a Northern Ireland finish, the nearest aerodrome to finish under the 1.0
                // limit must also be police-designated; either check failing gives the same 12
                // hours. An Isle of Man finish skips this second check.
                var arrivalAirfield = dataManager.WaypointManager.AerodromeManager.FindNearest(finish, 1.0);
                if (GeometryUtilities.PointInPolygon(northernIrelandPolygon, finish) && !IsPoliceDesignated(arrivalAirfield))
                {
                    requirements.PoliceHoursNotice = 12;
                }

                return requirements;
            }
            else if (GeometryUtilities.PointInPolygon(channelIslandsPolygon, finish))
            {
                // For the Channel Islands, the departure aerodrome needs the customs flag or the
                // certificate-of-agreement flag. Otherwise the result from CreateProhibited is
                // returned in place of any notice hours.
                if (!IsCustomsDesignated(departureAirfield) && !IsCertificateOfAgreement(departureAirfield))
                {
                    return UkGarRequirements.CreateProhibited();
                }

                requirements.GarHoursNotice = 2;

                if (!IsPoliceDesignated(departureAirfield))
                {
                    requirements.PoliceHoursNotice = 12;
                }

                return requirements;
            }

            // Every other finish, including one outside all these polygons, gets 2 hours of GAR
            // notice and no police notice.
            requirements.GarHoursNotice = 2;
            return requirements;
        }

        /// <summary>
        /// This mirrors the departure rules, keyed on where the flight comes from. For a Northern
        /// Ireland or Isle of Man origin, the police check is on both the arrival airfield and the
        /// nearest aerodrome to the start.
        /// </summary>
        public static UkGarRequirements IsGarRequiredForMainlandArrival(Aerodrome arrivalAirfield, EarthPosition start, DataManager dataManager)
        {
            // Each branch sets the same GAR and police hours as the matching branch of the
            // departure rules; only the Northern Ireland and Isle of Man police check differs.
            UkGarRequirements requirements = new UkGarRequirements();

            if (GeometryUtilities.PointInPolygon(irelandPolygon, start))
            {
                requirements.GarHoursNotice = 2;
                if (!IsPoliceDesignated(arrivalAirfield))
                {
                    requirements.PoliceHoursNotice = 12;
                }

                return requirements;
            }
            else if (GeometryUtilities.PointInPolygon(northernIrelandPolygon, start) || GeometryUtilities.PointInPolygon(isleOfManPolygon, start))
            {
                // The checks short-circuit, so FindNearest is not called when the arrival airfield
                // already fails. A null from FindNearest counts as not designated, so having no
                // aerodrome near the start also yields 12 hours.
                if (!IsPoliceDesignated(arrivalAirfield) || !IsPoliceDesignated(dataManager.WaypointManager.AerodromeManager.FindNearest(start, 1.0)))
                {
                    requirements.PoliceHoursNotice = 12;
                }

                return requirements;
            }
            else if (GeometryUtilities.PointInPolygon(channelIslandsPolygon, start))
            {
                if (!IsCustomsDesignated(arrivalAirfield) && !IsCertificateOfAgreement(arrivalAirfield))
                {
                    return UkGarRequirements.CreateProhibited();
                }

                requirements.GarHoursNotice = 2;

                if (!IsPoliceDesignated(arrivalAirfield))
                {
                    requirements.PoliceHoursNotice = 12;
                }

                return requirements;
            }

            requirements.GarHoursNotice = 2;
            return requirements;
        }

        /// <summary>
        /// Applies the rules for leaving Northern Ireland, tested in the order Ireland, mainland or
        /// Isle of Man, Channel Islands, the Iceland/Norway or Switzerland regions, then anything
        /// else. Unlike the mainland rules, Ireland and mainland finishes set no GAR hours. A
        /// finish outside all the polygons returns a fresh result with nothing set, rather than 2
        /// hours.
        /// </summary>
        public static UkGarRequirements IsGarRequiredForNorthernIrelandDeparture(Aerodrome departureAirfield, EarthPosition finish, DataManager dataManager)
        {
            if (GeometryUtilities.PointInPolygon(irelandPolygon, finish))
            {
                UkGarRequirements requirements = new UkGarRequirements();
                if (!IsPoliceDesignated(departureAirfield))
                {
                    requirements.PoliceHoursNotice = 12;
                }

                return requirements;
            }
            else if (GeometryUtilities.PointInPolygon(mainLandPolygon, finish) || GeometryUtilities.PointInPolygon(isleOfManPolygon, finish))
            {
                UkGarRequirements requirements = new UkGarRequirements();

                if (!IsPoliceDesignated(departureAirfield))
                {
                    requirements.PoliceHoursNotice = 12;
                }

                return requirements;
            }
            else if (GeometryUtilities.PointInPolygon(channelIslandsPolygon, finish))
            {
                UkGarRequirements requirements = new UkGarRequirements();

                // This is the same prohibition rule as the mainland departure: the departure
                // aerodrome needs the customs or the certificate-of-agreement flag.
                if (!IsCustomsDesignated(departureAirfield) && !IsCertificateOfAgreement(departureAirfield))
                {
                    return UkGarRequirements.CreateProhibited();
                }

                requirements.GarHoursNotice = 2;

                if (!IsPoliceDesignated(departureAirfield))
                {
                    requirements.PoliceHoursNotice = 12;
                }

                return requirements;
            }
            else if (GeometryUtilities.PointInPolygon(icelandNorwayPolygon, finish) || GeometryUtilities.PointInPolygon(switzerlandPolygon, finish))
            {
                // The Iceland/Norway and Switzerland regions get 2 hours of GAR notice and no
                // police notice, whatever the airfield.
                UkGarRequirements requirements = new UkGarRequirements();

                requirements.GarHoursNotice = 2;

                return requirements;
            }
            else
            {
                return new UkGarRequirements();
            }
        }

        /// <summary>
        /// Applies the rules for arriving in Northern Ireland, keyed on start. Ireland and Channel
        /// Islands starts get the same hours as in the mainland arrival rules. A mainland or Isle
        /// of Man start sets only police notice, checked on the arrival aerodrome alone, and any
        /// other start gets 2 hours of GAR notice.
        /// </summary>
        public static UkGarRequirements IsGarRequiredForNorthernIrelandArrival(Aerodrome arrivalAirfield, EarthPosition start, DataManager dataManager)
        {
            UkGarRequirements requirements = new UkGarRequirements();

            if (GeometryUtilities.PointInPolygon(irelandPolygon, start))
            {
                requirements.GarHoursNotice = 2;

                if (!IsPoliceDesignated(arrivalAirfield))
                {
                    requirements.PoliceHoursNotice = 12;
                }

                return requirements;
            }
            else if (GeometryUtilities.PointInPolygon(mainLandPolygon, start) || GeometryUtilities.PointInPolygon(isleOfManPolygon, start))
            {
                if (!IsPoliceDesignated(arrivalAirfield))
                {
                    requirements.PoliceHoursNotice = 12;
                }

                return requirements;
            }
            else if (GeometryUtilities.PointInPolygon(channelIslandsPolygon, start))
            {
                if (!IsCustomsDesignated(arrivalAirfield) && !IsCertificateOfAgreement(arrivalAirfield))
                {
                    return UkGarRequirements.CreateProhibited();
                }

                requirements.GarHoursNotice = 2;

                if (!IsPoliceDesignated(arrivalAirfield))
                {
                    requirements.PoliceHoursNotice = 12;
                }

                return requirements;
            }

            requirements.GarHoursNotice = 2;
            return requirements;
        }

        /// <summary>
        /// Picks a direction-specific rule set from which ends lie in mainLandPolygon or
        /// northernIrelandPolygon, resolving the airfield with FindNearest under a 1.0 limit, which
        /// may give null. Great Britain is tested first, so a flight between Great Britain and
        /// Northern Ireland always goes to a mainland method. Great Britain to Northern Ireland
        /// uses the mainland departure rules with a Northern Ireland finish, and the reverse uses
        /// the mainland arrival rules. The Northern Ireland methods are reached only when neither
        /// end is in mainLandPolygon.
        /// </summary>
        public static UkGarRequirements IsGarRequiredForFlight(DataManager dataManager, EarthPosition start, EarthPosition finish)
        {
            bool startInGreatBritain = GeometryUtilities.PointInPolygon(mainLandPolygon, start);
            bool finishInGreatBritain = GeometryUtilities.PointInPolygon(mainLandPolygon, finish);
            bool startInNorthernIreland = GeometryUtilities.PointInPolygon(northernIrelandPolygon, start);
            bool finishInNorthernIreland = GeometryUtilities.PointInPolygon(northernIrelandPolygon, finish);

            if (startInGreatBritain && !finishInGreatBritain)
            {
                return IsGarRequiredForMainlandDeparture(dataManager.WaypointManager.AerodromeManager.FindNearest(start, 1.0), finish, dataManager);
            }
            else if (!startInGreatBritain && finishInGreatBritain)
            {
                return IsGarRequiredForMainlandArrival(dataManager.WaypointManager.AerodromeManager.FindNearest(finish, 1.0), start, dataManager);
            }
            else if (startInNorthernIreland && !finishInNorthernIreland)
            {
                return IsGarRequiredForNorthernIrelandDeparture(dataManager.WaypointManager.AerodromeManager.FindNearest(start, 1.0), finish, dataManager);
            }
            else if (!startInNorthernIreland && finishInNorthernIreland)
            {
                return IsGarRequiredForNorthernIrelandArrival(dataManager.WaypointManager.AerodromeManager.FindNearest(finish, 1.0), start, dataManager);
            }

            // Reached when both ends are in the same region, or neither end is in either region;
            // the result then has nothing set.
            return new UkGarRequirements();
        }

        /// <summary>
        /// Reads flag index 0, and a null aerodrome gives false. An aerodrome with an ICAO entity
        /// is looked up by that entity alone, with no fallback to its position, so an ICAO
        /// aerodrome missing from DATA gives false even when a position entry lies nearby.
        /// </summary>
        private static bool IsCustomsDesignated(Aerodrome airfield)
        {
            if (airfield == null)
            {
                return false;
            }
            if (airfield.IcaoEntity != null)
            {
                return GetData(airfield.IcaoEntity, 0);
            }
            return GetData(airfield.Position, 0);
        }

        /// <summary>
        /// Reads flag index 1, with the same lookup order as IsCustomsDesignated.
        /// </summary>
        private static bool IsImmigrationDesignated(Aerodrome airfield)
        {
            if (airfield == null)
            {
                return false;
            }
            if (airfield.IcaoEntity != null)
            {
                return GetData(airfield.IcaoEntity, 1);
            }
            return GetData(airfield.Position, 1);
        }

        /// <summary>
        /// Reads flag index 2, with the same lookup order; every police-notice decision above rests
        /// on this flag.
        /// </summary>
        private static bool IsPoliceDesignated(Aerodrome airfield)
        {
            if (airfield == null)
            {
                return false;
            }
            if (airfield.IcaoEntity != null)
            {
                return GetData(airfield.IcaoEntity, 2);
            }
            return GetData(airfield.Position, 2);
        }

        /// <summary>
        /// Reads flag index 3, with the same lookup order; together with index 0 it decides the
        /// Channel Islands prohibition.
        /// </summary>
        private static bool IsCertificateOfAgreement(Aerodrome airfield)
        {
            if (airfield == null)
            {
                return false;
            }
            if (airfield.IcaoEntity != null)
            {
                return GetData(airfield.IcaoEntity, 3);
            }
            return GetData(airfield.Position, 3);
        }

        /// <summary>
        /// Fills both flag dictionaries from DATA on first use, and later calls return at once
        /// because FlagsByIcao is no longer null. The dictionaries are assigned before parsing
        /// starts, so an exception partway through leaves them partly filled, and later calls do
        /// not rebuild them.
        /// </summary>
        private static void EnsureData()
        {
            if (FlagsByIcao != null)
            {
                return;
            }

            FlagsByIcao = new Dictionary<IcaoEntity, bool[]>();
            FlagsByPosition = new Dictionary<EarthPosition, bool[]>();

            // Splitting on both CR and LF with RemoveEmptyEntries means CRLF line ends and blank
            // lines yield no empty entries.
            var lines = DATA.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var rawLine in lines)
            {
                string line = rawLine;
                // Everything from '#' onward is a label and is cut off before the length test, so
                // the trailing name on a position line never affects parsing.
                int commentPos = line.IndexOf('#');
                if (commentPos != -1)
                {
                    line = line.Substring(0, commentPos);
                }

                // A line of exactly 8 characters is four ICAO characters followed by four flags.
                // For example, EGKB1010 sets the customs and police flags for EGKB and clears the
                // immigration and certificate flags. A later line for the same ICAO overwrites the
                // earlier one.
                if (line.Length == 8)
                {
                    var icao = IcaoEntity.GetIcaoEntity(line.Substring(0, 4));
                    FlagsByIcao[icao] = ParseFlags(line.Substring(4));
                }

                // A position line holds the position text, a '|', then the flags. For example,
                // N520028 E0001327|0001 becomes a position key with only the
                // certificate-of-agreement flag set. ICAO lines contain no '|', so they never
                // reach this branch, and a line matching neither form is ignored.
                var separatorPos = line.IndexOf('|');
                if (separatorPos != -1)
                {
                    var position = EarthPosition.Parse(line.Substring(0, separatorPos));
                    FlagsByPosition[position] = ParseFlags(line.Substring(separatorPos + 1));
                }
            }
        }

        /// <summary>
        /// Reads exactly the first four characters, and only '1' counts as true, so any other
        /// character is false. Fewer than four characters throws IndexOutOfRangeException, and
        /// extra characters are ignored.
        /// </summary>
        private static bool[] ParseFlags(string flags)
        {
            return new bool[]
            {
                flags[0] == '1',
                flags[1] == '1',
                flags[2] == '1',
                flags[3] == '1',
            };
        }

        /// <summary>
        /// Tries an exact key match first, as defined by EarthPosition equality and hashing.
        /// Otherwise it scans the entries in dictionary order and uses the first one within 1.0 by
        /// GreatCircle.CalculateDistance; when several entries are that close, that order decides
        /// which one is used.
        /// </summary>
        private static bool GetData(EarthPosition position, int index)
        {
            EnsureData();
            if (FlagsByPosition.TryGetValue(position, out bool[] value))
            {
                return value[index];
            }

            foreach (var kvp in FlagsByPosition)
            {
                if (GreatCircle.CalculateDistance(kvp.Key, position) <= 1.0)
                {
                    // Caches the match under the queried position, so the next lookup for it
                    // succeeds in TryGetValue. The method returns straight after this write, so
                    // the enumeration the write affects is never resumed.
                    FlagsByPosition[position] = kvp.Value;
                    return kvp.Value[index];
                }
            }

            // Misses are not cached, so every repeat query for an unmatched position rescans all
            // entries.
            return false;
        }

        /// <summary>
        /// ICAO keys have no nearby fallback, so an unlisted entity is false for every flag. The
        /// &amp;&amp; stops value[index] from being read when the lookup fails.
        /// </summary>
        private static bool GetData(IcaoEntity icao, int index)
        {
            EnsureData();
            return FlagsByIcao.TryGetValue(icao, out bool[] value) && value[index];
        }

        #region DATA

        /// <summary>
        /// Each line is either an ICAO code with four flag digits, or a position, a '|', four flag
        /// digits and a '#' label. The digit order matches the helper indexes: customs,
        /// immigration, police, certificate of agreement.
        /// </summary>
        private const string DATA = @"EGPD1110
N514739 W0025938|0001#Abergavenny
N570430 W0025027|0001#Aboyne
EGSL0001
N520028 E0001327|0001#Audley End
EGNG0001
EGLW0001
EGBF0001
EGAC0011
EGAA1110
EGHJ0001
EGPL0001
N520004 W0022122|0001#Berrow
EGNY0001
N520819 W0015057|0001#Bidford
EGKB1010
EGBB1110
EGLK0001
EGNH1011
EGLA0001
EGKC0001
N501325 W0034801|0001#Bolt Head
EGHH1110
N512126 E0001531|0001#Brands Hatch
EGLP0001
EGGD1110
N524342 E0010041|0001#Bylaugh
EGCK0001
EGSC1010
EGFF1110
EGFC0001
EGNC0001
N502452 W0042340|0001#Liskeard
EGLJ0001
N531108 W0025403|0001#Chester Racecourse
N510813 W0012506|0001#Chilbolton Stonefield Park
EGSQ0001
EGHA0001
EGBE1010
EGTC0001
EGSO0001
EGPG0001
EGKL0001
N523005 W0003540|0001#Deenethorp
EGLD0001
EGPN0001
EGTU0001
EGNV1110
EGSU0001
EGSR0001
EGNX1110
N540640 W0002744|0001#Eddsfield
EGPH1110
EGST0001
EGTR0001
EGAB0001
EGTN0001
EGTE1010
EGTF0001
EGLF1000
N504414 W0031042|0001#Farway Common
EGCL0001
N515453 W0010542|0001#Field Farm
EGMA0001
EGNU0001
EGNE0001
EGPF1110
N563102 W0055451|0001#Glenforsa
N550251 W0040154|0001#Glenswinton
EGBJ0011
EGHR0001
N510003 W0002745|0001#Hadfold Farm
N510538 E0005318|0001#Hamilton Farm
N522757 E0011824|0001#Hardwick
EGFE0001
EGNR0001
N532032 W0023133|0001#Hawksview
EGKH0001
N512055 E0012047|0001#Manston Heliport
EGHS0001
N520145 W0011229|0001#Hinton in the Hedges
N515437 W0004346|0001#Holmbeck Farm
EGNJ1010
EGPE1000
EGBP0001
EGPA0001
N505208 E0000711|0001#Kittyhawk
N503856 W0015720|0001#Knoll House
EGHC0001
EGHL0001
EGNM1110
EGCM0001
EGHF0001
EGBG0001
EGMJ0001
N520754 E0000729|0001#Little Shelford
N525135 E0005429|0001#Little Snoring
N521435 W0002149|0001#Little Staughton
EGGP1111
EGLC1010
EGKK1110
EGLL1110
EGGW1110
EGSS1110
N522918 E0011300|0001#Long Stratton
EGMD1010
N511948 W0015530|0001#Lydeway Field
N521611 W0000409|0001#Main Hall Farm
EGCC1110
EGCB0001
EGNF0001
EGNT1110
EGSW0001
N513306 W0025345|0001#Newport City
EGHQ1000
EGSX0001
EGSH1110
EGBN0001
EGTW0001
EGSV0001
EGLS0001
EGTH0001
N524231 W0020541|0001#Otherton
EGTK0001
N510634 E0010314|0001#Pent Farm
EGTP0001
EGPT0001
N525222 W0002125|0001#Pointon
EGHP0001
EGPK1110
N522708 E0010751|0001#Tibenham Priory Farm
N505454 W0021107|0001#Ranston Farm
EGKR0001
N504954 W0013726|0001#Rhinefield
EGDP0001
EGTO0001
EGNS1100
N530555 W0023037|0001#Rookery Hall
EGHN0001
EGCF0001
EGCJ0001
EGBS0001
EGKA1000
EGCV0001
EGSP0001
EGNI0001
EGHI1110
EGMC1110
N523337 W0003700|0001#Spanhoe
EGSY0001
EGHE0001
EGSG0001
N515920 E0003928|0001#Stones Farm
EGPO0001
N514017 E0003754|0001#Stow Maries
EGCG0001
EGCS0001
EGPB1000
EGFH0001
EGBK0001
EGBM0001
EGHO0001
N510539 E0004427|0001#Tiffenden
EGBT0001
N512438 W0021324|0001#Wadswick
EGBW0001
EGCW0001
N510632 W0025455|0001#Westonzoyland
EGFA0001
N525650 E0010724|0001#Weybourne
EGLM0001
EGPC0001
EGNW0001
EGBO0001
EGTB0001
EGHG0001";

        #endregion DATA

        #region Polygons

        /// <summary>
        /// This region is treated as Great Britain by IsGarRequiredForFlight and by the outbound
        /// test in CreateGarJob. Several of its vertices also appear in the Isle of Man, Channel
        /// Islands, Ireland and Iceland/Norway polygons, so those regions meet it along common
        /// edges.
        /// </summary>
        public static EarthPosition[] mainLandPolygon = PolygonFromData(
            -10, 61,
            0, 61,
            0, 60,
            5, 57,
            5, 55,
            2, 51.5,
            2, 51.117,
            1.467, 51,
            1.467, 50.667,
            -0.25, 50,
            -2, 50,
            -2.999, 49.831,
            -3.739, 49.699,
            -4.972, 49.468,
            -6.319, 49.197,
            -8, 48.833,
            -8, 51,
            -5.5, 52.333,
            -5.5, 53.917,
            -4.002, 53.921,
            -4.002, 54.541,
            -4.992, 54.534,
            -5.5, 55,
            -6.011, 55.325,
            -7.001, 55.558,
            -7.001, 55.999,
            -10, 56.009,
            -10, 56.841,
            -10, 57.894,
            -10, 58.92,
            -10, 59.974);

        /// <summary>
        /// This is the Channel Islands region. Its edge from (-2.999, 49.831) to (-2, 50) is also
        /// an edge of mainLandPolygon, and its first vertex is repeated at the end.
        /// </summary>
        public static EarthPosition[] channelIslandsPolygon = PolygonFromData(
            -2, 50,
            -2, 49.5,
            -1.667, 49.033,
            -3, 49.033,
            -2.999, 49.831,
            -2, 50);

        /// <summary>
        /// This is the Isle of Man region, with four vertices that all appear in mainLandPolygon,
        /// whose boundary runs around this area.
        /// </summary>
        public static EarthPosition[] isleOfManPolygon = PolygonFromData(
            -4.992, 54.534,
            -4.002, 54.541,
            -4.002, 53.921,
            -5.5, 53.917);

        /// <summary>
        /// This is the Northern Ireland region, used to classify a flight in IsGarRequiredForFlight
        /// and to pick branches in the mainland rules.
        /// </summary>
        public static EarthPosition[] northernIrelandPolygon = PolygonFromData(
            -5.5, 53.917,
            -6.077, 54.01,
            -6.268, 54.103,
            -6.322, 54.09,
            -6.361, 54.071,
            -6.387, 54.058,
            -6.448, 54.062,
            -6.509, 54.052,
            -6.621, 54.038,
            -6.669, 54.072,
            -6.659, 54.124,
            -6.636, 54.168,
            -6.702, 54.2,
            -6.742, 54.182,
            -6.817, 54.225,
            -6.877, 54.284,
            -6.851, 54.297,
            -6.906, 54.351,
            -6.942, 54.386,
            -7.024, 54.419,
            -7.108, 54.369,
            -7.154, 54.336,
            -7.197, 54.311,
            -7.162, 54.274,
            -7.147, 54.225,
            -7.198, 54.216,
            -7.24, 54.207,
            -7.241, 54.169,
            -7.295, 54.119,
            -7.331, 54.119,
            -7.393, 54.123,
            -7.491, 54.123,
            -7.557, 54.127,
            -7.622, 54.151,
            -7.677, 54.182,
            -7.69, 54.202,
            -7.816, 54.201,
            -7.857, 54.222,
            -7.881, 54.292,
            -7.999, 54.358,
            -8.041, 54.361,
            -8.097, 54.406,
            -8.158, 54.445,
            -8.173, 54.469,
            -8.045, 54.488,
            -8.006, 54.545,
            -7.834, 54.533,
            -7.703, 54.608,
            -7.707, 54.633,
            -7.752, 54.619,
            -7.811, 54.644,
            -7.851, 54.635,
            -7.918, 54.676,
            -7.838, 54.735,
            -7.745, 54.703,
            -7.633, 54.75,
            -7.542, 54.744,
            -7.536, 54.801,
            -7.443, 54.876,
            -7.457, 54.931,
            -7.407, 54.943,
            -7.401, 54.972,
            -7.403, 55.004,
            -7.333, 55.05,
            -7.259, 55.065,
            -7.003, 55.178,
            -6.902, 55.216,
            -6.597, 55.346,
            -6.011, 55.325,
            -5.5, 55,
            -4.992, 54.534);

        /// <summary>
        /// This is the Ireland region. From (-6.011, 55.325) onward its vertices largely retrace
        /// the northernIrelandPolygon boundary in reverse, so the two meet along that line, and it
        /// closes on its first vertex.
        /// </summary>
        public static EarthPosition[] irelandPolygon = PolygonFromData(
            -5.5, 53.917,
            -5.5, 53.501,
            -5.5, 53.085,
            -5.5, 52.749,
            -5.5, 52.333,
            -8, 51,
            -9.052, 51,
            -10.374, 51,
            -11.305, 51,
            -12.356, 51,
            -13.287, 51,
            -14.339, 51,
            -15, 51,
            -15, 51.504,
            -15, 51.92,
            -15, 52.336,
            -15, 53.08,
            -15, 53.496,
            -15, 54,
            -14.207, 54.105,
            -13.513, 54.192,
            -12.815, 54.275,
            -12.115, 54.354,
            -11.413, 54.429,
            -10.708, 54.5,
            -10, 54.567,
            -9, 54.75,
            -8.683, 54.999,
            -8.25, 55.333,
            -7.333, 55.417,
            -7.001, 55.558,
            -6.011, 55.325,
            -6.597, 55.346,
            -7.259, 55.065,
            -7.333, 55.05,
            -7.403, 55.004,
            -7.401, 54.972,
            -7.407, 54.943,
            -7.457, 54.931,
            -7.443, 54.876,
            -7.536, 54.801,
            -7.542, 54.744,
            -7.633, 54.75,
            -7.745, 54.703,
            -7.838, 54.735,
            -7.918, 54.676,
            -7.851, 54.635,
            -7.811, 54.644,
            -7.752, 54.619,
            -7.707, 54.633,
            -7.703, 54.608,
            -7.834, 54.533,
            -8.006, 54.545,
            -8.045, 54.488,
            -8.173, 54.469,
            -8.158, 54.445,
            -8.097, 54.406,
            -8.041, 54.361,
            -7.999, 54.358,
            -7.881, 54.292,
            -7.857, 54.222,
            -7.816, 54.201,
            -7.69, 54.202,
            -7.677, 54.182,
            -7.622, 54.151,
            -7.566, 54.127,
            -7.393, 54.123,
            -7.295, 54.119,
            -7.241, 54.169,
            -7.24, 54.207,
            -7.147, 54.225,
            -7.162, 54.274,
            -7.197, 54.311,
            -7.154, 54.336,
            -7.108, 54.369,
            -7.024, 54.419,
            -6.942, 54.386,
            -6.851, 54.297,
            -6.877, 54.284,
            -6.817, 54.225,
            -6.742, 54.182,
            -6.702, 54.2,
            -6.636, 54.168,
            -6.659, 54.124,
            -6.669, 54.072,
            -6.621, 54.038,
            -6.448, 54.062,
            -6.387, 54.058,
            -6.322, 54.09,
            -6.268, 54.103,
            -6.077, 54.01,
            -5.5, 53.917);

        /// <summary>
        /// This region is used only by the Northern Ireland departure rules. Its opening vertices
        /// repeat the north-eastern vertices of mainLandPolygon, so it borders that region.
        /// </summary>
        public static EarthPosition[] icelandNorwayPolygon = PolygonFromData(
            5, 57,
            3.522, 57.962,
            1.965, 58.905,
            0.564, 59.696,
            0, 60,
            0, 61,
            -3.995, 61,
            -7.426, 61,
            -10, 61,
            -13.7, 61,
            -16.274, 61,
            -18.847, 61,
            -22.279, 61,
            -24.853, 61,
            -26.568, 61,
            -30, 61,
            -30.024, 62.999,
            -30.014, 64.996,
            -29.995, 66.997,
            -29.985, 68.998,
            -30.005, 70.999,
            -30.005, 73.002,
            -29.995, 75.003,
            -26.986, 75.003,
            -23.996, 75,
            -20.997, 75,
            -17.978, 74.998,
            -14.998, 75.005,
            -11.988, 74.998,
            -9.008, 75,
            -5.98, 75,
            -3.009, 74.998,
            0, 75.003,
            3, 75,
            6.001, 75.005,
            9.001, 75.005,
            11.965, 75.005,
            14.965, 75.005,
            18.003, 74.99,
            21.022, 74.999,
            23.966, 75.009,
            26.978, 74.997,
            30.009, 74.997,
            30.031, 72.997,
            29.987, 71.016,
            29.995, 70.016,
            29.995, 69.002,
            27.922, 70.016,
            27.053, 69.932,
            25.984, 69.6,
            25.672, 68.978,
            24.803, 68.526,
            23.064, 68.639,
            22.329, 68.712,
            21.527, 69.287,
            20.123, 68.468,
            17.85, 67.956,
            16.424, 67.061,
            15.399, 66.275,
            14.507, 65.307,
            14.084, 64.484,
            13.995, 64.039,
            12.68, 63.98,
            12.034, 63.278,
            12.19, 63.006,
            12.078, 62.65,
            12.279, 62.299,
            12.167, 61.735,
            12.613, 61.566,
            12.925, 61.353,
            12.635, 61.063,
            12.213, 61.022,
            12.615, 60.549,
            12.489, 60.319,
            12.477, 60.063,
            12.15, 59.862,
            11.911, 59.836,
            11.898, 59.697,
            11.722, 59.583,
            11.86, 59.25,
            11.785, 59.089,
            11.496, 58.875,
            11.332, 59.102,
            11.056, 58.966,
            10.639, 58.892,
            10.592, 58.761,
            10.5, 58.5,
            9.912, 58.221,
            8.952, 57.75,
            7.5, 57);

        /// <summary>
        /// This region is used only by the Northern Ireland departure rules, in the same branch as
        /// icelandNorwayPolygon.
        /// </summary>
        public static EarthPosition[] switzerlandPolygon = PolygonFromData(
            5.963, 46.134,
            5.967, 46.206,
            6.112, 46.257,
            6.169, 46.366,
            6.079, 46.411,
            6.095, 46.5,
            6.153, 46.542,
            6.12, 46.579,
            6.281, 46.695,
            6.446, 46.786,
            6.434, 46.817,
            6.442, 46.921,
            6.487, 46.964,
            6.636, 47.003,
            6.694, 47.068,
            6.851, 47.163,
            6.946, 47.259,
            7.049, 47.34,
            6.983, 47.368,
            6.876, 47.357,
            6.95, 47.427,
            6.987, 47.499,
            7.193, 47.491,
            7.235, 47.421,
            7.383, 47.446,
            7.514, 47.517,
            7.574, 47.577,
            7.663, 47.589,
            7.702, 47.546,
            7.79, 47.549,
            7.847, 47.582,
            7.916, 47.565,
            8.212, 47.617,
            8.4, 47.576,
            8.51, 47.646,
            8.408, 47.7,
            8.515, 47.776,
            8.608, 47.801,
            8.729, 47.749,
            8.885, 47.667,
            9.12, 47.668,
            9.558, 47.53,
            9.599, 47.462,
            9.647, 47.446,
            9.663, 47.367,
            9.536, 47.271,
            9.605, 47.063,
            9.871, 47.016,
            9.874, 46.937,
            10.11, 46.842,
            10.232, 46.87,
            10.247, 46.926,
            10.312, 46.925,
            10.38, 46.995,
            10.491, 46.934,
            10.418, 46.748,
            10.398, 46.644,
            10.484, 46.614,
            10.463, 46.536,
            10.252, 46.577,
            10.234, 46.634,
            10.057, 46.543,
            10.069, 46.429,
            10.143, 46.433,
            10.162, 46.398,
            10.106, 46.336,
            10.181, 46.263,
            10.049, 46.226,
            9.957, 46.383,
            9.74, 46.346,
            9.707, 46.296,
            9.553, 46.31,
            9.475, 46.375,
            9.465, 46.496,
            9.437, 46.506,
            9.414, 46.466,
            9.353, 46.508,
            9.281, 46.496,
            9.286, 46.319,
            9.191, 46.182,
            9.022, 46.007,
            9.025, 45.926,
            9.08, 45.906,
            9.024, 45.83,
            8.912, 45.85,
            8.935, 45.875,
            8.89, 45.964,
            8.793, 46.007,
            8.853, 46.065,
            8.81, 46.111,
            8.617, 46.131,
            8.454, 46.261,
            8.464, 46.434,
            8.443, 46.465,
            8.298, 46.424,
            8.269, 46.363,
            8.167, 46.302,
            8.084, 46.267,
            8.165, 46.188,
            8.118, 46.121,
            8.033, 46.097,
            8.028, 46.048,
            7.989, 46.001,
            7.905, 46.004,
            7.865, 45.938,
            7.708, 45.941,
            7.651, 45.985,
            7.545, 45.997,
            7.38, 45.908,
            7.29, 45.925,
            7.195, 45.871,
            7.1, 45.871,
            7.022, 45.981,
            6.938, 46.066,
            6.882, 46.045,
            6.901, 46.126,
            6.805, 46.145,
            6.82, 46.23,
            6.86, 46.28,
            6.772, 46.357,
            6.814, 46.422,
            6.676, 46.455,
            6.521, 46.458,
            6.338, 46.403,
            6.22, 46.318,
            6.31, 46.252,
            6.236, 46.209,
            6.129, 46.144,
            6.05, 46.149);

        #endregion Polygons

        /// <summary>
        /// Turns a flat list of numbers into vertices two at a time. i advances twice per vertex,
        /// and C# evaluates arguments left to right, so the first number of each pair becomes the
        /// first constructor argument. Six numbers give three vertices, and an odd trailing number
        /// is dropped by the integer division.
        /// </summary>
        private static EarthPosition[] PolygonFromData(params double[] data)
        {
            var result = new EarthPosition[data.Length / 2];
            int i = 0;
            for (int j = 0; j < result.Length; j++)
            {
                result[j] = new EarthPosition(data[i++], data[i++]);
            }

            return result;
        }
    }
}
