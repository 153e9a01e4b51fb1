using System;
using System.Collections.Generic;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Manual flight logging in flight: with no log, start one at engine on or off blocks; with a
	/// manually started log, the events it can still take. A log started by take-off detection
	/// runs by itself.
	/// </summary>
	internal class LoggingScreen : SimpleTableViewController
	{
		private ApplicationEnvironment environment;

		public LoggingScreen(ApplicationEnvironment environment)
		{
			this.environment = environment;
			Title = "Logging";
		}

		private JourneyLogger Logger
		{
			get { return environment.InFlightServices.JourneyLogger; }
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewItem> items = new List<TableViewItem>();
			RecordingFlightLog log = Logger.CurrentLog;

			if (log == null)
			{
				AddItem(items, "Log Engine On", () => Logger.StartLoggingManually(FlightLogEventType.EngineOn));
				AddItem(items, "Log Off Blocks", () => Logger.StartLoggingManually(FlightLogEventType.OffBlocks));
			}
			else if (!Logger.StartedAutomatically)
			{
				if (log.CanLogEngineStart())
					AddItem(items, "Log Engine On", () => log.LogEvent(FlightLogEventType.EngineOn));

				// Engine off ends the flight.
				if (log.CanLogEngineStop())
					AddItem(items, "Log Engine Off", () => { log.LogEvent(FlightLogEventType.EngineOff); Logger.StopLogging(); });

				if (log.CanLogOffBlocks())
					AddItem(items, "Log Off Blocks", () => log.LogEvent(FlightLogEventType.OffBlocks));

				// On blocks ends the flight if the engine was never logged as started.
				if (log.CanLogOnBlocks())
					AddItem(items, "Log On Blocks", () =>
					{
						log.LogEvent(FlightLogEventType.OnBlocks);
						if (log.FindEvent(FlightLogEventType.EngineOn) == null)
							Logger.StopLogging();
					});
			}

			string footer = items.Count == 0 ? "Logging Automatically" : null;
			return new TableViewItemSource(new List<TableViewCategory>() { new TableViewCategory(null, items) { Footer = footer } });
		}

		private void AddItem(List<TableViewItem> items, string text, Action action)
		{
			items.Add(new TableViewItem(text));
			items[items.Count - 1].Clicked += delegate
			{
				action();
				// The events the log can take have changed.
				Populate();
			};
		}
	}
}
