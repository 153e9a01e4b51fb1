/*
 * Feeds the GAFOR forecast manager from a bulletin download channel and from a local file cache.
 * The service registers a download agent with the bulletin manager and listens for newly
 * registered FIRs. The agent asks for data only while some registered FIR has one of the listed
 * prefixes, and its request carries the manager's last data change time. Downloaded bytes go
 * through AdviseNewGaforDataFromInternet, which parses them and writes them to gafor.bin only if
 * parsing succeeds. Deserialize reloads that file when it is less than three days old, and does
 * the parsing on the host's operation queue.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using System.IO;

namespace Garvelix.PelroZo.Briefing
{
	internal class GaforService
	{
		public GaforService(BulletinDownloadManager bulletinDownloadManager, GaforForecastManager gaforManager, string settingsPath)
		{
			this.bulletinDownloadManager = bulletinDownloadManager;
			this.gaforManager = gaforManager;
			this.settingsPath = settingsPath;

			bulletinDownloadManager.RegisteredFirs.EntitiesAdded += OnRegisteredFirAdded;

			agent = new GaforDownloadAgent(this);
			bulletinDownloadManager.AddAgent(agent);
		}

		private void OnRegisteredFirAdded(object sender, EntitiesAddedEventArgs<IcaoEntity> e)
		{
			// Interested holds the result of the agent's last ProduceRequest; if it was already
			// true, the agent is requesting already and no extra update is needed.
			if (agent.Interested)
				return;

			foreach (IcaoEntity fir in e.Entities)
			{
				if (GaforDownloadAgent.IsGaforFir(fir))
				{
					// One matching FIR is enough to trigger a single immediate request, hence the
					// break.
					agent.RequestImmediateUpdate(null);
					break;
				}
			}
		}

		public GaforForecastManager GaforManager { get { return gaforManager; } }
		public BulletinDownloadManager BulletinDownloadManager { get { return bulletinDownloadManager; } }

		public void Deserialize()
		{
			byte[] gaforData = null;
			// The cache counts only if its last-modified time is within three days; a failed read
			// leaves gafor data null, so nothing is queued.
			if (FileSystem.FileExists(GaforFile))
				if (FileSystem.GetLastModifiedUtc(GaforFile) > DateTime.UtcNow.AddDays(-3))
					try
					{
						gaforData = File.ReadAllBytes(GaforFile);
					}
					catch
					{
						// Ignore.
					}

			if (gaforData == null)
				return;

			// The parse is queued on the host rather than run on the caller, and parse errors are
			// swallowed inside the queued operation.
			bulletinDownloadManager.Host.EnqueueOperation(() =>
			{
				try
				{
					gaforManager.Deserialize(new MemoryStream(gaforData));
				}
				catch
				{
					// Ignore.
				}
			});
		}

		public void AdviseNewGaforDataFromInternet(byte[] rawBytes)
		{
			try
			{
				// The cache file is written only after deserialization succeeds, so an unparsable
				// download returns early and leaves the previous gafor.bin in place.
				using (MemoryStream ms = new MemoryStream(rawBytes))
					gaforManager.Deserialize(ms);
			}
			catch
			{
				return;
			}

			try
			{
				if (rawBytes != null)
					FileSystem.WriteFileContents(GaforFile, rawBytes);
			}
			catch
			{
				// Ignore.	
			}
		}

		private string GaforFile { get { return Path.Combine(settingsPath, "gafor.bin"); } }

		private BulletinDownloadManager bulletinDownloadManager;
		private GaforForecastManager gaforManager;
		private string settingsPath;

		private GaforDownloadAgent agent;
	}

	internal class GaforDownloadAgent : BulletinDownloadAgent
	{
		public GaforDownloadAgent(GaforService gaforService)
		{
			this.gaforService = gaforService;
		}

		public bool Interested { get { return interested; } }

		public static bool IsGaforFir(IcaoEntity fir)
		{
			// Matching uses only the first two letters of the ICAO identifier; for example, an
			// identifier starting "LO" gives true.
			switch (fir.Identifier.Substring(0, 2))
			{
				case "LO":
				case "LS":
				case "LJ":
				case "LD":
				case "ED":
				case "LH":
				case "LY":
				case "LQ":
				case "LR":
				case "LZ":
					return true;

				default:
					return false;
			}
		}

		public override void HandleResponse(byte[] response, object state)
		{
			// An empty response carries nothing to apply, so both the manager and the cache are
			// left untouched.
			if (response.Length == 0)
				return;

			gaforService.AdviseNewGaforDataFromInternet(response);
		}

		private bool GetInterested()
		{
			foreach (IcaoEntity fir in gaforService.BulletinDownloadManager.RegisteredFirs.AllRegisteredEntities)
				if (IsGaforFir(fir))
					return true;

			return false;
		}

		public override BulletinRequest ProduceRequest(object state)
		{
			// This is recomputed on every request, and OnRegisteredFirAdded reads it to decide
			// whether to force an update.
			interested = GetInterested();
			if (!interested)
				return null;

			// The three-byte payload stays as freshly allocated bytes until the manager has had
			// data; after that, the last change in minutes is written at offset 0.
			byte[] requestContent = new byte[3];
			if (gaforService.GaforManager.LastDataChange != DateTime.MinValue)
				BulletinDownloadManager.CopyMinutesToBuffer(requestContent, BulletinDownloadManager.ConvertDateTimeToMinutes(gaforService.GaforManager.LastDataChange), 0);
			return new BulletinRequest(requestContent);
		}

		/// <summary>
		/// Requests and responses use the same GAFOR package type.
		/// </summary>
		public override byte ResponsePackageType { get { return (byte) BulletinDownloadPackageType.Gafor; } }
		public override byte RequestPackageType { get { return (byte) BulletinDownloadPackageType.Gafor; } }

		private GaforService gaforService;
		private bool interested;
	}
}
