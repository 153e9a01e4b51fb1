using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Downloads one plate's PDF to a temporary file, which the caller hands to
	/// PlateFileManager.SavePlateFile. The server refuses plates the login does not cover.
	/// It runs either awaited (ExecuteAsync) or started with Execute, reporting its progress and
	/// end through events raised on the download's own thread; Cancel stops a started download.
	/// </summary>
	internal class PlateDownloadQuery : ServerDownloadFileQuery
	{
		private CancellationTokenSource cancellation;

		public PlateDownloadQuery(AirfieldPlate plate)
			: base("http://" + InternetConnectivity.ServerAddress + "/data/plates.aspx?action=download&plateid=" + plate.ID.ToString(CultureInfo.InvariantCulture))
		{
			this.Plate = plate;
		}

		public AirfieldPlate Plate { get; private set; }

		public event EventHandler<ServerDownloadProgressEventArgs> DownloadProgressBackgroundThread;

		/// <summary>
		/// Raised once the download ends; a failure or cancellation is in the arguments'
		/// Exception.
		/// </summary>
		public event EventHandler<ServerQueryFinishedEventArgs> FinishedBackgroundThread;

		public void Execute(InternetConnectivity connectivity)
		{
			cancellation = new CancellationTokenSource();
			CancellationToken = cancellation.Token;
			DownloadProgress = new BackgroundProgress(this);

			Task.Run(async () =>
			{
				ServerQueryFinishedEventArgs result;
				try
				{
					result = await ExecuteAsync(connectivity, true);
				}
				catch (Exception ex)
				{
					result = new ServerQueryFinishedEventArgs(ex, null, null);
				}
				FinishedBackgroundThread?.Invoke(this, result);
			});
		}

		public void Cancel()
		{
			if (cancellation != null)
				cancellation.Cancel();
		}

		/// <summary>
		/// Hands each progress report straight to DownloadProgressBackgroundThread, on the thread
		/// that reports it.
		/// </summary>
		private class BackgroundProgress : IProgress<ServerDownloadProgressEventArgs>
		{
			private readonly PlateDownloadQuery query;

			public BackgroundProgress(PlateDownloadQuery query)
			{
				this.query = query;
			}

			public void Report(ServerDownloadProgressEventArgs value)
			{
				query.DownloadProgressBackgroundThread?.Invoke(query, value);
			}
		}
	}
}
