namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// A delay loader to allow us to get to some airfield data only when it is needed.
    /// </summary>
    /// <remarks>
    /// This is mostly for the terrain map, which is the most data intensive. Because
    /// the airfield data is so large the processing required to unpack it all in 
    /// advance was causing the application to white screen for a full 7/10 seconds.
    /// </remarks>
    internal class AirfieldMappedEntityDelayLoader
    {
#pragma warning disable 1591
        /// <summary>
        /// The packed file and offset locate airfield data that is unpacked only when first needed,
        /// avoiding the startup cost of unpacking it all in advance.
        /// </summary>
        public ChartFileEmbeddedFile PackedFile { get; set; }
        public int FileOffset { get; set; }
#pragma warning restore 1591
    }
}
