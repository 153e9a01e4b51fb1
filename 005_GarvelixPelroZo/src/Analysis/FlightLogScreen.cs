using System.Collections.Generic;
using System.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Analysis
{
	/// <summary>
	/// Shows a flight log: its times, flights and notes, with its track drawn on the map while the
	/// screen is open.
	/// </summary>
	internal class FlightLogScreen : SimpleWebViewController
	{
		ApplicationEnvironment environment;
		SavedFlightLog flightLog;
		TrackLogHtmlOutputInteraction html;
		FlightLogsOverlay overlay;

		public FlightLogScreen(ApplicationEnvironment environment, SavedFlightLog flightLog, List<TrackLogFile> logs)
		{
			this.environment = environment;
			this.flightLog = flightLog;
			this.Title = SavedFlightLog.TrimFilename(flightLog.Filename);
		}

		protected override void OnWebViewCommand(string command, string parameters, PointF point)
		{
			if (html == null)
				return;
			html.HandleBrowserCommand(command + "(" + parameters + ")");
		}

		/// <summary>
		/// The track goes on the map with the planned route of the log, and comes off when the
		/// screen goes.
		/// </summary>
		public override void OnAppearing()
		{
			base.OnAppearing();

			if (html == null)
			{
				html = new TrackLogHtmlOutputInteraction(environment.DataManager, environment.Options, flightLog);
				overlay = new FlightLogsOverlay(environment.DataManager, environment.Options.AircraftDisplayOptions, flightLog, true);
				environment.Interface.MapController.MapView.AddOverlay(overlay);
			}

			LoadHtmlString(html.GenerateHtml(Width), false, false);
		}

		public override void OnDisappeared()
		{
			if (overlay != null)
			{
				environment.Interface.MapController.MapView.RemoveOverlay(overlay);
				overlay = null;
				html = null;
			}
		}
	}
}
