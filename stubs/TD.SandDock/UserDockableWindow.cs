// A small replacement for TD.SandDock's UserDockableWindow (a window that docks in a SandDock layout): a
// plain WinForms UserControl with the members the program calls. Docking at the top or bottom becomes the
// control's Dock; the window counts as open while it is shown in a parent.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TD.SandDock
{
	public enum DockSituation
	{
		Docked
	}

	public enum ContainerDockLocation
	{
		Top,
		Bottom
	}

	public class UserDockableWindow : UserControl
	{
		Rendering.BorderStyle borderStyle;

		public string TabText { get; set; }

		public Image TabImage { get; set; }

		public Guid Guid { get; set; }

		/// <summary>
		/// The control that gets the focus when the window is activated.
		/// </summary>
		public Control PrimaryControl { get; set; }

		public bool IsOpen => Parent != null && Visible;

		/// <summary>
		/// Flat is drawn as a single line, Dialog as a sunken edge.
		/// </summary>
		public new Rendering.BorderStyle BorderStyle
		{
			get { return borderStyle; }
			set
			{
				borderStyle = value;
				base.BorderStyle = value == Rendering.BorderStyle.Flat ? System.Windows.Forms.BorderStyle.FixedSingle : System.Windows.Forms.BorderStyle.Fixed3D;
			}
		}

		public void SetPositionMetaData(DockSituation dockSituation, ContainerDockLocation dockLocation)
		{
			Dock = dockLocation == ContainerDockLocation.Top ? DockStyle.Top : DockStyle.Bottom;
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			if (PrimaryControl != null && PrimaryControl.CanFocus)
				PrimaryControl.Focus();
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			OnDockSituationChanged(e);
		}

		protected virtual void OnDockSituationChanged(EventArgs e)
		{
		}

		protected virtual void OnAutoHidePopupOpened(EventArgs e)
		{
		}

		protected virtual void OnAutoHidePopupClosed(EventArgs e)
		{
		}

		protected virtual void OnClosed(EventArgs e)
		{
		}
	}
}

namespace TD.SandDock.Rendering
{
	public enum BorderStyle
	{
		Flat,
		Dialog
	}
}
