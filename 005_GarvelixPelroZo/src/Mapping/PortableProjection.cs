using Garvelix.Mapping;
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	public abstract class PortableProjection
	{
		public static readonly PointF InvalidPoint = new PointF(float.NaN, float.NaN);
		/// <summary>
		/// Projects a world coordinate into the local platform-independent projection space. This is usually not what you want - it's probably better to use the coordinate group system (EnterCoordinateGroup, LeaveCoordinateGroup).
		/// </summary>
		/// <param name="position">The world coordinate to project.</param>
		/// <returns>The equivalent local projection point.</returns>
		public abstract PointF WorldToLocalPlatform(EarthPosition position);
		/// <summary>
		/// Un-projects a local platform-independent projection point into a world coordinate.
		/// </summary>
		/// <param name="point">The local platform point to un-project.</param>
		/// <returns>The equivalent world coordinate.</returns>
		public abstract EarthPosition LocalToWorldPlatform(PointF point);

		/// <summary>
		/// Scale of the projection.
		/// </summary>
		public abstract double Scale { get; set; }
		/// <summary>
		/// Defaults do nothing, so projections without date-line handling can ignore grouping.
		/// Callers should still pair Enter and Leave.
		/// </summary>
		public virtual void EnterCoordinateGroup(EarthPosition exampleCoordinate, bool spansDateline)
		{
		}
		public virtual void LeaveCoordinateGroup()
		{
		}
		public abstract RectangleF GetClientBoundsInPlatformCoordinates();
		public abstract SphereRegion ClippingRegion { get; }
		/// <summary>
		/// The "north star" angle in degrees (0 to 360).
		/// </summary>
		public abstract float Rotation { get; set; }
		/// <summary>
		/// The number of pixels for a nautical mile at the current position. Do not use this - KIV.
		/// </summary>
		public abstract double RoughPixelsPerNauticalMile { get; }
		public float Metre
		{
			// Divides pixels per nautical mile by 1852, the number of metres in a nautical mile.
			// The result is pixels per metre at the centre latitude.
			get { return (float)this.RoughPixelsPerNauticalMile / (1852); }
		}
		/// <summary>
		/// The length of a mile in pixels, which pens of map features are scaled by.
		/// </summary>
		public virtual float WholeMile
		{
			get { return (float)this.RoughPixelsPerNauticalMile; }
		}
		/// <summary>
		/// The length of an eighth of a mile in pixels.
		/// </summary>
		public float EighthMile
		{
			get { return this.WholeMile / 8; }
		}
		/// <summary>
		/// Visible part of the Earth's surface.
		/// </summary>
		public abstract RectangleF ClientBounds { get; set; }
		/// <summary>
		/// The geographical position in the middle of the client area.
		/// </summary>
		public EarthPosition CentrePoint
		{
			// Derived through the platform methods, so any subclass gets a centre without
			// overriding it. A subclass may hide this with its own cached version.
			get
			{
				RectangleF ClientBounds = this.GetClientBoundsInPlatformCoordinates();
				PointF clientLocalPoint = new PointF(ClientBounds.X + ClientBounds.Width / 2, ClientBounds.Y + ClientBounds.Height / 2);
				EarthPosition result = this.LocalToWorldPlatform(clientLocalPoint);
				return result;
			}
		}
	}
}
