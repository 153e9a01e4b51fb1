/*
 * Lays out a horizontal strip of key/value entries, each in an equal-width column with a small
 * grey key stacked above a larger black value, and reports taps as entry indexes. Draw works out
 * each column's rectangle and stores it on its entry, and EntryFromPoint hit-tests against those
 * stored rectangles, so a tap only resolves after a draw has run. Measure returns the full
 * available width and a height set by the tallest entry's stacked text plus vertical padding.
 * Entries with a right-arrow accessory get an arrow in their lower right corner and a narrower
 * text area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    class SplitKeyValues : BasicView
    {
        /// <summary>
        /// The arrow box is 1 mm wide by 2 mm tall, converted to pixels once and shared by all
        /// instances; both Draw and Measure take its width away from the text area.
        /// </summary>
        static Size rightArrowSize = new Size((int)ScaledRendering.MM(1f), (int)ScaledRendering.MM(2f));

        List<SplitKeyValueEntry> data;

        int hPadding = (int)ScaledRendering.MM(2f);
        int vPadding = (int)ScaledRendering.MM(1f);

        /// <summary>
        /// Raised with the tapped entry's position in Data, reusing ActionSheetButtonEventArgs only
        /// to carry that index.
        /// </summary>
        public event EventHandler<ActionSheetButtonEventArgs> EntryClicked;

        public SplitKeyValues(List<SplitKeyValueEntry> data)
        {
            this.data = data;
            SetBackgroundColor(ColorUtility.FromArgb(245, 245, 245));
        }

        protected virtual void OnEntryClicked(ActionSheetButtonEventArgs e)
        {
            if (EntryClicked != null)
                EntryClicked(this, e);
        }

        public List<SplitKeyValueEntry> Data
        {
            get { return data; }
            set
            {
                // Only a different list reference triggers a redraw, so adding to or editing the
                // current list does not invalidate the view.
                if (value != data)
                {
                    data = value;
                    Invalidate();
                }
            }
        }

        Font CreateKeyFont()
        {
            return FontSizing.CreateReadingFont(SdFontSize.Small);
        }

        Font CreateValueFont()
        {
            return FontSizing.CreateReadingFont(SdFontSize.Large);
        }

        protected override void OnTap(PointF point)
        {
            int index = EntryFromPoint(Point.Round(point));

            if (index != -1)
                OnEntryClicked(new ActionSheetButtonEventArgs(index));
        }

        /// <summary>
        /// Returns the first entry whose last-drawn Bounds contains the point, or -1; entries that
        /// have not been drawn yet still hold an empty rectangle and never match.
        /// </summary>
        public int EntryFromPoint(Point point)
        {
            for (int i = 0; i < data.Count; i++)
            {
                if (data[i].Bounds.Contains(point))
                    return i;
            }

            return -1;
        }

        protected override void Draw(DrawingContext context)
        {
            Rectangle bounds = Rectangle.Round(Bounds);
            bounds.Inflate(-hPadding, -vPadding);

            float borderSize = ScaledRendering.MM(0.25f);

            int remainingWidth = bounds.Width;
            int xOffset = bounds.X;

            for (int i = 0; i < data.Count; i++)
            {
                int entriesRemaining = data.Count - i;
                // Dividing what is left by the entries left spreads the remainder to later
                // columns, so the columns fill the width exactly: 100 px over 3 entries gives 33,
                // 33 and 34.
                int width = remainingWidth / entriesRemaining;

                Rectangle entryBounds = new Rectangle(xOffset, bounds.Y, width, bounds.Height);

                // Saved here so that OnTap can hit-test against the same rectangles that were
                // drawn.
                data[i].Bounds = entryBounds;

                DrawData(context, entryBounds, i, borderSize);

                xOffset += width;
                remainingWidth -= width;
            }

        }

        void DrawData(DrawingContext context, Rectangle bounds, int i, float borderSize)
        {
            SplitKeyValueEntry entry = data[i];

            SkyDemonPen borderPen = new SkyDemonPen(Color.FromArgb(200, 199, 204), borderSize);

            // A divider goes on the right edge of every column except the last and covers only the
            // middle half of its height, from 25% to 75%.
            if (i < data.Count - 1)
            {
                int border = (int)(bounds.Y + bounds.Height * 0.25);
                int border2 = (int)(bounds.Y + bounds.Height * 0.75);
                context.DrawLine(borderPen, new PointF(bounds.Right, border), new PointF(bounds.Right, border2));
            }

            if (entry.Accessory == TableCellAccessory.RightArrow)
            {
                TwoButtonInfoView.DrawRightArrow(context, new Rectangle(bounds.Right - rightArrowSize.Width - hPadding / 2, bounds.Bottom - (int)(rightArrowSize.Height * 1.5f), rightArrowSize.Width, rightArrowSize.Height));
                // Narrowing the text area by the arrow's width keeps the centred key and value to
                // the left of the arrow.
                bounds.Width -= rightArrowSize.Width;
            }

            using (Font keyFont = CreateKeyFont())
            using (Font valueFont = CreateValueFont())
            {
                Size keySize = context.MeasureText(entry.Key, keyFont, new Size(bounds.Width, int.MaxValue));
                Size valueSize = context.MeasureText(entry.Value, valueFont, new Size(bounds.Width, int.MaxValue));

                int totalHeight = keySize.Height + valueSize.Height;

                // The key and value block is centred vertically: with a height of 60 and 40 px of
                // text, the key starts 10 px below the top.
                Rectangle view = new Rectangle(bounds.X, bounds.Y + bounds.Height / 2 - totalHeight / 2, bounds.Width, keySize.Height);

                context.DrawText(entry.Key, keyFont, view, TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.Gray, ColorUtility.Transparent);
                view.Y += keySize.Height;
                view.Height = valueSize.Height;

                context.DrawText(entry.Value, valueFont, view, TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.Black, ColorUtility.Transparent);
            }
        }

        public override SizeF Measure(int availableWidth, int availableHeight)
        {
            // An empty list would make the division below divide by zero.
            if (data == null || data.Count == 0)
                return SizeF.Empty;

            // Both side paddings come off first, matching the Inflate in Draw, so that each entry
            // is measured at the width it is drawn at.
            int widthPer = (availableWidth - hPadding * 2) / data.Count;

            int maxHeight = 0;

            using (Font keyFont = CreateKeyFont())
            using (Font valueFont = CreateValueFont())
            {
                foreach (SplitKeyValueEntry entry in data)
                {
                    int w = widthPer;

                    if (entry.Accessory == TableCellAccessory.RightArrow)
                        w -= rightArrowSize.Width + hPadding;

                    Size keySize = IndependentText.MeasureText(entry.Key, keyFont, new SizeF(w, float.MaxValue));
                    Size valueSize = IndependentText.MeasureText(entry.Value, valueFont, new SizeF(w, float.MaxValue));

                    int entryHeight = keySize.Height + valueSize.Height;

                    maxHeight = Math.Max(maxHeight, entryHeight);
                }
            }

            maxHeight += vPadding * 2;

            // The view always asks for the whole available width, because Draw divides whatever
            // width it gets into columns.
            return new SizeF(availableWidth, maxHeight);
        }
    }

    class SplitKeyValueEntry
    {
        public string Key;
        public string Value;
        public TableCellAccessory Accessory;

        internal Rectangle Bounds;

        public SplitKeyValueEntry(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }
    }


}
