/*
 * Hosts a list of map overlays over a native map view, draws them in ascending Layer order and
 * routes touch gestures to them. AddOverlay and RemoveOverlay keep the list sorted and trigger a
 * redraw. OnTouchEvent picks a recipient on touch-down and feeds events to an Android
 * GestureDetector. That detector's callbacks forward taps, long presses and pans to an overlay.
 * The touchDown, panInProgress, gestureRecipient and touchDownPoint fields carry state between
 * these callbacks until an Up or Cancel event ends the gesture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Android.Content;
using Android.Views;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// An overlay which draws overlays.
    /// </summary>
    internal class NativeMapOverlaysOverlay : NativeMapOverlayBase, GestureDetector.IOnGestureListener
    {
        private List<MapOverlay> overlays;
        private MapRenderingEnvironment renderingEnvironment;
        private bool touchDown;
        private bool panInProgress;
        /// <summary>
        /// Stays false until OnMapReady runs, and OnTouchEvent ignores every touch before then.
        /// </summary>
        private bool mapReady;
        /// <summary>
        /// Overlay that owns the current gesture; it is cleared when an Up or Cancel event arrives.
        /// </summary>
        private ITouchRecipient gestureRecipient;
        /// <summary>
        /// Raw position of the last down event; pan offsets are measured from here, not from the
        /// previous move.
        /// </summary>
        private PointF touchDownPoint;
        private GestureDetector gestureDetector;

        public NativeMapOverlaysOverlay(NativeMapView mapView)
            : base(mapView)
        {
            overlays = new List<MapOverlay>();
            renderingEnvironment = new MapRenderingEnvironment();
            gestureDetector = new GestureDetector(Context, this);
        }

        protected override void OnMapReady()
        {
            base.OnMapReady();
            mapReady = true;
        }

        public IEnumerable<MapOverlay> Overlays
        {
            get
            {
                return overlays;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Iterates over a copy because RemoveOverlay removes entries from overlays during
                // the loop.
                foreach (MapOverlay o in overlays.ToArray())
                {
                    RemoveOverlay(o);
                    o.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public void AddOverlay(MapOverlay overlay)
        {
            if (overlay == null)
            {
                throw new ArgumentNullException("overlay");
            }

            // Adding the same overlay twice is rejected, so each overlay appears once and receives
            // OnAddedToMap once.
            if (overlays.Contains(overlay))
            {
                throw new InvalidOperationException();
            }

            overlays.Add(overlay);
            // NativeMap is set before OnAddedToMap so the overlay can reach the map from inside
            // that callback.
            overlay.NativeMap = MapView;
            overlay.OnAddedToMap();
            OverlaysChanged();
        }

        public void RemoveOverlay(MapOverlay overlay)
        {
            // Removing an overlay that isn't in the list does nothing and raises no error.
            if (overlays.Contains(overlay))
            {
                overlays.Remove(overlay);
                overlay.OnRemovedFromMap();
                overlay.NativeMap = null;
                OverlaysChanged();
            }
        }

        private void OverlaysChanged()
        {
            // Sorting ascending by Layer draws lower layers first, so higher layers end up on top.
            // DetermineGestureRecipient walks the list backwards, so the topmost overlay is
            // offered gestures first. List.Sort isn't stable, so overlays with equal Layer values
            // may swap places.
            overlays.Sort(delegate(MapOverlay s1, MapOverlay s2)
                {
                    return s1.Layer.CompareTo(s2.Layer);
                });
            Invalidate();
        }

        protected override void Draw(DrawingContext context, PortableProjection projection)
        {
            BeforeOverlayRenderEventArgs beforeRenderEventArgs = new BeforeOverlayRenderEventArgs();
            // The event args are new on each draw, so a FontCache is created for every frame and
            // disposed once all overlays have drawn.
            if (beforeRenderEventArgs.MapFonts == null)
            {
                beforeRenderEventArgs.MapFonts = new FontCache(FontCache.DefaultFontSize);
            }

            OverlayRenderEventArgs e = new OverlayRenderEventArgs(context, projection, renderingEnvironment, beforeRenderEventArgs.MapFonts, false, beforeRenderEventArgs.State);
            foreach (MapOverlay subOverlay in Overlays)
            {
                // Each overlay draws inside its own try block, so one failing overlay doesn't stop
                // the rest. With a debugger attached the exception is rethrown instead of logged.
                try
                {
                    if (subOverlay.Visibility == MapOverlayVisibility.Visible
                        ||
                        (subOverlay.Visibility == MapOverlayVisibility.VisibleWhenNoTouch && !TouchInProgress))
                    {
                        subOverlay.Draw(e, context, beforeRenderEventArgs.MapFonts, false);
                    }
                }
                catch (Exception ex)
                {
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        throw;
                    }
                    CrashReporter.LogException(ex, "Overlay Rendering " + subOverlay.ToString());
                }
            }
           
            beforeRenderEventArgs.MapFonts.Dispose();
        }

        private bool TouchInProgress
        {
            // Fixed at false, so overlays marked VisibleWhenNoTouch are drawn just like Visible
            // ones.
            get { return false; }
        }

        protected override void OnMapCameraChanged()
        {
            // Notify the user overlays of any camera change.
            foreach (MapOverlay overlay in Overlays)
            {
                overlay.NotifyMapCameraChanged();
            }

            Invalidate();
        }

        public ITouchRecipient DetermineGestureRecipient(MapGestureType type, PointF location, object data)
        {
            ITouchRecipient recipient = null;
            // While the camera is moving, no overlay is asked and null is returned. Otherwise the
            // list is walked from the highest Layer down, and the first overlay whose
            // WouldLikeGesture returns true wins.
            if (!CameraMoving)
            {
                for (int i = overlays.Count - 1; i >= 0; i--)
                {
                    MapOverlay o = overlays[i];
                    if (o.WouldLikeGesture(type, location, data))
                    {
                        recipient = o;
                        break;
                    }
                }
            }

            return recipient;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!mapReady)
                return false;

            // Returns false if this overlay has nothing to do with the gesture.
            PointF location = new PointF(e.GetX(), e.GetY());

            // A recipient is chosen only at touch-down and only when no gesture is active. Tap
            // interest is asked first, then pan. These queries use raw view coordinates, without
            // OnTransformTouchCoordinates.
            if (gestureRecipient == null && e.Action == MotionEventActions.Down)
            {
                ITouchRecipient recipient = DetermineGestureRecipient(
                    MapGestureType.Tap, new PointF(location.X, location.Y), null);

                if (recipient == null)
                {
                    recipient = DetermineGestureRecipient(
                        MapGestureType.Pan, new PointF(location.X, location.Y), null);
                }

                if (recipient != null)
                {
                    gestureRecipient = recipient;
                }
            }

            if (gestureRecipient != null)
            {
                // Events reach the GestureDetector only while an overlay owns the gesture, so its
                // callbacks fire only for claimed gestures. Returning true keeps the rest of the
                // touch sequence coming to this view.
                gestureDetector.OnTouchEvent(e);

                if (e.Action == MotionEventActions.Up
                    || e.Action == MotionEventActions.Cancel)
                {
                    // StopCurrentGesture still reads gestureRecipient, so the field is cleared
                    // only after it returns.
                    StopCurrentGesture(e);
                    gestureRecipient = null;
                }

                return true;
            }

            return false;
        }

        private PointF GetTouchLocation(MotionEvent e)
        {
            return GetTouchLocation(e.GetX(), e.GetY());
        }

        private PointF GetTouchLocation(float x, float y)
        {
            PointF point = new PointF(x, y);
            // Lets a derived class remap the point before overlays see it; the base hook leaves it
            // unchanged.
            OnTransformTouchCoordinates(ref point);
            return point;
        }

        /// <summary>
        /// Gives derived classes a chance to transform the touch coordinates into a different
        /// space.  For example, overlays could be implemented inside a scrollable control.
        /// </summary>
        /// <param name="location">Point in the map's pixel coordinates.</param>
        public virtual void OnTransformTouchCoordinates(ref PointF location)
        {
        }

        private void StopCurrentGesture(MotionEvent e)
        {
            // Only a pan needs a closing call. The offset is the total movement since touch-down:
            // down at (100,200) and up at (130,190) gives (30,-10). Velocity is passed as an empty
            // point.
            if (panInProgress)
            {
                PointF p = new PointF(e.GetX(), e.GetY());
                PointF incrementalOffset = new PointF(p.X - touchDownPoint.X, p.Y - touchDownPoint.Y);
                gestureRecipient.TouchPanStopped(GetTouchLocation(e), incrementalOffset, new PointF(), 1);
                panInProgress = false;
            }
            touchDown = false;
        }

        #region IOnGestureListener Members

        public bool OnDown(MotionEvent e)
        {
            touchDownPoint = new PointF(e.GetX(), e.GetY());
            // touchDown is reset here so the first OnScroll of this gesture starts a new pan.
            touchDown = false;
            return true;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            // Not used
            return true;
        }

        public void OnLongPress(MotionEvent e)
        {
            PointF p = new PointF(e.GetX(), e.GetY());
            // Long presses query the overlays again with raw coordinates instead of using
            // gestureRecipient.
            ITouchRecipient recipient = DetermineGestureRecipient(MapGestureType.LongPress, p, null);
            if (recipient != null)
            {
                recipient.TouchLongPress(p);
            }
        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            PointF p = new PointF(e2.GetX(), e2.GetY());
            // This is the offset from the down point, not the per-call distance Android supplies
            // in distanceX and distanceY. With the down point at (100,200) and e2 at (130,190), it
            // is (30,-10).
            PointF incrementalOffset = new System.Drawing.PointF(p.X - touchDownPoint.X, p.Y - touchDownPoint.Y);

            if (!touchDown)
            {
                touchDown = true;
                // On the first scroll the pan recipient is chosen again, replacing the one picked
                // at touch-down. An overlay that claimed only the tap can lose the gesture here.
                // The offset is passed as the query's data.
                gestureRecipient = DetermineGestureRecipient(MapGestureType.Pan, GetTouchLocation(e2), incrementalOffset);
                if (gestureRecipient != null)
                {
                    panInProgress = true;
                    gestureRecipient.TouchPanStarted(GetTouchLocation(e2));
                }
            }

            if (gestureRecipient != null)
            {
                // Each move sends the raw point, the transformed point and the offset from
                // touch-down, with 1 as the final argument.
                gestureRecipient.TouchPanMoved(p, GetTouchLocation(e2), incrementalOffset, 1);
            }

            return true;
        }

        public void OnShowPress(MotionEvent e)
        {
            // Not used
        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            // A tap goes to whichever overlay wants it at the transformed point, which may differ
            // from the overlay chosen at touch-down.
            ITouchRecipient recipient = DetermineGestureRecipient(MapGestureType.Tap, GetTouchLocation(e), null);
            if (recipient != null)
            {
                recipient.TouchTap(GetTouchLocation(e));
            }

            return true;
        }

        #endregion
    }
}
