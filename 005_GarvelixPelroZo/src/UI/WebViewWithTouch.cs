/*
 * Records the raw view coordinates of each touch before normal WebView handling and exposes the
 * most recent one as LastTouchPoint.
 */
using System.Drawing;
using Android.Content;
using Android.Views;

namespace Garvelix.PelroZo.UI
{
	class WebViewWithTouch : WebViewWithScrollPreservation
	{
		PointF lastTouchPoint;

		public WebViewWithTouch(Context context, HandleUrlClick onCommand) : base(context, onCommand)
		{
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			PointF pt = new PointF(e.GetX(), e.GetY());
			if (pt != lastTouchPoint)
			{
				lastTouchPoint = pt;
			}

			return base.OnTouchEvent(e);
		}
		
		public PointF LastTouchPoint
		{
			get
			{
				return lastTouchPoint;
			}
		}
	}
}
