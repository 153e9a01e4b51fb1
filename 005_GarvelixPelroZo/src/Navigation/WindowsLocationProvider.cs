using System;
using System.Device.Location;

namespace Garvelix.PelroZo.Navigation {
    /// <summary>
    /// A GPS provider that takes its positions from the Windows location API.
    /// </summary>
    class WindowsLocationProvider : IGpsProvider
    {
        private GeoCoordinateWatcher watcher;

        public event EventHandler<PositionChangedEventArgs> PositionChanged;


        /// <summary>
        /// Constructor.
        /// </summary>
        public WindowsLocationProvider()
        {
        }


        /// <summary>
        /// Raises the PositionChanged event.
        /// </summary>
        /// <param name="e">The PositionChangedEventArgs to pass to the event handlers.</param>
        protected virtual void OnPositionChanged(PositionChangedEventArgs e)
        {
            // Handlers are invoked on whatever thread the watcher raises its event on.
            if (PositionChanged != null)
            {
                PositionChanged(this, e);
            }
        }


        /// <summary>
        /// Gets the current no location status if location tracking is not
        /// currently possible
        /// </summary>
        /// <param name="message">
        /// A message to display to the user, can be null
        /// </param>
        /// <param name="submessage">
        /// A detailed message to display to the user, can be null
        /// </param>
        /// <returns>
        /// A status indicator as to why the GPS location is not available.
        /// Always NoLocationStatus.NoFix.
        /// </returns>
        public NoLocationStatus GetNoLocationMessage(out string message, out string submessage)
        {
            submessage = null;

            // Throws if called before Start or after Close, since watcher is null outside that
            // window.
            if (watcher.Status == GeoPositionStatus.Disabled) {
                message = "Location Provider is Disabled";
            } else {
                message = "Waiting for Location Provider";
            }

            return NoLocationStatus.NoFix;
        }


        /// <summary>
        /// From IGpsProvider
        /// </summary>
        public void Close()
        {
            // Stop and Dispose failures are swallowed so that Close always ends with watcher
            // cleared and can be called again.
            if (watcher != null)
            {
                try
                {
                    watcher.Stop();
                    watcher.Dispose();
                }
                catch { }
                watcher = null;
            }
        }


        /// <summary>
        /// From IGpsProvider - NOP
        /// </summary>
        public void DispatchOtherData()
        {
        }


        /// <summary>
        /// From IGpsProvider - NOP
        /// </summary>
        public void OneSecondTimer()
        {
        }


        /// <summary>
        /// From IGpsProvider
        /// </summary>
        public void Start()
        {
            // High accuracy requests the most precise source available, such as a GPS receiver,
            // rather than a network-based estimate.
            watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.High);
            watcher.PositionChanged += OnWatcherPositionChanged;
            watcher.Start();
        }

        private NativeGpsPosition lastPosition;
        
        private void OnWatcherPositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            // Fields with NaN from the watcher are marked invalid rather than dropped, so a
            // partial fix is still raised to listeners.
            lastPosition = new NativeGpsPosition
            {
                Latitude = e.Position.Location.Latitude,
                LatitudeValid = !double.IsNaN(e.Position.Location.Latitude),
                Longitude = e.Position.Location.Longitude,
                LongitudeValid = !double.IsNaN(e.Position.Location.Longitude),
                DateTime = e.Position.Timestamp.DateTime,
                DateTimeValid = true,
                AltitudeMetres = (float)e.Position.Location.Altitude,
                AltitudeValid = !double.IsNaN(e.Position.Location.Altitude),
                Speed = (float)e.Position.Location.Speed * 1.94384f,
                SpeedValid = !double.IsNaN(e.Position.Location.Speed),
                Track = double.IsNaN(e.Position.Location.Course) ? 0 : (float)e.Position.Location.Course,
                TrackValid = !double.IsNaN(e.Position.Location.Course),
                HorizontalDilutionOfPrecision = (float)e.Position.Location.HorizontalAccuracy / 20.5f,
                HorizontalDilutionOfPrecisionValid = true,
                VerticalDilutionOfPrecision = (float)e.Position.Location.VerticalAccuracy / 20.5f,
                VerticalDilutionOfPrecisionValid = true
            };
            OnPositionChanged(new PositionChangedEventArgs(lastPosition));

        }
    }
}
