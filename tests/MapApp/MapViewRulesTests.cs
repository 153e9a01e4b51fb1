/*
 * Checks the main map's view rules on a started main activity: animating to a new centre, zooming
 * to a region with or without a closest zoom, redrawing only when the chart data it shows changes,
 * and drawing a crossed-out notice when an entity fails to draw. Each test starts the activity
 * through MapScreenTests and finishes it in a finally block, so a failed assertion still closes
 * it. Images are taken through the shared Draw helper, and pixels and PrimaryMap instances are
 * compared between draws.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Android.App;
using Android.Views;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Mapping;
using Xunit;

namespace GarvelixPelroZo.Tests.MapApp
{
    // The rules of the Android MapView that the main map rests on: when it animates, which chart
    // data asks it for a new image, and what it shows when drawing the charts fails.
    public class MapViewRulesTests
    {
        /// <summary>
        /// The same field position the map screen tests use, so the main map opens where they
        /// expect.
        /// </summary>
        static readonly EarthPosition Field = MapScreenTests.Field;

        /// <summary>
        /// Delegates to MapScreenTests so every test here starts the activity the same way.
        /// </summary>
        static Activity1 StartMain()
        {
            return MapScreenTests.StartMain();
        }

        static Bitmap Draw(MapView map)
        {
            return MapScreenTests.Draw(map);
        }

        [Fact]
        public void TheMapAnimatesOnlyToANewViewAndFitsARegionNoCloserThanAsked()
        {
            Activity1 main = StartMain();
            try
            {
                MapView map = main.Map;
                // Animating to a copy of the current projection changes nothing, so it returns
                // false and no animation starts.
                Assert.False(map.AnimateTo(map.Projection.Clone(), 300));
                Assert.False(map.IsAnimating);

                // Moving to a position keeps the scale; new images are made for where it is going.
                EarthPosition east = GreatCircle.CalculatePosition(Field, 90, 10);
                Assert.True(map.AnimateTo(east, 300));
                // EffectiveProjection already has the destination while Projection is still
                // moving; 0.05 is in nautical miles, the unit CalculateDistance returns.
                Assert.True(GreatCircle.CalculateDistance(map.EffectiveProjection.CentrePoint, east) < 0.05);
                var watch = Stopwatch.StartNew();
                // Polls every 20 ms for up to 10 s, so an animation that never ends fails the next
                // assertion instead of hanging the test.
                while (map.IsAnimating && watch.ElapsedMilliseconds < 10000)
                    System.Threading.Thread.Sleep(20);
                Assert.True(GreatCircle.CalculateDistance(map.Projection.CentrePoint, east) < 0.05);
                // The scale after the move is still 500000, to zero decimal places.
                Assert.Equal(500000, map.Projection.Scale, 0);

                // A small region fills the view unless a closest zoom is given.
                var small = new SphereRegion(Field, 0.5);
                map.ZoomTo(small, 0);
                Assert.True(map.Projection.PixelsPerMile > 100);
                // The third argument caps the zoom at 10 pixels per mile, so the same 0.5 region
                // that filled the view at over 100 now stops at 10.
                map.ZoomTo(small, 0, 10);
                Assert.Equal(10, map.Projection.PixelsPerMile, 3);
                Assert.True(GreatCircle.CalculateDistance(map.Projection.CentrePoint, Field) < 0.05);
            }
            finally
            {
                main.Finish();
            }
        }

        [Fact]
        public void OnlyTheChartDataTheMapShowsAsksForANewImageAndAnEmptyViewAsksForNone()
        {
            Activity1 main = StartMain();
            try
            {
                MapView map = main.Map;
                MapDataManager charts = map.MapData;
                var other = new MapDataManager();
                map.MapData = other;
                // Draws once so that PrimaryMap holds the image made from the data manager now
                // shown.
                Draw(map);
                MapRenderResult shown = map.PrimaryMap;
                Assert.NotNull(shown);

                var field = new Aerodrome("Oxford", Field, null, "EGTK");
                charts.AddEntitiesWithEvent(new Entity[] { field });
                Draw(map);
                // The map no longer shows charts, so adding to it leaves the very same image
                // instance in PrimaryMap.
                Assert.Same(shown, map.PrimaryMap);

                other.AddEntitiesWithEvent(new Entity[] { field });
                Draw(map);
                // Adding to the shown data manager makes the next draw produce a new image
                // instance.
                Assert.NotSame(shown, map.PrimaryMap);

                // Laid out to nothing, the map draws no image and asks for none.
                shown = map.PrimaryMap;
                // A zero-sized layout, then an invalidate and a draw on a 10 by 10 canvas, must
                // leave PrimaryMap unchanged.
                map.Layout(0, 0, 0, 0);
                map.InvalidateMap();
                using (var bitmap = Android.Graphics.Bitmap.CreateBitmap(10, 10, Android.Graphics.Bitmap.Config.Argb8888))
                using (var canvas = new Android.Graphics.Canvas(bitmap))
                    map.Draw(canvas);
                Assert.Same(shown, map.PrimaryMap);
            }
            finally
            {
                main.Finish();
            }
        }

        [Fact]
        public void AChartEntityThatFailsToDrawCrossesOutTheMapAndStopsTheRest()
        {
            Activity1 main = StartMain();
            try
            {
                MapView map = main.Map;
                var first = new Aerodrome("Oxford", Field, null, "EGTK");
                var second = new Aerodrome("Abingdon", GreatCircle.CalculatePosition(Field, 180, 3), null, "EGUD");
                var other = new MapDataManager();
                other.AddEntitiesWithEvent(new Entity[] { first, second });
                map.MapData = other;
                var drawn = new System.Collections.Generic.List<Entity>();
                // Every entity handed to the renderer throws, so the first one drawn fails.
                map.Renderer.RenderEntity += (sender, e) =>
                {
                    drawn.Add(e.Entity);
                    throw new InvalidOperationException("broken entity");
                };

                Bitmap image = Draw(map);
                Assert.NotEmpty(drawn);
                // Whichever aerodrome was drawn first, the other is never reached, showing that
                // drawing stops at the first failure.
                Assert.DoesNotContain(drawn[0] == first ? second : first, drawn);
                // Red diagonals corner to corner, with the reason in a box in the middle.
                Color diagonal = image.GetPixel(40, 30);
                // (40, 30) lies on the line from the top-left corner with a 4:3 slope, and (200,
                // 150) lies further along the same line; the diagonal is expected strongly red and
                // the notice reddish.
                Assert.True(diagonal.R > 200 && diagonal.G < 60 && diagonal.B < 60, diagonal.ToString());
                Color notice = image.GetPixel(200, 150);
                Assert.True(notice.R > notice.G + 60, notice.ToString());
            }
            finally
            {
                main.Finish();
            }
        }
    }
}
