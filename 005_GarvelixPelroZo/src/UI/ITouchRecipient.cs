using System.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// An object that takes the touch gestures that a touch host hands it, after the host has
	/// picked it through DetermineGestureRecipient.
	/// </summary>
	internal interface ITouchRecipient
	{
		void TouchPanStarted(PointF startPoint);

		void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches);

		void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches);

		void TouchPinchStarted(PointF startPoint);

		void TouchPinchMoved(PointF untransformedCurrentPoint, PointF transformedCurrentPoint, float currentScale);

		void TouchPinchStopped(float finalScale);

		void TouchTap(PointF point);

		void TouchDoubleTap(PointF point);

		void TouchLongPress(PointF point);

		void TouchDoubleLongPress(PointF p1, PointF p2);

		void TouchSwipe(SwipeDirection direction);
	}
}
