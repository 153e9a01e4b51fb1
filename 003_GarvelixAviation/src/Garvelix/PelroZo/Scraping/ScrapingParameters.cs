/*
 * Holds the switches that steer how coordinate groups are built, and collects the warning text
 * that is produced along the way.
 */
using System;

namespace Garvelix.PelroZo.Scraping
{
	class ScrapingParameters
	{
		string warnings;
	
		public ScrapingParameters()
		{
			WarnAboutOpenPolygons = true;
		}
		
		public bool AllowOpenPolygons { get; set; }
		public bool WarnAboutOpenPolygons { get; set; }
		public bool AllowAmbiguousBorderFollowDirections { get; set; }
		
		public string Warnings
		{
			get { return warnings; }
		}
		
		public bool HasWarnings
		{
			get { return !string.IsNullOrEmpty(warnings); }
		}
		
		public void AddWarning(string warning)
		{
			// Warnings stays null until the first warning arrives. Each later warning is joined to
			// the trimmed earlier text with a single space.
			if (string.IsNullOrEmpty(warnings))
				warnings = warning;
			else
				warnings = warnings.Trim() + " " + warning;
		}
	}
}
