/*
 * Turns proprietary NMEA sentences from two kinds of device into application data. FlarmDevice
 * parses traffic, alarm, error, registration, encoded-message and groundstation sentences as they
 * arrive and buffers the results in fields guarded by locking the aircraftSightings list, and
 * every access to that buffered state takes the same lock. DispatchOtherData later flushes the
 * buffer to OtherAircraftService and GroundstationMonitoring and publishes the pending collision
 * warning. Traffic positions are derived from the last GPS fix that passed through PushPosition,
 * and when an AirConnectKey is set a password handshake runs before normal parsing. FlyboxDevice
 * merges PFBX yaw and altitude into each fix and every second sends an autopilot sentence with a
 * checksum.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Garvelix.Mapping;
using Garvelix.PelroZo.Navigation;
using System.Net;
using System.Windows.Forms;
using Garvelix.Aviation;
using System.Globalization;
using Garvelix.PelroZo.IO.Devices.Transport;
using FlarmAircraftAddressType = Garvelix.PelroZo.IO.Devices.AircraftIdentificationType;

namespace Garvelix.PelroZo.IO.Devices
{
    class FlarmDevice : NmeaDevice, IGpsProviderWithCollisionWarning
    {
        public event EventHandler CollisionWarningChanged;

        IDeviceTransport transport;
        OtherAircraftService otherAircraft;
        GroundstationMonitoring groundstationMonitoring;
        AirConnectAuthenticationStatus authenticationStatus;
        /// <summary>
        /// Sightings parsed since the last DispatchOtherData; this list object is also the lock for
        /// every buffered field below.
        /// </summary>
        List<OtherAircraftSightingBase> aircraftSightings = new List<OtherAircraftSightingBase>();
        /// <summary>
        /// Groundstation positions from PAWGS since the last dispatch; the set drops exact
        /// duplicate positions within one interval.
        /// </summary>
        HashSet<EarthPosition> pendingGroundstationPositions = new HashSet<EarthPosition>();
        /// <summary>
        /// Registrations learnt from PFLAM AREG sentences, keyed by aircraft; PFLAA uses them as
        /// display names, and DispatchOtherData expires entries older than five minutes.
        /// </summary>
        Dictionary<OtherAircraftIdentifier, ExtraFlarmAircraftInformation> extraAircraftInformation = new Dictionary<OtherAircraftIdentifier, ExtraFlarmAircraftInformation>();
        /// <summary>
        /// Most recent ownship fix: PFLAA and PFLAU place traffic relative to it, and PXFLM takes
        /// its time and position from it.
        /// </summary>
        NativeGpsPosition lastPosition;
        /// <summary>
        /// Text of the last fatal PFLAE error, or null; GetNoLocationMessage shows it while
        /// connected.
        /// </summary>
        string flarmError;
        /// <summary>
        /// pendingCollisionWarning is written while parsing PFLAU and is copied into the public
        /// CollisionWarning only during DispatchOtherData, so listeners see changes at dispatch
        /// time.
        /// </summary>
        TrafficWarning collisionWarning, pendingCollisionWarning;

        /// <summary>
        /// When non-null at connection time, a password handshake is expected before NMEA data (see
        /// OnTransportStringReceived).
        /// </summary>
        public string AirConnectKey { get; set; }
        public bool SupportsFlarmDecoding { get; set; }

        public FlarmDevice(IDeviceTransport transport, OtherAircraftService otherAircraft, GroundstationMonitoring groundstationMonitoring)
            : base(transport)
        {
            this.transport = transport;
            this.otherAircraft = otherAircraft;
            this.groundstationMonitoring = groundstationMonitoring;
        }

        /// <summary>
        /// Records each fix before passing it on, so relative traffic reports are anchored to the
        /// latest ownship position.
        /// </summary>
        protected override void PushPosition(NativeGpsPosition position)
        {
            lastPosition = position;
            base.PushPosition(position);
        }

        protected virtual void OnCollisionWarningChanged(EventArgs e)
        {
            if(CollisionWarningChanged != null)
            {
                CollisionWarningChanged(this, e);
            }
        }

        public TrafficWarning CollisionWarning
        {
            get
            {
                return collisionWarning;
            }
            set
            {
                // The event is raised only when != reports a difference; assigning the same value
                // raises nothing.
                if(value != collisionWarning)
                {
                    collisionWarning = value;

                    OnCollisionWarningChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Runs the base dispatch, then under the buffer lock hands buffered groundstations and
        /// sightings to their services, publishes the pending warning and expires at most one stale
        /// registration entry.
        /// </summary>
        public override void DispatchOtherData()
        {
            base.DispatchOtherData();

            lock(aircraftSightings)
            {
                // Reported on every call, even with an empty set, then cleared so each call covers
                // only positions received since the previous one.
                groundstationMonitoring.ReportGroundstationsInLastSecond(pendingGroundstationPositions);
                pendingGroundstationPositions.Clear();

                if(aircraftSightings.Count > 0)
                {
                    // Sightings are reported between BeginChanges and EndChanges; the pair is
                    // skipped entirely when nothing was buffered.
                    otherAircraft.BeginChanges();
                    foreach(OtherAircraftSightingBase target in aircraftSightings)
                    {
                        // Each item is tested against both types; an item matching neither is
                        // discarded by the Clear below without being reported.
                        OtherAircraftSighting positionedTarget = target as OtherAircraftSighting;
                        BearinglessTarget bearinglessTarget = target as BearinglessTarget;

                        if(positionedTarget != null)
                        {
                            otherAircraft.ReportPositionedTargetSighting(positionedTarget);
                        }
                        if(bearinglessTarget != null)
                        {
                            otherAircraft.ReportBearinglessTargetSighting(bearinglessTarget);
                        }
                    }
                    aircraftSightings.Clear();
                    otherAircraft.EndChanges();
                }

                // Copied on every dispatch, so a PFLAU that reset the pending warning to null
                // clears the published value too; without a new PFLAU the previous pending value
                // stays.
                CollisionWarning = pendingCollisionWarning;

                foreach(KeyValuePair<OtherAircraftIdentifier, ExtraFlarmAircraftInformation> kv in extraAircraftInformation)
                {
                    // Entries updated more than five minutes ago are stale; e.g. a registration
                    // stamped 301 seconds ago gives 5.02 minutes and is removed.
                    if((DateTime.UtcNow - kv.Value.LastUpdated).TotalMinutes > 5)
                    {
                        extraAircraftInformation.Remove(kv.Key);
                        // Leaving the loop right after Remove avoids advancing the enumerator of a
                        // modified dictionary, which would throw; so at most one entry expires per
                        // call.
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// words[0] holds the sentence name; unrecognised names are ignored, and PXFLM is parsed
        /// only when SupportsFlarmDecoding is set.
        /// </summary>
        protected override void ProcessUnknownSentence(string[] words)
        {
            switch(words[0])
            {
                case "PFLAU":
                    ProcessPFLAU(words);
                    break;
                case "PFLAA":
                    ProcessPFLAA(words);
                    break;
                case "PFLAE":
                    ProcessPFLAE(words);
                    break;
                case "PFLAM":
                    ProcessPFLAM(words);
                    break;
                case "PXFLM":
                    if(SupportsFlarmDecoding)
                    {
                        ProcessPXFLM(words);
                    }
                    break;
                case "PAWGS":
                    ProcessPAWGS(words);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Decodes a PXFLM payload with FlarmDecode relative to the last fix and buffers it as a
        /// positioned sighting; a short sentence, wrong payload length, unusable fix, failed decode
        /// or unhandled identifier type drops it silently.
        /// </summary>
        void ProcessPXFLM(string[] words)
        {
            if(words.Length < 2)
            {
                return;
            }

            string encodedMessage = words[1];
            // The payload must be exactly 48 hex characters, which decode to 24 bytes.
            if(encodedMessage.Length != 48)
            {
                return;
            }

            byte[] rawMessage = DecodeHexEncodedBytes(encodedMessage);

            // Decoding needs ownship time and position, so a fix without valid latitude, longitude
            // and date-time drops the message.
            if(!lastPosition.LatitudeValid || !lastPosition.LongitudeValid || !lastPosition.DateTimeValid)
            {
                return;
            }

            // Seconds since the Unix epoch in UTC, truncated to uint.
            uint gpsTimeInSeconds = (uint)(lastPosition.DateTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            // Ownship latitude and longitude go in as degrees times 1E7 rounded to int, e.g. 51.5
            // becomes 515000000, with altitude 0; the decoded position comes back in the same
            // scaled form and is divided by 1E7 below.
            FlarmDecode.AircraftInformation information = FlarmDecode.Marshaller.unmarshall(rawMessage, gpsTimeInSeconds, new FlarmDecode.Wgs84Point((int)Math.Round(lastPosition.Latitude * 1E7), (int)Math.Round(lastPosition.Longitude * 1E7), 0));
            if(information == null)
            {
                return;
            }

            OtherAircraftIdentifier uniqueIdentifier;
            // Only ICAO, random FLARM and fixed FLARM radio identifiers produce a sighting; any
            // other type returns.
            switch(information.RadioIdentifier.Type)
            {
                case FlarmDecode.RadioIdentifier.RadioIdentifierType.ID_TYPE_ICAO:
                    uniqueIdentifier = new OtherAircraftIdentifier(OtherAircraftIdentifierType.AdsBIcao, information.RadioIdentifier.Identifier);
                    break;
                case FlarmDecode.RadioIdentifier.RadioIdentifierType.ID_TYPE_FLARM_RANDOM:
                    uniqueIdentifier = new OtherAircraftIdentifier(OtherAircraftIdentifierType.FlarmRandom, information.RadioIdentifier.Identifier);
                    break;
                case FlarmDecode.RadioIdentifier.RadioIdentifierType.ID_TYPE_FLARM:
                    uniqueIdentifier = new OtherAircraftIdentifier(OtherAircraftIdentifierType.FlarmSpecific, information.RadioIdentifier.Identifier);
                    break;
                default:
                    return;
            }

            AircraftSymbolType type = SkyEchoDevice.ConvertFlarmAircraftType(information.Type);
            EarthPosition position = new EarthPosition(information.PositionIn2Seconds.Longitude / 1E7, information.PositionIn2Seconds.Latitude / 1E7);

            // The decoded altitude is offered to altitude-correction handlers through the event
            // args; whatever AltitudeMetres holds afterwards is used and converted to feet at
            // 3.28084 per metre.
            CorrectAltitudeEventArgs correctionArgs = new CorrectAltitudeEventArgs(position.LongitudeInDegrees, position.LatitudeInDegrees, information.PositionIn2Seconds.Altitude);
            OnCorrectGpsAltitude(correctionArgs);

            float metresAltitude = correctionArgs.AltitudeMetres;
            float feetAltitude = metresAltitude * 3.28084f;
            // Multiplying by 0.0194384 converts cm/s to knots, which implies speed is in cm/s. For
            // example, 5144 gives 100 kt. Likewise 0.0328084 * 60 turns cm/s climb into feet per
            // minute.
            float knotsSpeed = (float)(information.Speed) * 0.0194384f;
            float feetPerMinute = information.ClimbRate * 0.0328084f * 60f;

            // ICAO targets are labelled '!' plus the formatted hex code; all others get the fixed
            // label 'Flarm'.
            string displayName = uniqueIdentifier.Type == OtherAircraftIdentifierType.AdsBIcao ? "!" + OtherAircraftIdentifier.FormatHexcode(uniqueIdentifier.Value) : "Flarm";

            OtherAircraftSighting sighting = new OtherAircraftSighting(
                uniqueIdentifier,
                type,
                feetAltitude, feetPerMinute, displayName,
                position, (float)information.Track,
                knotsSpeed);

            lock(aircraftSightings)
            {
                aircraftSightings.Add(sighting);
            }
        }

        /// <summary>
        /// Only unicast ('U' in field 1) AREG messages are used: field 2 is the address type, field
        /// 3 the hex identifier and field 5 the hex-encoded UTF-8 registration stored for that
        /// aircraft.
        /// </summary>
        void ProcessPFLAM(string[] words)
        {
            if(words.Length < 6)
            {
                return;
            }

            if(words[1] != "U")
            {
                return;
            }

            string messageType = words[4];
            if(messageType != "AREG")
            {
                return;
            }

            // An empty type field means None; a number outside the enum throws
            // NotSupportedException, and a non-numeric one makes int.Parse throw.
            FlarmAircraftAddressType addressType = FlarmAircraftAddressType.None;
            if(words[2].Length > 0)
            {
                addressType = (FlarmAircraftAddressType)int.Parse(words[2], CultureInfo.InvariantCulture);
            }
            if(!Enum.IsDefined(typeof(FlarmAircraftAddressType), addressType))
            {
                throw new NotSupportedException();
            }

            string identifier = words[3];
            OtherAircraftIdentifier uniqueIdentifier;
            // Any defined type other than Icao, None included, is keyed as a FLARM-specific
            // identifier.
            if(addressType == FlarmAircraftAddressType.Icao)
            {
                uniqueIdentifier = new OtherAircraftIdentifier(OtherAircraftIdentifierType.AdsBIcao, OtherAircraftIdentifier.ParseHexcode(identifier));
            }
            else
            {
                uniqueIdentifier = new OtherAircraftIdentifier(OtherAircraftIdentifierType.FlarmSpecific, OtherAircraftIdentifier.ParseHexcode(identifier));
            }

            if(messageType == "AREG")
            {
                ProcessAircraftRegistrationMessage(uniqueIdentifier, DecodeHexEncodedUtf8(words[5]));
            }
        }

        /// <summary>
        /// Converts pairs of hex digits to bytes, e.g. "4A01" gives { 74, 1 }; an odd length throws
        /// ArgumentException, and Convert.ToByte throws FormatException on a non-hex pair.
        /// </summary>
        public static byte[] DecodeHexEncodedBytes(string input)
        {
            if(input.Length % 2 != 0)
            {
                throw new ArgumentException();
            }

            byte[] result = new byte[input.Length / 2];
            for(int i = 0; i < result.Length; i++)
            {
                // Convert.ToByte with base 16 accepts the "0x" prefix, so each two-character slice
                // parses as one byte.
                result[i] = Convert.ToByte("0x" + input.Substring(i * 2, 2), 16);
            }
            return result;
        }

        /// <summary>
        /// Hex-decodes, then reads the bytes as UTF-8, the form in which PFLAM carries
        /// registrations.
        /// </summary>
        static string DecodeHexEncodedUtf8(string input)
        {
            byte[] bytes = DecodeHexEncodedBytes(input);
            return Encoding.UTF8.GetString(bytes);
        }

        void ProcessAircraftRegistrationMessage(OtherAircraftIdentifier uniqueIdentifier, string value)
        {
            // A registration of 'undefined', compared case-insensitively, is not stored, so any
            // earlier registration for that aircraft is kept.
            if(StringComparer.InvariantCultureIgnoreCase.Compare(value, "undefined") == 0)
            {
                return;
            }

            // Creates the entry if needed; SetRegistration stamps LastUpdated, which restarts its
            // five-minute expiry.
            lock(aircraftSightings)
            {
                GetExtraInformationForAircraft(uniqueIdentifier, true).SetRegistration(value);
            }
        }

        /// <summary>
        /// Returns the extra information for an aircraft, adding an empty entry when create is
        /// true; with create false a missing entry gives null. Callers hold the buffer lock because
        /// DispatchOtherData edits the same dictionary.
        /// </summary>
        ExtraFlarmAircraftInformation GetExtraInformationForAircraft(OtherAircraftIdentifier uniqueIdentifier, bool create)
        {
            if(!extraAircraftInformation.TryGetValue(uniqueIdentifier, out ExtraFlarmAircraftInformation result))
            {
                if(!create)
                {
                    return null;
                }

                result = new ExtraFlarmAircraftInformation();
                extraAircraftInformation[uniqueIdentifier] = result;
            }

            return result;
        }

        /// <summary>
        /// Field 2 is latitude and field 3 longitude; if either fails to parse the sentence is
        /// dropped. EarthPosition takes longitude first, hence the swapped order below.
        /// </summary>
        void ProcessPAWGS(string[] words)
        {
            if(words.Length < 4)
            {
                return;
            }

            if(!double.TryParse(words[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double latitude) ||
                !double.TryParse(words[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double longitude))
            {
                return;
            }

            lock(aircraftSightings)
            {
                pendingGroundstationPositions.Add(new EarthPosition(longitude, latitude));
            }
        }

        /// <summary>
        /// Tracks only fatal errors: level 3 stores the text from field 4, or 'FLARM Error' plus
        /// the number from field 3 when absent; any other level clears it, so a later non-fatal
        /// report removes a shown fatal error.
        /// </summary>
        private void ProcessPFLAE(string[] words)
        {
            if(words.Length < 4)
            {
                return;
            }

            int errorLevel = int.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture); // form PFLAE, <level>, <number>
            string errorNumber = words[3];

            if(errorLevel == 3) // Fatal
            {
                flarmError = words.Length >= 5 ? words[4] : "FLARM Error " + errorNumber;
            }
            else
            {
                // All other errors can be ignored
                flarmError = null;
            }
        }

        /// <summary>
        /// Turns one PFLAA traffic report into a buffered sighting placed relative to the last fix:
        /// with an east offset it becomes a positioned OtherAircraftSighting, without one a
        /// BearinglessTarget at the reported range.
        /// </summary>
        void ProcessPFLAA(string[] words)
        {
            if(words.Length < 12)
            {
                return;
            }

            // Targets are placed relative to ownship, so nothing is produced until the last fix
            // has a valid position and altitude (a fix's values are 0, not NaN, until then).
            if(!lastPosition.LatitudeValid || !lastPosition.LongitudeValid || !lastPosition.AltitudeValid)
            {
                return;
            }

            // decode
            AircraftThreatType threat = (AircraftThreatType)int.Parse(words[1], CultureInfo.InvariantCulture);
            // An empty east field becomes the int.MinValue sentinel, which later selects the
            // bearingless branch and, for '!' identifiers, clears the threat.
            int relativeNorth = int.Parse(words[2], CultureInfo.InvariantCulture);
            int relativeEast = (words[3].Length > 0) ? int.Parse(words[3], CultureInfo.InvariantCulture) : int.MinValue;
            // Without a vertical offset no altitude can be derived, so the report is dropped.
            if(words[4].Length == 0)
            {
                return;
            }
            int relativeVertical = int.Parse(words[4], CultureInfo.InvariantCulture);

            FlarmAircraftAddressType addressType = FlarmAircraftAddressType.None;
            if(words[5].Length > 0)
            {
                addressType = (FlarmAircraftAddressType)int.Parse(words[5], CultureInfo.InvariantCulture);
            }
            if(!Enum.IsDefined(typeof(FlarmAircraftAddressType), addressType))
            {
                throw new NotSupportedException();
            }

            string identifier = words[6];
            // An empty track becomes int.MinValue here and is sent as 0 degrees on the sighting.
            int trackDegrees = (words[7].Length > 0) ? int.Parse(words[7], CultureInfo.InvariantCulture) : int.MinValue;
            if(words[8].Length > 0)
            {
                float.Parse(words[8], CultureInfo.InvariantCulture);
            }
            // Speed in m/s times 1.9438444 gives knots, e.g. 10 m/s gives about 19.44 kt; an empty
            // field gives NaN.
            float knots = (words[9].Length > 0) ? float.Parse(words[9], CultureInfo.InvariantCulture) * 1.9438444f : float.NaN;
            // Climb in m/s times 60 times 3.28084 gives feet per minute, e.g. 1 m/s gives about
            // 196.85 ft/min; an empty field gives NaN.
            float feetPerMinute = (words[10].Length > 0) ? float.Parse(words[10], CultureInfo.InvariantCulture) * 60 * 3.28084f : float.NaN;
            // The aircraft type field is parsed as hexadecimal, so 'A' yields 10.
            FlarmAircraftType aircraftType = (FlarmAircraftType)Convert.ToInt32(words[11], 16);

            OtherAircraftIdentifier uniqueIdentifier;
            string displayName;
            // Reports with no address type all share the GenericBearingless identifier and start
            // with no name.
            if(addressType == FlarmAircraftAddressType.None)
            {
                uniqueIdentifier = OtherAircraftIdentifier.GenericBearingless;
                displayName = string.Empty;
            }
            else
            {
                string decodedIdentifier = identifier;
                // An identifier of the form "ABCDEF!NAME" carries its own display name. When such
                // a target has no bearing, its threat is cleared to Unspecified.
                if(decodedIdentifier.IndexOf('!') != -1)
                {
                    displayName = decodedIdentifier.Substring(decodedIdentifier.IndexOf('!') + 1);
                    decodedIdentifier = decodedIdentifier.Substring(0, decodedIdentifier.IndexOf('!'));

                    if(relativeEast == int.MinValue)
                    {
                        threat = AircraftThreatType.Unspecified;
                    }
                }
                else
                {
                    displayName = string.Empty;
                }

                // After any name is split off, the address must be exactly six characters or the
                // report is dropped.
                if(decodedIdentifier.Length != 6)
                {
                    return;
                }

                if(addressType == FlarmAircraftAddressType.Icao)
                {
                    uniqueIdentifier = new OtherAircraftIdentifier(OtherAircraftIdentifierType.AdsBIcao, OtherAircraftIdentifier.ParseHexcode(decodedIdentifier));
                }
                else
                {
                    uniqueIdentifier = new OtherAircraftIdentifier(OtherAircraftIdentifierType.FlarmSpecific, OtherAircraftIdentifier.ParseHexcode(decodedIdentifier));
                }
            }

            // Without a name from the identifier, the registration learnt from PFLAM, if any, is
            // used.
            if(displayName.Length == 0)
            {
                lock(aircraftSightings)
                {
                    ExtraFlarmAircraftInformation extra = GetExtraInformationForAircraft(uniqueIdentifier, false);
                    if(extra != null && !string.IsNullOrEmpty(extra.Registration))
                    {
                        displayName = extra.Registration;
                    }
                }
            }

            // Types without a case below keep Unknown.
            AircraftSymbolType type = AircraftSymbolType.Unknown;
            switch(aircraftType)
            {
                case FlarmAircraftType.Glider:
                    type = AircraftSymbolType.Glider;
                    break;
                case FlarmAircraftType.Helicopter:
                    type = AircraftSymbolType.Helicopter;
                    break;
                case FlarmAircraftType.HangGlider:
                case FlarmAircraftType.ParaGlider:
                case FlarmAircraftType.PilotAwareMicrolight:
                    type = AircraftSymbolType.GenericFixedWingProp;
                    break;
                case FlarmAircraftType.Jet:
                    type = AircraftSymbolType.GenericJet;
                    break;
                case FlarmAircraftType.PilotAwareFastJet:
                    type = AircraftSymbolType.GenericHighPerformance;
                    break;
                case FlarmAircraftType.Uav:
                    type = AircraftSymbolType.Glider;
                    break;
                case FlarmAircraftType.Static:
                    type = AircraftSymbolType.LightningStrike;
                    break;
            }

            // Relative vertical is in metres; absolute altitude is ownship altitude in feet plus
            // this offset, e.g. 300 m ownship (984.25 ft) and +100 m (328.08 ft) gives 1312.33 ft.
            float feetAboveOwnshipVertically = relativeVertical * 3.28084f;
            OtherAircraftSightingBase target;
            if(relativeEast == int.MinValue)
            {
                // With no east offset the north field is taken as the range in metres, converted
                // at 1852 m per nautical mile.
                float nmDistance = relativeNorth / 1852.0f;

                target = new BearinglessTarget(uniqueIdentifier, type, lastPosition.AltitudeMetres * 3.28084f + feetAboveOwnshipVertically, feetPerMinute, displayName, nmDistance, threat);
            }
            else
            {
                // Bearing clockwise from north is Atan2(east, north) in degrees; e.g. north 1000
                // and east 1000 give 45 degrees and a range of 1414.2 m, or 0.764 nm, from which
                // the great-circle position is projected.
                float relativeBearing = (float)Math.Atan2(relativeEast, relativeNorth) * 57.29578f;
                float nmDistance = (float)(Math.Sqrt((Math.Pow(relativeNorth, 2) + Math.Pow(relativeEast, 2))) / 1852);
                EarthPosition position = GreatCircle.CalculatePosition(new EarthPosition(lastPosition.Longitude, lastPosition.Latitude), relativeBearing, nmDistance);

                target = new OtherAircraftSighting(
                    uniqueIdentifier,
                    type,
                    lastPosition.AltitudeMetres * 3.28084f + feetAboveOwnshipVertically, feetPerMinute, displayName,
                    position, trackDegrees != int.MinValue ? trackDegrees : 0,
                    knots);
            }
            lock(aircraftSightings)
            {
                aircraftSightings.Add(target);
            }
        }

        /// <summary>
        /// Reads alarm level (field 5), bearing (6), bearingType (7), relative height (8) and
        /// distance (9); height and distance are metres converted to feet and nautical miles, and
        /// empty fields become 0, int.MinValue or NaN as shown.
        /// </summary>
        void ProcessPFLAU(string[] words)
        {
            if(words.Length < 10)
            {
                return;
            }

            AlarmLevel alarmLevel = (AlarmLevel)((words[5].Length > 0) ? int.Parse(words[5], CultureInfo.InvariantCulture) : 0);
            int bearing = (words[6].Length > 0) ? int.Parse(words[6], CultureInfo.InvariantCulture) : int.MinValue;
            int bearingType = (words[7].Length > 0) ? int.Parse(words[7], CultureInfo.InvariantCulture) : 0;
            float heightAboveOwnship = (words[8].Length > 0) ? (int.Parse(words[8], CultureInfo.InvariantCulture) * 3.28084f) : float.NaN;
            float distance = (words[9].Length > 0) ? (int.Parse(words[9], CultureInfo.InvariantCulture) / 1852.0f) : float.NaN;

            // FLARM reports dangerous aircraft tracking directly ahead and above regardless of current track, which is confusing in circling, so use own track manually instead

            if(bearing == int.MinValue && bearingType == 2 && lastPosition.TrackValid && !float.IsNaN(heightAboveOwnship) && !float.IsNaN(distance))
            {
                // Applies when the bearing is empty, the type is 2 and height and distance are
                // known: an extra bearingless LowLevel target is buffered at ownship altitude plus
                // the height, and bearing becomes 0 for the warning below.
                BearinglessTarget warning = new BearinglessTarget(
                    OtherAircraftIdentifier.GenericBearingless, AircraftSymbolType.Unknown,
                    lastPosition.AltitudeMetres * 3.28084f + heightAboveOwnship, 0, string.Empty,
                    distance, AircraftThreatType.LowLevel);

                lock(aircraftSightings)
                {
                    aircraftSightings.Add(warning);
                }

                bearing = 0;
            }

            lock(aircraftSightings)
            {
                // Only an Important or Urgent alarm of type 1 or 2 yields a pending warning;
                // anything else resets it to null, which DispatchOtherData then publishes.
                if((alarmLevel == AlarmLevel.Important || alarmLevel == AlarmLevel.Urgent) && (bearingType == 1 || bearingType == 2)) // this is the traffic collision/traffic collision aural/visual warning described by the spec
                {
                    pendingCollisionWarning = new TrafficWarning(null, distance, heightAboveOwnship, bearing);
                }
                else
                {
                    pendingCollisionWarning = null;
                }
            }
        }

        /// <summary>
        /// On connecting with a key set, the handshake restarts at WaitingForPrompt; a disconnect
        /// while the key reply is awaited is treated as a rejected key.
        /// </summary>
        protected override void OnTransportConnectionStatusChanged()
        {
            base.OnTransportConnectionStatusChanged();

            if(transport.IsConnected && AirConnectKey != null)
            {
                authenticationStatus = AirConnectAuthenticationStatus.WaitingForPrompt;
            }

            if(authenticationStatus == AirConnectAuthenticationStatus.WaitingForResponse && !transport.IsConnected)
            {
                authenticationStatus = AirConnectAuthenticationStatus.AccessDenied;
            }
        }

        /// <summary>
        /// Intercepts handshake strings before NMEA parsing: in WaitingForPrompt, 'PASS?' sends the
        /// key as ASCII and is consumed, while any other string abandons the handshake and is
        /// parsed normally; in WaitingForResponse, any string ends the wait, 'AOK' is consumed and
        /// others are parsed.
        /// </summary>
        protected override void OnTransportStringReceived(string s)
        {
            if(authenticationStatus == AirConnectAuthenticationStatus.WaitingForPrompt)
            {
                if(s == "PASS?")
                {
                    authenticationStatus = AirConnectAuthenticationStatus.WaitingForResponse;

                    // Falls back to a fixed string if AirConnectKey was cleared after the
                    // handshake began.
                    byte[] encodedKey = Encoding.ASCII.GetBytes(AirConnectKey ?? "1234");
                    transport.SendBytes(encodedKey, 0, encodedKey.Length);
                    return;
                }
                else
                {
                    authenticationStatus = AirConnectAuthenticationStatus.None;
                }
            }
            else if(authenticationStatus == AirConnectAuthenticationStatus.WaitingForResponse)
            {
                authenticationStatus = AirConnectAuthenticationStatus.None;

                if(s == "AOK")
                {
                    return;
                }
            }

            base.OnTransportStringReceived(s);
        }

        /// <summary>
        /// Precedence: handshake in progress, then rejected key, then a fatal FLARM error while
        /// connected, then the base message; the first three report NoDevice.
        /// </summary>
        public override NoLocationStatus GetNoLocationMessage(out string message, out string submessage)
        {
            if(authenticationStatus == AirConnectAuthenticationStatus.WaitingForResponse || authenticationStatus == AirConnectAuthenticationStatus.WaitingForPrompt)
            {
                message = "Authenticating";
                submessage = null;
                return NoLocationStatus.NoDevice;
            }
            if(authenticationStatus == AirConnectAuthenticationStatus.AccessDenied)
            {
                message = "Invalid Air Connect Key";
                submessage = null;
                return NoLocationStatus.NoDevice;
            }

            if(transport.IsConnected && flarmError != null)
            {
                submessage = null;
                message = flarmError;
                return NoLocationStatus.NoDevice;
            }

            return base.GetNoLocationMessage(out message, out submessage);
        }
    }

    /// <summary>
    /// LastUpdated changes only through SetRegistration and drives the five-minute expiry in
    /// FlarmDevice.DispatchOtherData.
    /// </summary>
    class ExtraFlarmAircraftInformation
    {
        public DateTime LastUpdated
        {
            get;
            private set;
        }

        public string Registration
        {
            get;
            private set;
        }

        public void SetRegistration(string value)
        {
            Registration = value;
            LastUpdated = DateTime.UtcNow;
        }
    }

    class FlyboxDevice : NmeaDevice
    {
        /// <summary>
        /// Speed at or below which heading comes from yaw instead of GPS track, in the units of
        /// NativeGpsPosition.Speed.
        /// </summary>
        const double USECOMPASSTHRESHOLDSPEED = 2;

        /// <summary>
        /// Host comes from the PELROZO_DEVICE_HOST environment variable when set, else a fixed
        /// default, on port 9876; a new endpoint is built on each read, and IPAddress.Parse throws
        /// on an invalid host string.
        /// </summary>
        public static IPEndPoint DefaultEndPoint => new IPEndPoint(IPAddress.Parse(Environment.GetEnvironmentVariable("PELROZO_DEVICE_HOST") ?? "192.168.4.1"), 9876);

        IDeviceTransport transport;
        ApplicationEnvironment environment;
        AutopilotState state;

        /// <summary>
        /// Latest PFBX yaw and altitude in metres; NaN until parsed or after a failed parse.
        /// </summary>
        float yaw = float.NaN, altitudeMetres = float.NaN;
        NativeGpsPosition lastPosition;
        DateTime lastAhrsDataReceived;

        public bool SendAutopilotMessages { get; set; } = true;
        public FlyboxDevice(IDeviceTransport transport, ApplicationEnvironment environment)
            : base(transport)
        {
            this.transport = transport;
            this.environment = environment;

            this.state = new AutopilotState();
        }

        /// <summary>
        /// At low speed with yaw received in the last two seconds, yaw replaces the GPS track; the
        /// altitude is always replaced by the PFBX value.
        /// </summary>
        protected override void PushPosition(NativeGpsPosition position)
        {
            if(position.SpeedValid && position.Speed <= USECOMPASSTHRESHOLDSPEED)
            {
                if(lastAhrsDataReceived > DateTime.UtcNow.AddSeconds(-2) && !float.IsNaN(yaw))
                {
                    position.Track = yaw;
                    position.TrackValid = true;
                }
            }

            position.AltitudeMetres = altitudeMetres;
            position.AltitudeValid = true;

            position.VerticalDilutionOfPrecisionValid = true;
            position.VerticalDilutionOfPrecision = 0.048780486f;

            // Stored after adjustment, so ParsePFBX compares new readings with what was last
            // pushed and can push it again.
            lastPosition = position;

            base.PushPosition(position);
        }

        protected override void ProcessUnknownSentence(string[] words)
        {
            // Only PFBX sentences with at least ten fields are used; everything else is ignored.
            if(words[0] == "PFBX" && words.Length >= 10) // The FlyBox
            {
                ParsePFBX(words);
            }
        }

        /// <summary>
        /// Field 3 holds yaw and field 5 altitude; the arrival time feeds the two-second yaw
        /// freshness check in PushPosition.
        /// </summary>
        private void ParsePFBX(string[] words)
        {
            lastAhrsDataReceived = DateTime.UtcNow;

            // TryParse writes 0 into the field on failure, so it is set to NaN to mark the value
            // unknown.
            if(!float.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out yaw))
            {
                yaw = float.NaN;
            }
            // A reading of 1000 is stored as 304.8 metres by the division below.
            if(!float.TryParse(words[5], NumberStyles.Float, CultureInfo.InvariantCulture, out altitudeMetres))
            {
                altitudeMetres = float.NaN;
            }
            else
            {
                // The spec for PFBX says the altitude is meters but PelroZo treats it as feet.  PFLOW, which is similar,
                // says meters.  FlyBox support recommends the seeming misinterpretation within PelroZo, preferring to
                // report within PFBX and say metres.  Ok.
                altitudeMetres /= 3.28084f;
            }

            // Pushes the last fix again between GPS updates when, at low speed, yaw differs from
            // the pushed track by at least 1 degree or altitude differs by at least 1 metre;
            // PushPosition then applies the new values.
            bool yawChanged = !float.IsNaN(yaw) && lastPosition.SpeedValid && lastPosition.Speed <= USECOMPASSTHRESHOLDSPEED && lastPosition.TrackValid && Math.Abs(yaw - lastPosition.Track) >= 1;
            bool altitudeChanged = !float.IsNaN(altitudeMetres) && lastPosition.AltitudeValid && Math.Abs(altitudeMetres - lastPosition.AltitudeMetres) >= 1;
            if(yawChanged || altitudeChanged)
            {
                PushPosition(lastPosition);
            }
        }

        /// <summary>
        /// Each second while connected and enabled, builds an RMB sentence from navigation data,
        /// course guard, waypoints and the device's single AutopilotState, then appends '*', the
        /// checksum as two uppercase hex digits (e.g. 10 gives '0A') and CRLF before sending it as
        /// ASCII.
        /// </summary>
        public override void OneSecondTimer()
        {
            base.OneSecondTimer();

            if(!transport.IsConnected || !SendAutopilotMessages)
            {
                return;
            }

            string info = Autopilot.GenerateGprmb(environment.InFlightServices.NavigationData, environment.InFlightServices.CourseGuard, environment.DataManager.WaypointManager, state);
            int check = GenerateChecksum(info, 1, info.Length - 1);
            string message = info + "*" + check.ToString("X2") + "\r\n";
            byte[] encodedMessage = Encoding.ASCII.GetBytes(message);
            transport.SendBytes(encodedMessage, 0, encodedMessage.Length);
        }
    }
}
