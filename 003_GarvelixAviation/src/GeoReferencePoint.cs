using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// A point of a geo-referenced page whose world position is known. PlateX and PlateY are
    /// fractions of the page width and height (0 to 1), measured on the page turned north up.
    /// </summary>
    public class GeoReferencePoint
    {
        private float plateX;
        private float plateY;
        private EarthPosition position;

        public GeoReferencePoint(float plateX, float plateY, EarthPosition position)
        {
            this.plateX = plateX;
            this.plateY = plateY;
            this.position = position;
        }

        public float PlateX { get { return plateX; } }
        public float PlateY { get { return plateY; } }
        public EarthPosition Position { get { return position; } }
    }
}
