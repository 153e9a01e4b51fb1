namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of pictorial aircraft symbol.
    /// </summary>
    public enum AircraftSymbolType
    {
        /// <summary>
        /// Aeroplane symbol.
        /// </summary>
        Aeroplane = 0,

        /// <summary>
        /// Helicopter symbol.
        /// </summary>
        Helicopter,

        /// <summary>
        /// Glider symbol.
        /// </summary>
        Glider,

        /// <summary>
        /// Microlight symbol.
        /// </summary>
        Microlight,

        /// <summary>
        /// Airliner symbol.
        /// </summary>
        Airliner,

        /// <summary>
        /// Fast-jet symbol.
        /// </summary>
        FastJet,

        /// <summary>
        /// Balloon symbol.
        /// </summary>
        Balloon,

        /// <summary>
        /// Auto-gyro symbol.
        /// </summary>
        AutoGyro,

        /// <summary>
        /// Quadcopter symbol (drone).
        /// </summary>
        Quadcopter,

        /// <summary>
        /// Obstacle symbol.
        /// </summary>
        Obstacle,

        // Members the application uses that had none here.
        A320 = 10,
        Airship = 11,
        BallisticRotor = 12,
        ClampedObstacle = 13,
        Concorde = 14,
        Default = 15,
        FastRotor = 16,
        FlexWing = 17,
        Generic = 18,
        GenericFixedWingProp = 19,
        GenericHighPerformance = 20,
        GenericJet = 21,
        Jet = 22,
        LightningStrike = 23,
        MotorGlider = 24,
        Multi = 25,
        MultiEngine = 26,
        MultiTurbo = 27,
        None = 28,
        RPAS = 29,
        Single = 30,
        SingleEngine = 31,
        SingleEngineFixedWingPlane = 32,
        SingleMotorProp = 33,
        SingleTurbo = 34,
        TwinTurbopropFixedDefault = 35,
        Uav = 36,
        Unknown = 37,
    }
}
