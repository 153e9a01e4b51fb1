/*
 * Dockable window that holds an ApplicationEnvironment, set once, and stays attached to it only
 * while the window is open. Each popup, close, dock or visibility event recomputes IsWindowOpen
 * from IsOpen. Its setter calls the attach or detach hook only when the state actually changes and
 * an environment exists, and swallows any exception the hook throws.
 */
using System;
using System.ComponentModel;
using TD.SandDock;

namespace Garvelix.PelroZo.UI
{
	class EnvironmentWindow : UserDockableWindow
	{
		private ApplicationEnvironment environment;
		bool isWindowOpen;

		#region SetEnvironment

		public void SetEnvironment(ApplicationEnvironment environment)
		{
			// Once an environment is stored, later calls are ignored.
			if (this.environment == null)
			{
				this.environment = environment;
				Enabled = true;
				// If the window opened before the environment arrived, the open transition has
				// already passed, so attach here.
				if (IsWindowOpen) AttachToEnvironment();
			}
		}

		#endregion
		#region IsWindowOpen

		protected bool IsWindowOpen
		{
			get
			{
				return isWindowOpen;
			}
			set
			{
				if (value != isWindowOpen)
				{
					isWindowOpen = value;

					if (environment == null)
						return;

					try
					{
						if (IsWindowOpen) AttachToEnvironment();
						else DetachFromEnvironment();
					}
					catch {
					}
				}
			}
		}

		#endregion

		#region Event Overrides

		protected override void OnAutoHidePopupClosed(EventArgs e)
		{
			base.OnAutoHidePopupClosed(e);

			IsWindowOpen = IsOpen;
		}

		protected override void OnAutoHidePopupOpened(EventArgs e)
		{
			base.OnAutoHidePopupOpened(e);

			IsWindowOpen = IsOpen;
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			IsWindowOpen = IsOpen;
		}

		protected override void OnDockSituationChanged(System.EventArgs e)
		{
			base.OnDockSituationChanged(e);

			IsWindowOpen = IsOpen;
		}


		protected override void OnVisibleChanged(System.EventArgs e)
		{
			base.OnVisibleChanged(e);

			IsWindowOpen = IsOpen;
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);

			// Until SetEnvironment runs, the window loads disabled.
			if (!DesignMode)
				Enabled = Environment != null;
		}

		#endregion
		#region Environment

		[DefaultValue(null)]
		public ApplicationEnvironment Environment
		{
			get
			{
				return this.environment;
			}
		}

		#endregion

		#region AttachToEnvironment

		protected virtual void AttachToEnvironment() { }

		#endregion
		#region DetachFromEnvironment

		protected virtual void DetachFromEnvironment() { }

		#endregion
	}
}
