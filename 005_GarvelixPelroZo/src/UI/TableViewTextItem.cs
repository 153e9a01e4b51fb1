/*
 * Plain text table row: each time it appears, it sets the cell's main label to the shared
 * TableCell typeface and to 17 sp scaled through FontSizing.ScaleFontSize.
 */
using Android.Views;
using Android.Widget;

using View = Android.Views.View;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Content;
using Android.Util;

using SDDrawing = Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    internal class TableViewTextItem : TableViewItem
    {
        public TableViewTextItem(string text) : base(text) { }

        protected internal override void OnWillAppear()
        {
            base.OnWillAppear();

            Cell.Text1View.Typeface = TableCell.typeface;
            Cell.Text1View.SetTextSize(ComplexUnitType.Sp, SDDrawing.FontSizing.ScaleFontSize(17));
        }
    }
}
