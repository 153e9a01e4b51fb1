using System.Drawing;

using Android.Content;
using Android.Graphics;
using Bitmap = Android.Graphics.Bitmap;
using Android.Views;
using Android.Widget;

using Garvelix.Mapping;

using PointF = System.Drawing.PointF;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Represents a projection layer that can contain a map.
	/// </summary>
	class MapProjectionLayer : ProjectionLayer
	{
		private MercatorProjection projection;
		private MapRenderResult resultContents;
		private Bitmap previewContents;

		/// <summary>
		/// Creates a map projection layer based on a given map projection. The projection projects the origin of the layer to
		/// its top-left corner, and uses pixels as unit of measurement.
		/// </summary>
		/// <param name="context">The Android context that will own this layer.</param>
		/// <param name="projection">The projection to use as a base projection for this layer.</param>
		public MapProjectionLayer(Context context, MercatorProjection projection)
			: base(context)
		{
			this.projection = projection;
		}

		protected override void Dispose(bool disposing)
		{
			// Only the preview bitmap is disposed here; the render result is not, because
			// SetResult returns it to the caller.
			if (disposing & previewContents != null)
			{
				previewContents.Dispose();
			}

			base.Dispose(disposing);
		}

		public override void GetProjectionParameters(MercatorProjection projection, out PointF topLeft, out PointF topRight, out PointF bottomLeft, out PointF bottomRight, out SizeF nativeSize)
		{
			// Ensure we correct for shifts in the layer host
			topLeft = projection.WorldToLocalPlatform(Projection.LocalToWorldWithoutWrapping(new PointF(Projection.ClientBounds.X, Projection.ClientBounds.Y)));
			topRight = projection.WorldToLocalPlatform(Projection.LocalToWorldWithoutWrapping(new PointF(Projection.ClientBounds.Right, Projection.ClientBounds.Y)));
			bottomLeft = projection.WorldToLocalPlatform(Projection.LocalToWorldWithoutWrapping(new PointF(Projection.ClientBounds.X, Projection.ClientBounds.Bottom)));
			bottomRight = projection.WorldToLocalPlatform(Projection.LocalToWorldWithoutWrapping(new PointF(Projection.ClientBounds.Right, Projection.ClientBounds.Bottom)));
			// The native size is the client bounds in this layer's own pixels, before any
			// projection.
			nativeSize = Projection.ClientBounds.Size;
		}

		/// <summary>
		/// Provides access to the map projection this projection layer is based on. The projection is backed by the platform layer.
		/// </summary>
		public MercatorProjection Projection
		{
			get { return projection; }
		}

		/// <summary>
		/// Answers true if this layer is drawn with contents.
		/// </summary>
		public bool HasContents
		{
			get { return resultContents != null || previewContents != null; }
		}

		/// <summary>
		/// Sets the preview image for the layer, replacing the previous preview image.
		/// </summary>
		/// <param name="image">The new preview image.</param>
		public void SetPreview(Bitmap image)
		{
			var oldImage = previewContents;
			// The new image is shown before the old one is disposed, so the view never shows a
			// disposed bitmap.
			SetImageBitmap(image);
			this.previewContents = image;
			if (oldImage != null)
			{
				oldImage.Dispose();
			}
		}

		/// <summary>
		/// Sets the result of the layer, replacing the previous result. Also destroys the preview image.
		/// </summary>
		/// <param name="result">The new result.</param>
		/// <returns>The previous result.</returns>
		public MapRenderResult SetResult(MapRenderResult result)
		{
			// Clearing the preview first disposes it, so a preview never remains once a result is
			// set.
			SetPreview(null);

			var oldResult = resultContents;
			resultContents = result;
			// A null result leaves the view showing nothing, because the preview was cleared
			// above.
			if (result != null)
			{
				SetImageBitmap(result.Layer.Handle);
			}

			// The caller now owns the previous result and is responsible for releasing it.
			return oldResult;
		}

		/// <summary>
		/// Provides access to the render results, that is, the bitmap currently drawn on this layer.
		/// </summary>
		public MapRenderResult Result
		{
			get { return resultContents; }
		}
	}
}
