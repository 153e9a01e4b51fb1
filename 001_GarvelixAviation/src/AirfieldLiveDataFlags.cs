using System;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents structure of flags that can appear in the <code>Indicators</code> societal data field.
    /// </summary>
    [Flags]
    public enum AirfieldLiveDataFlags : uint
    {
        /// <summary>
        /// Bits may be combined; each member is a distinct power of two.
        /// </summary>
        None = 0x0,
        OwnerSuppliedData = 0x1,
        FoodPresence = 0x2,
        ForthcomingEvent = 0x4,
        SlightlyOldData = 0x8,
        VeryOldData = 0x10,
        DisabledAccess = 0x20,
        CustomsImmigration = 0x40
    }
}
