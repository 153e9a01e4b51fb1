/*
 * Presses the planning shell's home button over a 400 by 300 map, then waits for the map's
 * animation to end before checking where it stopped. The planning options belong to the
 * environment, so the home airfield is reset to Unknown in finally.
 */
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Views;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.UI
{
    public class HomeTests
    {
        static readonly EarthPosition Home = new EarthPosition(-1.32, 51.84);

        [Fact]
        public void TheHomeButtonTakesTheMapToTheHomeAirfieldAtThePreferredScale()
        {
            new Activity().StartActivity(typeof(Activity1));
            var main = Assert.IsType<Activity1>(ActivityHost.Current);
            var planning = main.Environment.Options.PlanningOptions;
            try
            {
                MapView map = main.Map;
                // The map is measured and laid out first so the projection has a size to centre
                // on.
                map.Measure(View.MeasureSpec.MakeMeasureSpec(400, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(300, MeasureSpecMode.Exactly));
                map.Layout(0, 0, 400, 300);
                map.Projection.CentrePoint = new EarthPosition(0.18, 52.20);
                map.Projection.Scale = 1000000;

                // With no home airfield, Home leaves the map where it is.
                PlanningShellFunctions.Home(map, planning);
                // With no home airfield set, Home did nothing and started no animation.
                Assert.False(map.IsAnimating);

                planning.HomeAirfieldPosition = Home;
                planning.PreferredMapScale = 250000;
                // buttonHome is private to PlanningShell; clicking it follows the same path as a
                // user's press.
                var home = (View)typeof(PlanningShell).GetField("buttonHome", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main.MainScreen.PlanningShell);
                home.PerformClick();

                var watch = Stopwatch.StartNew();
                // Waits at most 10 seconds for the animation, after which the assertions report
                // wherever the map stopped.
                while (map.IsAnimating && watch.ElapsedMilliseconds < 10000)
                    Thread.Sleep(20);
                // Within a few pixels of the field (the projection keeps its centre on a pixel).
                Assert.True(GreatCircle.CalculateDistance(map.Projection.CentrePoint, Home) < 0.15);
                // The scale is compared to one decimal place.
                Assert.Equal(250000, map.Projection.Scale, 1);
            }
            finally
            {
                planning.HomeAirfieldPosition = EarthPosition.Unknown;
                main.Finish();
            }
        }
    }
}
