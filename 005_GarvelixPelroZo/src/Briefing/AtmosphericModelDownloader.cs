/*
 * Keeps locally held wind forecasts in step with what the program needs and answers wind queries
 * from them. The agent polls through the bulletin download manager and passes each newly
 * advertised forecast model to the downloader. The downloader then posts a forecast request, built
 * from the current requirements, to the connectivity queue. A successful reply is parsed by the
 * manager into one atmospheric model per valid time and also cached to disk so Deserialize can
 * reload it later. The connectivity status and pending flag keep one forecast download in flight,
 * queuing later requirement changes as a single follow-up request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Garvelix.Aviation.Weather.Forecasts;
using Garvelix.Mapping;
using System.IO;

namespace Garvelix.PelroZo.Briefing
{
	class AtmosphericModelDownloader
	{
		AtmosphericModelManager atmosphericModel;
		ConnectivityQueue connectivityQueue;
		BulletinDownloadManager bulletinDownloadManager;
		string settingsPath;
		WeatherConnectivityStatus connectivityStatus;
		/// <summary>
		/// Set when requirements change during a download; after a successful download it triggers
		/// one further fetch covering everything requested meanwhile.
		/// </summary>
		bool pendingForecastRequest;
		WeatherForecastModel latestAvailableModel;
		AtmosphericModelAgent agent;
		public event EventHandler AvailabilityStatusChanged;
		public AtmosphericModelDownloader (AtmosphericModelManager atmosphericModel, ConnectivityQueue connectivityQueue, BulletinDownloadManager bulletinDownloadManager, string settingsPath)
		{
			this.atmosphericModel = atmosphericModel;
			this.connectivityQueue = connectivityQueue;
			this.bulletinDownloadManager = bulletinDownloadManager;
			this.settingsPath = settingsPath;

			// Requirement changes start a download attempt, and an upcoming time animation
			// registers hourly requirements for its range.
			atmosphericModel.Requirements.RequirementsChanged += new EventHandler (OnRequirementsChanged);
			atmosphericModel.TimeService.BeforeAnimation += new EventHandler<TimeAnimationEventArgs> (OnBeforeAnimation);

			// The agent is what learns of new forecast models, so without this registration
			// LatestAvailableModel is never set and nothing is downloaded.
			agent = new AtmosphericModelAgent (this);
			bulletinDownloadManager.AddAgent (agent);
		}

		/// <summary>
		/// Read errors are swallowed, so a missing or unreadable cache simply leaves no data, and
		/// parsing runs later through the host's operation queue rather than on the caller's stack.
		/// </summary>
		public void Deserialize ()
		{
			byte[] forecastData = null;
			if (File.Exists (ForecastFile)) {
				try {
					forecastData = File.ReadAllBytes (ForecastFile);
				}
				catch {}
			}

			if (forecastData != null)
				bulletinDownloadManager.Host.EnqueueOperation (delegate {
					try {
						atmosphericModel.LoadForecastData (forecastData, ForecastDataChangedReason.InitialDeserialization);
					}
					catch {}
				});
		}

		void OnBeforeAnimation (object sender, TimeAnimationEventArgs e)
		{
			AtmosphericModelRequirementManager requirementManager = atmosphericModel.Requirements;

			requirementManager.BeginBulkChanges ();
			// Inclusive of ToTime in one-hour steps, so 10:00 to 12:30 registers 10:00, 11:00 and
			// 12:00.
			for (DateTime dt = e.FromTime; dt <= e.ToTime; dt = dt.AddHours (1))
				requirementManager.RegisterDateTimeRequirement (dt);

			requirementManager.EndBulkChanges ();
		}

		void OnRequirementsChanged (object sender, EventArgs e)
		{
			DownloadNecessaryInformation ();
		}

		public WeatherForecastModel LatestAvailableModel {
			get { return latestAvailableModel; }
			private set {
				// Comparison is by reference, so assigning the model already held raises no
				// AvailabilityStatusChanged.
				if (value != latestAvailableModel) {
					latestAvailableModel = value;
					OnAvailabilityStatusChanged (EventArgs.Empty);
				}
			}
		}

		protected virtual void OnAvailabilityStatusChanged (EventArgs e)
		{
			if (AvailabilityStatusChanged != null)
				AvailabilityStatusChanged (this, e);
		}

		void DownloadNecessaryInformation ()
		{
			// The request embeds the latest model's Produced time, so nothing can be asked for
			// until a model has been advertised.
			if (LatestAvailableModel == null)
				return;

			// Any status other than Idle means a request is in flight; the change is remembered
			// instead of starting a second one.
			if (connectivityStatus == WeatherConnectivityStatus.Idle)
				FetchRequiredForecasts ();
			else
				this.pendingForecastRequest = true;
		}

		static Guid forecastDownloadJobGuid = new Guid (0xAAB2AC81, 0xB659, 0x4be6, 0xA8, 0x65, 0x7E, 0x26, 0xDD, 0x07, 0x00, 0xAA);

		void FetchRequiredForecasts ()
		{
			// With no region or no levels there is nothing to request, and the pending flag is
			// left as it was.
			if (atmosphericModel.Requirements.GetCombinedRegion ().IsEmpty ||
				atmosphericModel.Requirements.GetRequiredLevels ().Count == 0)
				return;

			pendingForecastRequest = false;

			string url = InternetConnectivity.GetUrlForApi ("Gfs/ModelData");

			// Set before enqueuing, so requirement changes arriving during the download mark a
			// pending request instead of fetching again.
			connectivityStatus = WeatherConnectivityStatus.WaitingForForecasts;

			QueuedServerQuery query = new QueuedServerQuery (forecastDownloadJobGuid, url, "Downloading Forecasts", "application/x-skydemon-weatherbriefing");
			query.UploadBytes = Encoding.UTF8.GetBytes (atmosphericModel.Requirements.GenerateForecastRequest (latestAvailableModel.Produced));
			query.FinishedUiThread += new EventHandler<ServerQueryFinishedEventArgs> (OnFinishedForecastsDownload);
			connectivityQueue.EnqueueJob (query);
		}

		void OnFinishedForecastsDownload (object sender, ServerQueryFinishedEventArgs e)
		{
			// Reset before the success check, so a failed download lets the next requirement
			// change start a fresh one, although a pending request is not retried here.
			connectivityStatus = WeatherConnectivityStatus.Idle;

			if (!e.Success)
				return;

			// A server answer flagged model-not-found loads and saves nothing; missing headers are
			// treated as data being present. Load and save failures are caught separately, so the
			// bytes are still cached even if parsing threw.
			if (e.Headers == null || e.Headers ["X-SkyDemon-WeatherForecasts-ModelNotFound"] != "true") {
				try {
					atmosphericModel.LoadForecastData (e.DownloadedBytes, ForecastDataChangedReason.DataUpdate);
				}
				catch {}

				try {
					File.WriteAllBytes (ForecastFile, e.DownloadedBytes);
				}
				catch {}

				if (pendingForecastRequest)
					FetchRequiredForecasts ();
			}
		}

		public AtmosphericModelManager AtmosphericModel {
			get { return atmosphericModel; }
		}

		public void AdviseNewModelFromInternet (WeatherForecastModel newModel, byte[] response)
		{
			LatestAvailableModel = newModel;
			DownloadNecessaryInformation ();
		}

		string ForecastFile {
			get { return Path.Combine (settingsPath, "forecast2.bin"); }
		}
	}

	/// <summary>
	/// Bulletin agent whose requests carry the produced time of the model already known and whose
	/// responses announce either a new model or the current model's status.
	/// </summary>
	class AtmosphericModelAgent : BulletinDownloadAgent
	{
		AtmosphericModelDownloader downloader;
		public AtmosphericModelAgent (AtmosphericModelDownloader downloader)
		{
			this.downloader = downloader;
		}

		public override void HandleResponse (byte[] response, object state)
		{
			// A three-byte reply carries only a minutes value; anything longer is a serialized
			// forecast model, and replies that fail to deserialize are dropped.
			if (response.Length == 3) {
				ProcessStillValidResponse (response);
				return;
			}

			WeatherForecastModel newModel = null;

			try {
				using (MemoryStream ms = new MemoryStream (response))
					newModel = WeatherForecastModel.Deserialize (ms);

				if (newModel == null)
					throw new Exception ();
			}
			catch {
				return;
			}

			downloader.AdviseNewModelFromInternet (newModel, response);
		}

		void ProcessStillValidResponse (byte[] response)
		{
			// Zero minutes clears the known model, which raises AvailabilityStatusChanged if one
			// was set and stops further forecast requests; any other value keeps the current
			// model.
			if (BulletinDownloadManager.GetMinutesFromBuffer (response, 0) == 0) {
				downloader.AdviseNewModelFromInternet (null, null);
				return;
			}
		}

		public override BulletinRequest ProduceRequest (object state)
		{
			// Left zero-filled when no model is known yet, otherwise holds the known model's
			// produced time in minutes.
			byte[] payload = new byte[3];
			if (downloader.LatestAvailableModel != null)
				BulletinDownloadManager.CopyMinutesToBuffer (payload, BulletinDownloadManager.ConvertDateTimeToMinutes (downloader.LatestAvailableModel.Produced), 0);
			return new BulletinRequest (payload);
		}

		public override byte ResponsePackageType {
			get { return 6; }
		}

		public override byte RequestPackageType {
			get { return 7; }
		}
	}

	/// <summary>
	/// Holds the parsed forecast epochs keyed by valid time, interpolates winds between them, and
	/// tracks the inspection level and the requirements that drive downloads.
	/// </summary>
	class AtmosphericModelManager
	{
		AtmosphericModelRequirementManager requirementManager;
		VerticalPosition inspectionLevel = VerticalPosition.Altitude (3000);
		WeatherTimeService timeService;

		Dictionary<DateTime, AtmosphericModel> loadedModelEpochs;

		public event EventHandler<ForecastDataEventArgs> ForecastDataChanged;
		public event EventHandler InspectionDetailsChanged;

		public AtmosphericModelManager (WeatherTimeService timeService)
		{
			this.timeService = timeService;
			requirementManager = new AtmosphericModelRequirementManager ();
			loadedModelEpochs = new Dictionary<DateTime, AtmosphericModel> ();
			// Each change of inspection time is registered as a requirement so forecasts covering
			// it get requested.
			timeService.TimeUpdated += new EventHandler (OnInspectionTimeUpdated);
		}

		void OnInspectionTimeUpdated (object sender, EventArgs e)
		{
			requirementManager.RegisterDateTimeRequirement (timeService.EffectiveInspectionTime);
		}

		public WeatherTimeService TimeService {
			get { return timeService; }
		}

		protected virtual void OnInspectionDetailsChanged (EventArgs e)
		{
			if (InspectionDetailsChanged != null)
				InspectionDetailsChanged (this, e);
		}

		protected virtual void OnForecastDataChanged (ForecastDataEventArgs e)
		{
			if (ForecastDataChanged != null)
				ForecastDataChanged (this, e);
		}

		public AtmosphericModelRequirementManager Requirements {
			get { return requirementManager; }
		}

		/// <summary>
		/// A header value other than the expected one returns without clearing existing data or
		/// raising the event. Otherwise previous epochs are discarded first, and any parse error
		/// empties the set entirely, so partial data never survives; the event fires in both cases.
		/// Unknown top-level tokens are skipped, and a repeated valid time replaces the earlier
		/// epoch.
		/// </summary>
		public void LoadForecastData (byte[] data, ForecastDataChangedReason reason)
		{
			using (MemoryStream ms = new MemoryStream (data))
			using (BinaryReader reader = new BinaryReader (ms, Encoding.UTF8)) {
				if (reader.ReadInt64 () != 7689292743L)
					return;

				SphereRegion region = SphereRegion.FromWNES (reader.ReadDouble (), reader.ReadDouble (), reader.ReadDouble (), reader.ReadDouble ());

				loadedModelEpochs.Clear ();
				try {
					while (true) {
						string str = reader.ReadString ();
						if (str == "EndData")
							break;
						else if (str == "StartEpoch") {
							AtmosphericModel model = ReadForecastEpoch (reader, region);
							loadedModelEpochs [model.ValidTime] = model;
						}
					}
				}
				catch {
					loadedModelEpochs.Clear ();
				}

				OnForecastDataChanged (new ForecastDataEventArgs (data, reason));
			}
		}

		AtmosphericModel ReadForecastEpoch (BinaryReader reader, SphereRegion region)
		{
			// Valid time is held as UTC, matching IsEpochLoaded, which rejects non-UTC input.
			DateTime epochValidTime = DateTime.FromFileTimeUtc (reader.ReadInt64 ());
			epochValidTime = DateTime.SpecifyKind (epochValidTime, DateTimeKind.Utc);
			TimeSpan forecastOffsetFromValidity = TimeSpan.FromHours (reader.ReadInt32 ());
			AtmosphericModel model = new AtmosphericModel (epochValidTime, forecastOffsetFromValidity);

			// An unknown token here throws, which LoadForecastData turns into discarding every
			// epoch.
			while (true) {
				string str = reader.ReadString ();
				if (str == "EndEpoch")
					break;
				else if (str == "WindData") {
					ReadWind (reader, model, region);
				}
				else throw new NotSupportedException ();
			}

			return model;
		}

		/// <summary>
		/// Level type A means altitude in feet, F flight level and H surface; the measurement ticks
		/// are read only to advance the stream, and a grid for an unrecognised level is read but
		/// not stored.
		/// </summary>
		void ReadWind (BinaryReader reader, AtmosphericModel model, SphereRegion region)
		{
			string levelType = reader.ReadString ();
			string level = reader.ReadString ();

			long measurementTicks = reader.ReadInt64 ();

			RawDataGrid grid = RawDataGrid.Deserialize (reader.BaseStream);

			WindGridReader windGridReader = new WindGridReader (grid);

			if (levelType == "A") {
				// amsl
				if (level == "1000")
					model.WindAltitude1000 = windGridReader;
				else if (level == "2000")
					model.WindAltitude2000 = windGridReader;
				else if (level == "3000")
					model.WindAltitude3000 = windGridReader;
				else if (level == "6000")
					model.WindAltitude6000 = windGridReader;
				else if (level == "9000")
					model.WindAltitude9000 = windGridReader;
				else if (level == "12000")
					model.WindAltitude12000 = windGridReader;
				else if (level == "15000")
					model.WindAltitude15000 = windGridReader;
			}
			else if (levelType == "F") {
				// flight level
				if (level == "100")
					model.WindFL100 = windGridReader;
				if (level == "120")
					model.WindFL120 = windGridReader;
				if (level == "140")
					model.WindFL140 = windGridReader;
				if (level == "160")
					model.WindFL160 = windGridReader;
				if (level == "180")
					model.WindFL180 = windGridReader;
				if (level == "200")
					model.WindFL200 = windGridReader;
				if (level == "220")
					model.WindFL220 = windGridReader;
				if (level == "240")
					model.WindFL240 = windGridReader;
			}
			else if (levelType == "H") {
				// surface
				if (level == "0")
					model.WindSurface = windGridReader;
			}
		}

		public bool IsEpochLoaded (DateTime epoch)
		{
			if (epoch.Kind != DateTimeKind.Utc) throw new ArgumentException ("epoch");
			return loadedModelEpochs.ContainsKey (epoch);
		}

		/// <summary>
		/// Epochs lie on three-hour boundaries. For 14:45 the residue is 2, so the start is 12:00
		/// and the fraction toward 15:00 is 2.75 / 3 ≈ 0.917. With only one bracketing epoch
		/// loaded, both outputs point to it and the fraction is 0 or 1; with neither, false is
		/// returned.
		/// </summary>
		bool GetModelEpochsFromDateTime (DateTime value, out AtmosphericModel epoch1, out AtmosphericModel epoch2, out double percentage)
		{
			if (value.Kind != DateTimeKind.Utc)
				throw new ArgumentException ("value");

			epoch1 = null;
			epoch2 = null;
			percentage = double.NaN;

			int hour = value.Hour;
			int residue = hour % 3;
			int epochStart = hour - residue;

			// Built without a kind, but DateTime equality compares ticks only, so it still matches
			// the UTC keys.
			DateTime epoch1Start = new DateTime (value.Year, value.Month, value.Day, epochStart, 0, 0);

			if (loadedModelEpochs.TryGetValue (epoch1Start, out epoch1)) {
				if (loadedModelEpochs.TryGetValue (epoch1Start.AddHours (3), out epoch2)) {
					percentage = (value - epoch1Start).TotalHours / 3;
					return true;
				}
				else {
					epoch2 = epoch1;
					percentage = 0.0;
					return true;
				}
			}
			else {
				if (loadedModelEpochs.TryGetValue (epoch1Start.AddHours (3), out epoch2)) {
					epoch1 = epoch2;
					percentage = 1.0;
					return true;
				}
				else {
					return false;
				}
			}
		}

		public Velocity GetWind (DateTime time, EarthPosition position, VerticalPosition level)
		{
			bool outOfBounds;
			return GetWind (time, position, level, false, out outOfBounds);
		}

		public Velocity GetWind (DateTime time, EarthPosition position, VerticalPosition level, bool interpolateSpatially, out bool outOfBounds)
		{
			if (!EarthPosition.IsValid (position))
				throw new InvalidOperationException ();

			AtmosphericModel epoch1, epoch2;
			double percentage;
			// Without a bracketing epoch the wind is reported invalid and out of bounds.
			if (!GetModelEpochsFromDateTime (time, out epoch1, out epoch2, out percentage)) {
				outOfBounds = true;
				return Velocity.Invalid;
			}

			// Values are moved onto the scale the model's level bands cover: 17500 feet becomes
			// FL175 (integer division, so 16050 becomes FL160) and FL50 becomes 5000 feet.
			if (level.Type == VerticalPositionType.Altitude && level.Value >= 16000)
				level = VerticalPosition.FlightLevel (level.Value / 100);
			else if (level.Type == VerticalPositionType.FlightLevel && level.Value <= 80)
				level = VerticalPosition.Altitude (level.Value * 100);

			bool outOfBounds1;
			Velocity velocity1 = epoch1.GetWind (position, level, interpolateSpatially, out outOfBounds1);
			Velocity velocity2;
			bool outOfBounds2;
			velocity2 = epoch2.GetWind (position, level, interpolateSpatially, out outOfBounds2);

			// Out of bounds if either epoch is, and the result is a blend weighted by the fraction
			// toward the later epoch.
			outOfBounds = outOfBounds1 || outOfBounds2;
			return WindGridReader.InterpolateWinds (velocity1, velocity2, percentage);
		}

		public VerticalPosition InspectionLevel {
			get { return inspectionLevel; }
		}

		/// <summary>
		/// Altitudes are clamped to 0 to 60000 and truncated to whole hundreds, so 2570 becomes
		/// 2500; flight levels throw. The change event fires only on a new level, but the
		/// requirement is registered whenever asked.
		/// </summary>
		public void SetInspectionAltitudeNew (VerticalPosition level, bool registerRequirement)
		{
			if (level.Type == VerticalPositionType.Altitude) {
				level.Value = Math.Max (level.Value, 0);
				level.Value = Math.Min (level.Value, 60000);
				level.Value = (level.Value / 100) * 100;
			}
			else if (level.Type == VerticalPositionType.Surface) {
				level = VerticalPosition.Surface;
			}
			else
				throw new NotSupportedException ();

			if (level != inspectionLevel) {
				inspectionLevel = level;
				OnInspectionDetailsChanged (EventArgs.Empty);
			}

			if (registerRequirement)
				requirementManager.RegisterLevelRequirement (level);
		}

		public void ResetRequirements ()
		{
			// The current inspection level is passed so the reset requirements still include it.
			requirementManager.Reset (inspectionLevel);
		}
	}
}
