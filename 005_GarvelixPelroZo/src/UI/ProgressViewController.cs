/*
 * Dialog with a spinning logo, a status label, an optional progress bar and a Cancel button. It
 * raises its empty lifecycle methods from its load and close events for subclasses to override.
 * ShowFinishedWithError or ShowFinishedWithSuccess end it in a cross or tick state, with the
 * button relabelled to Close.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI.Primitives
{
	/// <summary>
	/// The desktop progress window; the Android program uses Garvelix.PelroZo.UI.ProgressViewController
	/// (ProgressViewController.Mobile.cs).
	/// </summary>
	internal partial class ProgressViewController : Form
	{
		private bool dismissed;
		private bool successful;

		public ProgressViewController()
		{
			InitializeComponent();
			this.btnCancel.Text = Properties.LanguageStrings.ButtonCancel;
			this.lblStatus.Text = Properties.LanguageStrings.StatusPleaseWait;
		}

		public float Progress
		{
			get { return (float)this.pbar.Value / 100; }
			// Maps a 0–1 fraction onto the bar's 0–100: 0.456 rounds to 46 and reads back as 0.46,
			// and out-of-range input clamps, so 1.7 gives 100.
			set { this.pbar.Value = Math.Min(Math.Max((int)Math.Round(value * 100), 0), 100); }
		}

		protected bool CancelEnabled
		{
			get { return this.btnCancel.Enabled; }
			set { this.btnCancel.Enabled = value; }
		}

		public bool ProgressVisible
		{
			get { return this.pbar.Visible; }
			set { this.pbar.Visible = value; }
		}

		public string Status
		{
			get { return this.lblStatus.Text; }
			set { this.lblStatus.Text = value; }
		}

		public string Title
		{
			get { return this.Text; }
			set { this.Text = value; }
		}

		public bool Successful
		{
			get { return this.successful; }
		}

		protected bool Dismissed
		{
			get { return this.dismissed; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		protected void ShowFinishedWithError(string error)
		{
			this.progress.State = Garvelix.PelroZo.UI.ProgressControlState.Error;
			this.lblStatus.Text = error;
			this.pbar.Visible = false;
			this.successful = false;
			this.btnCancel.Text = Properties.LanguageStrings.ButtonClose;
		}

		protected void ShowFinishedWithSuccess(string message)
		{
			this.progress.State = Garvelix.PelroZo.UI.ProgressControlState.Success;
			this.lblStatus.Text = message;
			this.pbar.Visible = false;
			this.successful = true;
			this.btnCancel.Text = Properties.LanguageStrings.ButtonClose;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.OnAppearing();
			// OnAppeared is posted rather than called, so it runs after loading finishes and after
			// the messages queued ahead of it.
			this.BeginInvoke(new EventHandler(delegate
				{
					this.OnAppeared();
				}));
		}

		public virtual void OnAppeared()
		{
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			// Set before OnDisappearing so that overrides can see the window is being dismissed.
			this.dismissed = true;
			this.OnDisappearing();
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			this.OnDisappeared();
		}

		public virtual void OnDisappeared()
		{
		}
		public virtual void OnDisappearing()
		{
		}
		public virtual void OnAppearing()
		{
		}

		/// <summary>
		/// The designer makes this the form's CancelButton, so Escape also closes the window; after
		/// a finish state the same button acts as Close.
		/// </summary>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			CloseWindow();
		}

		public void CloseWindow()
		{
			Close();
		}
	}
}
