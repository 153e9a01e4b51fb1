using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Something drawn over the map (the route, the aircraft, the ruler...) that may take the
	/// touch gestures it wants. The map (Map, or NativeMap for the aerial view) sets itself on the
	/// overlay when it is added, draws the overlays in the order of their Layer, and offers each
	/// gesture first to the overlays that would like it. An overlay draws through whichever Draw
	/// it overrides: each one hands on to the next simpler form.
	/// </summary>
	internal abstract class MapOverlay : ITouchRecipient, IDisposable
	{
		protected MapOverlay()
		{
			Visibility = MapOverlayVisibility.Visible;
		}

		/// <summary>
		/// The map drawing this overlay, while it is on one.
		/// </summary>
		public MapView Map { get; set; }

		/// <summary>
		/// The aerial map drawing this overlay, while it is on one.
		/// </summary>
		public NativeMapView NativeMap { get; set; }

		/// <summary>
		/// Order of drawing: overlays of higher layers draw over those of lower.
		/// </summary>
		public int Layer { get; set; }

		public MapOverlayVisibility Visibility { get; set; }

		/// <summary>
		/// The projection of the map drawing this overlay: the map view's, or the aerial map's.
		/// </summary>
		protected PortableProjection Projection
		{
			get { return Map != null ? Map.Projection : NativeMap.CreateProjection(); }
		}

		/// <summary>
		/// Asks the map to draw its overlays again.
		/// </summary>
		public void Invalidate()
		{
			if (Map != null)
				Map.Invalidate();
			else if (NativeMap != null)
				NativeMap.Invalidate();
		}

		protected internal virtual void OnAddedToMap()
		{
		}

		protected internal virtual void OnRemovedFromMap()
		{
		}

		/// <summary>
		/// The map's view has moved or zoomed.
		/// </summary>
		protected internal virtual void NotifyMapCameraChanged()
		{
		}

		/// <summary>
		/// A render of the map beneath has finished.
		/// </summary>
		protected internal virtual void NotifyMapRenderResultArrived(MapRenderResult result)
		{
		}

		#region Drawing

		protected internal virtual void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
		{
			Draw(e, context, e.Projection as MercatorProjection, mapFonts, printing);
		}

		protected internal virtual void Draw(OverlayRenderEventArgs e, DrawingContext context, MercatorProjection projection, FontCache mapFonts, bool printing)
		{
			Draw(context, projection, mapFonts, printing);
		}

		protected internal virtual void Draw(DrawingContext context, MercatorProjection projection, FontCache mapFonts, bool printing)
		{
			Draw(context, projection, printing);
		}

		protected internal virtual void Draw(DrawingContext context, MercatorProjection projection, MapFonts mapFonts, bool printing)
		{
			Draw(context, projection, printing);
		}

		protected internal virtual void Draw(DrawingContext context, MercatorProjection projection, bool printing)
		{
			Draw(context, projection);
		}

		protected internal virtual void Draw(DrawingContext context, MercatorProjection projection)
		{
		}

		/// <summary>
		/// Draws the overlay's key, over all the overlays.
		/// </summary>
		protected internal virtual void DrawKey(OverlayRenderEventArgs e, FontCache mapFonts)
		{
		}

		#endregion

		#region Touch

		/// <summary>
		/// The element under the point that reacts to touch, or null.
		/// </summary>
		protected internal virtual object GetHotElementAt(PointF point)
		{
			return null;
		}

		/// <summary>
		/// The things the overlay shows at the point; none by default.
		/// </summary>
		public virtual IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
		{
			return new object[0];
		}

		/// <summary>
		/// Whether the overlay takes a gesture of the type at the location; no gesture by default.
		/// </summary>
		public virtual bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
			return false;
		}

		public virtual void TouchPanStarted(PointF startPoint)
		{
		}

		public virtual void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
		{
		}

		public virtual void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
		{
		}

		public virtual void TouchPinchStarted(PointF startPoint)
		{
		}

		public virtual void TouchPinchMoved(PointF untransformedCurrentPoint, PointF transformedCurrentPoint, float currentScale)
		{
		}

		public virtual void TouchPinchStopped(float finalScale)
		{
		}

		public virtual void TouchTap(PointF point)
		{
		}

		public virtual void TouchDoubleTap(PointF point)
		{
		}

		public virtual void TouchLongPress(PointF point)
		{
		}

		public virtual void TouchDoubleLongPress(PointF p1, PointF p2)
		{
		}

		public virtual void TouchSwipe(SwipeDirection direction)
		{
		}

		#endregion

		public virtual void Dispose()
		{
		}
	}
}
