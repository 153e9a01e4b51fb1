/*
 * Builds one untitled table section of three steppers that edit a TimeAnimationOptions object:
 * minutes of past data, minutes of future data, and playback speed.
 */
using System.Collections.Generic;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
    internal class TimeAnimationScreen : SimpleTableViewController
    {
        private TimeAnimationOptions options;

        public TimeAnimationScreen(TimeAnimationOptions options)
        {
            this.options = options;
            Title = LanguageStrings.ButtonAnimationOptions;
        }

        protected override TableViewItemSource PopulateCore()
        {
            List<TableViewCategory> categories = new List<TableViewCategory>();
            List<TableViewItem> items = new List<TableViewItem>();
            // Both minute steppers run from 0 to 600 in steps of 15, and each names its options
            // member by a plain string.
            items.Add(new TableViewBoundStepperItem(LanguageStrings.HeadingPastMinutes, 0, 600, 15, options, "PastMinutes"));
            items.Add(new TableViewBoundStepperItem(LanguageStrings.HeadingFutureMinutes, 0, 600, 15, options, "FutureMinutes"));
            // Speed runs from 300 to 3000 in steps of 100, and the format string shows a value of
            // 300 as "300x".
            items.Add(new TableViewBoundStepperItem(SettingsScreen.TrimColon(LanguageStrings.LabelSpeed), 300, 3000, 100, options, "Speed") { FormatString = "{0:f0}x" });
            categories.Add(new TableViewCategory(null, items));
            return new TableViewItemSource(categories);
        }
    }
}
