/*
 * Converts between screen pixels and earth positions for a radar-style display centred on a world
 * origin and turned so the track points up. Screen points become a distance and bearing from the
 * screen origin, which pixelsPerMile and worldTrack turn into a great-circle position. The reverse
 * path measures great-circle distance and heading and places the result on a circle around the
 * screen origin. The clipping region is built from the screen corners and cached in a field that
 * the PixelsPerMile setter clears.
 */
using System;
using System.Drawing;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	class RadarProjection : PortableProjection
	{
		EarthPosition worldOrigin;
		double worldTrack;
		double pixelsPerMile;
		PointF screenOrigin;
		RectangleF screenBounds;

		SphereRegion clippingRegion;

		public RadarProjection(EarthPosition worldOrigin, double worldTrack, PointF screenOrigin, RectangleF screenBounds, double pixelsPerMile)
		{
			this.worldOrigin = worldOrigin;
			this.worldTrack = worldTrack;
			this.screenOrigin = screenOrigin;
			this.screenBounds = screenBounds;
			this.pixelsPerMile = pixelsPerMile;
		}

		public override RectangleF ClientBounds
		{
			get
			{
				return screenBounds;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override double RoughPixelsPerNauticalMile
		{
			get
			{
				return (float)pixelsPerMile;
			}
		}

		public override float Rotation
		{
			get
			{
				// Rotation is always zero and assigned values are ignored, because the track
				// rotation is applied inside the two coordinate conversions instead.
				return 0.0f;
			}
			set
			{
			}
		}

		public override SphereRegion ClippingRegion
		{
			get
			{
				// Built lazily from the four screen corners and then cached; it is rebuilt after
				// PixelsPerMile changes.
				if (clippingRegion.IsEmpty)
				{
					clippingRegion = new SphereRegion(
						new EarthPosition[] {
							LocalToWorldPlatform(new PointF(screenBounds.X,screenBounds.Y)),
							LocalToWorldPlatform(new PointF(screenBounds.Right,screenBounds.Y)),
							LocalToWorldPlatform(new PointF(screenBounds.Right,screenBounds.Bottom)),
							LocalToWorldPlatform(new PointF(screenBounds.X,screenBounds.Bottom))
						}
					);
				}
				return clippingRegion;
			}
		}

		public SphereRegion? ExtraClippingRegion
		{
			get
			{
				return null;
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
				// With 96 dots per inch and 96 pixels per mile, this gives Math.Round(72913.3858),
				// which is 72913.
				return Math.Round(ScaledRendering.DotsPerInch / pixelsPerMile * 72913.3858);
			}
			set
			{
				// NaN and infinity are rejected before they can reach PixelsPerMile.
				if(double.IsNaN(value) || double.IsInfinity(value))
				{
					throw new ArgumentException();
				}
				value /= 72913.3828125;
				// Setting the PixelsPerMile property rather than the field also empties the cached
				// clipping region.
				PixelsPerMile = ScaledRendering.DotsPerInch / value;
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
				pixelsPerMile = value;
				// An Empty value makes the next ClippingRegion read rebuild the four corners at
				// the new scale.
				clippingRegion = SphereRegion.Empty;
			}
		}

		public override RectangleF GetClientBoundsInPlatformCoordinates()
		{
			return screenBounds;
		}

		public override EarthPosition LocalToWorldPlatform(PointF point)
		{
			float distance = PolygonUtilities.CalculateDistance(screenOrigin, point);
			float screenBearing = PolygonUtilities.GetAngleBetween(screenOrigin, point);
			// Screen angles are measured relative to the track, so adding worldTrack gives a true
			// bearing. Pixel distance divided by pixelsPerMile gives miles: for example, 48 px at
			// 96 px per mile is half a mile.
			return GreatCircle.CalculatePosition(worldOrigin, screenBearing + worldTrack, distance / pixelsPerMile);
		}

		public override PointF WorldToLocalPlatform(EarthPosition position)
		{
			double distance = GreatCircle.CalculateDistance(worldOrigin, position);
			double bearing = GreatCircle.CalculateHeading(worldOrigin, position);
			// Subtracting worldTrack mirrors the addition in LocalToWorldPlatform, so the display
			// stays rotated the same way in both directions.
			return PolygonUtilities.GetCirclePoint(screenOrigin, distance * pixelsPerMile, bearing - worldTrack);
		}
	}
}
