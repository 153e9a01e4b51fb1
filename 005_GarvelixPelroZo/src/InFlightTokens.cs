using System;
using System.IO;
using System.Text;
using Garvelix.Aviation;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Helpers for using "in-flight tokens" to try to resolve situations where the user was in flight, activated the GPS
    /// and the app restarted, but the GPS failed to reopen in some way. This provides a way of reopening the GPS without
    /// asking the user.
    /// </summary>
    static class InFlightTokens
    {
        private static string InFlightTokenFile
        {
            get
            {
                return Path.Combine(StorageServices.Instance.SettingsPath, "inflight.token");
            }
        }

        /// <summary>
        /// The token is deleted as soon as it is read, so one token allows at most one automatic
        /// resume attempt, whether or not that attempt succeeds.
        /// </summary>
        public static bool ShouldAutoResume(out string deviceName)
        {
            deviceName = null;
            DateTime lastModified = DateTime.MinValue;
            string contents;

            try
            {
                if (!FileSystem.FileExists(InFlightTokenFile))
                {
                    return false;
                }

                byte[] bytes = File.ReadAllBytes(InFlightTokenFile);
                contents = Encoding.UTF8.GetString(bytes);
                lastModified = FileSystem.GetLastModifiedUtc(InFlightTokenFile);
                FileSystem.DeleteFile(InFlightTokenFile);
            }
            catch
            {
                // Should be fine as there is no token file
                return false;
            }

            try
            {
                // A recently written flight log extends the window, so a long flight whose token
                // is old but whose log is recent can still resume.
                foreach (string file in FileSystem.GetFiles(StorageServices.Instance.LogsPath, "*.flightlog"))
                {
                    DateTime thisModified = FileSystem.GetLastModifiedUtc(file);
                    if (thisModified > lastModified)
                    {
                        lastModified = thisModified;
                    }
                }
            }
            catch
            {
                return false;
            }

            // If it's been more than 10 minutes since the token file was written, or since any flight log was modified,
            // then do not bother trying to reopen, because it will almost certainly fail
            if (DateTime.UtcNow > lastModified.AddMinutes(10))
            {
                return false;
            }

            string[] lines = contents.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Two lines means the token was written by CreateInFlightToken and then marked active
            // by UpdateInFlightToken; a token with only the device name line, where the GPS never
            // opened, does not resume.
            if (lines.Length == 2)
            {
                deviceName = lines[0];
                return true;
            }

            return false;
        }

        public static void CreateInFlightToken(string deviceName)
        {
            try
            {
                // Writes a single line with the device name; UpdateInFlightToken adds the second
                // line once the GPS opens.
                FileSystem.WriteFileContents(InFlightTokenFile, Encoding.UTF8.GetBytes(deviceName + "\r\n"));
            }
            catch
            {
            }
        }

        public static void UpdateInFlightToken(bool gpsDeviceOpen)
        {
            try
            {
                // If the token file is present, we either update it the first time we open it
                // to GPS, or delete it if GPS is closed
                if (FileSystem.FileExists(InFlightTokenFile))
                {
                    if (gpsDeviceOpen)
                    {
                        string contents = Encoding.UTF8.GetString(File.ReadAllBytes(InFlightTokenFile));

                        string[] lines = contents.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        // Only a one-line token is extended, so repeated calls with the GPS open
                        // do not rewrite the file.
                        if (lines.Length == 1)
                        {
                            contents = lines[0] + "\r\nactive";
                            FileSystem.WriteFileContents(InFlightTokenFile, Encoding.UTF8.GetBytes(contents));
                        }
                    }
                    else
                    {
                        FileSystem.DeleteFile(InFlightTokenFile);
                    }
                }
            }
            catch
            {
            }
        }    
    }
}
