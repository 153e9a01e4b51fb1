namespace Garvelix.Aviation
{
    using System;

    /// <summary>
    /// Enumerates fields representing interesting information from a liveliness
    /// perspective about an airfield.
    /// </summary>
    [Flags]
    public enum AirfieldLiveDataFlags : UInt32
    {
        /// <summary>
        /// There is no data.
        /// </summary>
        None = 0,

        /// <summary>
        /// At least some of the data has been supplied by the airfield's owner.
        /// </summary>
        OwnerSuppliedData = 1,

        /// <summary>
        /// Food is available.
        /// </summary>
        FoodPresence = 2,

        /// <summary>
        /// The time to live is of a forthcoming event.
        /// </summary>
        ForthcomingEvent = 4,

        /// <summary>
        /// The time to live is some time ago, but fairly recent.
        /// </summary>
        SlightlyOldData = 8,

        /// <summary>
        /// The time to live is much older.
        /// </summary>
        VeryOldData = 16,

        /// <summary>
        /// Disabled access is available at the airfield.
        /// </summary>
        DisabledAccess = 32,

        /// <summary>
        /// There are customs and immigration services at the airfield.
        /// </summary>
        CustomsImmigration = 64,

        // Members the application uses that had none here.
        SpecialProcedure = 128,
        StaffedByDeskPerson = 256,
    }
}
