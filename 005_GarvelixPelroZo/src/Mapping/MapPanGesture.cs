using System;
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// One pan of the map with a finger: the spot first touched stays under the finger while it
	/// moves, and a pan released with speed carries on and slows to a stop.
	/// </summary>
	internal class MapPanGesture
	{
		/// <summary>
		/// Below this release speed, in pixels per second, the map stops where the finger left it.
		/// </summary>
		const float FlingSpeed = 200;

		/// <summary>
		/// How long a fling glides for, in milliseconds; it travels a third of the release speed.
		/// </summary>
		const int FlingDuration = 330;

		MapView map;
		MercatorProjection startProjection;
		PointF startPoint;

		public MapPanGesture(MapView map)
		{
			this.map = map;
		}

		public void TouchPanStarted(PointF startPoint)
		{
			this.startPoint = startPoint;
			this.startProjection = map.Projection.Clone();
		}

		public void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF translation, int numberOfTouches)
		{
			map.Projection.CentrePoint = startProjection.LocalToWorldPlatform(GetCentre(startProjection, startPoint.X - currentPoint.X, startPoint.Y - currentPoint.Y));
		}

		/// <summary>
		/// The pan is finished unless a fling was started; the map then clears its touch state when
		/// the fling's animation ends, and the animation asks for the render of its destination.
		/// </summary>
		public void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches, out bool panFinished)
		{
			panFinished = true;
			if (Math.Sqrt(velocity.X * velocity.X + velocity.Y * velocity.Y) < FlingSpeed)
			{
				// The render held back while the finger moved is asked for where the map stopped.
				map.InvalidateMap();
				return;
			}

			MercatorProjection target = map.Projection.Clone();
			float seconds = FlingDuration / 1000f;
			target.CentrePoint = target.LocalToWorldPlatform(GetCentre(target, -velocity.X * seconds, -velocity.Y * seconds));
			panFinished = !map.AnimateTo(target, FlingDuration);
		}

		static PointF GetCentre(MercatorProjection projection, float dx, float dy)
		{
			RectangleF bounds = projection.ClientBounds;
			return new PointF(bounds.X + bounds.Width / 2 + dx, bounds.Y + bounds.Height / 2 + dy);
		}
	}
}
