/*
 * Adapts a Google map's native projection to the portable projection used by the rendering code.
 * The constructor samples the native projection at the view centre and at two further screen
 * points. From these it derives linear pixels-per-degree scales for longitude and latitude, a
 * clipping region from the visible bounds, and a pixels-per-mile figure with a matching scale.
 * WorldToLocalPlatform then uses these fixed linear factors and rotates by the camera bearing,
 * while LocalToWorldPlatform asks the native projection directly. All derived values are fixed
 * when the object is built, so each draw creates a new one.
 */
using System;
using System.Drawing;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Briefing
{
    class GoogleMapProjection : PortableProjection
    {
        Android.Gms.Maps.MapView mapView;
        Android.Gms.Maps.GoogleMap googleMap;
        Android.Gms.Maps.Projection nativeProjection;

        /// <summary>
        /// Built from the northeast and southwest corners of the visible bounds.
        /// </summary>
        EarthClippingRegion clippingRegion;
        double pixelsPerMile;
        double scale;

        PointF centrePoint;
        EarthPosition centrePosition;

        /// <summary>
        /// Pixels per degree of longitude and of latitude, measured around the centre.
        /// </summary>
        double scaleX;
        double scaleY;

        public GoogleMapProjection(Android.Gms.Maps.MapView mapView, Android.Gms.Maps.GoogleMap googleMap, Android.Gms.Maps.Projection nativeProjection)
        {
            this.mapView = mapView;
            this.googleMap = googleMap;
            this.nativeProjection = nativeProjection;

            // Integer division: a 1081-pixel width gives a centre X of 540.
            this.centrePoint = new PointF(mapView.Width / 2, mapView.Height / 2);
            this.centrePosition = LocalToWorldPlatformNative(new PointF(mapView.Width / 2, mapView.Height / 2));

            var northernCornerPoint = PolygonUtilities.GetCirclePoint(centrePoint, mapView.Width, 90f - googleMap.CameraPosition.Bearing);
            var targetNorthernCornerPoint = LocalToWorldPlatformNative(northernCornerPoint);
            var southernCornerPoint = PolygonUtilities.GetCirclePoint(centrePoint, mapView.Height, -googleMap.CameraPosition.Bearing);
            var targetSouthernCornerPoint = LocalToWorldPlatformNative(southernCornerPoint);
            // Pixel distance to the sampled point divided by its longitude change from the centre.
            // For example, 1000 pixels over 0.5 degrees gives 2000 pixels per degree.
            scaleX = PolygonUtilities.CalculateDistance(centrePoint, northernCornerPoint) / (targetNorthernCornerPoint.LongitudeInDegrees - centrePosition.LongitudeInDegrees);
            // The same calculation for latitude, using a point one view height away in a direction
            // turned by the negative bearing.
            scaleY = PolygonUtilities.CalculateDistance(centrePoint, southernCornerPoint) / (targetSouthernCornerPoint.LatitudeInDegrees - centrePosition.LatitudeInDegrees);

            var bounds = nativeProjection.VisibleRegion.LatLngBounds;
            clippingRegion = new EarthClippingRegion(new EarthPosition[]
            {
                new EarthPosition(bounds.Northeast.Longitude, bounds.Northeast.Latitude),
                new EarthPosition(bounds.Southwest.Longitude, bounds.Southwest.Latitude)
            });

            float oneHundredPixels = 500f;
            // The sample runs along the bottom edge, from the left corner to 500 pixels right of
            // it.
            var leftPosition = LocalToWorldPlatformNative(new PointF(0, mapView.Height));
            var rightPosition = LocalToWorldPlatformNative(new PointF(oneHundredPixels, mapView.Height));
            double distance = Garvelix.Mapping.GreatCircle.CalculateDistance(leftPosition, rightPosition);
            // Pixels per unit of GreatCircle.CalculateDistance. For example, a distance of 2.5
            // gives 200.
            pixelsPerMile = oneHundredPixels / distance;
            // With 160 dots per inch and 200 pixels per mile, this gives 0.8 × 72913.3858 ≈
            // 58330.7.
            scale = ScaledRendering.DotsPerInch / pixelsPerMile * 72913.3858;
        }

        public override double Scale
        {
            get { return scale; }
            // The scale comes only from the native projection, so it cannot be set.
            set { throw new NotSupportedException(); }
        }

        public override float WholeMile
        {
            get { return (float)pixelsPerMile; }
        }

        public override EarthClippingRegion ClippingRegion
        {
            get
            {
                return this.clippingRegion;
            }
        }

        public override PointF WorldToLocalPlatform(Garvelix.Mapping.EarthPosition position)
        {
            try
            {
                double longitude = position.LongitudeInDegrees - centrePosition.LongitudeInDegrees;
                double latitude = position.LatitudeInDegrees - centrePosition.LatitudeInDegrees;

                // Screen Y grows downward while latitude grows northward, which is why the
                // latitude term is subtracted.
                PointF screenPosition = new PointF((float)(centrePoint.X + longitude * scaleX), (float)(centrePoint.Y - latitude * scaleY));

                if (googleMap.CameraPosition.Bearing != 0f)
                {
                    float distance = PolygonUtilities.CalculateDistance(centrePoint, screenPosition);
                    float currentAngle = PolygonUtilities.GetAngleBetween(centrePoint, screenPosition);
                    // With a bearing, the linear point is turned about the centre by minus the
                    // bearing while keeping its distance from the centre.
                    PointF rotatedPosition = PolygonUtilities.GetCirclePoint(centrePoint, distance, currentAngle - googleMap.CameraPosition.Bearing);
                    return rotatedPosition;
                }
                else
                {
                    return screenPosition;
                }
            }
            catch
            {
                // Any exception during the conversion yields (0, 0), not
                // PortableProjection.InvalidPoint.
                return new PointF(0, 0);
            }
        }

        public override EarthPosition LocalToWorldPlatform(PointF point)
        {
            return LocalToWorldPlatformNative(point);
        }

        public override RectangleF GetClientBoundsInPlatformCoordinates()
        {
            return new RectangleF(0, 0, mapView.Width, mapView.Height);
        }

        public PointF WorldToLocalPlatformNative(EarthPosition position)
        {
            using (var screenPosition = nativeProjection.ToScreenLocation(new Android.Gms.Maps.Model.LatLng(position.LatitudeInDegrees, position.LongitudeInDegrees)))
            {
                if (screenPosition == null)
                {
                    // When the native call gives no screen point, this returns the shared invalid
                    // marker.
                    return PortableProjection.InvalidPoint;
                }
                return new PointF(screenPosition.X, screenPosition.Y);
            }
        }

        public EarthPosition LocalToWorldPlatformNative(PointF point)
        {
            // The point is truncated to whole pixels before the native lookup, and the native
            // LatLng is disposed once its values are copied.
            using (var latLng = nativeProjection.FromScreenLocation(new Android.Graphics.Point((int)point.X, (int)point.Y)))
            {
                return new EarthPosition(latLng.Longitude, latLng.Latitude);
            }
        }
    }
}
