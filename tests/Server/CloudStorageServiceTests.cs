/*
 * Runs the cloud storage client and the waypoint folder sync against the server process of the
 * shared LocalServer fixture. Each instance builds its own CloudStorage on a ConnectivityQueue
 * whose Host runs every hand-off inline, and Run turns a job's callback into a blocking call. The
 * two waypoint tests work inside a briefing route run and compare the app's waypoints folder with
 * what the server stores under cloud/User in its data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Server
{
    // The cloud service as the waypoints screen uses it: one job at a time, each reporting to its
    // delegate; GetFile goes through the queued single-file request.
    public class CloudStorageServiceTests : IClassFixture<LocalServer>, IDisposable
    {
        /// <summary>
        /// Runs operations and UI-thread actions at once on the calling thread and lets every
        /// embedded chart file load, so no UI loop is needed.
        /// </summary>
        class Host : IDataManagerHost
        {
            public void EnqueueOperation(Action operation) { operation(); }
            public bool RunOnUIThread(Action action) { action(); return true; }
            public bool CanLoadData(ChartFileEmbeddedFile file) { return true; }
        }

        readonly string settings = Path.Combine(Path.GetTempPath(), "srv-cloud-" + Guid.NewGuid().ToString("N"));
        readonly CloudStorage cloud;
        readonly LocalServer server;

        public CloudStorageServiceTests(LocalServer server)
        {
            this.server = server;
            Directory.CreateDirectory(settings);
            // StorageServices is process-wide; whichever test class reaches it first initialises
            // it, and it stays in place for later tests.
            if (StorageServices.Instance == null)
                StorageServices.Initialize(new Android.App.Activity());
            var licensing = new LicensingService(Path.Combine(settings, PelroZoLicensing.PLANFILENAME));
            var queue = new ConnectivityQueue(new Host(), new InternetConnectivity("PelroZo", "1.0", licensing)) { SuppressErrorMessages = true };
            cloud = new CloudStorage(queue);
        }

        public void Dispose()
        {
            Directory.Delete(settings, true);
        }

        /// <summary>
        /// Starts a job and waits for its delegate; the service is ready again when it has finished.
        /// </summary>
        CloudStorageResponseType Run<T>(Action<CloudStorageDelegate<T>> start, out T finished) where T : CloudStorageJob
        {
            // The delegate may run on another thread, so it stores the job and status before
            // setting the event; the 30-second limit turns a job that never reports into a failed
            // assertion instead of a hung test.
            var done = new ManualResetEventSlim();
            CloudStorageResponseType status = CloudStorageResponseType.OK;
            T job = null;
            start((j, s) => { job = j; status = s; done.Set(); });
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            // Once the delegate has fired, the service must already be free for the next job.
            Assert.True(cloud.IsReady);
            finished = job;
            return status;
        }

        [Fact]
        public void WaypointsSavedToTheCloudOpenAgainAndAMissingFileIsReportedAsNotFound()
        {
            byte[] gpx = Encoding.UTF8.GetBytes("<gpx><wpt lat=\"51.5\" lon=\"-1.25\"><name>MILL</name></wpt></gpx>");
            CloudStoragePutFileJob put;
            CloudStorageGetFileJob got;

            Assert.Equal(CloudStorageResponseType.OK, Run<CloudStoragePutFileJob>(done => cloud.PutFile("default.waypoints.gpx", gpx, done), out put));
            Assert.Equal(CloudStorageResponseType.OK, Run<CloudStorageGetFileJob>(done => cloud.GetFile(CloudStorageRoot.User, "default.waypoints.gpx", done), out got));
            Assert.Equal(gpx, got.DownloadedBytes);

            // A name that was never uploaded must report NotFoundError with no bytes; got now
            // holds this second download, not the first.
            Assert.Equal(CloudStorageResponseType.NotFoundError, Run<CloudStorageGetFileJob>(done => cloud.GetFile(CloudStorageRoot.User, "none.waypoints.gpx", done), out got));
            Assert.Null(got.DownloadedBytes);
        }

        [Fact]
        public void AWaypointSavedIntoAFolderIsUploadedWithoutAsking()
        {
            Briefing.BriefingRoute.Run(ui =>
            {
                var manager = ui.Environment.DataManager.WaypointManager.UserWaypointManager;
                Assert.True(ui.RunUntil(() => manager.SuccessfullyLoaded));
                var folder = manager.AddNewFolder(StorageServices.Instance.WaypointsPath, "Synced");
                string uploaded = Path.Combine(server.Data, "cloud", "User", Path.GetFileName(folder.File));
                try
                {
                    // No sync is started in this test, so a file appearing under the server's
                    // cloud folder can only come from saving into the folder.
                    Assert.True(UserWaypointShell.AddOrEditWaypoint(manager, null, folder, new UserWaypoint("Mill", "", new EarthPosition(-1.25, 51.5))));
                    Assert.True(ui.RunUntil(() => File.Exists(uploaded)));
                    Assert.Equal("Mill", UserWaypointManager.ImportFromGpx(File.OpenRead(uploaded)).Single().Name);
                }
                finally
                {
                    manager.DeleteFile(StorageServices.Instance.WaypointsPath, folder);
                }
            });
        }

        [Fact]
        public void AFolderDeletedOrRenamedHereIsDeletedInTheCloudAndDoesNotComeBack()
        {
            Briefing.BriefingRoute.Run(ui =>
            {
                var manager = ui.Environment.DataManager.WaypointManager.UserWaypointManager;
                Assert.True(ui.RunUntil(() => manager.SuccessfullyLoaded));
                string local = StorageServices.Instance.WaypointsPath, stored = Path.Combine(server.Data, "cloud", "User");
                // A sync as the waypoint folders screen starts one.
                Action sync = () =>
                {
                    bool done = false;
                    // Maps only files with the waypoint extension in the local waypoints folder.
                    var job = new CloudStorageSync(ui.Environment.InternetConnectivity, new ExtensionLocalDirectoryMapping(UserWaypointManager.Extension, local));
                    job.Succeeded += (s, e) => done = true;
                    job.Go();
                    // Go returns at once; RunUntil polls until Succeeded has fired.
                    Assert.True(ui.RunUntil(() => done));
                };
                var gone = manager.AddNewFolder(local, "Gone");
                var moved = manager.AddNewFolder(local, "Moved");
                try
                {
                    // The first sync uploads both new folders before anything changes locally.
                    sync();
                    manager.DeleteFile(local, gone);
                    manager.RenameFile(local, moved, "Renamed");
                    // The second sync after the delete and rename shows that the removed names are
                    // not brought back from the cloud.
                    sync();
                    sync();
                    foreach (string folder in new[] { local, stored })
                        Assert.Equal(new[] { false, false, true }, new[] { "Gone", "Moved", "Renamed" }.Select(n => File.Exists(Path.Combine(folder, n + UserWaypointManager.Extension))));
                }
                finally
                {
                    // moved is the folder that was renamed to Renamed; the last sync carries its
                    // deletion to the cloud as well.
                    manager.DeleteFile(local, moved);
                    sync();
                }
            });
        }
    }
}
