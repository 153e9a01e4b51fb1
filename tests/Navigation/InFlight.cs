using System;
using System.Threading;
using Android.App;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Navigation;
using GarvelixPelroZo.Tests.Planning;
using Xunit;

namespace GarvelixPelroZo.Tests.Navigation
{
    // The environment Activity1 builds, run on a UI thread as the launcher runs it (tests/Planning/
    // UiThread): timers, fixes and calculations post onto it one at a time, as on Android. Each test
    // calls the program through On(...) and waits for what the program does in its own time.
    public abstract class InFlight : IDisposable
    {
        readonly UiThread ui = new UiThread();
        internal readonly Activity1 Main;
        internal readonly ApplicationEnvironment Environment;
        internal readonly NavigationServices Services;

        protected InFlight()
        {
            Main = ui.Invoke(() =>
            {
                new Activity().StartActivity(typeof(Activity1));
                return Assert.IsType<Activity1>(ActivityHost.Current);
            });
            Environment = Main.Environment;
            Services = Environment.InFlightServices;
        }

        public void Dispose()
        {
            try
            {
                On(() =>
                {
                    Services.GpsServices.CloseDevice();
                    Environment.Trip.SelectedJourney.Clear();
                    Main.Finish();
                });
            }
            finally
            {
                ui.Dispose();
            }
        }

        internal void On(Action action)
        {
            ui.Invoke(action);
        }

        internal T On<T>(Func<T> function)
        {
            return ui.Invoke(function);
        }

        GpsProvider provider;

        // Flies at 100 knots on the given track: one fix from location services at the position,
        // waited for until navigation has it.
        internal void Fly(EarthPosition position, float track)
        {
            if (provider == null)
                provider = On(() =>
                {
                    var opened = new GpsProvider();
                    Services.GpsServices.Open(opened, null);
                    return opened;
                });
            On(() => provider.OnLocationChanged(LocationServicesTests.Fix(position, 51.44f, track)));
            WaitFor(() => Services.NavigationData.Position == position);
        }

        internal void WaitFor(Func<bool> condition, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(10);
            bool met;
            while (!(met = On(condition)) && DateTime.UtcNow < until)
                Thread.Sleep(20);
            Assert.True(met, "waited in vain at line " + line);
        }
    }
}
