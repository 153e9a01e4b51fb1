/*
 * Base class for the drawable layers of a virtual radar view. Each layer has a DrawingOrder, a
 * Draw hook, an optional HitTest, and an owning VirtualRadar whose setter fires detach and attach
 * hooks. Subclasses use the hooks to subscribe to option changes, and call Invalidate to have the
 * owning view redraw.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    abstract class VirtualRadarLayer
    {
        private VirtualRadarBase virtualRadar;
        public int DrawingOrder { get; set; }

        protected VirtualRadarLayer()
        {
        }

        public void Invalidate()
        {
            // Does nothing while the layer is detached.
            if (this.VirtualRadar != null)
            {
                this.VirtualRadar.InvalidateMap();
            }
        }

        protected internal virtual void Draw(VirtualRadarRenderingContext context, 
            FontCache fonts, RectangleF clippingRectangle, bool printing)
        {
        }

        public virtual IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
        {
            // Layers without hit testing return null, not an empty sequence.
            return null;
        }

        public VirtualRadarBase VirtualRadar
        {
            get { return this.virtualRadar; }
            internal set
            {
                // Assigning the same view again does nothing. Moving between views calls the
                // removal hook for the old view before the add hook for the new one.
                if (!object.ReferenceEquals(value, this.virtualRadar))
                {
                    if (this.virtualRadar != null)
                    {
                        this.OnRemovedFromVirtualRadar();
                    }

                    this.virtualRadar = value;
                    if (this.virtualRadar != null)
                    {
                        this.OnAddedToVirtualRadar();
                    }
                }
            }
        }

        protected virtual void OnAddedToVirtualRadar()
        {
        }

        protected virtual void OnRemovedFromVirtualRadar()
        {
        }
    }
}
