using System;
using System.ComponentModel;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents type of an airway.
    /// </summary>
    public enum AirwayType : byte
    {
        /// <summary>
        /// Type is not known.
        /// </summary>
        Unknown,
        /// <summary>
        /// Airway is of type <code>A</code>, IFR only.
        /// </summary>
        [Description("Class A")]
        ClassA,
        /// <summary>
        /// Airway is of type <code>B</code>, IFR only, high level ADR, different subscale.
        /// </summary>
        [Description("Class B")]
        ClassB,
        /// <summary>
        /// Airway is of type <code>C</code>, IFR with mandatory radio, low level ADR.
        /// </summary>
        [Description("Class C")]
        ClassC,
        /// <summary>
        /// Airway is of type <code>D</code>.
        /// </summary>
        [Description("Class D")]
        ClassD,
        /// <summary>
        /// Airway is of type <code>E</code>.
        /// </summary>
        [Description("Class E")]
        ClassE,
        /// <summary>
        /// Routes used only by helicopters operated as IFR flights.
        /// </summary>
        [Description("Helicopter Route")]
        HeliRoute,
        /// <summary>
        /// Routes used only by aircraft operated as VFR flights.
        /// </summary>
        [Description("VFR Route")]
        VfrRoute,
        /// <summary>
        /// General ATS route.
        /// </summary>
        [Description("ATS Route")]
        AtsRoute,
        /// <summary>
        /// Airway used exclusively by military flights.
        /// </summary>
        [Description("Military Route")]
        MilitaryRoute,
        /// <summary>
        /// Airway used by gliders to fly through controlled airspace.
        /// </summary>
        [Description("GAFOR Route")]
        GaforRoute,
        /// <summary>
        /// Airway of type E but with a TMZ.
        /// </summary>
        [Description("Class E and TMZ")]
        ClassETmz,
        /// <summary>
        /// Marked section of a route (not airway) described by a group of waypoints.
        /// </summary>
        [Description("Mountain Pass Route")]
        PassRoute,
    }
}
