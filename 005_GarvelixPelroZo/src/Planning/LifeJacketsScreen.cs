/*
 * Shows four switches for a LifeJackets object, each bound to the member of lj named by its last
 * argument: Light, Fluorescent, Uhf and Vhf. The rows form one list with fixed English labels, and
 * each switch edits lj directly.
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
    class LifeJacketsScreen : SimpleTableViewController
    {
        private LifeJackets lj;

        /// <summary>
        /// Creates a new LifeJacketsScreen instance for the given life jackets.
        /// </summary>
        public LifeJacketsScreen(Context context, LifeJackets lj) : base (context)
        {
            this.lj = lj;
            Title = LanguageStrings.HeadingFlightplanLifeJackets;
        }

        protected override TableViewItemSource PopulateCore()
        {
            // The rows appear on screen from top to bottom in this order.
            return new TableViewItemSource(new List<TableViewItem>()
            {
                new TableViewBoundSwitchItem("Light", lj, "Light"),
                new TableViewBoundSwitchItem("Fluorescent", lj, "Fluorescent"),
                new TableViewBoundSwitchItem("UHF", lj, "Uhf"),
                new TableViewBoundSwitchItem("VHF", lj, "Vhf")
            });
        }
    }
}
