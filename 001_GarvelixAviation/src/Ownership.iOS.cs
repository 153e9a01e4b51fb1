using System.Xml.Serialization;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Describes ownership of an airfield
    /// civilian/military/farm field
    /// </summary>
    public enum AirfieldOwnership : int
    {
        /// <summary>Airfield is or functions as a civilian landing site</summary>
        Civilian = 0,
        /// <summary>Airfield is or functions as a military base</summary>
        Military = 1,
        /// <summary>Small landing site on private or business property</summary>
        Farm = 2
    }
}
