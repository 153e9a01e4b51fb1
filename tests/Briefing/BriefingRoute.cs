using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.OS;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo;

namespace GarvelixPelroZo.Tests.Briefing
{
    /// <summary>
    /// The main activity on a UI thread of its own, as the launcher runs it: what the program posts
    /// (its timers, the end of the route calculation) runs on that thread, in order, between the
    /// steps of the test. The looper is given back as it was when the test ends.
    /// </summary>
    sealed class BriefingRoute : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public Activity1 Main { get; private set; }

        public ApplicationEnvironment Environment => Main.Environment;

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => d(state);

        public override SynchronizationContext CreateCopy() => this;

        public static void Run(Action<BriefingRoute> body)
        {
            FieldInfo contextField = typeof(Looper).GetField("context", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo threadField = typeof(Looper).GetField("thread", BindingFlags.Instance | BindingFlags.NonPublic);
            object oldContext = contextField.GetValue(Looper.MainLooper), oldThread = threadField.GetValue(Looper.MainLooper);
            Exception failure = null;
            var thread = new Thread(() =>
            {
                var ui = new BriefingRoute();
                SynchronizationContext.SetSynchronizationContext(ui);
                Looper.PrepareMainLooper();
                try
                {
                    new Activity().StartActivity(typeof(Activity1));
                    ui.Main = (Activity1)ActivityHost.Current;
                    try
                    {
                        body(ui);
                    }
                    finally
                    {
                        ui.Main.Finish();
                    }
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            contextField.SetValue(Looper.MainLooper, oldContext);
            threadField.SetValue(Looper.MainLooper, oldThread);
            if (failure != null)
                throw new Exception("On the UI thread: " + failure.Message, failure);
        }

        /// <summary>
        /// Runs what is posted to the UI thread until the condition holds, for at most 20 seconds.
        /// </summary>
        public bool RunUntil(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            while (!condition())
            {
                TimeSpan left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || !queue.TryTake(out Action action, left))
                    return condition();
                action();
            }
            return true;
        }

        /// <summary>
        /// Follows an "ios:" link of the screen's page as the web view hands it on when tapped.
        /// </summary>
        public static void Tap(Garvelix.PelroZo.UI.SimpleWebViewController screen, string url)
        {
            object client = typeof(Garvelix.PelroZo.UI.WebViewWithScrollPreservation).GetField("webViewClient", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen.WebView);
            ((Android.Webkit.WebViewClient)client).ShouldOverrideUrlLoading(screen.WebView, url);
        }

        /// <summary>
        /// Loads two airfields and plans a route from one to the other through a turning point at
        /// 2000 ft, then runs the UI thread until the route's penetration calculation is in.
        /// </summary>
        public Aerodrome[] Plan()
        {
            var shoreham = new Aerodrome("Shoreham", new EarthPosition(-0.297, 50.836), IcaoEntity.GetIcaoEntity("EGKA"), "");
            var goodwood = new Aerodrome("Goodwood", new EarthPosition(-0.759, 50.859), IcaoEntity.GetIcaoEntity("EGHR"), "");
            Environment.DataManager.WaypointManager.AerodromeManager.AddLooseItemsForegroundThread(new[] { shoreham, goodwood });

            bool calculated = false;
            Environment.PlanningServices.PenetrationCalculation.ResultsChanged += (s, e) => calculated = Environment.PlanningServices.PenetrationCalculation.Results != null;
            Journey journey = Environment.Trip.SelectedJourney;
            journey.AddTurningpoint(shoreham.Position);
            journey.AddTurningpoint(new EarthPosition(-0.5, 51.0));
            journey.AddTurningpoint(goodwood.Position);
            journey.SetLevel(VerticalPosition.Altitude(2000));
            if (!RunUntil(() => calculated))
                throw new TimeoutException("The route calculation did not finish");
            return new[] { shoreham, goodwood };
        }
    }
}
