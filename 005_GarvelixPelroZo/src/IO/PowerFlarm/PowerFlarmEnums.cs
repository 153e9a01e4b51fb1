namespace Garvelix.PelroZo.IO.PowerFlarm
{
	/// <summary>
	/// Classifies the aircraft traffic that the unit has detected.
	/// </summary>
	internal enum AircraftType
	{
		Unknown = 0,
		Glider = 1,

		TugPlane = 2,
		Helicopter = 3,
		Parachute = 4,
		DropPlane = 5,
		HangGlider = 6,
		ParaGlider = 7,

		Powered = 8,
		Jet = 9,

		Ufo = 10,
		Balloon = 11,
		Airship = 12,
		Uav = 13,
		/// <summary>
		/// A second unknown code, distinct from Unknown, so both numbers map to a named member.
		/// </summary>
		Unknown2 = 14,
		Static = 15,

		/// <summary>
		/// These two values lie far outside the 0 to 15 range, so code must not assume every type
		/// fits in four bits.
		/// </summary>
		PilotAwareMicrolight = 3841,
		PilotAwareFastJet = 3842,
	}

	/// <summary>
	/// Classifies the identifier of the aircraft that is being reported by the PowerFlarm.
	/// </summary>
	internal enum AircraftIdentificationType
	{
		/// <summary>
		/// The ID is not one of the below.
		/// </summary>
		None = 0,

		/// <summary>
		/// The ID is an ICAO allocated id.
		/// </summary>
		Icao = 1,

		/// <summary>
		/// The ID is an I-Flight number, otherwise known as a Flarm id.
		/// </summary>
		Flarm = 2,
	}

	/// <summary>
	/// Levels rise with severity, so comparisons such as at least Important rely on this numeric
	/// order.
	/// </summary>
	internal enum AlarmLevel
	{
		None = 0,
		LowLevel = 1,

		Important = 2,
		Urgent = 3,
	}
}
