/*
 * Map view that raises TouchPreview for every motion event before normal dispatch. Listeners such
 * as GoogleMapOverlay therefore see each gesture even when the map handles it.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Views;

namespace Garvelix.PelroZo.Briefing
{
    class MapViewWithTouchPreview : MapView
    {
        public event System.EventHandler<MotionEvent> TouchPreview;

        public MapViewWithTouchPreview(Context context, GoogleMapOptions options) : base(context, options)
        {
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (TouchPreview != null)
            {
                TouchPreview(this, e);
            }
            // The preview cannot cancel the event. Dispatch always continues to the map.
            return base.DispatchTouchEvent(e);
        }
    }
}
