using System.Drawing;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Detects horizontal swipe gestures on the virtual radar.
	/// </summary>
	internal class SwipeVROverlay : VirtualRadarOverlay
	{
		/// <summary>
		/// Whether a horizontal swipe is pending.
		/// </summary>
		private bool swipePending;
		
		/// <summary>
		/// Creates a new instance of <see cref="SwipeVROverlay"/>.
		/// </summary>
		public SwipeVROverlay()
		{
			// Nothing to see here
		}

		/// <summary>
		/// Consumes pan started.
		/// </summary>
		/// <remarks>
		/// Callers must ensure that the point transformer is initialized
		/// before calling.
		/// </remarks>
		/// <param name="startPoint">The point at which the pan started.</param>
		public override void TouchPanStarted(PointF startPoint)
		{
			base.TouchPanStarted(startPoint);
			// Each new pan arms one swipe; the flag is cleared once the swipe fires, so a single
			// pan raises it at most once.
			swipePending = true;
		}

		/// <summary>
		/// Consumes pan moved.
		/// </summary>
		/// <remarks>
		/// Callers must ensure that the point transformer is initialized
		/// before calling.
		/// </remarks>
		/// <param name="untransformedCurrentPoint">The current point in
		/// unscaled, NDRCS coordinates.</param>
		/// <param name="currentPoint">The current point.</param>
		/// <param name="delta">The delta distance moved by the touch since
		/// the last <see cref="TouchPanMoved"/> event, or since the last
		/// <see cref="TouchPanStarted"/> event if this is the first
		/// <see cref="TouchPanMoved"/> event after a
		/// <see cref="TouchPanStarted"/>.</param>
		/// <param name="numberOfTouches">The number of touches in this
		/// pan.</param>
		public override void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
		{
			base.TouchPanMoved(untransformedCurrentPoint, currentPoint, delta, numberOfTouches);
			// The threshold is negative, so only a fast leftward move of more than 25 mm on phones
			// or 50 mm otherwise in one step counts.
			float rightThreshold = ScaledRendering.IsPhone ? -ScaledRendering.MM(25) : -ScaledRendering.MM(50);
			if (delta.X < rightThreshold && swipePending)
			{
				swipePending = false;
				((NavigationVirtualRadar)VirtualRadar).NotifySwipe();
			}
		}

		/// <summary>
		/// Consumes pan stopped.
		/// </summary>
		/// <remarks>
		/// Callers must ensure that the point transformer is initialized
		/// before calling.
		/// </remarks>
		/// <param name="finalPoint">The final point.</param>
		/// <param name="delta">The delta distance moved by the touch since
		/// the last <see cref="TouchPanMoved"/> event, or since the last
		/// <see cref="TouchPanStarted"/> event.</param>
		/// <param name="velocity">The velocity of the pan.</param>
		/// <param name="numberOfTouches">The number of touches in this
		/// pan.</param>
		public override void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
		{
			base.TouchPanStopped(finalPoint, delta, velocity, numberOfTouches);
		}

		/// <summary>
		/// Provides an opportunity for the map to find out whether this
		/// overlay would like to consume a gesture.
		/// </summary>
		/// <param name="type">The type of gesture.</param>
		/// <param name="location">The location of the gesture in normalised
		/// coordinates.</param>
		/// <param name="data">Any associated data with the gesture.</param>
		/// <returns><c>true</c> if the gesture originating at this point and
		/// with this gesture type should be consumed, otherwise <c>false</c>.</returns>
		public override bool WouldLikeGesture(MapGestureType type, PointF location, object? data)
		{
			if (type == MapGestureType.AlternativePan || type == MapGestureType.Pinch)
			{
				// This actually only works outside the vertical navigation overlay.
				if (location.X >= VirtualRadar.LeftMargin)
				{
					return true;
				}
			}
			return base.WouldLikeGesture(type, location, data);
		}
	}
}
