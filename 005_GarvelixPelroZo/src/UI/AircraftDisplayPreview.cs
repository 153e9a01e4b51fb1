/*
 * Square preview that draws the aircraft symbol from the shared options at the view centre, inside
 * a black rounded-rectangle border. It subscribes to the options' OptionsChanged event to redraw
 * and unsubscribes when disposed.
 */
using System;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Android.Views;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using AircraftDisplayOptions = Garvelix.PelroZo.Drawing.AircraftDisplayOptions;

namespace Garvelix.PelroZo.UI
{
	class AircraftDisplayPreview : View
	{
        AircraftDisplayOptions options;

        public AircraftDisplayPreview(Context context, AircraftDisplayOptions options) : base(context) 
        {
            this.options = options;
            this.SetBackgroundColor(Android.Graphics.Color.White);
            options.OptionsChanged += OnDependentItemChanged;
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing on disposal removes the options object's reference back to this view,
            // so a longer-lived options instance does not keep the view reachable.
            if (disposing)
            {
                options.OptionsChanged -= OnDependentItemChanged;
            }
            base.Dispose(disposing);
        }

        void OnDependentItemChanged(object sender, EventArgs e)
        {
            this.Invalidate();
        }
        public override void Draw(Android.Graphics.Canvas canvas)
        {
            base.Draw(canvas);
            var rect = new System.Drawing.Rectangle(0, 0, this.Width, this.Height);
            using (DrawingContext dc = new DrawingContext(canvas))
            {
                // The symbol is centred using integer halves of the view size, and the border is
                // drawn afterwards so that it lies over the symbol.
                AircraftRendering.DrawPlanAircraft(dc, this.options.SymbolType, this.options, new System.Drawing.PointF(Width/2, Height/2), 10f);
                using (Path path = dc.CreateRoundedRectangle(new System.Drawing.RectangleF(rect.X, rect.Y, rect.Width, rect.Height), ScaledRendering.MM(1)))
                {
                    var pen = new PelroZoPen(ColorUtility.Black);
                    pen.ConfigurePaint(dc.Paint);
                    dc.Canvas.DrawPath(path, dc.Paint);
                }
            }
        }
	}
}
