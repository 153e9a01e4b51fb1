/*
 * Runs one HTTP request for a connectivity queue and hands the outcome back to that queue. Execute
 * gets a web client from the queue's connectivity and either POSTs UploadBytes or, when they are
 * null, downloads from the URL. The matching completion handler detaches itself and calls
 * ProcessCompleted, which reads the server's status headers, disposes the client and reports
 * everything through the queue's NotifyJobFinished. Queue must be assigned before Execute, and the
 * job can start again only after its previous request has completed. DownloadDataFinishedEventArgs
 * carries a finished request's result for the DownloadFinished event.
 */
using System;
using System.Net;
using System.Globalization;
using System.Text;
namespace Garvelix.PelroZo
{
	internal class DownloadDataJob
	{
        private Guid jobType;
        private String url;
		private String friendlyStatus = String.Empty;
        /// <summary>
        /// Caller-supplied value carried with the job; nothing here reads it.
        /// </summary>
        private Object data;
        private Byte[] uploadBytes;
        private ConnectivityQueue queue;
        private WebClient webClient;
        public event EventHandler<DownloadDataFinishedEventArgs> DownloadFinished;
        public DownloadDataJob(Guid jobType, String url, String friendlyStatus)
        {
            this.jobType = jobType;
			this.url = url;
			this.friendlyStatus = friendlyStatus;
        }
        public Guid JobType
		{
			get { return this.jobType; }
		}
        public String Url
        {
            get { return this.url; }
        }
		public String FriendlyStatus
		{
			get { return this.friendlyStatus; }
		}
        public Object Data
        {
            get { return this.data; }
            set { this.data = value; }
        }
        protected internal virtual void OnDownloadFinished(DownloadDataFinishedEventArgs e)
        {
            if (this.DownloadFinished != null)
            {
                this.DownloadFinished(this, e);
            }
        }
        public ConnectivityQueue Queue
        {
            get { return this.queue; }
            internal set { this.queue = value; }
        }
        public Byte[] UploadBytes
        {
            get { return this.uploadBytes; }
            set { this.uploadBytes = value; }
        }
        /// <summary>
        /// Encodes the text as UTF-8 into UploadBytes, which makes Execute send a POST.
        /// </summary>
        public void SetUploadString(String content)
        {
            UploadBytes = Encoding.UTF8.GetBytes(content);
        }
        public void Execute()
        {
            // A non-null client means a request is still running; ProcessCompleted clears it.
            if(this.webClient != null)
            {
                throw new InvalidOperationException();
            }
            this.webClient = Queue.Connectivity.CreateWebClient(30);
            if(UploadBytes != null)
            {
                webClient.UploadDataCompleted += OnUploadCompleted;
                webClient.UploadDataAsync(new Uri(this.url), "POST", UploadBytes);
            }
            else
            {
                webClient.DownloadDataCompleted += OnDownloadCompleted;
                webClient.DownloadDataAsync(new Uri(this.url));
            }
        }
        void OnUploadCompleted(Object sender, UploadDataCompletedEventArgs e)
        {
            // With no current client there is nothing to unhook or read headers from, so the event
            // is logged and dropped.
            if(this.webClient == null)
            {
                // Attempt to debug crasher
                CrashReporter.LogException(new Exception("Debug: Null WebClient detected in OnUploadCompleted"));
                return;
            }
            this.webClient.UploadDataCompleted -= OnUploadCompleted;
            // Reading Result when Error is set throws, so it is read only on success.
            ProcessCompleted(e.Error, e.Error == null ? e.Result : null);
        }
        void OnDownloadCompleted(Object sender, DownloadDataCompletedEventArgs e)
        {
            if(this.webClient == null)
            {
                // Attempt to debug crasher
                CrashReporter.LogException(new Exception("Debug: Null WebClient detected in OnUploadCompleted"));
                return;
            }
            this.webClient.DownloadDataCompleted -= OnDownloadCompleted;
            ProcessCompleted(e.Error, e.Error == null ? e.Result : null);
        }
        void ProcessCompleted(Exception responseException, Byte[] responseBytes)
        {
            // A reply without headers is treated as a failure because the status headers below are
            // needed.
            if(responseException == null && this.webClient.ResponseHeaders == null)
            {
                responseException = new Exception("No headers were returned with the web request.");
            }
            var headers = this.webClient.ResponseHeaders;
            Boolean dataInvalid = false;
            String dataInvalidMessage = null;
            // -1 means the subscription token header was absent.
            Int64 subscriptionToken = -1;
            if(responseException == null)
			{
				String dataInvalidHeader = headers["X-PelroZo-DataInvalid"];
				if(dataInvalidHeader == "true")
				{
					dataInvalid = true;
				}
				if (headers["X-PelroZo-DataInvalidMessage"] != null)
				{
					dataInvalidMessage = headers["X-PelroZo-DataInvalidMessage"];
				}
				if(headers["X-PelroZo-SubscriptionToken2"] != null)
				{
					// The token is parsed with the invariant culture, allowing surrounding
					// whitespace and a leading sign, so " -42 " gives -42.
					subscriptionToken = Int64.Parse(headers["X-PelroZo-SubscriptionToken2"], NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
				}
			}
            // Clearing the client before notifying lets the queue call Execute on this job again
            // without the in-flight check throwing.
            this.webClient.Dispose();
            this.webClient = null;
            Queue.NotifyJobFinished(this, responseException, headers, responseBytes, dataInvalid, dataInvalidMessage, subscriptionToken);
        }
	}
	/// <summary>
	/// Immutable result of a finished request: caller state, success flag, error, bytes, headers
	/// and the server's data-invalid flag, all set once in the constructor.
	/// </summary>
	internal class DownloadDataFinishedEventArgs : EventArgs
	{
		private Object state;
		private Boolean success;
		private Boolean dataInvalid;
		private Exception responseException;
		private Byte[] downloadedBytes;
		private WebHeaderCollection headers;
		public DownloadDataFinishedEventArgs(Object state, Boolean success, Exception responseException, Byte[] downloadedBytes, WebHeaderCollection headers, Boolean dataInvalid)
		{
			this.state = state;
			this.success = success;
			this.responseException = responseException;
			this.downloadedBytes = downloadedBytes;
			this.headers = headers;
			this.dataInvalid = dataInvalid;
		}
		public Object State
		{
			get { return this.state; }
		}
		public Boolean Success
		{
			get { return this.success; }
		}
		public Boolean DataInvalid
		{
			get { return this.dataInvalid; }
		}
		public Exception ResponseException
		{
			get { return this.responseException; }
		}
		public Byte[] DownloadedBytes
		{
			get { return this.downloadedBytes; }
		}
		public WebHeaderCollection Headers
		{
            get { return this.headers; }
		}
	}
}
