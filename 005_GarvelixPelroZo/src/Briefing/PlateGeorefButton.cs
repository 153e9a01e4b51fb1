/*
 * Builds the square image button that a plate row uses to open its georeferenced pages, sized from
 * the georef button size and padded on each side by half the standard padding.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Briefing
{
    internal class PlateGeorefButton : ImageView
    {
        public PlateGeorefButton(Context context)
            : base(context)
        {
            LayoutParameters = new ViewGroup.LayoutParams(UIElementSize.GeorefButtonSize, UIElementSize.GeorefButtonSize);
            SetPadding(UIElementSize.StandardPadding / 2, UIElementSize.StandardPadding / 2, UIElementSize.StandardPadding / 2, UIElementSize.StandardPadding / 2);
            SetImageResource(Resource.Drawable.georefButton);
        }
    }
}
