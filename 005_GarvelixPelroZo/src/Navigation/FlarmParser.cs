/*
 * Decodes proprietary traffic sentences on top of the NMEA parser. ProcessUnknownSentence routes
 * PFLAU, PFLAA, PFLAE and PAWGS to handlers. These produce aircraft sightings, groundstation
 * positions, a pending collision warning or an error message. Handlers only queue their results
 * under a lock on aircraftSightings. DispatchOtherData then publishes the queue to the aircraft
 * service and to groundstation monitoring in one batch, and afterwards promotes the pending
 * warning to CollisionWarning. Relative offsets are turned into positions using the own fix that
 * the class records from its own PositionChanged event. Subclasses supply the incoming text, and
 * Open is refused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
    abstract class FlarmParser
        : NmeaSentenceParser, IGpsProviderWithCollisionWarning
    {
        OtherAircraftService aircraftService;
        GroundstationMonitoring groundstationMonitoring;

        /// <summary>
        /// Besides holding queued sightings, this list is the lock object for all pending state,
        /// including the groundstation set and pendingCollisionWarning.
        /// </summary>
        List<OtherAircraftSightingBase> aircraftSightings;
        /// <summary>
        /// Because this is a set, equal positions reported within one dispatch interval are kept
        /// only once.
        /// </summary>
        HashSet<EarthPosition> pendingGroundstationPositions;
        /// <summary>
        /// The latest own fix. PFLAA and PFLAU use it to place targets relative to the aircraft.
        /// </summary>
        NativeGpsPosition lastPosition;

        /// <summary>
        /// Set by PFLAE. While it is not null, it replaces the no-location message.
        /// </summary>
        string flarmError;
        TrafficWarning collisionWarning;
        /// <summary>
        /// Written by PFLAU and copied to CollisionWarning only during DispatchOtherData, so
        /// listeners see at most one change per dispatch.
        /// </summary>
        TrafficWarning pendingCollisionWarning;

        public event EventHandler CollisionWarningChanged;


        protected FlarmParser(OtherAircraftService aircraftService, GroundstationMonitoring groundstationMonitoring)
        {
            this.aircraftService = aircraftService;
            this.groundstationMonitoring = groundstationMonitoring;

            this.aircraftSightings = new List<OtherAircraftSightingBase>();
            this.pendingGroundstationPositions = new HashSet<EarthPosition>();

            // Subscribing to the parser's own position event keeps lastPosition current without
            // any subclass involvement.
            PositionChanged += OnOwnPositionChanged;
        }

        protected virtual void OnCollisionWarningChanged(EventArgs e)
        {
            CollisionWarningChanged?.Invoke(this, e);
        }

        void OnOwnPositionChanged(object sender, PositionChangedEventArgs e)
        {
            lastPosition = e.Position;
        }

        public override NoLocationStatus GetNoLocationMessage(out string message, out string submessage)
        {
            if (flarmError != null)
            {
                submessage = null;
                message = flarmError;
                return NoLocationStatus.NoDevice;
            }

            return base.GetNoLocationMessage(out message, out submessage);
        }

        public TrafficWarning CollisionWarning
        {
            get
            {
                return collisionWarning;
            }
            set
            {
                // The event is raised only when the new value differs by the type's != operator.
                // Assigning the same warning again stays silent.
                if (value != collisionWarning)
                {
                    collisionWarning = value;
                    OnCollisionWarningChanged(EventArgs.Empty);
                }
            }
        }




        /// <summary>
        /// Publishes everything queued since the last call. Groundstations are reported on every
        /// call, even when the set is empty. Sightings are wrapped in BeginChanges and EndChanges
        /// only when there are some. The warning is always copied, so a null pending warning clears
        /// an active one.
        /// </summary>
        public override void DispatchOtherData()
        {
            base.DispatchOtherData();

            lock (aircraftSightings)
            {
                // Process groundstation positions
                groundstationMonitoring.ReportGroundstationsInLastSecond(pendingGroundstationPositions);
                pendingGroundstationPositions.Clear();

                // Process target positions
                if (aircraftSightings.Count != 0)
                {
                    aircraftService.BeginChanges();
                    foreach (OtherAircraftSightingBase sighting in aircraftSightings)
                    {
                        // Each queued sighting is reported according to its runtime type, as
                        // either positioned or bearingless.
                        OtherAircraftSighting positionedSighting = sighting as OtherAircraftSighting;
                        BearinglessTarget bearinglessTarget = sighting as BearinglessTarget;

                        if (positionedSighting != null)
                            aircraftService.ReportPositionedTargetSighting(positionedSighting);
                        if (bearinglessTarget != null)
                            aircraftService.ReportBearinglessTargetSighting(bearinglessTarget);
                    }
                    aircraftSightings.Clear();
                    aircraftService.EndChanges();
                }

                CollisionWarning = pendingCollisionWarning;
            }
        }

        protected override void ProcessUnknownSentence(string[] words)
        {
            // words[0] is the sentence name. Names not listed here are ignored.
            switch (words[0])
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
                case "PAWGS":
                    ProcessPAWGS(words); // PilotAware groundstation message
                    break;
            }
        }

        /// <summary>
        /// Needs at least four fields: latitude in words[2] and longitude in words[3], parsed with
        /// invariant culture so "51.5" reads the same in any locale. A sentence that cannot be
        /// parsed is dropped. Note that EarthPosition takes longitude first.
        /// </summary>
        void ProcessPAWGS(string[] words)
        {
            if (words.Length < 4)
                return;

            double latitude, longitude;

            if (!double.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
                || !double.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
            {
                return;
            }

            var position = new EarthPosition(longitude, latitude);

            lock (aircraftSightings)
            {
                pendingGroundstationPositions.Add(position);
            }
        }

        void ProcessPFLAE(string[] words)
        {
            if (words.Length < 4)
                return;

            // When words[2] is 3, the error text is kept: words[4] if it is present, otherwise a
            // fixed prefix plus words[3]. Any other value clears the error.
            int e = int.Parse(words[2], CultureInfo.InvariantCulture);
            string c = words[3];
            if (e == 3)
                flarmError = words.Length >= 5 ? words[4] : ("FLARM Error " + c);
            else
                flarmError = null;
        }

        /// <summary>
        /// Turns one PFLAA sentence into a queued sighting. It gives up when fields are too few,
        /// the own fix has no valid latitude, longitude or altitude, the vertical offset is empty,
        /// or the hexcode is not six characters long.
        /// </summary>
        void ProcessPFLAA(string[] words)
        {
            if (words.Length < 12)
                return;

            if (double.IsNaN(lastPosition.Latitude) || double.IsNaN(lastPosition.Longitude) || float.IsNaN(lastPosition.AltitudeMetres))
                return;

            //$PFLAA, <AlarmLevel>, <RelativeNorth>, <RelativeEast>, <RelativeVertical>, <IDType>, <ID>, <Track>, <TurnRate>, <GroundSpeed>,
            // <ClimbRate>, <AcftType>*<CHECKSUM><CR><LF>
            AircraftThreatType alarmLevel = (AircraftThreatType)int.Parse(words[1], CultureInfo.InvariantCulture);
            int northM = int.Parse(words[2], CultureInfo.InvariantCulture);
            // An empty east offset becomes the int.MinValue sentinel, which later selects a
            // bearingless target that uses the north value as its range.
            int eastM = words[3].Length != 0 ? int.Parse(words[3], CultureInfo.InvariantCulture) : int.MinValue;
            if (words[4].Length == 0)
                // Vertical offset missing: prefer not to know than to assume sea level and show the target at the wrong altitude
                return;
            int verticalM = int.Parse(words[4], CultureInfo.InvariantCulture);
            AircraftIdentificationType idType = AircraftIdentificationType.None;
            if (words[5].Length != 0)
                idType = (AircraftIdentificationType)int.Parse(words[5], CultureInfo.InvariantCulture);
            // An id type that is not a defined enum value throws instead of being skipped.
            if (!Enum.IsDefined(typeof(AircraftIdentificationType), idType))
                throw new NotSupportedException();
            string id = words[6];
            int track = words[7].Length != 0 ? int.Parse(words[7], CultureInfo.InvariantCulture) : int.MinValue;
            float turnRate = words[8].Length != 0 ? float.Parse(words[8], CultureInfo.InvariantCulture) : float.NaN;
            // Multiplying by 1.9438444 converts metres per second to knots, so "10" becomes about
            // 19.4 knots.
            float speedKnots = words[9].Length != 0 ? float.Parse(words[9], CultureInfo.InvariantCulture) * 1.9438444F : float.NaN;
            // Multiplying by 60 and 3.28084 converts metres per second to feet per minute, so "2"
            // becomes about 393.7.
            float climbRateFeetPerMinute = words[10].Length != 0 ? float.Parse(words[10], CultureInfo.InvariantCulture) * 60 * 3.28084F : float.NaN;
            // The aircraft type field is hexadecimal, so "A" becomes 10.
            FlarmAircraftType airframeType = (FlarmAircraftType)Convert.ToInt32(words[11], 16);

            // Process identifier
            OtherAircraftIdentifier identifierToUse;
            string callsignToUse;
            // Without an id type, the generic bearingless identifier is used and the callsign is
            // left empty.
            if (idType == AircraftIdentificationType.None)
            {
                identifierToUse = OtherAircraftIdentifier.GenericBearingless;
                callsignToUse = string.Empty;
            }
            else
            {
                string hexcode = id;

                // An id containing '!' is split into hexcode and callsign, so "AB12CD!XYZ" gives
                // hexcode "AB12CD" and callsign "XYZ".
                if (hexcode.IndexOf('!') != -1)
                {
                    callsignToUse = hexcode.Substring(hexcode.IndexOf('!') + 1);
                    hexcode = hexcode.Substring(0, hexcode.IndexOf('!'));

                    if (eastM == int.MinValue)
                    {
                        // With FLARM, alarm level is reported if and only it derived from an icon, i.e. a bearing.
                        // It can be used as a traffic warning.
                        // With PilotAware, alarm level is reported in all cases, even if the sighting is bearingless.
                        // It cannot then be used as a collision warning.
                        alarmLevel = AircraftThreatType.Unspecified;
                    }
                }
                else
                    callsignToUse = string.Empty;

                // Anything other than exactly six characters drops the sighting.
                if (hexcode.Length != 6)
                    return;

                // The Icao id type maps to an AdsBIcao identifier, and every other defined type
                // maps to FlarmSpecific.
                if (idType == AircraftIdentificationType.Icao)
                    identifierToUse = new OtherAircraftIdentifier(OtherAircraftIdentifierType.AdsBIcao,
                        OtherAircraftIdentifier.ParseHexcode(hexcode));
                else
                    identifierToUse = new OtherAircraftIdentifier(OtherAircraftIdentifierType.FlarmSpecific,
                        OtherAircraftIdentifier.ParseHexcode(hexcode));
            }

            // Process icon type
            AircraftSymbolType symbolType = AircraftSymbolType.Generic;
            // Airframe types not listed here keep the Generic symbol.
            switch (airframeType)
            {
                case FlarmAircraftType.Glider:
                case FlarmAircraftType.HangGlider:
                case FlarmAircraftType.ParaGlider:
                    symbolType = AircraftSymbolType.Glider;
                    break;
                case FlarmAircraftType.Helicopter:
                    symbolType = AircraftSymbolType.Helicopter;
                    break;
                case FlarmAircraftType.Jet:
                    symbolType = AircraftSymbolType.Jet;
                    break;
                case FlarmAircraftType.PilotAwareFastJet:
                    symbolType = AircraftSymbolType.FastJet;
                    break;
                case FlarmAircraftType.PilotAwareMicrolight:
                    symbolType = AircraftSymbolType.Microlight;
                    break;
                case FlarmAircraftType.Uav:
                    symbolType = AircraftSymbolType.Uav;
                    break;
                case FlarmAircraftType.Static:
                    symbolType = AircraftSymbolType.Balloon;
                    break;
            }

            // Calculate target altitude
            float verticalFt = verticalM * 3.28084F;

            // Process sighting
            OtherAircraftSightingBase sighting;

            if (eastM == int.MinValue)
            {
                // Dividing metres by 1852 gives nautical miles, so 926 m is 0.5 NM.
                float northNauticalMiles = northM / 1852F;
                sighting = new BearinglessTarget(identifierToUse, symbolType,
                    lastPosition.AltitudeMetres * 3.28084F + verticalFt, climbRateFeetPerMinute,
                    callsignToUse, northNauticalMiles, alarmLevel);
            }
            else
            {
                // Atan2(east, north) times 57.29578 gives degrees clockwise from north. For north
                // 3000 and east 4000, the bearing is about 53.1°. The distance on the next line is
                // 5000 m, about 2.7 NM. East 1000 with north 0 gives 90°.
                float bearing = (float)Math.Atan2(eastM, northM) * 57.29578F;

                float distanceNauticalMiles = (float)(Math.Sqrt(Math.Pow((double)northM, 2.0) + Math.Pow((double)eastM, 2.0)) / 1852F);

                // This is a bit inefficient, as the bearing and distance in NM is back-converted to position, then projected,
                // but in the interests of simplicity and code reuse, it is done.
                EarthPosition ownPosition = new EarthPosition(lastPosition.Longitude, lastPosition.Latitude);
                // The target is projected from the own fix along the great circle using that
                // bearing and distance.
                EarthPosition targetPosition = GreatCircle.CalculatePosition(ownPosition, bearing, distanceNauticalMiles);

                // The target's altitude is the own altitude in feet plus the offset. For example,
                // an own altitude of 1000 m gives 3280.8 ft, and an offset of 150 m adds 492.1 ft,
                // for a target at 3772.9 ft.
                sighting = new OtherAircraftSighting(identifierToUse, symbolType, lastPosition.AltitudeMetres * 3.28084F + verticalFt,
                    climbRateFeetPerMinute, callsignToUse, targetPosition,
                    (track == int.MinValue) ? 0 : track, // Treat unknown track as 0 for behaviour compatibility only.
                    speedKnots);
            }


            lock (aircraftSightings)
                aircraftSightings.Add(sighting);
        }

        void ProcessPFLAU(string[] words)
        {
            // Needs ten fields. The handler reads alarm level from words[5], bearing from 6, alarm
            // type from 7, vertical offset in metres from 8, and distance in metres from 9. An
            // empty bearing becomes int.MinValue, and empty vertical or distance fields become
            // NaN.
            if (words.Length < 10)
                return;

            AlarmLevel alarmLevel = words[5].Length != 0 ? (AlarmLevel)int.Parse(words[5], CultureInfo.InvariantCulture) : 0;
            int bearingDegrees = words[6].Length != 0 ? int.Parse(words[6], CultureInfo.InvariantCulture) : int.MinValue;
            int alarmType = words[7].Length != 0 ? int.Parse(words[7], CultureInfo.InvariantCulture) : 0;
            float relativeVerticalFeet = words[8].Length != 0 ? int.Parse(words[8], CultureInfo.InvariantCulture) * 3.28084F : float.NaN;
            float relativeDistanceNauticalMiles = words[9].Length != 0 ? int.Parse(words[9], CultureInfo.InvariantCulture) / 1852F : float.NaN;

            //If the bearing is unknown, alarm level is known,
            //alarm type is left-right and the own position is known,
            //then create a bird which is due in front of us.
            if (bearingDegrees == int.MinValue && alarmType >= 0 && alarmType <= 2 && lastPosition.TrackValid
                && !float.IsNaN(relativeVerticalFeet) && !float.IsNaN(relativeDistanceNauticalMiles))
            {
                // The synthetic target sits at the own altitude plus the vertical offset, with a
                // LowLevel threat.
                BearinglessTarget bird = new BearinglessTarget(OtherAircraftIdentifier.GenericBearingless, AircraftSymbolType.Generic, lastPosition.AltitudeMetres * 3.28084F + relativeVerticalFeet, 0, string.Empty, relativeDistanceNauticalMiles, AircraftThreatType.LowLevel);
                lock (aircraftSightings)
                    aircraftSightings.Add(bird);
                // Once the target has been created, the warning below points straight ahead.
                bearingDegrees = 0;
            }

            lock (aircraftSightings)
            {
                // Only Important or Urgent alarm levels with alarm type 1 or 2 produce a warning.
                // For example, Urgent with type 2 sets a warning, while Urgent with type 3 clears
                // it, as does an empty level field.
                if (alarmLevel == AlarmLevel.Important || alarmLevel == AlarmLevel.Urgent)
                {
                    if (alarmType == 1 || alarmType == 2)
                    {
                        // The distance and vertical values in the warning may be NaN when their
                        // fields were empty.
                        pendingCollisionWarning = new TrafficWarning(null, relativeDistanceNauticalMiles, relativeVerticalFeet, bearingDegrees);
                        return;
                    }
                }

                pendingCollisionWarning = null;
            }
        }

        /// <summary>
        /// Serial opening is refused, because data only arrives through the TCP subclasses.
        /// </summary>
        public override void Open(string portName, int baud)
        {
            throw new InvalidOperationException();
        }
    }
}
