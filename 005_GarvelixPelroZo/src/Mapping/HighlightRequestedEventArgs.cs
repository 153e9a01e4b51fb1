/*
 * Carries one highlight request from MapHighlightingService to the overlays subscribed to its
 * HighlightRequested event: the object being highlighted, the geometries to outline, and flags for
 * buffering and scrolling. The overlays in this document ignore any request whose geometry list is
 * null, so a request built with the single-argument constructor draws nothing there.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
    class HighlightRequestedEventArgs : EventArgs
    {
        private object highlightObject;
        private IEnumerable<Geometry> highlightGeometries;
        private double zoomScale = Double.NaN;
        /// <summary>
        /// Defaults to true; VirtualRadarHighlightingOverlay scrolls its view towards the
        /// geometries only while this is set.
        /// </summary>
        private bool zoomAndScrollMap = true;

        /// <summary>
        /// When false, both overlays buffer area geometries by a distance of zero instead of
        /// POLYGONBUFFERDISTANCE millimetres.
        /// </summary>
        public bool BufferPolygons { get; set; } = true;

        public HighlightRequestedEventArgs(object highlightObject)
        {
            this.highlightObject = highlightObject;
        }

        public HighlightRequestedEventArgs(object highlightObject, Geometry highlightGeometry)
        {
            this.highlightObject = highlightObject;
            // Wraps the single geometry in a one-element list, so subscribers always receive a
            // sequence.
            this.highlightGeometries = new List<Geometry> { highlightGeometry };
        }

        public HighlightRequestedEventArgs(object highlightObject, IEnumerable<Geometry> highlightGeometries)
        {
            this.highlightObject = highlightObject;
            this.highlightGeometries = highlightGeometries;
        }

        public object HighlightObject
        {
            get { return highlightObject; }
        }

        public IEnumerable<Geometry> HighlightGeometries
        {
            get { return highlightGeometries; }
        }

        public double ZoomScale
        {
            get { return zoomScale; }
            set { zoomScale = value; }
        }

        public bool ZoomAndScrollMap
        {
            get { return zoomAndScrollMap; }
            set { zoomAndScrollMap = value; }
        }
    }
}
