/*
 * Keeps the shared SigmetContainer in step with downloads and with a copy saved as sigmet.bin
 * under the settings path. The constructor registers a SigmetDownloadAgent with the download
 * manager. It then asks the agent for an immediate update whenever new FIRs are registered,
 * limited to those the agent says need one. Deserialize loads the saved file and queues the copy
 * into the live container on the host. AdviseNewSigmetDataFromInternet merges each downloaded
 * container and then rewrites or deletes the file.
 */
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
	internal class SigmetService
	{
		private BulletinDownloadManager bulletinDownloadManager;

		private SigmetContainer sigmetContainer;

		private string settingsPath;

		private SigmetDownloadAgent agent;

		public SigmetContainer SigmetContainer
		{
			get
			{
				return sigmetContainer;
			}
		}

		public BulletinDownloadManager BulletinDownloadManager
		{
			get
			{
				return bulletinDownloadManager;
			}
		}

		private string SigmetFile => Path.Combine(settingsPath, "sigmet.bin");

		public SigmetService(BulletinDownloadManager bulletinDownloadManager, SigmetContainer sigmetContainer, string settingsPath)
		{
			this.bulletinDownloadManager = bulletinDownloadManager;
			this.sigmetContainer = sigmetContainer;
			this.settingsPath = settingsPath;
			bulletinDownloadManager.RegisteredFirs.EntitiesAdded += OnRegisteredFirAdded;
			agent = new SigmetDownloadAgent(this);
			bulletinDownloadManager.AddAgent(agent);
		}

		private void OnRegisteredFirAdded(object sender, EntitiesAddedEventArgs<IcaoEntity> e)
		{
			List<IcaoEntity> list = new List<IcaoEntity>();
			foreach (IcaoEntity entity in e.Entities)
			{
				if (agent.IsUpdateNeeded(entity))
				{
					list.Add(entity);
				}
			}
			if (list.Count != 0)
			{
				agent.RequestImmediateUpdate(list);
			}
		}

		public void Deserialize()
		{
			SigmetContainer serializedContainer = null;
			if (File.Exists(SigmetFile))
			{
				try
				{
					serializedContainer = new SigmetContainer();
					using (Stream stream = new FileStream(SigmetFile, FileMode.Open, FileAccess.Read))
					{
						serializedContainer.Deserialize(stream);
					}
				}
				catch
				{
				}
			}
			// The copy into the live container runs as a host operation, while the file itself is
			// read on the calling thread.
			bulletinDownloadManager.Host.EnqueueOperation(delegate
			{
				if (serializedContainer != null)
				{
					SigmetContainer.CopyFrom(serializedContainer);
				}
			});
		}

		public void AdviseNewSigmetDataFromInternet(SigmetContainer downloadedSigmet)
		{
			try
			{
				SigmetContainer.MergeFromDownloadedContainer(downloadedSigmet);
			}
			catch
			{
				// If the merge throws, the saved file is left as it was.
				return;
			}
			try
			{
				// An empty container removes the file instead, so a later Deserialize does not
				// reload old warnings.
				if (SigmetContainer.Count != 0)
				{
					using (SwitchedFileStream2 switchedFileStream = new SwitchedFileStream2(SigmetFile))
					{
						SigmetContainer.Serialize(switchedFileStream.Stream, 2);
						switchedFileStream.NotifySuccess();
						return;
					}
				}
				if (FileSystem.FileExists(SigmetFile))
				{
					FileSystem.TryDeleteFile(SigmetFile);
				}
			}
			catch
			{
			}
		}
	}
}
