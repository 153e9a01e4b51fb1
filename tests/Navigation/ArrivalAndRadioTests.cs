using System;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.IO.Devices;
using Garvelix.PelroZo.Navigation;
using Xunit;

namespace GarvelixPelroZo.Tests.Navigation
{
    // Arriving at the destination (ApproachServices) and sending a frequency to a radio (the custom
    // devices NavigationDeviceManager starts in flight), in flight on location-services fixes.
    public class ArrivalAndRadioTests : InFlight
    {
        [Fact]
        public void NearingTheDestinationTheApproachIsToTheRunwayEndAheadUntilThePilotPicksAnother()
        {
            // Runway 18/36, a mile long, north of the route's start.
            var field = new Aerodrome("Chalgrove", new EarthPosition(-1.0, 51.8), null, "EGLJ");
            var runway = new Runway(1600, 30, RunwaySurfaceType.Asphalt)
            {
                BaseIdentifier = "36", FarIdentifier = "18",
                BaseThresholdPosition = GreatCircle.CalculatePosition(field.Position, 180, 0.5),
                FarThresholdPosition = GreatCircle.CalculatePosition(field.Position, 0, 0.5),
            };
            field.Runways = new[] { runway };
            On(() =>
            {
                Environment.DataManager.WaypointManager.AerodromeManager.AddLooseItemsForegroundThread(new[] { field });
                var journey = Environment.Trip.SelectedJourney;
                journey.BeginBulkChanges();
                journey.AddTurningpoint(new EarthPosition(-1.0, 51.0));
                journey.AddTurningpoint(field.Position);
                journey.EndBulkChanges();
            });
            var approach = Services.ExtendedCentrelinePlotter;

            // 30 nm out the destination is not yet of interest.
            Fly(new EarthPosition(-1.0, 51.3), 0);
            WaitFor(() => Services.SituationService.Situation == FlightSituation.Flying);
            Assert.Null(On(() => approach.SelectedRunwayEnd));

            // 12 nm south, flying north: the approach is to runway 36.
            Fly(new EarthPosition(-1.0, 51.6), 0);
            WaitFor(() => approach.SelectedRunwayEnd != null);
            Assert.Same(field, On(() => approach.ImplicitAirfield));
            Assert.Equal("36", On(() => approach.SelectedRunwayEnd.Identifier));

            // The pilot's choice stands until cleared.
            On(() => approach.SelectRunwayEnd(field, runway.FarEnd));
            Assert.Equal("18", On(() => approach.SelectedRunwayEnd.Identifier));
            On(() => approach.SelectRunwayEnd(field, null));
            Assert.Equal("36", On(() => approach.SelectedRunwayEnd.Identifier));
        }

        [Fact]
        public void ARadioWhoseSerialPortCannotBeOpenedIsNotOfferedAndAPickedFrequencyIsNotAnnounced()
        {
            var radio = new CustomDeviceDefinition { Name = "KRT2", Transport = "serialport|/dev/no-such-radio,9600", RadioType = RadioType.TQKrt2 };
            On(() => Environment.Options.CustomDeviceOptions.AddDevice(radio));
            try
            {
                Fly(new EarthPosition(-1.2, 51.3), 90);
                // In flight the radio is started, but its port is not there.
                var device = On(() => Services.DeviceManager.ActiveDevicesWithRadio.Single());
                Assert.IsType<RadioKrt2>(device.Radio);
                Assert.False(On(() => device.Transport.IsConnected));
                Assert.False(On(() => Services.CanSendFrequencyToRadio));

                // Picking a frequency (the radio tab, the airfield page) highlights its service.
                On(() => Environment.HighlightingService.RequestHighlight(new RadioService("INFO", "Booker Info", 122.475M)));
                Assert.False(On(() => Services.WarningService.CurrentAlert != null && Services.WarningService.CurrentAlert.Message.StartsWith("Sent ")));
            }
            finally
            {
                On(() =>
                {
                    Services.GpsServices.CloseDevice();
                    Environment.Options.CustomDeviceOptions.RemoveDevice(radio);
                });
            }
        }
    }
}
