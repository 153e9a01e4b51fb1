// Part of the stand-in for the Android platform (Mono.Android): Android.Views.Animations. A started
// animation moves, turns, scales or fades its view as it is drawn, ticking on the main looper until it ends.
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using Android.OS;

namespace Android.Views.Animations
{
	public enum Dimension
	{
		Absolute = 0,
		RelativeToSelf = 1,
		RelativeToParent = 2,
	}

	public enum RepeatMode
	{
		Restart = 1,
		Reverse = 2,
	}

	public interface IInterpolator
	{
		float GetInterpolation(float input);
	}

	public class LinearInterpolator : Java.Lang.Object, IInterpolator
	{
		public float GetInterpolation(float input)
		{
			return input;
		}
	}

	public class DecelerateInterpolator : Java.Lang.Object, IInterpolator
	{
		public float GetInterpolation(float input)
		{
			return 1f - (1f - input) * (1f - input);
		}
	}

	/// <summary>What an animation does to its view at one moment: a transform and an opacity.</summary>
	sealed class Transformation
	{
		internal readonly Matrix Matrix = new Matrix();
		internal float Alpha = 1f;
	}

	public abstract class Animation : Java.Lang.Object
	{
		public const int Infinite = -1;

		public class AnimationEndEventArgs : EventArgs
		{
			public AnimationEndEventArgs(Animation animation)
			{
				Animation = animation;
			}

			public Animation Animation { get; private set; }
		}

		View view;
		DateTime startTime;
		bool running;
		bool ended;

		public long Duration { get; set; }
		public bool FillAfter { get; set; }
		public IInterpolator Interpolator { get; set; }
		public int RepeatCount { get; set; }
		public RepeatMode RepeatMode { get; set; }

		public event EventHandler<AnimationEndEventArgs> AnimationEnd;

		protected Animation()
		{
			RepeatMode = RepeatMode.Restart;
		}

		internal void Start(View view)
		{
			this.view = view;
			startTime = DateTime.UtcNow;
			running = true;
			ended = false;
			Tick();
		}

		/// <summary>
		/// Cancelling raises no AnimationEnd here, where Android's cancel reports the end to its
		/// listener.
		/// </summary>
		internal void Cancel()
		{
			running = false;
			view = null;
		}

		void Tick()
		{
			if (!running)
				return;
			view.Invalidate();
			if (Progress() >= 1f && RepeatCount != Infinite)
			{
				running = false;
				ended = true;
				View target = view;
				if (AnimationEnd != null)
					AnimationEnd(this, new AnimationEndEventArgs(this));
				target.NotifyAnimationEnd(this, FillAfter);
				return;
			}
			Handler.Main.PostDelayed(Tick, 16);
		}

		float Progress()
		{
			double elapsed = (DateTime.UtcNow - startTime).TotalMilliseconds;
			if (Duration <= 0)
				return 1f;
			double cycles = elapsed / Duration;
			int repeats = RepeatCount == Infinite ? int.MaxValue : RepeatCount;
			if (cycles >= repeats + 1)
				return 1f;
			double t = cycles - Math.Floor(cycles);
			if (RepeatMode == RepeatMode.Reverse && ((int)cycles & 1) == 1)
				t = 1 - t;
			return (float)t;
		}

		/// <summary>Sets the canvas up to draw the view at this moment; returns the opacity to draw it with.</summary>
		internal float ApplyTransformation(Graphics.Canvas canvas, View view)
		{
			float t = ended ? 1f : Progress();
			var transformation = new Transformation();
			Apply(Interpolator != null ? Interpolator.GetInterpolation(t) : t, transformation, view);
			canvas.Concat(transformation.Matrix);
			return transformation.Alpha;
		}

		internal abstract void Apply(float t, Transformation transformation, View view);

		internal static float Resolve(Dimension type, float value, int size, int parentSize)
		{
			switch (type)
			{
				case Dimension.RelativeToSelf:
					return value * size;
				case Dimension.RelativeToParent:
					return value * parentSize;
				default:
					return value;
			}
		}

		internal static int ParentWidth(View view)
		{
			var parent = view.Parent as View;
			return parent != null ? parent.Width : 0;
		}

		internal static int ParentHeight(View view)
		{
			var parent = view.Parent as View;
			return parent != null ? parent.Height : 0;
		}
	}

	public class AlphaAnimation : Animation
	{
		readonly float fromAlpha, toAlpha;

		public AlphaAnimation(float fromAlpha, float toAlpha)
		{
			this.fromAlpha = fromAlpha;
			this.toAlpha = toAlpha;
		}

		internal override void Apply(float t, Transformation transformation, View view)
		{
			transformation.Alpha = fromAlpha + (toAlpha - fromAlpha) * t;
		}
	}

	public class TranslateAnimation : Animation
	{
		readonly Dimension fromXType, toXType, fromYType, toYType;
		readonly float fromX, toX, fromY, toY;

		public TranslateAnimation(Dimension fromXType, float fromXValue, Dimension toXType, float toXValue, Dimension fromYType, float fromYValue, Dimension toYType, float toYValue)
		{
			this.fromXType = fromXType; fromX = fromXValue;
			this.toXType = toXType; toX = toXValue;
			this.fromYType = fromYType; fromY = fromYValue;
			this.toYType = toYType; toY = toYValue;
		}

		public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta)
			: this(Dimension.Absolute, fromXDelta, Dimension.Absolute, toXDelta, Dimension.Absolute, fromYDelta, Dimension.Absolute, toYDelta)
		{
		}

		internal override void Apply(float t, Transformation transformation, View view)
		{
			float x0 = Resolve(fromXType, fromX, view.Width, ParentWidth(view)), x1 = Resolve(toXType, toX, view.Width, ParentWidth(view));
			float y0 = Resolve(fromYType, fromY, view.Height, ParentHeight(view)), y1 = Resolve(toYType, toY, view.Height, ParentHeight(view));
			transformation.Matrix.Translate(x0 + (x1 - x0) * t, y0 + (y1 - y0) * t);
		}
	}

	public class RotateAnimation : Animation
	{
		readonly float fromDegrees, toDegrees, pivotX, pivotY;

		public RotateAnimation(float fromDegrees, float toDegrees, float pivotX, float pivotY)
		{
			this.fromDegrees = fromDegrees;
			this.toDegrees = toDegrees;
			this.pivotX = pivotX;
			this.pivotY = pivotY;
		}

		internal override void Apply(float t, Transformation transformation, View view)
		{
			transformation.Matrix.RotateAt(fromDegrees + (toDegrees - fromDegrees) * t, new System.Drawing.PointF(pivotX, pivotY));
		}
	}

	public class ScaleAnimation : Animation
	{
		readonly float fromX, toX, fromY, toY, pivotXValue, pivotYValue;
		readonly Dimension pivotXType, pivotYType;

		public ScaleAnimation(float fromX, float toX, float fromY, float toY, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue)
		{
			this.fromX = fromX; this.toX = toX; this.fromY = fromY; this.toY = toY;
			this.pivotXType = pivotXType; this.pivotXValue = pivotXValue;
			this.pivotYType = pivotYType; this.pivotYValue = pivotYValue;
		}

		internal override void Apply(float t, Transformation transformation, View view)
		{
			float px = Resolve(pivotXType, pivotXValue, view.Width, ParentWidth(view));
			float py = Resolve(pivotYType, pivotYValue, view.Height, ParentHeight(view));
			transformation.Matrix.Translate(px, py);
			transformation.Matrix.Scale(fromX + (toX - fromX) * t, fromY + (toY - fromY) * t);
			transformation.Matrix.Translate(-px, -py);
		}
	}

	public class AnimationSet : Animation
	{
		readonly List<Animation> animations = new List<Animation>();
		readonly bool shareInterpolator;

		public AnimationSet(bool shareInterpolator)
		{
			this.shareInterpolator = shareInterpolator;
		}

		public void AddAnimation(Animation a)
		{
			animations.Add(a);
		}

		/// <summary>
		/// Children run on the set's own timing here, so their Duration, RepeatCount and FillAfter
		/// take no part. In Android a child can keep its own duration and start offset when the set
		/// does not impose one.
		/// </summary>
		internal override void Apply(float t, Transformation transformation, View view)
		{
			foreach (Animation a in animations)
			{
				float at = !shareInterpolator && a.Interpolator != null ? a.Interpolator.GetInterpolation(t) : t;
				var part = new Transformation();
				a.Apply(at, part, view);
				transformation.Matrix.Multiply(part.Matrix);
				transformation.Alpha *= part.Alpha;
			}
		}
	}
}
