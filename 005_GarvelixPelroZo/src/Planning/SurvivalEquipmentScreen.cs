/*
 * Shows four switches for a SurvivalEquipment object, one for each environment type: Polar,
 * Desert, Maritime and Jungle. Each switch is bound to the member of se with the same name as its
 * label, so these strings must match those members.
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
    class SurvivalEquipmentScreen : SimpleTableViewController
    {
        private SurvivalEquipment se;

        /// <summary>
        /// Creates a new SurvivalEquipmentScreen instance for the given survival equipment.
        /// </summary>
        public SurvivalEquipmentScreen(Context context, SurvivalEquipment se) : base(context)
        {
            this.se = se;
            Title = LanguageStrings.HeadingFlightplanSurvivalEquipment;    
        }

        protected override TableViewItemSource PopulateCore()
        {
            // The labels are fixed English text and are not taken from LanguageStrings.
            return new TableViewItemSource(new List<TableViewItem>()
            {
                    new TableViewBoundSwitchItem("Polar", se, "Polar"),
                    new TableViewBoundSwitchItem("Desert", se, "Desert"),
                    new TableViewBoundSwitchItem("Maritime", se, "Maritime"),
                    new TableViewBoundSwitchItem("Jungle", se, "Jungle")
        });
        }
    }
}
