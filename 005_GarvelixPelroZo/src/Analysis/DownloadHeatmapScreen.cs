/*
 * Downloads a server-built log composite for a date range while showing its progress, then caches
 * it and opens the heatmap. The screen starts the request when it appears and cancels it when it
 * disappears. A finished download is written into the shared heatmap cache folder and parsed; if
 * that fails, the file is removed and an error is shown. DateRangeTableItem is the list row that
 * carries a range and its flight count, so that clicking it can open this screen.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Garvelix.PelroZo.Analysis
{
	class DownloadHeatmapScreen : ProgressViewController
	{
		private ApplicationEnvironment environment;
		private DateTime from;
		private DateTime to;
		private CancellationTokenSource cts;

		public DownloadHeatmapScreen(ApplicationEnvironment environment, DateTime from, DateTime to)
		{
			this.environment = environment;
			this.from = from;
			this.to = to;
		}

		public override void OnDisappearing()
		{
			// The token source is set only while a download is running, so leaving the screen
			// stops an active request and does nothing after one has finished.
			if (cts != null)
				cts.Cancel();
			base.OnDisappearing();
		}

		public override async void OnAppearing()
		{
			base.OnAppearing();
			Status = "Assembling Flight Logs...";
			try
			{
				cts = new CancellationTokenSource();
				var query = new ServerDownloadFileQuery(
					InternetConnectivity.GetUrlForApi("Heatmap/CreateLogComposite?fromDate=" + from.ToString("O") + "&todate=" + to.ToString("O")),
					"application/octet-stream")
				{
					CancellationToken = cts.Token,
				};
				query.DownloadProgress = new Progress<ServerDownloadProgressEventArgs>(ReportDownloadProgress);
				await query.ExecuteAsync(environment.InternetConnectivity, true);
				ProcessSuccessfulDownload(query);
			}
			catch (HttpStatusCodeException ex)
			{
				// A 503 reply gets a retry message instead of the raw exception text.
				if (ex.StatusCode == HttpStatusCode.ServiceUnavailable)
					ShowFinishedWithError("Our server is too busy to handle this request at the moment. Please try again in a few minutes.");
				else
					ShowFinishedWithError(ex.Message);
			}
			catch (Exception ex)
			{
				ShowFinishedWithError(ex.Message);
			}
			finally
			{
				// This runs on success, failure and cancellation alike, so a later OnDisappearing
				// finds nothing to cancel.
				cts = null;
			}
		}

		private void ProcessSuccessfulDownload(ServerDownloadFileQuery query)
		{
			// The name holds only the day part of each bound, so two ranges that start and end on
			// the same days map to the same cache file.
			string filename = Path.Combine(GenerateHeatmapScreen.CachedHeatmapFolder, "heatmap-" + from.ToString("yyyyMMdd") + "-" + to.ToString("yyyyMMdd") + ".bin");
			LogCompositeFile logComposite;
			try
			{
				Directory.CreateDirectory(GenerateHeatmapScreen.CachedHeatmapFolder);
				query.CommitFile(filename);
			}
			catch (Exception ex)
			{
				query.DeleteFile();
				ShowFinishedWithError(ex.Message);
				return;
			}
			try
			{
				logComposite = LogCompositeFile.FromFile(filename);
			}
			catch
			{
				FileSystem.TryDeleteFile(filename);
				ShowFinishedWithError(String.Format(LanguageStrings.NoticeWebDataCorruption, "heatmap"));
				return;
			}
			UserInterfaceHelpers.DismissPopovers();
			GenerateHeatmapScreen.LaunchHeatmap(environment, logComposite);
		}

		private void ReportDownloadProgress(ServerDownloadProgressEventArgs args)
		{
			// The first progress report switches the screen from its initial assembling message to
			// a visible download bar.
			if (!ProgressVisible)
			{
				ProgressVisible = true;
				Status = "Downloading Flight Logs...";
			}
			// For example, 3,000,000 of 12,000,000 bytes gives 0.25.
			Progress = (float)args.BytesDownloaded / args.TotalBytes;
		}
	}

	class DateRangeTableItem : TableViewDetailItem
	{
		public DateRangeTableItem(DateTime from, DateTime to, string text, int flightCount)
			: base(text, flightCount.ToString("n0") + " flights")
		{
			From = from;
			To = to;
			FlightCount = flightCount;
			Style = TableCellLayout.Value1;
		}

		public DateTime From { get; private set; }
		public DateTime To { get; private set; }
		public int FlightCount { get; private set; }
	}
}
