/*
 * Builds the screen that exports a saved flight log as a debriefing pack PDF. It extends the
 * shared printed-output screen with two switches, for the chart and the virtual radar, that are
 * bound to the stored debriefing pack options. When printing starts, it records the feature use
 * and asks the pack production code for the document.
 */
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Analysis
{
	class DebriefingPackScreen : PrintedOutputScreen
	{
		private ApplicationEnvironment environment;
		private SavedFlightLog flightLog;

		public DebriefingPackScreen(ApplicationEnvironment environment, SavedFlightLog flightLog)
			: base(environment.Interface, environment.Options.DebriefingPackOptions, null)
		{
			this.environment = environment;
			this.flightLog = flightLog;
			Title = LanguageStrings.ButtonCreateDebriefingPack;
		}

		protected override string Filename
		{
			get
			{
				return "DebriefingPack.pdf";
			}
		}

		protected override TableViewItemSource PopulateCore()
		{
			TableViewItemSource source = base.PopulateCore();

			DebriefingPackOptions options = environment.Options.DebriefingPackOptions;
			List<TableViewItem> items = new List<TableViewItem>();
			// Each switch is bound by property name to the shared options object, so toggling it
			// changes the settings that pack production later reads.
			items.Add(new TableViewBoundSwitchItem("Chart", options, "IncludeChart"));
			items.Add(new TableViewBoundSwitchItem("Virtual Radar", options, "IncludeVirtualRadar"));
			TableViewCategory category = new TableViewCategory(null, items);
			// Inserting at index 0 puts these switches above whatever categories the base screen
			// supplied.
			source.Categories.Insert(0, category);

			source.RecordStatistics();
			return source;
		}

		protected override PelroZoPrintDocument CreatePrintDocument()
		{
			// The use is recorded before the document is built, so it is counted even if building
			// the document fails.
			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.CreatedDebriefingPack);
			return DebriefingPackProduction.CreateDebriefingPackDocument(environment, flightLog);
		}
	}
}
