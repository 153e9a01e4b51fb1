/*
 * Records a live flight by keeping the start position and, for each valid fix, adding to the
 * distance flown and to a position list. Between Go and Stop, it also writes each fix as a
 * comma-separated line to a log file. Go opens that file under a name built from the nearest
 * waypoint to the start, an "Unknown" finish and the start time. Stop closes the file and renames
 * it using the nearest waypoint to the last position. Takeoff, landing and stop times stay at
 * DateTime.MinValue until their Notify methods run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Analysis;
using Garvelix.Aviation;
using System.Globalization;
using System.Threading;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo.Navigation
{
    public class LiveFlightLog
    {
        EarthPosition startPosition;

        DateTime logStartTime, takeoffTime, landingTime, logStopTime;

        public LiveFlightLog(EarthPosition startPosition)
        {
            this.startPosition = startPosition;
            // The start position is both the first list entry and the reference point for the
            // first distance step in NotifyPosition. The capacity of 180 only sizes the initial
            // list, which can still grow.
            positions = new List<EarthPosition>(180);
            positions.Add(startPosition);
            lastPosition = startPosition;
        }

        internal void Go(WaypointManager waypointManager)
        {

            // This time is written in the header and also serves as the zero point for the
            // millisecond offset on every logged line, so Go must run before offsets mean
            // anything.
            logStartTime = DateTime.UtcNow;
            startWaypointName = GetWaypointName(waypointManager, startPosition);
            if (startWaypointName == null)
            {
                startWaypointName = "Unknown";
            }

            // A start waypoint "A" gives "A - Unknown yyyyMMddHHmm.flightlog"; Stop later replaces
            // "Unknown" with the finish waypoint name.
            logFilename = startWaypointName + " - Unknown " + logStartTime.ToString("yyyyMMddHHmm") + ".flightlog";
            logFilename = FileSystem.GetValidFilename(logFilename);
            logFilename = Path.Combine(StorageServices.Instance.LogsPath, logFilename);

            // Passing false for append overwrites any existing file with the same name.
            logStreamWriter = new StreamWriter(logFilename, false, Encoding.UTF8);
            logStreamWriter.Write("#START=" + logStartTime.ToString("yyyyMMddHHmmss") + "\r\n");
        }

        internal void Stop(WaypointManager waypointManager)
        {
            if (logStreamWriter != null)
            {
                try
                {
                    // Errors from Close are swallowed so the rename below still runs.
                    logStreamWriter.Close();
                }
                catch
                { }
                logStreamWriter = null;

                string finishName = GetWaypointName(waypointManager, lastPosition);
                string newName = null;

                if (finishName != null)
                {
                    newName = startWaypointName + " - " + finishName;
                }
                else
                {
                    newName = startWaypointName + " - Unknown";
                }

                // add the start time.
                newName += " " + logStartTime.ToString("yyyyMMddHHmm");

                // do the rename.
                if (newName != null && newName != Path.GetFileNameWithoutExtension(logFilename))
                {
                    // Any failure here is swallowed, leaving the log under its opening name.
                    try
                    {
                        Thread.Sleep(100);

                        newName = FileSystem.GetValidFilename(newName);

                        RenameFile(logFilename, Path.Combine(Path.GetDirectoryName(logFilename), newName + ".flightlog"));
                    }
                    catch{}
                }

                // With the writer already null, a second Stop call does nothing.
                logFilename = null;

            }
        }
        private void RenameFile(string oldfile, string newfile)
        {
            // If the target exists, numbered suffixes are tried in turn. For example, if
            // "X.flightlog" is taken, it tries "X (1).flightlog", then "X (2).flightlog", until
            // one is free.
            if (oldfile == newfile)
                return;
            if (!File.Exists(newfile))
            {
                File.Move(oldfile, newfile);
                return;
            }
            int i = 1;
            for (; ; ) // only way out is return
            {
                string path = Path.Combine(Path.GetDirectoryName(newfile),
                                           Path.GetFileNameWithoutExtension(newfile)
                                           + " (" + i + ")" + Path.GetExtension(newfile));
                if (!File.Exists(path))
                {
                    File.Move(oldfile, path);
                    return;
                }
                else
                {
                    ++i;
                }
            }
        }

        public static string GetWaypointName(WaypointManager waypointManager, EarthPosition position)
        {
            // Returns null when no nearby waypoint is found; Go and Stop substitute "Unknown".
            Waypoint waypoint = FlightLogSerialization.FindNearestWaypointForFlightLogFilename(waypointManager, position, false);
            if (waypoint == null)
                return null;
            return waypoint.Name;
        }

        string startWaypointName;
        string logFilename;

        StreamWriter logStreamWriter;

        internal void NotifyPosition(NavigationData navigationData)
        {
            // Fixes with an unknown position are ignored completely: they add no distance, no file
            // line and no list entry.
            if (navigationData.Position != EarthPosition.Unknown)
            {
                // Distance is the sum of great-circle legs between successive valid fixes,
                // starting from the constructor's position.
                distanceFlown += GreatCircle.CalculateDistance(lastPosition, navigationData.Position);
                lastPosition = navigationData.Position;

                if (logStreamWriter != null)
                {
                    // Each line has the form offsetMs,position,track,speed,altitude,verticalSpeed.
                    // The numbers use one decimal and invariant culture, so the decimal mark is
                    // always "." whatever the locale.
                    int time = (int)(DateTime.UtcNow - logStartTime).TotalMilliseconds;
                    string line = time.ToString(CultureInfo.InvariantCulture) + ","
                        + navigationData.Position.ToPlainString() + ","
                        + navigationData.Track.ToString("f1", CultureInfo.InvariantCulture) + ","
                        + navigationData.Speed.ToString("f1", CultureInfo.InvariantCulture) + ","
                        + navigationData.Altitude.ToString("f1", CultureInfo.InvariantCulture) + ","
                        + navigationData.VerticalSpeed.ToString("f1", CultureInfo.InvariantCulture);
                    try
                    {
                        logStreamWriter.Write(line + "\r\n");
                        // Flushing after every line keeps the file current. IO errors are dropped
                        // so the fix is still added to the list below.
                        logStreamWriter.Flush();
                    }
                    catch (IOException)
                    {
                    }
                }

                positions.Add(navigationData.Position);
            }
        }

        internal void NotifyLoggingStopped()
        {
            logStopTime = DateTime.UtcNow;
        }

        public EarthPosition StartPosition
        {
            get { return startPosition; }
        }

        public EarthPosition LastPosition
        {
            get { return lastPosition; }
        }

        public double DistanceFlown
        {
            get { return distanceFlown; }
        }

        public DateTime LogStartTime
        {
            get { return logStartTime; }
        }

        internal void NotifyTakeoff()
        {
            takeoffTime = DateTime.UtcNow;
        }

        /// <summary>
        /// UTC time when takeoff identified, otherwise DateTime.MinValue.
        /// </summary>
        public DateTime TakeoffTime
        {
            get { return takeoffTime; }
        }

        internal void NotifyLanding()
        {
            landingTime = DateTime.UtcNow;
        }

        /// <summary>
        /// UTC time when landing identified, otherwise DateTime.MinValue.
        /// </summary>
        public DateTime LandingTime
        {
            get { return landingTime; }
        }

        /// <summary>
        /// UTC time when logging was stopped, Otherwise DateTime.MinValue.
        /// </summary>
        public DateTime LogStopTime
        {
            get { return logStopTime; }
        }

        double distanceFlown;

        EarthPosition lastPosition;

        List<EarthPosition> positions;

        /// <summary>
        /// This returns the live list itself, so changes a caller makes also change the log's list.
        /// </summary>
        public List<EarthPosition> Positions
        {
            get { return positions; }
        }
    }
}
