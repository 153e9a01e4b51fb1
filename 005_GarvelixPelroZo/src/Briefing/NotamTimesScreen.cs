/*
 * Shows a modal screen for editing the start and finish of the date window used to filter NOTAMs,
 * and writes the change back to the mapping options on save. The constructor copies the current
 * minimum and maximum dates into private fields, and the two date rows built in PopulateCore edit
 * those copies through the MinDate and MaxDate properties, so nothing reaches the options until
 * the save button is pressed. Saving wraps any update in BeginChanges and EndChanges and then
 * closes the modal.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

using Rectangle = System.Drawing.Rectangle;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
    internal class NotamTimesScreen : SimpleTableViewController
    {
        private NotamBriefingOptions notamBriefingOptions;
        private NotamMappingOptions notamMappingOptions;
        private bool allowManualDates;
        private TableViewButton buttonCancel;
        private TableViewButton buttonSave;

        private DateTime minDate;
        private DateTime maxDate;

        private NotamBriefingOptions fakeBriefingOptions;

        public NotamTimesScreen(NotamBriefingOptions notamBriefingOptions, NotamMappingOptions notamMappingOptions, bool allowManualDates)
        {
            this.notamBriefingOptions = notamBriefingOptions;
            this.notamMappingOptions = notamMappingOptions;
            this.allowManualDates = allowManualDates;

            // Working copies of the window. The row edits stay here, so leaving without saving
            // leaves the options untouched.
            this.minDate = notamMappingOptions.MinDate;
            this.maxDate = notamMappingOptions.MaxDate;

            this.fakeBriefingOptions = new NotamBriefingOptions();

            Title = LanguageStrings.WindowNOTAMFiltering;

            buttonSave = new TableViewButton(LanguageStrings.ButtonSaveChanges, OnSaveButtonClick) { Color = SkyDemonColorTable.GreenButtonColor };

            RightButton = buttonSave;
        }

        private void OnSaveButtonClick(object sender, EventArgs e)
        {
            // BeginChanges and EndChanges bracket the update, and the pair runs even when nothing
            // is written.
            notamMappingOptions.BeginChanges();

            if (allowManualDates)
            {
                // New dates are applied only when manual dates are allowed and at least one date
                // differs from the stored value. Saving an unchanged window makes no
                // SetSpecificDates call.
                if (MinDate != notamMappingOptions.MinDate || MaxDate != notamMappingOptions.MaxDate)
                {
                    notamMappingOptions.SetSpecificDates(MinDate, MaxDate, true);
                }
            }

            notamMappingOptions.EndChanges();

            UserInterfaceHelpers.CloseModal();
        }

        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            UserInterfaceHelpers.CloseModal();
        }


        protected override TableViewItemSource PopulateCore()
        {
            List<TableViewCategory> categories = new List<TableViewCategory>();

            // Between dates category
            
            List<TableViewItem> timesItems = new List<TableViewItem>();

            // The strings "MinDate" and "MaxDate" must match the property names below, because the
            // rows bind to them by name. Both rows are disabled when manual dates are not allowed.
            timesItems.Add(new TableViewBoundDateTimeItem(SettingsScreen.TrimColon(LanguageStrings.LabelStart), this, "MinDate", false) { IsEnabled = allowManualDates, UsePush = true });
            timesItems.Add(new TableViewBoundDateTimeItem(SettingsScreen.TrimColon(LanguageStrings.LabelFinish), this, "MaxDate", false) { IsEnabled = allowManualDates, UsePush = true });

            categories.Add(new TableViewCategory(SettingsScreen.TrimColon(LanguageStrings.LabelEffectiveBetween), timesItems));

            // Every item in timesItems is a TableViewBoundDateTimeItem, so the cast here cannot
            // fail.
            foreach (TableViewItem item in timesItems)
            {
                ((TableViewBoundDateTimeItem)item).showAtZero = true;
            }

            return new TableViewItemSource(categories);
        }


        public DateTime MinDate
        {
            get { return minDate; }
            set { minDate = value; }
        }


        public DateTime MaxDate
        {
            get { return maxDate; }
            set { maxDate = value; }
        }
    }
}
