/*
 * Shows three switches for an EmergencyRadio, each bound to the member of er named by its last
 * argument: Uhf, Vhf and Elba. Edits go to er, and the list is built anew each time PopulateCore
 * runs.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
    class EmergencyRadioScreen : SimpleTableViewController
    {
        private EmergencyRadio er;

        /// <summary>
        /// Creates a new EmergencyRadioScreen instance for the given emergency radio.
        /// </summary>
        public EmergencyRadioScreen(Context context, EmergencyRadio er) : base(context)
        {
            this.er = er;
            Title = LanguageStrings.HeadingFlightplanEmergencyRadio;
        }

        protected override TableViewItemSource PopulateCore()
        {
            return new TableViewItemSource(new List<TableViewItem>()
            {
                    new TableViewBoundSwitchItem("UHF", er, "Uhf"),
                    new TableViewBoundSwitchItem("VHF", er, "Vhf"),
                    new TableViewBoundSwitchItem("ELT", er, "Elba")
            });
        }
    }
}
