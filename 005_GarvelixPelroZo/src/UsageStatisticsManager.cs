/*
 * Records which features were used on each UTC day and uploads finished days to the server.
 * RegisterFeatureUseInPeriod adds to a cached UsageStatistics for today and marks it dirty. Flush
 * writes that container to a per-day file under a Usage folder in the settings path, and
 * StateSerialization.SaveState calls Flush on each save. A 30-second timer, gated by
 * nextUploadCheck, sends the oldest earlier-day file, and deletes it once the server accepts it or
 * rejects it as a bad request. UsageStatistics holds the feature set and its binary file format.
 */
using Garvelix.Aviation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Garvelix.PelroZo
{
    class UsageStatisticsManager
    {
        private object sync = new object();

        private ConnectivityQueue connectivity;
        private string path;
        private IndependentTimer uploadTimer;
        /// <summary>
        /// Earliest UTC time the next upload attempt may run. It is one hour after a failure to
        /// list files, 5 minutes after finding none or after the last upload, and one minute after
        /// an upload failure or while more files remain.
        /// </summary>
        private DateTime nextUploadCheck;

        private UsageStatistics cachedStatistics;
        private DateTime cachedStatisticsDate;
        /// <summary>
        /// Set by RegisterFeatureUseInPeriod and cleared by Flush, even when the write fails.
        /// </summary>
        private bool dirty;

        public UsageStatisticsManager(ConnectivityQueue connectivity, string settingsPath)
        {
            this.connectivity = connectivity;
            this.path = Path.Combine(settingsPath, "Usage");
            this.uploadTimer = new IndependentTimer(TimeSpan.FromSeconds(30));
            this.uploadTimer.Tick += OnUploadTimerTick;
            this.uploadTimer.Start();
        }

        // Careful - async void calls can bring the app down
        private async void OnUploadTimerTick(object sender, EventArgs e)
        {
            // A missing device login also skips the tick without moving nextUploadCheck, so it is
            // retried every 30 seconds.
            if (connectivity.Offline || connectivity.Connectivity.Licensing.DeviceLogin == null)
            {
                return;
            }

            if (DateTime.UtcNow < nextUploadCheck)
            {
                return;
            }

            List<string> pendingLogs;
            try
            {
                // GatherPendingLogs is lazy, so the directory is only read here, inside the try.
                pendingLogs = new List<string>(GatherPendingLogs());
                // Oldest date first, so days are uploaded in order; names that do not parse sort
                // as DateTime.MinValue and come first.
                pendingLogs.Sort(delegate (string s1, string s2)
                {
                    return GetDateFromUsageLogFilename(s1).CompareTo(GetDateFromUsageLogFilename(s2));
                });
            }
            catch
            {
                nextUploadCheck = DateTime.UtcNow.AddHours(1);
                return;
            }

            if (pendingLogs.Count == 0)
            {
                // Default to no more than one check every 5 minutes
                nextUploadCheck = DateTime.UtcNow.AddMinutes(5);
                return;
            }

            // Stopping the timer during the await stops later ticks from starting a second upload
            // at the same time.
            uploadTimer.Stop();

            try
            {
                // Only one file is sent per tick; the rest wait for the later ticks that
                // nextUploadCheck allows.
                await UploadAndDeleteUsageLog(pendingLogs[0]);
            }
            catch
            {
                // Default to no more than one check every minute if we get an upload failure
                nextUploadCheck = DateTime.UtcNow.AddMinutes(1);

                uploadTimer.Start();
                return;
            }

            // Since we're doing the upload on the main message queue, don't have too long
            // a gap between uploads so as not to clog things up.
            nextUploadCheck = DateTime.UtcNow.AddMinutes(pendingLogs.Count > 1 ? 1 : 5);
            uploadTimer.Start();
        }

        private async Task UploadAndDeleteUsageLog(string logfile)
        {
            DateTime usageDate = GetDateFromUsageLogFilename(logfile);

            ServerQuery query = new ServerQuery(InternetConnectivity.GetUrlForApi("Usage/PostRawUsage?date=" + usageDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)), null);
            query.UploadBytes = File.ReadAllBytes(logfile);

            ServerQueryFinishedEventArgs e = await query.ExecuteAsync(connectivity.Connectivity, false);
            // Any other failed result that does not throw keeps the file for a later attempt, and
            // the caller schedules that attempt like a success.
            if (e.Success)
            {
                // OK
                FileSystem.DeleteFile(logfile);
            }
            else
            {
                var exception = e.Exception as HttpStatusCodeException;
                if (exception != null && exception.StatusCode == HttpStatusCode.BadRequest)
                {
                    // File was extremely corrupt, so don't break the rest of the process
                    FileSystem.DeleteFile(logfile);
                }
            }
        }

        private IEnumerable<string> GatherPendingLogs()
        {
            if (!Directory.Exists(path))
            {
                yield break;
            }

            foreach (string file in Directory.GetFiles(path, "*.usage"))
            {
                DateTime fileDateExclusive = GetDateFromUsageLogFilename(file);
                // Today's file is skipped because it is still being written; only earlier UTC days
                // are uploaded.
                if (fileDateExclusive >= DateTime.UtcNow.Date)
                {
                    continue;
                }

                yield return file;
            }
        }

        private static DateTime GetDateFromUsageLogFilename(string file)
        {
            // usage-2016-04-28.usage
            string name = Path.GetFileNameWithoutExtension(file);
            // The date is the 10 characters after the 6-character "usage-" prefix, so for
            // "usage-2016-04-28" Substring(6, 10) gives "2016-04-28"; names that are shorter or do
            // not parse give DateTime.MinValue.
            if (name.Length < 16 || !DateTime.TryParseExact(name.Substring(6, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
            {
                return DateTime.MinValue;
            }

            // Marked UTC to match files named from DateTime.UtcNow.Date in GetFileForDate.
            dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            return dt;
        }

        /// <summary>
        /// Returns today's container, loading it from today's file if one exists. If the file is
        /// unreadable or has a bad format, it starts empty, and the next Flush overwrites that
        /// file.
        /// </summary>
        private UsageStatistics GetCurrentContainer()
        {
            lock (sync)
            {
                if (cachedStatistics != null)
                {
                    // Need to force reload for new day
                    if (cachedStatisticsDate != DateTime.UtcNow.Date)
                    {
                        // On a new day, the previous day's data is flushed to its own file before
                        // today's container is loaded.
                        DestroyCurrentContainer();
                    }
                }

                if (cachedStatistics == null)
                {
                    cachedStatisticsDate = DateTime.UtcNow.Date;

                    string filename = GetFileForDate(cachedStatisticsDate);
                    try
                    {
                        if (File.Exists(filename))
                        {
                            using (FileStream fileStream = File.OpenRead(filename))
                            {
                                cachedStatistics = UsageStatistics.Deserialize(fileStream);
                            }
                        }
                        else
                        {
                            cachedStatistics = new UsageStatistics();
                        }
                    }
                    catch
                    {
                        cachedStatistics = new UsageStatistics();
                    }
                }

                return cachedStatistics;
            }
        }

        public void Flush()
        {
            // Writes only when something was registered since the last Flush; a null container has
            // nothing to save.
            if (cachedStatistics != null && dirty)
            {
                string filename = GetFileForDate(cachedStatisticsDate);

                try
                {
                    // Creates the Usage folder on the first write.
                    Directory.CreateDirectory(Path.GetDirectoryName(filename));

                    using (SwitchedFileStream2 stream2 = new SwitchedFileStream2(filename))
                    {
                        cachedStatistics.Serialize(stream2.Stream);
                        stream2.NotifySuccess();
                    }
                }
                catch
                {

                }

                dirty = false;
            }
        }

        private string GetFileForDate(DateTime date)
        {
            return Path.Combine(path, "usage-" + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".usage");
        }

        private void DestroyCurrentContainer()
        {
            Flush();

            cachedStatistics = null;
            // Clearing the date as well as the container makes the next GetCurrentContainer call
            // load a fresh one.
            cachedStatisticsDate = DateTime.MinValue;
        }

        public void RegisterFeatureUseInPeriod(UsageFeature feature)
        {
            GetCurrentContainer().RegisterFeatureUseInPeriod(feature);
            dirty = true;
        }
    }

    /// <summary>
    /// A set of feature codes, so each feature counts once per period however often it is used. The
    /// file holds an int32 magic value, an int32 count, and one uint16 per feature, written by
    /// BinaryWriter in little-endian order.
    /// </summary>
    public class UsageStatistics
    {
        private const int Magic = 0x0BCEB082;

        private object sync = new object();

        private HashSet<UsageFeature> featureUsage;

        public UsageStatistics()
        {
            this.featureUsage = new HashSet<UsageFeature>();
        }

        public HashSet<UsageFeature> FeatureUsage
        {
            get { return featureUsage; }
        }

        public static UsageStatistics Deserialize(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);

            // Check size of file
            if (stream.Length < 8)
            {
                throw new NotSupportedException();
            }

            // Check magic number
            if (reader.ReadInt32() != Magic)
            {
                throw new NotSupportedException();
            }

            // Determine number of items we are reading
            int numItems = reader.ReadInt32();
            // The length must match the header exactly; for example, 3 features need 8 + 3 × 2 =
            // 14 bytes, and anything else is rejected.
            if (stream.Length != 8 + numItems * 2)
            {
                throw new NotSupportedException();
            }

            // Read each item
            UsageStatistics stats = new UsageStatistics();
            for (int i = 0; i < numItems; i++)
            {
                UsageFeature feature = (UsageFeature)reader.ReadUInt16();
                stats.featureUsage.Add(feature);
            }

            return stats;
        }

        public void RegisterFeatureUseInPeriod(UsageFeature feature)
        {
            lock (sync)
            {
                featureUsage.Add(feature);
            }
        }

        public void Serialize(Stream stream)
        {
            // The writer is not disposed, so the stream stays open for the caller.
            BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.UTF8);

            writer.Write(Magic);

            // Holding the lock over the count and the items keeps the written count equal to the
            // number of items that follow.
            lock (sync)
            {
                // Write out each feature in the hash set
                writer.Write(featureUsage.Count);
                foreach (UsageFeature feature in featureUsage)
                {
                    writer.Write((UInt16)feature);
                }
            }
        }
    }
}
