/*
 * Shows one leg of a journey as a table: editable route level, cruise profile and level-change
 * timing, plus read-only distance, time, minimum safe altitude, track and heading. Previous and
 * Next toolbar buttons move the current leg through the journey's leg list by index. Each move
 * retitles the screen, updates the button states and repopulates. The leg's Journey and Trip must
 * be set; both the constructor and PopulateCore throw ArgumentNullException otherwise.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
  internal class LegPropertiesTableView : SimpleTableViewController
  {
    private RhumbLineLeg leg;
    private WaypointManager waypointManager;
    private TableViewButton previousButton;
    private TableViewButton nextButton;

    /// <summary>
    /// Uses the current activity as the context.
    /// </summary>
    public LegPropertiesTableView(RhumbLineLeg leg, WaypointManager waypointManager)
      : this(UserInterfaceHelpers.CurrentActivity, leg, waypointManager)
    {
    }

    public LegPropertiesTableView(Context context, RhumbLineLeg leg, WaypointManager waypointManager)
      : base(context)
    {
      if (leg.Journey == null)
        throw new ArgumentNullException("leg.Journey");
      if (leg.Journey.Trip == null)
        throw new ArgumentNullException("leg.Journey.Trip");

      this.leg = leg;
      this.waypointManager = waypointManager;
      previousButton = new TableViewButton(LanguageStrings.ButtonPrevious, new EventHandler(OnPreviousButtonClicked));
      nextButton = new TableViewButton(LanguageStrings.ButtonNext, new EventHandler(OnNextButtonClicked));
      UpdateWindowForLeg();
            
      // Both buttons are right-aligned and Next is added first; their on-screen order depends on
      // how the toolbar places right-aligned buttons.
      nextButton.GetToolBarButton(this.Context).Alignment = ToolBarButtonAlignment.Right;
      previousButton.GetToolBarButton(this.Context).Alignment = ToolBarButtonAlignment.Right;
      ToolBar.AddButton(nextButton.GetToolBarButton(this.Context));
      ToolBar.AddButton(previousButton.GetToolBarButton(this.Context));
    }

    void OnPreviousButtonClicked(object sender, EventArgs e)
    {
      // The position is looked up in the list on every click rather than stored.
      int index = leg.Journey.Legs.IndexOf(leg);
      // On the first leg (index 0) the click does nothing.
      if (index > 0)
      {
        leg = leg.Journey.Legs[index - 1];
        UpdateWindowForLeg();
        this.Populate();
      }
    }

    void OnNextButtonClicked(object sender, EventArgs e)
    {
      int index = leg.Journey.Legs.IndexOf(leg);
      // For example, with 3 legs, index 2 is the last and the click does nothing.
      if (index < leg.Journey.Legs.Count - 1)
      {
        leg = leg.Journey.Legs[index + 1];
        UpdateWindowForLeg();
        this.Populate();
      }
    }

    void UpdateWindowForLeg()
    {
      this.Title = waypointManager.GetPositionName(leg.Start) + " - " + waypointManager.GetPositionName(leg.Finish);

      // For example, with 3 legs: index 0 disables Previous, index 2 disables Next, and index 1
      // enables both.
      int index = leg.Journey.Legs.IndexOf(leg);
      previousButton.Enabled = (index > 0);
      nextButton.Enabled = (index < leg.Journey.Legs.Count - 1);
    }

    /// <summary>
    /// Stops the first row, the route level item, from taking focus automatically.
    /// </summary>
    public override bool AutoFocusFirstItem
    {
      get { return false; }
    }

    protected override TableViewItemSource PopulateCore()
    {
      // Checked again because the navigation buttons can change the leg after construction.
      if (leg.Journey == null)
        throw new ArgumentNullException("leg.Journey");
      if (leg.Journey.Trip == null)
        throw new ArgumentNullException("leg.Journey.Trip");

      List<TableViewCategory> superCategory = new List<TableViewCategory>();
      List<TableViewItem> items = new List<TableViewItem>();
      items.Add(new RouteLevelTableItem(this.leg));
      // The speed row is left out for a placeholder aircraft, so the first section then has two
      // rows.
      if (leg.Journey.Trip.Aircraft.IsPlaceholder == false)
      items.Add(new LegSpeedTableItem(this.leg));

      // Leg properties
      object[] directionValues = new object[] { AltitudeChangeDirection.Beginning, AltitudeChangeDirection.End };
      // Parallel arrays: Beginning is shown with the before-leg-starts text and End with the
      // after-leg-starts text, bound by name to the leg's AltitudeChangeDirection.
      string[] directionText = new[] { LanguageStrings.ButtonBeforeLegStarts, LanguageStrings.ButtonAfterLegStarts };
      items.Add(new TableViewEnumItem2(this, SettingsScreen.TrimColon(LanguageStrings.LabelLevelChange), this.leg, "AltitudeChangeDirection", directionValues, directionText));
      superCategory.Add(new TableViewCategory(null, items));

      LegModelBase legModel = leg.Journey.GetLegModel(this.leg);

      // Leg length and time
      items = new List<TableViewItem>();
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelDistance), FormattingOptions.Default.FormatDistance(leg.Distance)) { Style = TableCellLayout.Value1 });
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelTime), FormattingOptions.Default.FormatTimeSpan(leg.Journey.GetLegModel(leg).Time)) { Style = TableCellLayout.Value1 });
      // NaN marks an unknown minimum safe altitude, and the row is then left out.
      if (double.IsNaN(this.leg.Msa) == false)
        items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelMinSafeAlt), FormattingOptions.Default.FormatVerticalDistance(leg.Msa)) { Style = TableCellLayout.Value1 });

      // Track & heading
      string trackText = FormattingOptions.Default.FormatAngle(legModel.TrueTrack) + "T, " + FormattingOptions.Default.FormatAngle(legModel.MagneticTrack) + "M";
      // Track and heading each show the true value tagged T followed by the magnetic value tagged
      // M, both taken from the leg model.
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelTrack), trackText) { Style = TableCellLayout.Value1 });
      string headingText = FormattingOptions.Default.FormatAngle(legModel.TrueHeading) + "T, " + FormattingOptions.Default.FormatAngle(legModel.MagneticHeading) + "M";
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelHeading), headingText) { Style = TableCellLayout.Value1 });
      superCategory.Add(new TableViewCategory(null, items));

      return new TableViewItemSource(superCategory);
    }
  }
}
