/*
 * Carries the options for polygon scraping and gathers the warnings raised while grouping
 * coordinates into one string.
 */
using System;

namespace Garvelix.PelroZo.Scraping
{
	class ScrapingParameters
	{
		private string warnings=null;

		public ScrapingParameters()
		{
			// The two Allow options start false; only the open-polygon warning starts on.
			this.WarnAboutOpenPolygons = true;
		}

		public bool AllowOpenPolygons { get; set; }
		public bool WarnAboutOpenPolygons { get; set; }
		public bool AllowAmbiguousBorderFollowDirections { get; set; }
		public string Warnings { get { return this.warnings; } }

		public bool HasWarnings
		{
			get
			{
				return this.warnings != null && this.warnings.Length != 0;
			}
		}

		public void AddWarning(string warning)
		{
			// Stays null until the first warning. Later warnings are joined with one space, as in
			// "No coordinates found. Polygon was not closed."
			if (this.warnings == null || this.warnings.Length == 0)
				this.warnings = warning;
			else
				this.warnings = this.warnings.Trim() + " " + warning;
		}
	}
}
