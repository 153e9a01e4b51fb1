/*
 * Menu entry captioned with an entity's short form plus " Info". When activated, it shows the
 * entity's long text as a dismissable message on the map's parent flight display.
 */
using System;
using Garvelix.PelroZo.UI;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
	internal class InspectMenuItem : MenuItem
	{
		private ApplicationEnvironment environment;
		private Entity entity;

		public InspectMenuItem(ApplicationEnvironment environment, Entity entity)
		{
			this.environment = environment;
			this.entity = entity;

			string header = entity.ToString(EntityInformationFormattingType.Short) + " Info";

			this.Text = header;
		}

		protected override void OnActivate(EventArgs e)
		{
			base.OnActivate(e);

			string header;
			string message;
			StripEntityInformation(
				this.entity.ToString(EntityInformationFormattingType.Long),
				out header, out message);
			((Navigation.FlightDisplay)this.environment.Interface.Map.Parent).ShowDismissableMessage(
				header, message);
		}

		/// <summary>
		/// Splits at the first CRLF and skips its two characters, so "A\r\nB\r\nC" gives header "A"
		/// and message "B\r\nC". Text without a CRLF becomes the whole header, with an empty
		/// message.
		/// </summary>
		public static void StripEntityInformation(string information, out string header, out string message)
		{
			int e = information.IndexOf("\r\n");
			if (e == -1)
			{
				header = information;
				message = String.Empty;
				return;
			}

			header = information.Substring(0, e);
			message = information.Substring(e + 2);
		}
	}
}
