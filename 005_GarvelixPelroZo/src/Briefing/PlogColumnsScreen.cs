/*
 * Builds a table of on/off switches, one per optional plog column. Each switch is bound by
 * property name to the PlogColumnOptions passed in, so toggling it writes straight to that object.
 * The screen holds no other state, and the caller sees changes through the same options instance
 * it supplied.
 */
using System.Collections.Generic;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
    internal class PlogColumnsScreen : SimpleTableViewController
    {
        private PlogColumnOptions options;

        public PlogColumnsScreen(PlogColumnOptions options)
        {
            this.options = options;

            this.Title = LanguageStrings.ButtonColumns;
        }

        /// <summary>
        /// Builds the rows when the base table populates, putting all twelve switches in one
        /// category with no heading. Each string must match a property name on PlogColumnOptions
        /// exactly or the binding has nothing to write to; for example, the cruise speed switch
        /// binds to ShowPlannedCruisePower.
        /// </summary>
        protected override TableViewItemSource PopulateCore()
        {
            var categories = new List<TableViewCategory>();

            var items = new List<TableViewItem>();
            items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowRNavVectors, options, "ShowRNav"));
            items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowPosition, options, "ShowPosition"));
            items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowPlannedCruiseLevel, options, "ShowPlannedCruiseLevel"));
            items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowPlannedCruiseSpeed, options, "ShowPlannedCruisePower"));
            items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowTrueTrack, options, "ShowTrueTrack"));
            items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowMagneticTrack, options, "ShowMagTrack"));
            items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowWind, options, "ShowWind"));
            items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowGroundspeed, options, "ShowGroundSpeed"));
            items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowCumulativeDistance, options, "ShowCumulativeDistance"));
            items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowCumulativeTime, options, "ShowCumulativeTime"));
            items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowETAAndATA, options, "ShowEtaAta"));
            items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowFuelRemaining, options, "ShowFuelRemaining"));
            categories.Add(new TableViewCategory(null, items));

            return new TableViewItemSource(categories);
        }
    }
}
