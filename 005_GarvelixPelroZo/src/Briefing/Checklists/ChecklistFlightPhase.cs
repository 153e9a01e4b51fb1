using System.ComponentModel;

namespace Garvelix.PelroZo.Checklists
{
	/// <summary>
	/// The phase of flight a checklist belongs to. Checklists are grouped and ordered by phase.
	/// The desktop aircraft window names the phases after the generic checklists
	/// (PreflightInspection, Start, Cruise, Arrival); the list and editor screens name them
	/// Preflight, Takeoff/Start, Enroute and Landing. Each pair is one phase.
	/// </summary>
	public enum ChecklistFlightPhase
	{
		[Description("Preflight")]
		PreflightInspection = 0,
		[Description("Preflight")]
		Preflight = PreflightInspection,
		[Description("Start and Takeoff")]
		Start = 1,
		[Description("Start and Takeoff")]
		Takeoff = Start,
		[Description("Enroute")]
		Cruise = 2,
		[Description("Enroute")]
		Enroute = Cruise,
		[Description("Arrival and Landing")]
		Arrival = 3,
		[Description("Arrival and Landing")]
		Landing = Arrival,
		[Description("Emergency")]
		Emergency = 4,
	}
}
