/*
 * Maps between screen points and earth positions by distance and bearing from one fixed origin on
 * each side. A screen distance divided by pixelsPerMile becomes a great-circle distance from
 * worldOrigin, and screen angles are offset by worldTrack. The clipping region is derived from the
 * four screen corners and cached until PixelsPerMile changes.
 */
using System;
using System.Drawing;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	class RadialProjection : PortableProjection
	{
		private EarthPosition worldOrigin;
		private double worldTrack;
		private double pixelsPerMile;
		private PointF screenOrigin;
		private RectangleF screenBounds;
		private SphereRegion clippingRegion;

		public RadialProjection(EarthPosition worldOrigin, double worldTrack, PointF screenOrigin, RectangleF screenBounds, double pixelsPerMile)
		{
			this.worldOrigin = worldOrigin;
			this.worldTrack = worldTrack;
			this.screenOrigin = screenOrigin;
			this.screenBounds = screenBounds;
			this.pixelsPerMile = pixelsPerMile;
		}
		
		public override System.Drawing.RectangleF ClientBounds
		{
			get
			{
				return screenBounds;
			}

			// The bounds are fixed at construction, so assignment throws.
			set
			{
				throw new NotSupportedException();
			}
		}

		public override double RoughPixelsPerNauticalMile
		{
			get
			{
                // Narrowed to float precision before being returned as a double.
                return (float)pixelsPerMile;
				
			}
		}

		public override float Rotation
		{
			get
			{
				return 0f;
			}
			// Rotation is always 0; any value assigned is ignored, because the track offset is
			// applied inside the mapping methods.
			set
			{
			}
		}

		

		public override SphereRegion ClippingRegion
		{
			get
			{
                // Built lazily on first use from the four screen corners, and rebuilt on the next
                // read after PixelsPerMile changes.
                if (clippingRegion.IsEmpty)
				{
					clippingRegion = new SphereRegion(new EarthPosition[]
						{
							LocalToWorldPlatform(new PointF(screenBounds.X, screenBounds.Y)),
							LocalToWorldPlatform(new PointF(screenBounds.Right, screenBounds.Y)),
							LocalToWorldPlatform(new PointF(screenBounds.Right, screenBounds.Bottom)),
							LocalToWorldPlatform(new PointF(screenBounds.X, screenBounds.Bottom))}
						); 
				}


				return clippingRegion;
			}
		}

		public PointF ScreenOrigin
		{
			get
			{
				return screenOrigin;
			}
		}

		public RectangleF ScreenBounds
		{
			get
			{
				return screenBounds;
			}
		}

        public override double Scale
        {
            get
            {
                // Rounded to a whole number. The setter solves the same relation for
                // pixelsPerMile, so reading Scale after setting it gives back about the value
                // assigned.
                return Math.Round(ScaledRendering.DotsPerInch / pixelsPerMile * 72913.3858);
            }
            set
            {
                if (Double.IsNaN(value) || Double.IsInfinity(value)) throw new ArgumentException();

                value /= 72913.38281250000;

                this.PixelsPerMile = ScaledRendering.DotsPerInch / value;
            }
        }

		public double PixelsPerMile
		{
			get
			{
				return pixelsPerMile;
			}
			set
			{
				this.pixelsPerMile = value;
				// Resetting to the default empty region makes the next ClippingRegion read rebuild
				// the corners at the new resolution.
				this.clippingRegion = default(SphereRegion);
			}
		}

		public override RectangleF GetClientBoundsInPlatformCoordinates()
		{
			return screenBounds;
		}

        public override EarthPosition LocalToWorldPlatform(System.Drawing.PointF point)
        {
			// For example, at 10 pixels per mile a point 50 pixels from screenOrigin maps to a
			// position 5 miles from worldOrigin, on the point's screen angle plus worldTrack.
			float distanceFromMyPois = PolygonUtilities.CalculateDistance(screenOrigin, point);
			float triggeringPoiBearing = PolygonUtilities.GetAngleBetween(screenOrigin, point);

			return GreatCircle.CalculatePosition(worldOrigin, triggeringPoiBearing + worldTrack, distanceFromMyPois / pixelsPerMile);
        }

        public override PointF WorldToLocalPlatform(EarthPosition position)
        {
			double distance = GreatCircle.CalculateDistance(worldOrigin, position);
			double bearing = GreatCircle.CalculateHeading(worldOrigin, position);
			// Reverses LocalToWorldPlatform: a position lying on bearing worldTrack maps to screen
			// angle zero.
			return PolygonUtilities.GetCirclePoint(screenOrigin, distance * pixelsPerMile, bearing - worldTrack);
        }
    }
}
