/*
 * Holds one recorded track as a list of snapshots plus a start time, derives takeoff, landing,
 * distances and maxima from it on demand, and reads and writes it as either a columnar binary file
 * or CSV text. EnsureTimingCache finds the takeoff and landing indices, and EnsureDistanceCache
 * runs it first because it needs those indices to split flight distance from logged distance while
 * writing a cumulative distance into every snapshot. The distance lookups call
 * EnsureDistanceCache, find the pair of snapshots on either side of a value, and blend between
 * them by a fraction. Loading checks the first four bytes for the binary header; otherwise the
 * file is parsed as CSV and, on a full load, rewritten over itself in binary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Analysis
{
    internal class FlightLog
    {
        /// <summary>
        /// Written first in every binary file and checked on read; DeserializeUnknownFormat also
        /// compares the file's first four bytes with it, lowest byte first.
        /// </summary>
        private const int MagicNumber = 552298658;
        /// <summary>
        /// Written after the magic number; DeserializeFromBinary reads the version but does not
        /// branch on it.
        /// </summary>
        private const int CurrentVersion = 1;

        private System.Drawing.Color color;
        private string identifier;
        private DateTime logStartTime;
        private FlightLogSnapshot takeoffSnapshot;
        private FlightLogSnapshot landingSnapshot;
        private List<FlightLogSnapshot> snapshots;
        /// <summary>
        /// Set by EnsureTimingCache; EnsureDistanceCache counts only legs after this index toward
        /// flightDistance.
        /// </summary>
        private int takeoffIndex;
        /// <summary>
        /// Set by EnsureTimingCache; legs ending after this index are left out of flightDistance.
        /// </summary>
        private int landingIndex;
        private double loggedDistance;
        private double flightDistance;
        private Waypoint from;
        private Waypoint to;
        private string notes = string.Empty;
        /// <summary>
        /// Once a cache is filled, nothing in this class sets its flag back to true, so the
        /// snapshot list should be complete before any derived value is read.
        /// </summary>
        private bool distanceCacheInvalid = true;
        private bool timingCacheInvalid = true;
        /// <summary>
        /// NaN means not yet computed; if no snapshot has an altitude it stays NaN and the scan
        /// repeats on every read.
        /// </summary>
        private float maximumAltitude = Single.NaN;
        private float maximumSpeed = Single.NaN;
        private string fromDescription = "Unknown";
        private string toDescription = "Unknown";

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, and takes the next colour from the
        /// rotation shared by all logs.
        /// </summary>
        public FlightLog(List<FlightLogSnapshot> snapshots, DateTime logStartTime)
        {
            this.snapshots = snapshots;
            this.logStartTime = logStartTime;
            color = GetNextColor();
        }

        /// <summary>
        /// Compares each pair of neighbouring elapsed times; a gap of 30 s or more sets the result,
        /// and the largest gap is reported either way. Example: times 0, 10000 and 45000 ms give
        /// gaps of 10 s and 35 s, so largestGap is 35 s and the result is true. With fewer than two
        /// snapshots the loop does not run and the result is false with a zero gap.
        /// </summary>
        public bool HasGaps(out TimeSpan largestGap)
        {
            bool hasGaps = false;

            largestGap = TimeSpan.Zero;
            for (int i = 1; i < snapshots.Count; i++)
            {
                TimeSpan delta = TimeSpan.FromMilliseconds(snapshots[i].ElapsedTime - snapshots[i - 1].ElapsedTime);
                if (delta > largestGap)
                    largestGap = delta;

                if (delta.TotalSeconds >= 30)
                {
                    hasGaps = true;
                }
            }

            return hasGaps;
        }

        // choose a color that we haven't used before
        private static int colorIndex = -1;
        /// <summary>
        /// The first call starts at a random entry of the eight-colour palette; each later call
        /// steps to the next entry and wraps to 0, so a colour repeats only after eight calls. The
        /// index is static, so all logs share one rotation.
        /// </summary>
        public static System.Drawing.Color GetNextColor()
        {
            System.Drawing.Color[] colors = new[]
            {
                System.Drawing.Color.FromArgb(138, 168, 228),
                System.Drawing.Color.FromArgb(145, 186, 174),
                System.Drawing.Color.FromArgb(246, 176, 120),
                System.Drawing.Color.FromArgb(213, 164, 187),
                System.Drawing.Color.FromArgb(180, 158, 222),
                System.Drawing.Color.FromArgb(238, 149, 151),
                System.Drawing.Color.FromArgb(183, 201, 151),
                System.Drawing.Color.FromArgb(255, 216, 105),
            };

            if (colorIndex == -1)
            {
                colorIndex = new Random().Next(colors.Length);
            }
            else
            {
                colorIndex++;
                if (colorIndex == colors.Length) { colorIndex = 0; }
            }
            return colors[colorIndex];
        }

        /// <summary>
        /// Scans forward for the first index whose time is at or before the target and whose
        /// successor is at or after it, and returns that pair with the fraction of the way between
        /// them. Example: times 1000 and 3000 ms with a target of 1500 ms give a fraction of 0.25.
        /// A target past the last sample returns the last pair with fraction 1. A target before the
        /// first sample finds no pair and returns false with NaN. Needs at least two snapshots.
        /// </summary>
        public bool GetSnapshotFromElapsedTime(TimeSpan elapsed, out FlightLogSnapshot snapshot1,
                                               out FlightLogSnapshot snapshot2,
                                               out double fraction)
        {
            if (elapsed == TimeSpan.Zero)
            {
                snapshot1 = Snapshots[0];
                snapshot2 = Snapshots[1];
                fraction = 0;
                return true;
            }

            // Fills cumulative distances and timing indices; the time search below reads only
            // ElapsedTime.
            EnsureDistanceCache();

            for (int i = 0; i < Snapshots.Count; i++)
            {
                if (TimeSpan.FromMilliseconds(Snapshots[i].ElapsedTime) <= elapsed)
                {
                    if (i == Snapshots.Count - 1 || TimeSpan.FromMilliseconds(Snapshots[i + 1].ElapsedTime) >= elapsed)
                    {
                        if (i == Snapshots.Count - 1)
                        {
                            fraction = 1.0;
                            snapshot1 = Snapshots[i - 1];
                            snapshot2 = Snapshots[i];
                            return true;
                        }

                        // If both snapshots share the same time, delta is zero and the fraction
                        // comes out as NaN rather than a number between 0 and 1.
                        snapshot1 = Snapshots[i];
                        snapshot2 = Snapshots[i + 1];
                        TimeSpan delta = TimeSpan.FromMilliseconds(snapshot2.ElapsedTime) -
                                         TimeSpan.FromMilliseconds(snapshot1.ElapsedTime);
                        fraction = (elapsed.TotalMilliseconds - snapshot1.ElapsedTime) /
                                   delta.TotalMilliseconds;
                        return true;
                    }
                }
            }

            snapshot1 = default(FlightLogSnapshot);
            snapshot2 = default(FlightLogSnapshot);
            fraction = Double.NaN;
            return false;
        }

        /// <summary>
        /// Same search as GetSnapshotFromElapsedTime, run over CumulativeDistance. Example:
        /// cumulative distances 100 and 300 with a target of 250 give a fraction of 0.75. A target
        /// beyond the total returns the last pair with fraction 1. Stationary samples repeat the
        /// same cumulative distance, so a target equal to that value can meet a zero delta and give
        /// NaN.
        /// </summary>
        public bool GetSnapshotFromDistance(double distance, out FlightLogSnapshot snapshot1, out FlightLogSnapshot snapshot2,
                                            out double fraction)
        {
            // Returns before the cache is filled, which is fine here because a fraction of 0 needs
            // no distances.
            if (distance == 0)
            {
                snapshot1 = Snapshots[0];
                snapshot2 = Snapshots[1];
                fraction = 0;
                return true;
            }

            // CumulativeDistance is written only by EnsureDistanceCache; without this call every
            // snapshot still holds the struct default of 0 and the search would match wrongly.
            EnsureDistanceCache();

            for (int i = 0; i < Snapshots.Count; i++)
            {
                if (Snapshots[i].CumulativeDistance <= distance)
                {
                    if (i == Snapshots.Count - 1 || Snapshots[i + 1].CumulativeDistance >= distance)
                    {
                        if (i == Snapshots.Count - 1)
                        {
                            fraction = 1.0;
                            snapshot1 = Snapshots[i - 1];
                            snapshot2 = Snapshots[i];
                            return true;
                        }

                        snapshot1 = Snapshots[i];
                        snapshot2 = Snapshots[i + 1];
                        double delta = (snapshot2.CumulativeDistance - snapshot1.CumulativeDistance);
                        fraction = (distance - snapshot1.CumulativeDistance) / delta;
                        return true;
                    }
                }
            }

            snapshot1 = default(FlightLogSnapshot);
            snapshot2 = default(FlightLogSnapshot);
            fraction = Double.NaN;
            return false;
        }

        /// <summary>
        /// Adds up the great-circle length of each leg from snapshot i-1 to snapshot i. Every leg
        /// goes into loggedDistance, but only legs with takeoffIndex &lt; i ≤ landingIndex go into
        /// flightDistance. Example: takeoff at 2 and landing at 5 count the legs ending at 3, 4 and
        /// 5.
        /// </summary>
        private void EnsureDistanceCache()
        {
            if (distanceCacheInvalid)
            {
                // Must come first: takeoffIndex and landingIndex are read in the loop below.
                EnsureTimingCache();

                loggedDistance = 0;
                flightDistance = 0;

                // Snapshots are structs, so each one is copied, changed and written back into the
                // list; changing the copy alone would be lost. An empty list throws here or in
                // EnsureTimingCache.
                FlightLogSnapshot t = snapshots[0];
                t.CumulativeDistance = 0;
                snapshots[0] = t;
                for (int i = 1; i < Snapshots.Count; i++)
                {
                    double delta = GreatCircle.CalculateDistance(Snapshots[i - 1].Position, Snapshots[i].Position);
                    if (i > takeoffIndex && i <= landingIndex)
                    {
                        flightDistance += delta;
                    }
                    loggedDistance += delta;
                    t = snapshots[i];
                    t.CumulativeDistance = loggedDistance;
                    snapshots[i] = t;
                }

                distanceCacheInvalid = false;
            }
        }

        /// <summary>
        /// Blends distance, time, altitude and speed linearly by the fraction, and moves the
        /// position along the great circle from snapshot1 toward snapshot2 by that fraction of
        /// their separation. Example: altitudes 1000 and 2000 with fraction 0.5 give 1500. Heading
        /// is left at its default, and the elapsed time is cut down to whole milliseconds by the
        /// int cast.
        /// </summary>
        public FlightLogSnapshot CreateIntermediateSnapshot(FlightLogSnapshot snapshot1, FlightLogSnapshot snapshot2, double fraction)
        {
            double distance = ((snapshot2.CumulativeDistance - snapshot1.CumulativeDistance) * fraction) + snapshot1.CumulativeDistance;
            TimeSpan elapsed = TimeSpan.FromMilliseconds(((snapshot2.ElapsedTime - snapshot1.ElapsedTime) * fraction) + snapshot1.ElapsedTime);
            EarthPosition position = GreatCircle.CalculatePosition(snapshot1.Position, 
                                                                   GreatCircle.CalculateHeading(snapshot1.Position, snapshot2.Position),
                                                                   GreatCircle.CalculateDistance(snapshot1.Position, snapshot2.Position) * fraction);
            double altitude = ((snapshot2.Altitude - snapshot1.Altitude) * fraction) + snapshot1.Altitude;
            double speed = ((snapshot2.Speed - snapshot1.Speed) * fraction) + snapshot1.Speed;
            return new FlightLogSnapshot
                   {
                       CumulativeDistance = distance,
                       ElapsedTime = (int)elapsed.TotalMilliseconds,
                       Position = position,
                       Altitude = (float)altitude,
                       Speed = (float)speed
                   };
        }

        /// <summary>
        /// Uses the same linear time blend as CreateIntermediateSnapshot; returns zero when the
        /// distance cannot be bracketed.
        /// </summary>
        public TimeSpan GetElapsedSnapshot(double distance)
        {
            FlightLogSnapshot snapshot1, snapshot2;
            double fraction;
            if (GetSnapshotFromDistance(distance, out snapshot1, out snapshot2, out fraction))
            {
                return TimeSpan.FromMilliseconds(((snapshot2.ElapsedTime - snapshot1.ElapsedTime) * fraction) + snapshot1.ElapsedTime);
            }

            return TimeSpan.Zero;
        }

        /// <summary>
        /// Returns EarthPosition.Unknown when the distance cannot be bracketed.
        /// </summary>
        public EarthPosition GetPositionSnapshot(double distance)
        {
            FlightLogSnapshot snapshot1, snapshot2;
            double fraction;
            if (GetSnapshotFromDistance(distance, out snapshot1, out snapshot2, out fraction))
            {
                return GreatCircle.CalculatePosition(snapshot1.Position,
                                                     GreatCircle.CalculateHeading(snapshot1.Position, snapshot2.Position),
                                                     GreatCircle.CalculateDistance(snapshot1.Position, snapshot2.Position) * fraction);
            }
            return EarthPosition.Unknown;
        }

        /// <summary>
        /// Returns NaN when the distance cannot be bracketed; a NaN altitude in either bracketing
        /// snapshot also gives NaN.
        /// </summary>
        public double GetAltitudeSnapshot(double distance)
        {
            FlightLogSnapshot snapshot1, snapshot2;
            double fraction;
            if (GetSnapshotFromDistance(distance, out snapshot1, out snapshot2, out fraction))
            {
                return ((snapshot2.Altitude - snapshot1.Altitude) * fraction) + snapshot1.Altitude;
            }
            return Double.NaN;
        }

        /// <summary>
        /// Same blend as GetAltitudeSnapshot, applied to speed, with NaN in the same cases.
        /// </summary>
        public double GetSpeedSnapshot(double distance)
        {
            FlightLogSnapshot snapshot1, snapshot2;
            double fraction;
            if (GetSnapshotFromDistance(distance, out snapshot1, out snapshot2, out fraction))
            {
                return ((snapshot2.Speed - snapshot1.Speed) * fraction) + snapshot1.Speed;
            }
            return Double.NaN;
        }

        internal string Identifier
        {
            set { identifier = value; }
            get { return identifier; }
        }

        public string Notes
        {
            get { return notes; }
            // Null is refused because Serialize writes the notes with BinaryWriter.Write(string),
            // which does not accept null.
            set { if (value == null) { throw new ArgumentNullException(); } notes = value; }
        }

        public DateTime LogStartTime
        {
            get { return logStartTime; }
        }

        public FlightLogSnapshot TakeoffSnapshot
        {
            get
            {
                EnsureTimingCache(); 
                return takeoffSnapshot;
            }
        }

        /// <summary>
        /// The takeoff snapshot's elapsed milliseconds added to the log start time.
        /// </summary>
        public DateTime TakeoffTime
        {
            get
            {
                EnsureTimingCache();
                return logStartTime + TimeSpan.FromMilliseconds(takeoffSnapshot.ElapsedTime);
            }
        }

        public FlightLogSnapshot LandingSnapshot
        {
            get
            {
                EnsureTimingCache();
                return landingSnapshot;
            }
        }

        public DateTime LandingTime
        {
            get
            {
                EnsureTimingCache();
                return logStartTime + TimeSpan.FromMilliseconds(landingSnapshot.ElapsedTime);
            }
        }

        /// <summary>
        /// Takeoff is the first snapshot with speed ≥ 30, or the first snapshot if none reaches it;
        /// a NaN speed never passes the comparison. Landing is the snapshot just after the last one
        /// with speed ≥ 30, or the final snapshot if that fast sample is the final one or there is
        /// none. Example: speeds 0, 10, 40, 60, 35, 5, 0 give takeoff index 2 and landing index 5.
        /// </summary>
        private void EnsureTimingCache()
        {
            if (timingCacheInvalid)
            {
                takeoffSnapshot = Snapshots[0];
                takeoffIndex = 0;
                for (int i = 0; i < Snapshots.Count; i++)
                {
                    FlightLogSnapshot snapshot = Snapshots[i];

                    if (snapshot.Speed >= 30)
                    {
                        takeoffSnapshot = snapshot;
                        takeoffIndex = i;
                        break;
                    }
                }

                landingSnapshot = Snapshots[Snapshots.Count - 1];
                landingIndex = Snapshots.Count - 1;
                for (int i = Snapshots.Count - 1; i >= 0; i--)
                {
                    FlightLogSnapshot snapshot = Snapshots[i];
                    if (!Single.IsNaN(snapshot.Speed) && snapshot.Speed >= 30)
                    {
                        if (i >= Snapshots.Count - 1) { break; }
                        landingSnapshot = Snapshots[i + 1];
                        landingIndex = i + 1;
                        break;
                    }
                }

                timingCacheInvalid = false;
            }
        }

        public System.Drawing.Color Color
        {
            get { return color; }
        }

        /// <summary>
        /// Returns the live list: EnsureDistanceCache writes into it, and changes made through it
        /// after the caches are filled are not reflected in the derived values.
        /// </summary>
        public IList<FlightLogSnapshot> Snapshots
        {
            get
            {
                return (snapshots);
            }
        }

        /// <summary>
        /// Throws on an empty log, as does FinishPosition.
        /// </summary>
        public EarthPosition StartPosition
        {
            get { return Snapshots[0].Position; }
        }

        public EarthPosition FinishPosition
        {
            get { return Snapshots[Snapshots.Count - 1].Position; }
        }

        public Waypoint From
        {
            get { return from; }
            internal set { from = value; }
        }

        public string FromDescription
        {
            get { return fromDescription; }
            internal set { fromDescription = value; }
        }

        public Waypoint To
        {
            get { return to; }
            internal set { to = value; }
        }

        public string ToDescription
        {
            get { return toDescription; }
            internal set { toDescription = value; }
        }

        /// <summary>
        /// True when takeoff falls more than one second after the log start. Example: a takeoff
        /// sample at 90000 ms gives 90 s, so true.
        /// </summary>
        public bool HasSeparateStartTakeoffTimes
        {
            get { return Math.Abs((TakeoffTime - LogStartTime).TotalSeconds) > 1; }
        }

        public bool HasSeparateStopLandingTimes
        {
            get { return Math.Abs((LandingTime - LogStopTime).TotalSeconds) > 1; }
        }

        public TimeSpan FlightTime
        {
            get { return LandingTime - TakeoffTime; }
        }

        /// <summary>
        /// Taken from the last snapshot's elapsed milliseconds, which count from the log start.
        /// </summary>
        public TimeSpan TotalLoggedTime
        {
            get { return TimeSpan.FromMilliseconds(Snapshots[Snapshots.Count - 1].ElapsedTime); }
        }

        public DateTime LogStopTime
        {
            get { return LogStartTime + TotalLoggedTime; }
        }

        public double LoggedDistance
        {
            get { EnsureDistanceCache(); return loggedDistance; }
        }

        /// <summary>
        /// Covers only the legs between the takeoff and landing snapshots; LoggedDistance covers
        /// every leg.
        /// </summary>
        public double FlightDistance
        {
            get { EnsureDistanceCache(); return flightDistance; }
        }

        /// <summary>
        /// Skips NaN altitudes; the first real value seeds the maximum and later values can only
        /// raise it.
        /// </summary>
        public float MaximumAltitude
        {
            get
            {
                if (Single.IsNaN(maximumAltitude) == true)
                {
                    foreach (FlightLogSnapshot snapshot in Snapshots)
                    {
                        if (!Single.IsNaN(snapshot.Altitude))
                        {
                            maximumAltitude = Single.IsNaN(maximumAltitude)
                                                  ? snapshot.Altitude
                                                  : Math.Max(maximumAltitude, snapshot.Altitude);
                        }
                    }
                }
                return maximumAltitude;
            }
        }

        /// <summary>
        /// Same scan as MaximumAltitude, run over speed.
        /// </summary>
        public float MaximumSpeed
        {
            get
            {
                if (Single.IsNaN(maximumSpeed) == true)
                {
                    foreach (FlightLogSnapshot snapshot in Snapshots)
                    {
                        if (!Single.IsNaN(snapshot.Speed))
                        {
                            maximumSpeed = Single.IsNaN(maximumSpeed)
                                               ? snapshot.Speed
                                               : Math.Max(maximumSpeed, snapshot.Speed);
                        }
                    }
                }
                return maximumSpeed;
            }
        }

        public override string ToString()
        {
            return "Flight Log, " + FromDescription + " - " + ToDescription;
        }

        // file saving

        public void Serialize(string file)
        {
            // Creates the file or overwrites an existing one.
            using (Stream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                Serialize(stream);
            }
            try
            {
                // Stamps the write time with the log start so that the file-time fallback in
                // GetFlightLogDateFromFilename, which takes the earlier of the creation and write
                // times, can return it. A failure here still leaves the data written.
                File.SetLastWriteTimeUtc(file, LogStartTime);
            }
            catch
            {
                // don't mind about this failure.
            }
        }

        /// <summary>
        /// Layout: magic number, version, length-prefixed notes, start as a file time, count, then
        /// one column per field for all snapshots: times, heading bytes, speed words, and latitude,
        /// longitude and altitude for each snapshot. The writer is not disposed, so the stream
        /// stays open and the caller closes it.
        /// </summary>
        public void Serialize(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);

            // header
            writer.Write(MagicNumber);
            writer.Write(CurrentVersion);
            writer.Write(Notes);
            writer.Write(LogStartTime.ToFileTimeUtc());
            writer.Write(Snapshots.Count);

            // serialise in vertical blocks (better chance of being compressed by .ZIP)
            // time (4 bytes)
            for (int i = 0; i < Snapshots.Count; i++) { writer.Write(Snapshots[i].ElapsedTime); }

            // heading (for 180 deg, 1 byte) - precision not important, so divide by 2
            // use 255 for unset
            for (int i = 0; i < Snapshots.Count; i++)
            {
                if (Single.IsNaN(Snapshots[i].Heading))
                {
                    writer.Write((byte)255);
                    continue;
                }

                // Stored in 2° steps: 271.4 rounds to 271, and integer division gives byte 135,
                // which reads back as 270.
                int encoded = Convert.ToInt32(Snapshots[i].Heading % 360);
                writer.Write((byte)(encoded / 2));
            }

            // speed (for 65535 kmh, 2 byte) - precision important to just 1kmh
            for (int i = 0; i < Snapshots.Count; i++) 
            {
                if (Single.IsNaN(Snapshots[i].Speed))
                {
                    writer.Write(UInt16.MaxValue);
                    continue;
                }

                // Convert.ToUInt16 rounds to the nearest whole number and throws OverflowException
                // outside 0 to 65535. A stored 65535 reads back as NaN.
                writer.Write(Convert.ToUInt16(Snapshots[i].Speed));
            }

            // position (float (4 byte) deg for lat and lon (they are ~100cm resolution at these resolutions) and 
            // altitude (float, 4 byte) for 100000m and ~10cm precision at that resolution)
            for (int i = 0; i < Snapshots.Count; i++)
            {
                // Latitude is written before longitude; the reader passes the second value first
                // to the EarthPosition constructor.
                writer.Write(Snapshots[i].Position.LatitudeInDegrees);
                writer.Write(Snapshots[i].Position.LongitudeInDegrees);
                writer.Write(Snapshots[i].Altitude);
            }
        }

        /// <summary>
        /// Returns null if the magic number does not match or if the count is negative or larger
        /// than the bytes left could hold. Each column is read in one block and copied into a typed
        /// array before the snapshots are rebuilt. A heading byte of 255 becomes NaN, otherwise the
        /// byte is doubled; a speed of 65535 becomes NaN.
        /// </summary>
        private static FlightLog DeserializeFromBinary(Stream stream, bool fast)
        {
            // UTF-8 matches BinaryWriter's default encoding, so ReadString decodes the notes the
            // way Serialize wrote them.
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);

            int magicNumber = reader.ReadInt32();
            if (magicNumber != MagicNumber)
            {
                return null;
            }
            // Read only to move past it.
            int version = reader.ReadInt32();

            string notes = reader.ReadString();
            DateTime logStartTime = DateTime.FromFileTimeUtc(reader.ReadInt64());
            int count = reader.ReadInt32();

            // 4 + 1 + 2 + 12 = 19 bytes per snapshot. Example: 1900 bytes left after the header
            // allow a count of at most 100.
            const int bytesPerSnapshot = sizeof(Int32) + sizeof(byte) + sizeof(UInt16) + 3 * sizeof(Single);
            if (count < 0 || count > (stream.Length - stream.Position) / bytesPerSnapshot)
            {
                return null;
            }

            // read direct into memory

            int[] movingTimes = new int[count];
            byte[] temp = reader.ReadBytes(movingTimes.Length * sizeof(Int32));
            Buffer.BlockCopy(temp, 0, movingTimes, 0, temp.Length);

            byte[] headings = reader.ReadBytes(count);

            ushort[] movingSpeeds = new ushort[count];
            temp = reader.ReadBytes(movingSpeeds.Length * sizeof(UInt16));
            Buffer.BlockCopy(temp, 0, movingSpeeds, 0, temp.Length);

            float[] movingPositions = new float[count * 3];
            temp = reader.ReadBytes(movingPositions.Length * sizeof(Single));
            Buffer.BlockCopy(temp, 0, movingPositions, 0, temp.Length);

            // don't return until we've read all the data, so as to maximise chances of unlocking the
            // file properly

            // reconstitute it in one go;
            FlightLogSnapshot[] list = new FlightLogSnapshot[count];

            int movingPositionIndex = 0;
            for (int i = 0; i < count; i++)
            {
                FlightLogSnapshot log = new FlightLogSnapshot
                                        {
                                            Position = new EarthPosition(movingPositions[movingPositionIndex + 1],
                                                                         movingPositions[movingPositionIndex]),
                                            Altitude = movingPositions[movingPositionIndex + 2],
                                            ElapsedTime = movingTimes[i],
                                            Heading = headings[i] == 255 ? Single.NaN : headings[i] * 2,
                                            Speed = movingSpeeds[i] == UInt16.MaxValue ? Single.NaN : movingSpeeds[i]
                                        };
                movingPositionIndex += 3;
                list[i] = log;
            }

            return new FlightLog(new List<FlightLogSnapshot>(list), logStartTime) { Notes = notes };
        }

        public static FlightLog DeserializeOnlyTokenInformation(string file)
        {
            return DeserializeUnknownFormat(file, true);
        }

        public static FlightLog Deserialize(string file)
        {
            return DeserializeUnknownFormat(file, false);
        }

        /// <summary>
        /// Files shorter than four bytes give null. A matching header goes to the binary reader;
        /// anything else goes to the CSV reader, and text with fewer than two snapshots gives null.
        /// </summary>
        private static FlightLog DeserializeUnknownFormat(string file, bool fast)
        {
            using (Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                if (stream.Length < 4) { return null; }

                byte[] start = new byte[4];
                stream.Read(start, 0, start.Length);
                // Rewinds so the chosen reader starts at the magic number or the first text byte.
                stream.Seek(0, SeekOrigin.Begin);

                // check if it's csv format by comparing with the magic 
                // number of our own format
                if (start[0] == (MagicNumber & 0x000000ff) &&
                    start[1] == ((MagicNumber & 0x0000ff00) >> 08) &&
                    start[2] == ((MagicNumber & 0x00ff0000) >> 16) &&
                    start[3] == ((MagicNumber & 0xff000000) >> 24))
                {

                    FlightLog log = DeserializeFromBinary(stream, fast);
                    if (log == null) { return null; }
                    log.Identifier = Path.GetFileName(file);
                    return log;
                }
                
                FlightLog fromText = DeserializeFromText(stream, fast, file);
                if (fromText == null || fromText.Snapshots.Count < 2) { return null; }
                
                if (fast == false)
                {
                    // Closed before Serialize reopens the same path with FileMode.Create; the
                    // using block then disposes a stream that is already closed.
                    stream.Close();

                    // since it's not in a supported format, save it back to it in a supported one ASAP
                    fromText.Serialize(file);
                }
                return fromText;
            }
        }

        /// <summary>
        /// On a fast read of a file of 500 bytes or more, only the first and last 200 bytes are
        /// parsed, each trimmed to whole CRLF-ended lines; since 500 &gt; 400, the two windows
        /// cannot overlap. Otherwise the whole stream is read. Rows starting with '#' carry
        /// key=value metadata, and only START is used; any other row must hold elapsed
        /// milliseconds, a position, heading, speed and altitude, with the literal NaN for missing
        /// values.
        /// </summary>
        private static FlightLog DeserializeFromText(Stream stream, bool fast, string filename)
        {
            string csvText;
            if (fast && stream.Length >= 500)
            {
                // optimisation - since we don't need the whole of a CSV to highlight it's not one 
                // of ours, just read the beginning of it to work that out

                byte[] buffer = new byte[200]; // hundred might be enough, but we've seen some funky logs out there
                stream.Read(buffer, 0, buffer.Length); // assume that if we can open the whole thing, we can 
                                                       // open and read from it!

                string beginning;
                // Skips a UTF-8 byte order mark so it doesn't end up in the first field.
                if (buffer[0] == 0xef && buffer[1] == 0xbb && buffer[2] == 0xbf)
                {
                    // might contain a byte order mark
                    beginning = Encoding.UTF8.GetString(buffer, 3, buffer.Length - 3);
                }
                else
                {
                    beginning = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                }

                // trim date part from the ending in case it is sucked from that in a 
                // filename
                beginning = beginning.Substring(0, beginning.LastIndexOf("\r\n") + 2);

                // load one clean line from the end
                stream.Seek(stream.Length - 200, SeekOrigin.Begin);
                stream.Read(buffer, 0, buffer.Length);
                string ending = Encoding.UTF8.GetString(buffer, 0, buffer.Length);

                // cut off any bits hanging between
                ending = ending.Substring(ending.IndexOf("\r\n") + 2);

                csvText = beginning + ending;
            }
            else
            {
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                csvText = reader.ReadToEnd();
            }

            IEnumerable<string[]> csv = Csv.ParseCsv(csvText);

            // The default start time; a START metadata row replaces it.
            DateTime startTime = GetFlightLogDateFromFilename(filename);

            List<FlightLogSnapshot> snapshots = new List<FlightLogSnapshot>();
            foreach (string[] bits in csv)
            {
                if (bits.Length == 0)
                {
                    continue;
                }

                if (bits[0].StartsWith("#")) // metadata!
                {
                    // The row is joined back with commas, because the CSV split may have cut the
                    // value at a comma, and the leading '#' is removed.
                    string md = string.Join(",", bits).Substring(1);
                    if (md.IndexOf('=') != -1)
                    {
                        string key = md.Substring(0, md.IndexOf('='));
                        string value = md.Substring(md.IndexOf('=') + 1);

                        switch (key)
                        {
                            case "START":
                                // ParseExact throws on a malformed value, and nothing here catches
                                // it, so the load fails.
                                startTime = DateTime.ParseExact(value, "yyyyMMddHHmmss",
                                                                CultureInfo.InvariantCulture, DateTimeStyles.None);
                                startTime = DateTime.SpecifyKind(startTime, DateTimeKind.Utc);
                                break;
                        }
                    }
                }
                else
                {
                    FlightLogSnapshot snapshot = new FlightLogSnapshot();
                    // A malformed number, a row with fewer than five fields or an unknown position
                    // throws here, and the exception reaches the caller of Deserialize.
                    snapshot.ElapsedTime = Int32.Parse(bits[0], CultureInfo.InvariantCulture);
                    snapshot.Position = EarthPosition.Parse(bits[1]);
                    snapshot.Heading = bits[2] == "NaN" ? Single.NaN : Single.Parse(bits[2], CultureInfo.InvariantCulture);
                    snapshot.Speed = bits[3] == "NaN" ? Single.NaN : Single.Parse(bits[3], CultureInfo.InvariantCulture);
                    snapshot.Altitude = bits[4] == "NaN" ? Single.NaN : Single.Parse(bits[4], CultureInfo.InvariantCulture);
                    if (snapshot.Position == EarthPosition.Unknown)
                    {
                        throw new Exception();
                    }

                    snapshots.Add(snapshot);
                }
            }
            return new FlightLog(snapshots, startTime) { Identifier = Path.GetFileName(filename) };
        }

        /// <summary>
        /// Allow display of this flight log on a map?
        /// </summary>
        /// <param name="flightLog">The flight log in question.</param>
        /// <returns>True if the log passes the minimum points and distance travelled checks.</returns>
        public static bool AllowDisplayOnMap(FlightLog flightLog)
        {
            // FlightDistance fills both caches as a side effect.
            return (flightLog.Snapshots.Count >= 3 && flightLog.FlightDistance >= 1);
        }

        /// <summary>
        /// Looks in the name, without its extension, for exactly twelve digits standing on their
        /// own and reads them as yyyyMMddHHmm in UTC; digits joined to letters or underscores don't
        /// match, because \b needs a non-word neighbour. Without a match, it returns the earlier of
        /// the file's UTC creation and last-write times.
        /// </summary>
        public static DateTime GetFlightLogDateFromFilename(string filename)
        {
            Match dateMatch = Regex.Match(Path.GetFileNameWithoutExtension(filename), @"\b([0-9]{12})\b");
            DateTime logDate;
            if (dateMatch.Success && DateTime.TryParseExact(dateMatch.Value, "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out logDate))
            {
                logDate = DateTime.SpecifyKind(logDate, DateTimeKind.Utc);
                return logDate;
            }

            DateTime creation = File.GetCreationTimeUtc(filename);
            DateTime modification = File.GetLastWriteTimeUtc(filename);
            return creation < modification ? creation : modification;
        }

        /// <summary>
        /// Throws if the second log starts before the first one stops. The second log's times are
        /// moved by the gap between the two start times: a start one hour later adds 3600000 ms to
        /// each time. Cumulative distance is not copied, because the new log computes it again, and
        /// notes are not carried over; the new log also takes the next colour.
        /// </summary>
        public static FlightLog Merge(FlightLog first, FlightLog second)
        {
            if (second.LogStartTime < first.LogStopTime) { throw new InvalidOperationException(); }

            List<FlightLogSnapshot> snapshots = new List<FlightLogSnapshot>(first.Snapshots);
            int offset = (int)(second.LogStartTime - first.LogStartTime).TotalMilliseconds;
            foreach (FlightLogSnapshot snapshot in second.Snapshots)
            {
                snapshots.Add(new FlightLogSnapshot
                              {
                                  ElapsedTime = snapshot.ElapsedTime + offset, 
                                  Position = snapshot.Position, 
                                  Altitude = snapshot.Altitude, 
                                  Speed = snapshot.Speed, 
                                  Heading = snapshot.Heading,
                              });
            }

            return new FlightLog(snapshots, first.LogStartTime);
        }
    }
}
