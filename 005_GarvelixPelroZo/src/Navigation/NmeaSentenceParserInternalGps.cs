/*
 * Declares enums for alarm severity, the kind of identifier another aircraft carries, aircraft
 * categories and connection health states; the aircraft categories keep explicit numbers 0 to 15
 * plus two larger values.
 */
namespace Garvelix.PelroZo.Navigation
{
    enum AlarmLevel
    {
        None,
        LowLevel,
        Important,
        Urgent,
    }

    enum AircraftIdentificationType
    {
        None,
        Icao,
        Flarm
    }

    enum FlarmAircraftType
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
        Unknown2 = 14, // undefined by spreadsheet
        Static = 15,
        /// <summary>
        /// These two values lie well above the 0-15 run, so they cannot clash with it.
        /// </summary>
        PilotAwareMicrolight = 0x0F01,
        PilotAwareFastJet = 0x0F02,
    }

    enum PilotAwareConnectionStatus
    {
        AwaitingDeviceConnection,

        ConnectionHealthy,
        ConnectionUnhealthy,
    }
}
