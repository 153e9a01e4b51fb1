namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Which waypoints a WaypointTextBox matches its text against: any waypoint, or only
	/// aerodromes (and user waypoints), which are also offered as it is typed.
	/// </summary>
	internal enum WaypointTextBoxSelectionMode
	{
		Waypoints,
		Aerodromes
	}
}
