/*
 * Feeds hand-built server replies to the NOTAM download agent and checks what the manager keeps in
 * memory and in notam_*.bin files. Each reply holds a count, the London FIR, a tag and the tag's
 * data. The tests show tag 2 carrying a new briefing, tag 1 a still-valid time and tag 0 marking
 * the FIR unsupported, while an unknown tag is ignored. The constructor wires the manager to a
 * queue whose host runs work at once, loads state from an empty folder and creates the agent.
 * Dispose releases the held briefing and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Briefing;
using Xunit;

namespace GarvelixPelroZo.Tests.Briefing
{
    public class NotamDownloadTests : IDisposable
    {
        /// <summary>
        /// Runs queued operations and UI-thread actions inline, so each HandleResponse call has
        /// finished its work before the next assertion.
        /// </summary>
        class ImmediateHost : IDataManagerHost
        {
            public void EnqueueOperation(Action operation) { operation(); }
            public bool RunOnUIThread(Action action) { action(); return true; }
            public bool CanLoadData(ChartFileEmbeddedFile file) { return true; }
        }

        static readonly IcaoEntity London = IcaoEntity.GetIcaoEntity("EGTT");

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "brief-notam-" + Guid.NewGuid().ToString("N"));
        readonly NotamDownloadManager manager;
        readonly NotamDownloadDifferencesAgent agent;

        public NotamDownloadTests()
        {
            Directory.CreateDirectory(folder);
            var licensing = new LicensingService(Path.Combine(folder, PelroZoLicensing.PLANFILENAME));
            var queue = new ConnectivityQueue(new ImmediateHost(), new InternetConnectivity("PelroZo", "1.0", licensing));
            manager = new NotamDownloadManager(new NotamManager(new MapDataManager(), new AirspaceAlterationsManager()), new BulletinDownloadManager(queue));
            manager.LoadSerializedState(folder);
            agent = new NotamDownloadDifferencesAgent(manager);
        }

        public void Dispose()
        {
            // The held briefing is disposed first so its file is released before the folder is
            // deleted. The null check covers tests that store nothing.
            foreach (DiskFirBriefing briefing in new[] { manager.NotamManager.GetPackageForFir(London) })
                if (briefing != null) briefing.Dispose();
            Directory.Delete(folder, true);
        }

        static byte[] Briefing(DateTime validAt)
        {
            // Builds a briefing with no NOTAMs, valid at the given time, with its other time set
            // one hour earlier.
            var briefing = new FirBriefing(London, validAt, validAt.AddHours(-1)) { Notams = new Notam[0] };
            var stream = new MemoryStream();
            briefing.Serialize(new BinaryWriter(stream, Encoding.UTF8), 4);
            return stream.ToArray();
        }

        /// <summary>
        /// The server's answer for one FIR: a count, the FIR, a tag and the tag's data.
        /// </summary>
        static byte[] Reply(byte tag, byte[] data)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream, Encoding.UTF8);
            // The count is written as a two-byte unsigned value. Write(byte[]) adds no length
            // prefix, so the tag's data follows the tag directly.
            writer.Write((ushort)1);
            writer.Write(London.ToBytes());
            writer.Write(tag);
            writer.Write(data);
            return stream.ToArray();
        }

        static byte[] NewBriefing(DateTime validAt)
        {
            byte[] briefing = Briefing(validAt);
            // Tag 2 data is a four-byte length followed by the serialized briefing; a 100-byte
            // briefing gives 104 bytes of data.
            return Reply(2, BitConverter.GetBytes(briefing.Length).Concat(briefing).ToArray());
        }

        string[] Files()
        {
            return Directory.GetFiles(folder, "notam_*.bin");
        }

        [Fact]
        public void ANewBriefingFromTheServerIsStoredAndReplacesTheOldOne()
        {
            DateTime earlier = DateTime.UtcNow.AddHours(-2);
            agent.HandleResponse(NewBriefing(earlier), null);
            Assert.Equal(earlier.ToFileTimeUtc(), manager.NotamManager.GetPackageForFir(London).ValidAt.ToFileTimeUtc());

            System.Threading.Thread.Sleep(2);
            DateTime later = DateTime.UtcNow.AddMinutes(-1);
            agent.HandleResponse(NewBriefing(later), null);
            Assert.Equal(later.ToFileTimeUtc(), manager.NotamManager.GetPackageForFir(London).ValidAt.ToFileTimeUtc());
            // The old briefing's file goes with it.
            Assert.Single(Files());

            // A briefing no newer than the one held is dropped, file and all.
            System.Threading.Thread.Sleep(2);
            agent.HandleResponse(NewBriefing(earlier), null);
            Assert.Equal(later.ToFileTimeUtc(), manager.NotamManager.GetPackageForFir(London).ValidAt.ToFileTimeUtc());
            Assert.Single(Files());
        }

        [Fact]
        public void AStillValidAnswerRenewsTheBriefingOnDisk()
        {
            agent.HandleResponse(NewBriefing(DateTime.UtcNow.AddHours(-3)), null);
            // A briefing three hours old is expected to raise the stale warning and to need an
            // update.
            Assert.True(NotamDownloadManager.ShouldWarnAboutStaleBriefing(DateTime.UtcNow - manager.NotamManager.GetPackageForFir(London).ValidAt));
            Assert.True(agent.IsUpdateNeeded(London));

            // Tag 1 data is a four-byte count of seconds from ConvertDateTimeToSeconds. Although
            // that count names a time an hour back, the renewed ValidAt is later asserted to be
            // within a minute of now.
            agent.HandleResponse(Reply(1, BitConverter.GetBytes(BulletinDownloadManager.ConvertDateTimeToSeconds(DateTime.UtcNow.AddHours(-1)))), null);
            DiskFirBriefing renewed = manager.NotamManager.GetPackageForFir(London);
            Assert.False(NotamDownloadManager.ShouldWarnAboutStaleBriefing(DateTime.UtcNow - renewed.ValidAt));
            // A FIR checked just now is not asked for again.
            Assert.False(agent.IsUpdateNeeded(London));
            // ProduceRequest returns null when none of the listed FIRs needs an update.
            Assert.Null(agent.ProduceRequest(new List<IcaoEntity> { London }));

            // The new time is written into the file, so it holds after a restart.
            renewed.Dispose();
            // Exactly one notam file is expected, and it is read back from disk afresh rather than
            // taken from memory.
            DiskFirBriefing reread = DiskFirBriefing.Deserialize(Files().Single());
            Assert.True(DateTime.UtcNow - reread.ValidAt < TimeSpan.FromMinutes(1));
            reread.Dispose();
        }

        [Fact]
        public void AFirTheServerCannotBriefIsMarkedUnsupported()
        {
            Assert.False(manager.IsNotamBriefingUnsupported(London));
            // An empty tag 0 reply marks London unsupported; a later tag 2 briefing clears the
            // mark.
            agent.HandleResponse(Reply(0, new byte[0]), null);
            Assert.True(manager.IsNotamBriefingUnsupported(London));

            // An answer with an unknown tag is not read further.
            agent.HandleResponse(Reply(9, new byte[0]), null);
            // An unknown tag stores no package, even though the FIR is named in the reply.
            Assert.Null(manager.NotamManager.GetPackageForFir(London));

            agent.HandleResponse(NewBriefing(DateTime.UtcNow), null);
            Assert.False(manager.IsNotamBriefingUnsupported(London));
        }

        [Fact]
        public void OnStartTheNewestBriefingOfEachFirIsKept()
        {
            // The file kept is the readable EGTT one with the latest valid time, not the one with
            // the highest number. The .4 file is unreadable and the .1 file is older.
            File.WriteAllBytes(Path.Combine(folder, "notam_EGTT.1.bin"), Briefing(DateTime.UtcNow.AddHours(-2)));
            File.WriteAllBytes(Path.Combine(folder, "notam_EGTT.2.bin"), Briefing(DateTime.UtcNow.AddHours(-1)));
            // The EGPX briefing is two days old and is dropped even though it is that FIR's only
            // file.
            File.WriteAllBytes(Path.Combine(folder, "notam_EGPX.3.bin"), Briefing(DateTime.UtcNow.AddDays(-2)));
            File.WriteAllBytes(Path.Combine(folder, "notam_EGTT.4.bin"), new byte[] { 1, 2, 3 });

            // A second load from the same folder, after the constructor's load of the empty
            // folder, picks up the files written above.
            var state = manager.LoadSerializedState(folder);

            DiskFirBriefing kept = state.FirBriefings.Single();
            Assert.Equal("notam_EGTT.2.bin", Path.GetFileName(kept.Stream.Name));
            // The older, the day-old and the unreadable files are deleted.
            Assert.Equal(new[] { "notam_EGTT.2.bin" }, Files().Select(Path.GetFileName));
            kept.Dispose();
        }
    }
}
