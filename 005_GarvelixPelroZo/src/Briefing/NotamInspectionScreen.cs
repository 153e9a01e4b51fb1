/*
 * Builds a read-only table screen that describes one NOTAM, titled "NOTAM: " plus its subject from
 * NotamInterpretation. PopulateCore fills four untitled categories in display order: the free-text
 * body, the validity timings, the vertical and horizontal limits with Q codes, and the reference
 * identifier. The timing rows come from the public static AddNotamTimings, which only appends to a
 * list the caller supplies, so it can run without an instance of this screen.
 */
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing;

internal class NotamInspectionScreen : SimpleTableViewController
{
    // NOTAM we are profiling.
    private readonly Notam notam;

    /// <summary>
    /// Creates a new NotamInspectionScreen.
    /// </summary>
    /// <param name="notam">NOTAM.</param>
    public NotamInspectionScreen(Notam notam)
    {
        this.notam = notam;
        this.Title = "NOTAM: " + NotamInterpretation.GetNotamSubject(notam);
    }

    public static void AddNotamTimings(List<TableViewItem> items, Notam notam)
    {
        // The Start row is always added. The Value2 layout is used for every label-and-value row
        // in this screen.
        items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelStart), FormattingOptions.Default.FormatDateTime(notam.EffectiveDate)) { Style = TableCellLayout.Value2 });
        // A NOTAM with no until date is shown as "Permanent". Otherwise the until date is
        // formatted, and " (Estimated)" is appended when UntilEstimated is set.
        if (!notam.HasUntilDate)
        {
            items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelFinish), "Permanent") { Style = TableCellLayout.Value2 });
        }
        else
        {
            // UNTIL and EST options.
            string time = FormattingOptions.Default.FormatDateTime(notam.UntilDate);
            if (notam.UntilEstimated)
            {
                time += " (Estimated)";
            }

            items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelFinish), time) { Style = TableCellLayout.Value2 });
        }

        // The Schedule row appears only when ItemD has text. A null or empty ItemD adds no row, so
        // the timings category can hold just two rows.
        if (!string.IsNullOrEmpty(notam.ItemD))
        {
            items.Add(new EntityDetailItem("Schedule", notam.ItemD));
        }
    }

    /// <inheritdoc />
    protected override TableViewItemSource PopulateCore()
    {
        // Create basic table view.
        string temp;
        // Every category is created with a null header, so sections are told apart only by
        // grouping, and the order of the Add calls below is the order on screen.
        List<TableViewCategory> categories = [];
        List<TableViewItem> items;

        // Description.
        items = [];
        // The body text from ItemE goes through Notam.FixNewlines before display.
        items.Add(new TableViewTextItem(Notam.FixNewlines(this.notam.ItemE)));
        categories.Add(new TableViewCategory(null, items));

        // Timings.
        items = [];
        AddNotamTimings(items, this.notam);
        categories.Add(new TableViewCategory(null, items));

        // Limits and Scope.
        items = [];
        // The lower and upper flight levels are cast to int and combined with ItemF and ItemG into
        // a VerticalGeometry, whose ToString becomes the Vertical row.
        VerticalGeometry vg = Notam.CreateNotamVerticalGeometry((int)this.notam.LowerFlightLevel, (int)this.notam.UpperFlightLevel, this.notam.ItemF, this.notam.ItemG);
        items.Add(new TableViewDetailItem(LanguageStrings.LabelVertical, vg.ToString()) { Style = TableCellLayout.Value2 });
        // The Horizontal row reads as "<radius> from <position>", with the position in
        // degrees-minutes form under the invariant culture.
        temp = FormattingOptions.Default.FormatDistance((double)this.notam.Radius) + " from " + this.notam.Position.ToStringDm(CultureInfo.InvariantCulture, 0);
        items.Add(new TableViewDetailItem(LanguageStrings.LabelHorizontal, temp) { Style = TableCellLayout.Value2 });
        // Code1 and Code2 are joined with no separator, then traffic, purpose and Scope2 follow,
        // separated by ", ".
        temp = this.notam.Code1 + this.notam.Code2 + ", " + NotamSerialization.FormatTraffic(this.notam.Traffic) + ", " + NotamSerialization.FormatPurpose(this.notam.Purpose) + ", " + NotamSerialization.FormatScope(this.notam.Scope2);
        items.Add(new TableViewDetailItem("Q Codes", temp) { Style = TableCellLayout.Value2 });
        categories.Add(new TableViewCategory(null, items));

        // Administration.
        items = [];
        items.Add(new TableViewDetailItem("Reference", this.notam.Identifier.ToString()) { Style = TableCellLayout.Value2 });
        categories.Add(new TableViewCategory(null, items));

        return new TableViewItemSource(categories);
    }
}
