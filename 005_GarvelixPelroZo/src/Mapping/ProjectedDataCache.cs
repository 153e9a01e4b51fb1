using System;
using System.Drawing;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Android.App;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Projection cache whose members all do nothing, so nothing is ever held between calls.
    /// </summary>
    class ProjectedDataCache : IDisposable
    {
        public ProjectedDataCache()
        {
        }

        public void Dispose()
        {
            
        }

        public void NotifyProjection(PortableProjection projection)
        {
            
        }

        /// <summary>
        /// Clear all cached data.
        /// </summary>
        public void Clear()
        {
        }

        /// <summary>
        /// Always returns null, so callers never get a cached polygon and must project the geometry
        /// themselves.
        /// </summary>
        public PointF[] GetCachedPolygon(MultiplePointsGeometry geometry)
        {
            return null;
        }

        /// <summary>
        /// Discards the polygon; a later GetCachedPolygon still returns null.
        /// </summary>
        public void SetCachedPolygon(MultiplePointsGeometry geometry, PointF[] polygon)
        {
            
        }// End of void SetCachedPolygon()

    }// End of class ProjectedDataCache

}// End of namespace Garvelix.SkyDemon.Mapping
