/*
 * Tests drawing through DrawingContext on two graphics back ends: an Android canvas, and a GDI+
 * image that is drawn on directly. Pixels from the Android canvas are read back through a PNG into
 * a GDI+ bitmap. Each test draws a known shape, label or table and then checks a few chosen pixels
 * or the layout result. The probe coordinates follow from the sizes each test sets up. The table
 * tests wrap a null canvas, so they check only layout and page results.
 */
using System.Drawing;
using System.IO;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Xunit;

namespace GarvelixPelroZo.Tests.Drawing
{
    public class DrawingTests
    {
        /// <summary>
        /// IsRed accepts near values of this colour, so a pixel blended at a stroke's edge still
        /// counts as drawn.
        /// </summary>
        static readonly Color Red = Color.FromArgb(255, 0, 0);

        /// <summary>
        /// The pixels of an Android bitmap, read back as a GDI+ bitmap.
        /// </summary>
        static Bitmap ReadBack(Android.Graphics.Bitmap bitmap)
        {
            // PNG is lossless, so the read-back colours equal the drawn ones, which the route
            // fill's exact ARGB comparison relies on.
            MemoryStream stream = new MemoryStream();
            bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, stream);
            // Compress leaves the position at the end, and the Bitmap constructor reads from the
            // current position.
            stream.Position = 0;
            // The stream stays open because a GDI+ bitmap built from a stream reads from it for as
            // long as the bitmap lives.
            return new Bitmap(stream);
        }

        static bool IsRed(Color c)
        {
            // Alpha and red above 200 and green and blue under 60: (255, 250, 10, 10) passes,
            // while an edge pixel with alpha 128 fails.
            return c.A > 200 && c.R > 200 && c.G < 60 && c.B < 60;
        }

        [Fact]
        public void MapEdgeRendererDrawsPolygonEdgesOnAnAndroidCanvas()
        {
            // A new ARGB bitmap starts fully transparent, so alpha 0 after drawing means nothing
            // touched that pixel.
            using (Android.Graphics.Bitmap bitmap = Android.Graphics.Bitmap.CreateBitmap(100, 100, Android.Graphics.Bitmap.Config.Argb8888))
            {
                // Drawing stays inside this scope and the read-back comes after it, so the context
                // is closed before the bitmap is compressed.
                using (Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(bitmap))
                using (DrawingContext context = new DrawingContext(canvas))
                {
                    // Corners at 20 and 80 put the edge midpoints at (50,20), (80,50), (50,80) and
                    // (20,50), the pixels probed below. A 3-pixel pen centred on the line at 80
                    // covers pixel 80.
                    PointF[] square = { new PointF(20, 20), new PointF(80, 20), new PointF(80, 80), new PointF(20, 80) };
                    // The array does not repeat its first point, yet the probe at (20,50) expects
                    // the closing edge from (20,80) back to (20,20) to be drawn.
                    new UniqueEdgeRenderer().DrawEdges(context, square, new PelroZoPen(Red, 3), "airspace", true);
                }
                using (Bitmap drawn = ReadBack(bitmap))
                {
                    // All four edges are drawn, the inside and outside stay empty.
                    Assert.True(IsRed(drawn.GetPixel(50, 20)));
                    Assert.True(IsRed(drawn.GetPixel(80, 50)));
                    Assert.True(IsRed(drawn.GetPixel(50, 80)));
                    Assert.True(IsRed(drawn.GetPixel(20, 50)));
                    // Alpha 0 at the centre shows that only the edges are stroked and nothing is
                    // filled. Alpha 0 at (5,5) shows nothing spills outside.
                    Assert.Equal(0, drawn.GetPixel(50, 50).A);
                    Assert.Equal(0, drawn.GetPixel(5, 5).A);
                }
            }
        }

        [Fact]
        public void TheSplashProgressBarDrawsItsRouteBetweenTheTurningPoints()
        {
            // No window lays the bar out here, so it is laid out by hand at 300 by 60 to match the
            // bitmap it draws into.
            var bar = new Garvelix.PelroZo.PlaneProgressBar(new Android.App.Activity());
            bar.Layout(0, 0, 300, 60);
            using (Android.Graphics.Bitmap bitmap = Android.Graphics.Bitmap.CreateBitmap(300, 60, Android.Graphics.Bitmap.Config.Argb8888))
            {
                using (Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(bitmap))
                    bar.Draw(canvas);
                using (Bitmap drawn = ReadBack(bitmap))
                {
                    // The band between the turning points is the route's fill; above it nothing is drawn.
                    Assert.Equal(PelroZoColorTable.RouteFillColor.ToArgb(), drawn.GetPixel(200, 30).ToArgb());
                    // The probes take x 200 at two heights: y 30 is the vertical middle of the
                    // 60-pixel bar, and y 5 is near its top.
                    Assert.Equal(0, drawn.GetPixel(200, 5).A);
                }
            }
        }

        [Fact]
        public void MapLabelsDrawTheirRoundedBackgroundOnTheMapsImage()
        {
            // This GDI+ path draws straight onto the image, so pixels are read directly without a
            // PNG round trip.
            using (Bitmap image = new Bitmap(200, 100))
            using (Graphics graphics = Graphics.FromImage(image))
            using (DrawingContext context = new DrawingContext(graphics))
            {
                // A label beside a point, as the German chart style gives airspace labels, drawn as
                // the map renderer draws its labels on its GDI+ image.
                LabelContext labels = new LabelContext(12);
                // The anchor is a 20 by 20 rectangle at (90,40), near the middle of the 200 by 100
                // image, which leaves room for the label on every side. The red background is what
                // the probe looks for.
                MapRequestedLabel label = new MapRequestedLabel("Label", new PelroZoLabelStyle(Color.Black, 10, 1f) { BackColor = Red }, MapLabelAlignmentStrategy.CreatePoint(new Rectangle(90, 40, 20, 20)));
                labels.AddLabel(label);
                // The context gets the whole image to place the label in. Afterwards the alignment
                // reports Finished and holds the bounds it chose.
                labels.Draw(context, new Rectangle(0, 0, 200, 100));
                Assert.Equal(MapLabelAlignmentStrategyType.Finished, label.Alignment.Type);
                Rectangle bounds = label.Alignment.AlignmentBounds;
                // The probe takes the middle of the top row, one pixel inside the chosen bounds.
                // For example, bounds (100,30,40,16) give the pixel (120,31), clear of the rounded
                // corners.
                Assert.True(IsRed(image.GetPixel(bounds.X + bounds.Width / 2, bounds.Y + 1)));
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
                // One context over a null canvas serves for both measuring and drawing, so only
                // layout is checked.
                FlowPaginatedTable table = new FlowPaginatedTable(rows, null, false);
                DrawingContext measuring = new DrawingContext((Android.Graphics.Canvas)null);
                int height = 0;
                // Measure yields one size per row at a width of 500; their summed heights are
                // where the flow should end.
                foreach (Size row in table.Measure(measuring, font, 500))
                    height += row.Height;
                Rectangle bounds = new Rectangle(0, 0, 500, 1000);
                // DrawPage moves bounds.Y, passed by ref, down past what it drew. Starting from 0,
                // a final Y equal to the summed row heights shows that nothing was added between
                // or after the rows.
                Assert.Equal(DrawResult.Complete, table.DrawPage(measuring, font, ref bounds, bounds, true));
                Assert.Equal(height, bounds.Y);
            }
        }

        [Fact]
        public void APaginatedTableWithARowTallerThanAPageStopsInsteadOfAskingForEndlessPages()
        {
            using (Font font = new Font(FontFamily.GenericSansSerif, 20, GraphicsUnit.Pixel))
            {
                var rows = new System.Collections.Generic.List<TableRow>
                {
                    new TableRow(new[] { new TableCell("Tower"), new TableCell("118.875") }),
                    new TableRow(new[] { new TableCell("Approach"), new TableCell("125.325") }),
                };
                FlowPaginatedTable table = new FlowPaginatedTable(rows, null, false);
                DrawingContext measuring = new DrawingContext((Android.Graphics.Canvas)null);
                // A whole page 10 pixels high holds not even the first row, on this page or any other.
                Rectangle page = new Rectangle(0, 0, 500, 10);
                // Rectangle is a struct, so DrawPage's ref updates to bounds leave page unchanged.
                Rectangle bounds = page;
                Assert.Equal(DrawResult.Aborted, table.DrawPage(measuring, font, ref bounds, page, true));
            }
        }
    }
}
