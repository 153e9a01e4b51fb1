// Part of the stand-in for the Android platform: the activity manager and window of the launcher (stubs/
// Launcher). It keeps the stack of activities and the dialogs shown over them, lays them out to the
// window, draws them through Canvas and passes the mouse and keys on to them as touches and keys.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace Android.App
{
	static class ActivityHost
	{
		static readonly List<Activity> activities = new List<Activity>();
		static readonly List<Dialog> dialogs = new List<Dialog>();
		static View touchTarget;
		static DateTime started = DateTime.UtcNow;

		/// <summary>Raised when the last activity has finished; the launcher closes its window.</summary>
		internal static event Action AllFinished;

		/// <summary>Raised when the window should be drawn again.</summary>
		internal static event Action Redraw
		{
			add { ViewRoot.Redraw += value; }
			remove { ViewRoot.Redraw -= value; }
		}

		internal static Activity Current
		{
			get { return activities.Count == 0 ? null : activities[activities.Count - 1]; }
		}

		internal static void Start(Intent intent)
		{
			var activity = (Activity)Activator.CreateInstance(intent.ComponentType, true);
			activity.Intent = intent;
			Activity previous = Current;
			if (previous != null)
				previous.PerformPause();
			activities.Add(activity);
			activity.PerformCreate();
			if (activity.IsFinishing)
				return;
			activity.PerformStart();
			activity.PerformResume();
			if (previous != null)
			{
				var attribute = previous.GetType().GetCustomAttribute<ActivityAttribute>();
				if (attribute != null && attribute.NoHistory)
					previous.Finish();
				else
					previous.PerformStop();
			}
			ViewRoot.Instance.RequestLayout();
		}

		internal static void Finish(Activity activity)
		{
			bool wasCurrent = activity == Current;
			if (wasCurrent)
				activity.PerformPause();
			activity.PerformStop();
			activity.PerformDestroy();
			activities.Remove(activity);
			dialogs.RemoveAll(d => d.Context == activity);
			if (activities.Count == 0)
			{
				if (AllFinished != null)
					AllFinished();
				return;
			}
			if (wasCurrent)
			{
				Current.PerformStart();
				Current.PerformResume();
			}
			ViewRoot.Instance.RequestLayout();
		}

		internal static void Show(Dialog dialog)
		{
			if (!dialogs.Contains(dialog))
				dialogs.Add(dialog);
			ViewRoot.Instance.RequestLayout();
		}

		internal static void Hide(Dialog dialog)
		{
			dialogs.Remove(dialog);
			if (touchTarget != null && touchTarget.IsIn(dialog.Decor))
				touchTarget = null;
			ViewRoot.Instance.RequestLayout();
		}

		// The window

		internal static void SetSize(int width, int height)
		{
			if (width == ViewRoot.WindowWidth && height == ViewRoot.WindowHeight)
				return;
			ViewRoot.WindowWidth = width;
			ViewRoot.WindowHeight = height;
			ViewRoot.LayoutRequested = true;
		}

		static void LayOut()
		{
			ViewRoot.LayoutRequested = false;
			int width = ViewRoot.WindowWidth, height = ViewRoot.WindowHeight;
			Activity current = Current;
			if (current != null)
			{
				DecorView decor = current.Decor;
				decor.Measure(View.MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
				decor.Layout(0, 0, width, height);
			}
			foreach (Dialog dialog in dialogs.ToArray())
			{
				WindowManagerLayoutParams lp = dialog.Window.Attributes;
				int maxWidth = width * 9 / 10, maxHeight = height * 9 / 10;
				int widthSpec;
				if (lp.Width >= 0)
					widthSpec = View.MeasureSpec.MakeMeasureSpec(Math.Min(lp.Width, width), MeasureSpecMode.Exactly);
				else if (lp.Width == ViewGroup.LayoutParams.MatchParent)
					widthSpec = View.MeasureSpec.MakeMeasureSpec(maxWidth, MeasureSpecMode.Exactly);
				else if (!dialog.Position.HasValue)
					// A dialog is as wide as Android's windowMinWidthMajor: 65% of a landscape screen.
					widthSpec = View.MeasureSpec.MakeMeasureSpec(width * 65 / 100, MeasureSpecMode.Exactly);
				else
					widthSpec = View.MeasureSpec.MakeMeasureSpec(maxWidth, MeasureSpecMode.AtMost);
				int heightSpec = lp.Height >= 0 ? View.MeasureSpec.MakeMeasureSpec(Math.Min(lp.Height, height), MeasureSpecMode.Exactly)
					: View.MeasureSpec.MakeMeasureSpec(maxHeight, lp.Height == ViewGroup.LayoutParams.MatchParent ? MeasureSpecMode.Exactly : MeasureSpecMode.AtMost);
				DecorView decor = dialog.Decor;
				decor.Measure(widthSpec, heightSpec);
				int x = (width - decor.MeasuredWidth) / 2, y = (height - decor.MeasuredHeight) / 2;
				if (dialog.Position.HasValue)
				{
					x = Math.Max(0, Math.Min(dialog.Position.Value.X, width - decor.MeasuredWidth));
					y = Math.Max(0, Math.Min(dialog.Position.Value.Y, height - decor.MeasuredHeight));
				}
				decor.Layout(x, y, x + decor.MeasuredWidth, y + decor.MeasuredHeight);
			}
		}

		/// <summary>Lays out what needs it and draws the current activity, then its dialogs, on the window.</summary>
		internal static void Draw(System.Drawing.Graphics graphics)
		{
			if (ViewRoot.LayoutRequested)
				LayOut();
			graphics.Clear(System.Drawing.Color.Black);
			var canvas = new Canvas(graphics, ViewRoot.WindowWidth, ViewRoot.WindowHeight);
			Activity current = Current;
			if (current != null)
				current.Decor.Draw(canvas);
			foreach (Dialog dialog in dialogs.ToArray())
			{
				canvas.DrawColor(Color.Argb(128, 0, 0, 0));
				DecorView decor = dialog.Decor;
				int save = canvas.Save();
				canvas.Translate(decor.Left, decor.Top);
				canvas.ClipRect(0, 0, decor.Width, decor.Height);
				canvas.DrawColor(Color.Argb(255, 250, 250, 250));
				decor.Draw(canvas);
				canvas.RestoreToCount(save);
			}
		}

		/// <summary>A mouse press, move or release at (x, y) in the window: the topmost dialog gets it,
		/// else the current activity. A gesture stays with the view tree it began in.</summary>
		internal static void Touch(MotionEventActions action, int x, int y)
		{
			if (ViewRoot.LayoutRequested)
				LayOut();
			if (action == MotionEventActions.Down)
			{
				touchTarget = null;
				if (dialogs.Count > 0)
				{
					Dialog top = dialogs[dialogs.Count - 1];
					touchTarget = top.Decor;
					DecorView decor = top.Decor;
					if ((x < decor.Left || y < decor.Top || x >= decor.Right || y >= decor.Bottom) && top.CanceledOnTouchOutside)
					{
						touchTarget = null;
						top.Cancel();
						return;
					}
				}
				else if (Current != null)
					touchTarget = Current.Decor;
			}
			View target = touchTarget;
			if (target == null)
				return;
			if (action == MotionEventActions.Up)
				touchTarget = null;
			var e = new MotionEvent(action, x - target.Left, y - target.Top, x, y, (long)(DateTime.UtcNow - started).TotalMilliseconds);
			target.DispatchTouchEvent(e);
		}

		/// <summary>Escape: Back goes to the focused view, then to the topmost dialog or the activity.</summary>
		internal static void Back(KeyEventActions action)
		{
			var e = new KeyEvent(action, Keycode.Back);
			if (dialogs.Count > 0)
			{
				Dialog top = dialogs[dialogs.Count - 1];
				if (DispatchKeyToFocus(top.Decor, e))
					return;
				if (!top.DispatchKey(e) && action == KeyEventActions.Up)
					top.Cancel();
				return;
			}
			Activity current = Current;
			if (current == null || DispatchKeyToFocus(current.Decor, e))
				return;
			if (action == KeyEventActions.Up)
				current.OnBackPressed();
		}

		static bool DispatchKeyToFocus(View root, KeyEvent e)
		{
			View focused = View.FocusedView;
			if (focused == null || !focused.IsIn(root))
				return false;
			return e.Action == KeyEventActions.Down ? focused.OnKeyDown(e.KeyCode, e) : focused.OnKeyUp(e.KeyCode, e);
		}

		/// <summary>A typed character goes to the focused view (the one text field being edited).</summary>
		internal static void Type(char c)
		{
			if (View.FocusedView != null)
				View.FocusedView.OnCharTyped(c);
		}
	}
}
