/*
 * Draws a horizontal segmented control of four aircraft symbol choices and lets a tap select one.
 * Draw splits the inset bounds into one segment per option, paints each through DrawSegment and
 * records each rectangle in optionBounds. OnTap hit-tests against those recorded rectangles, so
 * taps only select something after a draw has run. Setting SymbolType to a different value
 * invalidates the view, and the redraw fills and shadows the matching segment. Measure asks for
 * the full available width and a height of 12 mm, capped by the available height.
 */
using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.UI;
using AircraftSymbolType = Garvelix.Aviation.AircraftSymbolType;

namespace Garvelix.PelroZo.Setup
{
    internal class AircraftTypeSelector : BasicView
    {
        private AircraftSymbolType symbolType;
        /// <summary>
        /// Written by Draw and indexed like options; until the first draw every entry is an empty
        /// rectangle, which contains no point.
        /// </summary>
        private Rectangle[] optionBounds = new Rectangle[4];
        private AircraftSymbolType[] options = new AircraftSymbolType[] { AircraftSymbolType.Aeroplane, AircraftSymbolType.Microlight, AircraftSymbolType.Helicopter, AircraftSymbolType.Glider };

        public AircraftTypeSelector()
        {
            SetBackgroundColor(Color.Transparent);
        }

        #region Drawing

        protected override void Draw(DrawingContext context)
        {
            Rectangle bounds = Bounds;
            float border = ScaledRendering.MM(0.25f);
            // Insets by half the border width, rounded up, so a stroke of that width along the
            // segment edges stays inside the view.
            bounds.Inflate(-(int)Math.Ceiling((double)(border / 2)), -(int)Math.Ceiling((double)(border / 2)));

            int width = bounds.Width;
            int x = 0;
            for (int i = 0; i < options.Length; i++)
            {
                // Dividing the remaining width by the remaining segments pushes rounding leftovers
                // to later segments: a width of 103 gives 25, 26, 26, 26.
                int segmentsLeft = options.Length - i;
                int segmentWidth = width / segmentsLeft;
                Rectangle segment = new Rectangle(x, bounds.Y, segmentWidth, bounds.Height);
                DrawSegment(context, segment, i, border);
                optionBounds[i] = segment;
                x += segmentWidth;
                width -= segmentWidth;
            }
        }

        private void DrawSegment(DrawingContext context, Rectangle bounds, int i, float borderSize)
        {
            Android.Graphics.Path path;

            float size = ScaledRendering.MM(3);
            // The first and last segments each round a different pair of corners and middle
            // segments stay square, so the row draws as one rounded bar.
            if (i == 0)
            {
                path = DrawingExtensions.CreateRoundedRectangle(bounds, size, 0, 0, size);
            }
            else if (i == options.Length - 1)
            {
                path = DrawingExtensions.CreateRoundedRectangle(bounds, 0, size, size, 0);
            }
            else
            {
                path = DrawingExtensions.CreateRoundedRectangle(bounds, 0, 0, 0, 0);
            }

            bool selected = symbolType == options[i];

            SkyDemonPen borderPen = new SkyDemonPen(ColorUtility.Gray, borderSize);
            // Only the selected segment gets a semi-transparent blue fill; every segment gets the
            // gray border.
            context.DrawPath(path, selected ? new SkyDemonSolidBrush(ColorUtility.FromArgb(128, 21, 115, 216)) : null, borderPen);

            AircraftDisplayOptions aircraftOptions = new AircraftDisplayOptions();
            aircraftOptions.SymbolType = options[i];
            // The symbol uses 95% of the segment's shorter side, converted to inches and scaled by
            // 0.95 again: a 100 px side at 200 dpi gives 95 / 200 * 0.95 ≈ 0.45 inches.
            float digPitch = Math.Min((float)bounds.Width, (float)bounds.Height) * 0.95f;
            aircraftOptions.SymbolSizeInches = (float)digPitch / ScaledRendering.DotsPerInch * 0.95f;
            if (selected)
            {
                aircraftOptions.ShadowDetails = new RectangleF(2f, 2f, 2f, 2f);
            }
            else
            {
                aircraftOptions.ShadowDetails = RectangleF.Empty;
            }
            aircraftOptions.SolidFill = selected;

            AircraftRendering.DrawPlanAircraft(context, aircraftOptions.SymbolType, aircraftOptions, new PointF((float)(bounds.X + bounds.Width / 2), (float)(bounds.Y + bounds.Height / 2)), 40f);
        }

        protected override void OnTap(PointF point)
        {
            // The first recorded segment containing the rounded tap point wins, and a tap outside
            // every segment changes nothing.
            for (int i = 0; i < optionBounds.Length; i++)
            {
                if (optionBounds[i].Contains(Point.Round(point)))
                {
                    SymbolType = options[i];
                    break;
                }
            }
        }

        public AircraftSymbolType SymbolType
        {
            get
            {
                return symbolType;
            }
            set
            {
                // Invalidates only on a real change, so setting the current value does not redraw.
                if (value != symbolType)
                {
                    symbolType = value;
                    Invalidate();
                }
            }
        }


        public override SizeF Measure(float availableWidth, float availableHeight)
        {
            float width = (float)availableWidth;
            float height = ScaledRendering.MM(12f);
            // An available height of zero is treated as no limit, leaving the 12 mm default.
            if (availableHeight != 0)
            {
                height = (float)Math.Min(height, (float)availableHeight);
            }
            return new SizeF(width, height);
        }


        #endregion
    }
}
