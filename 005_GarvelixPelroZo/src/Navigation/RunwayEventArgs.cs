/*
 * Event data pairing a runway end with a polygon of PointF vertices; both are stored as passed to
 * the constructor and exposed read-only.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo;
namespace Garvelix.PelroZo.Navigation
{
    internal class RunwayEventArgs : EventArgs
    {
        private RunwayEnd runway;
        private PointF[] polygon;
        public RunwayEventArgs(RunwayEnd runway, PointF[] polygon)
        {
            this.runway = runway;
            this.polygon = polygon;
        }
        public RunwayEnd Runway
        {
            get { return this.runway; }
        }
        public PointF[] Polygon
        {
            get { return this.polygon; }
        }
    }
}
