/*
 * A table detail row that paints its cell a green-white blend when marked best, and the default
 * cell background otherwise.
 */
#region Using declarations

using Garvelix.PelroZo;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

#endregion

namespace Garvelix.PelroZo.Briefing
{
    internal class BackgroundTableViewItem : TableViewDetailItem
    {
        static Android.Graphics.Color cachedBackgroundColor;
        static Android.Graphics.Color normalBackgroundColor;
        static BackgroundTableViewItem()
        {
            normalBackgroundColor = UI.TableCell.DefaultBackgroundColor;
            // Both colors are computed once in the static constructor and shared by every
            // instance.
            cachedBackgroundColor = ColorUtility.InterpolateColors(
                ColorUtility.Green, ColorUtility.White, 0.85f).ToAndroidColor();
        }
        /// <summary>
        /// Creates a new table item with the specified text and detail
        /// </summary>
        public BackgroundTableViewItem(string text, string detail) : base(text, detail) { }

        bool isBest;
        public bool IsBest { get { return isBest; } set { isBest = value; } }

        protected internal override void OnWillAppear()
        {
            base.OnWillAppear();
            // The color is set each time the row is about to appear, so a change to IsBest shows
            // from the next appearance on.
            Cell.BackgroundColor = IsBest ? cachedBackgroundColor : normalBackgroundColor;
        }
    }
}
