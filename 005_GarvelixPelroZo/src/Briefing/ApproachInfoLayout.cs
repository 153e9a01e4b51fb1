/*
 * Screen layout for approach information. A black view group holds an optional Google map view and
 * a centred disclaimer line at the bottom, and can later receive a drawing overlay. The map view
 * and the overlay share the area above the disclaimer, so the overlay's pixels line up with the
 * map's. The overlay is added only through SetOverlay, after the map and the disclaimer, which
 * places it above them in drawing order.
 */
using System.Drawing;
using Android.Content;
using Android.Gms.Maps;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Android.Views.InputMethods;
using Android.Text;
using Color = Android.Graphics.Color;
using MapView = Android.Gms.Maps.MapView;
using LS = Garvelix.PelroZo.Properties.LanguageStrings;

namespace Garvelix.PelroZo.Briefing
{
    class ApproachInfoLayout : ViewGroup
    {
        ApplicationEnvironment environment;
        Aerodrome airfield;
        TextView disclaimerView;
        global::Android.Gms.Maps.MapView gmsMapView;
        /// <summary>
        /// Stays null until SetOverlay is called. Measuring and layout skip it until then.
        /// </summary>
        GoogleMapOverlay overlay;

        public ApproachInfoLayout(Context context, ApplicationEnvironment environment, Aerodrome airfield, MapView gmsMapView) :
            base(context)
        {
            this.environment = environment;
            this.airfield = airfield;
            this.gmsMapView = gmsMapView;

            this.SetBackgroundColor(Color.Black);
            CreateUI();
        }

        /// <summary>
        /// The overlay is added after the map and the disclaimer, so it draws over both.
        /// </summary>
        public void SetOverlay(GoogleMapOverlay overlay)
        {
            this.overlay = overlay;
            AddView(overlay);
        }

        void CreateUI()
        {
            disclaimerView = new TextView(Context)
            {
                Text = LS.NoticeAerialPhotographyAge,
                Typeface = Typeface.Default,
            };
            // TextAlignment exists only from API level 17 onwards. On older versions the text
            // keeps its default alignment.
            if ((int)Build.VERSION.SdkInt >= 17)
            {
                disclaimerView.TextAlignment = TextAlignment.Center;
            }
            disclaimerView.TextSize = FontSizing.GetNormalFontSize(SdFontSize.ExtraSmall);
            disclaimerView.SetTextColor(Color.White);
            disclaimerView.SetShadowLayer(1, 1, 1, Color.Black);
            
            // Without a map view, only the disclaimer is shown until an overlay is set.
            if (gmsMapView != null) {
                AddView(gmsMapView);
            }
            AddView(disclaimerView);
        }

        /// <summary>
        /// Removes every child, including any overlay added by SetOverlay.
        /// </summary>
        void DestroyUI()
        {
            RemoveAllViews();
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            // This view takes whatever size the specs carry, whatever their mode.
            int measuredWidth = MeasureSpec.GetSize(widthMeasureSpec);
            int measuredHeight = MeasureSpec.GetSize(heightMeasureSpec);

            // Every child is measured against the parent's full specs. The map and overlay are
            // later laid out smaller than that measured size.
            MeasureChild(disclaimerView, widthMeasureSpec, heightMeasureSpec);
            if (gmsMapView != null)
            {
                MeasureChild(gmsMapView, widthMeasureSpec, heightMeasureSpec);
            }

            if (overlay != null)
            {
                MeasureChild(overlay, widthMeasureSpec, heightMeasureSpec);
            }

            SetMeasuredDimension(measuredWidth, measuredHeight);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            Rectangle bounds = new Rectangle(0, 0, r - l, b - t);

            // The disclaimer is centred horizontally and placed on the bottom edge. For example,
            // with a width of 800, a height of 600 and a 300x40 disclaimer, it goes at (250, 560,
            // 300, 40).
            disclaimerView.Layout(new Rectangle(bounds.X + (bounds.Width / 2) - disclaimerView.MeasuredWidth / 2, bounds.Bottom - disclaimerView.MeasuredHeight, disclaimerView.MeasuredWidth, disclaimerView.MeasuredHeight));

            // The height shrinks by the disclaimer's height so the map and overlay end above it:
            // 600 becomes 560 in the example above.
            bounds.Height -= disclaimerView.MeasuredHeight;

            if (gmsMapView != null)
            {
                gmsMapView.Layout(bounds);
            }

            if (overlay != null)
            {
                // The overlay gets the same rectangle as the map, so screen coordinates from the
                // map's projection apply to the overlay directly.
                overlay.Layout(bounds);
            }
        }
    }
}
