// Part of the stand-in for the Android platform (Mono.Android): Android.App.Activity. The launcher shows the
// current activity's content in its window; StartActivity makes the next one and runs its lifecycle.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public partial class Activity : Context
	{
		readonly Dictionary<int, Dialog> managedDialogs = new Dictionary<int, Dialog>();
		readonly Window window = new Window();
		DecorView decor;

		public Activity()
		{
		}

		public Intent Intent { get; set; }
		public Window Window { get { return window; } }
		public IWindowManager WindowManager { get { return Views.WindowManager.Instance; } }
		public bool IsFinishing { get; private set; }
		public string Title { get; set; }

		public LayoutInflater LayoutInflater
		{
			get { return (LayoutInflater)GetSystemService(LayoutInflaterService); }
		}

		public View CurrentFocus
		{
			get { return View.FocusedView != null && View.FocusedView.IsIn(Decor) ? View.FocusedView : null; }
		}

		internal DecorView Decor
		{
			get
			{
				if (decor == null)
					decor = new DecorView(this);
				return decor;
			}
		}

		// Lifecycle

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		public virtual void OnLowMemory()
		{
		}

		protected virtual void OnSaveInstanceState(Bundle outState)
		{
		}

		/// <summary>
		/// Always passes a null bundle, so OnCreate never sees restored state; Android passes the
		/// state saved earlier when the activity is recreated.
		/// </summary>
		internal void PerformCreate() { OnCreate(null); }
		internal void PerformStart() { OnStart(); }
		internal void PerformResume() { OnResume(); }
		internal void PerformPause() { OnSaveInstanceState(new Bundle()); OnPause(); }
		internal void PerformStop() { OnStop(); }
		internal void PerformDestroy() { OnDestroy(); }

		// Content

		public bool RequestWindowFeature(WindowFeatures featureId)
		{
			// Returns true for every feature and records nothing; Android can refuse a feature and
			// throws when it is called after content was added.
			return true;
		}

		public virtual void SetContentView(View view)
		{
			Decor.RemoveAllViews();
			Decor.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
		}

		public virtual void AddContentView(View view, ViewGroup.LayoutParams @params)
		{
			Decor.AddView(view, @params);
		}

		// Dialogs managed by the activity

		protected virtual Dialog OnCreateDialog(int id)
		{
			return null;
		}

		protected virtual void OnPrepareDialog(int id, Dialog dialog)
		{
		}

		public void ShowDialog(int id)
		{
			Dialog dialog;
			if (!managedDialogs.TryGetValue(id, out dialog))
			{
				dialog = OnCreateDialog(id);
				if (dialog == null)
					throw new ArgumentException("Activity#onCreateDialog did not create a dialog for id " + id);
				managedDialogs[id] = dialog;
			}
			OnPrepareDialog(id, dialog);
			dialog.Show();
		}

		// Other activities

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			// The request code is ignored, so this does the same as StartActivity.
			StartActivity(intent);
		}

		public virtual void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			ActivityHost.Finish(this);
		}

		// The launcher shows one task in one window: there is nothing to go behind, so the task stays.
		public bool MoveTaskToBack(bool nonRoot)
		{
			return false;
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public void RunOnUiThread(Action action)
		{
			if (Looper.MainLooper.IsCurrentThread)
				action();
			else
				Handler.Main.Post(action);
		}
	}
}
