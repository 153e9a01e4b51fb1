/*
 * Gathers binary requests from its agents into one upload, sends it as a queued server query and
 * hands each response package to the first agent whose response type matches. Full refreshes come
 * from a 30-second timer once RefreshMinutes have passed, from a licence change while a device is
 * logged in, and from SignalReady. Agent requests that arrive before the host runs the queued
 * batch are merged into one query. Agents must be added before SignalReady, because Ready is the
 * timer's running state. It also holds airfield and FIR registrations, and static helpers count
 * time from Sigmet.Datum2 and pack minutes into three bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;

namespace Garvelix.PelroZo.Briefing
{
	internal class BulletinDownloadManager
	{
		/// <summary>
		/// Leads every upload as a four-byte header.
		/// </summary>
		private const int BulletinRequestFileGuid = 1945621665;
		/// <summary>
		/// A response whose first four bytes differ from this value is dropped without reaching any
		/// agent.
		/// </summary>
		private const int BulletinResponseFileGuid = 1945621665;

		private ConnectivityQueue connectivityQueue;
		private List<BulletinDownloadAgent> agents;
		private RegisteredEntityCollection<IcaoEntity> registeredAirfields;
		private RegisteredEntityCollection<IcaoEntity> registeredFirs;
		private IndependentTimer refreshTimer;
		/// <summary>
		/// Per-agent state of requests waiting for the next batch; an empty dictionary means no
		/// TriggerBatch is queued yet.
		/// </summary>
		private Dictionary<BulletinDownloadAgent, object> batchAgentState;
		/// <summary>
		/// Time of the last full refresh; setting it to DateTime.MinValue makes the next tick
		/// refresh at once.
		/// </summary>
		private DateTime lastRefresh = DateTime.UtcNow;
		private int refreshMinutes = 5;

		public event EventHandler PermanentAirfieldsChanged;
		public event EventHandler PermanentFirsChanged;

		public BulletinDownloadManager(ConnectivityQueue connectivityQueue)
		{
			this.connectivityQueue = connectivityQueue;
			registeredAirfields = new RegisteredEntityCollection<IcaoEntity>();
			registeredFirs = new RegisteredEntityCollection<IcaoEntity>();
			agents = new List<BulletinDownloadAgent>();
			batchAgentState = new Dictionary<BulletinDownloadAgent, object>();
			connectivityQueue.Connectivity.Licensing.LicensesChanged += OnLicensesChanged;
			// The timer only polls. With RefreshMinutes at 5, the refresh happens on the first
			// 30-second tick after five minutes have passed, so it can run up to 30 seconds late.
			refreshTimer = new IndependentTimer(TimeSpan.FromSeconds(30));
			refreshTimer.Tick += OnRefreshTimerTick;
		}

		public IDataManagerHost Host { get { return connectivityQueue.Host; } }

		public int RefreshMinutes { get { return refreshMinutes; } set { refreshMinutes = value; } }

		public RegisteredEntityCollection<IcaoEntity> RegisteredAirfields { get { return registeredAirfields; } }

		public RegisteredEntityCollection<IcaoEntity> RegisteredFirs { get { return registeredFirs; } }

		protected virtual void OnPermanentAirfieldsChanged(EventArgs e)
		{
			if (PermanentAirfieldsChanged != null)
				PermanentAirfieldsChanged(this, e);
		}

		protected virtual void OnPermanentFirsChanged(EventArgs e)
		{
			if (PermanentFirsChanged != null)
				PermanentFirsChanged(this, e);
		}

		/// <summary>
		/// Forces a full refresh at once when licences change, but only while a device is logged
		/// in, so a change with no login sends nothing.
		/// </summary>
		private void OnLicensesChanged(object sender, EventArgs e)
		{
			if (connectivityQueue.Connectivity.Licensing.DeviceLogin != null)
			{
				lastRefresh = DateTime.MinValue;
				OnRefreshTimerTick(sender, e);
			}
		}

		public IEnumerable<IcaoEntity> GetPermanentFirs()
		{
			return registeredFirs.PermanentEntities;
		}

		public IEnumerable<IcaoEntity> GetPermanentAirfields()
		{
			return registeredAirfields.PermanentEntities;
		}

        /// <summary>
        /// Only the permanent setters raise the manager's change events; the temporary setters
        /// update the collection silently, apart from the collection's own EntitiesAdded.
        /// </summary>
        public void SetPermanentFirs(IEnumerable<IcaoEntity> firs)
        {
			registeredFirs.SetPermanentEntities(firs);
			OnPermanentFirsChanged(EventArgs.Empty);
		}

		public void SetTemporaryFirs(IEnumerable<IcaoEntity> firs)
		{
			registeredFirs.SetTemporaryEntities(firs);
		}

		public void SetPermanentAirfields(IEnumerable<IcaoEntity> airfields)
		{
			registeredAirfields.SetPermanentEntities(airfields);
			OnPermanentAirfieldsChanged(EventArgs.Empty);
		}

		public void SetTemporaryAirfields(IEnumerable<IcaoEntity> airfields)
		{
			registeredAirfields.SetTemporaryEntities(airfields);
		}

		/// <summary>
		/// Throws InvalidOperationException once Ready is true, so the agent list is fixed from
		/// SignalReady on. Setting Manager lets the agent's own RequestImmediateUpdate reach this
		/// manager.
		/// </summary>
		public void AddAgent(BulletinDownloadAgent agent)
		{
			if (this.Ready)
				throw new InvalidOperationException();
			agents.Add(agent);
			agent.Manager = this;
		}

		/// <summary>
		/// Ignored until SignalReady. When the queue is offline, the agent's state is dropped and a
		/// full request for all agents is built instead of a batch.
		/// </summary>
		internal void RequestImmediateUpdate(BulletinDownloadAgent agent, object state)
		{
			if (!this.Ready)
				return;

			if (connectivityQueue.Offline)
			{
				PerformFullRequest();
			}
			else
			{
				// We only send a single query to the server when several agents request data within a few milliseconds of one another.
				// So first we store the requests and the time of the first request.
				bool firstInBatch = (batchAgentState.Count == 0);
				if (batchAgentState.ContainsKey(agent))
				{
					// We allow the the agent to only request an update once per batch
					batchAgentState[agent] = null;
				}
				else
				{
					batchAgentState[agent] = state;
				}
				// Only the request that opens a batch schedules TriggerBatch; later ones join it.
				// For example, A, then B with state s, then A again before the operation runs
				// leaves {A: null, B: s} for one query.
				if (firstInBatch)
					Host.EnqueueOperation(() =>
					{
						TriggerBatch();
					});
			}
		}

		private void TriggerBatch()
		{
			// The batch is copied and cleared before sending, so requests that arrive while this
			// query is built open a new batch.
			Dictionary<BulletinDownloadAgent, object> agentState = new Dictionary<BulletinDownloadAgent, object>(batchAgentState);
			batchAgentState.Clear();
			List<BulletinDownloadAgent> agents = new List<BulletinDownloadAgent>(agentState.Keys);
			// Each batch gets a fresh job id, while every full refresh uses
			// bulletinRefreshJobGuid.
			Guid jobId = Guid.NewGuid();

			PerformDownloadRequest(agents, jobId, agentState);
		}

		private void OnRefreshTimerTick(object sender, EventArgs e)
		{
			if (DateTime.UtcNow > lastRefresh.AddMinutes(RefreshMinutes))
			{
				lastRefresh = DateTime.UtcNow;
				PerformFullRequest();
			}
		}

		private void PerformFullRequest()
		{
			PerformDownloadRequest(agents, bulletinRefreshJobGuid, null);
		}

		/// <summary>
		/// Upload layout: the four-byte header, then, for each agent that returned a request, its
		/// one-byte RequestPackageType, a four-byte length and the raw bytes. Agents returning null
		/// are left out, and agentState maps each included agent to its request's State for the
		/// reply.
		/// </summary>
		private void PerformDownloadRequest(List<BulletinDownloadAgent> agents, Guid jobId, Dictionary<BulletinDownloadAgent, object> state)
		{
			byte[] uploadBytes;
			Dictionary<BulletinDownloadAgent, object> agentState = new Dictionary<BulletinDownloadAgent, object>();
			using (MemoryStream uploadStream = new MemoryStream())
			{
				BinaryWriter writeUpload = new BinaryWriter(uploadStream, Encoding.UTF8);
				writeUpload.Write(BulletinRequestFileGuid);

				// A null list counts as empty, which leaves only the header.
				foreach (BulletinDownloadAgent agent in agents ?? (IEnumerable<BulletinDownloadAgent>)new BulletinDownloadAgent[0])
				{
					object agentSpecificState;
					// Agents missing from the state map, as in every full refresh, get null.
					if (state == null || !state.TryGetValue(agent, out agentSpecificState))
						agentSpecificState = null;
					BulletinRequest agentRequest = agent.ProduceRequest(agentSpecificState);
					if (agentRequest == null)
						continue;
					writeUpload.Write(agent.RequestPackageType);
					writeUpload.Write(agentRequest.RawData.Length);
					writeUpload.Write(agentRequest.RawData);
					agentState[agent] = agentRequest.State;
				}
				// The header alone is four bytes, so a length of exactly 4 means no agent produced
				// a request and nothing is sent.
				uploadBytes = uploadStream.ToArray();
			}

			// Do not perform trivial updates such as when connectivity restored and we have no licences
			if (uploadBytes.Length == 4)
				return;

			// We only send a single query to the server regardless of how many agents provided a genuine request
			// We later distribute back the results to whatever agents provided data to be requested				
			QueuedServerQuery job = new QueuedServerQuery(jobId, InternetConnectivity.GetUrlForApi("Bulletin/Refresh"), "Updating Briefing Data", "application/x-pelrozo-weatherbulletins");
			job.UploadBytes = uploadBytes;
			// The agent state map travels as job.Data so OnFinishedDownload can hand each agent
			// back its own request State.
			job.FinishedUiThread += OnFinishedDownload;
			job.Data = agentState;
			this.connectivityQueue.EnqueueJob(job);
		}

		/// <summary>
		/// Failed queries, data that will not unzip or is shorter than four bytes, and a wrong
		/// header are all dropped silently. Packages are then read as a one-byte type, a four-byte
		/// length and the bytes, until the stream ends.
		/// </summary>
		private void OnFinishedDownload(object sender, ServerQueryFinishedEventArgs e)
		{
			ServerQuery job = (ServerQuery)sender;

			if (!e.Success)
				return;

			byte[] responseBytes;
			try
			{
				responseBytes = InternetConnectivity.UncompressDataZipFormat(e.DownloadedBytes);
				if (responseBytes.Length < 4)
					throw new Exception();
			}
			catch (Exception)
			{
				// Ignore error, we can't use the downloaded data
				return;
			}

			Dictionary<BulletinDownloadAgent, object> agentState = (Dictionary<BulletinDownloadAgent, object>)job.Data;
			MemoryStream responseDataStream = new MemoryStream(responseBytes);
			BinaryReader responseFile = new BinaryReader(responseDataStream, Encoding.UTF8);

			int responseFileTag = responseFile.ReadInt32();
			if (responseFileTag != BulletinResponseFileGuid)
				return;
			while (responseDataStream.Position < responseDataStream.Length)
			{
				byte agentPackageType = responseFile.ReadByte();
				int agentPackageLength = responseFile.ReadInt32();
				// A package whose stated length runs past the end stops parsing; packages before
				// it have already been delivered.
				if (responseDataStream.Position + agentPackageLength > responseDataStream.Length)
					return;
				long agentPackageStart = responseDataStream.Position;
				byte[] agentPackageBytes = responseFile.ReadBytes(agentPackageLength);
				ProcessAgentPackage(agentPackageType, agentPackageBytes, agentState);
				// Moves to the declared end of the package, so the next read starts at the
				// following type byte.
				responseDataStream.Seek(agentPackageStart + agentPackageLength, SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// The timer is started before the tick so that Ready is already true. Resetting
		/// lastRefresh lets that tick's time check pass, so a full request goes out at once.
		/// </summary>
		public void SignalReady()
		{
			refreshTimer.Start();
			lastRefresh = DateTime.MinValue; // Force immediate refresh
			OnRefreshTimerTick(refreshTimer, EventArgs.Empty);
		}

		public bool Ready { get { return refreshTimer.IsEnabled; } }

		/// <summary>
		/// Only the first agent with a matching ResponsePackageType gets the package, and a type
		/// that no agent claims is dropped. The state is whatever that agent's request set in this
		/// job, or null if the agent sent no request in it.
		/// </summary>
		private void ProcessAgentPackage(byte packageType, byte[] agentPackageBytes, Dictionary<BulletinDownloadAgent, object> agentState)
		{
			foreach (BulletinDownloadAgent agent in agents)
			{
				if (agent.ResponsePackageType == packageType)
				{
					object thisAgentState;
					if (!agentState.TryGetValue(agent, out thisAgentState))
						thisAgentState = null;
					agent.HandleResponse(agentPackageBytes, thisAgentState);
					break;
				}
			}
		}

		/// <summary>
		/// Whole seconds since Sigmet.Datum2, rounded; a time 90.4 seconds after the datum gives
		/// 90.
		/// </summary>
		public static uint ConvertDateTimeToSeconds(DateTime dateTime)
		{
			return (uint)Math.Round((dateTime - Sigmet.Datum2).TotalSeconds);
		}

		public static DateTime ConvertSecondsToDateTime(uint seconds)
		{
			return Sigmet.Datum2.AddSeconds(seconds);
		}

		/// <summary>
		/// Math.Round here rounds halves to even, so 2.5 minutes after the datum gives 2 and 3.5
		/// gives 4.
		/// </summary>
		public static int ConvertDateTimeToMinutes(DateTime dateTime)
		{
			return (int)Math.Round((dateTime - Sigmet.Datum2).TotalMinutes);
		}

		public static DateTime ConvertMinutesToDateTime(int minutes)
		{
			return Sigmet.Datum2.AddMinutes(minutes);
		}

		/// <summary>
		/// Reads a big-endian three-byte value: bytes 1, 2, 3 give 65536 + 512 + 3 = 66051.
		/// </summary>
		public static int GetMinutesFromBuffer(byte[] buffer, int offset)
		{
			return ((int)buffer[offset] << 16) + ((int)buffer[offset + 1] << 8) + (int)buffer[offset + 2];
		}

		/// <summary>
		/// The inverse of GetMinutesFromBuffer, keeping the low 24 bits: 66051 writes 1, 2, 3, and
		/// 16777216 wraps to 0, 0, 0.
		/// </summary>
		public static void CopyMinutesToBuffer(byte[] buffer, int minutes, int offset)
		{
			minutes = minutes % (1 << 24);
			buffer[offset++] = (byte)(minutes / (1 << 16));
			minutes = minutes % (1 << 16);
			buffer[offset++] = (byte)(minutes / (1 << 8));
			minutes = minutes % (1 << 8);
			buffer[offset] = (byte)minutes;
		}

		/// <summary>
		/// The shared job id for every full refresh request.
		/// </summary>
		private static Guid bulletinRefreshJobGuid = new Guid("{37ADEE6C-7E46-4B74-A4CC-0A6F918C7816}");
	}

	/// <summary>
	/// Pairs a request payload, which must not be null, with a State object that the manager later
	/// passes to the same agent's HandleResponse.
	/// </summary>
	internal class BulletinRequest
	{
		private byte[] rawData;

		public BulletinRequest(byte[] rawData)
		{
			if (rawData == null)
				throw new ArgumentNullException();
			this.rawData = rawData;
		}

		public byte[] RawData { get { return rawData; } }

		public object State { get; set; }
	}

	/// <summary>
	/// Subclasses give their request and response package types, build a request from the batched
	/// state (or return null to skip), and parse their response package. RequestImmediateUpdate
	/// does nothing until AddAgent has set Manager.
	/// </summary>
	internal abstract class BulletinDownloadAgent
	{
		private BulletinDownloadManager manager;

		public abstract byte RequestPackageType { get; }

		public abstract byte ResponsePackageType { get; }

		public abstract BulletinRequest ProduceRequest(object state);

		public abstract void HandleResponse(byte[] response, object state);

		public BulletinDownloadManager Manager { get { return manager; } internal set { manager = value; } }

		public void RequestImmediateUpdate(object state)
		{
			if (Manager != null)
				Manager.RequestImmediateUpdate(this, state);
		}
	}
}
