using System.Drawing;
using System.IO;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Xunit;

namespace GarvelixPelroZo.Tests.Drawing
{
    public class DrawingTests
    {
        static readonly Color Red = Color.FromArgb(255, 0, 0);

        /// <summary>
        /// The pixels of an Android bitmap, read back as a GDI+ bitmap.
        /// </summary>
        static Bitmap ReadBack(Android.Graphics.Bitmap bitmap)
        {
            MemoryStream stream = new MemoryStream();
            bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, stream);
            stream.Position = 0;
            return new Bitmap(stream);
        }

        static bool IsRed(Color c)
        {
            return c.A > 200 && c.R > 200 && c.G < 60 && c.B < 60;
        }

        [Fact]
        public void MapEdgeRendererDrawsPolygonEdgesOnAnAndroidCanvas()
        {
            using (Android.Graphics.Bitmap bitmap = Android.Graphics.Bitmap.CreateBitmap(100, 100, Android.Graphics.Bitmap.Config.Argb8888))
            {
                using (Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(bitmap))
                using (DrawingContext context = new DrawingContext(canvas))
                {
                    PointF[] square = { new PointF(20, 20), new PointF(80, 20), new PointF(80, 80), new PointF(20, 80) };
                    new UniqueEdgeRenderer().DrawEdges(context, square, new PelroZoPen(Red, 3), "airspace", true);
                }
                using (Bitmap drawn = ReadBack(bitmap))
                {
                    // All four edges are drawn, the inside and outside stay empty.
                    Assert.True(IsRed(drawn.GetPixel(50, 20)));
                    Assert.True(IsRed(drawn.GetPixel(80, 50)));
                    Assert.True(IsRed(drawn.GetPixel(50, 80)));
                    Assert.True(IsRed(drawn.GetPixel(20, 50)));
                    Assert.Equal(0, drawn.GetPixel(50, 50).A);
                    Assert.Equal(0, drawn.GetPixel(5, 5).A);
                }
            }
        }

        [Fact]
        public void MapLabelsDrawTheirRoundedBackgroundOnTheMapsImage()
        {
            using (Bitmap image = new Bitmap(200, 100))
            using (Graphics graphics = Graphics.FromImage(image))
            using (DrawingContext context = new DrawingContext(graphics))
            {
                // A label beside a point, as the German chart style gives airspace labels, drawn as
                // the map renderer draws its labels on its GDI+ image.
                LabelContext labels = new LabelContext(12);
                MapRequestedLabel label = new MapRequestedLabel("Label", new PelroZoLabelStyle(Color.Black, 10, 1f) { BackColor = Red }, MapLabelAlignmentStrategy.CreatePoint(new Rectangle(90, 40, 20, 20)));
                labels.AddLabel(label);
                labels.Draw(context, new Rectangle(0, 0, 200, 100));
                Assert.Equal(MapLabelAlignmentStrategyType.Finished, label.Alignment.Type);
                Rectangle bounds = label.Alignment.AlignmentBounds;
                Assert.True(IsRed(image.GetPixel(bounds.X + bounds.Width / 2, bounds.Y + 1)));
            }
        }

        [Fact]
        public void TextIsMeasuredAlikeOnEverySurfaceAndAlignedInItsRectangle()
        {
            using (Font font = new Font(FontFamily.GenericSansSerif, 20, GraphicsUnit.Pixel))
            using (Bitmap image = new Bitmap(200, 60))
            using (Graphics graphics = Graphics.FromImage(image))
            {
                Size measuringOnly = new DrawingContext((Android.Graphics.Canvas)null).MeasureText("Wide", font);
                Size onGraphics = new DrawingContext(graphics).MeasureText("Wide", font);
                Assert.Equal(measuringOnly, onGraphics);
                Assert.True(measuringOnly.Width > 20 && measuringOnly.Height >= 20);

                // Wrapping to a width breaks at the space, giving two lines no wider than that.
                Size one = IndependentText.MeasureText("Wide Wide", font);
                Size wrapped = IndependentText.MeasureText("Wide Wide", font, one.Width - 5);
                Assert.InRange(wrapped.Height, 2 * measuringOnly.Height - 1, 2 * measuringOnly.Height + 1);
                Assert.True(wrapped.Width <= one.Width - 5);

                // Right-aligned text ends at the right of its rectangle, and leaves the left empty.
                graphics.Clear(Color.White);
                new DrawingContext(graphics).DrawText("Wide", font, new Rectangle(0, 0, 200, 60), TextHAlign.Right, TextVAlign.Middle, false, Color.Black);
                Assert.True(HasInk(image, 200 - measuringOnly.Width, 200));
                Assert.False(HasInk(image, 0, 200 - measuringOnly.Width - 2));
            }
        }

        static bool HasInk(Bitmap image, int fromX, int toX)
        {
            for (int x = fromX; x < toX; x++)
                for (int y = 0; y < image.Height; y++)
                    if (image.GetPixel(x, y).R < 128)
                        return true;
            return false;
        }

        [Fact]
        public void PensAndBrushesBecomeTheirGdiAndAndroidForms()
        {
            PelroZoPen pen = new PelroZoPen(Color.FromArgb(200, 10, 20, 30), 4) { DashStyle = PelroZoDashStyle.Dash, RoundEnds = true };
            using (Pen gdi = pen.CreateSdp())
            {
                Assert.Equal(pen.Color, gdi.Color);
                Assert.Equal(4, gdi.Width);
                Assert.Equal(new float[] { 3, 1 }, gdi.DashPattern);
                Assert.Equal(System.Drawing.Drawing2D.LineCap.Round, gdi.StartCap);
            }
            using (Android.Graphics.Paint paint = new Android.Graphics.Paint())
            {
                pen.ConfigurePaint(paint);
                Assert.Equal(Android.Graphics.Paint.Style.Stroke, paint.GetStyle());
                Assert.Equal(pen.Color.ToArgb(), paint.Color.ToArgb());
                Assert.Equal(4, paint.StrokeWidth);
            }

            // Fading a brush scales only its alpha; a factor of 1 gives back the same brush.
            SkyDemonSolidBrush brush = new SkyDemonSolidBrush(Color.FromArgb(200, 10, 20, 30));
            Assert.Same(brush, SkyDemonBrush.ApplyOpacityMultiplier(brush, 1f));
            SkyDemonSolidBrush faded = (SkyDemonSolidBrush)SkyDemonBrush.ApplyOpacityMultiplier(brush, 0.5f);
            Assert.Equal(Color.FromArgb(100, 10, 20, 30), faded.Color);
            Assert.Equal(Color.FromArgb(200, 10, 20, 30), brush.Color);

            // Colour sums hold each component to 0..255.
            Assert.Equal(Color.FromArgb(255, 255, 50, 100), ColorUtility.AdjustColorBrightness(Color.FromArgb(230, 10, 60), 40));
            Assert.Equal(Color.FromArgb(255, 0, 10, 20), ColorUtility.FromArgb(300, -5, 10, 20));
        }
            [Fact]
        public void TablesShareOutWidthAndWrapCellsThatNoLongerFit()
        {
            Assert.Equal(new[] { 3, 2, 5 }, GraphicsTable.ExpandProportionally(new[] { 1, 1, 2 }, 10));
            Assert.Equal(new[] { 4, 3, 3 }, GraphicsTable.ExpandProportionally(new[] { 0, 0, 0 }, 10));

            using (Font font = new Font(FontFamily.GenericSansSerif, 20, GraphicsUnit.Pixel))
            {
                DrawingContext measuring = new DrawingContext((Android.Graphics.Canvas)null);
                TableRow row = new TableRow(new[] { new TableCell("Name"), new TableCell("Several words of text") });
                GraphicsTable table = new GraphicsTable(new[] { row }, new[] { new TableColumn(), new TableColumn() }, 2, 2);
                Size wide = table.Measure(measuring, font, 10000);

                // Narrower than it wants, the table fits the width and its text wraps onto more lines.
                int[] heights, baselines;
                Size narrow = table.Measure(measuring, font, wide.Width * 3 / 4, out heights, out baselines);
                Assert.True(narrow.Width <= wide.Width * 3 / 4);
                Assert.True(narrow.Height > wide.Height);
                Assert.Equal(narrow.Height, heights[0]);
            }
        }

        [Fact]
        public void TableColumnsNarrowNoFurtherThanTheirWidestWord()
        {
            using (Font font = new Font(FontFamily.GenericSansSerif, 20, GraphicsUnit.Pixel))
            {
                // The pilot log's plain columns, in less room than their words need: each keeps
                // its word, and the table says it is wider than the room (the pilot log then
                // narrows its padding, or warns).
                DrawingContext measuring = new DrawingContext((Android.Graphics.Canvas)null);
                TableRow row = new TableRow(new[] { new TableCell("Wind"), new TableCell("000/00") });
                GraphicsTable table = new GraphicsTable(new[] { row }, new[] { new TableColumn(), new TableColumn() }, 2, 2);
                int[] heights, baselines, widths = null;
                Size size = table.Measure(measuring, font, 40, out heights, out baselines, ref widths);
                Assert.True(widths[0] >= IndependentText.MeasureText("Wind", font).Width + 4);
                Assert.True(widths[1] >= IndependentText.MeasureText("000/00", font).Width + 4);
                Assert.True(size.Width > 40);
            }
        }

        [Fact]
        public void APaginatedTableMovesTheFlowPastAllItsRows()
        {
            using (Font font = new Font(FontFamily.GenericSansSerif, 20, GraphicsUnit.Pixel))
            {
                // An airfield's frequencies, as its printed page lays them out: what comes next in
                // the flow starts below the last row.
                var rows = new System.Collections.Generic.List<TableRow>
                {
                    new TableRow(new[] { new TableCell("Frequencies", true) { ColumnSpan = 2 } }),
                    new TableRow(new[] { new TableCell("Tower"), new TableCell("118.875") }),
                    new TableRow(new[] { new TableCell("Approach"), new TableCell("125.325") }),
                };
                FlowPaginatedTable table = new FlowPaginatedTable(rows, null, false);
                DrawingContext measuring = new DrawingContext((Android.Graphics.Canvas)null);
                int height = 0;
                foreach (Size row in table.Measure(measuring, font, 500))
                    height += row.Height;
                Rectangle bounds = new Rectangle(0, 0, 500, 1000);
                Assert.Equal(DrawResult.Complete, table.DrawPage(measuring, font, ref bounds, bounds, true));
                Assert.Equal(height, bounds.Y);
            }
        }
    }
}
