/*
 * Custom Android view that paints a compass arrow turned by the negative of the map rotation, with
 * a small two-layer icon in its tail. It subscribes to the map projection's RotationChanged event
 * and redraws whenever the map turns. Touches go through a GestureDetector that uses the view
 * itself as its listener. A single tap raises ShowMenu and a long press raises ShowLongMenu. Each
 * Draw call wraps the Android canvas in a DrawingContext for the duration of the painting.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;

using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

using AColor = Android.Graphics.Color;
using ATypeface = Android.Graphics.Typeface;
using PointF = System.Drawing.PointF;

namespace Garvelix.PelroZo.Mapping
{
    // North indicator for the aerial map
    internal class NorthIndicatorView : View, GestureDetector.IOnGestureListener
    {
        private MapView mapView;

        private GestureDetector gestureDetector;

        public event EventHandler ShowMenu;

        protected virtual void OnShowMenu(EventArgs e)
        {
            if (ShowMenu != null)
                ShowMenu(this, e);
        }

        public event EventHandler ShowLongMenu;

        protected virtual void OnShowLongMenu(EventArgs e)
        {
            if (ShowLongMenu != null)
                ShowLongMenu(this, e);
        }

        public NorthIndicatorView(Context context, MapView mapView) : base(context)
        {
            this.mapView = mapView;

            // Create the gesture detector
            this.gestureDetector = new GestureDetector(this.Context, this);

            // Every rotation change of the map redraws the arrow.
            mapView.Projection.RotationChanged += delegate(object sender, EventArgs e)
            {
                Invalidate();
            };
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Every touch is handed to the detector, whose return value tells Android whether the
            // event was consumed.
            return this.gestureDetector.OnTouchEvent(e);
        }

        public void OnShowPress(MotionEvent e) { }
        /// <summary>
        /// Returning true from OnDown lets the detector keep receiving the gesture and report taps
        /// and long presses; returning false would drop the rest of that touch sequence.
        /// </summary>
        public bool OnDown(MotionEvent e) { return true; }
        /// <summary>
        /// Flings and scrolls are not consumed.
        /// </summary>
        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) { return false; }
        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) { return false; }

        public bool OnSingleTapUp(MotionEvent e)
        {
            OnShowMenu(EventArgs.Empty);

            return true;
        }

        public void OnLongPress(MotionEvent e)
        {
            OnShowLongMenu(EventArgs.Empty);
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);

            using (DrawingContext context = new DrawingContext(canvas))
                DrawNorthIndicator(context, new RectangleF(0, 0, this.Width, this.Height));
        }

        private void DrawNorthIndicator(DrawingContext context, RectangleF bounds)
        {
            // The radius comes from the width alone, and the centre is the middle of the view.
            float radius = bounds.Width / 2;
            // Negating the map rotation counter-rotates the arrow; e.g. a map rotated 30 degrees
            // places the tip at -30.
            float rotation = -mapView.Projection.Rotation;

            PointF centre = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);

            PelroZoBrush backgroundBrush = new PelroZoSolidBrush(PelroZoColorTable.ArrowDarkColor);

            // Outline points are the tip at the rotation angle, two tail corners at +150 and +210
            // degrees on the full radius, and a notch at +180 pulled in to 70% of the radius; e.g.
            // a 40-pixel-wide view puts the tip 20 pixels from the centre and the notch 14.
            PointF[] border = new PointF[]
            {
                centre.GetCirclePoint((double)radius, (double)rotation),
                centre.GetCirclePoint((double)radius, (double)(rotation + 150)),
                centre.GetCirclePoint((double)(radius * 0.7F), (double)(rotation + 180)),
                centre.GetCirclePoint((double)radius, (double)(rotation + 210)),
            };

            // The shadow applies only to the dark fill and is cleared right after, so the lighter
            // half and the outline are drawn without it.
            context.Paint.SetShadowLayer(3, 0, 0, AColor.Black);
            context.DrawPolygon(border, backgroundBrush, null);
            context.Paint.ClearShadowLayer();

            // The lighter triangle covers only the tip, the notch and the +210 corner, shading one
            // half of the arrow over the dark base.
            border = new PointF[]
            {
                centre.GetCirclePoint((double)radius, (double)rotation),
                centre.GetCirclePoint((double)(radius * 0.7F), (double)(rotation + 180)),
                centre.GetCirclePoint((double)radius, (double)(rotation + 210)),
            };

            backgroundBrush = new PelroZoSolidBrush(PelroZoColorTable.ArrowLightColor);
            context.DrawPolygon(border, backgroundBrush, null);

            // The same four points as the dark fill, stroked with a width-1 border over both
            // fills.
            border = new PointF[]
            {
                centre.GetCirclePoint((double)radius, (double)rotation),
                centre.GetCirclePoint((double)radius, (double)(rotation + 150)),
                centre.GetCirclePoint((double)(radius * 0.7F), (double)(rotation + 180)),
                centre.GetCirclePoint((double)radius, (double)(rotation + 210)),
            };

            PelroZoPen borderPen = new PelroZoPen(PelroZoColorTable.ArrowBorderColor, 1);
            context.DrawPolygon(border, null, borderPen);

            // The icon is centred 35% of the radius from the centre towards the tail, halfway to
            // the notch. Its position turns with the arrow, but the diamonds themselves are drawn
            // unrotated.
            PointF layersCentre = centre.GetCirclePoint((double)(radius * 0.35F), (double)(rotation + 180));

            // These are the half-extents of the icon box, 14% and 11% of the view width, so a
            // 40-pixel view gives an 11.2 by 8.8 box.
            float layersWidth = bounds.Width * (float)0.14;
            float layersHeight = bounds.Width * (float)0.11;

            this.DrawLayers(context, new RectangleF(layersCentre.X - layersWidth, layersCentre.Y - layersHeight, layersWidth * 2, layersHeight * 2));
        }

        private void DrawLayers(DrawingContext context, RectangleF bounds)
        {
            // Each diamond is 60% of the box height and centred at 30% or 70% of it, so the two
            // overlap into a stack; the lower one is drawn first and the upper one over it.
            float layerHeight = bounds.Height * (float)0.6;
            float mid = bounds.X + bounds.Width / 2;

            PelroZoBrush layerBrush = new PelroZoSolidBrush(ColorUtility.FromArgb(255, ColorUtility.White));
            PelroZoPen layerPen = new PelroZoPen(ColorUtility.FromArgb(150, ColorUtility.Black));

            this.DrawDiamond(context, new PointF(mid, bounds.Y + bounds.Height * (float)0.7), bounds.Width, layerHeight, layerBrush, layerPen);
            this.DrawDiamond(context, new PointF(mid, bounds.Y + bounds.Height * (float)0.3), bounds.Width, layerHeight, layerBrush, layerPen);
        }

        private void DrawDiamond(DrawingContext context, PointF centre, float width, float height, PelroZoBrush brush, PelroZoPen pen)
        {
            // The points run left, top, right, bottom around the centre.
            PointF[] diamond = new PointF[]
            {
                new PointF(centre.X - width / 2, centre.Y),
                new PointF(centre.X, centre.Y - height / 2),
                new PointF(centre.X + width / 2, centre.Y),
                new PointF(centre.X, centre.Y + height / 2)
            };

            context.DrawPolygon(diamond, brush, pen);
        }
    }
}
