/*
 * Builds a settings screen with one category of switches that show or hide kinds of airfield, plus
 * a choice of how airfields are labelled. Each item receives an options object and the name of a
 * property on it, so the screen itself holds no option values.
 */
using System.Collections.Generic;

using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
    class MapLayersAirfieldsScreen : SimpleTableViewController
    {
        /// <summary>
        /// Its CurrentMappingOptions is read each time PopulateCore builds the table, not when the
        /// screen is constructed.
        /// </summary>
        private MappingOptions mappingOptions;

        public MapLayersAirfieldsScreen(MappingOptions mappingOptions)
            : base(UserInterfaceHelpers.CurrentActivity)
        {
            this.mappingOptions = mappingOptions;

            Title = LanguageStrings.HeadingAirfields;
        }

        protected override TableViewItemSource PopulateCore()
        {
            var categories = new List<TableViewCategory>();

            var generalCategoryItems = new List<TableViewItem>();
            // Property names are passed as strings, so renaming a property on the options class
            // must be matched here.
            generalCategoryItems.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionHeliports, mappingOptions.CurrentMappingOptions, "ShowHeliports"));
            generalCategoryItems.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionGliderAirfields, mappingOptions.CurrentMappingOptions, "ShowGliderAirfields"));
            generalCategoryItems.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionMicrolightAirfields, mappingOptions.CurrentMappingOptions, "ShowMicrolightAirfields"));
            generalCategoryItems.Add(new TableViewBoundSwitchItem("Seaplane Bases", mappingOptions.CurrentMappingOptions, "ShowSeaplaneAirfields"));
            generalCategoryItems.Add(new TableViewBoundSwitchItem("Disused Airfields", mappingOptions.CurrentMappingOptions, "ShowDisusedAirfields"));
            generalCategoryItems.Add(new TableViewBoundSwitchItem("Non-ICAO Airfields", mappingOptions.CurrentMappingOptions, "ShowNonIcaoAirfields"));
            // values and strings are parallel arrays: index 0 pairs NameOnly with "Name Only", so
            // their order must stay aligned.
            object[] values = new object[] { AirfieldLabellingType.NameOnly, AirfieldLabellingType.IdentifierAndName, AirfieldLabellingType.IdentifierOnly };
            string[] strings = new string[] { "Name Only", "Identifier and Name", "Identifier" };
            // This item is handed the EntityLabelling object rather than the options object
            // itself, and names its AirfieldLabelling property.
            generalCategoryItems.Add(new TableViewEnumItem2(this, "Airfield Labels", mappingOptions.CurrentMappingOptions.EntityLabelling, "AirfieldLabelling", values, strings));

            categories.Add(new TableViewCategory(null, generalCategoryItems));

            return new TableViewItemSource(categories);
        }
    }
}
