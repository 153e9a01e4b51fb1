/*
 * Small tappable colour swatch: each tap advances SelectedColor to the next entry of
 * AircraftRendering.ExampleColors, wrapping around at the end. Changing the colour raises
 * SelectedColorChanged and repaints. The swatch always measures itself as a square 1.25 times the
 * hit-test size.
 */
using System;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Android.Views;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using System.Linq;

namespace Garvelix.PelroZo.UI
{
	class ColorSelector : View
    {
        public event EventHandler SelectedColorChanged;

        public ColorSelector(Context context)
            : base(context)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up)
            {
                OnTap();
                return true;
            }
            // Returning true for Down claims the gesture so that the matching Up arrives here;
            // other actions, such as Cancel, fall through to the base handler.
            if (e.Action == MotionEventActions.Down)
            {
                return true;
            }
            return base.OnTouchEvent(e);
        }

        void OnTap()
        {
            SelectedColor = GetNextColor(SelectedColor);
        }

        private System.Drawing.Color selectedColor;
        protected virtual void OnSelectedColorChanged(EventArgs e)
        {
            if (SelectedColorChanged != null)
            {
                SelectedColorChanged(this, e);
            }
        }

        public System.Drawing.Color SelectedColor
        {
            get { return selectedColor; }
            set 
            {
                // Setting an equal colour does nothing, so listeners hear only about real changes.
                if (value != selectedColor)
                {
                    selectedColor = value;
                    this.OnSelectedColorChanged(EventArgs.Empty);
                    this.Invalidate();
                }
            }
        }

        private System.Drawing.Color GetNextColor(System.Drawing.Color color)
        {
            // A colour that is not in the list gives IndexOf -1, which becomes 0, so any unknown
            // colour advances to the first example colour; after the last entry the index wraps
            // back to 0.
            int index = AircraftRendering.ExampleColors.ToList<System.Drawing.Color>().IndexOf(color);
            index++;
            if (index == AircraftRendering.ExampleColors.Length)
            {
                index = 0;
            }
            return AircraftRendering.ExampleColors[index];
        }

        public override void Draw(Android.Graphics.Canvas canvas)
        {
            base.Draw(canvas);
            using (DrawingContext dc = new DrawingContext(canvas))
            {
                using (Path path = dc.CreateRoundedRectangle(new System.Drawing.Rectangle(0, 0, this.Width, this.Height), ScaledRendering.MM(1)))
                {
                    // The swatch is first filled with the selected colour and then outlined in
                    // black along the same rounded path.
                    PelroZoSolidBrush brush = new PelroZoSolidBrush(this.SelectedColor);
                    brush.ConfigurePaint(dc.Paint);
                    dc.Canvas.DrawPath(path, dc.Paint);
                    var pen = new PelroZoPen(ColorUtility.Black);
                    pen.ConfigurePaint(dc.Paint);
                    dc.Canvas.DrawPath(path, dc.Paint);
                }
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            // The incoming specs are ignored and the size is fixed: a hit-test size of 40 gives a
            // 50 by 50 swatch.
            SetMeasuredDimension(
                (int)(ScaledRendering.HitTestSize * 1.25),
                (int)(ScaledRendering.HitTestSize * 1.25));
        }
	}
}
