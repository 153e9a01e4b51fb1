using Garvelix.Aviation;
using System.Collections.Generic;
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Records which airspaces have already been drawn in each highlight colour, so the same
    /// airspace is not drawn twice in one colour.
    /// </summary>
    class NotamHighlightedAirspaces
    {
        Dictionary<Color, HashSet<AirspaceEntity>> airspacesByColor;

        public NotamHighlightedAirspaces()
        {
            this.airspacesByColor = new Dictionary<Color, HashSet<AirspaceEntity>>();
        }

        /// <summary>
        /// Creates an empty set for a colour the first time that colour is seen.
        /// </summary>
        HashSet<AirspaceEntity> GetAirspacesForColor(Color color)
        {
            HashSet<AirspaceEntity> list;
            if (!this.airspacesByColor.TryGetValue(color, out list))
            {
                list = new HashSet<AirspaceEntity>();
                this.airspacesByColor[color] = list;
            }

            return list;
        }

        /// <summary>
        /// Call when a NOTAM begins to highlight a particular region.
        /// </summary>
        public bool HasAirspaceAlreadyBeenDrawn(AirspaceEntity airspace, Color color)
        {
            // Asking about a colour adds an empty set for it as a side effect.
            var list = GetAirspacesForColor(color);
            return list.Contains(airspace);
        }

        /// <summary>
        /// Call after successfully drawing an airspace affected by an active NOTAM.
        /// </summary>
        public void RegisterAirspaceDrawn(AirspaceEntity airspace, Color color)
        {
            var list = GetAirspacesForColor(color);
            list.Add(airspace);
        }
    }
}
