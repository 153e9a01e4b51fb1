using System;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Meta data specific to the user that added an airfield.
    /// </summary>
    [Flags]
    public enum AirfieldAuthorFlags
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0
    }
}
