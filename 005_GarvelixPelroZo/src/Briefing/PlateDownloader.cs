/*
 * Downloads one airfield plate from the server into a temporary file and reports progress and the
 * outcome through two events. Go builds the URL from the plate ID, gets a web client from the
 * queue's connectivity and starts an asynchronous file download whose user state is the temp path.
 * The WebClient property wires and unwires the client's handlers, so the completion handler and
 * Dispose both release the client under the same lock. On completion, transport errors, server
 * headers and empty files become failure event args; otherwise the temp path is passed on.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
namespace Garvelix.PelroZo.Briefing
{
	internal class PlateDownloader : IDisposable
	{
		private AirfieldPlate plate;
		private ConnectivityQueue connectivityQueue;
		/// <summary>
		/// When true, Go adds throttle=true to the query string.
		/// </summary>
		private Boolean throttle;
		private Object sync;
		private WebClient webClient;
		/// <summary>
		/// Byte count at the last progress event forwarded for a large file; Go resets it to zero.
		/// </summary>
		private Int32 lastByteCount;
		public event EventHandler<PlateDownloadedEventArgs> DownloadCompleted;
		public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
		public PlateDownloader(AirfieldPlate plate, ConnectivityQueue connectivityQueue, Boolean throttle)
		{
			this.plate = plate;
			this.connectivityQueue = connectivityQueue;
			this.throttle = throttle;
			this.sync = new Object();
		}
		protected virtual void OnDownloadCompleted(PlateDownloadedEventArgs e)
		{
			if(DownloadCompleted != null)
			{
				DownloadCompleted(this, e);
			}
		}
		protected virtual void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
		{
			if(DownloadProgressChanged != null)
			{
				DownloadProgressChanged(this, e);
			}
		}
		public void Go()
		{
			WebClient = connectivityQueue.Connectivity.CreateWebClient(60);
			String url = InternetConnectivity.ServerScheme + "://" + InternetConnectivity.ServerAddress + "/data/plates.aspx?action=download&plateid=" + this.plate.ID.ToString(System.Globalization.CultureInfo.InvariantCulture);
			if(throttle)
			{
				url = url + "&throttle=true";
			}
			this.lastByteCount = 0;
			// Download to a temporary location
			String tempFilename = Path.GetTempFileName();
			WebClient.DownloadFileAsync(new Uri(url), tempFilename, tempFilename);
		}
		private WebClient WebClient
		{
			get { return this.webClient; }
			set
			{
				// Setting the same client again does nothing; otherwise the handlers move from the
				// old client to the new one, and null just detaches them.
				if(value != this.webClient)
				{
					if(this.webClient != null)
					{
						this.webClient.DownloadProgressChanged -= OnWebClientDownloadProgressChanged;
						this.webClient.DownloadFileCompleted -= OnWebClientDownloadFileCompleted;
					}
					this.webClient = value;
					if(this.webClient != null)
					{
						this.webClient.DownloadProgressChanged += OnWebClientDownloadProgressChanged;
						this.webClient.DownloadFileCompleted += OnWebClientDownloadFileCompleted;
					}
				}
			}
		}
		private void OnWebClientDownloadFileCompleted(Object sender, AsyncCompletedEventArgs e)
		{
			// Headers are read before the client is disposed and cleared.
			var headers = ((WebClient)sender).ResponseHeaders;
			lock(this.sync)
			{
				WebClient.Dispose();
				WebClient = null;
			}
			if(e.Error != null)
			{
				OnDownloadCompleted(new PlateDownloadedEventArgs(e.Error));
				return;
			}
			String tempFilename = (String)e.UserState;
			// Either header set to true reports the localized plate-not-found notice.
			Boolean plateNotFound = (headers != null && headers["X-PelroZo-PlateNotFound"] == "true");
			if((headers != null && headers["X-PelroZo-UserNotLicensed"] == "true") || plateNotFound)
			{
				String message = LanguageStrings.NoticePlateNotFound;
				OnDownloadCompleted(new PlateDownloadedEventArgs(new Exception(message)));
                return;
			}
			// A missing or zero-byte file counts as a failure even when there was no transport
			// error.
			if(!FileSystem.FileExists(tempFilename) || new FileInfo(tempFilename).Length == 0L)
			{
				String message = "The file was not downloaded successfully.";
				OnDownloadCompleted(new PlateDownloadedEventArgs(new Exception(message)));
				return;
			}
			OnDownloadCompleted(new PlateDownloadedEventArgs(tempFilename));
		}
		public void Dispose()
		{
			lock(this.sync)
			{
				if(WebClient != null)
				{
					try
					{
						WebClient.CancelAsync();
					}
					catch
					{}
					WebClient.Dispose();
					WebClient = null;
				}
			}
		}
		private void OnWebClientDownloadProgressChanged(Object sender, DownloadProgressChangedEventArgs e)
		{
			// Since we may receive a lot of these events, throttle them in the UI layer to avoid flooding the dispatcher
			if(e.TotalBytesToReceive > 1000000L)
			{
				// This is a large file, so filter proportionately to the size of the file
				if(e.BytesReceived > this.lastByteCount + 50000)
				{
					OnDownloadProgressChanged(e);
					this.lastByteCount = (Int32)e.BytesReceived;
				}
			}
			else
			{
				OnDownloadProgressChanged(e);
			}
		}
	}
}
