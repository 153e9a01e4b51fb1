// Part of the stand-in for the Android platform (Mono.Android): Android.Views.Window and the window
// manager. A window is the launcher's form for an activity, or a panel over it for a dialog.
using System;

namespace Android.Views
{
	public enum WindowFeatures
	{
		NoTitle = 1,
	}

	[Flags]
	public enum WindowManagerFlags
	{
		AltFocusableIm = 131072,
	}

	[Flags]
	public enum SoftInput
	{
		StateHidden = 2,
		AdjustResize = 16,
		AdjustPan = 32,
		AdjustNothing = 48,
	}

	public enum SurfaceOrientation
	{
		Rotation0 = 0,
		Rotation90 = 1,
		Rotation180 = 2,
		Rotation270 = 3,
	}

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		internal WindowManagerLayoutParams() : base(MatchParent, MatchParent)
		{
		}

		public WindowManagerFlags Flags { get; set; }
	}

	public class Window : Java.Lang.Object
	{
		readonly WindowManagerLayoutParams attributes = new WindowManagerLayoutParams();

		internal Window()
		{
		}

		public WindowManagerLayoutParams Attributes { get { return attributes; } }

		internal SoftInput SoftInputMode { get; private set; }

		public void SetSoftInputMode(SoftInput mode)
		{
			SoftInputMode = mode;
		}

		public void SetLayout(int width, int height)
		{
			attributes.Width = width;
			attributes.Height = height;
			ViewRoot.Instance.RequestLayout();
		}

		public void ClearFlags(WindowManagerFlags flags)
		{
			attributes.Flags &= ~flags;
		}
	}

	public sealed class Display : Java.Lang.Object
	{
		internal Display()
		{
		}

		/// <summary>The launcher's window doesn't turn.</summary>
		public SurfaceOrientation Rotation { get { return SurfaceOrientation.Rotation0; } }
	}

	public interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}

	sealed class WindowManager : Java.Lang.Object, IWindowManager
	{
		internal static readonly WindowManager Instance = new WindowManager();
		readonly Display display = new Display();

		public Display DefaultDisplay { get { return display; } }
	}
}
