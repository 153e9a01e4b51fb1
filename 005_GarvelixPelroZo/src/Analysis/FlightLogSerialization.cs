/*
 * Turns flight recordings into .flightlog files and back, and builds their filenames. Writing goes
 * through SerializeFlightLog, which emits a versioned binary header via WriteFlightLogStart, then
 * a marker-tagged snapshot block, then event records. Deserialize checks the first four bytes and
 * sends the stream to Deserialize2020, or to the legacy readers for 2015 binary and 2009 CSV logs.
 * UpgradeIfNecessary uses the same check to rewrite older files in the current layout through a
 * temporary file. Filenames come from the nearest aerodrome, user waypoint or town at the log's
 * first and last positions, and planned-route state is packed into and out of byte arrays.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Garvelix.PelroZo.Analysis
{

    #region Static

    /// <summary>
    /// Groups the filename, migration, current-format read/write and route-snapshot helpers; it
    /// holds no state, so each method works only on its arguments.
    /// </summary>
    internal static class FlightLogSerialization
    {

        #region Filenames

        /// <summary>
        /// Builds "&lt;start place&gt; - &lt;end place&gt; &lt;start time&gt;.flightlog", with the
        /// time formatted as yyyyMMddHHmm in the invariant culture. It throws
        /// InvalidOperationException on a log with no snapshots, before any lookup runs. Aerodromes
        /// are shown by FriendlyNameAndIdentifier and other waypoints by Name. "Unknown" stands in
        /// when no place is found, and the whole string then goes through
        /// FileSystem.GetValidFilename.
        /// </summary>
        public static string GetSuitableFilename(NewFlightLog log, WaypointManager waypointManager, bool allowHelipads)
        {
            if (log.Snapshots.Count == 0) throw new InvalidOperationException();

            var airfield1 = FindNearestWaypointForFlightLogFilename(waypointManager, log.StartPosition, allowHelipads);
            var airfield1Name = airfield1 != null ? airfield1.Name : "Unknown";
            if (airfield1 is Aerodrome) airfield1Name = ((Aerodrome)airfield1).FriendlyNameAndIdentifier;
            var airfield2 = FindNearestWaypointForFlightLogFilename(waypointManager, log.LastPosition, allowHelipads);
            var airfield2Name = airfield2 != null ? airfield2.Name : "Unknown";
            if (airfield2 is Aerodrome) airfield2Name = ((Aerodrome)airfield2).FriendlyNameAndIdentifier;

            return FileSystem.GetValidFilename(airfield1Name + " - " + airfield2Name + " " + log.LogStartTime.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture) + ".flightlog");
        }

        /// <summary>
        /// Chooses a place to name a position by. Aerodromes are searched with a filter that admits
        /// heliports only when allowHelipads is set, rejects the Other traffic type and admits
        /// every other type; user waypoints are searched unfiltered. If just one search finds
        /// something, that result wins. If both do, the aerodrome wins when the position lies
        /// inside one of its expanded runway rectangles, otherwise the nearer of the two by
        /// great-circle distance. Only when neither finds anything are towns from
        /// FindWithin(position, 2.5) consulted, returning the one with the smallest Importance
        /// value, or null when there are none.
        /// </summary>
        public static Waypoint FindNearestWaypointForFlightLogFilename(WaypointManager waypointManager, EarthPosition position, bool allowHelipads)
        {
            var airfield = waypointManager.AerodromeManager.FindNearest(position, 2, delegate(Aerodrome a) {
                switch (a.TrafficType)
                {
                    case AirfieldPrimaryTrafficType.Heliport: return allowHelipads;
                    case AirfieldPrimaryTrafficType.Other: return false;
                    default: return true;
                }
            });
            var userWaypoint = waypointManager.UserWaypointManager.FindNearest(position, 2);

            if (airfield != null && userWaypoint == null) return airfield;
            if (userWaypoint != null && airfield == null) return userWaypoint;

            if (airfield != null && userWaypoint != null)
            {
                // Checked first so that a position on or beside a runway names the aerodrome even
                // when a user waypoint is closer, for example one placed next to the runway
                // midpoint.
                if (PositionIsInsideExpandedAirfieldRunways(position, airfield)) return airfield;
                var distFromAirfield = GreatCircle.CalculateDistance(position, airfield.Position);
                var distFromUserWaypoint = GreatCircle.CalculateDistance(position, userWaypoint.Position);

                // This might cause odd problems for people who use long hard runways as their boundary for a user-created waypoint, or people who use
                // far away user waypoints to make things in cities ("City name" - "My back garden")
                if (distFromAirfield < distFromUserWaypoint) return airfield; else return userWaypoint;
            }

            var towns = new List<Town>(waypointManager.TownManager.FindWithin(position, 2.5));
            if (towns.Count == 0) return null;
            // Ascending sort on Importance, so towns[0] holds the smallest value; List.Sort is not
            // stable, so equal values keep no guaranteed order.
            towns.Sort(delegate(Town s1, Town s2) {
                return s1.Importance.CompareTo(s2.Importance);
            });
            return towns[0];
        }

        /// <summary>
        /// Returns true when the position falls inside a rectangle drawn around any runway; runways
        /// that are not IsPrecise are skipped. The rectangle starts 0.4 behind the base end,
        /// extends 0.4 past the far end and reaches 0.15 to each side of the centreline, all in
        /// GreatCircle distance units. For a runway 1.2 long, the box is 2.0 long and 0.3 wide.
        /// </summary>
        private static bool PositionIsInsideExpandedAirfieldRunways(EarthPosition position, Aerodrome airfield)
        {
            foreach (var runway in airfield.Runways)
            {
                if (!runway.IsPrecise) continue;
                var bearing = runway.BaseTrueBearing;
                // Stepping along the reciprocal bearing puts extensionStart 0.4 before the base
                // end.
                var extensionStart = GreatCircle.CalculatePosition(runway.BaseEndPosition, bearing - 180, 0.4);
                var side1 = GreatCircle.CalculatePosition(extensionStart, bearing - 90, 0.15);
                // side1 is the left-rear corner; far is the left-front corner, reached by
                // travelling the runway length plus both 0.4 extensions.
                var far = GreatCircle.CalculatePosition(side1, bearing, GreatCircle.CalculateDistance(runway.BaseEndPosition, runway.FarEndPosition) + 0.8);
                // side2 crosses the full 0.3 width to the right-front corner, and side3 is the
                // right-rear corner, so the four points go round the rectangle in order.
                var side2 = GreatCircle.CalculatePosition(far, bearing + 90, 0.3);
                var side3 = GreatCircle.CalculatePosition(extensionStart, bearing + 90, 0.15);
                var polygon = new PolygonGeometry(new[] { side1, far, side2, side3 });
                if (polygon.ContainsPosition(position)) return true;
            }
            return false;
        }

        #endregion

        #region Migration

        /// <summary>
        /// Rewrites a 2015 or 2009 log in the current layout and returns true only when a rewrite
        /// happened. It returns false for a file shorter than four bytes, one already starting with
        /// the current magic, and a 2009 parse giving null or fewer than two snapshots. Because of
        /// the catch, an exception in any step, including the rewrite itself, also gives false
        /// instead of propagating.
        /// </summary>
        public static bool UpgradeIfNecessary(string file)
        {
            try
            {

                byte[] magic;
                using (var stream = FileSystem.OpenReadStream(file))
                {
                    if (stream.Length < 4)
                    {
                        return false;
                    }

                    magic = new byte[4];
                    stream.Read(magic, 0, magic.Length);
                    // The first four bytes identify the format, and the rewind lets the legacy
                    // readers parse from offset zero. The bytes 163, 104, 235, 32 are the
                    // little-endian form of 0x20EB68A3, the value Deserialize2020 expects, and 162
                    // in the first byte gives the 2015 value 0x20EB68A2.
                    stream.Seek(0, SeekOrigin.Begin);

                    // 2020 flightlog version
                    if (magic[0] == 163 && magic[1] == 104 && magic[2] == 235 && magic[3] == 32)
                    {
                        // Current version
                        return false;
                    }
                    else if (magic[0] == 162 && magic[1] == 104 && magic[2] == 235 && magic[3] == 32)
                    {
                        // 2015 flightlog version
                        var log = LegacyFlightLogDeserialization.Deserialize2015(stream);

                        // The read stream must be closed before the original file can be deleted;
                        // the legacy reader has already pulled the whole log into memory.
                        stream.Close();
                        // The converted log is written beside the original under a fixed name. The
                        // original is then deleted and the temporary file renamed over it, so the
                        // complete new content is on disk before the old file goes.
                        var tempFile = Path.Combine(Path.GetDirectoryName(file), "tempflightlog");
                        SerializeFlightLog(tempFile, log);
                        FileSystem.DeleteFile(file);
                        FileSystem.MoveFile(tempFile, file);
                        SavedFlightLog.MarkFlightlogsDirty();
                    }
                    else
                    {
                        // Older flightlog version or possibly corrupt log
                        var log = LegacyFlightLogDeserialization.Deserialize2009(stream, false);
                        // This branch also receives any file whose magic matched neither binary
                        // version, so a result with fewer than two snapshots leaves the file
                        // untouched and returns false.
                        if (log == null || log.Snapshots.Count < 2)
                        {
                            return false;
                        }

                        stream.Close();
                        var tempFile = Path.Combine(Path.GetDirectoryName(file), "tempflightlog");
                        SerializeFlightLog(tempFile, log);
                        FileSystem.DeleteFile(file);
                        FileSystem.MoveFile(tempFile, file);
                        SavedFlightLog.MarkFlightlogsDirty();
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region The good stuff

        /// <summary>
        /// Picks a reader from the first four bytes: the little-endian form of 0x20EB68A3 selects
        /// the current reader, 0x20EB68A2 the 2015 reader, and anything else goes to the 2009 CSV
        /// reader. Streams under four bytes give null, as does a 2009 parse with fewer than two
        /// snapshots; the 2015 path has no such minimum. headersOnly is not passed to the 2015
        /// reader, which always reads every snapshot, and exceptions from the legacy readers are
        /// not caught here.
        /// </summary>
        public static SavedFlightLog Deserialize(Stream stream, bool headersOnly)
        {
            // Version info is stored in the first four bytes for files >= 2015
            if (stream.Length < 4)
            {
                return null;
            }
            var magic = new byte[4];
            stream.Read(magic, 0, magic.Length);
            // Rewinding lets each reader repeat the magic check itself and read from offset zero.
            stream.Seek(0, SeekOrigin.Begin);

            SavedFlightLog flightLog;

            // 2020 flightlog version
            if (magic[0] == 163 && magic[1] == 104 && magic[2] == 235 && magic[3] == 32)
            {
                flightLog = Deserialize2020(stream, headersOnly);
            }
            // Legacy 2015 flightlog version
            else if (magic[0] == 162 && magic[1] == 104 && magic[2] == 235 && magic[3] == 32)
            {
                flightLog = LegacyFlightLogDeserialization.Deserialize2015(stream);
            }
            // Older flightlog version or possibly corrupt log
            else
            {
                flightLog = LegacyFlightLogDeserialization.Deserialize2009(stream, headersOnly);
                if (flightLog == null || flightLog.Snapshots.Count < 2)
                {
                    return null;
                }
            }

            return flightLog;
        }

        /// <summary>
        /// Opens the file, delegates to the stream overload and stamps Filename on a non-null
        /// result; the stream is disposed before the method returns.
        /// </summary>
        public static SavedFlightLog Deserialize(string file, bool headersOnly)
        {
            using (var stream = FileSystem.OpenReadStream(file))
            {
                var flightLog = Deserialize(stream, headersOnly);
                if (flightLog != null)
                {
                    flightLog.Filename = file;
                }
                return flightLog;
            }
        }

        /// <summary>
        /// Reads the current header: Int32 magic, a version byte (0 to 3 accepted), start time as a
        /// UTC file time, distance as a double, and a 10-byte zero-padded UTF-8 registration.
        /// Version 3 adds a flags byte and eight reserved bytes; then come length-prefixed notes
        /// and, from version 2, the pilot name. HydrateSavedFlightLog reads the body. A stream that
        /// ends early anywhere, including inside the body, yields null through the
        /// EndOfStreamException handler.
        /// </summary>
        private static SavedFlightLog Deserialize2020(Stream stream, bool headersOnly)
        {
            var reader = new BinaryReader(stream, Encoding.UTF8);

            try
            {

                var magic = reader.ReadInt32();
                if (magic != unchecked((int)0x20EB68A3)) return null; // ≣hë

                var version = reader.ReadByte();
                // A version newer than this reader knows gives null instead of a misread.
                if (version > 3) return null;

                var startDate = DateTime.FromFileTimeUtc(reader.ReadInt64());
                var distance = reader.ReadDouble();

                var regBytes = reader.ReadBytes(10);
                // The registration ends at the first zero byte, and with no zero all 10 bytes are
                // used; "G-ABCD" is stored as six bytes plus four zeros and reads back as six
                // characters.
                var regStartIndex = Array.IndexOf(regBytes, (byte)0);
                if (regStartIndex == -1)
                {
                    regStartIndex = regBytes.Length;
                }

                var registration = Encoding.UTF8.GetString(regBytes, 0, regStartIndex);

                FlightLogFlags flags = FlightLogFlags.None;
                if (version >= 3)
                {
                    flags = (FlightLogFlags)reader.ReadByte();
                    // The eight reserved bytes are read only to move past them.
                    reader.ReadUInt64();
                }

                var notes = reader.ReadString();
                var pilotName = string.Empty;
                if (version >= 2)
                {
                    pilotName = reader.ReadString();
                }

                var log = SavedFlightLog.CreateFromHeaders(startDate, distance, registration, notes, pilotName, flags);

                // A header-only load still reads the body when the stored distance is zero, so
                // that HydrateSavedFlightLog has snapshots from which to recompute it.
                if (!headersOnly || distance == 0)
                {
                    HydrateSavedFlightLog(log, reader);
                }

                return log;

            }
            catch (EndOfStreamException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads marker-tagged sections until the stream ends, in any order and number. A route
        /// snapshot is a type byte, then an Int32 length and bytes unless the type is None. A
        /// snapshot block is a UInt16 count followed by 19-byte records, and the third kind is an
        /// event. A byte matching none of the three markers is consumed with nothing else read.
        /// Total distance is recalculated when it is zero or when the snapshot count could not be
        /// trusted.
        /// </summary>
        private static void HydrateSavedFlightLog(SavedFlightLog log, BinaryReader reader)
        {
            var snapCountError = false;

            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var marker = (FlightLogSerializationMarkerType)reader.ReadByte();
                if (marker == FlightLogSerializationMarkerType.SerializedRoute)
                {
                    var type = (PlannedRouteSnapshotType)reader.ReadByte();
                    byte[] pfd = null;
                    if (type != PlannedRouteSnapshotType.None)
                    {
                        var count = reader.ReadInt32();
                        pfd = ReadLengthPrefixedBytes(reader, count);
                    }
                    log.ApplyRouteSnapshot(type, pfd);
                }
                else if (marker == FlightLogSerializationMarkerType.Snapshots)
                {
                    // dataOffset is the position of the count field itself, recorded for
                    // IncompleteFlightLogData.
                    var dataOffset = (int)reader.BaseStream.Position;
                    var snapshotCount = (int)reader.ReadUInt16();
                    // A stored count of 65535 is not trusted; the count becomes the number of
                    // whole 19-byte records left. For example, 1,910 bytes remaining gives 100
                    // records, and the 10 leftover bytes are then read as markers by the outer
                    // loop.
                    if (snapshotCount == ushort.MaxValue)
                    {
                        snapCountError = true;

                        // Quick fix assuming that we've just read wrong count
                        snapshotCount = (int)(reader.BaseStream.Length - reader.BaseStream.Position) / 19;

                        log.IncompleteData = new IncompleteFlightLogData(dataOffset, snapshotCount);
                    }
                    for (int i = 0; i < snapshotCount; i++)
                    {
                        var snapshot = ReadSnapshot(reader);
                        log.Snapshots.Add(snapshot);
                    }
                }
                else if (marker == FlightLogSerializationMarkerType.Event)
                {
                    var elapsedTime = reader.ReadUInt32();
                    var type = (FlightLogEventType)reader.ReadByte();
                    var immobilityStartSize = reader.ReadByte();
                    byte[] immobilityStartBytes = null;
                    if (immobilityStartSize != 0)
                    {
                        // A size byte under 255 is the length itself; 255 means the real length
                        // follows as an Int32, matching WriteEvent.
                        var length = immobilityStartSize < 255 ? immobilityStartSize : reader.ReadInt32();
                        immobilityStartBytes = ReadLengthPrefixedBytes(reader, length);
                    }
                    log.Events.Add(FlightLogEvent.Deserialize(elapsedTime, type, immobilityStartBytes));
                }
            }

            // The non-short-circuit | evaluates both operands; either a zero distance or a
            // recovered snapshot count triggers the recalculation.
            if (log.TotalDistance == 0 | snapCountError)
            {
                log.RecalculateTotalDistance();
            }
        }

        /// <summary>
        /// Reads up to length bytes but never past the end of the stream, so an oversized length
        /// returns only what is left. A negative length throws EndOfStreamException, which
        /// Deserialize2020 turns into a null result.
        /// </summary>
        private static byte[] ReadLengthPrefixedBytes(BinaryReader reader, int length)
        {
            if (length < 0)
            {
                throw new EndOfStreamException();
            }
            var remaining = Math.Max(0L, reader.BaseStream.Length - reader.BaseStream.Position);
            return reader.ReadBytes((int)Math.Min(length, remaining));
        }

        #endregion

        #region Serialization

        public static void SerializeFlightLog(string file, NewFlightLog log)
        {
            using (var stream = FileSystem.OpenWriteStream(file))
            {
                SerializeFlightLog(stream, log);
            }
        }

        /// <summary>
        /// Writes the complete layout in the order Deserialize2020 and HydrateSavedFlightLog read
        /// it: the header with route snapshot, one snapshot block holding every snapshot, then each
        /// event. The BinaryWriter is not disposed; the final Flush pushes its output to the stream
        /// before the caller disposes it.
        /// </summary>
        private static void SerializeFlightLog(Stream stream, NewFlightLog log)
        {
            var writer = new BinaryWriter(stream, Encoding.UTF8);

            WriteFlightLogStart(writer, log);

            // The count field is a UInt16 taken from the snapshot list.
            WriteStartOfSnapshots(writer, (ushort)log.Snapshots.Count);
            foreach (var snapshot in log.Snapshots)
            {
                WriteSnapshot(writer, snapshot, false);
            }

            foreach (var e in log.Events)
            {
                WriteEvent(writer, e);
            }

            writer.Flush();
        }

        /// <summary>
        /// Writes an event record: marker byte, ElapsedTime (read back as UInt32), type byte, then
        /// extra data. The extra data is sized by one byte when under 255 bytes, or by 255 followed
        /// by an Int32 length otherwise. For example, 300 bytes become 0xFF, the Int32 300 and the
        /// 300 bytes. Null or empty data becomes a single zero byte, which the reader maps back to
        /// null.
        /// </summary>
        public static void WriteEvent(BinaryWriter writer, FlightLogEvent e)
        {
            writer.Write((byte)FlightLogSerializationMarkerType.Event);
            writer.Write(e.ElapsedTime);
            writer.Write((byte)e.Type);

            var extraData = e.SerializeExtraData();
            if (extraData == null || extraData.Length == 0)
            {
                writer.Write((byte)0);
            }
            else
            {
                if (extraData.Length < 255)
                {
                    writer.Write((byte)extraData.Length);
                    writer.Write(extraData);
                }
                else
                {
                    writer.Write((byte)255);
                    writer.Write(extraData.Length);
                    writer.Write(extraData);
                }
            }
        }

        /// <summary>
        /// Reads one 19-byte record: UInt32 elapsed time, three Singles, a UInt16 speed and a track
        /// byte, in the order WriteSnapshot writes them. Speed and track stay in their stored
        /// internal form.
        /// </summary>
        private static NewFlightLogSnapshot ReadSnapshot(BinaryReader reader)
        {
            var elapsedTime = reader.ReadUInt32();
            var longitudeDegrees = reader.ReadSingle();
            var latitudeDegrees = reader.ReadSingle();
            var altitude = reader.ReadSingle();
            var speed = reader.ReadUInt16();
            var track = reader.ReadByte();
            return new NewFlightLogSnapshot
            {
                ElapsedTime = elapsedTime,
                Position = new EarthPosition(latitudeDegrees, longitudeDegrees),
                Altitude = altitude,
                SpeedInternal = speed,
                TrackInternal = track
            };
        }

        /// <summary>
        /// Writes the 19-byte record ReadSnapshot expects, with position and altitude narrowed to
        /// Single. Passing flush as true pushes the record to the stream at once.
        /// </summary>
        public static void WriteSnapshot(BinaryWriter writer, NewFlightLogSnapshot s, bool flush)
        {
            writer.Write(s.ElapsedTime);
            writer.Write((float)s.Position.LatitudeInDegrees);
            writer.Write((float)s.Position.LongitudeInDegrees);
            writer.Write((float)s.Altitude);
            writer.Write(s.SpeedInternal);
            writer.Write(s.TrackInternal);

            if (flush)
            {
                writer.Flush();
            }
        }

        /// <summary>
        /// Writes the Snapshots marker and a UInt16 count. The reader then takes exactly that many
        /// records, except for 65535, which makes it derive the count from the bytes remaining in
        /// the stream.
        /// </summary>
        public static void WriteStartOfSnapshots(BinaryWriter writer, ushort count)
        {
            writer.Write((byte)FlightLogSerializationMarkerType.Snapshots);
            writer.Write(count);
        }

        /// <summary>
        /// Writes the header: the magic 552298659 (0x20EB68A3), the version byte, start time as a
        /// UTC file time, distance as a double, the 10-byte registration, a flags byte, eight
        /// reserved zero bytes, then notes and pilot name as length-prefixed strings, and finally
        /// the route snapshot section. Since VERSION is the constant 3, the flags and reserved
        /// bytes are always written.
        /// </summary>
        public static void WriteFlightLogStart(BinaryWriter writer, NewFlightLog log)
        {
            const byte VERSION = 3;

            writer.Write(552298659); // ≣hë in little endian
            writer.Write(VERSION);

            writer.Write(log.LogStartTime.ToFileTimeUtc());
            writer.Write((double)log.TotalDistance);
            writer.Write(GetAircraftRegistrationBytes(log.AircraftRegistration));
            if (VERSION >= 3)
            {
                writer.Write((byte)log.Flags);
                writer.Write(0L); // Reserved bits
            }
            writer.Write(log.Notes);
            writer.Write(log.PilotName);

            WriteSerializedRoute(writer, log);
        }

        /// <summary>
        /// Writes the SerializedRoute marker and type byte, then an Int32 length and the bytes only
        /// when the type is not None and data exists. HydrateSavedFlightLog reads a length whenever
        /// the type is not None, so a non-None type needs non-null data.
        /// </summary>
        public static void WriteSerializedRoute(BinaryWriter writer, NewFlightLog log)
        {
            writer.Write((byte)FlightLogSerializationMarkerType.SerializedRoute);

            writer.Write((byte)(log.RouteSnapshotType));
            if (log.RouteSnapshotType != PlannedRouteSnapshotType.None && log.RouteSnapshotData != null)
            {
                writer.Write(log.RouteSnapshotData.Length);
                writer.Write(log.RouteSnapshotData);
            }
        }

        /// <summary>
        /// Returns exactly 10 bytes: the registration is shortened one character at a time until
        /// its UTF-8 form fits, then zero-padded. For example, a 12-character ASCII registration
        /// loses its last two characters, and "G-ABCD" becomes six bytes plus four zeros. Because
        /// the reader stops at the first zero, the padding never reaches the decoded string.
        /// </summary>
        private static byte[] GetAircraftRegistrationBytes(string registration)
        {
            byte[] bytes;
            while (true)
            {
                bytes = Encoding.UTF8.GetBytes(registration);
                if (bytes.Length <= 10) break;
                registration = registration.Substring(0, registration.Length - 1);
            }
            if (bytes.Length < 10)
            {
                var newBytes = new byte[10];
                Array.Copy(bytes, newBytes, bytes.Length);
                bytes = newBytes;
            }
            return bytes;
        }

        #endregion

        #region Planned route snapshots

        /// <summary>
        /// Unpacks the saved route state into out values, which default to null,
        /// EarthPosition.Unknown and NaN. A FullRouteDefinition is zip-decompressed and opened as a
        /// flightplan into a new Trip, and any failure there leaves trip null. The local-flight
        /// types read three Singles: the first two for the centre and the third for the radius. The
        /// compressed aircraft that follows for LocalFlightWithAircraft is not read here, and no
        /// exception from this branch is caught. Other types leave the defaults.
        /// </summary>
        public static void DeserializePlannedRouteStatus(NewFlightLog flightLog, DataManager dataManager, out Trip trip, out EarthPosition localFlightCentre, out double localFlightRadius)
        {
            trip = null;
            localFlightCentre = EarthPosition.Unknown;
            localFlightRadius = double.NaN;

            if (flightLog.RouteSnapshotType == PlannedRouteSnapshotType.FullRouteDefinition)
            {
                try
                {
                    trip = new Trip(new SimpleWindDataSupply(dataManager));

                    using (var ms = new MemoryStream(InternetConnectivity.UncompressDataZipFormat(flightLog.RouteSnapshotData)))
                    {
                        FlightplanFile.Open(ms, trip, dataManager, new Aircraft[0], false, false);
                    }
                }
                catch
                {
                    trip = null;
                }
            }
            else if (flightLog.RouteSnapshotType == PlannedRouteSnapshotType.LocalFlight || flightLog.RouteSnapshotType == PlannedRouteSnapshotType.LocalFlightWithAircraft)
            {
                using (var ms = new MemoryStream(flightLog.RouteSnapshotData))
                {
                    var reader = new BinaryReader(ms, Encoding.UTF8);
                    var latitude = reader.ReadSingle();
                    var longitude = reader.ReadSingle();
                    localFlightCentre = new EarthPosition(longitude, latitude);
                    localFlightRadius = reader.ReadSingle();
                }
            }
        }

        /// <summary>
        /// Packs the planning state into a route snapshot, checking in order. A journey with legs
        /// becomes a zip-compressed flightplan (FullRouteDefinition). Otherwise, a known
        /// local-flight centre becomes three Singles for centre and radius, typed LocalFlight for a
        /// placeholder aircraft and LocalFlightWithAircraft otherwise. Otherwise the type is None
        /// with null data.
        /// </summary>
        public static void SerializePlannedRouteStatus(Planning.PlanningServices planningServices, out PlannedRouteSnapshotType type, out byte[] data)
        {
            if (planningServices.Trip.SelectedJourney.Legs.Count != 0)
            {
                type = PlannedRouteSnapshotType.FullRouteDefinition;
                using (var ms = new MemoryStream())
                {
                    FlightplanFile.Save(ms, planningServices.DataManager, planningServices.Trip, false);
                    data = ms.ToArray();
                    data = InternetConnectivity.CompressDataZipFormat(data);
                }
            }
            else if (planningServices.LocalFlightCentre != EarthPosition.Unknown)
            {
                type = planningServices.Trip.Aircraft.IsPlaceholder ? PlannedRouteSnapshotType.LocalFlight : PlannedRouteSnapshotType.LocalFlightWithAircraft;
                using (var ms = new MemoryStream())
                {
                    var writer = new BinaryWriter(ms, Encoding.UTF8);
                    writer.Write((float)planningServices.LocalFlightCentre.LatitudeInDegrees);
                    writer.Write((float)planningServices.LocalFlightCentre.LongitudeInDegrees);
                    writer.Write((float)planningServices.LocalFlightRadius);

                    if (type == PlannedRouteSnapshotType.LocalFlightWithAircraft)
                    {
                        // We save the aircraft again even though it already exists in the route PFD just in case we've got
                        // weights, fuels i.e. non SD flightplan info in there as well, which we need to save elsewhere.
                        using (var aircraftStream = new MemoryStream())
                        {
                            // The aircraft is written as XML under the element name "Aircraft",
                            // then zip-compressed and stored with an Int32 length prefix after the
                            // three Singles. Flushing before ToArray makes the buffered XML reach
                            // the memory stream.
                            var aircraftWriter = XmlWriter.Create(aircraftStream);
                            AircraftSerializationServices.SerializeAircraft(planningServices.Trip.Aircraft, aircraftWriter, "Aircraft");
                            aircraftWriter.Flush();

                            var aircraftData = aircraftStream.ToArray();
                            aircraftData = InternetConnectivity.CompressDataZipFormat(aircraftData);
                            writer.Write(aircraftData.Length);
                            writer.Write(aircraftData);
                        }
                    }

                    // Flushing before ToArray ensures every written value is in the buffer.
                    writer.Flush();
                    data = ms.ToArray();
                }
            }
            else
            {
                type = PlannedRouteSnapshotType.None;
                data = null;
            }
        }

        #endregion

    }

    #endregion

    #region Legacy deserialisation

    /// <summary>
    /// Readers for the two older layouts, used by Deserialize and UpgradeIfNecessary; both build a
    /// SavedFlightLog through FromLegacyData.
    /// </summary>
    internal static class LegacyFlightLogDeserialization
    {
        /// <summary>
        /// Takes the start time from a yyyyMMddHHmm suffix on the file title, marked as UTC, when
        /// DoesFiletitleHaveDateSuffix finds one and it parses. Otherwise it falls back to the
        /// earlier of the file's creation and last-modified UTC times.
        /// </summary>
        public static DateTime GetFlightLogDateFromFilename(string filename)
        {
            var flightDateRaw = string.Empty;
            if (SavedFlightLog.DoesFiletitleHaveDateSuffix(Path.GetFileNameWithoutExtension(filename), out flightDateRaw))
            {
                var date = DateTime.MinValue;
                if (DateTime.TryParseExact(flightDateRaw, "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
                    return date;
                }
            }

            var creation = File.GetCreationTimeUtc(filename);
            var lastModified = FileSystem.GetLastModifiedUtc(filename);
            if (creation < lastModified) return creation;
            else return lastModified;
        }

        /// <summary>
        /// Parses a CSV log in which rows starting with # hold key=value headers. Every other
        /// non-empty row is elapsed time, position, track, speed and altitude, with the literal NaN
        /// for missing numbers. Only the START header is used, as a yyyyMMddHHmmss UTC start time;
        /// without it, the time comes from the file name or file dates. Malformed rows or an
        /// Unknown position throw, and the exception is left to the caller.
        /// </summary>
        public static SavedFlightLog Deserialize2009(Stream stream, bool headersOnly)
        {
            string fileContent;
            // For a header-only load of a file of 500 bytes or more, only the first and last 200
            // bytes are read, so header rows near the start and the final rows are parsed without
            // reading the middle.
            if (headersOnly && stream.Length >= 500)
            {
                var startBuffer = new byte[200];
                stream.Read(startBuffer, 0, startBuffer.Length);
                string headers;
                // A UTF-8 byte order mark is skipped when present.
                if (startBuffer[0] == 0xEF && startBuffer[1] == 0xBB && startBuffer[2] == 0xBF)
                {
                    headers = Encoding.UTF8.GetString(startBuffer, 3, startBuffer.Length - 3);
                }
                else
                {
                    headers = Encoding.UTF8.GetString(startBuffer, 0, startBuffer.Length);
                }


                // Cutting after the last CRLF drops the partial row at the end of the 200-byte
                // buffer.
                headers = headers.Substring(0, headers.LastIndexOf("\r\n") + 2);

                stream.Seek(stream.Length - 200, SeekOrigin.Begin);
                stream.Read(startBuffer, 0, startBuffer.Length);
                var ending = Encoding.UTF8.GetString(startBuffer, 0, startBuffer.Length);
                // Skipping through the first CRLF drops the partial row at the start of the tail
                // buffer, so only complete final rows remain.
                ending = ending.Substring(ending.IndexOf("\r\n") + 2);

                fileContent = headers + ending;

            }
            else
            {
                var sr = new StreamReader(stream, Encoding.UTF8);
                fileContent = sr.ReadToEnd();
            }

            var rows = Aviation.Loaders.Csv.ParseCsv(fileContent);
            var startTime = DateTime.MinValue;
            var snapshots = new List<NewFlightLogSnapshot>();

            foreach (var row in rows)
            {
                if (row.Length > 0 && row[0].StartsWith("#"))
                {
                    // A header may contain commas the CSV parser split on, so the row is rejoined
                    // and the leading # removed before splitting at the first =; "#START=..."
                    // gives the key START.
                    var comment = string.Join(",", row).Substring(1);
                    if (comment.IndexOf('=') != -1)
                    {
                        var key = comment.Substring(0, comment.IndexOf('='));
                        var value = comment.Substring(comment.IndexOf('=') + 1);
                        if (key == "START")
                        {
                            startTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None);
                            startTime = DateTime.SpecifyKind(startTime, DateTimeKind.Utc);
                        }
                    }
                }
                else if (row.Length > 0)
                {
                    var s = new NewFlightLogSnapshot();
                    s.ElapsedTime = uint.Parse(row[0], CultureInfo.InvariantCulture);
                    s.Position = EarthPosition.Parse(row[1]);
                    // A value of exactly "NaN" marks a missing reading; other values parse in the
                    // invariant culture.
                    s.TrackDegrees = row[2] == "NaN" ? float.NaN : float.Parse(row[2], CultureInfo.InvariantCulture);
                    s.SpeedKnots = row[3] == "NaN" ? float.NaN : float.Parse(row[3], CultureInfo.InvariantCulture);
                    s.Altitude = row[4] == "NaN" ? float.NaN : float.Parse(row[4], CultureInfo.InvariantCulture);
                    // A row whose position is Unknown aborts the whole parse.
                    if (s.Position == EarthPosition.Unknown)
                    {
                        throw new Exception();
                    }
                    snapshots.Add(s);
                }
            }

            if (startTime == DateTime.MinValue)
            {
                // The fallback date needs a file name, so it works only for a FileStream; other
                // streams throw.
                if (stream is FileStream == false)
                {
                    throw new InvalidOperationException();
                }

                startTime = GetFlightLogDateFromFilename(((FileStream)stream).Name);
            }

            return SavedFlightLog.FromLegacyData(startTime, snapshots, string.Empty);
        }

        /// <summary>
        /// Reads the 2015 binary layout: Int32 magic, Int32 version, length-prefixed registration,
        /// UTC file-time start and Int32 count. Column arrays follow: count Int32 times, count
        /// track bytes, count UInt16 speeds, and count triples of Singles for position and
        /// altitude.
        /// </summary>
        public static SavedFlightLog Deserialize2015(Stream stream)
        {
            var reader = new BinaryReader(stream, Encoding.UTF8);
            var magic = reader.ReadInt32();
            if (magic != unchecked((int)0x20EB68A2)) return null;

            var version = reader.ReadInt32();

            var registration = reader.ReadString();
            var startDate = DateTime.FromFileTimeUtc(reader.ReadInt64());

            var count = reader.ReadInt32();
            var remaining = Math.Max(0L, stream.Length - stream.Position);
            const int bytesPerSnapshot = sizeof(int) + sizeof(byte) + sizeof(ushort) + 3 * sizeof(float);
            // Each snapshot takes 4+1+2+12 = 19 bytes across the arrays, so a negative count, or
            // one larger than the remaining bytes allow, gives null; 1,900 bytes left permits at
            // most 100.
            if (count < 0 || count > remaining / bytesPerSnapshot) return null;
            var times = new int[count];
            var timesBytes = reader.ReadBytes(times.Length * sizeof(int));
            // Buffer.BlockCopy copies raw bytes into the typed arrays in the machine's byte order;
            // a short read fills fewer elements and leaves the rest zero.
            Buffer.BlockCopy(timesBytes, 0, times, 0, timesBytes.Length);
            var tracks = reader.ReadBytes(count);
            var speeds = new ushort[count];
            timesBytes = reader.ReadBytes(speeds.Length * sizeof(ushort));
            Buffer.BlockCopy(timesBytes, 0, speeds, 0, timesBytes.Length);
            var locations = new float[count * 3];
            timesBytes = reader.ReadBytes(locations.Length * sizeof(float));
            Buffer.BlockCopy(timesBytes, 0, locations, 0, timesBytes.Length);

            var snapshots = new NewFlightLogSnapshot[count];
            var j = 0;
            for (int i = 0; i < count; i++)
            {
                // Each location triple starts at j, which advances by 3 per snapshot, and its
                // third value is altitude. Track bytes count in half degrees, so 90 becomes 180,
                // and 255 means missing (NaN); a speed of 65535 is also NaN.
                var snap = new NewFlightLogSnapshot
                {
                    Position = new EarthPosition(locations[j + 1], locations[j]),
                    Altitude = locations[j + 2],
                    ElapsedTime = (uint)times[i],
                    TrackDegrees = tracks[i] == byte.MaxValue ? float.NaN : tracks[i] * 2,
                    SpeedKnots = speeds[i] == ushort.MaxValue ? float.NaN : speeds[i],
                };
                j += 3;
                snapshots[i] = snap;
            }

            return SavedFlightLog.FromLegacyData(startDate, snapshots, registration);
        }
    }

    #endregion

}
