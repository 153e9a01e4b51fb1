/*
 * Provides an abstract base for overlays attached to a virtual radar, in which every touch,
 * gesture and drawing hook is an empty virtual that subclasses override as needed. The only state
 * held is the attached radar and the visibility. Assigning VirtualRadar runs
 * OnRemovedFromVirtualRadar for the old radar, then OnAddedToVirtualRadar for the new one.
 * SetNeedsDisplay and Invalidate forward to that radar and do nothing while the overlay is
 * detached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Garvelix.PelroZo.Drawing;
using Garvelix.Mapping;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	internal abstract class VirtualRadarOverlay : ITouchRecipient, IDisposable
    {
		private VirtualRadarBase virtualRadar;
		private MapOverlayVisibility visibility = MapOverlayVisibility.Visible;

		protected VirtualRadarOverlay()
		{
		}

		public virtual void Dispose()
		{
		}
		
		/// <summary>
		/// The base reports no hot element by returning null.
		/// </summary>
		protected internal virtual object GetHotElementAt(PointF point)
		{
		    return null;
		}

		/// <summary>
		/// The base returns null rather than an empty sequence, so overriding is how an overlay
		/// makes itself hittable.
		/// </summary>
		public virtual IEnumerable<object> HitTest(PointF point)
		{
			return null;
		}

		public MapOverlayVisibility Visibility
		{
			get { return this.visibility; }

			set
			{
				// Assigning the current value again does not request a redraw.
				if (value != this.visibility)
				{
					this.visibility = value;
					this.SetNeedsDisplay();
				}
			}
		}

		public virtual void TouchRotateStarted() { }
		public virtual void TouchRotateMoved(float currentRotation) { }
		public virtual void TouchRotateStopped(float finalRotation) { }

		public virtual void TouchPinchStarted(PointF point) { }
		public virtual void TouchPinchMoved(PointF currentPointUntransformed, PointF currentPointTransformed, float currentScale) { }
		public virtual void TouchPinchStopped(float finalScale) { }

		public virtual void TouchDoubleTap(PointF point) { }
		public virtual void TouchTap(PointF point) { }
		public virtual void TouchLongPress(PointF point) { }
		public virtual void TouchDoubleLongPress(PointF p1, PointF p2) { }

		public virtual void TouchPanStarted(PointF startPoint) { }
		public virtual void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches) { }
		public virtual void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches) { }
		public virtual void TouchSwipe(SwipeDirection direction) { }

		/// <summary>
		/// By default every gesture type is declined, whatever the location or data.
		/// </summary>
		public virtual bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
            return false;
		}

		protected internal virtual void DrawBackground(Garvelix.PelroZo.Drawing.DrawingContext context, RectangleF clippingRectangle) {}
		protected internal virtual void DrawForeground(Garvelix.PelroZo.Drawing.DrawingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing) {}
		protected internal virtual void DrawChrome(Garvelix.PelroZo.Drawing.DrawingContext context) { }

		/// <summary>
		/// Asks the radar for a redraw through RequestRedraw, whereas Invalidate below calls the
		/// radar's Invalidate; both are silent when no radar is attached.
		/// </summary>
		protected void SetNeedsDisplay()
		{
			if (this.VirtualRadar != null)
				this.VirtualRadar.RequestRedraw();
		}

		public void Invalidate()
		{
			if (this.VirtualRadar != null)
				this.VirtualRadar.Invalidate();
		}

		public VirtualRadarBase VirtualRadar
		{
			get { return this.virtualRadar; }

			internal set
			{
				// Reassigning the same radar fires neither hook. The removal hook runs while the
				// old radar is still stored, so a subclass can still reach it, and the add hook
				// runs only after the new one is stored.
				if (!object.ReferenceEquals(value, this.virtualRadar))
				{
					if (this.virtualRadar != null)
						this.OnRemovedFromVirtualRadar();
					this.virtualRadar = value;
					if (this.virtualRadar != null)
						this.OnAddedToVirtualRadar();
				}
			}
		}

		protected virtual void OnAddedToVirtualRadar() { }

		protected virtual void OnRemovedFromVirtualRadar() { }

		protected internal virtual void OnResultsChanged() { }

		protected internal virtual void OnVerticalScaleChanged() { }

		protected internal virtual void OnHorizontalScaleChanged() { }

		// Called if the overlay needs to change its transform or similar if the virtual radar is resized
		protected internal virtual void OnResize() { }
    }
}
