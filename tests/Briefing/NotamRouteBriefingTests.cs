/*
 * Builds a London FIR briefing with five NOTAMs, hands it to the download agent inside a running
 * app with a planned route, and renders the NOTAM page for that route. The assertions check the
 * order of the page's groups, the takeoff and landing headings, and that a warning far from the
 * route is left out. The stored briefing is removed from the manager and from disk afterwards,
 * even if rendering fails.
 */
using System;
using System.IO;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Xunit;

namespace GarvelixPelroZo.Tests.Briefing
{
    public class NotamRouteBriefingTests
    {
        static readonly IcaoEntity London = IcaoEntity.GetIcaoEntity("EGTT");

        /// <summary>
        /// The four-letter code is split into two two-letter parts, so a shorter code throws. Every
        /// NOTAM is valid from a day ago to five days ahead, so it is in force whenever the test
        /// runs.
        /// </summary>
        static Notam Notam(short number, string code, NotamScope scope, string itemA, EarthPosition position, ushort radius, string text)
        {
            DateTime now = DateTime.UtcNow;
            return new Notam(new NotamIdentifier(London, 'A', 2026, number), London, code.Substring(0, 2), code.Substring(2, 2), NotamTraffic.IfrVfr,
                NotamPurpose.NBO, scope, 0, 20, position, radius, itemA, now.AddDays(-1), now.AddDays(5), false, string.Empty, text, string.Empty, string.Empty);
        }

        /// <summary>
        /// The server's new briefing for the London FIR, as NotamDownloadTests sends it.
        /// </summary>
        static byte[] Reply(params Notam[] notams)
        {
            var briefing = new FirBriefing(London, DateTime.UtcNow, DateTime.UtcNow.AddHours(-1)) { Notams = notams };
            var stream = new MemoryStream();
            briefing.Serialize(new BinaryWriter(stream, Encoding.UTF8), 4);
            byte[] data = stream.ToArray();
            var reply = new MemoryStream();
            var writer = new BinaryWriter(reply, Encoding.UTF8);
            writer.Write((ushort)1);
            writer.Write(London.ToBytes());
            writer.Write((byte)2);
            // Here the length prefix is written with BinaryWriter.Write(int), which is always four
            // little-endian bytes. That is the same layout BitConverter gives on little-endian
            // platforms.
            writer.Write(data.Length);
            writer.Write(data);
            return reply.ToArray();
        }

        [Fact]
        public void TheRouteBriefingGroupsTheNotamsOfItsAirfieldsTheWarningsItPassesAndTheFirsGeneralInformation()
        {
            BriefingRoute.Run(ui =>
            {
                var environment = ui.Environment;
                // A circular FIR of radius 100 around the near warning's position, reaching from
                // altitude 0 to FL245, is added before the briefing arrives.
                var fir = new AirspaceEntity(AirspaceType.Fir, AirspaceClassification.G, AirspaceActive.Active, AirspaceApplicability.Unspecified,
                    "LONDON FIR", "EGTT", string.Empty, string.Empty, string.Empty, string.Empty, new CircleGeometry(new EarthPosition(-0.5, 51), 100),
                    new VerticalGeometry(VerticalPosition.Altitude(0), VerticalPosition.FlightLevel(245)));
                environment.DataManager.AirspaceManager.AddLooseItemsForegroundThread(new[] { fir });
                new NotamDownloadDifferencesAgent(environment.NotamDownloadManager).HandleResponse(Reply(
                    Notam(1, "MRLC", NotamScope.Aerodrome, "EGKA", new EarthPosition(-0.297, 50.836), 5, "RWY 02/20 CLOSED"),
                    Notam(2, "FAAH", NotamScope.Aerodrome, "EGHR", new EarthPosition(-0.759, 50.859), 5, "AD HOURS CHANGED"),
                    Notam(3, "WELW", NotamScope.Warning, "EGTT", new EarthPosition(-0.5, 51.0), 2, "PARACHUTE DROPPING"),
                    Notam(4, "WELW", NotamScope.Warning, "EGTT", new EarthPosition(-3.0, 52.5), 2, "MODEL FLYING FAR AWAY"),
                    Notam(5, "AFXX", NotamScope.Enroute, "EGTT", new EarthPosition(-1.0, 52.0), 999, "NEW AIP AMENDMENT")), null);
                // RunUntil's result is asserted, so the test fails if the package never appears.
                Assert.True(ui.RunUntil(() => environment.DataManager.NotamManager.GetPackageForFir(London) != null));
                DiskFirBriefing package = environment.DataManager.NotamManager.GetPackageForFir(London);
                string html;
                try
                {
                    ui.Plan();
                    var page = new NotamHtmlOutputInteraction();
                    // The page is hooked to the environment only while its HTML is generated.
                    page.Hook(environment);
                    html = page.GenerateHtml();
                    page.Unhook();
                }
                finally
                {
                    // The file name is read before disposal. The package is then removed from the
                    // manager so later lookups miss it, and its file is deleted.
                    string file = package.Stream.Name;
                    environment.DataManager.NotamManager.Remove(package);
                    package.Dispose();
                    File.Delete(file);
                }

                // Take-off, the warnings along the route, landing, then the FIR's general information.
                int takeoff = html.IndexOf("RWY 02/20 CLOSED"), warning = html.IndexOf("PARACHUTE DROPPING"),
                    landing = html.IndexOf("AD HOURS CHANGED"), general = html.IndexOf("NEW AIP AMENDMENT");
                // The HTML is passed as the assertion message, so a failure shows the whole page.
                // An index of -1 for any text breaks the chain, because takeoff must be at least 0
                // and each later index must be larger.
                Assert.True(takeoff >= 0 && takeoff < warning && warning < landing && landing < general, html);
                Assert.Contains("Takeoff: Shoreham", html);
                Assert.Contains("Landing: Goodwood", html);
                // A warning far from the route is left out.
                Assert.DoesNotContain("MODEL FLYING FAR AWAY", html);
            });
        }
    }
}
