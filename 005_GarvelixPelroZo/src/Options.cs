/*
 * Holds two groups of settings. ConnectivityOptions inherits NotifyPropertyChanged from
 * BufferedOptions and calls it only when a setter receives a value that differs from the stored
 * one. WindowOptions is a plain holder of window placement and layout values, with defaults set at
 * construction.
 */
using System.Windows.Forms;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo
{
    public class ConnectivityOptions : BufferedOptions
    {
        private CompatibleHandheldDevice device;
        /// <summary>
        /// Starts at -1, while the other port starts at 1. Neither setter checks the range, so any
        /// int is stored.
        /// </summary>
        private int garminDevicePort = -1;
        private int skyforceDevicePort = 1;
        private string pelrozoMobileSearchPath = @"\";
        /// <summary>
        /// SyncRoutes is the only property here whose setter stores a new value without calling
        /// NotifyPropertyChanged.
        /// </summary>
        private bool syncRoutes = true;

        public ConnectivityOptions()
        {

        }

        public bool SyncRoutes
        {
            get { return syncRoutes; }
            set { syncRoutes = value; }
        }

        public CompatibleHandheldDevice Device
        {
            get { return device; }
            set
            {
                // Comparing first means that assigning the current device again raises no
                // notification. The comparison uses the != operator of CompatibleHandheldDevice.
                if (value != device)
                {
                    device = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public int SkyforceDevicePort
        {
            get { return skyforceDevicePort; }
            set
            {
                if(value != skyforceDevicePort)
                {
                    skyforceDevicePort = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string PelroZoMobileSearchPath
        {
            get { return pelrozoMobileSearchPath; }
            set
            {
                // A null value throws at Trim. The value is normalised before the comparison, so "
                // \Cards" is stored as "\Cards\". An empty string becomes "\", which equals the
                // default, so it raises nothing.
                value = value.Trim();

                if (!value.EndsWith("\\"))
                {
                    value = value + "\\";
                }

                if (value != pelrozoMobileSearchPath)
                {
                    pelrozoMobileSearchPath = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public int GarminDevicePort
        {
            get { return garminDevicePort; }
            set
            {
                if (value != garminDevicePort)
                {
                    garminDevicePort = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }

    public class WindowOptions
    {
        /// <summary>
        /// A new instance opens maximised with empty layout strings. WindowDesktopBounds stays an
        /// empty Rectangle until it is set.
        /// </summary>
        public WindowOptions()
        {
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.WindowLayout2 = string.Empty;
            this.InFlightWindowLayout = string.Empty;
        }

        public System.Drawing.Rectangle WindowDesktopBounds
        { get; set; }

        public FormWindowState WindowState
        { get; set; }

        public string WindowLayout2
        { get; set; }

        public string InFlightWindowLayout
        { get; set; }
    }
}
