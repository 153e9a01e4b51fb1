/*
 * Holds the latest dynamic data package and mirrors its time-filtered airspace into the airspace
 * manager. A download agent delivers new packages, which become CurrentPackage and are cached as
 * dynamicdata.bin. Deserialize reloads that cache through the host's operation queue. Each package
 * change, and each change to the NOTAM mapping options, rebuilds the airspace package added here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Mapping;
using Garvelix.Aviation;
using System.IO;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Briefing
{
	class DynamicDataManager
	{
		BulletinDownloadManager bulletinDownloadManager;
		DataManager dataManager;
		string settingsPath;
		DynamicDataDownloadAgent agent;
		DynamicDataPackage currentPackage;
		EntityPackage<AirspaceEntity> filteredPackage;

		public DynamicDataManager(BulletinDownloadManager bulletinDownloadManager, DataManager dataManager, string settingsPath)
		{
			this.bulletinDownloadManager = bulletinDownloadManager;
			this.dataManager = dataManager;
			this.settingsPath = settingsPath;

			dataManager.NotamManager.MappingOptions.OptionsChanged += OnNotamMappingOptionsChanged;

			agent = new DynamicDataDownloadAgent(this);
			bulletinDownloadManager.AddAgent(agent);
		}

		void OnNotamMappingOptionsChanged(object sender, EventArgs e)
		{
			AddFilteredAirspace();
		}

		void AddFilteredAirspace()
		{
			// Remove current
			if (filteredPackage != null)
			{
				dataManager.AirspaceManager.RemovePackage(filteredPackage, false);
				filteredPackage = null;
			}

			// Find NOTAM entities still currently visible
			List<AirspaceEntity> list = new List<AirspaceEntity>();
			if (CurrentPackage != null)
			{
				NotamMappingOptions options = dataManager.NotamManager.MappingOptions;
				foreach (DynamicDataAirspace el in CurrentPackage.Airspace.Entities)
				{
					// Keeps entities whose effective period overlaps the window: with a
					// 10:00–14:00 window, 13:00–18:00 stays and a period ending at 09:00 is
					// dropped.
					if (el.Data.EffectiveStartDate < options.MaxDate && el.Data.EffectiveEndDate >= options.MinDate)
						list.Add(el);
				}
			}

			// Add them
			if (list.Count > 0)
			{
				filteredPackage = new EntityPackage<AirspaceEntity>(list);
				this.dataManager.AirspaceManager.AddPackage(filteredPackage, false);
				dataManager.AirspaceManager.PopulateRadioServices(dataManager.WaypointManager.AerodromeManager);
			}
		}

		public void Deserialize()
		{
			// Try to read from file system
			DynamicDataPackage serializedPackage = null;
			if (FileSystem.FileExists(DynamicDataFile))
			{
				try
				{
					serializedPackage = DynamicDataPackage.FromBytes(File.ReadAllBytes(DynamicDataFile));
				}
				catch { }
			}

			bulletinDownloadManager.Host.EnqueueOperation(
				() =>
				{
					// Advise
					CurrentPackage = serializedPackage;
				});
		}

		public DynamicDataPackage CurrentPackage
		{
			get { return currentPackage; }
			private set
			{
				// Only a different reference triggers a rebuild; null clears the filtered
				// airspace.
				if (value != currentPackage)
				{
					currentPackage = value;
					AddFilteredAirspace();
				}
			}
		}
		
		string DynamicDataFile
		{
			get { return Path.Combine(settingsPath, "dynamicdata.bin"); }
		}
		
		public void AdviseNewDynamicDataFromInternet(DynamicDataPackage d, byte[] rawBytes)
		{
			// Advise
			CurrentPackage = d;

			// Store persistently
			try
			{
				// Write failures are ignored; the package is already applied in memory.
				if (rawBytes != null)
					FileSystem.WriteFileContents(DynamicDataFile, rawBytes);
			}
			catch { }
		}
	}
}
