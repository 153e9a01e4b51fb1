// A plain stand-in for OpenNETCF.Desktop.Communication, the desktop side of ActiveSync (RAPI) for Windows CE
// handhelds: no handheld is ever attached here. DevicePresent is false, and every call that would reach a
// device fails as it does when none is connected.
using System;
using System.Collections.Generic;
using System.IO;

namespace OpenNETCF.Desktop.Communication
{
	public class RAPI : IDisposable
	{
		public enum RAPIFileTime
		{
			CreateTime,
			LastAccessTime,
			LastModifiedTime
		}

		public enum CeRegistryRoot : uint
		{
			HKEY_LOCAL_MACHINE = 0x80000002
		}

		public event EventHandler<TransferProgressEventArgs> TransferProgress;

		/// <summary>
		/// Always false in this stub, whereas OpenNETCF's DevicePresent reports whether ActiveSync
		/// has a Windows CE device attached.
		/// </summary>
		public bool DevicePresent => false;

		static Exception NoneAttached()
		{
			return new InvalidOperationException("No Windows CE device is connected.");
		}

		/// <summary>
		/// Throws at once in this stub, whereas OpenNETCF's Connect opens a RAPI session with the
		/// attached device.
		/// </summary>
		public void Connect() => throw NoneAttached();

		public void Disconnect()
		{
		}

		public void Dispose()
		{
		}

		public IEnumerable<FileInformation> EnumFiles(string fileName) => throw NoneAttached();

		public bool DeviceFileExists(string remoteFileName) => throw NoneAttached();

		public void CreateDeviceDirectory(string path) => throw NoneAttached();

		public void DeleteDeviceFile(string fileName) => throw NoneAttached();

		public void CopyFileFromDevice(string localFile, string remoteFile, bool overwrite) => throw NoneAttached();

		public void CopyFileToDevice(string localFile, string remoteFile, bool overwrite) => throw NoneAttached();

		public void CopyStreamFromDevice(Stream localStream, string remoteFile) => throw NoneAttached();

		public DateTime GetDeviceFileTime(string fileName, RAPIFileTime whichTime) => throw NoneAttached();

		public void SetDeviceFileTime(string fileName, RAPIFileTime whichTime, DateTime time) => throw NoneAttached();

		public long GetDeviceFileSize(string fileName) => throw NoneAttached();

		public string GetDeviceSystemFolderPath(SystemFolders folder) => throw NoneAttached();

		public string GetDeviceShortcutTarget(string shortcutFile) => throw NoneAttached();

		public void CreateDeviceShortcut(string shortcutFile, string target) => throw NoneAttached();

		public void CreateProcess(string applicationName) => throw NoneAttached();

		public void GetDeviceMemoryStatus(out MEMORYSTATUS status) => throw NoneAttached();

		public uint OpenDeviceRegistryKey(CeRegistryRoot root, string subKey) => throw NoneAttached();

		public object QueryRegistryKeyValue(uint key, string valueName) => throw NoneAttached();

		public void CloseDeviceRegistryKey(uint key) => throw NoneAttached();
	}

	public class FileInformation
	{
		public string FileName { get; set; }

		public int FileAttributes { get; set; }
	}

	public enum SystemFolders
	{
		Programs = 2,
		CSIDL_PROGRAMS = 2
	}

	public struct MEMORYSTATUS
	{
		public int dwTotalPhys;
	}

	/// <summary>
	/// Progress of a file copy; a handler sets Cancel to stop the copy.
	/// </summary>
	public class TransferProgressEventArgs : EventArgs
	{
		public TransferProgressEventArgs(int bytesTransferred)
		{
			this.BytesTransferred = bytesTransferred;
		}

		public int BytesTransferred { get; }

		public bool Cancel { get; set; }
	}
}
