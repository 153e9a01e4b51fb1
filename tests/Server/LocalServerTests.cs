/*
 * Provides the LocalServer fixture shared by the server tests, and the part of LocalServerTests
 * that builds their services. The fixture writes METAR and TAF files into its data folder, picks a
 * free loopback port, starts Server.exe under mono on it, waits until the port accepts
 * connections, and sets the environment variables the program reads for the server address and
 * scheme; Dispose kills the process and deletes the folder. Each LocalServerTests instance builds
 * a licence, an InternetConnectivity and a BulletinDownloadManager over a queue that runs
 * everything inline.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Weather;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Briefing;
using Xunit;

namespace GarvelixPelroZo.Tests.Server
{
    /// <summary>
    /// Starts the local replacement of the server (stubs/Server) on a free loopback port with a data
    /// folder made here, and points the program at it through its setting.
    /// </summary>
    public class LocalServer : IDisposable
    {
        readonly Process process;

        public readonly string Data = Path.Combine(Path.GetTempPath(), "srv-data-" + Guid.NewGuid().ToString("N"));

        /// <summary>What the server wrote: each request and what it did about it.</summary>
        public readonly List<string> Log = new List<string>();

        /// <summary>
        /// Both times are cut to the whole minute because the bulletins carry no seconds, and the
        /// tests compare them exactly with what the program parses. Example: at 10:47:31 UTC,
        /// Observed is 10:07:00 and Issued is 08:47:00.
        /// </summary>
        public readonly DateTime Observed = Minute(DateTime.UtcNow.AddMinutes(-40)), Issued = Minute(DateTime.UtcNow.AddHours(-2));

        static DateTime Minute(DateTime time)
        {
            return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, DateTimeKind.Utc);
        }

        static string Stamp(DateTime time, string format)
        {
            return time.ToString(format, CultureInfo.InvariantCulture);
        }

        public LocalServer()
        {
            Directory.CreateDirectory(Data);
            // Reports of the last hours: the program drops a METAR nine hours after it was observed.
            Write("metar/EGLL.TXT", Stamp(Observed, "yyyy/MM/dd HH:mm") + "\nEGLL " + Stamp(Observed, "ddHHmm") + "Z 24010KT 9999 FEW030 08/04 Q1012\n");
            // Like the METAR, the TAF file starts with a yyyy/MM/dd HH:mm line; the report's
            // validity runs from the issue hour to the same hour a day later, so an issue on day
            // 12 at 08:47 gives 120847Z and 1208/1308.
            Write("taf/EGLL.TXT", Stamp(Issued, "yyyy/MM/dd HH:mm") + "\nTAF EGLL " + Stamp(Issued, "ddHHmm") + "Z " + Stamp(Issued, "ddHH") + "/" + Stamp(Issued.AddHours(24), "ddHH") + " 24012KT 9999 SCT030\n");

            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string exe = Path.Combine(Path.GetDirectoryName(typeof(LocalServer).Assembly.Location), "Server.exe");
            // Both paths are quoted because they may contain spaces; the server takes the port and
            // the data folder as its two arguments.
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + Data + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Output lines arrive on another thread, so additions are made under a lock on Log.
            process.OutputDataReceived += (s, e) => { lock (Log) Log.Add(e.Data); };
            process.BeginOutputReadLine();

            // Tries to connect every 100 ms; the exception filter stops matching after 100
            // failures, about ten seconds, and the SocketException then fails the fixture.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        break;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }

            // Set only after the server answers; these variables are process-wide and stay set for
            // all later tests.
            Environment.SetEnvironmentVariable("PELROZO_SERVER", "127.0.0.1:" + port);
            Environment.SetEnvironmentVariable("PELROZO_SERVER_SCHEME", "http");
        }

        /// <summary>
        /// Writes text to a path relative to the data folder, creating its subfolders, so tests can
        /// change what the server returns between requests.
        /// </summary>
        public void Write(string name, string text)
        {
            string path = Path.Combine(Data, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            Directory.Delete(Data, true);
        }
    }

    public partial class LocalServerTests : IClassFixture<LocalServer>, IDisposable
    {
        class Host : IDataManagerHost
        {
            public void EnqueueOperation(Action operation) { operation(); }
            public bool RunOnUIThread(Action action) { action(); return true; }
            public bool CanLoadData(ChartFileEmbeddedFile file) { return true; }
        }

        readonly LocalServer server;
        readonly string settings = Path.Combine(Path.GetTempPath(), "srv-settings-" + Guid.NewGuid().ToString("N"));
        readonly InternetConnectivity connectivity;
        readonly BulletinDownloadManager bulletins;

        public LocalServerTests(LocalServer server)
        {
            this.server = server;
            Directory.CreateDirectory(settings);
            if (StorageServices.Instance == null)
                StorageServices.Initialize(new Android.App.Activity());
            var licensing = new LicensingService(Path.Combine(settings, PelroZoLicensing.PLANFILENAME));
            connectivity = new InternetConnectivity("PelroZo", "1.0", licensing);
            var queue = new ConnectivityQueue(new Host(), connectivity) { SuppressErrorMessages = true };
            bulletins = new BulletinDownloadManager(queue);
        }

        public void Dispose()
        {
            Directory.Delete(settings, true);
        }

        /// <summary>
        /// Polls up to 300 times at 100 ms, about 30 seconds, then asserts once more, so a
        /// condition that never comes true fails the test.
        /// </summary>
        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 300 && !done(); i++)
                Thread.Sleep(100);
            Assert.True(done());
        }

        [Fact]
        public void ABulletinRefreshBringsTheMetarAndTafOfEachAirfieldThatHasThem()
        {
            var container = new TafMetarContainer();
            // The service is created only for its effect on the bulletins manager and the
            // container; no reference to it is kept.
            new TafMetarService(bulletins, container, settings);
            IcaoEntity heathrow = IcaoEntity.GetIcaoEntity("EGLL"), gatwick = IcaoEntity.GetIcaoEntity("EGKK");
            bulletins.SetPermanentAirfields(new[] { heathrow, gatwick });

            // The airfields are set first; SignalReady then lets the manager start downloading.
            bulletins.SignalReady();

            WaitFor(() => container.GetCachedTaf(heathrow) != null && container.GetCachedMetar(heathrow) != null);
            Metar metar = container.GetCachedMetar(heathrow);
            Assert.Equal(server.Observed, metar.Observed);
            Assert.Contains("24010KT", metar.RawBulletin);
            // The TAF's Forecast time must equal the issue time written into the file, down to the
            // minute.
            Assert.Equal(server.Issued, container.GetCachedTaf(heathrow).Forecast);
            // The server has no reports for Gatwick.
            Assert.Null(container.GetCachedMetar(gatwick));
        }
    }
}
