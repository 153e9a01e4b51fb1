/*
 * Edits a Dinghies object through four bound rows: steppers for number and capacity, a switch for
 * cover and a text field for colour. Each row receives d and a member name, so edits go to d
 * rather than to any field of this screen.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Planning
{
    class DinghiesScreen : SimpleTableViewController
    {
        private Dinghies d;

        /// <summary>
        /// Creates a new DinghiesScreen instance for the given dinghies.
        /// </summary>
        public DinghiesScreen(Context context, Dinghies d) : base(context)
        {
            this.d = d;
            Title = LanguageStrings.HeadingFlightplanDinghies;
        }

        protected override TableViewItemSource PopulateCore()
        {
            List<TableViewItem> items = new List<TableViewItem>()
            {
                            new TableViewBoundStepperItem(SettingsScreen.TrimColon(LanguageStrings.LabelNumber), double.MinValue, double.MaxValue, 1, d, "Number"),
                            new TableViewBoundStepperItem(SettingsScreen.TrimColon(LanguageStrings.LabelCapacity), double.MinValue, double.MaxValue, 1, d, "Capacity"),
                            new TableViewBoundSwitchItem(SettingsScreen.TrimColon(LanguageStrings.LabelCovered), d, "Cover")
            };

            var colourItem = new TableViewBoundTextFieldItem(SettingsScreen.TrimColon(LanguageStrings.LabelColour), d, "Colour")
            {  Style = TableCellLayout.Value1
            };

            // OR-ing keeps the field's existing input flags and adds capital-letter entry.
            colourItem.InputType |= Android.Text.InputTypes.TextFlagCapCharacters;

            items.Add(colourItem);

            return new TableViewItemSource(items);
        }
    }
}
