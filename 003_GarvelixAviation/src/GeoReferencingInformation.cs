using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Geo-referencing of one page of a plate document. Page ("document") coordinates are fractions
    /// of the page width and height, 0 to 1, on the page turned by Orientation so that north is
    /// up; the plate area is the rectangle PlateX, PlateY, PlateWidth, PlateHeight of the page,
    /// and plate coordinates are fractions of that rectangle. The reference Points tie page
    /// coordinates to world positions: with no fine rotation each axis is scaled on its own;
    /// with a fine rotation (degrees, clockwise) the plate area is taken to be MapAspectRatio
    /// times as wide as it is high and one scale serves both axes.
    /// </summary>
    public class GeoReferencingInformation
    {
        private int pageIndex;
        private string description;
        private float plateX;
        private float plateY;
        private float plateWidth;
        private float plateHeight;
        private GeoReferencePlateOrientation orientation;
        private float mapAspectRatio;
        private float fineRotation;
        private List<GeoReferencePoint> points;

        public GeoReferencingInformation(int pageIndex, string description, float plateX, float plateY, float plateWidth, float plateHeight, GeoReferencePlateOrientation orientation, float mapAspectRatio, float fineRotation)
        {
            this.pageIndex = pageIndex;
            this.description = description;
            this.plateX = plateX;
            this.plateY = plateY;
            this.plateWidth = plateWidth;
            this.plateHeight = plateHeight;
            this.orientation = orientation;
            this.mapAspectRatio = mapAspectRatio;
            this.fineRotation = fineRotation;
            this.points = new List<GeoReferencePoint>();
        }

        public int PageIndex { get { return pageIndex; } }

        /// <summary>
        /// Null when the page has no description of its own.
        /// </summary>
        public string Description { get { return description; } }
        public float PlateX { get { return plateX; } }
        public float PlateY { get { return plateY; } }
        public float PlateWidth { get { return plateWidth; } }
        public float PlateHeight { get { return plateHeight; } }
        public GeoReferencePlateOrientation Orientation { get { return orientation; } }
        public float MapAspectRatio { get { return mapAspectRatio; } }
        public float FineRotation { get { return fineRotation; } }
        public List<GeoReferencePoint> Points { get { return points; } }
        public VerticalProfileGeoref VerticalProfile { get; set; }

        /// <summary>
        /// The page's description, or its page number when it has none.
        /// </summary>
        public string GetDescription()
        {
            return description ?? ("Page " + (pageIndex + 1).ToString());
        }

        /// <summary>
        /// Returns the world position of a point of the plate area, given in fractions of its width
        /// and height; EarthPosition.Unknown when the reference points cannot fix the page.
        /// </summary>
        public EarthPosition PlateToWorld(float x, float y)
        {
            return DocumentToWorld(plateX + x * plateWidth, plateY + y * plateHeight);
        }

        /// <summary>
        /// Returns the world position of a point of the page, given in fractions of its width and
        /// height; EarthPosition.Unknown when the reference points cannot fix the page.
        /// </summary>
        public EarthPosition DocumentToWorld(float x, float y)
        {
            // Worked in Mercator coordinates, which keep the local shape of a chart: east along
            // the first axis and south along the second, as on the page.
            int count = points.Count;
            if (count < 2 || plateWidth == 0 || plateHeight == 0)
                return EarthPosition.Unknown;

            double[] px = new double[count], py = new double[count], wx = new double[count], wy = new double[count];
            for (int i = 0; i < count; i++)
            {
                GetPlateFrame(points[i].PlateX, points[i].PlateY, out px[i], out py[i]);
                wx[i] = points[i].Position.LongitudeInRadians;
                wy[i] = -Math.Log(Math.Tan(Math.PI / 4 + points[i].Position.LatitudeInRadians / 2));
            }
            double mpx = Mean(px), mpy = Mean(py), mwx = Mean(wx), mwy = Mean(wy);

            double qx, qy;
            GetPlateFrame(x, y, out qx, out qy);
            double resultX, resultY;
            if (fineRotation == 0)
            {
                // Least squares of each world axis against its page axis.
                double sxx = 0, sxw = 0, syy = 0, syw = 0;
                for (int i = 0; i < count; i++)
                {
                    sxx += (px[i] - mpx) * (px[i] - mpx);
                    sxw += (px[i] - mpx) * (wx[i] - mwx);
                    syy += (py[i] - mpy) * (py[i] - mpy);
                    syw += (py[i] - mpy) * (wy[i] - mwy);
                }
                if (sxx == 0 || syy == 0)
                    return EarthPosition.Unknown;
                resultX = mwx + (qx - mpx) * sxw / sxx;
                resultY = mwy + (qy - mpy) * syw / syy;
            }
            else
            {
                // The page is turned back by the fine rotation; then one least-squares scale maps
                // it onto the world.
                double angle = fineRotation * Math.PI / 180;
                double cos = Math.Cos(angle), sin = Math.Sin(angle);
                double spp = 0, spw = 0;
                for (int i = 0; i < count; i++)
                {
                    double rx = (px[i] - mpx) * cos + (py[i] - mpy) * sin;
                    double ry = -(px[i] - mpx) * sin + (py[i] - mpy) * cos;
                    spp += rx * rx + ry * ry;
                    spw += rx * (wx[i] - mwx) + ry * (wy[i] - mwy);
                }
                if (spp == 0)
                    return EarthPosition.Unknown;
                double scale = spw / spp;
                resultX = mwx + ((qx - mpx) * cos + (qy - mpy) * sin) * scale;
                resultY = mwy + (-(qx - mpx) * sin + (qy - mpy) * cos) * scale;
            }
            return EarthPosition.FromRadians(EarthPosition.WrapLongitudeRadians(resultX), 2 * Math.Atan(Math.Exp(-resultY)) - Math.PI / 2);
        }

        /// <summary>
        /// Page fractions to plate-area units, in which the plate area is MapAspectRatio wide
        /// (or 1 when there is no fine rotation, as each axis is then scaled on its own) and 1 high.
        /// </summary>
        private void GetPlateFrame(float x, float y, out double frameX, out double frameY)
        {
            frameX = (x - plateX) / plateWidth * (fineRotation == 0 ? 1 : mapAspectRatio);
            frameY = (y - plateY) / plateHeight;
        }

        private static double Mean(double[] values)
        {
            double sum = 0;
            foreach (double value in values)
                sum += value;
            return sum / values.Length;
        }
    }
}
