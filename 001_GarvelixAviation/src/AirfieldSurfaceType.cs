using System;
using System.ComponentModel;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents type of an airfield surface.
    /// </summary>
    public enum AirfieldSurfaceType : byte
    {
        /// <summary>
        /// Type <code>RunwayOrTaxiway</code> object.
        /// </summary>
        [Description("Paved Movement Area")]
        PavedMovementArea = 0,
        /// <summary>
        /// Type <code>ParkingDockingArea</code> object.
        /// </summary>
        [Description("Paved Apron")]
        PavedApron = 1,
        /// <summary>
        /// Type <code>GrassMovementArea</code> object.
        /// </summary>
        [Description("Grass Movement Area")]
        GrassMovementArea = 4,
        /// <summary>
        /// The <code>AirTransportFacility</code>s or disused <code>RunwayOrTaxiway</code>.
        /// </summary>
        [Description("Paved Area, Disused or Unknown Use")]
        PavedDisused = 11,
        /// <summary>
        /// Type <code>WaterBody</code> object.
        /// </summary>
        [Description("Inland Water")]
        InlandWater = 132,
        /// <summary>
        /// The <code>Sand</code> object.
        /// </summary>
        Sand = 133,
        /// <summary>
        /// The <code>Trees</code> object.
        /// </summary>
        Trees = 134,
        /// <summary>
        /// The <code>Buildings</code> object.
        /// </summary>
        Buildings = 136,
    }
}
