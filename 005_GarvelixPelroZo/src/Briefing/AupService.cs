/*
 * Keeps the current AUP in step with a bulletin server and with a copy cached on disk. AupService
 * registers an AupDownloadAgent with the BulletinDownloadManager. The agent asks for data only
 * while some registered FIR identifier starts with E, L or U and the held validity ended more than
 * five minutes ago. A reply either carries a new AUP, which is handed to AupManager and written to
 * aup.bin, or confirms the held AUP with a new valid time. The valid time is stored as the file's
 * last-modified time, which Deserialize reads back.
 */
using System;
using System.IO;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
	class AupService
	{
		BulletinDownloadManager bulletinDownloadManager;
		AupManager aupManager;
		string settingsPath;
		AupDownloadAgent agent;

		public AupService(BulletinDownloadManager bulletinDownloadManager, AupManager aupManager, string settingsPath)
		{
			this.bulletinDownloadManager = bulletinDownloadManager;
			this.aupManager = aupManager;
			this.settingsPath = settingsPath;

			bulletinDownloadManager.RegisteredFirs.EntitiesAdded += OnRegisteredFirAdded;
			agent = new AupDownloadAgent(this);
			bulletinDownloadManager.AddAgent(agent);
		}

		void OnRegisteredFirAdded(object sender, EntitiesAddedEventArgs<IcaoEntity> e)
		{
			// Acts only when the last ProduceRequest found no qualifying FIR and the data is
			// stale; one qualifying newly added FIR is then enough to ask for an immediate update.
			if (agent.Interested)
				return;
			if (!agent.IsUpdateNeeded())
				return;
			foreach (IcaoEntity fir in e.Entities)
			{
				if (AupDownloadAgent.IsAupFir(fir))
				{
					agent.RequestImmediateUpdate(null);
					break;
				}
			}
		}

		public AupManager AupManager
		{
			get { return aupManager; }
		}

		public BulletinDownloadManager BulletinDownloadManager
		{
			get { return bulletinDownloadManager; }
		}
		
		public void AdviseNewValidTime(DateTime serverValid)
		{
			AupManager.UpdateCurrentValidity(serverValid);

			// Store persistently
			try
			{
				// The last-modified time doubles as the stored valid time; if setting it fails,
				// only the in-memory validity changes.
				FileSystem.SetLastModifiedUtc(AupFile, serverValid);
			}
			catch { }
		}

		public void Deserialize()
		{
			// Try to read from file system
			ConsolidatedAup serializedAup = null;
			DateTime serializedValid = DateTime.MinValue;
			if (FileSystem.FileExists(AupFile))
			{
				// If old then forget
				if (FileSystem.GetLastModifiedUtc(AupFile) > DateTime.UtcNow.AddDays(-3))
				{
					try
					{
						using (Stream stream = FileSystem.OpenReadStream(AupFile))
							serializedAup = ConsolidatedAup.Deserialize(stream);
						serializedValid = FileSystem.GetLastModifiedUtc(AupFile);
					}
					catch
					{
					}
				}
			}

			// Applied through the host's operation queue; a failed or skipped read advises null
			// with DateTime.MinValue.
			bulletinDownloadManager.Host.EnqueueOperation(
				() =>
				{
					// Advise
					aupManager.UpdateCurrentData(serializedAup, serializedValid);
				});
		}

		public void AdviseNewAupFromInternet(ConsolidatedAup aup, DateTime validTime, byte[] rawBytes)
		{
			// Advise
			if (aup != null)
				AupManager.UpdateCurrentData(aup, validTime);
			else
				AupManager.UpdateCurrentData(null, DateTime.MinValue);

			// Store persistently
			try
			{
				if (rawBytes != null)
				{
					// Writes only the payload without the 3-byte header, matching what Deserialize
					// reads back; a null rawBytes leaves the file untouched.
					FileSystem.WriteFileContents(AupFile, rawBytes);
					FileSystem.SetLastModifiedUtc(AupFile, validTime);
				}
			}
			catch { }
		}

		string AupFile
		{
			get { return Path.Combine(settingsPath, "aup.bin"); }
		}
	}

	class AupDownloadAgent : BulletinDownloadAgent
	{
		AupService aupService;
		bool interested;
		
		public AupDownloadAgent(AupService aupService)
		{
			this.aupService = aupService;
		}

		public bool Interested
		{
			get { return interested; }
		}

		public static bool IsAupFir(IcaoEntity fir)
		{
			string letter = fir.Identifier.Substring(0, 1);
			if (letter == "E" || letter == "L" || letter == "U")
				return true;
			return false;
		}

		public override void HandleResponse(byte[] response, object state)
		{
			// Check for "I'm still good"
			if (response.Length == 6)
			{
				ProcessStillValidResponse(response);
				return;
			}

			DateTime validTime = BulletinDownloadManager.ConvertMinutesToDateTime(BulletinDownloadManager.GetMinutesFromBuffer(response, 0));
			byte[] stream = new byte[response.Length - 3];
			Array.Copy(response, 3, stream, 0, stream.Length);
			response = stream;

			// Decompress
			ConsolidatedAup aup = null;
			try
			{
				using (MemoryStream memoryStream = new MemoryStream(response))
					aup = ConsolidatedAup.Deserialize(memoryStream);
				if (aup == null)
					throw new Exception();
			}
			catch
			{
				return;
			}

			aupService.AdviseNewAupFromInternet(aup, validTime, response);
		}

		void ProcessStillValidResponse(byte[] response)
		{
			int minutes = BulletinDownloadManager.GetMinutesFromBuffer(response, 0);
			// A zero first count is taken as no AUP: data is set to none and the cache file is
			// kept.
			if (minutes == 0)
			{
				aupService.AdviseNewAupFromInternet(null, DateTime.MinValue, null);
				return;
			}

			DateTime timestamp = BulletinDownloadManager.ConvertMinutesToDateTime(minutes);
			DateTime validTime = BulletinDownloadManager.ConvertMinutesToDateTime(BulletinDownloadManager.GetMinutesFromBuffer(response, 3));
			// The new valid time is applied only when the timestamp matches the held AUP and the
			// time has actually changed.
			if (aupService.AupManager.CurrentAup != null && aupService.AupManager.CurrentAup.Timestamp == timestamp && aupService.AupManager.ValidTime != validTime)
				aupService.AdviseNewValidTime(validTime);
		}

		bool GetInterested()
		{
			foreach (IcaoEntity fir in aupService.BulletinDownloadManager.RegisteredFirs.AllRegisteredEntities)
			{
				if (IsAupFir(fir))
					return true;
			}
			return false;
		}

		public bool IsUpdateNeeded()
		{
			// With ValidTime at 12:00 this turns true just after 12:05; a DateTime.MinValue valid
			// time always counts as stale.
			return DateTime.UtcNow > aupService.AupManager.ValidTime.AddMinutes(5);
		}

		public override BulletinRequest ProduceRequest(object state)
		{
			// See whether we're interested
			interested = GetInterested();
			if (!interested)
				return null;

			// See whether we need an update
			if (!IsUpdateNeeded())
				return null;

			// We do
			byte[] request = new byte[6];
			if (aupService.AupManager.CurrentAup != null)
				BulletinDownloadManager.CopyMinutesToBuffer(request, BulletinDownloadManager.ConvertDateTimeToMinutes(aupService.AupManager.CurrentAup.Timestamp), 0);
			if (aupService.AupManager.ValidTime != DateTime.MinValue)
				BulletinDownloadManager.CopyMinutesToBuffer(request, BulletinDownloadManager.ConvertDateTimeToMinutes(aupService.AupManager.ValidTime), 3);
			return new BulletinRequest(request);
		}

		public override byte ResponsePackageType
		{
			get { return 5; }
		}

		public override byte RequestPackageType
		{
			get { return 6; }
		}
	}
}
