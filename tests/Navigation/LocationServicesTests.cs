using System;
using System.Linq;
using Android.Locations;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Navigation;
using Xunit;

namespace GarvelixPelroZo.Tests.Navigation
{
    // Flying with the device's own location services. LaunchGpsCore first checks the login's
    // subscription; the login always refuses here, so these tests start behind that check with what
    // it then does: GpsServices.Open with the location provider and the GPS trial options.
    public class LocationServicesTests : InFlight
    {
        // A fix as Android's location manager hands it to its listener (the stand-in makes none),
        // 300 m up.
        internal static Location Fix(EarthPosition position, float metresPerSecond, float bearing, float accuracyMetres = 41)
        {
            var location = (Location)Activator.CreateInstance(typeof(Location), true);
            foreach (var value in new (string, object)[] { ("Longitude", position.LongitudeInDegrees), ("Latitude", position.LatitudeInDegrees),
                ("HasAltitude", true), ("Altitude", 300.0), ("HasBearing", true), ("Bearing", bearing), ("HasAccuracy", true), ("Accuracy", accuracyMetres),
                ("Speed", metresPerSecond), ("Time", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) })
                typeof(Location).GetProperty(value.Item1).SetValue(location, value.Item2);
            return location;
        }

        [Fact]
        public void LocationServicesFixesReachNavigationAndEndTheWaitingForLocationWarning()
        {
            var provider = On(() =>
            {
                var opened = new GpsProvider();
                Services.GpsServices.Open(opened, null);
                return opened;
            });
            Assert.True(On(() => Services.NavigationData.Navigating));
            Assert.Equal("Waiting for Location Data", On(() => Assert.IsType<GpsWarning>(Services.WarningService.Warning).HeaderText));

            // 51.44 m/s is 100 knots; an accuracy of 41 m is an HDOP of 2, an excellent fix.
            var here = new EarthPosition(-1.2, 51.3);
            On(() => provider.OnLocationChanged(Fix(here, 51.44f, 90f)));
            WaitFor(() => Services.NavigationData.Position == here);
            var data = Services.NavigationData;
            Assert.Equal(100, On(() => data.Speed), 0);
            Assert.Equal(90, On(() => data.Track));
            Assert.Equal(984, On(() => data.Altitude), 0);
            Assert.Equal(GpsFixState.Excellent, On(() => data.GpsFixState));
            Assert.Equal(41, On(() => data.HorizontalAccuracyMetres), 1);
            WaitFor(() => !(Services.WarningService.Warning is GpsWarning));

            On(() => Services.GpsServices.CloseDevice());
            Assert.False(On(() => data.Navigating));
            Assert.Equal(EarthPosition.Unknown, On(() => data.Position));
        }

        [Fact]
        public void TheFixQualityFollowsTheAccuracyAndAnUnsureHeightOrSpeedIsNotTaken()
        {
            var provider = On(() =>
            {
                var opened = new GpsProvider();
                Services.GpsServices.Open(opened, null);
                return opened;
            });
            var data = Services.NavigationData;
            // The accuracy over 20.5 m is the dilution of precision: above 4 good, above 9
            // moderate, above 15 poor; a vertical one above 15 leaves the altitude unknown.
            var bands = new (float, GpsFixState)[] { (100, GpsFixState.Good), (205, GpsFixState.Moderate), (400, GpsFixState.Poor) };
            for (int i = 0; i < bands.Length; i++)
            {
                var here = new EarthPosition(-1.2, 51.3 + i * 0.01);
                On(() => provider.OnLocationChanged(Fix(here, 51.44f, 90f, bands[i].Item1)));
                WaitFor(() => data.Position == here);
                Assert.Equal(bands[i].Item2, On(() => data.GpsFixState));
                Assert.Equal(bands[i].Item1, On(() => data.HorizontalAccuracyMetres), 0);
            }
            Assert.True(float.IsNaN(On(() => data.Altitude)));

            // 2000 knots or more is no speed.
            var fast = new EarthPosition(-1.2, 51.4);
            On(() => provider.OnLocationChanged(Fix(fast, 1100f, 90f)));
            WaitFor(() => data.Position == fast);
            Assert.True(float.IsNaN(On(() => data.Speed)));
            Assert.Equal(984, On(() => data.Altitude), 0);
        }

        [Fact]
        public void AGpsReceiversFixesAreRecordedInABlackBoxAndOnlyTheLastFiveAreKept()
        {
            string logs = StorageServices.Instance.LogsPath;
            System.IO.Directory.CreateDirectory(logs);
            foreach (string old in System.IO.Directory.GetFiles(logs, "*.blackbox"))
                System.IO.File.Delete(old);
            // Six earlier recordings, the first the oldest.
            for (int i = 0; i < 6; i++)
            {
                string file = System.IO.Path.Combine(logs, "old" + i + ".gps.blackbox");
                System.IO.File.WriteAllBytes(file, new byte[] { 1 });
                System.IO.File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddDays(i - 10));
            }

            // The simulator is not recorded.
            On(() => Garvelix.PelroZo.Planning.PlanningShellFunctions.LaunchSimulator(Environment));
            On(() => Services.GpsServices.CloseDevice());
            Assert.Equal(6, System.IO.Directory.GetFiles(logs, "*.blackbox").Length);

            On(() => Services.GpsServices.Open(new GpsProvider(), null));
            var names = System.IO.Directory.GetFiles(logs, "*.blackbox").Select(System.IO.Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(5, names.Length);
            Assert.DoesNotContain("old0.gps.blackbox", names);
            Assert.DoesNotContain("old1.gps.blackbox", names);
            string recording = System.IO.Path.Combine(logs, names.Single(n => !n.StartsWith("old")));

            // Closing ends the recording with a zero byte after the version, start time and rows.
            On(() => Services.GpsServices.CloseDevice());
            byte[] bytes = System.IO.File.ReadAllBytes(recording);
            Assert.Equal(1, BitConverter.ToInt32(bytes, 0));
            Assert.Equal(0, bytes[bytes.Length - 1]);
            foreach (string file in System.IO.Directory.GetFiles(logs, "*.blackbox"))
                System.IO.File.Delete(file);
        }
    }
}
