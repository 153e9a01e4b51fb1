using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Keeps the NOTAM briefing of each registered FIR current. Its agent asks the server which
	/// briefings changed; each new briefing is stored in the settings folder as
	/// notam_XXXX.ticks.bin (the FIR at characters 6 to 9 of the name, as DiskFirBriefing reads
	/// it) and handed to the NOTAM manager, which keeps the file open to read NOTAM text from.
	/// The hidden NOTAMs are stored beside them.
	/// </summary>
	internal class NotamDownloadManager
	{
		private const string BriefingFilePattern = "notam_*.bin";
		private const string HiddenNotamsFile = "hiddennotams.bin";

		/// <summary>
		/// A briefing older than this is shown with a warning of its age.
		/// </summary>
		private static readonly TimeSpan StaleBriefingAge = TimeSpan.FromHours(1);

		private NotamManager notamManager;
		private BulletinDownloadManager bulletinDownloadManager;
		private NotamDownloadDifferencesAgent agent;
		private HashSet<IcaoEntity> unsupportedFirs = new HashSet<IcaoEntity>();
		private string settingsPath;

		public NotamDownloadManager(NotamManager notamManager, BulletinDownloadManager bulletinDownloadManager)
		{
			this.notamManager = notamManager;
			this.bulletinDownloadManager = bulletinDownloadManager;

			agent = new NotamDownloadDifferencesAgent(this);
			bulletinDownloadManager.AddAgent(agent);
			bulletinDownloadManager.RegisteredFirs.EntitiesAdded += OnRegisteredFirsAdded;
		}

		public NotamManager NotamManager
		{
			get { return notamManager; }
		}

		private string SettingsPath
		{
			get
			{
				if (settingsPath == null)
					settingsPath = StorageServices.Instance.SettingsPath;
				return settingsPath;
			}
		}

		/// <summary>
		/// Newly registered FIRs are asked for at once rather than at the next refresh.
		/// </summary>
		private void OnRegisteredFirsAdded(object sender, EntitiesAddedEventArgs<IcaoEntity> e)
		{
			agent.RequestImmediateUpdate(new List<IcaoEntity>(e.Entities));
		}

		/// <summary>
		/// Asks at once for the briefing of a FIR, for example the FIR of an airfield being looked
		/// at.
		/// </summary>
		public void AddFlightInformationRegion(IcaoEntity fir)
		{
			agent.RequestImmediateUpdate(new List<IcaoEntity> { fir });
		}

		public static bool ShouldWarnAboutStaleBriefing(TimeSpan age)
		{
			return age >= StaleBriefingAge;
		}

		public bool IsNotamBriefingUnsupported(IcaoEntity fir)
		{
			return unsupportedFirs.Contains(fir);
		}

		public void AdviseFirNotSupported(IcaoEntity fir)
		{
			unsupportedFirs.Add(fir);
		}

		/// <summary>
		/// The server holds nothing newer than the briefing on disk, which is therefore current as
		/// of now.
		/// </summary>
		public void AdviseFirStillValid(IcaoEntity fir, DateTime lastChanged)
		{
			unsupportedFirs.Remove(fir);
			DiskFirBriefing package = notamManager.GetPackageForFir(fir);
			if (package == null)
				return;
			package.UpdateLastDatabaseChanged(lastChanged);
			package.UpdateValidAt(DateTime.UtcNow);
		}

		/// <summary>
		/// Stores a new briefing and puts it in place of the FIR's old one, whose file is then
		/// deleted. A briefing that does not read, or is not newer than the one held, is
		/// dropped.
		/// </summary>
		public void AdviseNewBriefing(IcaoEntity fir, byte[] briefingBytes)
		{
			unsupportedFirs.Remove(fir);

			string file = Path.Combine(SettingsPath, "notam_" + fir.Identifier + "." + DateTime.UtcNow.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".bin");
			try
			{
				FileSystem.WriteFileContents(file, briefingBytes);
			}
			catch (Exception)
			{
				FileSystem.TryDeleteFile(file);
				return;
			}

			DiskFirBriefing briefing = DiskFirBriefing.Deserialize(file);
			if (briefing == null || briefing.Fir != fir)
			{
				if (briefing != null)
					briefing.Dispose();
				FileSystem.TryDeleteFile(file);
				return;
			}

			DiskFirBriefing oldBriefing = notamManager.GetPackageForFir(fir);
			DiskFirBriefing replaced = notamManager.Add(briefing);
			if (replaced != null)
			{
				DeleteBriefing(replaced);
			}
			else if (oldBriefing != null)
			{
				// Not newer than the briefing held, so the manager kept the old one.
				DeleteBriefing(briefing);
			}
		}

		private static void DeleteBriefing(DiskFirBriefing briefing)
		{
			string file = briefing.Stream.Name;
			briefing.Dispose();
			FileSystem.TryDeleteFile(file);
		}

		/// <summary>
		/// Reads the stored briefings and hidden NOTAMs. Of several briefings for one FIR the
		/// newest is kept; the others, briefings older than a day and files that do not read are
		/// deleted. Runs off the UI thread; the caller hands the state to the NOTAM manager.
		/// </summary>
		public SerializedNotamState LoadSerializedState(string settingsPath)
		{
			this.settingsPath = settingsPath;

			Dictionary<IcaoEntity, DiskFirBriefing> briefings = new Dictionary<IcaoEntity, DiskFirBriefing>();
			string[] files;
			try
			{
				files = FileSystem.GetFiles(settingsPath, BriefingFilePattern);
			}
			catch (Exception)
			{
				files = new string[0];
			}

			foreach (string file in files)
			{
				DiskFirBriefing briefing = DiskFirBriefing.Deserialize(file);
				if (briefing == null)
				{
					FileSystem.TryDeleteFile(file);
					continue;
				}
				if (!NotamManager.IsTimestampStillValid(briefing.ValidAt))
				{
					DeleteBriefing(briefing);
					continue;
				}

				DiskFirBriefing other;
				if (briefings.TryGetValue(briefing.Fir, out other))
				{
					if (other.ValidAt >= briefing.ValidAt)
					{
						DeleteBriefing(briefing);
						continue;
					}
					DeleteBriefing(other);
				}
				briefings[briefing.Fir] = briefing;
			}

			return new SerializedNotamState(briefings.Values, LoadHiddenNotams());
		}

		private List<KeyValuePair<NotamIdentifier, HiddenNotamRecord>> LoadHiddenNotams()
		{
			List<KeyValuePair<NotamIdentifier, HiddenNotamRecord>> hidden = new List<KeyValuePair<NotamIdentifier, HiddenNotamRecord>>();
			string file = Path.Combine(SettingsPath, HiddenNotamsFile);
			if (!FileSystem.FileExists(file))
				return hidden;

			try
			{
				using (Stream stream = FileSystem.OpenReadStream(file))
				{
					BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						HiddenNotamRecord record = new HiddenNotamRecord();
						record.Identifier = NotamIdentifier.Deserialize(reader);
						record.SourceFirBriefing = IcaoEntity.FromBytes(reader.ReadBytes(3), 0);
						record.Effective = DateTime.FromBinary(reader.ReadInt64());
						hidden.Add(new KeyValuePair<NotamIdentifier, HiddenNotamRecord>(record.Identifier, record));
					}
				}
			}
			catch (Exception)
			{
				// A damaged file loses the hidden NOTAMs only; the briefings still load.
				hidden.Clear();
			}
			return hidden;
		}

		/// <summary>
		/// Writes the hidden NOTAMs; the briefings are already on disk.
		/// </summary>
		public void SaveState()
		{
			List<KeyValuePair<NotamIdentifier, HiddenNotamRecord>> hidden = notamManager.GetHiddenNotams();
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				writer.Write(hidden.Count);
				foreach (KeyValuePair<NotamIdentifier, HiddenNotamRecord> pair in hidden)
				{
					pair.Value.Identifier.Serialize(writer);
					writer.Write(pair.Value.SourceFirBriefing.ToBytes());
					writer.Write(pair.Value.Effective.ToBinary());
				}
				writer.Flush();
				FileSystem.WriteFileContents(Path.Combine(SettingsPath, HiddenNotamsFile), stream.ToArray());
			}
		}
	}
}
