using System;
using System.Drawing;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Represents a Mercator map projection.
	/// </summary>
	public class MercatorProjection : PortableProjection
	{
		#region Constants

		public const double MAXIMUMLATITUDE = 84.000;
		public const double MINIMUMLATITUDE = -60.000;
		public const double INCHESINANAUTICALMILE = 72913.3858; // 1852 * 100 / 2.54 or 6076 * 12
		private const double DEGTORAD = 0.017453292519943295; // Math.PI / 180;
		private const double MERCATORNUMBER = 2040;

		#endregion

		#region Fields

		EarthPosition cachedCentrePoint = EarthPosition.Unknown;
		float dpi;
		double pixelsPerMile = 18.000f;
		PointF pixelOffset;
		double setScale = double.NaN;
		RectangleF clientBounds;
		double roughPixelsPerNauticalMile;
		float rotation;
		private float cosRotation = 1;
		private float sinRotation;
		private float cosInvRotation = 1;
		private float sinInvRotation;

		SphereRegion screenClippingRegion;
		double longitudeCorrection = double.NaN;
		double datelineSpanningExample = double.NaN;
		double maximumPixelOffsetY = double.NaN;
		double minimumPixelOffsetY = double.NaN;

		private static MercatorProjection referenceProjection;
		#endregion

		#region Events
		/// <summary>
		/// Fired when the visible area of the projected world (specifically, the centre point, the client bounds, the rotation). 
		/// </summary>
		public event EventHandler VisibleAreaChanged;
		/// <summary>
		/// Fired when the scale of the projection changes.
		/// </summary>
		public event EventHandler ScaleChanged;
		/// <summary>
		/// Fired when the rotation of the projection changes.
		/// </summary>
		public event EventHandler RotationChanged;
		#endregion

		#region Public Methods

		/// <summary>
		/// Makes a new MercatorProjection, which should never be used unmodified, because its properties (Client Bounds, Scale, Rotation and CentrePoint) will be wrong.
		/// </summary>
		/// <param name="dpi">The desired screen resolution. Usually you will pass <code>Screen.PrimaryScreen.LogicalDpiX</code>.</param>
		public MercatorProjection(float dpi)
		{
			this.dpi = dpi;
			// The centre is set before Scale because the Scale setter reads CentrePoint to choose
			// the latitude for conversion.
			this.CentrePoint = EarthPosition.SkyDemon;
			this.Scale = 500000; // a sensible default, even if other values aren't (yet)
		}

		protected virtual void OnScaleChanged(EventArgs e)
		{
			if (ScaleChanged != null)
			{
				ScaleChanged(this, EventArgs.Empty);
			}
		}

		public static bool AreProjectionsEqual(MercatorProjection p1, MercatorProjection p2)
		{
			// When both projections have an explicit scale, scales are compared directly.
			// Otherwise pixelsPerMile is compared, because a derived Scale can drift.
			if (!double.IsNaN(p1.setScale) && !double.IsNaN(p2.setScale))
			{
				return p1.clientBounds == p2.clientBounds && p1.pixelOffset == p2.pixelOffset && p1.setScale == p2.setScale && p1.rotation == p2.rotation;
			}
			else
			{
				return p1.clientBounds == p2.clientBounds && p1.pixelOffset == p2.pixelOffset && p1.pixelsPerMile == p2.pixelsPerMile && p1.rotation == p2.rotation;
			}
		}
		/// <summary>
		/// Calculates a MercatorProjection which will fully contain the given Region, including the surrounding border, and occupy a desired pixel size.
		/// </summary>
		/// <param name="region">The region which will be completely shown, with a little extra.</param>
		/// <param name="borderMiles">The amount of extra space to be added around the region, expressed in miles. This will not be precisely the amount added, but be as close as possible (best efforts), but definitely no less.</param>
		/// <param name="pixelSize">The desired resulting projection's pixel size (its <code>ClientBounds.Size</code>).</param>
		/// <param name="dpi">The desired screen resolution, typically <code>Screen.PrimaryScreen.LogicalDpiX</code>.</param>
		/// <returns>A new MercatorProjection.</returns>
		public static MercatorProjection CreateProjectionFor(SphereRegion region, double borderMiles, SizeF pixelSize, float dpi)
		{
			if (pixelSize.Width < 1 || pixelSize.Height < 1)
			{
				throw new ArgumentException("pixelSize " + pixelSize.ToString());
			}
			// One reference projection is shared statically and rebuilt only when dpi changes. It
			// is not guarded for concurrent callers.
			if (referenceProjection == null || referenceProjection.dpi != dpi)
			{
				referenceProjection = new MercatorProjection(dpi);
				referenceProjection.ClientBounds = new RectangleF(0, 0, 800, 600);
				referenceProjection.Scale = 100000.000000f; // long well known standard scale
				referenceProjection.CentrePoint = EarthPosition.SkyDemon;
			}
			// Projects the region's north and south edges, each pushed out by borderMiles along a
			// meridian, on a fixed reference projection. The resulting projected height sets how
			// much the new scale must shrink to fit pixelSize.Height.
			float y1 = referenceProjection.WorldToLocalCore(GreatCircle.CalculatePosition(new EarthPosition(region.LongitudeStart, region.FurthestNorth), 0, borderMiles)).Y;
			float y2 = referenceProjection.WorldToLocalCore(GreatCircle.CalculatePosition(new EarthPosition(region.LongitudeStart, region.FurthestSouth), 180, borderMiles)).Y;
			float heightNM = y2 - y1;
			double centreLatitude = referenceProjection.LocalToWorldCore(new PointF(0, y1 + heightNM / 2)).LatitudeInDegrees;
			EarthPosition newCentrePoint = new EarthPosition(region.Centre.LongitudeInDegrees, centreLatitude);

			// Gives the width in reference-scale units plus a border on both sides. newscale takes
			// the smaller of the width-fit and height-fit values, so the whole region fits in both
			// directions.
			double longitudeSpanRad = region.LongitudeSpan * DEGTORAD * MERCATORNUMBER;
			longitudeSpanRad += borderMiles * 2;
			double widthAssumingNoDistortion = pixelSize.Width / longitudeSpanRad;
			double distortionFactor = (double)heightNM / pixelSize.Height;
			double newWidthAssumingHeightIsRight = referenceProjection.pixelsPerMile / distortionFactor;
			double newscale = Math.Min(widthAssumingNoDistortion, newWidthAssumingHeightIsRight);
			MercatorProjection result = new MercatorProjection(dpi);
			result.ClientBounds = new RectangleF(0, 0, pixelSize.Width, pixelSize.Height);
			result.PixelsPerMile = newscale;
			result.CentrePoint = newCentrePoint;
			return result;
		}
		protected virtual void OnRotationChanged(EventArgs e)
		{
			if (RotationChanged != null)
			{
				RotationChanged(this, e);
			}
		}

		protected virtual void OnVisibleAreaChanged(EventArgs e)
		{
			if (VisibleAreaChanged != null)
			{
				VisibleAreaChanged(this, e);
			}
		}

		private void InternalVisibleAreaChanged()
		{
			this.CalculateEarthClippingRegion();
			this.CalculateRoughPixelsPerNauticalMile();
			this.OnVisibleAreaChanged(EventArgs.Empty);
		}

		private void InternalScaleChanged()
		{
			this.CalculateEarthClippingRegion();
			this.CalculateRoughPixelsPerNauticalMile();
			this.OnScaleChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Sets the state of this object to match one other MercatorProjection.
		/// </summary>
		/// <param name="projection">The MercatorProjection to copy from.</param>
		public void CopyFrom(MercatorProjection projection)
		{
			this.clientBounds = projection.clientBounds;
			this.cachedCentrePoint = projection.cachedCentrePoint;
			this.pixelOffset = projection.pixelOffset;
			this.pixelsPerMile = projection.pixelsPerMile;
			// All derived fields are copied as-is, not recomputed, so the copy matches exactly,
			// including any cached clipping region. Group state is copied too.
			this.setScale = projection.setScale;
			this.roughPixelsPerNauticalMile = projection.roughPixelsPerNauticalMile;
			this.rotation = projection.rotation;
			this.cosRotation = projection.cosRotation;
			this.sinRotation = projection.sinRotation;
			this.cosInvRotation = projection.cosInvRotation;
			this.sinInvRotation = projection.sinInvRotation;
			this.screenClippingRegion = projection.screenClippingRegion;

			this.longitudeCorrection = projection.longitudeCorrection;
			this.datelineSpanningExample = projection.datelineSpanningExample;

			this.maximumPixelOffsetY = projection.maximumPixelOffsetY;
			this.minimumPixelOffsetY = projection.minimumPixelOffsetY;

			this.OnVisibleAreaChanged(EventArgs.Empty);
			this.OnScaleChanged(EventArgs.Empty);
			this.OnRotationChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Makes a deep copy of the current MercatorProjection. 
		/// </summary>
		/// <returns></returns>
		public MercatorProjection Clone()
		{
			MercatorProjection result = new MercatorProjection(this.dpi);
			result.CopyFrom(this);
			return (result);
		}
		/// <summary>
		/// Converts a local projection coordinate (within the projected rectangle) to a world coordinate.
		/// </summary>
		/// <param name="point">The local projection coordinate.</param>
		/// <returns>The corresponding world coordinate.</returns>
		public EarthPosition LocalToWorld(PointF point) // -> Local.
		{
			double longitude = point.X;
			double latitude = point.Y;
			this.LocalToWorldShell(ref longitude, ref latitude);

			double longitude2 = longitude;
			double latitude2 = latitude;
			this.LocalToWorldCore(ref longitude2, ref latitude2, true);

			return (EarthPosition.FromRadians(longitude2, latitude2));
		}

		/// <summary>
		/// Converts a local projection coordinate (within the projected rectangle) to an unwrapped world coordinate.
		/// </summary>
		/// <param name="point">The local projection coordinate.</param>
		/// <returns>The corresponding world coordinate, which may be out of the earth range.</returns>
		public EarthPosition LocalToWorldWithoutWrapping(PointF point) // -> Local.
		{
			double longitude = point.X;
			double latitude = point.Y;
			this.LocalToWorldShell(ref longitude, ref latitude);

			double longitude2 = longitude;
			double latitude2 = latitude;
			this.LocalToWorldCore(ref longitude2, ref latitude2, false);

			return (EarthPosition.FromRadians(longitude2, latitude2));
		}

		/// <summary>
		/// Converts a projection coordinate (which still includes client bounds, rotation and pixel offset) to a world coordinate.
		/// </summary>
		/// <param name="point">The local projection coordinate.</param>
		/// <returns>The corresponding world coordinate.</returns>
		public EarthPosition LocalToWorldCore(PointF point) // -> Local.
		{
			double longitude = point.X;
			double latitude = point.Y;
            this.LocalToWorldCore(ref longitude, ref latitude, true);
			return (EarthPosition.FromRadians(longitude, latitude));
		}

		/// <summary>
		/// Converts a projection coordinate (which still includes client bounds, rotation and pixel offset) to an Unwrapped world coordinate.
		/// </summary>
		/// <param name="point">The local projection coordinate.</param>
		/// <returns>The corresponding unwrapped world coordinate, which may be out of the earth range.</returns>
		public EarthPosition LocalToWorldCoreWithoutWrapping(PointF point) // -> Local.
		{
			double longitude = point.X;
			double latitude = point.Y;
			this.LocalToWorldCore(ref longitude, ref latitude, false);
			return (EarthPosition.FromRadians(longitude, latitude));
		}

		/// <summary>
		/// Torture input to turn a Local coordinate into a Core-compatible one. Core coordinates are still in miles (still in scale), but account for client bounds, rotation and pixel offset.
		/// </summary>
		/// <param name="longitude">A local X coordinate.</param>
		/// <param name="latitude">A local Y coordinate.</param>
		protected void LocalToWorldShell(ref double longitude, ref double latitude) // -> Local.
		{
			// Reverses WorldToLocalShell: the pixel offset is removed first, then the client
			// bounds. The result is the core space, with the view centre at 0,0 before the offset.
			longitude = longitude - pixelOffset.X; // Remove pixel offset;
			latitude = latitude - pixelOffset.Y; // Remove pixel offset;

			longitude = longitude - (this.ClientBounds.Width / 2.0); // Remove client bounds;
			longitude -= this.ClientBounds.X; // Remove client bounds;

			latitude = latitude - (this.ClientBounds.Height / 2.0); // Remove client bounds;
			latitude -= this.ClientBounds.Y; // Remove client bounds;
		}

		/// <summary>
		/// Converts a local point to a core point. See LocalToWorldCore and LocalToWorld.
		/// </summary>
		/// <param name="point">The original local point.</param>
		/// <returns>The core point.</returns>
		public PointF LocalToCore(PointF point) // -> Local.
		{
			double longitude = point.X;
			double latitude = point.Y;
			this.LocalToWorldShell(ref longitude, ref latitude);
			return (new PointF((float)longitude, (float)latitude));
		}

		/// <summary>
		/// Projects a world coordinate into the local projection space.
		/// </summary>
		/// <param name="l">The world coordinate to project.</param>
		/// <returns>The equivalent local projection point.</returns>
		public PointF WorldToLocal(EarthPosition l) // <- Local.
		{
			double longitude = l.LongitudeInRadians;
			double latitude = l.LatitudeInRadians;

			this.WorldToLocalCore(ref longitude, ref latitude, true);

			double longitude2 = longitude;
			double latitude2 = latitude;
			this.WorldToLocalShell(ref longitude2, ref latitude2);

			return (new PointF((float) longitude2, (float) latitude2));
		}

		/// <summary>
		/// Projects a world coordinate into the projection coordinate space ("core").
		/// </summary>
		/// <param name="l">The world coordinate to project.</param>
		/// <returns>The equivalent projection coordinate.</returns>
		/// <remarks>The coordinate here differs from the LocalToWorldCore space because the Core coordinate includes ClientBounds, Rotation and PixelOffset. This allows for quick calculations later.</remarks>
		public PointF WorldToLocalCore(EarthPosition l) // <- Local.
		{
			double longitude = l.LongitudeInRadians;
			double latitude = l.LatitudeInRadians;
			this.WorldToLocalCore(ref longitude, ref latitude, true);
			return (new PointF((float) longitude, (float) latitude));
		}

		/// <summary>
		/// Enter a coherent group of projectable coordinates for performance reasons. Coordinates between these calls must be co-located (same scale and orientation) but still must have the correct overall scale and orientation.
		/// </summary>
		/// <param name="exampleCoordinate">Any coordinate from the coherent group. Should be near the geometric centre of the shape/area.</param>
		/// <param name="spansDateline">True if any part of the group has an absolute longitude greater than 180 degrees.</param>
		/// <remarks>Always leave a coherent group with LeaveCoordinateGroup. As a general rule this saves substantial calculations, think of it as a coordinate group for protecting wrapping groups of polygon points.</remarks>
		public override void EnterCoordinateGroup(EarthPosition exampleCoordinate, bool spansDateline)
		{
			// Groups cannot nest, and a group must be left before another is entered. A date-line
			// group leaves longitudeCorrection as NaN, so this check only catches an open plain
			// group.
			if (!double.IsNaN(this.longitudeCorrection))
			{
				throw new InvalidOperationException();
			}
			if (spansDateline)
			{
				this.datelineSpanningExample = exampleCoordinate.LongitudeInRadians;
			}
			else
			{
				// A single correction is chosen from the example and then applied to every
				// coordinate in the group. This is why the example should be near the shape's
				// centre: points more than pi away from it would not be wrapped individually.
				if (exampleCoordinate.LongitudeInRadians > this.CentrePoint.LongitudeInRadians + Math.PI)
				{
					this.longitudeCorrection = -(Math.PI * 2);
				}
				else if (exampleCoordinate.LongitudeInRadians < this.CentrePoint.LongitudeInRadians - Math.PI)
				{
					this.longitudeCorrection = (Math.PI * 2);
				}
				else
				{
					this.longitudeCorrection = 0;
				}
			}
		}

		/// <summary>
		/// Leaves a coherent group. See EnterCoordinateGroup.
		/// </summary>
		public override void LeaveCoordinateGroup()
		{
			// NaN in both fields is what marks "no group" in WorldToLocalCore.
			this.longitudeCorrection = double.NaN;
			this.datelineSpanningExample = double.NaN;
		}

		/// <summary>
		/// Performs core projection math.
		/// </summary>
		/// <param name="longitude">World longitude in and corresponding projection longitude out.</param>
		/// <param name="latitude">World latitude in and corresponding projection latitude out.</param>
		/// <param name="truncate">True to truncate (sanitise) the input to the projection's maximum latitude.</param>
		protected void WorldToLocalCore(ref double longitude, ref double latitude, bool truncate)
		{
			if (truncate)
			{
				// Clamps latitude just inside +/-pi/2, because tan(pi/4 + lat/2) is infinite at a
				// pole and its log would give an infinite Y.
				latitude = Math.Min(Math.Max(latitude, -1.5705), 1.5705);
			}

			// Calculate X, Y
			if (double.IsNaN(this.datelineSpanningExample))
			{
				if (double.IsNaN(this.longitudeCorrection))
				{
					if (longitude > this.CentrePoint.LongitudeInRadians + Math.PI)
					{
						longitude = longitude - (Math.PI * 2);
					}
					else if (longitude < this.CentrePoint.LongitudeInRadians - Math.PI)
					{
						longitude = longitude + (Math.PI * 2);
					}
				}
				else
				{
					longitude = longitude + this.longitudeCorrection;
				}
			}
			else
			{
				// Puts every point on the same side of the date line as the example. For example,
				// with the example at +3.1 rad, a point at -3.1 becomes +3.18, so the polygon
				// stays contiguous.
				if (this.datelineSpanningExample > 0 && longitude < 0)
				{
					longitude = longitude + (Math.PI * 2);
				}
				if (this.datelineSpanningExample < 0 && longitude > 0)
				{
					longitude = longitude - (Math.PI * 2);
				}
				// After joining the example's side, the whole group is moved as well if the
				// example lies more than pi from the centre. This keeps the shape near the view.
				if (this.datelineSpanningExample > this.CentrePoint.LongitudeInRadians + Math.PI)
				{
					longitude = longitude - (Math.PI * 2);
				}
				else if (this.datelineSpanningExample < this.CentrePoint.LongitudeInRadians - Math.PI)
				{
					longitude = longitude + (Math.PI * 2);
				}
			}
			// Forward Mercator: y = ln(tan(pi/4 + lat/2)). This is 0 at the equator and grows
			// without bound toward the poles, which is why latitude is clamped first when
			// truncating.
			latitude = Math.Log(Math.Tan(Math.PI / 4 + latitude * 0.5));
			// Radians times MERCATORNUMBER times pixelsPerMile gives pixels. For example, 0.1 rad
			// * 2040 * 18 = 3672 pixels.
			longitude = longitude * MERCATORNUMBER * this.pixelsPerMile;
			// Y is negated so that north goes up the screen, since screen Y grows downward.
			latitude = latitude * -(MERCATORNUMBER) * this.pixelsPerMile;
			if (this.rotation != 0)
			{
				// Rotates by the negative angle. LocalToWorldCore rotates by the positive angle,
				// so the two calls undo each other.
				double newX = cosInvRotation * longitude - sinInvRotation * latitude;
				double newY = sinInvRotation * longitude + cosInvRotation * latitude;
				longitude = newX;
				latitude = newY;
			}
		}

		/// <summary>
		/// Un-projects a projected coordinate (referred to as Core). See WorldToLocal and WorldToLocalCore.
		/// </summary>
		/// <param name="longitude">Core longitude in and world longitude out.</param>
		/// <param name="latitude">Core latitude in and world latitude out.</param>
		/// <param name="wrap">True to wrap the world coordinate to within normal longitude bounds.</param>
		protected void LocalToWorldCore(ref double longitude, ref double latitude, bool wrap)
		{
			// Undo the rotation of the projection.
			if (this.rotation != 0)
			{
				// Undoes the inverse rotation that WorldToLocalCore applied. The rotation must be
				// removed before scaling back, because scaling and the Mercator inverse assume
				// axis-aligned coordinates.
				double newX = this.cosRotation * longitude - this.sinRotation * latitude;
				double newY = this.sinRotation * longitude + this.cosRotation * latitude;
				longitude = newX;
				latitude = newY;
			}
			longitude = longitude / this.pixelsPerMile / MERCATORNUMBER;
			latitude = latitude / this.pixelsPerMile / -(MERCATORNUMBER);
			// These steps are the inverse Mercator: lat = 2*(atan(exp(y)) - pi/4). The result is
			// clamped to +/-pi/2 to guard against float drift.
			latitude = Math.Atan(Math.Exp(latitude));
			latitude = latitude - Math.PI / 4;
			latitude = latitude / 0.5;
			latitude = Math.Min(latitude, Math.PI / 2);
			latitude = Math.Max(latitude, -Math.PI / 2);
			if (wrap)
			{
				longitude = EarthPosition.WrapLongitudeRadians(longitude);
			}
		}

		/// <summary>
		/// Add View Offset, Client Bound offset etc.
		/// </summary>
		protected void WorldToLocalShell(ref double longitude, ref double latitude)
		{
			// Core origin maps to the centre of the client bounds, then pan is applied. This must
			// stay the exact mirror of LocalToWorldShell.
			latitude = latitude + (ClientBounds.Height / 2 + ClientBounds.Y);
			longitude = longitude + (ClientBounds.Width / 2 + ClientBounds.X);
			latitude = latitude + pixelOffset.Y;
			longitude = longitude + pixelOffset.X;
		}

		/// <summary>
		/// Projects a world coordinate into the local platform-independent projection space. This is usually not what you want - it's probably better to use the coordinate group system (EnterCoordinateGroup, LeaveCoordinateGroup).
		/// </summary>
		/// <param name="position">The world coordinate to project.</param>
		/// <returns>The equivalent local projection point.</returns>
		public override PointF WorldToLocalPlatform(EarthPosition position)
		{
			return this.WorldToLocal(position);
		}

		/// <summary>
		/// Un-projects a local platform-independent projection point into a world coordinate.
		/// </summary>
		/// <param name="point">The local platform point to un-project.</param>
		/// <returns>The equivalent world coordinate.</returns>
		public override EarthPosition LocalToWorldPlatform(PointF point)
		{
			return this.LocalToWorld(point);
		}

		/// <summary>
		/// Calculates a Region which shows everything as it is on the screen.
		/// </summary>
		/// <param name="bounds">The projection bounds (client bounds).</param>
		/// <returns>A new Region with the same scale as the projection bounds.</returns>
		public SphereRegion CalculateSphereRegion(RectangleF bounds)
		{
			// The four corners are unprojected and their extreme latitudes taken, so a rotated
			// view still covers the whole screen north to south.
			EarthPosition earthClipFurthestSouth = this.LocalToWorld(new PointF(bounds.Left, bounds.Top));
			EarthPosition earthClipFurthestEast = this.LocalToWorld(new PointF(bounds.Right, bounds.Top));
			EarthPosition earthClipFurthestNorth = this.LocalToWorld(new PointF(bounds.Right, bounds.Bottom));
			EarthPosition earthClipFurthestWest = this.LocalToWorld(new PointF(bounds.Left, bounds.Bottom));
			double north = Math.Max(Math.Max(Math.Max(earthClipFurthestSouth.LatitudeInDegrees, earthClipFurthestEast.LatitudeInDegrees), earthClipFurthestNorth.LatitudeInDegrees), earthClipFurthestWest.LatitudeInDegrees);
			double south = Math.Min(Math.Min(Math.Min(earthClipFurthestSouth.LatitudeInDegrees, earthClipFurthestEast.LatitudeInDegrees), earthClipFurthestNorth.LatitudeInDegrees), earthClipFurthestWest.LatitudeInDegrees);

			float halfNotRotatedClientWidth;
			if (this.Rotation == 0)
			{ // this avoids a tiny hairline error in performing the maths below which makes us realise the screen is
				// wider than it really is (until you rotate the map a little by hand). 20/01/2011
				halfNotRotatedClientWidth = this.ClientBounds.Width / 2;
			}
			else
			{
				// When rotated, half the client diagonal is used as the east-west half-width, so
				// the longitude span covers any rotation.
				halfNotRotatedClientWidth = (float)Garvelix.PelroZo.Drawing.PolygonUtilities.CalculateDistance(new PointF(this.ClientBounds.X, this.ClientBounds.Y), new PointF(this.ClientBounds.X + this.ClientBounds.Width / 2, this.ClientBounds.Y + this.ClientBounds.Height / 2));
			}

			// Pixels are converted to degrees using the same scale as WorldToLocalCore; 57.29578
			// is degrees per radian. The span is capped at 360 so a zoomed-out view never claims
			// more than the whole globe.
			double westDistance = halfNotRotatedClientWidth / this.pixelsPerMile / MERCATORNUMBER * 57.2957800f;
			SphereRegion screenSphereRegion = SphereRegion.FromSpan(BearingUtilities.Normalize180(this.CentrePoint.LongitudeInDegrees - westDistance), Math.Min(westDistance * 2, 360), south, north);

			return (screenSphereRegion);
		}

		private void CalculateEarthClippingRegion()
		{
			// Earth Clipping Region is the area of the earth which actually exists on the screen - we clip our rendering to this area. We have to extend the bounds past 
			//  the edges of the screen because asymptotes will cause us half an inch or so wrong at the edges. We should calculate these properly using trig but who
			//  has time and needs to bother? It's good enough with the extension of a quarter of an inch.
			float nudge = this.dpi * 0.25f;
			RectangleF clientBounds = this.ClientBounds;
			clientBounds.X -= nudge;
			clientBounds.Y -= nudge;
			clientBounds.Width += nudge * 2;
			clientBounds.Height += nudge * 2;

			this.screenClippingRegion = this.CalculateSphereRegion(clientBounds);
		}

		private void CalculateRoughPixelsPerNauticalMile()
		{
			// Stored for speed.
			double roughPixelsPerNauticalMile = (1.0 / 60.0) / Math.Cos(this.CentrePoint.LatitudeInRadians); // Degrees per mile
			roughPixelsPerNauticalMile *= 0.01745329238474369; // radians per mile
			this.roughPixelsPerNauticalMile = roughPixelsPerNauticalMile * MERCATORNUMBER * this.PixelsPerMile;
		}

		/// <summary>
		/// Scale (pixels per mile). Note in a Mercator Projection a line drawn east is longitudinally accurate, but latitudinally not so. It is more accurate on the equator and less accurate at the poles.
		/// </summary>
		public override double RoughPixelsPerNauticalMile
		{
			get { return (this.roughPixelsPerNauticalMile); }
		}

		/// <summary>
		/// Screen bounds to project on to.
		/// </summary>
		public override RectangleF ClientBounds
		{
			get
			{
				return (this.clientBounds);
			}
			set
			{
				if (value.Width < 1 || value.Height < 1)
				{
					throw new InvalidOperationException();
				}
				// Equal bounds skip the event, so resizing to the same size triggers no
				// recalculation.
				if (value != this.ClientBounds)
				{
					clientBounds = value;
					cachedCentrePoint = EarthPosition.Unknown;
					InternalVisibleAreaChanged();
				}
			}
		}
		public override float Rotation
		{
			get { return this.rotation; }
			set
			{
				// Normalised to one decimal place and to the range (-360, 360). A negative input
				// keeps its sign, because % keeps the dividend's sign.
				value = (float)Math.Round(value % 360, 1);

				if (value != rotation)
				{
					// The centre is read before the rotation changes, because CentrePoint is
					// derived from pixelOffset under the old rotation. The same geographic centre
					// is then restored under the new rotation.
					EarthPosition center = this.CentrePoint;
					rotation = value;
					cosRotation = (float)Math.Cos(rotation * DEGTORAD);
					cosInvRotation = (float)Math.Cos(rotation * -DEGTORAD);
					sinRotation = (float)Math.Sin(rotation * DEGTORAD);
					sinInvRotation = (float)Math.Sin(rotation * -DEGTORAD);
					this.SetCentrePointCore(center);
					this.CalculateEarthClippingRegion();
					this.OnRotationChanged(EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Pixel offset for panning. You should use CentrePoint, but that get's recalculated from here.
		/// </summary>
		public PointF PixelOffset
		{
			set
			{
				value = GetValidPixelOffset(value);
				this.pixelOffset = value;
				// A manual pan means Scale is recomputed from pixelsPerMile at the new latitude
				// instead of returning the last value set.
				setScale = double.NaN; // clear setScale because we are no longer necessarily zoomed to that scale
				cachedCentrePoint = EarthPosition.Unknown;
				this.InternalVisibleAreaChanged();
			}
			get { return pixelOffset; }
		}

		/// <summary>
		/// Limits vertical pan to the projected Y of two fixed latitudes. The limits are computed
		/// lazily and depend on pixelsPerMile, so every scale change resets them to NaN.
		/// </summary>
		private PointF GetValidPixelOffset(PointF value)
		{
			if (double.IsNaN(this.minimumPixelOffsetY))
			{
				minimumPixelOffsetY = -1.047197551196597620;
				minimumPixelOffsetY = Math.Log(Math.Tan(Math.PI / 4 + minimumPixelOffsetY * 0.5));
				minimumPixelOffsetY = minimumPixelOffsetY * MERCATORNUMBER * this.pixelsPerMile;
			}
			if (double.IsNaN(this.maximumPixelOffsetY))
			{
				maximumPixelOffsetY = 1.466076571675236880;
				maximumPixelOffsetY = Math.Log(Math.Tan(Math.PI / 4 + maximumPixelOffsetY * 0.5));
				maximumPixelOffsetY = maximumPixelOffsetY * MERCATORNUMBER * this.pixelsPerMile;
			}

			float newX = value.X;
			float newY = value.Y;

			// normalise to non-rotated
			if (this.rotation != 0)
			{
				// The clamp applies along the unrotated north axis. The offset is rotated into
				// that frame, clamped in Y, then rotated back, so panning along a rotated screen
				// still respects the latitude limits.
				newX = this.cosRotation * value.X - this.sinRotation * value.Y;
				newY = this.sinRotation * value.X + this.cosRotation * value.Y;
			}

			newY = (float)Math.Min(newY, this.maximumPixelOffsetY);
			newY = (float)Math.Max(newY, this.minimumPixelOffsetY);

			// unrotate back to normalised space
			if (this.rotation != 0)
			{
				value.X = this.cosInvRotation * newX - this.sinInvRotation * newY;
				value.Y = this.sinInvRotation * newX + this.cosInvRotation * newY;
			}
			else
			{
				value.X = newX;
				value.Y = newY;
			}

			return (value);
		}

		/// <summary>
		/// Translates a rectangle from Local (the client bounds) to World (Core offset by PixelOffset).
		/// </summary>
		/// <param name="bounds">As local.</param>
		/// <returns>As World (Core).</returns>
		public RectangleF TranslateRectangleFromLocalToWorld(RectangleF bounds)
		{
			bounds.X += -this.PixelOffset.X - (bounds.Width / 2);
			bounds.Y += -this.PixelOffset.Y - (bounds.Height / 2);
			return (bounds);
		}

		public override RectangleF GetClientBoundsInPlatformCoordinates()
		{
			return (this.ClientBounds);
		}

		public RectangleF GetClientBoundsInWorldCoordinates()
		{
			return (this.TranslateRectangleFromLocalToWorld(this.ClientBounds));
		}

		/// <summary>
		/// The Earth position at the centre of the current view.
		/// </summary>
		public EarthPosition CentrePoint
		{
			get
			{
				// The centre is cached after an unprojection and invalidated whenever the offset,
				// bounds or rotation change.
				if (!EarthPosition.IsValid(cachedCentrePoint))
				{
					cachedCentrePoint = LocalToWorld(new PointF(ClientBounds.X + ClientBounds.Width / 2, ClientBounds.Y + ClientBounds.Height / 2));
				}
				if (EarthPosition.IsValid(cachedCentrePoint))
				{
					return cachedCentrePoint;
				}
				else
				{
					return new EarthPosition(0, 0);
				}
			}
			set
			{
				// An invalid position is ignored silently, leaving the view and setScale as they
				// were.
				if (!EarthPosition.IsValid(value))
				{
					return;
				}
				else
				{
					SetCentrePointCore(value);
				}
				setScale = double.NaN; // clear setScale because we are no longer necessarily zoomed to that scale
				InternalVisibleAreaChanged();
			}
		}

		private void SetCentrePointCore(EarthPosition value)
		{
			// The offset is zeroed before projecting, so coreNewCentre is measured from the
			// unpanned origin. The new offset is then whatever pan brings that point to the client
			// centre.
			pixelOffset = new PointF(0, 0);
			cachedCentrePoint = EarthPosition.Unknown;
			PointF coreNewCentre = WorldToLocal(value);
			// The centre is rounded to whole pixels so the offset is integral, keeping map drawing
			// pixel-aligned. As a result, CentrePoint read back may differ slightly from the value
			// set.
			pixelOffset = new PointF(
				(float)(this.ClientBounds.Width / 2 + this.ClientBounds.X - (int)Math.Round(coreNewCentre.X)),
				(float)(this.ClientBounds.Height / 2 + this.ClientBounds.Y - (int)Math.Round(coreNewCentre.Y)));
			// The offset is clamped in Y, so a requested centre beyond the allowed latitude band
			// ends up at the band's edge.
			pixelOffset = GetValidPixelOffset(pixelOffset);
			cachedCentrePoint = EarthPosition.Unknown;
		}

		/// <summary>
		/// Scale, expressed as the denominator n of a 1:n ratio at the centre of the view.
		/// </summary>
		public override double Scale
		{
			get
			{
				if (!double.IsNaN(this.setScale))
				{
					return this.setScale;
				}
				else
				{
					// The inverse of the setter's conversion, based on the rough per-latitude
					// pixel density. It is only used once setScale has been cleared by a pan,
					// centre change or PixelsPerMile change.
					return 1.0 / this.RoughPixelsPerNauticalMile * dpi * INCHESINANAUTICALMILE;
				}
			}
			set
			{
				// The centre is captured before pixelsPerMile changes, because reading it
				// afterwards would unproject the old offset at the new scale.
				EarthPosition centrePointBackup = this.CentrePoint;
				// Converts 1:n into pixels per mile at the centre latitude. Scale is Mercator-true
				// only at that latitude, so the same n gives fewer pixels per mile further from
				// the equator.
				double cm = (double)value / 72913.3858 / dpi;
				double inches = 1.000 / cm;
				// The constant is 1/60 (degrees per nautical mile) stored as a float. Dividing by
				// cos(latitude) accounts for Mercator stretching.
				double m = 0.0166666675359010700 / Math.Cos(centrePointBackup.LatitudeInRadians);
				m *= 0.01745329238474369;
				this.pixelsPerMile = inches / (m * MERCATORNUMBER);

				this.minimumPixelOffsetY = double.NaN;
				this.maximumPixelOffsetY = double.NaN;

				SetCentrePointCore(centrePointBackup);

				// setScale is stored after SetCentrePointCore so the getter returns exactly the
				// value given instead of a rounded recomputation.
				this.setScale = value;
				this.InternalScaleChanged();
			}
		}

		/// <summary>
		/// Pixels per mile. Note in a Mercator Projection a line drawn east is longitudinally accurate, but latitudinally not so. It is more accurate on the equator and less accurate at the poles. When view offsetting this value has a slim chance of changing. The exact reason for this is unknown at the time of writing.
		/// </summary>
		public double PixelsPerMile
		{
			set
			{
				if (double.IsNaN(value) || double.IsInfinity(value))
				{
					throw new ArgumentException();
				}
				if (value != this.pixelsPerMile)
				{
					EarthPosition centrePointBackup = this.CentrePoint;
					this.pixelsPerMile = value;
					setScale = double.NaN;
					this.minimumPixelOffsetY = double.NaN;
					this.maximumPixelOffsetY = double.NaN;
					this.SetCentrePointCore(centrePointBackup);
					InternalScaleChanged();
				}
			}
			get
			{
				return pixelsPerMile;
			}
		}

		public override SphereRegion ClippingRegion
		{
			get { return (this.screenClippingRegion); }
		}

		public override string ToString()
		{
			return ("CP " + this.CentrePoint.ToPlainString() + ", Scale " + this.Scale.ToString() + ", CB " + this.ClientBounds.ToString() + ", SC " + this.ClippingRegion.ToString());
		}

		#endregion
	}
}
