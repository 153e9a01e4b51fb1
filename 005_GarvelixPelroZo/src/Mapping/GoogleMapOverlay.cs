using System;
using System.Collections.Generic;
using System.Drawing;
using Android.Views;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping;

/// <summary>
/// Overlay view that displays on top of Google Maps.
/// </summary>
internal class GoogleMapOverlay : View, GestureDetector.IOnGestureListener
{
    // Our parent map view.
    private readonly NativeMapView mapView;

    // Our Google map view.
    private Android.Gms.Maps.GoogleMap googleMap;

    // Map overlays being rendering.
    private readonly List<MapOverlay> overlays;

    // Environment used for rendering.
    private readonly MapRenderingEnvironment renderingEnvironment;

    // Details of the current gesture.
    private bool touchDown;
    /// <summary>
    /// Set in OnScroll only when an overlay accepts the pan, and cleared in StopCurrentGesture, so
    /// a pan stop is reported only for pans that were started.
    /// </summary>
    private bool panInProgress;
    /// <summary>
    /// True between CameraMoveStarted and CameraIdle. While it is set, no overlay is offered a
    /// gesture and nothing is drawn.
    /// </summary>
    private bool cameraMoving;
    /// <summary>
    /// Chosen on the Down event and kept until Up or Cancel, so that every event of one gesture
    /// reaches the same overlay.
    /// </summary>
    private ITouchRecipient gestureRecipient;

    // Gesture detector.
    private GestureDetector gestureDetector;

    // Location gesture originated from.
    private PointF touchDownPoint;

    /// <summary>
    /// Creates a new GoogleMapOverlay.
    /// </summary>
    /// <param name="mapView">The owning NativeMapView.</param>
    public GoogleMapOverlay(NativeMapView mapView) : base(mapView.Context)
    {
        this.mapView = mapView;

        // Ensure transparent background for map non-overlay bits to show through.
        this.SetBackgroundColor(Android.Graphics.Color.Transparent);

        overlays = new List<MapOverlay>();
        gestureDetector = new GestureDetector(this.Context, this);
        renderingEnvironment = new MapRenderingEnvironment();
    }

    /// <summary>
    /// Gets our overlays.
    /// </summary>
    public List<MapOverlay> Overlays => overlays;

    /// <summary>
    /// Gets our rendering environment.
    /// </summary>
    public MapRenderingEnvironment RenderingEnvironment => renderingEnvironment;

    /// <summary>
    /// Configures the map instance we should sit over.
    /// </summary>
    /// <param name="googleMap">Google Maps instance to sit over.</param>
    public void MapReady(Android.Gms.Maps.GoogleMap googleMap)
    {
        // This must be set before OnTouchEvent and Draw do anything, because both return early
        // while the map is null.
        this.googleMap = googleMap;
        googleMap.CameraMoveStarted += OnCameraMoveStarted;
        googleMap.CameraIdle += OnCameraIdle;
    }

    /// <summary>
    /// Camera idle.
    /// </summary>
    private void OnCameraIdle(object sender, EventArgs e)
    {
        // Clears the flag before notifying and invalidating, so the redraw that follows is not
        // skipped by Draw.
        cameraMoving = false;
        NotifyMapCameraChanged();
        Invalidate();
    }

    /// <summary>
    /// Camera move started.
    /// </summary>
    private void OnCameraMoveStarted(object sender, Android.Gms.Maps.GoogleMap.CameraMoveStartedEventArgs e)
    {
        // Draw returns early while this is set, so the overlay is blank while the map moves rather
        // than lagging behind it.
        cameraMoving = true;
        NotifyMapCameraChanged();
        Invalidate();
    }

    /// <summary>
    /// Notifies our overlays about the camera movement.
    /// </summary>
    private void NotifyMapCameraChanged()
    {
        foreach (MapOverlay overlay in Overlays)
        {
            overlay.NotifyMapCameraChanged();
        }
    }

    /// <summary>
    /// Determines which recipient would like the gesture.
    /// </summary>
    public ITouchRecipient DetermineGestureRecipient(MapGestureType type, PointF location, object data)
    {
        ITouchRecipient result = null;

        if (!cameraMoving)
        {
            // Walks the list from the end, so the overlay added last, which is presumably drawn on
            // top, gets the first chance at the gesture.
            for (int index = Overlays.Count - 1; index >= 0; index--)
            {
                if (Overlays[index].WouldLikeGesture(type, location, data))
                {
                    result = Overlays[index];
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Called when a key touch event occurs.
    /// </summary>
    public override bool OnTouchEvent(MotionEvent e)
    {
        if (googleMap is null)
        {
            return false;
        }

        PointF pt = new(e.GetX(), e.GetY());

        // Work out which overlay should receive the events.
        if (gestureRecipient is null)
        {
            // A recipient is only picked on Down. If none is found, the later events of that
            // gesture fall through to the map underneath.
            if (e.Action == MotionEventActions.Down)
            {
                ITouchRecipient recipient = DetermineGestureRecipient(MapGestureType.Tap, new PointF(pt.X, pt.Y), null);
                if (recipient is null)
                {
                    // Tap is tried first, then Pan, so an overlay that takes only pans can still
                    // claim the gesture at touch-down.
                    recipient = DetermineGestureRecipient(MapGestureType.Pan, new PointF(pt.X, pt.Y), null);
                }

                if (recipient is not null)
                {
                    gestureRecipient = recipient;
                }
            }
        }

        if (gestureRecipient is not null)
        {
            // The detector is only fed while an overlay owns the gesture, so OnScroll and
            // OnSingleTapUp never fire for gestures the map handles.
            gestureDetector.OnTouchEvent(e);

            // Up and Cancel both end the gesture, so a pan cancelled by the system still gets its
            // TouchPanStopped call.
            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                StopCurrentGesture(e);
                gestureRecipient = null;
            }

            // Returning true consumes the event, so the map beneath does not also pan while an
            // overlay owns the gesture.
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <inheritdoc />
    public override void Draw(Android.Graphics.Canvas canvas)
    {
        if (cameraMoving || googleMap is null)
        {
            return;
        }

        // Bail out when the map is heavily tilted.
        if (googleMap.CameraPosition.Tilt > 40)
        {
            return;
        }

        // Use PelroZo custom drawing context that sits on top of a native Android Canvas.
        using DrawingContext context = new(canvas);
        mapView.RenderOverlays(context);
    }

    /// <summary>
    /// Gets the touch location relative to the projection.
    /// </summary>
    private PointF GetTouchLocation(MotionEvent e)
    {
        return GetTouchLocation(e.GetX(), e.GetY());
    }

    /// <summary>
    /// Gets the touch location relative to the projection.
    /// </summary>
    private PointF GetTouchLocation(float x, float y)
    {
        PointF location = new(x, y);
        // The base version leaves the point unchanged; subclasses map view coordinates back to the
        // overlay drawing space.
        OnTransformTouchCoordinates(ref location);
        return location;
    }

    /// <summary>
    /// Given a point within our coordinate space, gets the point within the map's original coordinate space used to draw overlays.
    /// </summary>
    public virtual void OnTransformTouchCoordinates(ref PointF location)
    {
    }

    /// <summary>
    /// Stops the current gesture.
    /// </summary>
    /// <param name="e">The motion event that ended the gesture.</param>
    private void StopCurrentGesture(MotionEvent e)
    {
        if (panInProgress)
        {
            PointF runningTotal = new(e.GetX(), e.GetY());
            // This is the total movement since OnDown, not the step since the last event. For
            // example, down at (100,100) and up at (130,80) gives (30,-20).
            PointF differentialOffset = new(runningTotal.X - touchDownPoint.X, runningTotal.Y - touchDownPoint.Y);
            gestureRecipient.TouchPanStopped(GetTouchLocation(e), differentialOffset, new PointF(0, 0), 1);
            panInProgress = false;
        }

        touchDown = false;
    }

    // IOnGestureListener

    /// <summary>
    /// Called when a touch event is detected.
    /// </summary>
    /// <param name="e">The event.</param>
    public bool OnDown(MotionEvent e)
    {
        touchDownPoint = new PointF(e.GetX(), e.GetY());
        // Reset so that the first OnScroll of this gesture picks the pan recipient and starts the
        // pan again.
        touchDown = false;
        return true;
    }
    
    /// <summary>
    /// Called when a fling event is detected.
    /// </summary>
    /// <param name="e1">The first down motion event that started the fling. </param>
    /// <param name="e2">The move motion event that triggered the current onFling.</param>
    /// <param name="velocityX">Touch velocity X.</param>
    /// <param name="velocityY">Touch velocity Y.</param>
    public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
    {
        return true;
    }

    /// <summary>
    /// Called when a long press gesture is detected.
    /// </summary>
    /// <param name="e">The event.</param>
    public void OnLongPress(MotionEvent e)
    {
        PointF pt = new(e.GetX(), e.GetY());
        // The raw view point is used here without OnTransformTouchCoordinates, and the long press
        // goes to the map view whichever overlay owns the gesture.
        Garvelix.Mapping.EarthPosition position = mapView.CreateProjection().LocalToWorldPlatform(pt);
        mapView.OnLongPress(new Planning.EarthPositionEventArgs(position));
    }

    /// <summary>
    /// Called when a scroll event is detected.
    /// </summary>
    /// <param name="e1">The first down motion event that started the scrolling. </param>
    /// <param name="e2">The move motion event that triggered the current onScroll.</param>
    /// <param name="distanceX">X travelled.</param>
    /// <param name="distanceY">Y travelled.</param>
    public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
    {
        PointF runningTotal = new(e2.GetX(), e2.GetY());
        PointF differentialOffset = new(runningTotal.X - touchDownPoint.X, runningTotal.Y - touchDownPoint.Y);

        // Only the first scroll of a gesture chooses a pan recipient. This replaces the recipient
        // chosen at touch-down and may set it to null.
        if (touchDown == false)
        {
            touchDown = true;
            gestureRecipient = DetermineGestureRecipient(MapGestureType.Pan, GetTouchLocation(e2), differentialOffset);

            if (gestureRecipient is not null)
            {
                panInProgress = true;
                gestureRecipient.TouchPanStarted(GetTouchLocation(e2));
            }
        }

        if (gestureRecipient is not null)
        {
            // The raw point is passed as well as the transformed one, together with the total
            // offset since touch-down.
            gestureRecipient.TouchPanMoved(runningTotal, GetTouchLocation(e2), differentialOffset, 1);
        }

        return true;
    }
    
    /// <summary>
    /// Called when a show press event is detected.
    /// </summary>
    /// <param name="e">The event.</param>
    public void OnShowPress(MotionEvent e)
    {
    }

    /// <summary>
    /// Called when a single tap event is detected.
    /// </summary>
    /// <param name="e">The event.</param>
    public bool OnSingleTapUp(MotionEvent e)
    {
        // Tap detected.
        ITouchRecipient recipient = DetermineGestureRecipient(MapGestureType.Tap, GetTouchLocation(e), null);
        if (recipient is not null)
        {
            recipient.TouchTap(GetTouchLocation(e));
        }

        return true;
    }
}
