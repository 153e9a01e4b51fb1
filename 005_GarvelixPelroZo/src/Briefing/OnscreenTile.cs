#if DEVICEPROFILESTOOLS
#else
#endif

using System;
using System.Drawing;

using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Briefing {

	internal abstract class OnscreenTileResult : IDisposable {

		public abstract MemoryBitmap Bitmap { get; }
		public abstract void Dispose();
	}

	internal class OnscreenTile<T> where T : OnscreenTileResult {

		private MapOverlay overlay;

		private Point location; // Northwest
		private Size size;

		private T result;
		private float opacity = 1.0f;

		public OnscreenTile(MapOverlay overlay, Point location, Size size) {
			this.overlay = overlay;
			this.location = location;
			this.size = size;
		}

		public void NotifyAdded() {
			overlay.Invalidate();
		}

		public void NotifyRemoved() {
		}

		public float Opacity {
			get {
				return opacity;
			}
			set {
				if(value != opacity) {
					opacity = value;
					overlay.Invalidate();
				}
			}
		}

		public Point Location {
			get {
				return location;
			}
		}

		public T Result {
			get {
				return result;
			}
		}

		public void Draw(DrawingContext context, PortableProjection projection) {
			if(Result != null && Result.Bitmap != null) {
				MapDrawingUtilities.OverlayImage(context, Result.Bitmap.Bitmap, new EarthPosition[] {
					new EarthPosition(Location.X, Location.Y + size.Height),
					new EarthPosition(Location.X + size.Width, Location.Y + size.Height),
					new EarthPosition(Location.X + size.Width, Location.Y),
					new EarthPosition(Location.X, Location.Y),
				},
				projection, Opacity);
			}

			if(Result == null || Result.Bitmap == null) {
				SphereRegion region = SphereRegion.FromSpan(Location.X, size.Width, Location.Y, Location.Y + size.Height);
				DrawNoDataTile(context, projection, region);
			}
		}

		/// <returns>The on-screen location of the four corners</returns>
		private static PointF[] DrawNoDataTile(DrawingContext context, PortableProjection projection, SphereRegion tileRegion) {
			projection.EnterCoordinateGroup(tileRegion.Centre, false);
			PointF northwest = projection.WorldToLocalPlatform(new EarthPosition(tileRegion.LongitudeStart, tileRegion.FurthestNorth));
			PointF northeast = projection.WorldToLocalPlatform(new EarthPosition(tileRegion.LongitudeStart + tileRegion.LongitudeSpan, tileRegion.FurthestNorth));
			PointF southeast = projection.WorldToLocalPlatform(new EarthPosition(tileRegion.LongitudeStart + tileRegion.LongitudeSpan, tileRegion.FurthestSouth));
			PointF southwest = projection.WorldToLocalPlatform(new EarthPosition(tileRegion.LongitudeStart, tileRegion.FurthestSouth));
#if !DEVICEPROFILESTOOLS
			projection.LeaveCoordinateGroup();
			PointF[] rv = new PointF[] {northwest, northeast, southeast, southwest};
			context.DrawPolygon(rv, new SkyDemonSolidBrush(ColorUtility.FromArgb(50, ColorUtility.Red)), null);
			return rv;
#else
			return null;
#endif

		}

		public void SetResult(T result, int order) {
			T previous = this.result;
			this.result = result;
			overlay.Invalidate();
			if(previous != null) {
				previous.Dispose();
			}

		}
	}
}
