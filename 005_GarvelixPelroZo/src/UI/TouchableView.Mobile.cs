using System.Drawing;
using Android.Content;
using Android.Views;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A view that draws through a DrawingContext and turns touches into tap, double tap, long
	/// press, pan and pinch through a TouchAssistant; the Android form of the desktop
	/// Primitives.TouchableView. Each gesture goes to the recipient returned by
	/// DetermineGestureRecipient, which by default is this view.
	/// </summary>
	internal class TouchableView : ViewGroup, ITouchRecipient, ITouchAssistantHost
	{
		private TouchAssistant touchAssistant;

		public TouchableView(Context context) : base(context)
		{
			// A ViewGroup skips OnDraw unless this is cleared.
			SetWillNotDraw(false);
			touchAssistant = new TouchAssistant(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				touchAssistant.Dispose();

			base.Dispose(disposing);
		}

		/// <summary>
		/// Override this to provide drawing on the canvas.
		/// </summary>
		protected virtual void Draw(DrawingContext context)
		{ }

		/// <summary>
		/// Wraps the Draw delegation.
		/// </summary>
		protected override void OnDraw(Android.Graphics.Canvas canvas)
		{
			base.OnDraw(canvas);

			using (DrawingContext context = new DrawingContext(canvas))
			{
				Draw(context);
			}
		}

		/// <summary>
		/// Children are laid out by subclasses that have any.
		/// </summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{ }

		public override bool OnTouchEvent(MotionEvent e)
		{
			return touchAssistant.OnTouchEvent(e);
		}

		/// <summary>
		/// The view's own rectangle, always at (0, 0).
		/// </summary>
		public Rectangle Bounds
		{
			get { return new Rectangle(0, 0, Width, Height); }
		}

		public void RequestRedraw()
		{
			Invalidate();
		}

		/// <summary>
		/// Transforms a location to take into account this particular control's coordinate system.
		/// </summary>
		public virtual void OnTransformTouchCoordinates(ref PointF location)
		{ }

		#region ITouchRecipient members

		/// <summary>
		/// By default this view takes every gesture. Overrides may return another recipient, given
		/// both the raw and the transformed location.
		/// </summary>
		public virtual ITouchRecipient DetermineGestureRecipient(MapGestureType type, PointF untransformedLocation, PointF location, object data)
		{
			return this;
		}

		public virtual void TouchPanStarted(PointF startPoint)
		{ }

		public virtual void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
		{ }

		public virtual void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
		{ }

		public virtual void TouchPinchStarted(PointF startPoint)
		{ }

		public virtual void TouchPinchMoved(PointF untransformedCurrentPoint, PointF transformedCurrentPoint, float currentScale)
		{ }

		public virtual void TouchPinchStopped(float finalScale)
		{ }

		public virtual void TouchTap(PointF point)
		{ }

		public virtual void TouchDoubleTap(PointF point)
		{ }

		public virtual void TouchLongPress(PointF point)
		{ }

		public virtual void TouchDoubleLongPress(PointF p1, PointF p2)
		{ }

		public virtual void TouchSwipe(SwipeDirection direction)
		{ }

		public virtual bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
			return true;
		}

		#endregion
	}
}
