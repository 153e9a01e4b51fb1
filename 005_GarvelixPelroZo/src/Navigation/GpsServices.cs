/*
 * Connects a primary GPS provider, and an optional backup, to NavigationData. Each incoming fix is
 * appended to a binary blackbox file, then queued (or, for the simulator, processed at once). It
 * is turned into fix state, speed, track, position, altitude and accuracy values. Open and
 * CloseDevice toggle IsDeviceOpen, whose setter resets the last fix, starts or stops the
 * one-second timer and the blackbox, and raises DeviceStateChanged. With trial options, a
 * per-minute timer counts usage and closes the device after 30 minutes. GpsTrialOptions decides
 * when navigation may restart.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Properties;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Navigation
{
	class AircraftSimulatorEventArgs : EventArgs
	{
		AircraftSimulator aircraft;

		public AircraftSimulatorEventArgs(AircraftSimulator aircraft)
		{
			this.aircraft = aircraft;
		}

		public AircraftSimulator Aircraft
		{
			get { return aircraft; }
		}
	}
	class PositionChangedEventArgs : EventArgs
	{
		NativeGpsPosition position;

		public PositionChangedEventArgs(NativeGpsPosition position)
		{
			this.position = position;
		}

		public NativeGpsPosition Position
		{
			get { return position; }
			set { position = value; }
		}
	}
	class CorrectAltitudeEventArgs : EventArgs
	{
		double longitude, latitude;
		float altitudeMetres;

		public CorrectAltitudeEventArgs(double longitude, double latitude, float altitudeMetres)
		{
			this.longitude = longitude;
			this.latitude = latitude;
			this.altitudeMetres = altitudeMetres;
		}

		public double Longitude
		{
			get { return longitude; }
		}
		public double Latitude
		{
			get { return latitude; }
		}
		public float AltitudeMetres
		{
			get { return altitudeMetres; }
			set { altitudeMetres = value; }
		}
	}

	class GpsServices
	{
		public const float DopToMetres = 20.5f;

		NavigationData navigationData;

		IGpsProvider primaryDevice;
		IGpsProvider backupDevice;

		bool isDeviceOpen;
		NativeGpsPosition lastPosition;

		GeoidLookupTable30 geoid;

		IDataManagerHost dataManagerHost;

		public event EventHandler DeviceStateChanged;

		IndependentTimer oneSecondTimer;
		BinaryWriter blackboxWriter;

		public GpsServices(NavigationData navigationData, IDataManagerHost dataManagerHost)
		{
			this.navigationData = navigationData;
			this.dataManagerHost = dataManagerHost;
		}

		public GeoidLookupTable30 Geoid
		{
			get { return geoid; }
			set { geoid = value; }
		}

		public IGpsProvider PrimaryDevice
		{
			get { return primaryDevice; }
			private set
			{
				// Handlers are moved from the old device to the new one, including the geoid
				// altitude hook for providers that ask for it. Setting null only detaches.
				if (value != primaryDevice)
				{
					if (primaryDevice != null)
					{
						primaryDevice.PositionChanged -= OnPrimaryDevicePositionChanged;
						IGpsProviderRequiringGeoidCorrection igpsrgc = primaryDevice as IGpsProviderRequiringGeoidCorrection;
						if (igpsrgc != null)
						{
							igpsrgc.CorrectGpsAltitude -= OnCorrectGpsAltitude;
						}
					}
					primaryDevice = value;
					if (primaryDevice != null)
					{
						primaryDevice.PositionChanged += OnPrimaryDevicePositionChanged;
						IGpsProviderRequiringGeoidCorrection igpsrgc = primaryDevice as IGpsProviderRequiringGeoidCorrection;
						if (igpsrgc != null)
						{
							igpsrgc.CorrectGpsAltitude += OnCorrectGpsAltitude;
						}
					}
				}
			}
		}
		public IGpsProvider BackupDevice
		{
			get { return backupDevice; }
		}

		private void OnCorrectGpsAltitude(object sender, CorrectAltitudeEventArgs e)
		{
			if (Geoid != null)
			{
				// Altitude is rewritten in place in the event args, so the provider reads back the
				// corrected value. Without a geoid table, the ellipsoid altitude passes through
				// unchanged.
				e.AltitudeMetres = Geoid.CorrectEllipsoidAltitude(e.Longitude, e.Latitude, e.AltitudeMetres);
			}
		}

		public NativeGpsPosition LastPosition
		{
			get { return lastPosition; }
		}
		public bool IsTrialVersion
		{
			get { return trialTimer != null && trialTimer.IsEnabled; }
		}

		public void CloseDevice()
		{
			if (!IsDeviceOpen) return;

			// The trial timer is disposed and the stop time recorded first, because
			// GpsTrialOptions measures the waiting period from LastGpsStopTime.
			if (trialTimer != null)
			{
				trialTimer.Dispose();
				trialTimer = null;
			}
			if (gpsTrialOptions != null)
			{
				gpsTrialOptions.LastGpsStopTime = DateTime.UtcNow;
			}

			PrimaryDevice.Close();
			CloseBackupDevice();
			// Clearing PrimaryDevice unsubscribes its handlers before IsDeviceOpen flips and
			// clears the navigation data.
			PrimaryDevice = null;
			IsDeviceOpen = false;
		}
		public void SetBackupDevice(IGpsProvider backupDevice)
		{
			if (backupDevice == null) throw new ArgumentNullException("backupDevice");
			// Only one backup at a time; another can be set only after CloseBackupDevice has
			// cleared this one.
			if (this.backupDevice != null) throw new InvalidOperationException();

			this.backupDevice = backupDevice;
			backupDevice.PositionChanged += OnBackupDevicePositionChanged;
		}
		private void CloseBackupDevice()
		{
			if (backupDevice != null)
			{
				backupDevice.PositionChanged -= OnBackupDevicePositionChanged;
				// Errors on close are ignored so that the backup is always detached and cleared.
				try { backupDevice.Close(); }
				catch { }

				backupDevice = null;
			}
		}

		GpsTrialOptions gpsTrialOptions;

		public void Open(IGpsProvider gpsProvider, GpsTrialOptions trialOptions)
		{
			if (IsDeviceOpen) return;

			this.gpsTrialOptions = trialOptions;
			if (trialOptions != null)
			{
				// Minutes used are reset only once the waiting period since the last stop has
				// passed. Otherwise the count continues from before.
				if (trialOptions.ShouldResetMinuteCounter())
				{
					trialOptions.MinutesUsed = 0;
				}

				// Ticks once a minute. Each tick adds one minute of use.
				trialTimer = new IndependentTimer(TimeSpan.FromMilliseconds(60000));
				trialTimer.Tick += OnTrialTimerTick;
				trialTimer.Start();
			}

			// The device must be set before IsDeviceOpen, because that setter checks whether
			// primaryDevice is the simulator to decide on the blackbox.
			PrimaryDevice = gpsProvider;
			IsDeviceOpen = true;
		}

		IndependentTimer trialTimer;
		private void OnTrialTimerTick(object sender, EventArgs e)
		{
			gpsTrialOptions.MinutesUsed++;
			if (gpsTrialOptions.MinutesUsed >= 30)
			{
				// CloseDevice disposes this same timer, so there are no further ticks once the
				// limit is reached.
				CloseDevice();

				string message = String.Format(LanguageStrings.NoticeEvaluationNavigationStopped, 30, 10);
				UserInterfaceServices.Instance.ShowMessage(message);
			}
		}

		protected virtual void OnDeviceStateChanged(EventArgs e)
		{
			if (DeviceStateChanged != null) DeviceStateChanged(this, e);
		}
		public bool IsDeviceOpen
		{
			get { return isDeviceOpen; }
			private set
			{
				if (value != isDeviceOpen)
				{
					isDeviceOpen = value;
					// Clear last position
					lastPosition = new NativeGpsPosition();
					PropagateDataToNavigation();

					navigationData.Navigating = value;
					if (isDeviceOpen)
					{
						if (oneSecondTimer == null)
						{
							oneSecondTimer = new IndependentTimer(TimeSpan.FromSeconds(1));
							oneSecondTimer.Tick += OnIntegrityTimerTick;
						}
						oneSecondTimer.Start();
					}
					else
					{
						// The timer is always created on the first open, so it exists whenever a
						// close is reached here.
						oneSecondTimer.Stop();
					}

					// Do blackbox only for real hardware GPS receivers
					if (isDeviceOpen && !(primaryDevice is GpsSimulator))
					{
						StartBlackBox();
					}
					else if (!isDeviceOpen && blackboxWriter != null)
					{
						// Stop blackbox
						try
						{
							// A single zero byte is written after the last record before the file
							// is closed.
							blackboxWriter.Write(byte.MinValue);
							blackboxWriter.Close();
						}
						catch { }
						blackboxWriter = null;
					}

					OnDeviceStateChanged(EventArgs.Empty);
				}
			}
		}

		private void StartBlackBox()
		{
			// Delete old blackboxes
			List<string> gpsBlackBoxes = new List<string>(FileSystem.GetFiles(StorageServices.Instance.LogsPath, "*.blackbox"));
			// With 5 or more files, the oldest Count+1-5 are deleted so the new file makes five.
			// For example, 7 files lose the 3 oldest.
			if (gpsBlackBoxes.Count >= 5)
			{
				// Sort by last write time
				gpsBlackBoxes.Sort(
					delegate(string s1, string s2)
					{
						return File.GetLastWriteTime(s1).CompareTo(File.GetLastWriteTime(s2));
					});

				for (int i = 0; i < gpsBlackBoxes.Count + 1 - 5; i++)
				{
					try
					{
						File.Delete(gpsBlackBoxes[i]);
					}
					catch { }
				}
			}

			string gpsFileName = DateTime.UtcNow.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture)
				+ ".gps.blackbox";
			string gpsFullPath = Path.Combine(StorageServices.Instance.LogsPath, gpsFileName);
			Stream blackboxStream = null;
			try
			{
				blackboxStream = new FileStream(gpsFullPath, FileMode.Create, FileAccess.Write);
			}
			catch
			{
				// If the file cannot be created, blackboxWriter stays null and later logging is
				// silently skipped.
				return;
			}

			blackboxWriter = new BinaryWriter(blackboxStream, Encoding.UTF8);

			// Version
			blackboxWriter.Write((int)1);
			// Start Time
			blackboxWriter.Write(DateTime.UtcNow.ToFileTimeUtc());
			// Time row added to make parsing simpler
			LogBlackBoxData(new NativeGpsPosition());
		}

		void OnIntegrityTimerTick(object sender, EventArgs e)
		{
			// Gives both providers a one-second heartbeat. The simulator uses it to move other
			// traffic.
			if (PrimaryDevice != null) PrimaryDevice.OneSecondTimer();
			if (backupDevice != null) backupDevice.OneSecondTimer();
		}

		private void OnPrimaryDevicePositionChanged(object sender, PositionChangedEventArgs e)
		{
			// Take out of the picture if we get a GPS fix
			if (backupDevice != null)
			{
				// While a backup exists, primary fixes lacking valid latitude and longitude are
				// dropped. The first valid one closes the backup for good.
				if (e.Position.LatitudeValid && e.Position.LongitudeValid)
				{
					CloseBackupDevice();
				}
				else
				{
					return;
				}
			}

			QueueIncomingPosition(e.Position);
		}

		private void OnBackupDevicePositionChanged(object sender, PositionChangedEventArgs e)
		{
			QueueIncomingPosition(e.Position);
		}

		private void QueueIncomingPosition(NativeGpsPosition position)
		{
			// Logged on the arrival thread before queuing, so the blackbox records arrival time,
			// not processing time.
			LogBlackBoxData(position);

			// Simulator runs even when app is minimised to the tray
			// So no need for the operation queue
			if (primaryDevice is GpsSimulator)
			{
				ProcessIncomingGpsData(position);
			}
			else
			{
				// Other devices are processed through the data manager's operation queue instead
				// of on the arrival thread.
				dataManagerHost.EnqueueOperation(
					delegate { ProcessIncomingGpsData(position); });
			}
		}

		private void LogBlackBoxData(NativeGpsPosition data)
		{
			if (blackboxWriter != null)
			{
				try
				{
					// Record layout is fixed: logging time, fix time, quality, the three DOPs,
					// satellites, altitude, track, latitude, longitude and speed. Each value after
					// the first is preceded by its valid flag. Flushing every record keeps the
					// file readable if the program stops.
					blackboxWriter.Write(SerializeDateTime(DateTime.UtcNow));
					blackboxWriter.Write(data.DateTimeValid);
					blackboxWriter.Write(SerializeDateTime(data.DateTime));
					blackboxWriter.Write((byte)data.FixQuality);
					blackboxWriter.Write(data.HorizontalDilutionOfPrecisionValid);
					blackboxWriter.Write((float)data.HorizontalDilutionOfPrecision);
					blackboxWriter.Write(data.VerticalDilutionOfPrecisionValid);
					blackboxWriter.Write((float)data.VerticalDilutionOfPrecision);
					blackboxWriter.Write(data.PositionDilutionOfPrecisionValid);
					blackboxWriter.Write((float)data.PositionDilutionOfPrecision);
					blackboxWriter.Write(data.SatelliteCountValid);
					blackboxWriter.Write((byte)data.SatelliteCount);
					blackboxWriter.Write(data.AltitudeValid);
					blackboxWriter.Write((float)data.AltitudeMetres);
					blackboxWriter.Write(data.TrackValid);
					blackboxWriter.Write((float)data.Track);
					blackboxWriter.Write(data.LatitudeValid);
					blackboxWriter.Write((float)data.Latitude);
					blackboxWriter.Write(data.LongitudeValid);
					blackboxWriter.Write((float)data.Longitude);
					blackboxWriter.Write(data.SpeedValid);
					blackboxWriter.Write((float)data.Speed);
					blackboxWriter.Flush();
				}
				catch
				{
				}
			}
		}

		private long SerializeDateTime(DateTime dateTime)
		{
			// ToFileTimeUtc throws for dates before 1601, so DateTime.MinValue is written as 0.
			if (dateTime == DateTime.MinValue) return 0;
			return dateTime.ToFileTimeUtc();
		}

		private void ProcessIncomingGpsData(NativeGpsPosition newPosition)
		{
			// Queued operations can run after the device has closed. Their fixes are then
			// discarded.
			if (!IsDeviceOpen) return;

			lastPosition = newPosition;
			
			PropagateDataToNavigation();

			PrimaryDevice.DispatchOtherData();
		}

		private void PropagateDataToNavigation()
		{
			navigationData.LastUpdated = DateTime.UtcNow;

			// HDOP bands: above 15 Poor, above 9 Moderate, above 4 Good, else Excellent. For
			// example, exactly 9 is Good.
			if (!lastPosition.HorizontalDilutionOfPrecisionValid)
			{
				navigationData.GpsFixState = GpsFixState.None;
			}
			else if (lastPosition.HorizontalDilutionOfPrecision > 15)
			{
				navigationData.GpsFixState = GpsFixState.Poor;
			}
			else if (lastPosition.HorizontalDilutionOfPrecision > 9)
			{
				navigationData.GpsFixState = GpsFixState.Moderate;
			}
			else if (lastPosition.HorizontalDilutionOfPrecision > 4)
			{
				navigationData.GpsFixState = GpsFixState.Good;
			}
			else
			{
				navigationData.GpsFixState = GpsFixState.Excellent;
			}

			if (lastPosition.SpeedValid && lastPosition.Speed >= 0 && lastPosition.Speed < 2000)
			{
				navigationData.Speed = (float)lastPosition.Speed;
			}
			else
			{
				navigationData.Speed = float.NaN;
			}
			navigationData.Track = lastPosition.TrackValid ? (float)lastPosition.Track : float.NaN;

			// Latitude excludes the poles themselves, while longitude accepts both ±180.
			if (lastPosition.LongitudeValid && lastPosition.LatitudeValid &&
				lastPosition.Longitude >= -180 && lastPosition.Longitude <= 180 &&
				lastPosition.Latitude > -90 && lastPosition.Latitude < 90)
			{
				navigationData.Position = new EarthPosition(lastPosition.Longitude, lastPosition.Latitude);
			}
			else
			{
				navigationData.Position = EarthPosition.Unknown;
			}

			// Altitude is accepted only with VDOP at most 15 and between -1000 and 30000 m, then
			// converted to feet. For example, 1000 m becomes about 3281 ft.
			if (lastPosition.VerticalDilutionOfPrecisionValid && lastPosition.VerticalDilutionOfPrecision <= 15 &&
				lastPosition.AltitudeValid && lastPosition.AltitudeMetres > -1000 && lastPosition.AltitudeMetres < 30000)
			{
				navigationData.Altitude = (float)lastPosition.AltitudeMetres * 3.28084f;
			}
			else
			{
				navigationData.Altitude = float.NaN;
			}
			// DOP times 20.5 gives metres. For example, HDOP 2 gives 41 m, and vertical accuracy
			// is further converted to feet.
			navigationData.VerticalAccuracyFeet = (lastPosition.VerticalDilutionOfPrecisionValid) ? (float)lastPosition.VerticalDilutionOfPrecision * DopToMetres * 3.28084f : float.NaN;
			navigationData.HorizontalAccuracyMetres = (lastPosition.HorizontalDilutionOfPrecisionValid) ? (float)lastPosition.HorizontalDilutionOfPrecision * DopToMetres : float.NaN;
		}
	}

	public class GpsTrialOptions
	{
		public const int TRIALMINUTES = 30;
		public const int WAITMINUTES = 10;

		public const int BRIEFINGROUTELENGTH = 50;

		public DateTime LastGpsStopTime
		{
			get;
			set;
		}

		public int MinutesUsed
		{
			get;
			set;
		}

		/// <summary>
		/// Blocks only when the full trial has been used and less than ten minutes have passed
		/// since the last stop. The wait is rounded up. For example, stopping 3.5 minutes ago gives
		/// 7.
		/// </summary>
		public bool CanStartNavigation(out int minutesToWait)
		{
			minutesToWait = 0;
			if (MinutesUsed >= TRIALMINUTES)
			{
				if (DateTime.UtcNow < LastGpsStopTime.AddMinutes(WAITMINUTES))
				{
					TimeSpan ts = LastGpsStopTime.AddMinutes(WAITMINUTES) - DateTime.UtcNow;
					minutesToWait = (int)Math.Ceiling(ts.TotalMinutes);
					return false;
				}
			}

			return true;
		}
		public bool ShouldResetMinuteCounter()
		{
			// With LastGpsStopTime never set, it is DateTime.MinValue, so this is true at once.
			return DateTime.UtcNow >= LastGpsStopTime.AddMinutes(WAITMINUTES);
		}
	}
}
