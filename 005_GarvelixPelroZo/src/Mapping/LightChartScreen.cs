/*
 * Builds a settings list with one unnamed section of three switches for roads, railways and
 * instrument reporting points. The railway and reporting-point switches bind by property name
 * straight to the current mapping options. The roads switch binds to this screen's ShowRoads
 * property, which turns a boolean into the RoadSelection setting.
 */
using System.Collections.Generic;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping;

internal class LightChartScreen : SimpleTableViewController
{
	private ApplicationEnvironment environment;
	private Options options;
	private MapOptions mapOptions;

	public LightChartScreen(ApplicationEnvironment environment)
	{
		this.environment = environment;
		options = environment.Options;
		mapOptions = environment.Interface.MapController.MapOptions;
		Title = LanguageStrings.HeadingMapping;
	}

	/// <summary>
	/// Reads true only when RoadSelection is All. Writing false sets None, so any selection other
	/// than All shows as off.
	/// </summary>
	public bool ShowRoads
	{
		get
		{
			return environment.Options.MappingOptions.CurrentMappingOptions.RoadSelection == RoadSelection.All;
		}

		set
		{
			if (value)
			{
				environment.Options.MappingOptions.CurrentMappingOptions.RoadSelection = RoadSelection.All;
			}
			else
			{
				environment.Options.MappingOptions.CurrentMappingOptions.RoadSelection = RoadSelection.None;
			}
		}
	}

	protected override TableViewItemSource PopulateCore()
	{
		List<TableViewCategory> categories = [];
		List<TableViewItem> items;

		MappingOptions options = this.options.MappingOptions;

		items = [];
		items.Add(new TableViewBoundSwitchItem(LanguageStrings.ButtonMapFeaturesRoads, this, "ShowRoads"));
		items.Add(new TableViewBoundSwitchItem(LanguageStrings.ButtonMapFeaturesRailways, options.CurrentMappingOptions, "ShowRailways"));
		items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionAirwaysReportingPoints, options.CurrentMappingOptions, "ShowInstrumentReportingPoints"));
		categories.Add(new TableViewCategory(null, items));
		
		return new TableViewItemSource(categories);
	}
}
