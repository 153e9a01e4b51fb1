/*
 * Builds a single untitled table of instrument settings whose rows edit an InstrumentOptions
 * object by property name. Four switches bind to boolean properties, and an enum row picks the
 * track display type from two values paired with readable names.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
    class InstrumentsMenu : SimpleTableViewController
    {
        private Instruments.InstrumentOptions instrumentOptions;

        public InstrumentsMenu(Context context, Instruments.InstrumentOptions instrumentOptions)
            : base(context) 
        {
            this.instrumentOptions = instrumentOptions;
            Title = LanguageStrings.MenuInstruments;
        }

        protected override TableViewItemSource PopulateCore()
        {
            List<TableViewCategory> categories = new List<TableViewCategory>();

            var instrumentItems = new List<TableViewItem>();
            // The property name string must match a property on instrumentOptions exactly, because
            // the item reads and writes it through that name.
            instrumentItems.Add(new TableViewBoundSwitchItem(
                LanguageStrings.CheckShowWind,
                instrumentOptions, "ShowWind"
            ));
            instrumentItems.Add(new TableViewBoundSwitchItem(
                LanguageStrings.CheckShowTrack,
                instrumentOptions, "ShowTrack"
            ));
            instrumentItems.Add(new TableViewBoundSwitchItem(
                LanguageStrings.CheckShowDirectionIndicator,
                instrumentOptions, "ShowDirectionIndicator"
            ));
            // This row is labelled with the virtual radar string but bound to ShowEnrouteFeatures.
            instrumentItems.Add(new TableViewBoundSwitchItem(
                LanguageStrings.CheckShowVirtualRadar,
                instrumentOptions, "ShowEnrouteFeatures"
            ));

            // types and names are parallel arrays: names[i] is the text shown for types[i], so
            // both lists must keep the same order and length.
            object[] types = new object[] {
                Instruments.TrackDisplayType.DegreesMagnetic,
                Instruments.TrackDisplayType.DegreesTrue,
            };
            string[] names = new string[] {
                GetFriendlyTrackDisplay(Instruments.TrackDisplayType.DegreesMagnetic),
                GetFriendlyTrackDisplay(Instruments.TrackDisplayType.DegreesTrue),
            };
            instrumentItems.Add(new TableViewEnumItem2(this, "Track Display", instrumentOptions, "TrackDisplayType", types, names)
            {
                Style = TableCellLayout.Value1
            });

            categories.Add(new TableViewCategory(null, instrumentItems));
            return new TableViewItemSource(categories);
        }

        /// <summary>
        /// Any TrackDisplayType without a case here throws NotSupportedException. A new value added
        /// to the arrays above therefore needs a matching case.
        /// </summary>
        private string GetFriendlyTrackDisplay(Instruments.TrackDisplayType type)
        {
            switch (type)
            {
                case Instruments.TrackDisplayType.DegreesTrue:
                    return "Degrees True";
                case Instruments.TrackDisplayType.DegreesMagnetic:
                    return "Degrees Magnetic";
            }

            throw new NotSupportedException();
        }

    }
}
