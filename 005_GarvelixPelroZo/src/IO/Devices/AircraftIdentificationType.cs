namespace Garvelix.PelroZo.IO.Devices
{
	/// <summary>
	/// Possible types of aircraft identifier we can broadcast
	/// </summary>
	enum AircraftIdentificationType
	{
		/// <summary>
		/// None means no identifier is broadcast.
		/// </summary>
		None,
		Icao,
		Flarm
	}
}
