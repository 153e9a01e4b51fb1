/*
 * Table row using the Subtitle cell layout, with its main text and detail set at construction.
 */
using Android.Widget;
using Android.Graphics.Drawables;

namespace Garvelix.PelroZo.UI
{
    internal class TableViewDetailItem : TableViewItem
    {
        public TableViewDetailItem(string text, string detail) : base(text)
        {
            this.Style = TableCellLayout.Subtitle;
            this.Detail = detail;
        }
    }
}
