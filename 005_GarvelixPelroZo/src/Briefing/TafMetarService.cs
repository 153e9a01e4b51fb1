/*
 * Keeps TAF and METAR bulletins for registered airfields current and saved to disk. The service
 * hooks the download manager's airfield registry and the container's cache events. Newly
 * registered airfields that the agent finds stale get an immediate request, while cache changes
 * only mark the data dirty until SerializeIfNecessary writes it out. TafMetarDownloadAgent builds
 * a binary request that lists each airfield and the times of the bulletins already cached. It then
 * merges the decoded response back into the container through the service. Deserialize restores
 * the saved file and queues the merge on the manager's host.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Briefing {
	internal class TafMetarService {

		private BulletinDownloadManager bulletinDownloadManager;
		private TafMetarContainer tafMetarContainer;

		private string settingsPath;
		private bool tafMetarDirty;
		private TafMetarDownloadAgent agent;

		public TafMetarService(BulletinDownloadManager bulletinDownloadManager, TafMetarContainer tafMetarContainer, string settingsPath) {
			this.bulletinDownloadManager = bulletinDownloadManager;
			this.tafMetarContainer = tafMetarContainer;
			this.settingsPath = settingsPath;

			// Airfields added to the registry from now on are routed to OnRegisteredAirfieldAdded.
			bulletinDownloadManager.RegisteredAirfields.EntitiesAdded += OnRegisteredAirfieldAdded;
			this.TafMetarContainer.MetarCacheChanged += OnTafMetarChanged;
			this.TafMetarContainer.TafCacheChanged += OnTafMetarChanged;
			agent = new TafMetarDownloadAgent(this);
			bulletinDownloadManager.AddAgent(agent);
		}

		/// <summary>
		/// Only airfields without a handled response in the last five minutes are requested; if the
		/// whole batch is recent, no request is made at all.
		/// </summary>
		private void OnRegisteredAirfieldAdded(object sender, EntitiesAddedEventArgs<IcaoEntity> e) {
			List<IcaoEntity> update = new List<IcaoEntity>();
			
			foreach(IcaoEntity entity in e.Entities) {
				if(agent.IsUpdateNeeded(entity)) {
					update.Add(entity);
				}
			}

			if(update.Count != 0) {
				agent.RequestImmediateUpdate(update);
			}
		}

		/// <summary>
		/// This only marks the cache as needing a save; the write happens later in
		/// SerializeIfNecessary, so many changes cost a single write.
		/// </summary>
		private void OnTafMetarChanged(object sender, EventArgs e) {
			tafMetarDirty = true;
		}

		public TafMetarContainer TafMetarContainer {
			get {
				return tafMetarContainer;
			}
		}

		public BulletinDownloadManager BulletinDownloadManager {
			get {
				return bulletinDownloadManager;
			}
		}

		/// <summary>
		/// Airfields added between BeginBulkChanges and EndBulkChanges are requested together,
		/// when the outermost EndBulkChanges is called.
		/// </summary>
		public void BeginBulkChanges() {
			bulletinDownloadManager.RegisteredAirfields.BeginChanges();
		}

		public void EndBulkChanges() {
			bulletinDownloadManager.RegisteredAirfields.EndChanges();
		}

		/// <summary>
		/// Registers the airfield, so that its TAF and METAR are downloaded and kept up to date.
		/// </summary>
		public void AddEntity(IcaoEntity airfield) {
			bulletinDownloadManager.RegisteredAirfields.AddEntityPermanently(airfield);
		}

		public Metar GetCachedMetar(IcaoEntity airfield) {
			return tafMetarContainer.GetCachedMetar(airfield);
		}

		public Taf GetCachedTaf(IcaoEntity airfield) {
			return tafMetarContainer.GetCachedTaf(airfield);
		}

		/// <summary>
		/// The airfields of a chart package that have an ICAO entity, so can have a TAF or METAR.
		/// </summary>
		public static List<Aerodrome> GetIcaoAirfields(LoadedChartFile package) {
			List<Aerodrome> airfields = new List<Aerodrome>();
			foreach(EntityPackageBase entityPackage in package.EntityPackages) {
				EntityPackage<Aerodrome> aerodromePackage = entityPackage as EntityPackage<Aerodrome>;
				if(aerodromePackage == null) {
					continue;
				}
				foreach(Aerodrome airfield in aerodromePackage.Entities) {
					if(airfield.IcaoEntity != null) {
						airfields.Add(airfield);
					}
				}
			}
			return airfields;
		}

		/// <summary>
		/// Gets the weather for the airfields of a chart: registers them all, so their TAFs and
		/// METARs are requested in one go, asks for the rainfall tiles around them when rainfall is
		/// shown, and highlights them on the map.
		/// </summary>
		public static void GetWeatherForChartShell(List<Aerodrome> icaoFields, TafMetarService tafMetarService, RainfallDownloader rainfallDownloader, MapHighlightingService highlightingService, WeatherWarningOptions weatherOptions) {
			if(icaoFields.Count == 0) {
				return;
			}

			// The finally makes EndBulkChanges run even if AddEntity throws, so a failed
			// registration does not leave the registry's change batch open.
			tafMetarService.BeginBulkChanges();
			try {
				foreach(Aerodrome airfield in icaoFields) {
					tafMetarService.AddEntity(airfield.IcaoEntity);
				}
			}
			finally {
				tafMetarService.EndBulkChanges();
			}

			EarthPosition[] positions = new EarthPosition[icaoFields.Count];
			for(int i = 0; i < icaoFields.Count; i++) {
				positions[i] = icaoFields[i].Position;
			}

			if(weatherOptions.ShowRainfall) {
				// Airfields close together can map to the same rainfall tiles; the HashSet keeps
				// each tile once.
				HashSet<System.Drawing.Point> tiles = new HashSet<System.Drawing.Point>();
				foreach(EarthPosition position in positions) {
					tiles.UnionWith(RainfallDataManager.GetTilePositionsFromPosition(position));
				}
				rainfallDownloader.SetTemporaryTiles(tiles);
			}

			highlightingService.RequestHighlight(new HighlightRequestedEventArgs(icaoFields, PositionGeometry.CreateForPositions(positions)) {
				ZoomAndScrollMap = true
			});
		}

		/// <summary>
		/// The file is read on the calling thread, but the merge into the container is queued on
		/// the download manager's host. A missing or unreadable file is ignored, and the queued
		/// operation then does nothing.
		/// </summary>
		public void Deserialize() {
			TafMetarPackage serializedPackage = null;
			if(File.Exists(TafMetarFile)) {
				try {
					using(Stream stream = FileSystem.OpenReadStream(TafMetarFile)) {
						serializedPackage = TafMetarPackage.Deserialize(stream);
					}
				}
				catch {
				}
			}

			bulletinDownloadManager.Host.EnqueueOperation( delegate {
				if(serializedPackage != null) { 
					TafMetarContainer.Merge(serializedPackage);
				}
			});
		}

		/// <summary>
		/// The dirty flag is cleared only after a successful write, so a failed save is tried again
		/// on the next call.
		/// </summary>
		public void SerializeIfNecessary() {
			if(tafMetarDirty == false) {
				return;
			}

			try {
				TafMetarContainer.SerializeToFile(TafMetarFile);
				tafMetarDirty = false;
			}
			catch {
			}
		}


		/// <summary>
		/// Merge failures are swallowed here, so a bad download does not throw out of the agent's
		/// response handling.
		/// </summary>
		public void AdviseNewTafMetarDataFromInternet(TafMetarPackage downloadedTafMetar) {
			try {
				TafMetarContainer.Merge(downloadedTafMetar);
			}
			catch { }
		}

		private string TafMetarFile {
			get {
				return Path.Combine(settingsPath, "tafmetar.bin");
			}
		}
	}


	internal class TafMetarDownloadAgent : BulletinDownloadAgent {

		private TafMetarService tafMetarService;
		Dictionary<IcaoEntity, DateTime> airfieldsLastRequested;

		public TafMetarDownloadAgent(TafMetarService tafMetarService) {
			this.tafMetarService = tafMetarService;
			airfieldsLastRequested = new Dictionary<IcaoEntity, DateTime>();
		}

		/// <summary>
		/// If the response can't be decoded, the airfields get no timestamp, so IsUpdateNeeded
		/// stays true for them and the next request includes them again. State is cast to the
		/// airfield list that ProduceRequest attaches; a null or other object would throw here.
		/// </summary>
		public override void HandleResponse(byte[] response, object state) {
			TafMetarPackage package;
			try {
				package = TafMetarPackage.Deserialize(new MemoryStream(response));
			}
			catch {
				return;
			}

			// Timestamps are recorded when a response is handled, not when the request is built.
			foreach(IcaoEntity entity in (List<IcaoEntity>) state) {
				airfieldsLastRequested[entity] = DateTime.UtcNow;
			}
			
			tafMetarService.AdviseNewTafMetarDataFromInternet(package);
		}

		/// <summary>
		/// Returns false only when a response for this airfield was handled less than five minutes
		/// ago; an airfield never seen before always needs an update.
		/// </summary>
		public bool IsUpdateNeeded(IcaoEntity airfield) {
			DateTime date;
			if(airfieldsLastRequested.TryGetValue(airfield, out date)) {
				// Already requested recently.
				if((DateTime.UtcNow - date).TotalMinutes < 5.0) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// A null state means a refresh of all registered airfields. A list passed as state is
		/// filtered in place, so the caller's list also loses its recent airfields.
		/// </summary>
		public override BulletinRequest ProduceRequest(object state) {
			List<IcaoEntity> airfields = state as List<IcaoEntity>;
			if(airfields == null) {
				airfields = new List<IcaoEntity>(Manager.RegisteredAirfields.AllRegisteredEntities);
			}
			// Iterating backwards keeps the remaining indices valid while removing.
			for(int i = airfields.Count - 1; i >= 0; i--) {
				if(IsUpdateNeeded(airfields[i]) == false) {
					airfields.RemoveAt(i);
				}
			}

			// When every airfield is recent, this returns null rather than an empty request.
			if(airfields.Count == 0) {
				return null;
			}

			// The buffer holds a 4-byte count, then three blocks of 3 bytes per airfield, in the
			// same airfield order: identifiers, cached METAR observation times and cached TAF
			// forecast times. For 2 airfields that is 4 + 6 + 6 + 6 = 22 bytes, with the blocks at
			// offsets 4, 10 and 16.
			byte[] data = new byte[4 + airfields.Count * 3 + airfields.Count * 3 + airfields.Count * 3];
			// BitConverter writes the count in the machine's byte order.
			Array.Copy(BitConverter.GetBytes(airfields.Count), 0, data, 0, 4);
			int metarStart = 4;
			int tafStart = metarStart + airfields.Count * 3;
			int taf2Start = tafStart + airfields.Count * 3;

			foreach(IcaoEntity airfield in airfields) {
				airfield.ToBytes(data, metarStart);
				metarStart += 3;
				Metar metar = tafMetarService.TafMetarContainer.GetCachedMetar(airfield);
				if(metar != null) {
					// Times are sent as whole minutes since Metar.Datum2. An airfield with no
					// cached METAR leaves its 3 bytes at zero, and the same applies to TAFs below.
					TimeSpan metarTimeSpan = metar.Observed - Metar.Datum2;
					int metarMinutes = (int) Math.Round(metarTimeSpan.TotalMinutes);
					BulletinDownloadManager.CopyMinutesToBuffer(data, metarMinutes, tafStart);
				}
				tafStart += 3;
				Taf taf = tafMetarService.TafMetarContainer.GetCachedTaf(airfield);
				if(taf != null) {
					TimeSpan tafTimeSpan = taf.Forecast - Metar.Datum2;
					int tafMinutes = (int) Math.Round(tafTimeSpan.TotalMinutes);
					BulletinDownloadManager.CopyMinutesToBuffer(data, tafMinutes, taf2Start);
				}
				taf2Start += 3;
			}

			// The filtered list becomes the state that HandleResponse stamps with the time the
			// response is handled.
			return new BulletinRequest(data) {
				State = airfields
			};
		}

		public override byte ResponsePackageType {
			get {
				return 0;
			}
		}

		public override byte RequestPackageType {
			get {
				return 0;
			}
		}
	}
}
