namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates fuel types.
    /// </summary>
    public enum FuelType : byte
    {
        AvGas100LL = 0,

        JetA = 1,

        Mogas = 2,

        AvGasUL91 = 3,

        MoDiesel = 4,

        Electricity = 5,

        /// <summary>
        /// None sits at 0xff, apart from the consecutive fuel values.
        /// </summary>
        None = 0xff,

        // Members the application uses that had none here.
        AvtagJp8 = 6,
    }
}
