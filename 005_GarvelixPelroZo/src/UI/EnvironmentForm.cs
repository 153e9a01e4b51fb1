/*
 * Base form that is enabled only while an ApplicationEnvironment is set; the Environment setter
 * detaches the old one, stores the new one, then attaches it, calling the subclass hooks in that
 * order.
 */
using System;
using System.Windows.Forms;

namespace Garvelix.PelroZo.UI
{
	class EnvironmentForm : Form
	{
		private ApplicationEnvironment environment;

		public EnvironmentForm()
		{
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Forms hosted in the designer stay enabled.
			if (!DesignMode)
				Enabled = Environment != null;
		}
		
		public ApplicationEnvironment Environment
		{
			get
			{
				return this.environment;
			}
			set
			{
				if (value != environment)
				{
					if (environment != null) DetachFromEnvironment();
					environment = value;
					if (environment != null) AttachToEnvironment();
					Enabled = Environment != null;
				}
			}
		}

		protected virtual void AttachToEnvironment() { }
		protected virtual void DetachFromEnvironment() { }
	}
}
