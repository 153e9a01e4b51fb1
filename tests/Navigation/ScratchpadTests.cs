using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Android.Views;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Navigation
{
    // The in-flight scratchpad (the in-flight menu's Scratchpad): strokes drawn on a page are kept in
    // the page's file under the documents folder and come back when the page is shown again.
    public class ScratchpadTests : InFlight
    {
        static MotionEvent Touch(MotionEventActions action, float x, float y)
        {
            return (MotionEvent)Activator.CreateInstance(typeof(MotionEvent), BindingFlags.Instance | BindingFlags.NonPublic, null,
                new object[] { action, x, y, x, y, 0L }, null);
        }

        [Fact]
        public void TheScratchpadPageIsAWhiteSheetUnderTheInk()
        {
            On(() =>
            {
                var view = (ScratchpadPageView)new Scratchpad().Content;
                view.Layout(0, 0, 100, 100);
                var bitmap = Android.Graphics.Bitmap.CreateBitmap(100, 100, Android.Graphics.Bitmap.Config.Argb8888);
                view.Draw(new Android.Graphics.Canvas(bitmap));
                Assert.Equal(Color.White.ToArgb(), bitmap.Image.GetPixel(50, 50).ToArgb());
            });
        }

        [Fact]
        public void AStrokeDrawnOnTheScratchpadIsSavedAndReadBackAndClearLeavesAnEmptyPage()
        {
            On(() =>
            {
                var pad = new Scratchpad();
                var view = (ScratchpadPageView)pad.Content;
                var page = view.Page;
                view.ClearData();

                // A stroke is the touch-down point and the points moved through.
                view.OnTouchEvent(Touch(MotionEventActions.Down, 10, 10));
                view.OnTouchEvent(Touch(MotionEventActions.Move, 20, 25));
                view.OnTouchEvent(Touch(MotionEventActions.Move, 30, 40));
                view.OnTouchEvent(Touch(MotionEventActions.Up, 30, 40));

                // Hidden, the page lets its strokes go; shown again, they are read from its file.
                pad.OnDisappearing();
                Assert.Equal(new[] { new PointF(10, 10), new PointF(20, 25), new PointF(30, 40) }, page.Data.Single());

                view.ClearData();
                page.UnloadData();
                Assert.Empty(page.Data);
            });
        }

        [Fact]
        public void ACancelledStrokeIsNotJoinedToTheNextStroke()
        {
            On(() =>
            {
                var view = (ScratchpadPageView)new Scratchpad().Content;
                view.ClearData();
                view.OnTouchEvent(Touch(MotionEventActions.Down, 10, 10));
                view.OnTouchEvent(Touch(MotionEventActions.Move, 20, 25));
                view.OnTouchEvent(Touch(MotionEventActions.Cancel, 20, 25));
                view.OnTouchEvent(Touch(MotionEventActions.Down, 50, 50));
                view.OnTouchEvent(Touch(MotionEventActions.Up, 50, 50));
                Assert.Equal(new[] { new PointF(50, 50) }, view.Page.Data.Single());
                view.ClearData();
            });
        }
    }
}
