/*
 * Binds one transport to the devices a CustomDeviceDefinition describes. Create picks the radio
 * from RadioType, builds an autopilot only for AutopilotType.Nmea, and keeps an existing GPS
 * provider as given. Any of these three may be null. Heartbeat passes the tick on to the transport
 * and to whichever devices exist.
 */
using Garvelix.PelroZo.IO.Devices.Transport;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.IO.Devices
{
    internal class CustomDeviceInstance : ITransportObject
    {
        private IDeviceTransport transport;
        private CustomDeviceDefinition definition;

        /// <summary>
        /// Private, so Create is the only way to build an instance with its devices attached.
        /// </summary>
        private CustomDeviceInstance(IDeviceTransport transport, CustomDeviceDefinition definition)
        {
            this.transport = transport;
            this.definition = definition;
        }
 
        public static CustomDeviceInstance Create(IDeviceTransport transport, CustomDeviceDefinition definition, NavigationServices navigationServices, IGpsProvider existingGpsProvider)
        {
            return new CustomDeviceInstance(transport, definition)
            {
                Radio = CreateRadioDevice(transport, definition.RadioType),
                Autopilot = CreateAutopilotDevice(transport, definition.AutopilotType, definition.AutopilotMessages, navigationServices),
                GpsProvider = existingGpsProvider
            };
        }

        private static Autopilot CreateAutopilotDevice(IDeviceTransport transport, AutopilotType autopilotType, AutopilotMessages autopilotMessages, NavigationServices navigationServices)
        {
            if (autopilotType == AutopilotType.Nmea)
            {
                return new Autopilot(transport, navigationServices, autopilotMessages);
            }
            // Every other autopilot type leaves Autopilot null.
            return null;
        }

        private static RadioDevice CreateRadioDevice(IDeviceTransport transport, RadioType radioType)
        {
            switch (radioType)
            {
                case RadioType.GarminGtr225:
                    return new RadioGtr225Gnc255Device(transport);
                case RadioType.FunkeAtr833:
                    return new RadioAtr833(transport);
                case RadioType.TQKrt2:
                    return new RadioKrt2(transport);
                case RadioType.Becker:
                    return new RadioBecker(transport);
                // Unlisted radio types leave Radio null, which Heartbeat checks before use.
                default:
                    return null;
            }
        }

        /// <summary>
        /// The transport's own heartbeat is skipped whenever a GPS provider was supplied. The radio
        /// heartbeat, then the autopilot heartbeat, follow when those devices exist.
        /// </summary>
        public void Heartbeat()
        {
            if (GpsProvider == null)
            {
                transport.Heartbeat();
            }

            if (Radio != null)
                Radio.Heartbeat();

            if (Autopilot != null)
                Autopilot.Heartbeat();
        }

        public RadioDevice Radio
        {
            get; private set;
        }

        public Autopilot Autopilot
        {
            get; private set;
        }

        /// <summary>
        /// The provider passed to Create rather than one built here, and it may be null.
        /// </summary>
        public IGpsProvider GpsProvider
        {
            get; private set;
        }

        public IDeviceTransport Transport
        {
            get { return transport; }
        }

        public CustomDeviceDefinition Definition
        {
            get { return definition; }
        }
    }
}
