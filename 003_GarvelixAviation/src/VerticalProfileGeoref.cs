using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// The vertical profile box of an approach plate. The box (PlateX, PlateY, PlateWidth,
    /// PlateHeight) is in page fractions like the page's own plate area; StartX and FinishX are
    /// fractions of the box width where the profile's distance scale starts (at Position, the
    /// runway end) and where it reaches Distance nautical miles.
    /// </summary>
    public class VerticalProfileGeoref
    {
        private float plateX;
        private float plateY;
        private float plateWidth;
        private float plateHeight;
        private float startX;
        private float finishX;
        private EarthPosition position;
        private float distance;

        public VerticalProfileGeoref(float plateX, float plateY, float plateWidth, float plateHeight, float startX, float finishX, EarthPosition position, float distance)
        {
            this.plateX = plateX;
            this.plateY = plateY;
            this.plateWidth = plateWidth;
            this.plateHeight = plateHeight;
            this.startX = startX;
            this.finishX = finishX;
            this.position = position;
            this.distance = distance;
        }

        public float PlateX { get { return plateX; } }
        public float PlateY { get { return plateY; } }
        public float PlateWidth { get { return plateWidth; } }
        public float PlateHeight { get { return plateHeight; } }
        public float StartX { get { return startX; } }
        public float FinishX { get { return finishX; } }
        public EarthPosition Position { get { return position; } }
        public float Distance { get { return distance; } }

        /// <summary>
        /// The fraction of the box width that one nautical mile takes on the profile.
        /// </summary>
        public float Scale { get { return (finishX - startX) / distance; } }
    }
}
