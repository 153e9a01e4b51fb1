/*
 * Transparent view stacked over a Google map, which raises Render so subscribers can draw on it
 * using the current map projection. It follows touches through the map view's TouchPreview event
 * and camera moves through CameraChange. While a finger drags the map, it draws nothing, and it
 * draws nothing while the camera is tilted. A redraw is requested only when the camera target or
 * tilt differs from the values last recorded, which happens when a touch ends or when the camera
 * changes outside a drag.
 */
using System;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using LS = Garvelix.PelroZo.Properties.LanguageStrings;

namespace Garvelix.PelroZo.Briefing
{
    class GoogleMapOverlay : View
    {
        MapViewWithTouchPreview mapView;
        GoogleMap googleMap;
        /// <summary>
        /// Set by a touch down and cleared by up or cancel. A Move counts as interaction only while
        /// this is set.
        /// </summary>
        bool touching;
        bool interacting;
        /// <summary>
        /// Camera target and tilt as of the last requested redraw. They change only in
        /// TriggerRedrawIfNecessary.
        /// </summary>
        LatLng lastTarget;
        float lastTilt;
        public event EventHandler<NativeMapOverlayRenderEventArgs> Render;

        public GoogleMapOverlay(MapViewWithTouchPreview mapView, GoogleMap googleMap) : base(mapView.Context)
        {
            this.mapView = mapView;
            this.googleMap = googleMap;

            this.SetBackgroundColor(Color.Transparent);

            mapView.TouchPreview += OnMapViewTouchPreview;
            googleMap.CameraChange += OnCameraChange;
        }

        void OnMapViewTouchPreview(object sender, Android.Views.MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                touching = true;
                // A press alone is not interaction. Drawing continues until the first Move.
                interacting = false;
            }
            else if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                touching = false;
                interacting = false;
                // After a gesture ends, the overlay is redrawn only if the camera target or tilt
                // actually changed during it.
                TriggerRedrawIfNecessary();
            }
            else if (e.Action == MotionEventActions.Move)
            {
                if (touching && !interacting)
                {
                    // The first Move of a touch sets interacting and invalidates once. The
                    // following Draw returns early, so the overlay is shown empty while the map
                    // pans under it.
                    interacting = true;
                    Invalidate();
                }
            }
        }

        protected virtual void OnRender(NativeMapOverlayRenderEventArgs e)
        {
            if (Render != null)
            {
                Render(this, e);
            }
        }

        void OnCameraChange(object sender, GoogleMap.CameraChangeEventArgs e)
        {
            if (interacting)
            {
                // Camera changes during a drag are ignored. The touch up handler catches up
                // afterwards.
                return;
            }
            TriggerRedrawIfNecessary();
        }

        void TriggerRedrawIfNecessary()
        {
            // Only the target and tilt are compared, so a change in bearing or zoom alone does not
            // request a redraw here.
            if (googleMap.CameraPosition.Target != lastTarget || googleMap.CameraPosition.Tilt != lastTilt)
            {
                lastTarget = googleMap.CameraPosition.Target;
                lastTilt = googleMap.CameraPosition.Tilt;
                Invalidate();
            }
        }

        public override void Draw(global::Android.Graphics.Canvas canvas)
        {
            // Nothing is drawn while the map is tilted or being dragged.
            if (lastTilt != 0 || interacting)
            {
                return;
            }
            // The drawing context and the native projection are disposed as soon as Render
            // returns, so handlers must not keep them.
            using (DrawingContext context = new DrawingContext(canvas))
            using (var projection = googleMap.Projection)
            {
                GoogleMapProjection portableProjection = new GoogleMapProjection(mapView, googleMap, projection);
                OnRender(new NativeMapOverlayRenderEventArgs(context, portableProjection));
            }
        }
    }
}
