namespace Garvelix.Aviation
{
    using System.ComponentModel;

    /// <summary>
    /// Enumerates types of geographical obstruction.
    /// </summary>
    public enum ObstructionType : byte
    {
        /// <summary>
        /// Buildings.
        /// </summary>
        [Description("Building")]
        Building = 0,

        /// <summary>
        /// Bridges.
        /// </summary>
        [Description("Bridge")]
        Bridge = 1,

        /// <summary>
        /// Cathedrals.
        /// </summary>
        [Description("Cathedral")]
        Cathedral = 2,

        /// <summary>
        /// Chimneys.
        /// </summary>
        [Description("Chimney")]
        Chimney = 3,

        /// <summary>
        /// Cooling towers.
        /// </summary>
        [Description("Cooling Tower")]
        CoolingTower = 4,

        /// <summary>
        /// Cranes.
        /// </summary>
        [Description("Crane")]
        Crane = 5,

        /// <summary>
        /// Gas flares.
        /// </summary>
        [Description("Gas Flare")]
        GasFlare = 6,

        /// <summary>
        /// Mining.
        /// </summary>
        [Description("Mining")]
        Mining = 7,

        /// <summary>
        /// Refineries.
        /// </summary>
        [Description("Refinery")]
        Refinery = 8,

        /// <summary>
        /// Other industrial structures.
        /// </summary>
        [Description("Industrial")]
        Industrial = 9,

        /// <summary>
        /// High tension pylons, or otherwise unspecified pylons.
        /// </summary>
        [Description("HighTensionPylon")]
        HighTensionPylon = 10,

        /// <summary>
        /// Antenna.
        /// </summary>
        [Description("Antenna")]
        Antenna = 11,

        /// <summary>
        /// Wind turbines.
        /// </summary>
        [Description("Wind Turbine")]
        Turbine = 12,

        /// <summary>
        /// Sites of waste.
        /// </summary>
        [Description("Waste")]
        Waste = 13,

        /// <summary>
        /// Places of worship.
        /// </summary>
        [Description("Place of Worship")]
        PlaceOfWorship = 14,

        /// <summary>
        /// Lighthouses.
        /// </summary>
        [Description("Lighthouse")]
        Lighthouse = 15,

        /// <summary>
        /// Cableway.
        /// </summary>
        [Description("Cableway")]
        Cableway = 16,

        /// <summary>
        /// Unknown obstruction type.
        /// </summary>
        [Description("Unknown")]
        Unknown = 17,

        /// <summary>
        /// Power Lines.
        /// </summary>
        [Description("Power Line")]
        PowerLine,

        /// <summary>
        /// Phone Lines.
        /// </summary>
        [Description("Phone Line")]
        PhoneLine,

        /// <summary>
        /// Offshore platforms.
        /// </summary>
        [Description("Offshore Platform")]
        OffshorePlatform,

        // Members the application uses that had none here.
        AirTrafficLine = 21,
        Electric_Transmission_Pole = 22,
        Late_Announced_Construction = 23,
        Pole_Mast = 24,
        Spire = 25,
        Stack_Fumerole = 26,
        Tower_Tank_Gantry = 27,
    }
}
