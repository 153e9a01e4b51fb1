namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents type of fuel.
    /// </summary>
    public enum FuelType : byte
    {
        /// <summary>
        /// Values are fixed byte codes; None is 255, not zero, so zero means AvGas100LL.
        /// </summary>
        AvGas100LL = 0,
        JetA = 1,
        Mogas = 2,
        AvGasUL91 = 3,
        MoDiesel = 4,
        Electricity = 5,
        None = 255
    }
}
