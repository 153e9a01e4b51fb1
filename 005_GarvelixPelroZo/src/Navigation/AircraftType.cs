namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Aircraft types.
	/// </summary>
	enum AircraftType
	{
		/// <summary>
		/// the aircraft type is not known
		/// </summary>
		Unknown = 0x0,
		/// <summary>
		/// Glider
		/// </summary>
		Glider = 0x1,
		/// <summary>
		/// Tug plane
		/// </summary>
		TugPlane = 0x2,
		/// <summary>
		/// Helicopter or gyrocopter
		/// </summary>
		Helicopter = 0x3,
		/// <summary>
		/// Parachute
		/// </summary>
		Parachute = 0x4,
		/// <summary>
		/// Drop plane
		/// </summary>
		DropPlane = 0x5,
		/// <summary>
		/// Hang glider
		/// </summary>
		HangGlider = 0x6,
		/// <summary>
		/// Paraglider or powered parachute/paraglider
		/// </summary>
		ParaGlider = 0x7,
		/// <summary>
		/// Powered aircraft
		/// </summary>
		Powered = 0x8,
		/// <summary>
		/// Jet aircraft
		/// </summary>
		Jet = 0x9,
		/// <summary>
		/// UFO
		/// </summary>
		Ufo = 0x0a,
		/// <summary>
		/// Balloon
		/// </summary>
		Balloon = 0x0b,
		/// <summary>
		/// Airship
		/// </summary>
		Airship = 0x0c,
		/// <summary>
		/// Unmanned autonomous vehicle
		/// </summary>
		Uav = 0x0d,
		/// <summary>
		/// Unknown 2
		/// </summary>
		Unknown2 = 0x0e,
		/// <summary>
		/// Static aircraft (such as a museum exhibit)
		/// </summary>
		Static = 0x0f,
		/// <summary>
		/// PilotAware microlight
		/// </summary>
		PilotAwareMicrolight = 0xF01,
		/// <summary>
		/// PilotAware fast jet
		/// </summary>
		PilotAwareFastJet = 0xF02
	}
}
