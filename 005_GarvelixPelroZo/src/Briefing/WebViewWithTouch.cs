/*
 * Keeps the coordinates of the latest touch so PlogViewer can anchor popups where the user tapped,
 * then passes every event to the base view.
 */
using Android.Content;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// WebView that records the last touch point.
	/// </summary>
	class WebViewWithTouch : WebViewWithScrollPreservation
	{
		private System.Drawing.PointF lastTouchPoint;

		public WebViewWithTouch(Context context, HandleUrlClick onCommand)
			: base(context, onCommand)
		{
		}

		public override bool OnTouchEvent(Android.Views.MotionEvent e)
		{
			// Coordinates come from the motion event, relative to this view.
			System.Drawing.PointF touchPoint = new System.Drawing.PointF(e.GetX(), e.GetY());
			if (touchPoint != this.lastTouchPoint)
			{
				this.lastTouchPoint = touchPoint;
			}

			return base.OnTouchEvent(e);
		}

		public System.Drawing.PointF LastTouchPoint
		{
			get
			{
				return this.lastTouchPoint;
			}
		}
	}
}
