// Part of the stand-in for the Android platform (Mono.Android): the root that every window's view tree
// hangs from (Android's ViewRootImpl). It passes redraw and layout requests on to the launcher's window.
using System;
using Android.OS;

namespace Android.Views
{
	sealed class ViewRoot : IViewParent
	{
		internal static readonly ViewRoot Instance = new ViewRoot();
		internal static readonly IBinder Token = new Binder();

		internal static int WindowWidth = 1280;
		internal static int WindowHeight = 800;
		internal static bool LayoutRequested = true;

		/// <summary>Raised when a view wants the window drawn again; the launcher invalidates its form.</summary>
		internal static event Action Redraw;

		ViewRoot()
		{
		}

		public IViewParent Parent { get { return null; } }

		public void RequestLayout()
		{
			LayoutRequested = true;
			RequestRedraw();
		}

		internal static void RequestRedraw()
		{
			var redraw = Redraw;
			if (redraw != null)
				redraw();
		}
	}

	/// <summary>The top view of a window: it lays every child out over its whole area, as Android's
	/// DecorView (a FrameLayout) does with match-parent children.</summary>
	sealed class DecorView : ViewGroup
	{
		internal DecorView(Content.Context context) : base(context)
		{
			Parent = ViewRoot.Instance;
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int width = 0, height = 0;
			for (int i = 0; i < ChildCount; i++)
			{
				View child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone)
					continue;
				MeasureChild(child, widthMeasureSpec, heightMeasureSpec);
				width = Math.Max(width, child.MeasuredWidth);
				height = Math.Max(height, child.MeasuredHeight);
			}
			SetMeasuredDimension(ResolveSize(width, widthMeasureSpec), ResolveSize(height, heightMeasureSpec));
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			for (int i = 0; i < ChildCount; i++)
			{
				View child = GetChildAt(i);
				if (child.Visibility != ViewStates.Gone)
					child.Layout(0, 0, child.MeasuredWidth, child.MeasuredHeight);
			}
		}
	}
}
