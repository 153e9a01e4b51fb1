/*
 * Supplies empty virtual handlers for pan, pinch, rotate, tap, double-tap and long-press gestures,
 * so a subclass overrides only the ones it reacts to. It also names itself as the recipient of any
 * gesture routed to it, and among gesture types it asks for only object taps.
 */
using System.Drawing;
using Android.Content;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
    class GestureAwareView : TouchableView, ITouchRecipient
    {
        public GestureAwareView(Context context) : base(context)
        {
        }

        public virtual void TouchPanStarted(PointF startPoint)
        {
        }

        public virtual void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
        {
        }

        public virtual void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
        {
        }

        public virtual void TouchPinchStarted(PointF startPoint)
        {
        }

        public virtual void TouchPinchMoved(PointF currentPointUntransformed, PointF currentPointTransformed, float currentScale)
        {
        }

        public virtual void TouchPinchStopped(float finalScale)
        {
        }

        public virtual void TouchRotateStarted()
        {
        }

        public virtual void TouchRotateMoved(float currentRotation)
        {
        }

        public virtual void TouchRotateStopped(float finalRotation)
        {
        }

        public virtual void TouchTap(PointF point)
        {
        }

        public virtual void TouchDoubleTap(PointF point)
        {
        }

        public virtual void TouchLongPress(PointF point)
        {
        }

        public virtual void TouchDoubleLongPress(PointF p1, PointF p2)
        {
        }

        /// <summary>
        /// Returns true for TapObject and false for every other gesture type; subclasses override
        /// this to accept more.
        /// </summary>
        public virtual bool WouldLikeGesture(MapGestureType type, PointF location, object data)
        {
            if (type == MapGestureType.TapObject)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Ignores the gesture type, both locations and the data, and returns this view every time,
        /// so routed gestures arrive at the handlers above.
        /// </summary>
        public override ITouchRecipient DetermineGestureRecipient(MapGestureType gestureType, PointF untransformedLocation, PointF location, object data)
        {
            return this;
        }

        /// <summary>
        /// Does nothing and does not call the base implementation.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }
}
