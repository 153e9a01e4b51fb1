using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// A scenery file of a chart package, with the region it covers and the map scales (1:n) it
    /// is drawn at; a scale limit of 0 is not set.
    /// </summary>
    public class SceneryFile
    {
        public ChartFileEmbeddedFile File { get; set; }
        public SphereRegion ClippingRegion { get; set; }
        public int ScaleLessThanOrEqualTo { get; set; }
        public int ScaleLessThan { get; set; }
        public int ScaleGreaterThan { get; set; }
        public int ScaleGreaterThanOrEqualTo { get; set; }

        /// <summary>
        /// Whether the file is wanted for a map showing the given region at the given scale.
        /// </summary>
        public bool MatchesMapState(SphereRegion clippingRegion, float scale)
        {
            if (ScaleLessThanOrEqualTo != 0 && !(scale <= ScaleLessThanOrEqualTo))
                return false;
            if (ScaleLessThan != 0 && !(scale < ScaleLessThan))
                return false;
            if (ScaleGreaterThan != 0 && !(scale > ScaleGreaterThan))
                return false;
            if (ScaleGreaterThanOrEqualTo != 0 && !(scale >= ScaleGreaterThanOrEqualTo))
                return false;
            return ClippingRegion.IntersectsWith(clippingRegion);
        }
    }
}
