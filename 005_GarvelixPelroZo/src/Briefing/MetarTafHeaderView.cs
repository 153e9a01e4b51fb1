/*
 * Builds a briefing header that holds a parsed METAR or TAF item along with its entity, and picks
 * the header's gradient color from the item's runtime type.
 */
using Android.Content;
using Android.Graphics;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Drawing;
using Bitmap = System.Drawing.Bitmap;

namespace Garvelix.PelroZo.Briefing
{
    class MetarTafHeaderView : HeaderView
    {
        public object Item;
        public IcaoEntity Entity;

        public MetarTafHeaderView(Context context, string title, string subtitle, Bitmap image, object item, IcaoEntity entity)
            : base(context, title, subtitle, image)
        {
            Item = item;
            Entity = entity;
            // Any item that is not a Metar, including a null item, gets the TAF gradient.
            if (item is Metar)
                GradientColor = PelroZoColorTable.MetarHeadingGradientColor;
            else
                GradientColor = PelroZoColorTable.TafHeadingGradientColor;
        }
    }
}
