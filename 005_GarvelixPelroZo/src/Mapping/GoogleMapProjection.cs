/*
 * Adapts a Google Maps projection to the PortableProjection contract, so that drawing code can
 * convert between screen pixels and earth positions for the map's current camera. The constructor
 * samples the native projection once. When the camera is not tilted it fits a linear
 * degrees-to-pixels scale around the view centre, and in every case it records the visible bounds
 * and a rough pixels-per-distance figure. WorldToLocalPlatform uses that linear fit when it exists
 * and defers to the native projection under tilt, while screen-to-world conversion always goes
 * through the native projection. An instance reflects only the camera at the moment it was built,
 * so callers build a fresh one for each draw or hit test.
 */
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using Android.Gms.Maps;

namespace Garvelix.PelroZo.Mapping
{
    internal class GoogleMapProjection : PortableProjection
    {
        // ----- PRIVATE MEMBERS -----

        private Android.Gms.Maps.MapView mapView;
        private GoogleMap googleMap;
        private Projection nativeProjection;

        /// <summary>
        /// Visible region, taken from the native projection's lat/lng bounds at construction.
        /// </summary>
        private Garvelix.Mapping.SphereRegion clippingRegion;
        private double pixelsPerMile;
        private double scale;

        // Possible rotation
        private double rotation;

        // Possible tilt
        private double tilt;

        /// <summary>
        /// The view centre in pixels and the earth position under it. These, together with scaleX
        /// and scaleY, are set only when tilt is zero, and they anchor the linear mapping in
        /// WorldToLocalPlatform.
        /// </summary>
        private PointF centrePoint;
        private Garvelix.Mapping.EarthPosition centrePosition;

        /// <summary>
        /// Pixels per degree of longitude and of latitude near the centre, measured along the
        /// camera's rotated axes.
        /// </summary>
        private double scaleX;
        private double scaleY;

        // ----- PUBLIC CONSTRUCTORS -----

        public GoogleMapProjection(Android.Gms.Maps.MapView mapView, GoogleMap googleMap, Projection nativeProjection)
        {
            this.mapView = mapView;
            this.googleMap = googleMap;
            this.nativeProjection = nativeProjection;

            this.rotation = googleMap.CameraPosition.Bearing;
            this.tilt = googleMap.CameraPosition.Tilt;

            // Under tilt a single linear scale cannot describe the view, so the fit is skipped and
            // WorldToLocalPlatform defers to the native projection.
            if (this.tilt == 0)
            {
                this.centrePoint = new PointF(this.mapView.Width / 2, this.mapView.Height / 2);
                this.centrePosition = this.LocalToWorldPlatformNative(new PointF(this.mapView.Width / 2, this.mapView.Height / 2));

                // Samples a point one view-width from the centre along the rotated horizontal
                // axis, and one view-height along the rotated vertical axis. Dividing each pixel
                // distance by the matching degree difference gives the scale; for example, 1000 px
                // across 0.5 degrees of longitude gives a scaleX of 2000.
                PointF pw = PolygonUtilities.GetCirclePoint(this.centrePoint, this.mapView.Width, 90.0 - this.rotation);
                Garvelix.Mapping.EarthPosition ew = this.LocalToWorldPlatformNative(pw);
                PointF ph = PolygonUtilities.GetCirclePoint(this.centrePoint, this.mapView.Height, - this.rotation);
                Garvelix.Mapping.EarthPosition eh = this.LocalToWorldPlatformNative(ph);
                this.scaleX = PolygonUtilities.CalculateDistance(this.centrePoint, pw) / (ew.LongitudeInDegrees - this.centrePosition.LongitudeInDegrees);
                this.scaleY = PolygonUtilities.CalculateDistance(this.centrePoint, ph) / (eh.LatitudeInDegrees - this.centrePosition.LatitudeInDegrees);
            }

            var bounds = this.nativeProjection.VisibleRegion.LatLngBounds;
            this.clippingRegion = new Garvelix.Mapping.SphereRegion(new Garvelix.Mapping.EarthPosition[]
            {
                new Garvelix.Mapping.EarthPosition(bounds.Northeast.Longitude, bounds.Northeast.Latitude),
                new Garvelix.Mapping.EarthPosition(bounds.Southwest.Longitude, bounds.Southwest.Latitude)
            });

            // Measures the ground distance spanned by 500 pixels along the bottom row of the view.
            // If GreatCircle returns 2.5 for that span, pixelsPerMile is 500 / 2.5 = 200.
            float width = 500;
            var p1 = this.LocalToWorldPlatformNative(new PointF(0, this.mapView.Height));
            var p2 = this.LocalToWorldPlatformNative(new PointF(width, this.mapView.Height));
            var distance = Garvelix.Mapping.GreatCircle.CalculateDistance(p1, p2);
            this.pixelsPerMile = width / distance;

            scale = ScaledRendering.DotsPerInch / this.pixelsPerMile * 72913.3858;
        }

        // ----- PUBLIC OVERRIDES -----

        public override RectangleF ClientBounds
        {
            get
            {
                return new RectangleF(0, 0, this.mapView.Width, this.mapView.Height);
            }
            set
            {
                // The size comes from the native view and cannot be assigned.
                throw new System.NotSupportedException();
            }
        }

        public override Garvelix.Mapping.SphereRegion ClippingRegion
        {
            get { return this.clippingRegion; }
        }

        public override float Rotation
        {
            get { return (float)this.rotation; }
            // Rotation follows the camera bearing, so assignments are ignored.
            set { }
        }

        public override double Scale
        {
            get { return this.scale; }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public override double RoughPixelsPerNauticalMile
        {
            // The value is narrowed to float precision before being widened back to double.
            get { return (float)this.pixelsPerMile; }
        }

        public override PointF WorldToLocalPlatform(Garvelix.Mapping.EarthPosition position)
        {
            if (this.tilt != 0)
                return this.WorldToLocalPlatformNative(position);

            try
            {
                // Offsets from the centre in degrees are scaled to pixels, and latitude is
                // subtracted because screen y grows downward. For example, a centre of (500, 400),
                // a londiff of 0.1 and a scaleX of 2000 give x = 700.
                var londiff = position.LongitudeInDegrees - this.centrePosition.LongitudeInDegrees;
                var latdiff = position.LatitudeInDegrees - this.centrePosition.LatitudeInDegrees;
                var newPoint = new PointF((float)(this.centrePoint.X + (londiff * this.scaleX)), (float)(this.centrePoint.Y - (latdiff * this.scaleY)));

                // The fit was measured along rotated axes, so the point is turned about the centre
                // by the bearing while keeping its distance from the centre.
                if (this.rotation != 0.0)
                {
                    float distance = PolygonUtilities.CalculateDistance(this.centrePoint, newPoint);
                    float angle = PolygonUtilities.GetAngleBetween(this.centrePoint, newPoint);
                    return PolygonUtilities.GetCirclePoint(this.centrePoint, distance, angle - this.rotation);
                }

                return newPoint;
            }
            catch
            {
                // Any failure in the arithmetic yields the origin point instead of an exception.
                return new PointF();
            }
        }

        public override Garvelix.Mapping.EarthPosition LocalToWorldPlatform(PointF point)
        {
            return this.LocalToWorldPlatformNative(point);
        }

        public override RectangleF GetClientBoundsInPlatformCoordinates()
        {
            return new RectangleF(0, 0, this.mapView.Width, this.mapView.Height);
        }

        public PointF WorldToLocalPlatformNative(Garvelix.Mapping.EarthPosition position)
        {
            using (var point = this.nativeProjection.ToScreenLocation(new Android.Gms.Maps.Model.LatLng(position.LatitudeInDegrees, position.LongitudeInDegrees)))
            {
                // A null screen location is reported as PortableProjection.InvalidPoint.
                if (point == null)
                    return PortableProjection.InvalidPoint;

                return new PointF(point.X, point.Y);
            }
        }

        public Garvelix.Mapping.EarthPosition LocalToWorldPlatformNative(PointF point)
        {
            // Pixel coordinates are truncated to integers before the native call, so fractions of
            // a pixel are lost.
            using (var position = this.nativeProjection.FromScreenLocation(new Android.Graphics.Point((int)point.X, (int)point.Y)))
            {
                return new Garvelix.Mapping.EarthPosition(position.Longitude, position.Latitude);
            }
        }
    }
}
