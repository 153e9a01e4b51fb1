using System;

namespace Garvelix.Mapping
{
    /// <summary>
    /// The vertical extent of an airspace or other volume: a base and a top, each with an
    /// optional second limit (BottomMax, TopMax) where the higher of the two applies.
    /// </summary>
    public class VerticalGeometry
    {
        public static readonly VerticalGeometry Empty = new VerticalGeometry(VerticalPosition.Invalid, VerticalPosition.Invalid);

        VerticalPosition bottom;
        VerticalPosition bottomMax;
        VerticalPosition top;
        VerticalPosition topMax;

        public VerticalGeometry(VerticalPosition bottom, VerticalPosition top)
            : this(bottom, VerticalPosition.Invalid, top, VerticalPosition.Invalid)
        {
        }

        public VerticalGeometry(VerticalPosition bottom, VerticalPosition bottomMax, VerticalPosition top, VerticalPosition topMax)
        {
            this.bottom = bottom;
            this.bottomMax = bottomMax;
            this.top = top;
            this.topMax = topMax;
        }

        public VerticalPosition Bottom
        {
            get { return bottom; }
        }

        /// <summary>
        /// A second base, or VerticalPosition.Invalid; the higher of Bottom and BottomMax applies.
        /// </summary>
        public VerticalPosition BottomMax
        {
            get { return bottomMax; }
        }

        public VerticalPosition Top
        {
            get { return top; }
        }

        /// <summary>
        /// A second top, or VerticalPosition.Invalid; the higher of Top and TopMax applies.
        /// </summary>
        public VerticalPosition TopMax
        {
            get { return topMax; }
        }

        /// <summary>
        /// True when a limit is a height above the ground, so the terrain elevation is needed to
        /// turn it into an altitude.
        /// </summary>
        public bool RequiresTerrainElevation
        {
            get
            {
                return bottom.Type == VerticalPositionType.Height || top.Type == VerticalPositionType.Height ||
                    (bottomMax != VerticalPosition.Invalid && bottomMax.Type == VerticalPositionType.Height) ||
                    (topMax != VerticalPosition.Invalid && topMax.Type == VerticalPositionType.Height);
            }
        }

        /// <summary>
        /// The base as an altitude in feet over terrain of the given elevation (feet).
        /// </summary>
        public float GetBottomAltitude(float terrainElevation)
        {
            return GetAltitude(bottom, bottomMax, terrainElevation);
        }

        /// <summary>
        /// The top as an altitude in feet over terrain of the given elevation (feet).
        /// </summary>
        public float GetTopAltitude(float terrainElevation)
        {
            return GetAltitude(top, topMax, terrainElevation);
        }

        static float GetAltitude(VerticalPosition position, VerticalPosition max, float terrainElevation)
        {
            int elevation = (int)Math.Round(terrainElevation);
            float altitude = position.GetAltitude(elevation);
            if (max != VerticalPosition.Invalid)
                altitude = Math.Max(altitude, max.GetAltitude(elevation));
            return altitude;
        }

        /// <summary>
        /// The limits in words, e.g. "Surface to FL65".
        /// </summary>
        public string ToFriendlyVfrString()
        {
            return bottom.ToString() + " to " + top.ToString();
        }

        public override string ToString()
        {
            return bottom.ToPlainString() + "-" + top.ToPlainString();
        }
    }
}
