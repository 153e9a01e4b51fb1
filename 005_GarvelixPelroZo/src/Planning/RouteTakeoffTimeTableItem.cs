/*
 * A table row bound to the journey's TakeoffTime, which shows an unspecified-time label while the
 * value is DateTime.MinValue. The first tap on an unset time fills in a default: now plus 1.5
 * hours in UTC, rounded down to 5 minutes. Every SetDate also moves the atmospheric model's time
 * service to the chosen time, or back to now when the value is cleared. While the row is visible,
 * route and formatting changes refresh its value.
 */
using System;
using Garvelix.PelroZo.UI;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo.Planning
{
  class RouteTakeoffTimeTableItem : TableViewBoundDateTimeItem
  {
    private AtmosphericModelManager atmosphericModel;
    private Journey journey;

    public RouteTakeoffTimeTableItem(AtmosphericModelManager atmosphericModel, Journey journey)
      : base(SettingsScreen.TrimColon(LanguageStrings.LabelTakeoff), journey, "TakeoffTime", true)
    {
      this.atmosphericModel = atmosphericModel;
      this.journey = journey;

      Style = TableCellLayout.Value1;
    }

    protected internal override void OnClicked(EventArgs e)
    {
      if (CurrentValue == DateTime.MinValue)
      {
        DateTime dt = DateTime.UtcNow.AddHours(1.5);
        // Rounds the minutes down to a multiple of 5 and drops seconds; for example, UtcNow
        // 10:07:42 becomes 11:37:42, then 11:35:00.
        dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute / 5 * 5, 0);
        // The constructor above yields an Unspecified kind, so UTC is set again here.
        dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
        SetDate(dt);
      }

      base.OnClicked(e);
    }

    public override void SetDate(DateTime value)
    {
      base.SetDate(value);

      // Keeps the time service in step with the takeoff time. MinValue means no time was given, so
      // the service falls back to now.
      if (value != DateTime.MinValue)
        atmosphericModel.TimeService.SetInspectionTime(value);
      else
        atmosphericModel.TimeService.SetNow();
    }

    protected internal override void OnWillAppear()
    {
      // The arrow is set before base.OnWillAppear runs.
      if (UsePush)
        Accessory = TableCellAccessory.RightArrow;

      base.OnWillAppear();

      // Both handlers are removed in OnDidDisappear; the add and the remove must stay paired.
      journey.RouteChanged += OnDependentItemChanged;
      FormattingOptions.Default.OptionsChanged += OnDependentItemChanged;
    }

    protected override void OnDidDisappear(TableCell oldCell)
    {
      base.OnDidDisappear(oldCell);

      journey.RouteChanged -= OnDependentItemChanged;
      FormattingOptions.Default.OptionsChanged -= OnDependentItemChanged;
    }

    private void OnDependentItemChanged(object sender, EventArgs e)
    {
      NotifyBoundValueChanged();
    }

    protected override string FormatValue(DateTime value)
    {
      if (value == DateTime.MinValue)
        return LanguageStrings.DataUnspecifiedTime;

      return base.FormatValue(value);
    }
  }
}
