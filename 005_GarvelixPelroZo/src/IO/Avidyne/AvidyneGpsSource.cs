/*
 * Receives position packets from an Avidyne device over UDP, turns them into NativeGpsPosition
 * updates, and sends route files back to the device. Start opens two listening sockets whose
 * callbacks re-arm themselves until Close nulls the clients under clientSync. The first sender
 * seen becomes deviceAddress, and only position packets from that address are decoded. Each
 * decoded packet refreshes the heartbeat time, is offered to CorrectGpsAltitude subscribers, and
 * is then published through PositionChanged. OneSecondTimer measures silence since the last packet
 * to blank the position, forget the device and ping it, while SendRoute drives an
 * AvidyneConnection whose status and job events report the upload outcome as alerts.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
 
using Garvelix.Mapping;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.IO.Avidyne
{
    internal class AvidyneGpsSource : IGpsProvider, IGpsProviderRequiringGeoidCorrection
    {
        private WarningService warningService;
        private UdpClient gpsClient;
        private UdpClient capsClient;
        /// <summary>
        /// Guards the two clients and lastBroadcastSent. Receive callbacks run on socket threads
        /// and check the clients for null under this lock to learn that Close has run.
        /// </summary>
        private object clientSync = new object();
        /// <summary>
        /// Set by the first non-empty packet on either socket and cleared by OneSecondTimer after
        /// ten seconds without a heartbeat. While it is null, SendRoute does nothing and no pings
        /// are sent.
        /// </summary>
        private IPAddress deviceAddress;
        /// <summary>
        /// UTC time of the last position packet accepted from the device. MinValue means none yet,
        /// and GetNoLocationMessage and OneSecondTimer both test for it.
        /// </summary>
        private DateTime lastHeartbeatReceived = DateTime.MinValue;
        /// <summary>
        /// UTC time of the last packet with a valid latitude and longitude. It separates a device
        /// that never had a fix from one that lost it.
        /// </summary>
        private DateTime lastFixReceived = DateTime.MinValue;
        /// <summary>
        /// Starting at MinValue lets the first ping go out on the first timer call after a device
        /// address is known.
        /// </summary>
        private DateTime lastBroadcastSent = DateTime.MinValue;
 
        /// <summary>
        /// The single in-flight route upload, replaced on each SendRoute and released by
        /// CloseRouteConnection.
        /// </summary>
        private AvidyneConnection routeConnection;
        /// <summary>
        /// Route bytes kept until the connection reports Connected, and read again afterwards to
        /// show the saved route name.
        /// </summary>
        private byte[] pendingRouteData;

        public event EventHandler<PositionChangedEventArgs> PositionChanged;
        public event EventHandler<CorrectAltitudeEventArgs> CorrectGpsAltitude;

        public AvidyneGpsSource(WarningService warningService)
        {
            this.warningService = warningService;
        }
 
        protected virtual void OnPositionChanged(PositionChangedEventArgs e)
        {
            if (PositionChanged != null)
                PositionChanged(this, e);
        }
 
        protected virtual void OnCorrectGpsAltitude(CorrectAltitudeEventArgs e)
        {
            if (CorrectGpsAltitude != null)
                CorrectGpsAltitude(this, e);
        }

        /// <summary>
        /// Unhooks the status handler before closing, so a discarded connection can no longer reach
        /// OnRouteConnectionStatusChanged, which reads the routeConnection field. With no
        /// connection it does nothing.
        /// </summary>
        private void CloseRouteConnection()
        {
            if (routeConnection != null)
            {
                routeConnection.ConnectionStatusChanged -= OnRouteConnectionStatusChanged;
                routeConnection.Close();
                routeConnection = null;
            }
        }
        
        /// <summary>
        /// With no known device this returns silently. Otherwise it drops any earlier upload, keeps
        /// the data and opens a fresh connection, and the transfer itself starts in
        /// OnRouteConnectionStatusChanged once the connection reports Connected.
        /// </summary>
        public void SendRoute(byte[] routeData)
        {
            if (DeviceAddress == null)
                return;

            CloseRouteConnection();

            pendingRouteData = routeData;

            routeConnection = new AvidyneConnection(DeviceAddress);
            routeConnection.ConnectionStatusChanged += OnRouteConnectionStatusChanged;
            try
            {
                routeConnection.Open();
            }
            catch (Exception ex)
            {
                // A failed Open is reported at once on the calling thread, unlike later failures,
                // which go through ShowAlert.
                CloseRouteConnection();
                warningService.AddAlert(new Alert(ex.Message, SkyDemonSound.AlarmNonUrgent));
            }
        }

        /// <summary>
        /// Connected starts an UploadFileJob for the route dataset from the pending bytes.
        /// Disconnected tears the connection down and raises a failure alert, and other statuses
        /// are ignored.
        /// </summary>
        private void OnRouteConnectionStatusChanged(object sender, EventArgs e)
        {
            if (routeConnection.ConnectionStatus == AvidyneConnectionStatus.Connected)
            {
                var job = new UploadFileJob(Dataset.eRouteDataset, new System.IO.MemoryStream(pendingRouteData));
                job.Finished += OnUploadJobFinished;
                routeConnection.StartJob(job);
            }
            else if (routeConnection.ConnectionStatus == AvidyneConnectionStatus.Disconnected)
            {
                CloseRouteConnection();
 
                ShowAlert(new Alert("Route Transfer Failed: Disconnected", SkyDemonSound.AlarmNonUrgent));
            }
        }

        /// <summary>
        /// The connection is closed before the result is inspected, whether or not the upload
        /// succeeded.
        /// </summary>
        private void OnUploadJobFinished(object sender, UploadFileJobEventArgs e)
        {
            CloseRouteConnection();

            if (e.ResponseKind == ResponseKind.eDone)
            {
                // The name is read from the first 16 bytes, the zero-padded name field that
                // AvidyneRouteFile.WriteRouteFile lays out, so the text is cut at the first NUL.
                // For example, "EGLL-EGKK" plus seven zero bytes gives "EGLL-EGKK".
                string routeName = Encoding.ASCII.GetString(pendingRouteData, 0, 16);
                if (routeName.IndexOf('\0') != -1)
                    routeName = routeName.Substring(0, routeName.IndexOf('\0'));

                ShowAlert(new Alert("Route Saved as " + routeName, SkyDemonSound.Information));
            }
            else
            {
                ShowAlert(new Alert("Route Transfer Failed: " + e.ResponseKind.ToString(), SkyDemonSound.AlarmNonUrgent));
            }
        }

        private void ShowAlert(Alert alert)
        {
            // Need to invoke on the main thread.
            warningService.PlanningServices.DataManager.Host.EnqueueOperation(() => warningService.AddAlert(alert));
        }
 
        public IPAddress DeviceAddress
        {
            get { return deviceAddress; }
        }

        /// <summary>
        /// Throws InvalidOperationException if already started, until Close or Stop nulls the
        /// clients. Each socket keeps one receive outstanding at a time, re-armed by its own
        /// callback.
        /// </summary>
        public void Start()
        {
            lock (clientSync)
            {
                if (gpsClient != null)
                    throw new InvalidOperationException();

                gpsClient = new UdpClient(5681);
                gpsClient.BeginReceive(OnDataReceived, null);
   
                capsClient = new UdpClient(5679);
                capsClient.BeginReceive(OnCapsReceived, null);
            }
        }
 
        public void Stop()
        {
            Close();
        }

        /// <summary>
        /// Checks run in order: no packet ever, then ten seconds or more of silence, then no valid
        /// fix ever, and otherwise a fix that was seen and lost. With 12.4 s of silence, "n0" gives
        /// "Device Offline for 12 Seconds". submessage is always null.
        /// </summary>
        public NoLocationStatus GetNoLocationMessage(out string message, out string submessage)
        {
            submessage = null;

            if (lastHeartbeatReceived == DateTime.MinValue)
            {
                message = "Waiting for Device";
                return NoLocationStatus.NoDevice;
            }

            TimeSpan timeSinceMessage = DateTime.UtcNow - this.lastHeartbeatReceived;

            if (timeSinceMessage.TotalSeconds >= 10d)
            {
                message = "Device Offline for " + timeSinceMessage.TotalSeconds.ToString("n0") + " Seconds";
                return NoLocationStatus.NoDevice;
            }
   
            if (lastFixReceived == DateTime.MinValue)
            {
                message = "Waiting for GPS Fix";
                return NoLocationStatus.NoFix;
            }
         
            message = "GPS Fix Lost";
            return NoLocationStatus.NoFix;
        }
  
        /// <summary>
        /// Each client is closed and nulled at most once, so repeated calls do no more. Errors from
        /// closing a socket are swallowed, and the nulled fields tell pending callbacks to stop
        /// re-arming.
        /// </summary>
        public void Close()
        {
            lock (clientSync)
            {
                if (gpsClient != null)
                {
                    try
                    {
                        gpsClient.Close();
                    }
                    catch {}
                    gpsClient = null;
                }

                if (capsClient != null)
                {
                    try
                    {
                        capsClient.Close();
                    }
                    catch { }
                    capsClient = null;
                }

                CloseRouteConnection();
            }
        }

        /// <summary>
        /// Packets on this second socket are not decoded. A non-empty one only supplies
        /// deviceAddress when none is known yet. Receive errors are swallowed and the socket is
        /// re-armed, and if re-arming throws, everything is closed.
        /// </summary>
        private void OnCapsReceived(IAsyncResult result)
        {
            byte[] data = null;
            IPEndPoint ipReceivedFrom = new IPEndPoint(IPAddress.Any, 0);
 
            lock(clientSync)
            {
                if (capsClient == null)
                    return;
 
                try
                {
                    byte[] receivedData = capsClient.EndReceive(result, ref ipReceivedFrom);
                    if (receivedData.Length > 0)
                        data = receivedData;
                }
                catch
                {
                }
            }
 
            if (data != null)
            {
                if (deviceAddress == null)
                    deviceAddress = ipReceivedFrom.Address;
            }
 
            try
            {
                lock (clientSync)
                {
                    if (capsClient != null)
                        capsClient.BeginReceive(OnCapsReceived, capsClient);
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Adopts the sender as the device when none is known, then decodes only packets from that
        /// address. EndReceive runs under the lock so it cannot race Close, but decoding runs
        /// outside it on the socket callback thread, which is where PositionChanged and
        /// CorrectGpsAltitude are raised.
        /// </summary>
        private void OnDataReceived(IAsyncResult result)
        {
            byte[] data = null;
            IPEndPoint ipReceivedFrom = new IPEndPoint(IPAddress.Any, 0);

            lock (clientSync)
            {
                if (gpsClient == null)
                    return;

                try
                {
                    byte[] receivedData = gpsClient.EndReceive(result, ref ipReceivedFrom);
                    if (receivedData.Length > 0)
                        data = receivedData;
                }
                catch
                {
                }
            }

            if (data != null)
            {
                IPAddress address = deviceAddress;
                if (address == null)
                    deviceAddress = address = ipReceivedFrom.Address;

                if (AreIPAddressesEquivalent(address, ipReceivedFrom.Address))
                {
                    ProcessDataPacket(data, ipReceivedFrom);
                }
            }

            try
            {
                lock (clientSync)
                {
                    if (gpsClient != null)
                        gpsClient.BeginReceive(OnDataReceived, gpsClient);
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Compares raw address bytes, so an IPv4 address never equals an IPv6 one, including the
        /// IPv4-mapped form, because the byte lengths differ (4 against 16).
        /// </summary>
        private bool AreIPAddressesEquivalent(IPAddress iPAddress1, IPAddress ipAddress2)
        {
            byte[] addressBytes1 = iPAddress1.GetAddressBytes();
            byte[] addressBytes2 = ipAddress2.GetAddressBytes();

            if (addressBytes1.Length != addressBytes2.Length)
                return false;

            for (int i = 0; i < addressBytes1.Length; i++)
            {
                if (addressBytes1[i] != addressBytes2[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only packets of exactly 77 bytes are decoded. Every other length is ignored and does not
        /// count as a heartbeat.
        /// </summary>
        private void ProcessDataPacket(byte[] data, IPEndPoint ipReceivedFrom)
        {
            if (data.Length == 77)
                ProcessProbableGpsDataPacket(data, ipReceivedFrom);
        }

        /// <summary>
        /// Returns a reversed copy and leaves data untouched. This lets BitConverter read a
        /// big-endian field correctly on a little-endian machine.
        /// </summary>
        private static byte[] ReverseByteOrder(byte[] data, int start, int length)
        {
            byte[] returningData = new byte[length];
            Array.Copy(data, start, returningData, 0, length);
            Array.Reverse(returningData);
            return returningData;
        }

        /// <summary>
        /// Fields read: a flags word at 0, a state byte at 2, latitude and longitude in radians as
        /// doubles at 8 and 16, altitude at 24, east and north velocity floats at 32 and 36, and
        /// dilution floats at 52 and 56. The heartbeat is refreshed even when the fix is invalid.
        /// </summary>
        private void ProcessProbableGpsDataPacket(byte[] data, IPEndPoint ipReceivedFrom)
        {
            lastHeartbeatReceived = DateTime.UtcNow;

            ushort miscFlags = BitConverter.ToUInt16(ReverseByteOrder(data, 0, 2), 0);

            // Bits 0 and 1 only mark the dilution values valid, while bit 7 gates the whole fix
            // below.
            bool horizontalDilutionFlag = (miscFlags & 0x1) == 0x1;
            bool verticalDilutionFlag = ((miscFlags >> 1) & 0x1) == 0x1;
            bool v3DilutionFlag = ((miscFlags >> 7) & 0x1) == 0x1;

            GpsState gpsState = (GpsState)data[2];
            // A fix counts only in one of the three navigation states and with bit 7 set.
            // Otherwise every position field is published marked invalid, though its decoded value
            // is still filled in.
            bool gpsValid = gpsState == GpsState.eNav || gpsState == GpsState.eNavFde || gpsState == GpsState.eNavSbas;

            if (gpsValid && !v3DilutionFlag)
                gpsValid = false;

            // Multiplying by about 57.2958 converts radians to degrees.
            double positionLatitude = BitConverter.ToDouble(ReverseByteOrder(data, 8, 8), 0) * 57.295780181884766;
            double positionLongitude = BitConverter.ToDouble(ReverseByteOrder(data, 16, 8), 0) * 57.295780181884766;
            double positionAltitude = BitConverter.ToDouble(ReverseByteOrder(data, 24, 8), 0);
            float velocityEastward = BitConverter.ToSingle(ReverseByteOrder(data, 32, 4), 0);
            float velocityNorthward = BitConverter.ToSingle(ReverseByteOrder(data, 36, 4), 0);
            float horizontalDilution = BitConverter.ToSingle(ReverseByteOrder(data, 52, 4), 0);
            float verticalDilution = BitConverter.ToSingle(ReverseByteOrder(data, 56, 4), 0);

            // Atan2(east, north) measures the angle from north, clockwise. Speed in m/s
            // times 1.94384 gives knots, so 10 m/s is about 19.4 kt.
            double track = Math.Atan2(velocityEastward, velocityNorthward) * 57.295780181884766;
            // After scaling, Atan2 gives -180 to 180 degrees. Due west (east -10, north 0) gives
            // -90, which is stored as 270.
            if (track < 0)
                track += 360d;
            // For example, north 3 m/s and east 4 m/s give 5 m/s, about 9.72 kt.
            double groundSpeed = Math.Sqrt(Math.Pow(velocityNorthward, 2) + Math.Pow(velocityEastward, 2)) * 1.94384449;

            NativeGpsPosition newPosition = new NativeGpsPosition()
            {
                LatitudeValid = gpsValid, Latitude = positionLatitude,
                LongitudeValid = gpsValid, Longitude = positionLongitude,
                SpeedValid = gpsValid, Speed = (float)groundSpeed,
                AltitudeValid = gpsValid, AltitudeMetres = (float)positionAltitude,
                TrackValid = gpsValid, Track = (float)track,
                HorizontalDilutionOfPrecisionValid = horizontalDilutionFlag, HorizontalDilutionOfPrecision = horizontalDilution,
                VerticalDilutionOfPrecisionValid = verticalDilutionFlag, VerticalDilutionOfPrecision = verticalDilution
            };

            // Subscribers may change AltitudeMetres on the event args, and the value read back is
            // the one published. This runs even for invalid fixes.
            CorrectAltitudeEventArgs correctionEvent = new CorrectAltitudeEventArgs(newPosition.Longitude, newPosition.Latitude, newPosition.AltitudeMetres);
            OnCorrectGpsAltitude(correctionEvent);
            newPosition.AltitudeMetres = correctionEvent.AltitudeMetres;

            OnPositionChanged(new PositionChangedEventArgs(newPosition));

            // Only a valid latitude and longitude update lastFixReceived, so GetNoLocationMessage
            // reports a lost fix only after a real one.
            if (newPosition.LatitudeValid && newPosition.LongitudeValid)
            {
                lastFixReceived = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Every check here is relative to lastHeartbeatReceived and does nothing before the first
        /// packet. After 5 s of silence a blank position is published on each call, and after 10 s
        /// deviceAddress is cleared so the next packet from any sender is adopted as the device.
        /// </summary>
        public void OneSecondTimer()
        {
            if (lastHeartbeatReceived != DateTime.MinValue && DateTime.UtcNow > lastHeartbeatReceived.AddSeconds(5d))
            {
                OnPositionChanged(new PositionChangedEventArgs(new NativeGpsPosition()));
            }

            if (lastHeartbeatReceived != DateTime.MinValue && DateTime.UtcNow > lastHeartbeatReceived.AddSeconds(10d))
            {
                deviceAddress = null;
            }

            lock (clientSync)
            {
                // Pings the known device at most every 5 s from the position socket. A failed send
                // is ignored, but the next try still waits 5 s because lastBroadcastSent is
                // updated either way.
                if (gpsClient != null && deviceAddress != null && DateTime.UtcNow >= lastBroadcastSent.AddSeconds(5d))
                {
                    byte[] message = Encoding.ASCII.GetBytes("AVISDK");

                    try
                    {
                        gpsClient.Send(message, message.Length, new IPEndPoint(deviceAddress, 5686));
                    }
                    catch (Exception)
                    {
                    }

                    lastBroadcastSent = DateTime.UtcNow;
                }
            }
        }

        public void DispatchOtherData()
        {
        }
    }
}
