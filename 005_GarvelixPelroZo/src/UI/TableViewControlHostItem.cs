/*
 * Table row that shows an arbitrary Android view as its cell's overlay while the row is visible
 * and clears it when the row disappears.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Runtime;
using Android.Views.InputMethods;

using Object = Java.Lang.Object;
using AView = Android.Views.View;

namespace Garvelix.PelroZo.UI
{
    internal class TableViewControlHostItem : TableViewItem
    {
        private AView hostedView;

        /// <summary>
        /// The padding argument is not used, and callers may leave it out.
        /// </summary>
        public TableViewControlHostItem(AView hostedView, float padding = 0f) : base(string.Empty)
        {
            this.hostedView = hostedView;
        }

        protected internal override void OnWillAppear()
        {
            base.OnWillAppear();
            Cell.OverlayView = hostedView;
        }        

        protected override void OnDidDisappear(TableCell cell)
        {
            base.OnDidDisappear(cell);
            // The overlay is cleared only if it is still this item's view, so an overlay set by
            // something else is left in place.
            if (cell.OverlayView == hostedView)
                cell.OverlayView = null;
        }
    }
}
