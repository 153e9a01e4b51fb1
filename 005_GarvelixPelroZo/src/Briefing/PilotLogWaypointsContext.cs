/*
 * Holds the state shared by all columns while one pilot log is built. The parameters and journey
 * are fixed at construction, and running distance, time and remaining fuel are settable so columns
 * can read the current totals as each row is formatted.
 */
using System;
using System.Windows.Forms;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
	class PilotLogWaypointsContext
	{
		public PilotLogWaypointsContext(PilotLogWaypointParameters parameters, Journey journey)
		{
			Parameters = parameters;
			Journey = journey;
		}

		public PilotLogWaypointParameters Parameters { get; private set; }

		public Journey Journey { get; private set; }

		public double CumulativeDistance { get; set; }

		public TimeSpan CumulativeTime { get; set; }

		public double FuelRemaining { get; set; }

		public PenetrationCalculationResults PenetrationResults { get { return Parameters.PlanningServices.PenetrationCalculation.Results; } }

		public PlogGenerationOptions Options { get { return Parameters.PlanningServices.Options.PlogGenerationOptions; } }
	}
}
