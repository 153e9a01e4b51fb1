using System.ComponentModel;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates values that define surfaces.
    /// </summary>
    public enum AirfieldSurfaceType : byte
    {
        /// <summary>
        /// A paved surface that's been disused or is of an unknown use.
        /// </summary>
        [Description("Paved Area, Disused or Unknown Use")]
        PavedDisused = 11,

        /// <summary>
        /// A paved movement area.
        /// </summary>
        [Description("Paved Movement Area")]
        PavedMovementArea = 0,

        /// <summary>
        /// A paved apron.
        /// </summary>
        [Description("Paved Apron")]
        PavedApron = 1,

        /// <summary>
        /// A grass movement area.
        /// </summary>
        [Description("Grass Movement Area")]
        GrassMovementArea = 4,

        /// <summary>
        /// An inland water body.
        /// </summary>
        [Description("Inland Water")]
        InlandWater = 132,

        /// <summary>
        /// A sand surface.
        /// </summary>
        Sand = 133,

        /// <summary>
        /// A surface consisting of trees (i.e. a forest)
        /// </summary>
        Trees = 134,

        /// <summary>
        /// A surface consisting of buildings (i.e. a built-up area).
        /// </summary>
        Buildings = 136,

        // Members the application uses that had none here.
        Snow = 137,
        Unpaved = 138,
    }
}
