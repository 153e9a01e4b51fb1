/*
 * Hosts one control that implements IAppearanceAwareControl in a fixed dialog, docks it to fill
 * the window and keeps the window title equal to the control's Text. The window size is chosen
 * once, at construction. The form's load and close events are passed on to the hosted control in
 * this order: appearing, appeared, disappearing, disappeared.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Garvelix.PelroZo.UI.Primitives
{
	public partial class WindowHost : Form
	{
		private IAppearanceAwareControl hostedControl;

		public WindowHost(Control hostedControl, Control launchControl)
		{
			// A null control also fails this type test, so it raises the same ArgumentException.
			if (!(hostedControl is IAppearanceAwareControl))
				throw new ArgumentException();

			this.hostedControl = (IAppearanceAwareControl) hostedControl;

			InitializeComponent();

			hostedControl.Dock = DockStyle.Fill;
			Controls.Add(hostedControl);
			Text = hostedControl.Text;
			hostedControl.TextChanged += OnHostedControlTextChanged;

			SetInitialSize(launchControl);
		}

		private void SetInitialSize(Control launchControl)
		{
			// A non-empty size from the control wins. Size.Empty means the control has no
			// preference, so the code falls through to the screen-based size.
			IDesiredPCWindowSize desiredSize = hostedControl as IDesiredPCWindowSize;
			if (desiredSize != null)
			{
				Size size = desiredSize.GetDesiredFloatingSize(WindowShowMethod.Modal);
				if (!size.IsEmpty)
				{
					ClientSize = size;
					return;
				}
			}

			// If there's no launch control, do nothing. The default window size will be used.
			if (launchControl == null)
				return;

			Screen screen = Screen.FromControl(launchControl);
			// Width and Height set the outer window size, unlike ClientSize above. A 1280x1024
			// screen gives 1024x768; a 1024x600 screen fails the height test and gives 800x600.
			if (screen.Bounds.Width >= 1024 && screen.Bounds.Height >= 768)
			{
				Width = 1024;
				Height = 768;
			}
			else
			{
				Width = 800;
				Height = 600;
			}
		}

		internal IAppearanceAwareControl HostedControl
		{
			get { return hostedControl; }
		}

		private void OnHostedControlTextChanged(object sender, EventArgs e)
		{
			Text = ((Control) hostedControl).Text;
		}

		public string Title
		{
			get
			{
				return Text;
			}
			set
			{
				Text = value;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			OnAppearing();

			// BeginInvoke posts the call, so OnAppeared runs only after OnLoad has returned and
			// the form is being shown.
			BeginInvoke((EventHandler) delegate { OnAppeared(); });
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			// A close cancelled by any Closing handler sends no disappearing notice.
			if (!e.Cancel)
				OnDisappearing();
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			OnDisappeared();
		}

		/// <summary>
		/// An override that skips the base call also stops the hosted control from being notified.
		/// </summary>
		protected internal virtual void OnAppearing()
		{
			hostedControl.OnAppearing();
		}

		protected internal virtual void OnAppeared()
		{
			hostedControl.OnAppeared();
		}

		protected internal virtual void OnDisappearing()
		{
			hostedControl.OnDisappearing();
		}

		protected internal virtual void OnDisappeared()
		{
			hostedControl.OnDisappeared();
		}
	}
}
