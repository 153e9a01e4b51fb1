using System;
using System.IO;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// The licences of this device, read from the licence file: the records PelroZoLicensing
	/// reads, and the device login that DeviceLogin reads from the same file. The software may
	/// start only when the file holds a device login, which only a login to the server writes.
	/// </summary>
	internal class LicensingService
	{
		private string licenseFile;
		private PelroZoLicenseContainer licenses;
		private DeviceLogin deviceLogin;

		public event EventHandler LicensesChanged;

		public LicensingService()
			: this(StorageServices.Instance.LicenseFile)
		{
		}

		public LicensingService(string licenseFile)
		{
			this.licenseFile = licenseFile;
			Load();
		}

		public PelroZoLicenseContainer Licenses
		{
			get { return licenses; }
		}

		/// <summary>
		/// Null when the device is not logged in.
		/// </summary>
		public DeviceLogin DeviceLogin
		{
			get { return deviceLogin; }
		}

		public bool CanStartSoftware
		{
			get { return deviceLogin != null; }
		}

		/// <summary>
		/// Stores the login the server has just returned in the licence file, in place of any
		/// earlier one. A failure to write throws, and the licences stay as they were.
		/// </summary>
		public void AdviseNewDeviceLoginFromInternet(DeviceLogin newDeviceLogin)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(licenseFile));
			using (FileStream stream = File.Create(licenseFile))
			{
				newDeviceLogin.Serialize(stream);
			}
			Load();
			OnLicensesChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Asks the server for this device's login again, as once the subscription has run out
		/// and may since have been renewed; the server knows the device by the key in the user
		/// agent. The answer is stored as a login is, and is checked as any login is. A refusal,
		/// a failed connection or an answer that is not a login leaves the licences as they were,
		/// to be asked for again later.
		/// </summary>
		public async void TriggerLicenseUpdate(InternetConnectivity connectivity)
		{
			try
			{
				ServerQuery query = new ServerQuery(InternetConnectivity.GetUrlForApi("Login/UpdateDevice"), null);
				ServerQueryFinishedEventArgs e = await query.ExecuteAsync(connectivity, true);
				DeviceLogin newDeviceLogin;
				using (MemoryStream stream = new MemoryStream(e.DownloadedBytes))
				{
					newDeviceLogin = DeviceLogin.Deserialize(stream);
				}
				AdviseNewDeviceLoginFromInternet(newDeviceLogin);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Removes the licence file, so the software cannot start again until the user logs in.
		/// </summary>
		public void LogOut()
		{
			if (File.Exists(licenseFile))
			{
				File.Delete(licenseFile);
			}
			Load();
			OnLicensesChanged(EventArgs.Empty);
		}

		protected virtual void OnLicensesChanged(EventArgs e)
		{
			if (LicensesChanged != null)
			{
				LicensesChanged(this, e);
			}
		}

		private void Load()
		{
			licenses = PelroZoLicenseContainer.FromFile(licenseFile);
			deviceLogin = null;
			try
			{
				if (File.Exists(licenseFile))
				{
					using (FileStream stream = File.OpenRead(licenseFile))
					{
						deviceLogin = DeviceLogin.Deserialize(stream);
					}
				}
			}
			catch
			{
				// A missing, unreadable or tampered file leaves the device logged out.
			}
		}
	}
}
