using Garvelix.Aviation;
using Garvelix.PelroZo.IO.Devices;
using Garvelix.PelroZo.IO.Devices.Transport;
using Garvelix.PelroZo.Mapping;
using System;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Navigation
{
  /// <summary>
  /// Manages the creation and destruction of CustomDeviceInstance objects
  /// </summary>
  internal class NavigationDeviceManager
  {
    /// <summary>
    /// customDevices stays null until StartDevices runs, so a non-null value marks the manager as
    /// started.
    /// </summary>
    private NavigationServices                                        navigationServices;
    private MapHighlightingService                                    highlightingService;
    private List<CustomDeviceDefinition>                              customDevices;
    /// <summary>
    /// Keyed by definition, so each definition can have at most one running instance.
    /// </summary>
    private Dictionary<CustomDeviceDefinition, CustomDeviceInstance>  activeDevices;
    private IndependentTimer                                          heartbeatTimer;

    public NavigationDeviceManager(NavigationServices navigationServices, MapHighlightingService highlightingService)
    {
      this.navigationServices = navigationServices;
      this.highlightingService = highlightingService;
    }

    /// <summary>
    /// Start all devices
    /// </summary>
    public void StartDevices()
    {
      // A second StartDevices call throws rather than hooking the events twice.
      if(customDevices != null)
        throw new InvalidOperationException();

      // Hook up events
      navigationServices.GpsServices.DeviceStateChanged += OnNavigationDeviceStateChanged;
      highlightingService.HighlightRequested += OnHighlightRequested;

      // Get a copy of the custom devices, because we modify the collection by removing items each time
      // we connect to a device
      customDevices = new List<CustomDeviceDefinition>(navigationServices.Options.CustomDeviceOptions.Devices);

      // Create the dictionary of active devices, containing custom devices only - the GPS device itself is not
      // stored in this dictionary
      activeDevices = new Dictionary<CustomDeviceDefinition, CustomDeviceInstance>();

      // Start the navigation device if set in the options
      if(FindCustomDeviceForDeviceInstance(navigationServices.GpsServices.PrimaryDevice, out IDeviceTransport transport) is CustomDeviceDefinition primaryCustomDevice)
      {
        // The existing GPS device is passed in, so its open transport is shared rather than a
        // second one being created on the same port.
        CustomDeviceInstance primaryDevice = CustomDeviceInstance.Create(transport, primaryCustomDevice, navigationServices, navigationServices.GpsServices.PrimaryDevice);
        SetActiveDevice(primaryCustomDevice, primaryDevice);
      }

      // Start all other devices
      foreach(CustomDeviceDefinition customDevice in customDevices)
      {
        // Skips the primary device, which was added above; SetActiveDevice would throw on a
        // duplicate.
        if(activeDevices.ContainsKey(customDevice))
          continue;

        // Only start devices that are configured to work automatically
        if(!ShouldStartDeviceAutomatically(customDevice))
          continue;

        // Returns null when the descriptor gives no usable transport, and such definitions are not
        // added.
        CustomDeviceInstance device = CreateCustomDevice(customDevice);

        if(device != null)
          SetActiveDevice(customDevice, device);
      }
    }

    /// <summary>
    /// For a GpsDevice or CustomDeviceInstance, find the a CustomDeviceDefinition that matches it if there is one, and if
    /// so return the transport being used
    /// </summary>
    public CustomDeviceDefinition FindCustomDeviceForDeviceInstance(object deviceInstance, out IDeviceTransport transport)
    {
      // Get the transport
      if(deviceInstance is ITransportObject transportObject)
      {
        // This transport is kept only if a definition matches. Otherwise it is reset to null
        // below.
        transport = transportObject.Transport;

        // Get the transport identifier
        string transportId = null;

        // Only serial transports get an identifier. Any other kind leaves it null.
        if(transportObject.Transport is SerialPortTransport serialPortTransport)
          transportId = "serialport|" + serialPortTransport.SerializationString;

        // Look for the CustomDeviceDefinition with same transport identifier
        foreach(CustomDeviceDefinition customDevice in customDevices)
        {
          // Uses the same "serialport|" descriptor format that CreateTransport parses.
          if(customDevice.Transport == transportId)
            return customDevice;
        }
      }

      // If we didnt find a matching transport that was serial, we fail
      transport = null;
      // Whenever null is returned, transport is also null.
      return null;
    }

    /// <summary>
    /// Check if device will be started/stopped automatically as needed
    /// </summary>
    private bool ShouldStartDeviceAutomatically(CustomDeviceDefinition customDevice)
    {
      // A device with neither a radio nor an autopilot is not started here.
      return customDevice.RadioType != RadioType.None ||
             customDevice.AutopilotType != AutopilotType.None;
    }

    /// <summary>
    /// Handle request to highlight something on the map
    /// </summary>
    private void OnHighlightRequested(object sender, HighlightRequestedEventArgs e)
    {
      if(e.HighlightObject is RadioService highlightedFrequency)
        SendFrequency(highlightedFrequency);
    }

    /// <summary>
    /// Sends a frequency to every active device with a radio, and displays an alert naming the first device
    /// that accepted it
    /// </summary>
    private void SendFrequency(RadioService service)
    {
      // Holds the name of the first device that accepted the frequency, and is used only for the
      // alert text.
      string sentTo = null;

      foreach(CustomDeviceInstance device in ActiveDevicesWithRadio)
      {
        // The send is the left operand, so every radio device still receives the frequency after
        // one has accepted it.
        if(device.Radio.SendFrequency(service, device.Definition.RadioFrequencySlot) && sentTo == null)
        {
          // We might send it to more than one, but gracefully handle only displaying the first one here
          sentTo = device.Definition.Name;
        }
      }

      // When no device accepted the frequency, no alert is shown and no usage is recorded.
      if(sentTo != null)
      {
        // Display an alert
        Alert alert = new Alert("Sent " + RadioService.FormatFrequency(service.FrequencyMhz, false) + " to " + sentTo, SkyDemonSound.Information);
        navigationServices.WarningService.AddAlert(alert);

        ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.SentFrequencyToRadio2);
      }
    }

    /// <summary>
    /// Create a device transport based on the transport descriptor
    /// </summary>
    public static IDeviceTransport CreateTransport(string transportDescriptor, bool ensureDataReceviedRegularly)
    {
      // Bluetooth no longer supported
      if (transportDescriptor.StartsWith("ble|"))
        return null;

      // Create a serial port
      if (transportDescriptor.StartsWith("serialport|"))
        return SerialPortTransport.CreateFromSerialization(transportDescriptor.Substring(11));

      // Any other descriptor, including an empty one, gives null, and callers skip the device.
      return null;
    }

    /// <summary>
    /// CreateTransport strips the 11 characters of "serialport|" before passing the rest to the
    /// serial port.
    /// </summary>
    private CustomDeviceInstance CreateCustomDevice(CustomDeviceDefinition customDevice)
    {
      IDeviceTransport transport = CreateTransport(customDevice.Transport, false);

      if(transport == null)
        return null;

      return CustomDeviceInstance.Create(transport, customDevice, navigationServices, null);
    }

    private void SetActiveDevice(CustomDeviceDefinition customDevice, CustomDeviceInstance activeDevice)
    {
      // Adding the same definition twice is treated as a usage error.
      if(activeDevices.ContainsKey(customDevice))
        throw new InvalidOperationException();

      activeDevices[customDevice] = activeDevice;

      // A null instance is tolerated here.
      if(activeDevice?.Autopilot != null)
      {
        ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.SendAutopilotCommands);
      }

      // Create the heartbeat timer to exchange data with connected devices
      if(heartbeatTimer == null)
      {
        // Created once, when the first device becomes active, and ticks every second for all
        // devices.
        heartbeatTimer = new IndependentTimer(TimeSpan.FromSeconds(1));
        heartbeatTimer.Tick += OnHeartbeatTimerTick;
        heartbeatTimer.Start();
      }
    }

    /// <summary>
    /// Send and receive data to devices
    /// </summary>
    private void OnHeartbeatTimerTick(object sender, EventArgs e)
    {
      // Null entries in the dictionary fail the type test, so they are never given a heartbeat.
      foreach(CustomDeviceInstance device in ActiveCustomDevices)
        device.Heartbeat();
    }

    /// <summary>
    /// Get the list of all currently active devices
    /// </summary>
    private IEnumerable<object> ActiveDevices
    {
      // Typed as object so callers filter by the interface or class they need.
      get { return activeDevices.Values; }
    }

    /// <summary>
    /// Get the list of all currently active devices, excluding GPS devices
    /// </summary>
    public IEnumerable<CustomDeviceInstance> ActiveCustomDevices
    {
      get
      {
        foreach(object item in ActiveDevices)
        {
          if(item is CustomDeviceInstance device)
            yield return device;
        }
      }
    }

    public IEnumerable<CustomDeviceInstance> ActiveDevicesWithRadio
    {
      get
      {
        foreach(CustomDeviceInstance device in ActiveCustomDevices)
        {
          if(device.Radio != null)
            yield return device;
        }
      }
    }

    /// <summary>
    /// True only when at least one radio device currently has a connected transport.
    /// </summary>
    public bool CanSendFrequencyToRadio
    {
      get
      {
        foreach(CustomDeviceInstance device in ActiveDevicesWithRadio)
        {
          if(device.Transport.IsConnected)
            return true;
        }

        return false;
      }
    }

    private void OnNavigationDeviceStateChanged(object sender, EventArgs e)
    {
      // Any GPS device state change tears everything down, starting with both handlers.
      navigationServices.GpsServices.DeviceStateChanged -= OnNavigationDeviceStateChanged;
      highlightingService.HighlightRequested -= OnHighlightRequested;

      foreach(object item in ActiveDevices)
      {
        ITransportObject transportObject = item as ITransportObject;
        // Entries without a transport are skipped.
        IDeviceTransport transport = transportObject?.Transport;

        if(transport != null)
          transport.Close();
      }

      if(heartbeatTimer != null)
      {
        heartbeatTimer.Stop();
        heartbeatTimer.Tick -= OnHeartbeatTimerTick;
        heartbeatTimer = null;
      }

      // Only the active devices are cleared.
      activeDevices.Clear();
    }
  }
}
