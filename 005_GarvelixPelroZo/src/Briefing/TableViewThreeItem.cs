using Android.Graphics;
using Android.Views;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;
using Android.Widget;
namespace Garvelix.PelroZo.Briefing
{
    // This class is derived from TableViewDetailItem so that we get the same
    // appearance. However, we set the accessory view to display the third value
    // after the base class has prepared the cell.
	class TableViewThreeItem : TableViewDetailItem
	{
        /// <summary>
        /// Holds the value shown in the accessory view; a new label is built from it on every
        /// appearance.
        /// </summary>
        private string thirdItem = string.Empty;
        private static Android.Graphics.Color thirdItemColor;
        private System.Drawing.Color highlightColor;
        private TextView thirdLabel;

        static TableViewThreeItem()
        {
            // Fixed text colour shared by all rows for the third value.
            thirdItemColor = Android.Graphics.Color.Argb(255,0,0,51);
        }

        public TableViewThreeItem(string header,string subheader,string value,System.Drawing.Color highlightColor) : base(header,subheader)
        {
            thirdItem = value;
            this.highlightColor = highlightColor;
        }

		protected internal override void OnWillAppear()
		{
	        base.OnWillAppear();

            thirdLabel = new TextView(Cell.Context);
	        thirdLabel.Text = thirdItem;
	        thirdLabel.SetTextColor(thirdItemColor);
	        thirdLabel.SetTextSize(Android.Util.ComplexUnitType.Dip,FontSizing.ScaleFontSize(24));
	        // A fully transparent highlight colour means no tint, so the cell keeps its default
	        // background.
	        if (highlightColor.A != 0)
	        {
	            Cell.SetBackgroundColor(highlightColor.ToAndroidColor());
	            Hsv backgroundHsv = ColorUtility.ColorToHsv(highlightColor);
	            // Keeps the hue of the highlight but forces it dark and fully saturated, so the
	            // subheader stays readable against the tinted background.
	            backgroundHsv.Value = 75;
	            backgroundHsv.Saturation = 255;
	            Cell.Text2View.SetTextColor(ColorUtility.HsvToColor(backgroundHsv).ToAndroidColor());
	        }
	        // The accessory view now shows our third value
	        Cell.AccessoryView = thirdLabel;
        }
	}
}
