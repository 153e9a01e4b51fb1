using System;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A screen that shows the progress of a long task: a spinning orb, a status line and, when
	/// asked for, a progress bar, with a Cancel button that becomes Close once the task has
	/// finished. The Android form of the desktop Primitives.ProgressViewController; subclasses may
	/// put their own view in Content.
	/// </summary>
	internal class ProgressViewController : DisplayViewGroup
	{
		private bool dismissed;
		private bool successful;

		private ImageView orb;
		private TextView statusLabel;
		private PlaneProgressBar progressBar;
		private TableViewButton cancelButton;

		public ProgressViewController()
			: base(UserInterfaceHelpers.CurrentActivity)
		{
			orb = new ImageView(Context);
			orb.SetImageResource(Garvelix.PelroZo.Resource.Drawable.spinning_orb_48);

			// One turn a second about the orb's own centre, until the task finishes.
			RotateAnimation anim = new RotateAnimation(0, 360, UIElementSize.SpinningOrbSize / 2, UIElementSize.SpinningOrbSize / 2);
			anim.RepeatMode = RepeatMode.Restart;
			anim.RepeatCount = Animation.Infinite;
			anim.Duration = 1000;
			anim.Interpolator = new LinearInterpolator();
			orb.StartAnimation(anim);

			statusLabel = new TextView(Context);
			statusLabel.Text = Properties.LanguageStrings.StatusPleaseWait;
			statusLabel.Gravity = GravityFlags.CenterHorizontal;
			statusLabel.SetTextColor(Android.Graphics.Color.Black);

			progressBar = new PlaneProgressBar();
			progressBar.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)ScaledRendering.MM(10));
			progressBar.Visibility = ViewStates.Gone;

			LinearLayout layout = new LinearLayout(Context) { Orientation = Android.Widget.Orientation.Vertical };
			layout.AddView(orb);
			layout.AddView(statusLabel);
			layout.AddView(progressBar);
			Content = layout;
			SimpleTableViewController.SetStandardBackgroundColor(this);

			cancelButton = new TableViewButton(Properties.LanguageStrings.ButtonCancel, OnCancelButtonClick);
			RightButton = cancelButton;
		}

		/// <summary>
		/// Progress runs from 0 to 1; values outside the range are clamped.
		/// </summary>
		public float Progress
		{
			get { return progressBar.Value; }
			set { progressBar.Value = value; }
		}

		protected bool CancelEnabled
		{
			get { return cancelButton.Enabled; }
			set { cancelButton.Enabled = value; }
		}

		public bool ProgressVisible
		{
			get { return progressBar.Visibility == ViewStates.Visible; }
			set { progressBar.Visibility = value ? ViewStates.Visible : ViewStates.Gone; }
		}

		public string Status
		{
			get { return statusLabel.Text; }
			set { statusLabel.Text = value; }
		}

		public bool Successful
		{
			get { return successful; }
		}

		/// <summary>
		/// True once the screen has started to go away; tasks check it to stop their work.
		/// </summary>
		protected bool Dismissed
		{
			get { return dismissed; }
		}

		/// <summary>
		/// For a screen pushed onto a navigation stack: there is no Cancel button (the stack's Back
		/// button leaves it) and CloseWindow pops it.
		/// </summary>
		public void ConfigureForBack()
		{
			RightButton = null;
			DismissType = DismissType.PopFromStack;
		}

		/// <summary>
		/// The cancel button becomes Close, and clicking it still only closes the screen.
		/// </summary>
		protected void ShowFinishedWithError(string error)
		{
			ShowFinished(error, false);
		}

		protected void ShowFinishedWithSuccess(string message)
		{
			ShowFinished(message, true);
		}

		private void ShowFinished(string message, bool success)
		{
			orb.ClearAnimation();
			orb.Visibility = ViewStates.Gone;
			statusLabel.Text = message;
			progressBar.Visibility = ViewStates.Gone;
			successful = success;
			cancelButton.Text = Properties.LanguageStrings.ButtonClose;
		}

		/// <summary>
		/// Set before the subclass's OnDisappearing runs, so that it can check Dismissed there.
		/// </summary>
		public override void OnDisappearing()
		{
			dismissed = true;
			base.OnDisappearing();
		}

		private void OnCancelButtonClick(object sender, EventArgs e)
		{
			CloseWindow();
		}

		/// <summary>
		/// Closes the screen as its DismissType says: a modal screen is closed, a pushed one is
		/// popped.
		/// </summary>
		public void CloseWindow()
		{
			dismissed = true;
			if (DismissType == DismissType.PopFromStack)
			{
				NavigationController navigationController = Parent as NavigationController;
				if (navigationController != null)
					navigationController.Pop();
			}
			else if (DismissType == DismissType.DismissPopovers)
				UserInterfaceHelpers.DismissPopovers();
			else if (Parent is NavigationController navigationController && navigationController.FirstView != this)
				navigationController.Pop();
			else
				UserInterfaceHelpers.CloseModal();
		}
	}
}
