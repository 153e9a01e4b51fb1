/*
 * Sets up the briefing pack variant of the printed output screen. The base class supplies the
 * page, settings and create items, and this class adds a category of include switches above them.
 * Creating the PDF registers the feature use and then builds the briefing pack document from the
 * environment. The file name is fixed once at construction from the document manager's default
 * save name.
 */
#region Using directives

using System.Collections.Generic;

using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

using Android.Views;
using Android.Content;

#endregion

namespace Garvelix.PelroZo.Briefing
{
	class BriefingPackScreen : PrintedOutputScreen
	{
		ApplicationEnvironment environment;
		string filename;

		public BriefingPackScreen(ApplicationEnvironment environment)
			: base(environment.Interface, environment.Options.BriefingPackOptions, environment.Options.EnrouteChartPrintingOptions)
		{
			this.environment = environment;
			this.Title = Properties.LanguageStrings.ButtonCreateBriefingPack;
			// For example, a default save name of 'Trip' gives 'Briefing Pack Trip.pdf'.
			this.filename = "Briefing Pack " + environment.DocumentManagement.GetDefaultFilenameForSaving() + ".pdf";
		}

		protected override string Filename
		{
			get { return this.filename; }
		}

		/// <inheritdoc />
		protected override TableViewItemSource PopulateCore()
		{
			TableViewItemSource result = base.PopulateCore();

			BriefingPackOptions options = this.environment.Options.BriefingPackOptions;
			List<TableViewItem> items = new List<TableViewItem>();
			// Each switch is bound to the options object by a property name string, which must
			// match an Include property exactly.
			items.Add(new TableViewBoundSwitchItem("Pilot Log", options, "IncludePlog"));
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.ButtonEnrouteCharts, options, "IncludeEnrouteCharts"));
			items.Add(new TableViewBoundSwitchItem("Virtual Radar", options, "IncludeVirtualRadar"));
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionAirfieldInformation, options, "IncludeAirfieldInformation"));
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.HeadingWeather, options, "IncludeWeather"));
			items.Add(new TableViewBoundSwitchItem("NOTAM", options, "IncludeNotam"));
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.HeadingFuelWeightBalance, options, "IncludeWeightBalance"));
			TableViewCategory newCategory = new TableViewCategory(null, items);
			// Inserting at index 0 puts the include switches above the base's page settings and
			// Create button. RecordStatistics is called after the insert, once the category list
			// is complete.
			result.Categories.Insert(0, newCategory);
			result.RecordStatistics();

			return result;
		}

		protected override SkyDemonPrintDocument CreatePrintDocument()
		{
			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.CreatedBriefingPack);
			// The base Create runs this before printing, so the feature use is registered on every
			// creation attempt.
			return BriefingPackProduction.CreateBriefingPackDocument(this.environment);
		}
	}
}
