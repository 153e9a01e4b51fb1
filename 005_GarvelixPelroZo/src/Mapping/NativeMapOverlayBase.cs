/*
 * Base for transparent views laid over the Google map that draw through a PortableProjection. Once
 * NotifyGoogleMapReady supplies the map, the view hooks the camera move and idle events and tracks
 * whether the camera is moving. On each Draw it builds a GoogleMapProjection for the current
 * camera and hands it to the subclass's Draw(context, projection). Subclasses override OnMapReady,
 * OnMapCameraChanged and NotifyMapTypeChanged as needed.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Garvelix.PelroZo.Drawing;
using System;
using Android.Graphics;

namespace Garvelix.PelroZo.Mapping
{
    internal class NativeMapOverlayBase : View
    {
        private NativeMapView mapView;
        private GoogleMap googleMap;
        private bool cameraMoving;

        protected NativeMapOverlayBase(NativeMapView mapView) : base(mapView.Context)
        {
            this.mapView = mapView;
            this.SetBackgroundColor(Color.Transparent);
        }

        public NativeMapView MapView
        {
            get { return this.mapView; }
        }

        public void NotifyGoogleMapReady(GoogleMap googleMap)
        {
            this.googleMap = googleMap;

            // Handlers are attached before the subclass hook runs, so OnMapReady overrides can
            // already rely on camera notifications.
            this.googleMap.CameraMoveStarted += new EventHandler<GoogleMap.CameraMoveStartedEventArgs>(OnCameraMoveStarted);
            this.googleMap.CameraIdle += new EventHandler(OnCameraIdle);

            this.OnMapReady();
        }

        protected virtual void OnMapReady()
        {
        }

        public override void Draw(Canvas canvas)
        {
            // Nothing is drawn while the camera moves, before the map is ready, or when the camera
            // tilt is above 40.
            if (cameraMoving)
                return;
            if (this.googleMap == null)
                return;
            if (this.googleMap.CameraPosition.Tilt > 40)
                return;

            using (DrawingContext context = new DrawingContext(canvas))
            using (var prj = this.googleMap.Projection)
            {
                var projection = new GoogleMapProjection(this.MapView.MapView, this.googleMap, prj);
                this.Draw(context, projection);
            }
        }

        protected virtual void Draw(DrawingContext context, PortableProjection projection)
        {
        }

        public virtual void NotifyMapTypeChanged()
        {
        }

        private void OnCameraIdle(object sender, EventArgs e)
        {
            // Each camera transition lets subclasses react and requests a redraw, which resumes
            // drawing once the camera settles.
            this.cameraMoving = false;
            this.OnMapCameraChanged();
            this.Invalidate();
        }

        private void OnCameraMoveStarted(object sender, GoogleMap.CameraMoveStartedEventArgs e)
        {
            this.cameraMoving = true;
            this.OnMapCameraChanged();
            this.Invalidate();
        }

        protected bool CameraMoving
        {
            get { return this.cameraMoving; }
        }

        protected virtual void OnMapCameraChanged()
        {
        }
    }
}
