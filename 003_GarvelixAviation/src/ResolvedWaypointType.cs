namespace Garvelix.Aviation
{
	/// <summary>
	/// What a turning point's position stands for: a kind of waypoint, or a plain position. It is kept
	/// with the position so that where several waypoints share a position (an aerodrome and its radio
	/// aid) the same kind is found again. Route files store the names (StartType, ToType), so names
	/// must not change.
	/// </summary>
	public enum ResolvedWaypointType
	{
		/// <summary>Not recorded (older files, or a position set directly): resolved from the position alone.</summary>
		UnknownOrAmbiguous,
		/// <summary>No kind given; the position may still lie on a waypoint of any kind.</summary>
		None,
		/// <summary>A position the user placed away from any waypoint.</summary>
		Empty,
		/// <summary>A position given as coordinates.</summary>
		Coordinates,
		/// <summary>A position worked out along a route, such as a point on an airway.</summary>
		Position,
		/// <summary>A plain turning point of a generated route.</summary>
		Simple,
		/// <summary>An aerodrome.</summary>
		Aerodrome,
		/// <summary>A radio aid.</summary>
		RadioAid,
		/// <summary>A visual or instrument reporting point.</summary>
		ReportingPoint,
		/// <summary>A user waypoint.</summary>
		UserWaypoint,
		/// <summary>A town.</summary>
		Town,
		/// <summary>Any other waypoint.</summary>
		OtherWaypoint
	}
}
