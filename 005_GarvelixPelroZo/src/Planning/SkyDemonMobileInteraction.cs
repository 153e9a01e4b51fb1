/*
 * Finds a SkyDemon installation on a connected device and reads the chart files installed there.
 * FindSkyDemonMobile tries a RAPI connection first, looking for a SkyDemon shortcut and then
 * searching under a hint path. If that finds nothing, it scans each ready removable drive for
 * skydemon.exe. It returns a file manager of the matching kind and passes the SkyDemon directory
 * back through an out parameter. GetChartsInstalledOnDevice takes that manager and directory,
 * lists Data\*.skydata and hands the start of each file to ChartFile.FromFile. The partial reads
 * come from CopyStreamFromDevice, which caps Win32 reads by length and, on RAPI transfers, sets
 * Cancel once progress passes 1000 bytes.
 */
using System;
using System.Collections.Generic;
using OpenNETCF.Desktop.Communication;
using Garvelix.Aviation.Loaders;
using System.IO;

namespace Garvelix.PelroZo.Planning
{
    static class SkyDemonMobileInteraction
    {
        /// <summary>
        /// Returns an empty list when the Data directory is missing; files for which
        /// ChartFile.FromFile returns null are left out.
        /// </summary>
        public static List<ChartFile> GetChartsInstalledOnDevice(GenericFileManagerBase manager, string skydemonDirectory)
        {
            List<ChartFile> chartFiles = new List<ChartFile>();

            if (!manager.DoesDeviceDirectoryExist(Path.Combine(skydemonDirectory, "Data")))
                // Nothing installed apparently
                return chartFiles;

            // Both managers' EnumFiles return full device paths, so each entry can go straight to
            // the read and to ChartFile.FromFile.
            foreach (string file in manager.EnumFiles(Path.Combine(skydemonDirectory, "Data"), "*.skydata"))
            {
                // Only a prefix of each file is read: up to 1000 bytes on a drive, and on RAPI
                // whatever arrives before the progress handler sets Cancel; the using disposes
                // each memory stream.
                using (Stream stream = CopyStreamFromDevice(manager, file, 1000))
                {
                    ChartFile chartFile = ChartFile.FromFile(file, stream);
                    if (chartFile != null)
                        chartFiles.Add(chartFile);
                }
            }

            return chartFiles;
        }

        /// <summary>
        /// Returns a MemoryStream rewound to 0 that the caller disposes. The abort handler is
        /// attached for the whole call and removed in the finally block, so it does not stay on the
        /// manager after a read or an exception. byteLimit is applied only on the Win32 branch.
        /// </summary>
        public static Stream CopyStreamFromDevice(GenericFileManagerBase manager, string remoteFile, int byteLimit)
        {
            manager.TransferProgress += new EventHandler<TransferProgressEventArgs>(OnAbortTransferProgress);

            try
            {
                // Read file from device
                MemoryStream deviceStream = new MemoryStream();

                RapiFileManager rapiFileManager = manager as RapiFileManager;

                if (rapiFileManager != null)
                {
                    // The copy runs on the inner connection, and RapiFileManager re-raises that
                    // connection's progress on manager.TransferProgress, where the abort handler
                    // listens.
                    rapiFileManager.Rapi.CopyStreamFromDevice(deviceStream, remoteFile);

                    deviceStream.Seek(0, SeekOrigin.Begin);
                    return deviceStream;
                }
                else
                {
                    Win32FileManager win32FileManager = manager as Win32FileManager;

                    if (win32FileManager != null)
                    {
                        using (Stream fileStream = new FileStream(win32FileManager.GetRealPath(remoteFile), FileMode.Open, FileAccess.Read))
                        {
                            // Math.Min sizes the buffer to the smaller of the limit and the file:
                            // with a limit of 1000, a 5000-byte file gets 1000 bytes and a
                            // 300-byte file gets 300.
                            byte[] buffer = new byte[Math.Min(byteLimit, fileStream.Length)];
                            // A single Read may return fewer bytes than requested, so only
                            // bytesRead bytes are written.
                            int bytesRead = fileStream.Read(buffer, 0, buffer.Length);
                            deviceStream.Write(buffer, 0, bytesRead);
                        }

                        deviceStream.Seek(0, SeekOrigin.Begin);
                        return deviceStream;
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }
            }
            finally
            {
                manager.TransferProgress -= new EventHandler<TransferProgressEventArgs>(OnAbortTransferProgress);
            }
        }

        /// <summary>
        /// The threshold is fixed at 1000 whatever byteLimit was passed; Cancel is set once
        /// progress reports more than 1000 bytes.
        /// </summary>
        private static void OnAbortTransferProgress(object sender, TransferProgressEventArgs e)
        {
            if (e.BytesTransferred > 1000)
            {
                e.Cancel = true;
            }
        }

        public static GenericFileManagerBase FindSkyDemonMobile(string hintPath, out string path)
        {
            MobileConnectionResults results;
            return FindSkyDemonMobile(hintPath, out path, out results);
        }

        /// <summary>
        /// RAPI is tried first; any exception there is stored in results.RapiException and the
        /// search moves on to removable drives. Returns null, with path null, when neither route
        /// finds SkyDemon.
        /// </summary>
        public static GenericFileManagerBase FindSkyDemonMobile(string hintPath, out string path, out MobileConnectionResults results)
        {
            path = null;
            results = new MobileConnectionResults();
            try
            {
                using (RAPI rapi = new RAPI())
                {
                    results.RapiDevicePresent = rapi.DevicePresent;
                    if (rapi.DevicePresent)
                    {
                        // Connect is paired with Disconnect in the finally block below, which also
                        // runs on the early return.
                        rapi.Connect();

                        try
                        {
                            path = FindSkyDemonMobile(rapi, hintPath);

                            // The probing RAPI is disposed by the using block, so a fresh RAPI is
                            // handed to RapiFileManager, whose constructor connects it.
                            if (path != null)
                            {
                                // Found SkyDemon
                                return new RapiFileManager(new RAPI());
                            }
                        }
                        finally
                        {
                            rapi.Disconnect();
                        }
                    }
                }
            }
            catch (Exception x)
            {
                results.RapiException = x;
            }

            // Drives that are not ready are skipped, and any exception while searching one drive
            // drops that drive and moves on to the next.
            foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
            {
                if (driveInfo.DriveType == DriveType.Removable && driveInfo.IsReady)
                {
                    try
                    {
                        path = FindSkyDemonMobile(driveInfo.RootDirectory.Name);
                        // A hit such as E:\Programs\SkyDemon is split into drive E: and path
                        // \Programs\SkyDemon\, the form Win32FileManager.GetRealPath expects.
                        if (path != null)
                        {
                            // Found it!
                            string drive = path.Substring(0, 2);

                            path = path.Substring(2);
                            if (!path.EndsWith("\\"))
                                path = path + "\\";

                            return new Win32FileManager(drive);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return null;
        }

        private static string FindSkyDemonMobile(string startPath)
        {
            string skydemon = FindFileRecursive(startPath, "skydemon.exe");
            if (skydemon == null)
                return null;

            return Path.GetDirectoryName(skydemon);
        }

        /// <summary>
        /// Searches depth-first: it checks startPath itself before descending, returns the first
        /// match in the order Directory.GetDirectories lists the subfolders, or returns null.
        /// </summary>
        private static string FindFileRecursive(string startPath, string searchFile)
        {
            if (File.Exists(Path.Combine(startPath, searchFile)))
                return Path.Combine(startPath, searchFile);

            foreach (string directoryPath in Directory.GetDirectories(startPath))
            {
                string prevResult = FindFileRecursive(directoryPath, searchFile);
                if (prevResult != null)
                    return prevResult;
            }

            return null;
        }

        /// <summary>
        /// searchPath must end with a backslash because names are concatenated onto it. Matching is
        /// a case-insensitive substring test, so a name like oldskydemon.exe.bak also matches
        /// skydemon.exe. Returns string.Empty rather than null when nothing matches, and the Length
        /// check in the recursion relies on that.
        /// </summary>
        public static string FindRemoteFile(RAPI rapi, string searchPath, string fileSearchPattern)
        {
            foreach (FileInformation file in rapi.EnumFiles(searchPath + "*"))
            {
                if ((file.FileAttributes & (int)FileAttributes.Directory) == (int)FileAttributes.Directory)
                {
                    string prevPath = FindRemoteFile(rapi, searchPath + file.FileName + "\\", fileSearchPattern);
                    if (prevPath.Length > 0)
                        return prevPath;
                }
                else if (file.FileName.IndexOf(fileSearchPattern, StringComparison.InvariantCultureIgnoreCase) != -1)
                    return searchPath + file.FileName;
            }

            return string.Empty;
        }

        /// <summary>
        /// The first shortcut in the device Programs folder whose name contains SkyDemon and whose
        /// target exists wins; the hint path is searched only if no shortcut qualifies. Returns the
        /// directory holding the found file, or null.
        /// </summary>
        private static string FindSkyDemonMobile(RAPI rapi, string hintPath)
        {
            string foundFile = string.Empty;

            // Do search for SkyDemon shortcut
            string startPath = rapi.GetDeviceSystemFolderPath(SystemFolders.CSIDL_PROGRAMS);
            foreach (FileInformation file in rapi.EnumFiles(Path.Combine(startPath,"*SkyDemon*")))
            {
                string filePath = Path.Combine(startPath, file.FileName);
                string targetPath = rapi.GetDeviceShortcutTarget(filePath);
                if (rapi.DeviceFileExists(targetPath))
                {
                    // target path exists so this shortcut is what we want
                    foundFile = targetPath;
                    break;
                }
            }

            // Otherwise search below the hint path
            if (foundFile.Length == 0)
                foundFile = FindRemoteFile(rapi, hintPath, "skydemon.exe");

            if (foundFile.Length == 0)
                return null;

            return Path.GetDirectoryName(foundFile);
        }
    }

    internal class MobileConnectionResults
    {
        /// <summary>
        /// Filled by FindSkyDemonMobile so a caller can tell whether a RAPI device was seen and why
        /// the RAPI attempt failed, even when a drive was used instead.
        /// </summary>
        public bool RapiDevicePresent;
        public Exception RapiException;
    }
}
