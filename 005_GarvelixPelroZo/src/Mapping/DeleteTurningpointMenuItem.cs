/*
 * Context-menu entry that deletes one turningpoint from the journey that owns it. Activation runs
 * the base handling first, then deletes; a turningpoint with no journey is left alone, so
 * activation then does nothing more.
 */
using System;
using Garvelix.PelroZo.UI;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Mapping
{
	internal class DeleteTurningpointMenuItem : MenuItem
	{
		private ApplicationEnvironment environment;
		private Turningpoint turningpoint;

		public DeleteTurningpointMenuItem(ApplicationEnvironment environment, Turningpoint turningpoint)
		{
			this.environment = environment;
			this.turningpoint = turningpoint;
			this.Text = LanguageStrings.ButtonRemoveWaypoint;
		}

		protected override void OnActivate(EventArgs e)
		{
			base.OnActivate(e);

			if (this.turningpoint.Journey != null)
				this.turningpoint.Journey.DeleteTurningpoint(turningpoint, true);
		}
	}
}
