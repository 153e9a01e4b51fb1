/*
 * Gives the planning code one set of file operations for a SkyDemon device, however the device is
 * reached. GenericFileManagerBase declares the operations and a TransferProgress event.
 * RapiFileManager passes each call to an OpenNETCF RAPI connection and re-raises that connection's
 * progress. Win32FileManager maps device paths onto a removable drive by putting a drive string in
 * front of them and uses System.IO. Callers pick a subclass, pass device-style paths such as
 * \Data\x.skydata, and dispose the manager when done; only the RAPI variant holds a connection
 * that Dispose releases.
 */
using System;
using System.Collections.Generic;
using OpenNETCF.Desktop.Communication;
using System.IO;

namespace Garvelix.PelroZo.Planning
{
    abstract class GenericFileManagerBase : IDisposable
    {
        public abstract void CreateDeviceDirectory(string path);
        public abstract void CopyFileToDevice(string localPath, string remotePath, bool overwrite);
        public abstract void CopyFileFromDevice(string localPath, string remotePath, bool overwrite);
        public abstract DateTime GetDeviceFileModified(string remotePath);
        public abstract long GetDeviceFileSize(string remotePath);
        public abstract void SetDeviceFileModified(string remotePath, DateTime modified);
        public abstract bool DoesDeviceDirectoryExist(string remotePath);
        public abstract bool DoesDeviceFileExist(string remotePath);
        public abstract void DeleteDeviceFile(string remotePath);
        public abstract string[] EnumFiles(string remotePath, string pattern);
        public abstract Stream OpenFileForReading(string remotePath);

        /// <summary>
        /// Handlers receive transfer progress and can set Cancel on the arguments;
        /// SkyDemonMobileInteraction uses this to cut reads short.
        /// </summary>
        public event EventHandler<TransferProgressEventArgs> TransferProgress;

        protected GenericFileManagerBase()
        {
        }

        /// <summary>
        /// The null check keeps a raise with no subscribers from throwing NullReferenceException.
        /// </summary>
        protected virtual void OnTransferProgress(TransferProgressEventArgs e)
        {
            if (TransferProgress != null)
            {
                TransferProgress.Invoke(this, e);
            }
        }

        #region IDisposable Members

        public virtual void Dispose()
        {
        }

        #endregion
    }

    class RapiFileManager : GenericFileManagerBase
    {
        RAPI rapi;

        /// <summary>
        /// Takes ownership of the given RAPI: it subscribes before connecting so progress from any
        /// later transfer is forwarded, and Dispose later disconnects and disposes this same
        /// instance.
        /// </summary>
        public RapiFileManager(RAPI rapi)
        {
            this.rapi = rapi;
            rapi.TransferProgress += new EventHandler<TransferProgressEventArgs>(OnRapiTransferProgress);
            rapi.Connect();
        }

        public RAPI Rapi
        {
            get
            {
                return rapi;
            }
        }

        private void OnRapiTransferProgress(object sender, TransferProgressEventArgs e)
        {
            OnTransferProgress(e);
        }

        #region GenericFileManager Members

        public override void Dispose()
        {
            // A new delegate for the same instance method compares equal to the one added in the
            // constructor, so this removes it.
            rapi.TransferProgress -= new EventHandler<TransferProgressEventArgs>(OnRapiTransferProgress);
            rapi.Disconnect();
            rapi.Dispose();
        }

        #endregion

        #region FileManagerBase Members

        /// <summary>
        /// Copies the whole file into memory, then rewinds to position 0 because the copy leaves
        /// the position at the end and a reader would otherwise see no data.
        /// </summary>
        public override Stream OpenFileForReading(string remotePath)
        {
            MemoryStream deviceStream = new MemoryStream();

            Rapi.CopyStreamFromDevice(deviceStream, remotePath);

            deviceStream.Seek(0, SeekOrigin.Begin);
            return deviceStream;
        }

        public override void CreateDeviceDirectory(string path)
        {
            rapi.CreateDeviceDirectory(path);
        }

        public override void CopyFileFromDevice(string localPath, string remotePath, bool overwrite)
        {
            rapi.CopyFileFromDevice(localPath, remotePath, overwrite);
        }

        public override void CopyFileToDevice(string localPath, string remotePath, bool overwrite)
        {
            rapi.CopyFileToDevice(localPath, remotePath, overwrite);
        }

        public override DateTime GetDeviceFileModified(string remotePath)
        {
            return rapi.GetDeviceFileTime(remotePath, RAPI.RAPIFileTime.LastModifiedTime);
        }

        public override long GetDeviceFileSize(string remotePath)
        {
            return rapi.GetDeviceFileSize(remotePath);
        }

        public override void SetDeviceFileModified(string remotePath, DateTime modified)
        {
            rapi.SetDeviceFileTime(remotePath, RAPI.RAPIFileTime.LastModifiedTime, modified);
        }

        /// <summary>
        /// Answers through the same DeviceFileExists query that DoesDeviceFileExist uses.
        /// </summary>
        public override bool DoesDeviceDirectoryExist(string remotePath)
        {
            return rapi.DeviceFileExists(remotePath);
        }

        public override bool DoesDeviceFileExist(string remotePath)
        {
            return rapi.DeviceFileExists(remotePath);
        }

        public override void DeleteDeviceFile(string remotePath)
        {
            rapi.DeleteDeviceFile(remotePath);
        }

        /// <summary>
        /// The RAPI enumeration yields bare file names, so each is joined back onto remotePath; for
        /// \Data and *.skydata, a hit named a.skydata comes back as \Data\a.skydata.
        /// </summary>
        public override string[] EnumFiles(string remotePath, string pattern)
        {
            List<string> files = new List<string>();

            foreach (FileInformation info in rapi.EnumFiles(Path.Combine(remotePath, pattern)))
            {
                files.Add(Path.Combine(remotePath, info.FileName));
            }

            return files.ToArray();
        }

        #endregion
    }

    class Win32FileManager : GenericFileManagerBase
    {
        private string drive;

        /// <summary>
        /// Expects a two-character drive such as E:; a string of any other length throws
        /// ArgumentException.
        /// </summary>
        public Win32FileManager(string drive)
        {
            if (drive.Length != 2)
                throw new ArgumentException("drive");

            this.drive = drive;
        }

        public string Drive
        {
            get
            {
                return drive;
            }
        }

        /// <summary>
        /// This is plain concatenation, so virtualPath must start with a backslash: E: plus \Data
        /// gives E:\Data, but E: plus Data gives E:Data, which is relative to that drive's current
        /// directory.
        /// </summary>
        public string GetRealPath(string virtualPath)
        {
            return drive + virtualPath;
        }

        #region FileManagerBase Members

        public override Stream OpenFileForReading(string remotePath)
        {
            return new FileStream(GetRealPath(remotePath), FileMode.Open, FileAccess.Read);
        }

        public override void CreateDeviceDirectory(string path)
        {
            Directory.CreateDirectory(GetRealPath(path));
        }

        public override void CopyFileFromDevice(string localPath, string remotePath, bool overwrite)
        {
            File.Copy(GetRealPath(remotePath), localPath, overwrite);
        }

        /// <summary>
        /// File.Copy fails on a read-only destination even with overwrite set, so the flag is
        /// cleared first while the other attributes are kept.
        /// </summary>
        public override void CopyFileToDevice(string localPath, string remotePath, bool overwrite)
        {
            string fullFileName = GetRealPath(remotePath);
            if (File.Exists(fullFileName))
            {
                FileAttributes attributes = File.GetAttributes(fullFileName);
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // Make file writable
                    attributes &= ~FileAttributes.ReadOnly;
                    File.SetAttributes(fullFileName, attributes);
                }
            }

            File.Copy(localPath, fullFileName, overwrite);
        }

        /// <summary>
        /// Times are read and written in UTC, so a value from GetDeviceFileModified can be passed
        /// back to SetDeviceFileModified unchanged.
        /// </summary>
        public override DateTime GetDeviceFileModified(string remotePath)
        {
            return File.GetLastWriteTimeUtc(GetRealPath(remotePath));
        }

        public override long GetDeviceFileSize(string remotePath)
        {
            return new FileInfo(GetRealPath(remotePath)).Length;
        }

        public override void SetDeviceFileModified(string remotePath, DateTime modified)
        {
            File.SetLastWriteTimeUtc(GetRealPath(remotePath), modified);
        }

        public override bool DoesDeviceDirectoryExist(string remotePath)
        {
            return Directory.Exists(GetRealPath(remotePath));
        }

        public override bool DoesDeviceFileExist(string remotePath)
        {
            return File.Exists(GetRealPath(remotePath));
        }

        public override void DeleteDeviceFile(string remotePath)
        {
            File.Delete(GetRealPath(remotePath));
        }

        /// <summary>
        /// Directory.GetFiles returns full paths such as E:\Data\a.skydata; dropping the first
        /// Drive.Length characters yields the device path \Data\a.skydata, the same form the RAPI
        /// variant returns.
        /// </summary>
        public override string[] EnumFiles(string remotePath, string pattern)
        {
            string[] files = Directory.GetFiles(GetRealPath(remotePath), pattern);
            string[] deviceFiles = new string[files.Length];
            for (int i = 0; i < files.Length; i++)
                deviceFiles[i] = files[i].Substring(Drive.Length);

            return deviceFiles;
        }

        #endregion
    }
}
