/*
 * Shows a single "Levels" section whose two rows switch the shared flight plan generation options
 * between VFR and planned levels. Tapping either row writes the flag and rebuilds the table so the
 * checkmark moves.
 */
using System.Collections.Generic;
using Android.Graphics;
using Android.Widget;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
  /// <summary>
  /// Implements a flight planning options screen for Android.
  /// </summary>
  class FlightPlanGenerationOptionsScreen : SimpleTableViewController
  {
    private FlightPlanGenerationOptions options;

    /// <summary>
    /// Creates a flight planning options screen.
    /// </summary>
    public FlightPlanGenerationOptionsScreen(FlightPlanGenerationOptions options)
    {
      this.options = options;
      this.Title = LanguageStrings.ButtonOptions;
    }
    
    protected override TableViewItemSource PopulateCore()
    {
      List<TableViewCategory> superCategory = new List<TableViewCategory>();
      List<TableViewItem> items = new List<TableViewItem>();
      items.Add(new TableViewItem("Specify VFR")
      {
        Accessory = options.UseVfrOnFlightplans ? TableCellAccessory.Checkmark : TableCellAccessory.None,
      });
      // The handler is attached through the last list entry, which is the row just added. This row
      // is checked when UseVfrOnFlightplans is true and the next row when it is false, so exactly
      // one of the two carries a checkmark.
      items[items.Count - 1].Clicked += (o, e) => { this.SetUseVfr(true); };
      
      items.Add(new TableViewItem("Specify planned levels")
      {
        Accessory = options.UseVfrOnFlightplans ? TableCellAccessory.None : TableCellAccessory.Checkmark,
      });
      items[items.Count - 1].Clicked += (o, e) => { this.SetUseVfr(false); };

      superCategory.Add(new TableViewCategory(
        "Levels",
        items));

      return new TableViewItemSource(superCategory);
    }

    private void SetUseVfr(bool value)
    {
      this.options.UseVfrOnFlightplans = value;
      // Repopulating is what moves the checkmark, since the accessories are computed only in
      // PopulateCore.
      this.Populate();
    }
  }
}
