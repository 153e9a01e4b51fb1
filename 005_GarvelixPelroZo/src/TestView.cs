/*
 * Each redraw of this white test view outlines 50 randomly placed black rounded rectangles, then
 * draws a thin black bar at the top whose length follows the redraw count.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Graphics;

namespace Garvelix.PelroZo
{
    class TestView: View
    {
        public TestView(Context context)
            : base (context)
        {
            this.SetBackgroundColor(global::Android.Graphics.Color.White);

        }
        /// <summary>
        /// Kept as a field so successive draws continue one random sequence.
        /// </summary>
        Random r = new Random();
        private int test = 0;
        public override void Draw(global::Android.Graphics.Canvas canvas)
        {
            base.Draw(canvas);
            test++;
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, Width, Height);
            
            using(var context = new Drawing.DrawingContext(canvas))
            {
                for (int i = 0; i < 50; i++)
                {
                    // The origin lies inside the view, and the size is 50 to 99 because Next
                    // excludes its upper bound.
                    System.Drawing.Rectangle r2 = new System.Drawing.Rectangle(r.Next(0, (int)Width), r.Next(0, (int)Height), r.Next(50, 100), r.Next(50, 100));

                    using(var path = Drawing.DrawingExtensions.CreateRoundedRectangle(r2, 10))
                    {
                        Drawing.PelroZoPen pen = new Drawing.PelroZoPen(Garvelix.PelroZo.Drawing.ColorUtility.Black, 2);

                        // The pen sets up the context's shared paint, which the DrawPath call
                        // below uses.
                        pen.ConfigurePaint(context.Paint);

                        context.Canvas.DrawPath(path, context.Paint);
                    }
                }

                // The bar width wraps at the view width, so with Width 480 the 500th draw gives
                // 20.
                rect = new System.Drawing.Rectangle(0, 0, test % Width, 6);
                
                Drawing.DrawingExtensions.DrawRectangle(context, rect, new Drawing.SkyDemonSolidBrush(Garvelix.PelroZo.Drawing.ColorUtility.Black), null);

            }
        }

    }
}
