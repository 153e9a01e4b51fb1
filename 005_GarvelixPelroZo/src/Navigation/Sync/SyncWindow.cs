/*
 * Runs a modal progress dialog that brings a connected mobile device up to date with the desktop
 * data. On load, a background thread runs RunScript, a fixed sequence of steps: find or prepare
 * the device folder, refresh program files, copy the license, push sync data, pull flight logs,
 * then push charts, other data and terrain tiles. Most steps call StartTask to reset the labels,
 * do their file work through one GenericFileManagerBase, and report through SetTaskCompleted. A
 * false result ends the sequence. Worker-to-UI updates go through Invoke or BeginInvoke. The
 * shared cancelled flag is set from the UI and polled by the worker between steps and during
 * transfers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using OpenNETCF.Desktop.Communication;

using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using SkyDemonLicense = Garvelix.PelroZo.PelroZoLicense;
using SkyDemonLicensing = Garvelix.PelroZo.PelroZoLicensing;

namespace Garvelix.PelroZo.Navigation.Sync
{
	/// <summary>
	/// A successful run closes itself with DialogResult.OK after tmrClose fires. The Cancel button
	/// or closing the window ends it with Cancel.
	/// </summary>
	internal class SyncWindow : Form
	{
		/// <summary>
		/// The environment is kept because the worker thread later reads its connectivity options
		/// and the managers whose data goes into the sync file.
		/// </summary>
		public SyncWindow(ApplicationEnvironment environment)
		{
			this.environment = environment;

			InitializeComponent();
		}

		/// <summary>
		/// When non-null, RunScript installs exactly these charts instead of running the normal
		/// chart update. It must be set before the form is shown, because the worker reads it.
		/// </summary>
		public List<ChartFile> ChartsToInstall
		{
			get { return installCharts; }
			set { installCharts = value; }
		}

		/// <summary>
		/// Clears the status labels first, then starts DoWork on a separate thread so the UI stays
		/// responsive. IsBackground means the thread does not keep the process alive.
		/// </summary>
		private void InFlightSync_Load(object sender, EventArgs e)
		{
			StartTask(string.Empty);

			Thread background = new Thread(new ThreadStart(DoWork));
			background.IsBackground = true;
			background.Start();
		}

		/// <summary>
		/// Uses the synchronous Invoke so the labels and bar are reset before the step's work
		/// begins. The IsDisposed check covers a form that closed while the call was queued.
		/// </summary>
		private void StartTask(string taskTitle)
		{
			if (cancelled)
				return;

			Invoke(new EventHandler(delegate
			{
				if (!IsDisposed)
				{
					lblStatus.Text = taskTitle;
					lblStatus2.Text = string.Empty;
					pbar.Value = 0;
				}
			}));
		}

		/// <summary>
		/// Shows the name of the file currently being handled, under the task title. Like
		/// StartTask, it waits for the UI thread.
		/// </summary>
		private void ReportTaskDetail(string detail)
		{
			Invoke(new EventHandler(delegate
			{
				if (!IsDisposed)
					lblStatus2.Text = detail;
			}));
		}

		private void SetTaskProgress(int progress, int maximum)
		{
		}

		/// <summary>
		/// Shorthand for an outcome that shows no link.
		/// </summary>
		private void SetTaskCompleted(bool success, string message)
		{
			SetTaskCompleted(success, message, string.Empty, string.Empty);
		}

		/// <summary>
		/// Records one step's outcome. On success it only counts. On failure it hides the
		/// connection label and progress bar, and shows the message. It shows the link only when
		/// hyperlinkText is non-empty.
		/// </summary>
		private void SetTaskCompleted(bool success, string message, string hyperlinkText, string hyperlinkUrl)
		{
			// BeginInvoke needs a window handle, so nothing is posted before the handle exists or
			// once the run is cancelled. The asynchronous post means the worker never waits on
			// this call.
			if (cancelled || !IsHandleCreated)
				return;

			BeginInvoke(new EventHandler(delegate
			{
				if (success)
				{
					++completedSuccessful;
				}
				else
				{
					++completedFailed;

					lblConnectionStatus.Visible = false;
					lblStatus.Text = "Operation Failed";
					lblStatus2.Text = message;

					linkLabel.Visible = hyperlinkText.Length != 0;
					linkLabel.Text = hyperlinkText;
					linkLabel.Tag = hyperlinkUrl;

					pbar.Visible = false;
					// Stretches the detail label down to the Cancel button so long messages fit.
					// With the designer values, a button top of 109 and a label top of 33 give a
					// height of 76. A negative gap is clamped to 0.
					lblStatus2.Height = Math.Max(btnCancel.Bounds.Top - lblStatus2.Top, 0);
				}
			}));
		}

		/// <summary>
		/// Install mode is signalled only by installManager being non-null. It changes the first
		/// and last steps of RunScript, forces the license copy and suppresses the restart notice.
		/// </summary>
		private bool IsInstalling
		{
			get { return installManager != null; }
		}

		/// <summary>
		/// A major OS version of 6 or more picks which connection-software name appears in the
		/// "device not found" messages.
		/// </summary>
		public static bool IsVista
		{
			get { return Environment.OSVersion.Version.Major >= 6; }
		}

		/// <summary>
		/// Walks the path one segment at a time from the root and creates each missing folder. For
		/// "\A\B" it checks "\A\" and then "\A\B\". RemoveEmptyEntries stops doubled or trailing
		/// backslashes from producing empty segments. Any exception returns false, and folders
		/// already created are left in place.
		/// </summary>
		private bool VerifyDirectory(GenericFileManagerBase fileManager, string installDirectory)
		{
			string[] sd = installDirectory.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

			string root = "\\";

			foreach (string s in sd)
			{
				root += s + "\\";

				try
				{
					if (!fileManager.DoesDeviceDirectoryExist(root))
						fileManager.CreateDeviceDirectory(root);
				}
				catch
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The install-mode counterpart of FindSkyDemon. It creates the whole install path, then
		/// the Logs and Routes subfolders, and returns their paths through the out parameters. A
		/// failure in VerifyDirectory is reported with an empty message.
		/// </summary>
		private bool CreateSkyDemonDirectory(GenericFileManagerBase manager, string installDirectory, out string routeDirectory, out string flightLogDirectory)
		{
			routeDirectory = null;
			flightLogDirectory = null;

			StartTask("Creating SkyDemon Mobile...");

			if (!VerifyDirectory(manager, installDirectory))
			{
				SetTaskCompleted(false, string.Empty);
				return false;
			}

			try
			{
				flightLogDirectory = Path.Combine(installDirectory, "Logs");

				if (!manager.DoesDeviceDirectoryExist(flightLogDirectory))
					manager.CreateDeviceDirectory(flightLogDirectory);

				routeDirectory = Path.Combine(installDirectory, "Routes");

				if (!manager.DoesDeviceDirectoryExist(routeDirectory))
					manager.CreateDeviceDirectory(routeDirectory);
			}
			catch (Exception ex)
			{
				SetTaskCompleted(false, string.Format(Resources.NoticeRapiDataFailed, ex.Message));
				return false;
			}

			SetTaskCompleted(true, string.Empty);
			return true;
		}

		/// <summary>
		/// Asks SkyDemonMobileInteraction to search the configured path for an existing mobile
		/// install. On success it yields the file manager and the install folder, then makes sure
		/// Logs and Routes exist beneath it.
		/// </summary>
		private bool FindSkyDemon(out GenericFileManagerBase manager, out string skydemonDirectory, out string routeDirectory, out string flightLogDirectory)
		{
			skydemonDirectory = null;
			routeDirectory = null;
			flightLogDirectory = null;

			StartTask("Locating SkyDemon Mobile...");

			MobileConnectionResults mcr;

			manager = SkyDemonMobileInteraction.FindSkyDemonMobile(environment.Options.ConnectivityOptions.PelroZoMobileSearchPath, out skydemonDirectory, out mcr);

			if (manager == null)
			{
				// The failure text depends on mcr. A captured remote-API exception gets its
				// message and a download link. Otherwise the text says no device was found.
				string activeSyncName = IsVista ? "Microsoft Windows Mobile Device Center" : "Microsoft ActiveSync";

				if (mcr.RapiException != null)
					SetTaskCompleted(false, string.Format(Resources.NoticeSyncMobileNotFoundRapiError, activeSyncName, mcr.RapiException.Message), "Download " + activeSyncName, "http://go.microsoft.com/fwlink/?linkid=199840");
				else
					SetTaskCompleted(false, string.Format(Resources.NoticeSyncMobileNotFoundNoDevice, activeSyncName));

				return false;
			}

			try
			{
				flightLogDirectory = Path.Combine(skydemonDirectory, "Logs");

				if (!manager.DoesDeviceDirectoryExist(flightLogDirectory))
					manager.CreateDeviceDirectory(flightLogDirectory);

				routeDirectory = Path.Combine(skydemonDirectory, "Routes");

				if (!manager.DoesDeviceDirectoryExist(routeDirectory))
					manager.CreateDeviceDirectory(routeDirectory);
			}
			catch (Exception ex)
			{
				SetTaskCompleted(false, string.Format(Resources.NoticeRapiDataFailed, ex.Message));
				return false;
			}

			SetTaskCompleted(true, string.Empty);
			return true;
		}

		/// <summary>
		/// Entry point of the worker thread. An exception that escapes a step becomes a failure
		/// report, so the dialog always reaches a final state unless the run was cancelled.
		/// </summary>
		private void DoWork()
		{
			Thread.Sleep(100);

			bool success;

			try
			{
				success = RunScript();
			}
			catch (Exception ex)
			{
				SetTaskCompleted(false, ex.Message);
				success = false;
			}

			// After a cancel the form may already be closing, so no final UI update is posted.
			if (cancelled)
				return;

			// Success shows the success icon and starts tmrClose, which closes the dialog after
			// its 1000 ms interval. Failure shows the error icon and relabels the button Close,
			// leaving the failure message on screen.
			BeginInvoke(new EventHandler(delegate
			{
				if (success)
				{
					indefiniteProgressControl1.State = ProgressControlState.Success;
					lblStatus.Text = "Success!";
					lblStatus2.Text = string.Empty;

					tmrClose.Enabled = true;
				}
				else
				{
					indefiniteProgressControl1.State = ProgressControlState.Error;
					btnCancel.Text = "&Close";
				}
			}));
		}

		/// <summary>
		/// The steps run in a fixed order, and each one is skipped once an earlier step fails or
		/// the run is cancelled. The finally block disposes the manager on every exit path,
		/// including exceptions, which DoWork then reports.
		/// </summary>
		private bool RunScript()
		{
			GenericFileManagerBase manager = null;

			try
			{
				string skydemonDirectory, routeDirectory, flightLogDirectory;

				// Step 1 : Find the device and check its SkyDemon Mobile dir
				if (installManager != null)
				{
					// In install mode the manager and target folder come from installManager.
					// Otherwise the device is searched for an existing install.
					manager = installManager.CreateManager();
					skydemonDirectory = installManager.InstallLocation;

					if (!CreateSkyDemonDirectory(manager, skydemonDirectory, out routeDirectory, out flightLogDirectory) || cancelled)
						return false;
				}
				else
				{
					if (!FindSkyDemon(out manager, out skydemonDirectory, out routeDirectory, out flightLogDirectory) || cancelled)
						return false;
				}

				// A RapiFileManager shows fixed text. Any other manager is cast to
				// Win32FileManager to show its drive, so the manager must be one of these two
				// types.
				Invoke(new EventHandler(delegate { lblConnectionStatus.Text = manager is RapiFileManager ? "Connected via ActiveSync" : "Connected to " + ((Win32FileManager)manager).Drive; lblConnectionStatus.Visible = true; }));

				// Step 5: Copy over the program files (as necessary)
				if (!UpdateProgramFiles(manager, skydemonDirectory) || cancelled)
					return false;

				// Step 6: Update license if necessary
				if (!RegisterDevice(manager, skydemonDirectory) || cancelled)
					return false;

				// Removes these three XML files from the install folder before the combined sync
				// data file is copied over.
				if (manager.DoesDeviceFileExist(Path.Combine(skydemonDirectory, "notams.xml")))
					manager.DeleteDeviceFile(Path.Combine(skydemonDirectory, "notams.xml"));

				if (manager.DoesDeviceFileExist(Path.Combine(skydemonDirectory, "weather.xml")))
					manager.DeleteDeviceFile(Path.Combine(skydemonDirectory, "weather.xml"));

				if (manager.DoesDeviceFileExist(Path.Combine(skydemonDirectory, "userwaypoints.xml")))
					manager.DeleteDeviceFile(Path.Combine(skydemonDirectory, "userwaypoints.xml"));

				if (!CopySyncData(manager, skydemonDirectory))
					return false;

				// Step 7: Import flight logs
				if (!ImportFlightLogs(manager, flightLogDirectory) || cancelled)
					return false;

				// Step 8: Update charts (as necessary)
				if (installCharts != null)
				{
					if (!InstallCharts(manager, skydemonDirectory) || cancelled)
						return false;
				}
				else if (!UpdateCharts(manager, skydemonDirectory) || cancelled)
				{
					return false;
				}

				if (!SyncOtherData(manager, skydemonDirectory) || cancelled)
					return false;

				// Step 9: Update terrain data (as necessary)
				if (!UpdateTerrain(manager, skydemonDirectory) || cancelled)
					return false;

				// Install mode ends by creating the shortcut and launching the program. A normal
				// sync calls CreateSyncFile instead.
				if (installManager != null)
				{
					RunPostInstallTasks(manager, skydemonDirectory);
				}
				else
				{
					CreateSyncFile(manager, skydemonDirectory);
				}
			}
			finally
			{
				if (manager != null)
					manager.Dispose();
			}

			return true;
		}

		/// <summary>
		/// Copies each *.postcodes file from the local documents folder into the device's Data
		/// folder. A file is copied when it is missing there or its size differs, the same test
		/// used for terrain files.
		/// </summary>
		private bool SyncOtherData(GenericFileManagerBase manager, string skydemonDirectory)
		{
			StartTask("Copying Data...");

			var filesToCopy = new List<KeyValuePair<string, string>>();

			foreach (string localFile in Directory.GetFiles(StorageServices.Instance.DocumentsPath, "*.postcodes"))
			{
				string remoteFile = Path.Combine(skydemonDirectory, "Data\\" + Path.GetFileName(localFile));

				if (DoesTerrainFileNeedUpdating(manager, localFile, remoteFile))
					filesToCopy.Add(new KeyValuePair<string, string>(localFile, remoteFile));
			}

			if (!CopyFilesCore(manager, filesToCopy))
				return false;

			SetTaskCompleted(true, string.Empty);
			return true;
		}

		/// <summary>
		/// Cheap checks come first: a missing remote file or a size mismatch counts as different.
		/// Only when sizes match is the device copy pulled into a temp file and compared byte by
		/// byte. A failed pull also counts as different, so the file gets recopied.
		/// </summary>
		private bool AreFilesDifferent(GenericFileManagerBase manager, string localFile, string remoteFile)
		{
			if (!manager.DoesDeviceFileExist(remoteFile))
				return true;

			if (manager.GetDeviceFileSize(remoteFile) != new FileInfo(localFile).Length)
				return true;

			byte[] sourceData, destData;

			try
			{
				string tempFile = Path.GetTempFileName();
				manager.CopyFileFromDevice(tempFile, remoteFile, true);
				sourceData = File.ReadAllBytes(tempFile);
				File.Delete(tempFile);
			}
			catch
			{
				return true;
			}

			destData = File.ReadAllBytes(localFile);

			return AreByteArraysDifferent(sourceData, destData);
		}

		/// <summary>
		/// Compares lengths, then returns at the first differing byte. Two empty arrays count as
		/// equal.
		/// </summary>
		private static bool AreByteArraysDifferent(byte[] b1, byte[] b2)
		{
			if (b1.Length != b2.Length)
				return true;

			for (int i = 0; i < b1.Length; ++i)
			{
				if (b1[i] != b2[i])
					return true;
			}

			return false;
		}

		/// <summary>
		/// Decides whether an update is needed from the executable and the five listed DLLs. The ||
		/// short-circuits, so once one file differs the remaining comparisons are skipped. When
		/// nothing differs, the step returns true without calling SetTaskCompleted.
		/// </summary>
		private bool UpdateProgramFiles(GenericFileManagerBase manager, string skydemonDirectory)
		{
			StartTask("Updating Program Files...");

			string sourceDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string inFlightSourceDir = Path.Combine(sourceDir, "InFlight");
			string dataSourceDir = Path.Combine(sourceDir, "Data");

			// first check whether or not we need to install new updates
			bool updateRequired = false;

			updateRequired = updateRequired || AreFilesDifferent(manager, Path.Combine(inFlightSourceDir, "skydemon.exe"), Path.Combine(skydemonDirectory, "skydemon.exe"));

			foreach (string file in new[] { "Garvelix.Mapping.DLL", "Garvelix.Aviation.DLL", "Garvelix.CFSupport.DLL", "Garvelix.NativeSupport86.dll", "Garvelix.NativeSupportARM.dll" })
				updateRequired = updateRequired || AreFilesDifferent(manager, Path.Combine(inFlightSourceDir, file), Path.Combine(skydemonDirectory, file));

			if (!updateRequired)
				return true;

			List<KeyValuePair<string, string>> filesToCopy = new List<KeyValuePair<string, string>>();

			// An update copies every file in the local InFlight folder to the install root and
			// every .wav file into Data, plus the file named by magDataFile when it exists
			// locally.
			foreach (string localFile in Directory.GetFiles(inFlightSourceDir, "*"))
				filesToCopy.Add(new KeyValuePair<string, string>(localFile, Path.Combine(skydemonDirectory, Path.GetFileName(localFile))));

			foreach (string localFile in Directory.GetFiles(dataSourceDir, "*.wav"))
				filesToCopy.Add(new KeyValuePair<string, string>(localFile, Path.Combine(skydemonDirectory, "Data\\" + Path.GetFileName(localFile))));

			string magDataFile = Path.Combine(dataSourceDir, "WMM2015.COF");

			if (File.Exists(magDataFile))
				filesToCopy.Add(new KeyValuePair<string, string>(magDataFile, Path.Combine(skydemonDirectory, "Data\\WMM2015.COF")));

			string deviceProgramPath = Path.Combine(skydemonDirectory, "skydemon.exe");

			// The device executable is deleted before copying. If the delete throws, a notice is
			// shown on the UI thread and the copy is still attempted.
			if (manager.DoesDeviceFileExist(deviceProgramPath))
			{
				try
				{
					manager.DeleteDeviceFile(deviceProgramPath);
				}
				catch
				{
					Invoke(new EventHandler(delegate
							{
								MessageBox.Show(this, Resources.NoticeSyncProgramFiles, ApplicationEnvironment.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
							}));
				}
			}

			if (!CopyFilesCore(manager, filesToCopy))
				return false;

			SetTaskCompleted(true, string.Empty);
			return true;
		}

		/// <summary>
		/// Treats two times as different only when they are more than 5 seconds apart in either
		/// direction. For example, 4.9 s apart counts as the same.
		/// </summary>
		private bool AreDifferent(DateTime dateTime1, DateTime dateTime2)
		{
			return Math.Abs((dateTime2 - dateTime1).TotalSeconds) > 5;
		}

		/// <summary>
		/// Runs only over a RapiFileManager. It deletes every file in the device's Programs folder
		/// whose name matches the pattern, creates a fresh shortcut, then starts the program. Both
		/// blocks swallow errors, so these tasks never fail the sync.
		/// </summary>
		private void RunPostInstallTasks(GenericFileManagerBase manager, string skydemonDirectory)
		{
			RapiFileManager rfm = manager as RapiFileManager;

			if (rfm != null)
			{
				try
				{
					string folder = rfm.Rapi.GetDeviceSystemFolderPath(SystemFolders.Programs);

					foreach (string file in manager.EnumFiles(folder, "*SkyDemon*"))
						manager.DeleteDeviceFile(file);

					string newShortcut = Path.Combine(folder, "SkyDemon Mobile.lnk");
					// The directory and file name are joined with no separator, so
					// skydemonDirectory must end with a backslash here.
					string runTarget = '"' + skydemonDirectory + "SkyDemon.exe" + '"';

					if (manager.DoesDeviceFileExist(newShortcut))
						manager.DeleteDeviceFile(newShortcut);

					rfm.Rapi.CreateDeviceShortcut(newShortcut, runTarget);
				}
				catch
				{
				}

				try
				{
					rfm.Rapi.CreateProcess(skydemonDirectory + "SkyDemon.exe");
				}
				catch
				{
				}
			}
		}

		private void CreateSyncFile(GenericFileManagerBase manager, string skydemonDirectory)
		{
		}

		/// <summary>
		/// Decides whether to copy the local license file onto the device. With no local license
		/// file the step succeeds without doing anything. A null parse result returns true without
		/// reporting, and a read failure fails the step.
		/// </summary>
		private bool RegisterDevice(GenericFileManagerBase manager, string skydemonDirectory)
		{
			StartTask("Registering Device...");

			// get the license from the storage directory
			// if it's missing, skip this; it's probably a trial license
			string storageDir = StorageServices.Instance.LicenseFile;

			if (!File.Exists(storageDir))
			{
				SetTaskCompleted(true, string.Empty);
				return true;
			}

			List<SkyDemonLicense> localLicenses;

			try
			{
				using (FileStream stream = new FileStream(storageDir, FileMode.Open, FileAccess.Read))
					localLicenses = SkyDemonLicensing.ReadLicensesCore(stream);

				// if there are no valid licenses, don't bother with this
				if (localLicenses == null)
					return true;
			}
			catch
			{
				SetTaskCompleted(false, "Failed to read the license file.");
				return false;
			}

			// read the device license
			string deviceLicenseFile = Path.Combine(skydemonDirectory, "license.skdl");
			List<SkyDemonLicense> deviceLicenses;

			// A device without a license file is treated as holding an empty list, so only the
			// local licenses drive the checks below.
			if (manager.DoesDeviceFileExist(deviceLicenseFile))
			{
				using (Stream source = manager.OpenFileForReading(deviceLicenseFile))
					deviceLicenses = SkyDemonLicensing.ReadLicensesCore(source);
			}
			else
			{
				deviceLicenses = new List<SkyDemonLicense>();
			}

			// Copying is forced in three cases: the device has the unregistered marker and the
			// local file holds either mobile product, the first owner names match, or the app is
			// installing. Otherwise the user is asked.
			bool? registerLocal = null;
			string unregistered = Path.Combine(skydemonDirectory, "unregistered.skdl");

			// if the license file is an unregistered SD Mobile trial license, just overwrite it and go
			if (manager.DoesDeviceFileExist(unregistered) && IsLicensePresent(localLicenses, SkyDemonLicensing.MobileSDProductGuid))
				registerLocal = true;

			if (manager.DoesDeviceFileExist(unregistered) && IsLicensePresent(localLicenses, SkyDemonLicensing.MobileMDProductGuid))
				registerLocal = true;

			// check if, by chance, the licenses have the same owner
			if (localLicenses.Count != 0 && deviceLicenses.Count != 0 && localLicenses[0].Owner == deviceLicenses[0].Owner)
				registerLocal = true;

			if (IsInstalling)
				registerLocal = true;

			// otherwise ask
			if (registerLocal == null)
			{
				// The question text depends on whether the device already has a license owner.
				string ownerName = deviceLicenses.Count != 0 ? deviceLicenses[0].Owner : null;

				// if the names are different, then the SD Mobile on this device belongs to another customer. scream about this
				if (ownerName != null)
					registerLocal = AskYesNoQuestion(string.Format(Resources.NoticeSyncRegisterForeignDevice, ownerName), out cancelled);
				else
					registerLocal = AskYesNoQuestion(Resources.NoticeSyncRegisterBlankDevice, out cancelled);

				if (cancelled)
					return false;
			}

			try
			{
				// When the answer is No, nothing is copied and the step still succeeds. After a
				// copy, the unregistered marker is removed if the local licenses include either
				// mobile product.
				if (registerLocal != null && registerLocal.Value)
				{
					manager.CopyFileToDevice(storageDir, deviceLicenseFile, true);

					if (manager.DoesDeviceFileExist(unregistered))
						if (IsLicensePresent(localLicenses, SkyDemonLicensing.MobileSDProductGuid) || IsLicensePresent(localLicenses, SkyDemonLicensing.MobileMDProductGuid))
							manager.DeleteDeviceFile(unregistered);
				}
			}
			catch (Exception ex)
			{
				SetTaskCompleted(false, ex.Message);
				return false;
			}

			SetTaskCompleted(true, string.Empty);
			return true;
		}

		/// <summary>
		/// Shows the question on the UI thread through Invoke and blocks the worker until it is
		/// answered. Only Yes returns true. No and Cancel both return false.
		/// </summary>
		private bool AskYesNoQuestion(string question, out bool cancelled)
		{
			cancelled = false;
			DialogResult result = DialogResult.Abort;

			Invoke(new EventHandler(delegate { result = MessageBox.Show(this, question, ApplicationEnvironment.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question); }));

			if (result == DialogResult.Cancel)
			{
				return false;
			}

			return result == DialogResult.Yes;
		}

		private bool IsLicensePresent(IEnumerable<SkyDemonLicense> licenses, Guid productCode)
		{
			return GetLicense(licenses, productCode) != null;
		}

		/// <summary>
		/// Linear search that returns the first license with the product code, or null for an empty
		/// or non-matching list.
		/// </summary>
		private SkyDemonLicense GetLicense(IEnumerable<SkyDemonLicense> licenses, Guid productCode)
		{
			foreach (SkyDemonLicense license in licenses)
			{
				if (license.ProductCode == productCode)
					return license;
			}

			return null;
		}

		/// <summary>
		/// Takes only the latest file of each chart found in the local charts folder.
		/// </summary>
		private List<ChartFile> GetLocalCharts()
		{
			return new List<ChartFile>(ChartFile.GetOnlyLatestCharts(StorageServices.Instance.ChartsPath));
		}
		/// <summary>
		/// Finds terrain tiles only for charts already on the device that also have a local match
		/// by country and part. Charts that exist only locally add no tiles. Tile names are
		/// de-duplicated across charts.
		/// </summary>
		private bool UpdateTerrain(GenericFileManagerBase manager, string skydemonDirectory)
		{
			StartTask("Updating Terrain Data...");

			List<ChartFile> hostCharts;

			try
			{
				hostCharts = GetLocalCharts();
			}
			catch (Exception ex)
			{
				SetTaskCompleted(false, ex.Message);
				return false;
			}

			List<ChartFile> cfmsdCharts;

			try
			{
				cfmsdCharts = SkyDemonMobileInteraction.GetChartsInstalledOnDevice(manager, skydemonDirectory);
			}
			catch (Exception ex)
			{
				SetTaskCompleted(false, ex.Message);
				return false;
			}

			// Let's see which terrain tiles we need
			List<string> terrainTiles = new List<string>();

			foreach (ChartFile remoteHeader in cfmsdCharts)
			{
				// Let's see if this exists in our own collection
				ChartFile localHeader = FindLocalChartMatchingHeaders(hostCharts, remoteHeader);

				if (localHeader != null)
				{
					foreach (string newTile in GetTerrainTilesFromChartFile(localHeader.Filename))
					{
						if (!terrainTiles.Contains(newTile))
							terrainTiles.Add(newTile);
					}
				}
			}

			List<KeyValuePair<string, string>> filesToCopy = new List<KeyValuePair<string, string>>();

			foreach (string terrainTile in terrainTiles)
			{
				string localFile = Path.Combine(StorageServices.Instance.ChartsPath, terrainTile + ".dem");
				string remoteFile = Path.Combine(skydemonDirectory, "Data\\" + terrainTile + ".dem");

				// A tile is copied only when its .dem file exists locally and the device copy is
				// missing or differs in size.
				if (File.Exists(localFile) && DoesTerrainFileNeedUpdating(manager, localFile, remoteFile))
					filesToCopy.Add(new KeyValuePair<string, string>(localFile, remoteFile));
			}

			if (!CopyFilesCore(manager, filesToCopy))
				return false;

			SetTaskCompleted(true, string.Empty);
			return true;
		}

		/// <summary>
		/// Opens the local chart, reads its header and loads the geography of each embedded file
		/// ending in .LAND.SKG. Any exception is swallowed and the tiles found so far are returned,
		/// so an unreadable chart yields fewer tiles rather than a failure.
		/// </summary>
		private IEnumerable<string> GetTerrainTilesFromChartFile(string chartFile)
		{
			List<string> terrainTiles = new List<string>();

			try
			{
				using (FileStream stream = new FileStream(chartFile, FileMode.Open, FileAccess.Read))
				{
					ChartFile header = ChartFile.FromFile(chartFile, stream);

					if (header != null)
					{
						foreach (ChartFileEmbeddedFile embeddedFile in header.EmbeddedFiles)
						{
							if (!embeddedFile.Filename.EndsWith(".LAND.SKG", StringComparison.InvariantCultureIgnoreCase))
								continue;

							using (Stream akpStream = embeddedFile.Read(stream))
							{
								foreach (string tileNeeded in GetSrtm30Tiles(new List<GeographyEntity>(SkgLoader.LoadGeography(embeddedFile.Filename, akpStream, new ChartLoadingEnvironment()).Entities)))
								{
									if (!terrainTiles.Contains(tileNeeded))
										terrainTiles.Add(tileNeeded);
								}
							}
						}

					}
				}
			}
			catch
			{
			}

			return terrainTiles;
		}

		/// <summary>
		/// For each entity with points and an AreaOfPolygon above 0.02, samples its clipping region
		/// every 0.5 degrees. Each sample maps to a 40° wide by 50° tall tile, keyed by its west
		/// edge and north edge. Small shapes add no tiles.
		/// </summary>
		public static IEnumerable<string> GetSrtm30Tiles(IEnumerable<GeographyEntity> geometryEntities)
		{
			List<string> tilesNeeded = new List<string>();

			foreach (GeometryEntity entity in geometryEntities)
			{
				EarthPosition[] points = entity.Geometry.GetPointsUnfiltered();

				if (points != null && GeometryUtilities.AreaOfPolygon(points) > 0.02)
				{
					SphereRegion clippingRegion = entity.Geometry.ClippingRegion;

					for (double coordLon = clippingRegion.LongitudeStart; coordLon <= clippingRegion.LongitudeStart + clippingRegion.LongitudeSpan; coordLon += 0.5)
					{
						for (double coordLat = clippingRegion.FurthestNorth; coordLat >= clippingRegion.FurthestSouth; coordLat -= 0.5)
						{
							// Worked example: longitude -1.3 gives (int)(178.7 / 40) = 4, so the
							// tile longitude is 4 * 40 - 180 = -20. Latitude 51.2 gives (int)(38.8
							// / 50) = 0, so the tile latitude is 90.
							int tileLongitude = (int)((coordLon + 180) / 40) * 40 - 180;
							int tileLatitude = 90 - (int)((90 - coordLat) / 50) * 50;

							// Skip the southernmost tiles
							if (tileLatitude <= -60)
								continue;

							string tileName = Srtm30Dem.GetTileName(tileLongitude, tileLatitude);

							if (!tilesNeeded.Contains(tileName))
								tilesNeeded.Add(tileName);
						}
					}
				}
			}

			return tilesNeeded;
		}

		/// <summary>
		/// Matches by country and part only and ignores the production date. The first match wins.
		/// </summary>
		private ChartFile FindLocalChartMatchingHeaders(List<ChartFile> localHeaders, ChartFile remoteHeader)
		{
			foreach (ChartFile localHeader in localHeaders)
			{
				if (localHeader.Country == remoteHeader.Country && localHeader.Part == remoteHeader.Part)
					return localHeader;
			}

			return null;
		}

		/// <summary>
		/// Writes the sync data to a temp file: routes (only when the SyncRoutes option is on),
		/// NOTAMs, bulletins, TAF/METAR data, user waypoints, aircraft and atmospheric models. The
		/// using block closes the stream before the copy, so the file is complete.
		/// </summary>
		private bool CopySyncData(GenericFileManagerBase manager, string skydemonDirectory)
		{
			StartTask("Copying routes and briefing information...");

			SyncDataOptions options = new SyncDataOptions();
			options.SyncRoutes = environment.Options.ConnectivityOptions.SyncRoutes;

			string tempFile = Path.GetTempFileName();

			using (Stream stream = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
				SyncUtilities.CreateSyncData(stream, options, StorageServices.Instance.RoutesPath, environment.DataManager.NotamManager, environment.BulletinDownloadManager, environment.TafMetarContainer, environment.DataManager.WaypointManager.UserWaypointManager, environment.AircraftManager, environment.AtmosphericModelManager);

			var filesToCopy = new List<KeyValuePair<string, string>>();
			filesToCopy.Add(new KeyValuePair<string, string>(tempFile, Path.Combine(skydemonDirectory, "syncdata.skds")));

			if (!CopyFilesCore(manager, filesToCopy))
				return false;

			// The temp file is deleted only after a successful copy.
			File.Delete(tempFile);

			SetTaskCompleted(true, string.Empty);
			return true;
		}

		/// <summary>
		/// Copies every listed chart into Data, then deletes each *.skydata file there that is not
		/// in the list. The name match ignores case. The list must not hold two charts with the
		/// same file name, or Dictionary.Add throws.
		/// </summary>
		private bool InstallCharts(GenericFileManagerBase manager, string skydemonDirectory)
		{
			StartTask("Installing Charts...");

			string skydemonChartDirectory = Path.Combine(skydemonDirectory, "Data");

			int totalBytes = 0;

			var filesToCopy = new List<KeyValuePair<string, string>>();

			var localFiles = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

			foreach (ChartFile chart in installCharts)
			{
				totalBytes += (int)new FileInfo(chart.Filename).Length;

				filesToCopy.Add(new KeyValuePair<string, string>(chart.Filename, Path.Combine(skydemonChartDirectory, Path.GetFileName(chart.Filename))));
				localFiles.Add(Path.GetFileName(chart.Filename), 0);
			}

			if (!CopyFilesCore(manager, filesToCopy))
				return false;

			foreach (string file in manager.EnumFiles(skydemonChartDirectory, "*.skydata"))
			{
				if (!localFiles.ContainsKey(Path.GetFileName(file)))
					manager.DeleteDeviceFile(file);
			}

			SetTaskCompleted(true, string.Empty);
			return true;
		}

		/// <summary>
		/// Sums the file sizes into pbar.Maximum and subscribes to TransferProgress for the whole
		/// batch. The finally block always unsubscribes. A failed folder check, a failed copy or a
		/// cancel returns false without reporting.
		/// </summary>
		private bool CopyFilesCore(GenericFileManagerBase manager, List<KeyValuePair<string, string>> filesToCopy)
		{
			int totalBytes = 0;

			foreach (KeyValuePair<string, string> kvp in filesToCopy)
				totalBytes += (int)new FileInfo(kvp.Key).Length;

			Invoke(new EventHandler(delegate { pbar.Maximum = totalBytes; }));
			manager.TransferProgress += new EventHandler<TransferProgressEventArgs>(OnCopyFileProgress);

			try
			{
				int done = 0;

				foreach (KeyValuePair<string, string> file in filesToCopy)
				{
					ReportTaskDetail(Path.GetFileName(file.Key));

					string remoteFile = file.Value;
					// Everything before the last backslash is taken as the folder, so each remote
					// path must contain one. For example, "\D\Data\a.dem" gives "\D\Data".
					string remoteDir = remoteFile.Substring(0, remoteFile.LastIndexOf('\\'));

					if (!VerifyDirectory(manager, remoteDir))
						return false;

					try
					{
						// progressBarBaseValue holds the bytes already copied. With files of 300
						// and 200 bytes, Maximum is 500, and a 50-byte event during the second
						// file sets the bar to 350.
						progressBarBaseValue = done;

						manager.CopyFileToDevice(file.Key, file.Value, true);
						// Stamps the device copy with the local UTC write time, so later timestamp
						// comparisons see the two files as equal.
						manager.SetDeviceFileModified(remoteFile, File.GetLastWriteTimeUtc(file.Key));

						done += (int)new FileInfo(file.Key).Length;
					}
					catch
					{
						return false;
					}

					if (cancelled)
						return false;
				}
			}
			finally
			{
				manager.TransferProgress -= new EventHandler<TransferProgressEventArgs>(OnCopyFileProgress);
			}

			return true;
		}

		/// <summary>
		/// On cancel it sets e.Cancel so the manager can stop the transfer. Otherwise it clamps the
		/// value to Maximum, because ProgressBar rejects a value above it.
		/// </summary>
		private void OnCopyFileProgress(object sender, TransferProgressEventArgs e)
		{
			if (cancelled)
			{
				e.Cancel = true;
				return;
			}

			int newValue = progressBarBaseValue + e.BytesTransferred;

			Invoke(new EventHandler(delegate { pbar.Value = Math.Min(newValue, pbar.Maximum); }));
		}

		/// <summary>
		/// For each latest local chart, queues a copy when the device has no chart with the same
		/// country and part, or when DoesChartNeedUpdating says so.
		/// </summary>
		private bool UpdateCharts(GenericFileManagerBase manager, string skydemonDirectory)
		{
			StartTask("Updating Charts...");
			List<ChartFile> hostCharts;

			try
			{
				hostCharts = GetLocalCharts();
			}
			catch (Exception ex)
			{
				SetTaskCompleted(false, ex.Message);
				return false;
			}

			List<ChartFile> cfmsdCharts;

			try
			{
				cfmsdCharts = SkyDemonMobileInteraction.GetChartsInstalledOnDevice(manager, skydemonDirectory);
			}
			catch (Exception ex)
			{
				SetTaskCompleted(false, ex.Message);
				return false;
			}

			// Update charts
			int totalBytes = 0;

			List<KeyValuePair<string, string>> filesToCopy = new List<KeyValuePair<string, string>>();

			foreach (ChartFile localHeader in hostCharts)
			{
				// Let's see if this exists on the device
				ChartFile remoteHeader = FindChart(cfmsdCharts, localHeader.Country, localHeader.Part);

				if (remoteHeader == null || DoesChartNeedUpdating(manager, localHeader, remoteHeader))
				{
					totalBytes += (int)new FileInfo(localHeader.Filename).Length;

					filesToCopy.Add(new KeyValuePair<string, string>(localHeader.Filename, Path.Combine(skydemonDirectory, "Data\\" + Path.GetFileName(localHeader.Filename))));

					try
					{
						// Delete the old chart, if there was one
						if (remoteHeader != null)
							manager.DeleteDeviceFile(remoteHeader.Filename);
					}
					catch (Exception ex)
					{
						SetTaskCompleted(false, ex.Message);
						return false;
					}
				}
			}

			if (!CopyFilesCore(manager, filesToCopy))
				return false;

			// Tells the user to restart the program only after a normal sync that actually copied
			// charts.
			if (filesToCopy.Count != 0 && !IsInstalling)
			{
				Invoke(new EventHandler(delegate
						{
							MessageBox.Show(this, Resources.NoticeSyncRestartRequired, ApplicationEnvironment.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
						}));
			}

			SetTaskCompleted(true, string.Empty);
			return true;
		}

		private ChartFile FindChart(IEnumerable<ChartFile> headers, int country, int part)
		{
			foreach (ChartFile header in headers)
			{
				if (header.Country == country && header.Part == part)
					return header;
			}

			return null;
		}

		/// <summary>
		/// A newer local production time, or any size difference, triggers an update. An older
		/// local chart of the same size does not.
		/// </summary>
		private bool DoesChartNeedUpdating(GenericFileManagerBase manager, ChartFile localHeader, ChartFile remoteHeader)
		{
			// Check the chart cycle
			if (localHeader.Produced > remoteHeader.Produced)
				return true;

			// Check the chart size
			if (new FileInfo(localHeader.Filename).Length != manager.GetDeviceFileSize(remoteHeader.Filename))
				return true;

			return false;
		}

		/// <summary>
		/// Compares only existence and size, not content or times.
		/// </summary>
		private bool DoesTerrainFileNeedUpdating(GenericFileManagerBase manager, string localFile, string remoteFile)
		{
			if (!manager.DoesDeviceFileExist(remoteFile))
				return true;

			if (new FileInfo(localFile).Length != manager.GetDeviceFileSize(remoteFile))
				return true;

			return false;
		}

		/// <summary>
		/// Pulls every .flightlog file from the device into the local logs folder. A file is copied
		/// when it is missing locally or its time differs by 2 s or more. The local write time is
		/// then set to the device time, so the next sync skips it. Any error fails the whole step.
		/// </summary>
		private bool ImportFlightLogs(GenericFileManagerBase manager, string flightLogDirectory)
		{
			StartTask("Importing Flight Logs...");

			try
			{
				string[] files = manager.EnumFiles(flightLogDirectory, "*.flightlog");

				for (int i = 0; i < files.Length; ++i)
				{
					SetTaskProgress(i, files.Length - 1);

					string remoteFile = files[i];
					string localFile = Path.Combine(StorageServices.Instance.LogsPath, Path.GetFileName(remoteFile));

					if (ShouldCopyFileIn(manager, localFile, remoteFile))
					{
						ReportTaskDetail(Path.GetFileName(localFile));

						// Export it
						manager.CopyFileFromDevice(localFile, remoteFile, true);
						DateTime flightLogModifiedTime = manager.GetDeviceFileModified(remoteFile);
						File.SetLastWriteTimeUtc(localFile, flightLogModifiedTime);
					}
				}
			}
			catch (Exception ex)
			{
				SetTaskCompleted(false, ex.Message);
				return false;
			}

			SetTaskCompleted(true, string.Empty);
			return true;
		}

		/// <summary>
		/// Pushes local .flightplan files to the device's route folder under the same 2-second
		/// rule. The device file time is then set to the local time.
		/// </summary>
		private bool ExportRoutes(GenericFileManagerBase manager, string routeDirectory)
		{
			StartTask("Exporting Routes...");

			string[] files = Directory.GetFiles(StorageServices.Instance.RoutesPath, "*.flightplan");

			for (int i = 0; i < files.Length; ++i)
			{
				SetTaskProgress(i, files.Length - 1);

				try
				{
					string localFile = files[i];
					string remoteFile = Path.Combine(routeDirectory, Path.GetFileName(localFile));

					if (ShouldCopyFileOut(manager, localFile, remoteFile))
					{
						ReportTaskDetail(Path.GetFileName(localFile));

						manager.CopyFileToDevice(localFile, remoteFile, true);
						manager.SetDeviceFileModified(remoteFile, File.GetLastWriteTimeUtc(localFile));
					}
				}
				catch (Exception ex)
				{
					SetTaskCompleted(false, ex.Message);
					return false;
				}
			}

			SetTaskCompleted(true, string.Empty);
			return true;
		}

		/// <summary>
		/// A missing device file is always copied. Otherwise the file is copied when the times
		/// differ by at least 2 s either way. For example, 1.5 s apart is skipped and 2 s apart is
		/// copied.
		/// </summary>
		private bool ShouldCopyFileOut(GenericFileManagerBase manager, string localFile, string remoteFile)
		{
			if (!manager.DoesDeviceFileExist(remoteFile))
				return true;

			DateTime localFileModified = File.GetLastWriteTimeUtc(localFile);

			return Math.Abs((manager.GetDeviceFileModified(remoteFile) - localFileModified).TotalSeconds) >= 2;
		}


		/// <summary>
		/// The mirror of ShouldCopyFileOut, keyed on the local file existing.
		/// </summary>
		private bool ShouldCopyFileIn(GenericFileManagerBase manager, string localFile, string remoteFile)
		{
			if (!File.Exists(localFile))
				return true;

			DateTime localFileModified = File.GetLastWriteTimeUtc(localFile);

			return Math.Abs((manager.GetDeviceFileModified(remoteFile) - localFileModified).TotalSeconds) >= 2;
		}

		/// <summary>
		/// Sets the flag on every close path, including the timer's OK close, so a still-running
		/// worker stops at its next check.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			cancelled = true;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			cancelled = true;
			// Setting DialogResult closes the modal dialog.
			DialogResult = DialogResult.Cancel;
		}

		private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Opens the address stored in Tag by SetTaskCompleted.
			System.Diagnostics.Process.Start((string)linkLabel.Tag);
		}

		private void tmrClose_Tick(object sender, EventArgs e)
		{
			// Disabled first so the timer closes the dialog only once.
			tmrClose.Enabled = false;
			DialogResult = DialogResult.OK;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// linkLabel and lblConnectionStatus share one spot and start hidden. A failure hides the
		/// connection label so the link can appear there.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblStatus = new System.Windows.Forms.Label();
			this.pbar = new System.Windows.Forms.ProgressBar();
			this.btnCancel = new System.Windows.Forms.Button();
			this.indefiniteProgressControl1 = new Garvelix.PelroZo.UI.IndefiniteProgressControl();
			this.lblStatus2 = new System.Windows.Forms.Label();
			this.linkLabel = new System.Windows.Forms.LinkLabel();
			this.tmrClose = new System.Windows.Forms.Timer(this.components);
			this.lblConnectionStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			//
			// lblStatus
			//
			this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top |
										System.Windows.Forms.AnchorStyles.Left) |
									System.Windows.Forms.AnchorStyles.Right));
			this.lblStatus.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold);
			this.lblStatus.Location = new System.Drawing.Point(66, 13);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(315, 20);
			this.lblStatus.TabIndex = 0;
			this.lblStatus.Text = "Progress";
			//
			// pbar
			//
			this.pbar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.pbar.Location = new System.Drawing.Point(69, 63);
			this.pbar.Name = "pbar";
			this.pbar.Size = new System.Drawing.Size(312, 15);
			this.pbar.TabIndex = 2;
			//
			// btnCancel
			//
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(279, 109);
			this.btnCancel.Margin = new System.Windows.Forms.Padding(0);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(105, 31);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			//
			// indefiniteProgressControl1
			//
			this.indefiniteProgressControl1.Location = new System.Drawing.Point(12, 12);
			this.indefiniteProgressControl1.Name = "indefiniteProgressControl1";
			this.indefiniteProgressControl1.Size = new System.Drawing.Size(48, 48);
			this.indefiniteProgressControl1.State = Garvelix.PelroZo.UI.ProgressControlState.AnimatingLogo;
			this.indefiniteProgressControl1.TabIndex = 7;
			this.indefiniteProgressControl1.Text = "indefiniteProgressControl1";
			//
			// lblStatus2
			//
			this.lblStatus2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lblStatus2.Location = new System.Drawing.Point(66, 33);
			this.lblStatus2.Name = "lblStatus2";
			this.lblStatus2.Size = new System.Drawing.Size(315, 13);
			this.lblStatus2.TabIndex = 8;
			this.lblStatus2.Text = "Detailed Progress";
			//
			// linkLabel
			//
			this.linkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.linkLabel.AutoSize = true;
			this.linkLabel.Location = new System.Drawing.Point(12, 118);
			this.linkLabel.Name = "linkLabel";
			this.linkLabel.Size = new System.Drawing.Size(53, 13);
			this.linkLabel.TabIndex = 9;
			this.linkLabel.TabStop = true;
			this.linkLabel.Text = "linkLabel1";
			this.linkLabel.Visible = false;
			this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
			//
			// tmrClose
			//
			this.tmrClose.Interval = 1000;
			this.tmrClose.Tick += new System.EventHandler(this.tmrClose_Tick);
			//
			// lblConnectionStatus
			//
			this.lblConnectionStatus.AutoSize = true;
			this.lblConnectionStatus.Location = new System.Drawing.Point(12, 118);
			this.lblConnectionStatus.Name = "lblConnectionStatus";
			this.lblConnectionStatus.Size = new System.Drawing.Size(35, 13);
			this.lblConnectionStatus.TabIndex = 10;
			this.lblConnectionStatus.Text = "label1";
			this.lblConnectionStatus.Visible = false;
			//
			// SyncWindow
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(393, 149);
			this.Controls.Add(this.lblConnectionStatus);
			this.Controls.Add(this.linkLabel);
			this.Controls.Add(this.lblStatus2);
			this.Controls.Add(this.indefiniteProgressControl1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.pbar);
			this.Controls.Add(this.lblStatus);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InFlightSync";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "SkyDemon Mobile Sync";
			this.Load += new System.EventHandler(this.InFlightSync_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblStatus;
		private ApplicationEnvironment environment;
		private System.Windows.Forms.ProgressBar pbar;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Outcome counters, updated only on the UI thread by SetTaskCompleted.
		/// </summary>
		private int completedSuccessful;
		private int completedFailed;
		private IndefiniteProgressControl indefiniteProgressControl1;
		/// <summary>
		/// Written by the worker in CopyFilesCore and read in OnCopyFileProgress.
		/// </summary>
		private int progressBarBaseValue;
		private System.Windows.Forms.Label lblStatus2;
		private System.Windows.Forms.LinkLabel linkLabel;
		/// <summary>
		/// Set by the UI thread and polled by the worker between steps and during transfers.
		/// </summary>
		private bool cancelled;
		private System.Windows.Forms.Timer tmrClose;
		/// <summary>
		/// Non-null selects install mode.
		/// </summary>
		private GenericManagerFactory installManager;
		/// <summary>
		/// Backing store for ChartsToInstall. Non-null selects InstallCharts over UpdateCharts.
		/// </summary>
		private List<ChartFile> installCharts;
		private System.Windows.Forms.Label lblConnectionStatus;
	}
}
