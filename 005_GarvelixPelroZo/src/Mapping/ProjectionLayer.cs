using System.Drawing;

using Android.Content;
using Android.Graphics;
using Bitmap = Android.Graphics.Bitmap;
using Android.Widget;
using Android.Views;

using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

using PointF = System.Drawing.PointF;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Represents a client-drawn view that can be displayed on top of the map at the correct recorded geographic coordinates.
	/// </summary>
	abstract class ProjectionLayer : ImageView
	{
		/// <summary>
		/// Obtains the parameters of this (sub-)layer projected into a given projection.
		/// </summary>
		/// <param name="projection">The projection to use for converting between projection coordinates and platform coordinates.</param>
		/// <param name="topLeft">On exit, contains the position at which the top-left of this client is projected.</param>
		/// <param name="topRight">On exit, contains the position at which the top-right of this client is projected.</param>
		/// <param name="bottomLeft">On exit, contains the position at which the bottom-left of this client is projected.</param>
		/// <param name="bottomRight">On exit, contains the position at which the bottom-right of this client is projected.</param>
		/// <param name="nativeSize">On exit, contains the size at which the client was rendered, in platform coordinates.</param>
		public abstract void GetProjectionParameters(MercatorProjection projection, out PointF topLeft, out PointF topRight, out PointF bottomLeft, out PointF bottomRight, out SizeF nativeSize);

		/// <summary>
		/// Creates a new projection layer.
		/// </summary>
		/// <param name="context">The context that owns this layer.</param>
		protected ProjectionLayer(Context context)
			: base(context)
		{
			// The layer takes no clicks, so touches reach the map beneath it.
			Clickable = false;

			// Ensures that cropped Clients don't show black boundaries due to antialiasing
			SetLayerType(LayerType.Hardware, null);
		}

		/// <summary>
		/// Creates a new projection layer on the current activity.
		/// </summary>
		protected ProjectionLayer()
			: this(UserInterfaceHelpers.CurrentActivity)
		{
		}

		/// <summary>
		/// Overrides the image displayed so that it displays the given bitmap.
		/// </summary>
		/// <param name="bitmap">The bitmap to override the image with.</param>
		public void SetResult(Bitmap bitmap)
		{
			SetImageBitmap(bitmap);
		}
	}
}
