namespace Garvelix.PelroZo.Analysis
{
	/// <summary>
	/// What a flight log stores of the route planned when it was recorded. Stored as a byte, so
	/// each member keeps its number.
	/// </summary>
	internal enum PlannedRouteSnapshotType : byte
	{
		None = 0,
		/// <summary>The route file, compressed.</summary>
		FullRouteDefinition = 1,
		/// <summary>The local flight's centre and radius.</summary>
		LocalFlight = 2,
		/// <summary>The local flight's centre and radius, then the aircraft, compressed.</summary>
		LocalFlightWithAircraft = 3
	}
}
