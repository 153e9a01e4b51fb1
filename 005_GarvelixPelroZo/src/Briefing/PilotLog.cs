/*
 * Assembles a pilot log from the selected journey as three optional parts (header, waypoint table
 * and frequency list) and writes them out as CSV. CreateInsideTripOverview uses overview columns
 * and default generation options and leaves out frequencies. Create picks navigation or planning
 * columns and header depending on whether a GPS device is open, and registers usage of some
 * optional columns. ExportToCsv reads the Waypoints and Frequencies set by those factories and
 * uses ConvertCellsToText to flatten the table rows.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.Briefing
{
	internal class PilotLog
	{
		/// <summary>
		/// Instances come only from the two factory methods, which set the private-setter
		/// properties through object initialisers.
		/// </summary>
		private PilotLog()
		{
		}

		public static PilotLog CreateInsideTripOverview(Journey journey, PlanningServices planningServices)
		{
			PlogColumnOptions columnOptions = PlogColumnOptions.CreateOverview();

			PilotLogHeader header = PilotLogHeader.CreateOverview(journey, planningServices.DataManager.WaypointManager);

			PlogGenerationOptions plogOptions = new PlogGenerationOptions();
    		PilotLogWaypoints waypoints = null;
			// A journey with no legs leaves Waypoints null. The warning options argument is passed
			// as null here.
			if (journey.Legs.Count > 0)
			{
				PilotLogWaypointParameters waypointParameters = new PilotLogWaypointParameters(planningServices, columnOptions, plogOptions, null);
				waypoints = PilotLogWaypoints.FromJourney(journey, waypointParameters);
			}

			return new PilotLog
			{
				Header = header,
				Waypoints = waypoints,
				Frequencies = null,
			};
		}

		public static PilotLog Create(NavigationServices navigationServices)
		{
			bool isOnGps = navigationServices.GpsServices.IsDeviceOpen;
			// An open GPS device selects navigation columns and header, and also passes
			// navigationServices into the waypoint parameters.
			PlogColumnOptions columnOptions = isOnGps ? navigationServices.Options.PlogNavigationColumns : navigationServices.Options.PlogPlanningColumns;
			PilotLogHeader header = isOnGps ? PilotLogHeader.CreateNavigation(navigationServices) : PilotLogHeader.CreatePlanning(navigationServices.PlanningServices);

			PilotLogWaypoints waypoints = null;
			if (navigationServices.Trip.SelectedJourney.Legs.Count > 0)
			{
				PilotLogWaypointParameters waypointParameters = new PilotLogWaypointParameters(
					navigationServices.PlanningServices, columnOptions, 
					navigationServices.Options.PlogGenerationOptions, 
					navigationServices.Options.PlanningWarningOptions);
				if (isOnGps)
				{
					waypointParameters.NavigationServices = navigationServices;
				}

				waypoints = PilotLogWaypoints.FromJourney(navigationServices.Trip.SelectedJourney, waypointParameters);
			}

			PilotLogFrequencies frequencies = null;
			// Frequencies are built only if either frequency option is on. A planned route takes
			// precedence, a local flight with a valid centre is the fallback, and otherwise
			// Frequencies stays null.
			if (navigationServices.Options.PlogGenerationOptions.ShowCommunicationFrequencies ||
				navigationServices.Options.PlogGenerationOptions.ShowNavigationAidFrequencies)
			{
				if (navigationServices.Trip.SelectedJourney.Legs.Count > 0)
				{
					frequencies = PilotLogFrequencies.FromJourney(
						navigationServices.Trip.SelectedJourney, 
						new PilotLogFrequencyParameters(navigationServices.PlanningServices, 
						navigationServices.Options.PlogGenerationOptions, columnOptions));
				}
				else if (EarthPosition.IsValid(navigationServices.PlanningServices.LocalFlightCentre))
				{
					 frequencies = PilotLogFrequencies.FromLocalFlight(
						navigationServices.PlanningServices.LocalFlightCentre, 
						navigationServices.PlanningServices.LocalFlightRadius, 
						new PilotLogFrequencyParameters(navigationServices.PlanningServices, 
						navigationServices.Options.PlogGenerationOptions, columnOptions));
				}

				// A new page is requested only when both waypoints and frequencies exist.
				if (frequencies != null && waypoints != null && navigationServices.Options.PlogGenerationOptions.FrequenciesOnNewPage)
				{
					frequencies.BeginNewPage = true;
				}
			}

			// Each enabled optional column is registered as a used feature, independently of the
			// others.
			if (columnOptions.ShowAirspaceAbove)
			{
				ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.PilotLogAirspaceAboveColumn);
			}
			if (columnOptions.ShowMinimumFuel)
			{
				ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.PilotLogMinimumFuelColumn);
			}
			if (columnOptions.ShowFuelRemaining)
			{
				ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.PilotLogFuelRemainingColumn);
			}
			if (columnOptions.ShowRNav)
			{
				ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.PilotLogRNavColumn);
			}

			return new PilotLog()
			{
				Header = header,
				Waypoints = waypoints,
				Frequencies = frequencies,
			};
		}

		public void ExportToCsv(Stream stream)
		{
			// The writer is flushed but not disposed, so the stream is left open for the caller.
			StreamWriter streamWriter = new StreamWriter(stream, Encoding.UTF8);

			if (this.Waypoints != null)
			{
				foreach (TableRow row in this.Waypoints.Rows)
				{
					WaypointTableRow wRow = row as WaypointTableRow;
					// Waypoint rows with an empty first cell get the waypoint text written into
					// that cell, so those rows carry their name in the CSV. The row itself is
					// changed, not just the exported copy.
					if (wRow != null && wRow.Cells[0].Text.Length == 0) wRow.Cells[0].Text = wRow.WaypointText;
				}
				streamWriter.WriteLine(Csv.CreateCsv(this.ConvertCellsToText(this.Waypoints.Rows)));
				streamWriter.WriteLine();
			}

			if (this.Frequencies != null)
			{
				List<string[]> lines = new List<string[]>();
				// Each comm container writes a one-column heading row, followed by one row per
				// frequency with designation, callsign and formatted frequency.
				foreach (CommFrequencyContainer container in this.Frequencies.CommContainers)
				{
					lines.Add(new string[] { container.Entity.Text });
					foreach (PlogFrequency item in container.Frequencies)
					{
						lines.Add(new string[] { item.RadioService.Designation, item.Callsign, item.FormattedFrequency });
					}
				}
				streamWriter.WriteLine(Csv.CreateCsv(lines));
				streamWriter.WriteLine();

				lines.Clear();
				// Navigation aids form a separate CSV block after a blank line, with one row of
				// identifier, location and frequency for each.
				foreach (NavFrequencyContainer frequency in this.Frequencies.NavContainers)
				{
					lines.Add(new string[] { frequency.RadioAid.Identifier, frequency.RadioAid.Location, frequency.FormattedFrequency });
				}
				streamWriter.WriteLine(Csv.CreateCsv(lines));
				streamWriter.WriteLine();
			}

			streamWriter.Flush();
		}

		private string[][] ConvertCellsToText(TableRow[] rows)
		{
			string[][] rowTexts = new string[rows.Length][];
			List<string> cellTexts = new List<string>();
			for (int r = 0; r < rows.Length; r++)
			{
				foreach (TableCell cell in rows[r].Cells)
				{
					cellTexts.Add(cell.Text);
					// A cell spanning several columns is padded with empty strings so later
					// columns stay aligned. A ColumnSpan of 3 adds two empty entries, while 1 or 0
					// adds none.
					for (int cc = 2; cc <= cell.ColumnSpan; cc++)
					{
						cellTexts.Add(string.Empty);
					}
				}

				rowTexts[r] = cellTexts.ToArray();
				// The buffer is reused for every row, so it is cleared after ToArray has copied
				// it.
				cellTexts.Clear();
			}

			return rowTexts;
		}

		public PilotLogHeader Header { get; private set; }

		public PilotLogWaypoints Waypoints { get; private set; }

		public PilotLogFrequencies Frequencies { get; private set; }
	}
}
