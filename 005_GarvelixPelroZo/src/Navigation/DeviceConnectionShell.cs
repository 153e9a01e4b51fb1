/*
 * Turns a chosen device name into a running navigation session. LaunchNavigationMode first checks
 * for a device login, creates an in-flight token and test-writes a file in the logs folder. It
 * then dispatches on the name to one of the ConnectWith methods. Those methods build a GPS source,
 * usually a device object over a TCP or UDP transport, open or start it, and pass it to
 * PlanningShellFunctions.LaunchGpsCore with the device login. A failed log-file test does not stop
 * the launch; it is reported afterwards as a warning, and only if a GPS device ended up open.
 */
using System;
using System.Linq;
using System.Net;
using Garvelix.Aviation;
using Garvelix.PelroZo.IO.Devices;
using Garvelix.PelroZo.IO.Devices.Transport;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo.Navigation
{
   /// <summary>
   /// Provides the basis for gps device connection.
   /// </summary>
   static class DeviceConnectionShell
   {
      /// <summary>
      /// Choose a device and connect to it, finally launching navigation mode.
      /// </summary>
      public static void LaunchNavigationMode(ApplicationEnvironment environment, string deviceName)
      {
         // Navigation mode needs a device login.
         if (environment.Licensing.DeviceLogin == null)
         {
            // A missing device login ends the launch here, before any token is created or any file
            // is written.
            UserInterfaceServices.Instance.ShowErrorMessage("No license found. Please try restarting SkyDemon and contact support.");
            return;
         }

         // Create an in-flight token.
         InFlightTokens.CreateInFlightToken(deviceName);

         // Check that flight logs can be created – do a big pointless write.
         Exception fileTestException = null;
         // The test file has the fixed name "dummy" in the logs folder. Deletion is attempted in
         // the finally block whether or not the write succeeded.
         string testFilename = System.IO.Path.Combine(StorageServices.Instance.LogsPath, "dummy");
         try
         {
            // Go to the logs path and write a 100Kb file.
            using (System.IO.Stream testStream = FileSystem.OpenWriteStream(testFilename))
            {
               // 25 writes of a zeroed 4096-byte buffer come to 102,400 bytes.
               byte[] buffer = new byte[4096];
               for (int i = 0; i < 25; ++i)
                  testStream.Write(buffer, 0, buffer.Length);
            }
         }
         catch (Exception ex)
         {
            // The exception is kept rather than rethrown, so launching goes ahead and its message
            // can be shown in the warning below.
            fileTestException = ex;
         }
         finally
         {
            FileSystem.TryDeleteFile(testFilename);
         }

         // Now fork to launch based on device selection – it depends what you chose.
         if (deviceName.StartsWith("nmea|"))
         {
            // Everything after the five-character "nmea|" prefix is the transport description, so
            // "nmea|abc" passes "abc". The prefix match is case-sensitive, and deviceName must not
            // be null because StartsWith is called on it.
            ConnectWithCustomNmeaDevice(environment, deviceName.Substring(5));
            return;
         }
         else
         {
            // Matching is exact and case-sensitive. Any other name, including an empty one, takes
            // the default branch to the platform location services.
            switch (deviceName)
            {
               case "avidyneifd": ConnectWithAvidyneIfd(environment); break;
               case "flarm": ConnectWithFlarmViaAirConnect(environment); break;
               case "AirAvionicsAT1":
                  ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedAirAvionicsAT1);
                  // When PELROZO_DEVICE_HOST is set it replaces the host for both of these TCP
                  // cases, and the port stays 2000. A value IPAddress.Parse cannot read throws
                  // FormatException, which this method does not catch.
                  ConnectWithFlarmOverTcp(environment, new IPEndPoint(IPAddress.Parse(Environment.GetEnvironmentVariable("PELROZO_DEVICE_HOST") ?? "192.168.1.1"), 2000));
                  break;
               case "PowerFlarmFusion":
                  ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedPowerFlarmFusion);
                  ConnectWithFlarmOverTcp(environment, new IPEndPoint(IPAddress.Parse(Environment.GetEnvironmentVariable("PELROZO_DEVICE_HOST") ?? "10.10.10.10"), 2000));
                  break;
               case "skyecho2":
                  ConnectWithSkyEcho(environment); break;
               case "gdl90": ConnectWithGdl90(environment); break;
               case "pilotaware": ConnectWithPilotAware(environment); break;
               case "dynonskyview": ConnectWithSkyView(environment); break;
               case "xplane": ConnectWithXPlane(environment); break;
               case "flybox": ConnectWithFlybox(environment); break;
               case "levil": ConnectWithLevil(environment); break;

               default:
                  ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedLocationServices);
                  PlanningShellFunctions.LaunchNavigationModeWithWindowsLocationServices(environment);
                  break;
            }
         }

         // If there was a fault with file creation, warn the pilot that it may not be possible to log the flight.
         if (environment.InFlightServices.GpsServices.IsDeviceOpen && fileTestException != null)
         {
            // IsDeviceOpen is read after the selected connect method has returned. If no device
            // ended up open, the failed test write is not reported.
            string message = "It may not be possible to log your flight because file creation failed." +
               Environment.NewLine + Environment.NewLine + fileTestException.Message;
            UserInterfaceServices.Instance.ShowWarningMessage(message);
         }
      }

      /// <summary>
      /// Builds a FlarmDevice over whatever transport CreateTransport makes from the text. A null
      /// transport ends the launch silently, with no message.
      /// </summary>
      private static void ConnectWithCustomNmeaDevice(ApplicationEnvironment environment, string transportString)
      {
         IDeviceTransport transport = NavigationDeviceManager.CreateTransport(transportString, true);
         if (transport == null)
            return;

         // On this path, a feature use is recorded only for serial-port transports.
         if (transport is SerialPortTransport)
            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedNmeaDeviceViaSerialPort);

         // FLARM decoding is switched on by the same licence check that ConnectWithSkyEcho uses.
         bool acceptsSignedMessages = SkyEchoDevice.SupportsFlarmDecoding(environment.Licensing.DeviceLogin);
         FlarmDevice flarmDevice = new FlarmDevice(transport, environment.InFlightServices.OtherAircraftService, 
            environment.InFlightServices.GroundstationMonitoring) { SupportsFlarmDecoding = acceptsSignedMessages };

         PlanningShellFunctions.LaunchGpsCore(environment.InFlightServices, environment.Licensing.DeviceLogin, flarmDevice);
      }

      /// <summary>
      /// Launch navigation mode using an Avidyne IFD GPS source.
      /// </summary>
      public static void ConnectWithAvidyneIfd(ApplicationEnvironment environment)
      {
         ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedAvidyneIfd);
         InitiateLocalNetworkPrompt();

         // The constructor, Start and LaunchGpsCore all sit inside the try. A failure in any of
         // them shows its message as an error.
         try
         {
            IO.Avidyne.AvidyneGpsSource source = new IO.Avidyne.AvidyneGpsSource(environment.InFlightServices.WarningService);
            source.Start();

            PlanningShellFunctions.LaunchGpsCore(environment.InFlightServices, environment.Licensing.DeviceLogin, source);
         }
         catch (Exception ex)
         {
            UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
            return;
         }
      }

      /// <summary>
      /// Launch navigation mode using a Skyview GPS device.
      /// </summary>
      public static void ConnectWithSkyView(ApplicationEnvironment environment)
      {
         ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedGalsavexSkyview);
         InitiateLocalNetworkPrompt();
         IO.SkyView.SkyViewGps source = new IO.SkyView.SkyViewGps();

         // Only Open is guarded here. An exception from LaunchGpsCore reaches the caller.
         try
         {
            source.Open();
         }
         catch (Exception ex)
         {
            UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
            return;
         }

         PlanningShellFunctions.LaunchGpsCore(environment.InFlightServices, environment.Licensing.DeviceLogin, source);
      }

      /// <summary>
      /// Launch navigation mode using a FLARM device that feeds data via a TCP end point.
      /// </summary>
      public static void ConnectWithFlarmOverTcp(ApplicationEnvironment environment, IPEndPoint target)
      {
         // The device is built on the transport before Open is called, and every TCP and UDP
         // connect method here keeps that order. This method records no feature use itself; the
         // two callers in LaunchNavigationMode do that.
         TcpTransport transport = new TcpTransport();
         FlarmDevice flarmDevice = new FlarmDevice(transport, environment.InFlightServices.OtherAircraftService,
            environment.InFlightServices.GroundstationMonitoring);
         transport.Open(target);
         PlanningShellFunctions.LaunchGpsCore(environment.InFlightServices, environment.Licensing.DeviceLogin, flarmDevice);
      }

      /// <summary>
      /// Launch navigation mode using a FLARM device that feeds data via an AirConnect TCP end point.
      /// </summary>
      public static void ConnectWithFlarmViaAirConnect(ApplicationEnvironment environment)
      {
         ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedFlarmViaAirConnect);

         // Get the key from options.
         var key = environment.Options.ThirdPartyDeviceOptions.FlarmDeviceAirConnectKey;

         // Convert it to an IP address using AirConnect's algorithm.
         IPEndPoint endPoint;
         int intKey;
         if (key == "0000" || !int.TryParse(key, out intKey))
            endPoint = new IPEndPoint(IPAddress.Parse("192.168.0.14"), 100);
         else if (key == "9999")
            endPoint = new IPEndPoint(IPAddress.Parse("192.168.42.1"), 2000);
         else
         {
            int normalisedKey = intKey - 3642;
            if (normalisedKey >= 1584)
               endPoint = new IPEndPoint(IPAddress.Parse("192.168.1.1"), 2000);
            else if (normalisedKey >= 1101)
               endPoint = new IPEndPoint(IPAddress.Parse("1.2.3.4"), 2000);
            else if (intKey == 1234)
               endPoint = new IPEndPoint(IPAddress.Parse("192.168.1.1"), 2000);
            else
               endPoint = new IPEndPoint(IPAddress.Parse("169.254.1.1"), 2000);
         }
         // PELROZO_DEVICE_HOST, when set, points the end point at another host, such as a device stand-in (stubs/Devices).
         if (Environment.GetEnvironmentVariable("PELROZO_DEVICE_HOST") != null)
            endPoint = new IPEndPoint(IPAddress.Parse(Environment.GetEnvironmentVariable("PELROZO_DEVICE_HOST")), endPoint.Port);

         // Now go with that.
         TcpTransport transport = new TcpTransport();
         // The device receives the raw key string as well as the resolved end point.
         FlarmDevice flarmDevice = new FlarmDevice(transport, environment.InFlightServices.OtherAircraftService,
            environment.InFlightServices.GroundstationMonitoring) { AirConnectKey = key };
         transport.Open(endPoint);
         PlanningShellFunctions.LaunchGpsCore(environment.InFlightServices, environment.Licensing.DeviceLogin, flarmDevice);
      }

      /// <summary>
      /// Pilot aware needs a disclaimer dialog and then connects with a UDP end point.
      /// </summary>
      public static void ConnectWithPilotAware(ApplicationEnvironment environment)
      {
         string disclaimer = "This device contains a feature where certain aircraft positions are estimated rather than known. " +
            "Therefore, any guidance SkyDemon gives you on the relative positions of aircraft may not be correct."
            + "\r\n\r\n" + "Would you like to continue using this device?";

         // The flag is set only inside the action passed to ShowYesNo. Once agreed, later calls
         // skip the prompt and connect directly.
         if (!environment.Options.ThirdPartyDeviceOptions.PilotAwareDisclaimerAgreed)
         {
            UserInterfaceServices.Instance.ShowYesNo(disclaimer, new Action(() =>
            {
               environment.Options.ThirdPartyDeviceOptions.PilotAwareDisclaimerAgreed = true;
               ConnectWithPilotAwareCore(environment);
            }));
         }
         else
            ConnectWithPilotAwareCore(environment);
      }

      private static void ConnectWithPilotAwareCore(ApplicationEnvironment environment)
      {
         ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedPilotAwareDeviceViaUdp);
         InitiateLocalNetworkPrompt();

         try
         {
            UdpTransport transport = new UdpTransport();
            FlarmDevice flarmDevice = new FlarmDevice(transport, environment.InFlightServices.OtherAircraftService,
               environment.InFlightServices.GroundstationMonitoring);
            // PilotAware listens on UDP port 2000.
            transport.Open(2000);
            PlanningShellFunctions.LaunchGpsCore(environment.InFlightServices, environment.Licensing.DeviceLogin, flarmDevice);
         }
         catch (Exception ex)
         {
            UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
            return;
         }
      }

      /// <summary>
      /// Launch navigation mode with Flybox, which uses TCP with an unusual end point.
      /// </summary>
      public static void ConnectWithFlybox(ApplicationEnvironment environment)
      {
         ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedFlybox);
         TcpTransport transport = new TcpTransport();
         // Flybox has no try block and takes its address from FlyboxDevice.DefaultEndPoint, so
         // exceptions from Open or LaunchGpsCore reach the caller.
         FlyboxDevice flyboxDevice = new FlyboxDevice(transport, environment);
         transport.Open(FlyboxDevice.DefaultEndPoint);
         PlanningShellFunctions.LaunchGpsCore(environment.InFlightServices, environment.Licensing.DeviceLogin, flyboxDevice);
      }

      /// <summary>
      /// Connect to the SkyEcho2 using UDP.
      /// </summary>
      public static void ConnectWithSkyEcho(ApplicationEnvironment environment)
      {
         ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedSkyEchoViaUdp);
         InitiateLocalNetworkPrompt();

         try
         {
            // The licence check decides whether FLARM decoding is enabled. It also decides whether
            // the expiry warning below can appear.
            bool acceptsSignedMessages = SkyEchoDevice.SupportsFlarmDecoding(environment.Licensing.DeviceLogin);
            UdpTransport transport = new UdpTransport();
            SkyEchoDevice skyEchoDevice = new SkyEchoDevice(transport, environment, acceptsSignedMessages);
            // This is UDP port 4000, the same port ConnectWithGdl90 opens.
            transport.Open(4000);
            PlanningShellFunctions.LaunchGpsCore(environment.InFlightServices, environment.Licensing.DeviceLogin, skyEchoDevice);

            // Warn when it's out of date.
            if (acceptsSignedMessages && DateTime.Now >= FlarmDecode.Marshaller.FlarmDecodingExpiry)
               UserInterfaceServices.Instance.ShowWarningMessage("This software version can no longer decode FLARM signals. Please upgrade to a newer version.");
         }
         catch (Exception ex)
         {
            UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
            return;
         }
      }

      /// <summary>
      /// Connect using GDL90 messages on UDP, which is the generic ADS-B approach.
      /// </summary>
      public static void ConnectWithGdl90(ApplicationEnvironment environment)
      {
         ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedGenericGdl90ViaUdp);
         InitiateLocalNetworkPrompt();

         try
         {
            UdpTransport transport = new UdpTransport();
            // Besides traffic, GDL90 data is routed to the rainfall overlay and the TAF/METAR
            // container.
            Gdl90Device gdl90Device = new Gdl90Device(transport, environment.InFlightServices.OtherAircraftService,
               environment.InFlightServices.TacticalRainfallOverlay, environment.TafMetarContainer, environment.InFlightServices.GroundstationMonitoring);
            transport.Open(4000);
            PlanningShellFunctions.LaunchGpsCore(environment.InFlightServices, environment.Licensing.DeviceLogin, gdl90Device);
         }
         catch (Exception ex)
         {
            UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
            return;
         }
      }

      /// <summary>
      /// Connect with Levil over UDP
      /// </summary>
      public static void ConnectWithLevil(ApplicationEnvironment environment)
      {
         ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedLevil);
         InitiateLocalNetworkPrompt();
         UdpTransport transport = new UdpTransport();
         LevilDevice levilDevice = new LevilDevice(transport, environment);
         // Levil has no try block, so a failure to open the listening port propagates to the
         // caller.
         transport.Open(LevilDevice.UdpListeningPort);
         PlanningShellFunctions.LaunchGpsCore(environment.InFlightServices, environment.Licensing.DeviceLogin, levilDevice);
      }

      static void InitiateLocalNetworkPrompt()
      {
      }

      /// <summary>
      /// Connect with X-Plane using its UDP transport.
      /// </summary>
      public static void ConnectWithXPlane(ApplicationEnvironment environment)
      {
         ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedXPlaneSimulator);
         InitiateLocalNetworkPrompt();
         UdpTransport transport = new UdpTransport();
         XPlaneGps xPlaneGps = new XPlaneGps(transport, environment.InFlightServices.OtherAircraftService);
         // The X-Plane port comes from XPlaneGps.UdpListeningPort. Only the other-aircraft service
         // is wired to it.
         transport.Open(XPlaneGps.UdpListeningPort);
         PlanningShellFunctions.LaunchGpsCore(environment.InFlightServices, environment.Licensing.DeviceLogin, xPlaneGps);
      }
   }
}
