/*
 * Lists a set of plates supplied by the caller as one table section with no heading, with one
 * PlateItem row per plate in the list's order. Tap handling is left to each PlateItem, which
 * receives the displayPlate delegate and the environment, and the georeference button is always
 * hidden.
 */
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// A screen listing a given set of plates.
    /// </summary>
    class CachedPlateListScreen : SimpleTableViewController
    {
        private ApplicationEnvironment environment;
        /// <summary>
        /// Kept as passed in by the caller; this screen never adds or removes plates.
        /// </summary>
        private List<AirfieldPlate> plates;
        private DisplayPlateDelegate displayPlate;

        /// <summary>
        /// Create a new CachedPlateListScreen instance.
        /// </summary>
        public CachedPlateListScreen(Context context, ApplicationEnvironment environment, List<AirfieldPlate> plates, DisplayPlateDelegate displayPlate)
            : base(context)
        {
            this.environment = environment;
            this.plates = plates;
            this.displayPlate = displayPlate;
            Title = LanguageStrings.WindowPlates;
        }

        protected override TableViewItemSource PopulateCore()
        {
            List<TableViewCategory> categories = new List<TableViewCategory>();
            List<TableViewItem> items = new List<TableViewItem>();

            // The list is read each time PopulateCore runs, so an empty list gives a section with
            // no rows.
            foreach (AirfieldPlate plate in plates)
                items.Add(new PlateItem(displayPlate, environment, plate, PlateGeorefButtonBehaviour.AlwaysHide, true));

            categories.Add(new TableViewCategory(null, items));

            return new TableViewItemSource(categories);
        }
    }
}
