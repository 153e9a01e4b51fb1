using System;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using Xunit;

namespace GarvelixPelroZo.Tests.Navigation
{
    // The in-flight warnings as WarningService decides them from the program's own services, fed
    // by location-services fixes (behind the login's subscription check, as LocationServicesTests).
    public class WarningTests : InFlight
    {
        static readonly EarthPosition Start = new EarthPosition(-1.5, 51.5);

        [Fact]
        public void ControlledAirspaceAheadIsWarnedAboutAndEnteringItIsReported()
        {
            // A class D zone of 5 nm radius whose edge is 4 nm ahead: 2.4 minutes at 100 knots.
            var zone = new AirspaceEntity(AirspaceType.CtrCta, AirspaceClassification.D, AirspaceActive.Active,
                AirspaceApplicability.Unspecified, "Brize CTR", "EGVN", string.Empty, "Brize Radar 124.275", string.Empty, string.Empty,
                new CircleGeometry(GreatCircle.CalculatePosition(Start, 90, 9), 5), new VerticalGeometry(VerticalPosition.Height(0), VerticalPosition.Altitude(3500)));
            zone.CreateDefaultRadioStationFromRadioContact();
            AirspaceEntity entered = null;
            On(() =>
            {
                Environment.DataManager.AirspaceManager.AddLooseItemsForegroundThread(new[] { zone });
                Services.WarningService.AirspaceEntered += (s, e) => entered = e.Airspace[0];
            });

            Fly(Start, 90);
            WaitFor(() => Services.WarningService.Warning is AirspaceWarning);
            var warning = On(() => (AirspaceWarning)Services.WarningService.Warning);
            Assert.Same(zone, warning.PassedAirspace.Airspace);
            Assert.Equal(4, warning.Distance, 0);
            Assert.False(string.IsNullOrEmpty(On(() => warning.ProduceSound(Services.NavigationData).Phrase)));
            // The banner's detail line tells whom to call, and on which frequency.
            string detail = On(() =>
            {
                warning.GetPresentationParameters(Services.NavigationData, out _, out _, out string text, out _, out _);
                return text;
            });
            Assert.Contains("Brize Radar", detail);
            Assert.Contains("124.275", detail);

            // Dismissed, the same airspace is not warned about again.
            On(() => Services.WarningService.DismissWarning(warning));
            Assert.Null(On(() => Services.WarningService.Warning));

            Fly(GreatCircle.CalculatePosition(Start, 90, 6), 90);
            WaitFor(() => entered != null);
            Assert.Same(zone, entered);
            Assert.Null(On(() => Services.WarningService.Warning));
        }

        [Fact]
        public void AWarningPlaysItsSoundFromThePackagedFiles()
        {
            // The sound comes with the app; that it was played shows as its file having been read (the
            // file system keeps access times).
            string sound = Path.Combine(StorageServices.Instance.PackagedResourcesPath, "alarm-nonurgent.wav");
            DateTime unread = DateTime.UtcNow.AddHours(-1);
            File.SetLastAccessTimeUtc(sound, unread);
            var zone = new AirspaceEntity(AirspaceType.CtrCta, AirspaceClassification.D, AirspaceActive.Active,
                AirspaceApplicability.Unspecified, "Benson CTR", "EGUB", string.Empty, string.Empty, string.Empty, string.Empty,
                new CircleGeometry(GreatCircle.CalculatePosition(Start, 90, 9), 5), new VerticalGeometry(VerticalPosition.Height(0), VerticalPosition.Altitude(3500)));
            On(() => Environment.DataManager.AirspaceManager.AddLooseItemsForegroundThread(new[] { zone }));

            Fly(Start, 90);
            WaitFor(() => Services.WarningService.Warning is AirspaceWarning);
            WaitFor(() => File.GetLastAccessTimeUtc(sound) > unread);
        }

        [Fact]
        public void OffCourseIsWarnedBeyondThreeMilesAndClearsOnlyWithinHalfOfThat()
        {
            On(() =>
            {
                var journey = Environment.Trip.SelectedJourney;
                journey.BeginBulkChanges();
                journey.AddTurningpoint(new EarthPosition(-1.0, 51.0));
                journey.AddTurningpoint(new EarthPosition(-1.0, 52.0));
                journey.EndBulkChanges();
            });

            // About 5.6 nm west of the leg north.
            Fly(new EarthPosition(-1.15, 51.2), 0);
            WaitFor(() => Services.WarningService.Warning is OffCourseWarning);
            var warning = On(() => Services.WarningService.Warning);
            string title = On(() =>
            {
                string header, detail;
                Garvelix.PelroZo.Drawing.SkyDemonWarningColors colors;
                bool dismiss, information;
                WarningService.GetWarningParameters(warning, Services.NavigationData, out header, out detail, out colors, out dismiss, out information);
                return header;
            });
            Assert.Equal(string.Format(LanguageStrings.NoticeOffCourseBy, On(() => FormattingOptions.Default.FormatDistance(Math.Abs(Services.CourseGuard.CourseDetails.CrossTrackError)))), title);

            // 2.4 nm off: inside the off-course distance but not back within half of it. The
            // warnings are judged again on each in-flight calculation (this handler runs after).
            var judged = EarthPosition.Unknown;
            On(() => Services.PenetrationCalculation.ResultsChanged += (s, e) =>
            {
                var results = Services.PenetrationCalculation.Results;
                if (results != null)
                    judged = ((InFlightParameters)results.Parameters).Position;
            });
            var between = new EarthPosition(-1.065, 51.3);
            Fly(between, 0);
            WaitFor(() => judged == between);
            Assert.Same(warning, On(() => Services.WarningService.Warning));

            // 0.4 nm off: on course again.
            Fly(new EarthPosition(-1.01, 51.35), 0);
            WaitFor(() => Services.WarningService.Warning == null);
        }

        [Fact]
        public void TrafficClosingHeadOnIsAnUrgentTrafficWarning()
        {
            Fly(Start, 90);
            // Traffic is judged once own speed, track, altitude and vertical speed are all known.
            WaitFor(() => Services.SituationService.Situation == FlightSituation.Flying && Services.NavigationData.AllValid);

            // 0.3 nm ahead at the same level, 100 knots the other way: 5 seconds to meet.
            On(() =>
            {
                var traffic = Services.OtherAircraftService;
                traffic.BeginChanges();
                traffic.ReportPositionedTargetSighting(new OtherAircraftSighting(new OtherAircraftIdentifier(OtherAircraftIdentifierType.AdsBIcao, 0x400123),
                    AircraftSymbolType.Aeroplane, Services.NavigationData.Altitude, 0, "G-ABCD", GreatCircle.CalculatePosition(Start, 90, 0.3), 270, 100));
                traffic.EndChanges();
            });

            WaitFor(() => Services.WarningService.Warning is TrafficWarning);
            var warning = On(() => (TrafficWarning)Services.WarningService.Warning);
            Assert.Equal(AircraftThreatType.Urgent, warning.Aircraft.ThreatAnalysis.Type);
            Assert.Equal(0.3, warning.HorizontalDistance, 1);
        }
    }
}
