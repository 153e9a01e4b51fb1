// Part of the stand-in for the Android platform (Mono.Android): Android.Views.View, the base of every
// widget. It holds bounds, visibility, background and listeners, and measures, lays out, draws and
// dispatches touches the way Android does, so the program's own views work on the launcher's window.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views.Animations;

namespace Android.Views
{
	public interface IViewParent
	{
		IViewParent Parent { get; }
		void RequestLayout();
	}

	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	public enum LayerType
	{
		None = 0,
		Software = 1,
		Hardware = 2,
	}

	public enum SoundEffects
	{
		Click = 0,
	}

	public enum FocusSearchDirection
	{
		Left = 17,
		Up = 33,
		Right = 66,
		Down = 130,
	}

	public enum TextAlignment
	{
		Inherit = 0,
		Gravity = 1,
		TextStart = 2,
		TextEnd = 3,
		Center = 4,
		ViewStart = 5,
		ViewEnd = 6,
	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 0x40000000,
		AtMost = unchecked((int)0x80000000),
	}

	public partial class View : Java.Lang.Object
	{
		public sealed class MeasureSpec
		{
			const int ModeMask = unchecked((int)0xC0000000);

			public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
			{
				return (size & ~ModeMask) | ((int)mode & ModeMask);
			}

			public static int GetSize(int measureSpec)
			{
				return measureSpec & ~ModeMask;
			}

			public static MeasureSpecMode GetMode(int measureSpec)
			{
				return (MeasureSpecMode)(measureSpec & ModeMask);
			}
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
			public bool HasFocus { get; private set; }
		}

		public class LayoutChangeEventArgs : EventArgs
		{
			public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
			{
				Left = left; Top = top; Right = right; Bottom = bottom;
				OldLeft = oldLeft; OldTop = oldTop; OldRight = oldRight; OldBottom = oldBottom;
			}
			public int Left { get; private set; }
			public int Top { get; private set; }
			public int Right { get; private set; }
			public int Bottom { get; private set; }
			public int OldLeft { get; private set; }
			public int OldTop { get; private set; }
			public int OldRight { get; private set; }
			public int OldBottom { get; private set; }
		}

		/// <summary>The view that has the focus (the one that receives the keyboard).</summary>
		internal static View FocusedView;

		int measuredWidth, measuredHeight;
		int left, top, right, bottom;
		bool clickable;
		EventHandler click;
		ViewGroup.LayoutParams layoutParams;

		public View(Context context)
		{
			Context = context;
			Enabled = true;
		}

		public Context Context { get; private set; }
		public int Id { get; set; }
		public Java.Lang.Object Tag { get; set; }
		public IViewParent Parent { get; internal set; }
		/// <summary>
		/// A plain property: setting it neither requests a layout nor redraws, while Android's
		/// setVisibility does both.
		/// </summary>
		public ViewStates Visibility { get; set; }
		public float Alpha { get; set; } = 1;
		public float TranslationX { get; set; }
		public virtual bool Enabled { get; set; }
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public bool KeepScreenOn { get; set; }
		public Drawable Background { get; set; }
		public Animation Animation { get; private set; }
		internal int ScrollX { get; private set; }
		public int ScrollY { get; set; }
		public int MinimumHeight { get; private set; }
		internal int MinimumWidth { get; private set; }
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		internal bool WillNotDraw { get; private set; }
		internal LayerType LayerType { get; private set; }

		public virtual ViewGroup.LayoutParams LayoutParameters
		{
			get { return layoutParams; }
			set { layoutParams = value; RequestLayout(); }
		}

		public bool Clickable
		{
			get { return clickable; }
			set { clickable = value; }
		}

		public event EventHandler Click
		{
			add { click += value; clickable = true; }
			remove { click -= value; }
		}

		public event EventHandler<FocusChangeEventArgs> FocusChange;
		public event EventHandler<LayoutChangeEventArgs> LayoutChange;

		public int Left { get { return left; } }
		public int Top { get { return top; } }
		public int Right { get { return right; } }
		public int Bottom { get { return bottom; } }
		public int Width { get { return right - left; } }
		public int Height { get { return bottom - top; } }
		public int MeasuredWidth { get { return measuredWidth; } }
		public int MeasuredHeight { get { return measuredHeight; } }

		/// <summary>A window token stands for the window the view is shown in; the launcher has one.</summary>
		public IBinder WindowToken { get { return GetRootParent() is ViewRoot ? ViewRoot.Token : null; } }

		/// <summary>
		/// True only for the focused view itself; in Android, HasFocus is also true for every
		/// ancestor of that view.
		/// </summary>
		public bool HasFocus { get { return FocusedView == this; } }

		// Measuring and layout

		public void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
			OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(GetDefaultSize(MinimumWidth, widthMeasureSpec), GetDefaultSize(MinimumHeight, heightMeasureSpec));
		}

		public static int GetDefaultSize(int size, int measureSpec)
		{
			switch (MeasureSpec.GetMode(measureSpec))
			{
				case MeasureSpecMode.AtMost:
				case MeasureSpecMode.Exactly:
					return MeasureSpec.GetSize(measureSpec);
				default:
					return size;
			}
		}

		public static int ResolveSize(int size, int measureSpec)
		{
			int specSize = MeasureSpec.GetSize(measureSpec);
			switch (MeasureSpec.GetMode(measureSpec))
			{
				case MeasureSpecMode.AtMost:
					return Math.Min(size, specSize);
				case MeasureSpecMode.Exactly:
					return specSize;
				default:
					return size;
			}
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			this.measuredWidth = measuredWidth;
			this.measuredHeight = measuredHeight;
		}

		public void Layout(int l, int t, int r, int b)
		{
			int oldL = left, oldT = top, oldR = right, oldB = bottom;
			bool changed = l != left || t != top || r != right || b != bottom;
			left = l; top = t; right = r; bottom = b;
			if (changed && (r - l != oldR - oldL || b - t != oldB - oldT))
				OnSizeChanged(r - l, b - t, oldR - oldL, oldB - oldT);
			OnLayout(changed, l, t, r, b);
			if (changed && LayoutChange != null)
				LayoutChange(this, new LayoutChangeEventArgs(l, t, r, b, oldL, oldT, oldR, oldB));
		}

		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
		}

		public virtual void RequestLayout()
		{
			if (Parent != null)
				Parent.RequestLayout();
		}

		public void SetMinimumHeight(int minHeight)
		{
			MinimumHeight = minHeight;
		}

		public virtual void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom;
			RequestLayout();
		}

		// Drawing

		public virtual void Draw(Canvas canvas)
		{
			if (Background != null)
			{
				Background.SetBounds(0, 0, Width, Height);
				Background.Draw(canvas);
			}
			OnDraw(canvas);
			DispatchDraw(canvas);
		}

		protected virtual void OnDraw(Canvas canvas)
		{
		}

		protected virtual void DispatchDraw(Canvas canvas)
		{
		}

		public void Invalidate()
		{
			ViewRoot.RequestRedraw();
		}

		public void SetWillNotDraw(bool willNotDraw)
		{
			WillNotDraw = willNotDraw;
		}

		public virtual void SetLayerType(LayerType layerType, Paint paint)
		{
			LayerType = layerType;
		}

		public virtual void SetBackgroundColor(Color color)
		{
			Background = new ColorDrawable(color);
			Invalidate();
		}

		public virtual void SetBackgroundResource(int resid)
		{
			Background = resid == 0 ? null : new ImageDrawable(Android.Widget.DrawableResources.Load(resid));
			Invalidate();
		}

		public void SetBackgroundDrawable(Drawable background)
		{
			Background = background;
			Invalidate();
		}

		public void ScrollTo(int x, int y)
		{
			ScrollX = x;
			ScrollY = y;
			Invalidate();
		}

		/// <summary>
		/// Only the bounds and the parents' scroll offsets are summed, with no TranslationX or
		/// animation transform, which Android includes.
		/// </summary>
		public void GetLocationOnScreen(int[] location)
		{
			int x = left, y = top;
			for (var p = Parent as View; p != null; p = p.Parent as View)
			{
				x += p.left - p.ScrollX;
				y += p.top - p.ScrollY;
			}
			location[0] = x;
			location[1] = y;
		}

		public void GetWindowVisibleDisplayFrame(Rect outRect)
		{
			// Always the whole launcher window; Android leaves out the parts covered by system
			// bars or the on-screen keyboard.
			outRect.Set(0, 0, ViewRoot.WindowWidth, ViewRoot.WindowHeight);
		}

		internal bool IsIn(View root)
		{
			for (View v = this; v != null; v = v.Parent as View)
				if (v == root)
					return true;
			return false;
		}

		IViewParent GetRootParent()
		{
			IViewParent p = Parent;
			while (p != null && p.Parent != null)
				p = p.Parent;
			return p;
		}

		// Animation

		public void StartAnimation(Animation animation)
		{
			Animation = animation;
			animation.Start(this);
		}

		public void ClearAnimation()
		{
			if (Animation != null)
				Animation.Cancel();
			Animation = null;
		}

		protected virtual void OnAnimationStart()
		{
		}

		protected virtual void OnAnimationEnd()
		{
		}

		/// <summary>An animation that ended keeps its last transformation on the view if it fills after.</summary>
		internal void NotifyAnimationEnd(Animation animation, bool fillAfter)
		{
			if (Animation == animation && !fillAfter)
				Animation = null;
			OnAnimationEnd();
			Invalidate();
		}

		// Touch and keys

		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			return OnTouchEvent(e);
		}

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			if (!Clickable)
				return false;
			if (Enabled && e.Action == MotionEventActions.Up && e.GetX() >= 0 && e.GetY() >= 0 && e.GetX() < Width && e.GetY() < Height)
			{
				// On the tap that first gives the focus to a view focusable in touch mode, Android
				// only takes the focus and skips the click; this stub takes the focus and clicks
				// on the same tap.
				if (FocusableInTouchMode)
					RequestFocus();
				PerformClick();
			}
			return true;
		}

		public virtual bool PerformClick()
		{
			if (click == null)
				return false;
			click(this, EventArgs.Empty);
			return true;
		}

		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			return false;
		}

		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			return false;
		}

		/// <summary>
		/// Empty here, so no sound plays, whereas Android plays the click sound when sound effects
		/// are switched on.
		/// </summary>
		public void PlaySoundEffect(SoundEffects soundConstant)
		{
		}

		// Focus

		public bool RequestFocus()
		{
			if (!(Focusable || FocusableInTouchMode) || Visibility != ViewStates.Visible)
				return false;
			if (FocusedView != this)
			{
				var old = FocusedView;
				FocusedView = this;
				if (old != null)
					old.OnFocusChanged(false);
				OnFocusChanged(true);
			}
			return true;
		}

		public bool RequestFocus(FocusSearchDirection direction)
		{
			return RequestFocus();
		}

		public bool RequestFocusFromTouch()
		{
			return RequestFocus();
		}

		public void ClearFocus()
		{
			if (FocusedView == this)
			{
				FocusedView = null;
				OnFocusChanged(false);
			}
		}

		void OnFocusChanged(bool gainFocus)
		{
			if (FocusChange != null)
				FocusChange(this, new FocusChangeEventArgs(gainFocus));
			Invalidate();
		}

		/// <summary>A character typed on the launcher's keyboard while this view has the focus.</summary>
		internal virtual void OnCharTyped(char c)
		{
		}

		// Posting

		public bool Post(Action action)
		{
			return Handler.Main.Post(action);
		}

		public bool Post(Java.Lang.IRunnable action)
		{
			return Handler.Main.Post(action);
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			return Handler.Main.PostDelayed(action, delayMillis);
		}

		public bool PostDelayed(Java.Lang.IRunnable action, long delayMillis)
		{
			return Handler.Main.PostDelayed(action, delayMillis);
		}

		internal View FindViewById(int id)
		{
			return FindViewTraversal(id);
		}

		internal virtual View FindViewTraversal(int id)
		{
			return Id == id ? this : null;
		}
	}
}
