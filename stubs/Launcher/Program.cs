// The launcher of the Android stand-in (stubs/Android): it plays the part of Android's activity manager and
// screen. It loads the app assembly, starts its main launcher activity (or the activity named on the command
// line, as `am start` would) and shows the current activity in a window, passing the mouse as touches and
// Escape as Back.
//
//   mono Launcher.exe [ActivityClass] [path/to/GarvelixPelroZo.dll]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Launcher
{
	static class Program
	{
		const string AppAssemblyName = "GarvelixPelroZo.dll";

		[STAThread]
		static int Main(string[] args)
		{
			string appPath = args.FirstOrDefault(a => a.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
				?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppAssemblyName);
			string activityName = args.FirstOrDefault(a => !a.EndsWith(".dll", StringComparison.OrdinalIgnoreCase));
			if (!File.Exists(appPath))
			{
				Console.Error.WriteLine("The app assembly " + appPath + " was not found.");
				return 1;
			}
			// Assemblies that the app names only at run time (the reader its form resources name) are found beside it.
			AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
			{
				string path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(appPath)), new AssemblyName(e.Name).Name + ".dll");
				return File.Exists(path) ? Assembly.LoadFrom(path) : null;
			};
			Assembly app = Assembly.LoadFrom(appPath);
			Type activity = FindActivity(app, activityName);
			if (activity == null)
			{
				Console.Error.WriteLine(activityName == null
					? "The app has no [Activity(MainLauncher = true)] class."
					: "The app has no activity " + activityName + ".");
				return 1;
			}

			Application.ThreadException += (sender, e) => Console.Error.WriteLine("Unhandled exception on the UI thread: " + e.Exception);
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			using (var window = new ActivityWindow(activity))
				Application.Run(window);
			return 0;
		}

		static Type FindActivity(Assembly app, string name)
		{
			Type[] types;
			try
			{
				types = app.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types.Where(t => t != null).ToArray();
			}
			var activities = types.Where(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract);
			if (name != null)
				return activities.FirstOrDefault(t => t.FullName == name || t.Name == name
					|| (t.GetCustomAttribute<ActivityAttribute>()?.Name == name));
			return activities.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
		}
	}

	/// <summary>The screen: it draws the current activity and its dialogs, and turns the mouse and keys into
	/// touches and Back.</summary>
	sealed class ActivityWindow : Form
	{
		readonly Type firstActivity;
		bool mouseDown;

		internal ActivityWindow(Type firstActivity)
		{
			this.firstActivity = firstActivity;
			Text = firstActivity.Name;
			ClientSize = new System.Drawing.Size(1280, 800);
			StartPosition = FormStartPosition.CenterScreen;
			KeyPreview = true;
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The window's message loop is the main looper: posts, RunOnUiThread and timers run on it.
			Looper.PrepareMainLooper();
			ActivityHost.Redraw += OnRedraw;
			ActivityHost.AllFinished += Close;
			ActivityHost.SetSize(ClientSize.Width, ClientSize.Height);
			ActivityHost.Start(new Intent(null, firstActivity));
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			ActivityHost.Redraw -= OnRedraw;
			ActivityHost.AllFinished -= Close;
			base.OnFormClosed(e);
		}

		void OnRedraw()
		{
			if (IsDisposed)
				return;
			if (InvokeRequired)
				BeginInvoke((Action)Invalidate);
			else
				Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			ActivityHost.SetSize(ClientSize.Width, ClientSize.Height);
			ActivityHost.Draw(e.Graphics);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button != MouseButtons.Left)
				return;
			mouseDown = true;
			// A desktop window of the app (a finder) may have held the keyboard: a touch gives it back.
			Focus();
			ActivityHost.Touch(MotionEventActions.Down, e.X, e.Y);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (mouseDown)
				ActivityHost.Touch(MotionEventActions.Move, e.X, e.Y);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (!mouseDown || e.Button != MouseButtons.Left)
				return;
			mouseDown = false;
			ActivityHost.Touch(MotionEventActions.Up, e.X, e.Y);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Escape)
			{
				ActivityHost.Back(KeyEventActions.Down);
				e.Handled = true;
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			if (e.KeyCode == Keys.Escape)
			{
				ActivityHost.Back(KeyEventActions.Up);
				e.Handled = true;
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (e.KeyChar != (char)Keys.Escape)
				ActivityHost.Type(e.KeyChar);
		}
	}
}
