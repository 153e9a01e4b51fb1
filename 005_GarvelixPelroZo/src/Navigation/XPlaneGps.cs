/*
 * Acts as a GPS provider fed by a simulator over UDP port 49002, which is opened as soon as the
 * object is built. Each datagram is read as ASCII, given a CRLF and split into lines. 'XGPS' lines
 * overwrite the own position and raise PositionChanged, while 'XTRAFFIC' lines are queued as
 * sightings. Both the receive callback and DispatchOtherData touch that queue, so it is guarded by
 * a lock, and DispatchOtherData hands the whole queue to the aircraft service in one batch.
 * OneSecondTimer clears the position once XGPS lines have stopped for five seconds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
    internal class XPlaneGps : IGpsProvider
    {
        private OtherAircraftService aircraftService;

        public event EventHandler<PositionChangedEventArgs> PositionChanged;
        public event EventHandler<ConnectionLostEventArgs> ConnectionLost;

        /// <summary>
        /// Bound to port 49002 from construction; after Close it is disposed and IsOpen stays
        /// false.
        /// </summary>
        private UdpClient client;
        /// <summary>
        /// Cleared by Close; the receive callback checks it so that no new receive starts after
        /// closing.
        /// </summary>
        private bool isOpen;
        private NativeGpsPosition currentPosition;
        /// <summary>
        /// Holds a trailing part without CRLF; because each datagram gets a CRLF appended, it is
        /// normally empty between datagrams.
        /// </summary>
        private string buffer = String.Empty;
        /// <summary>
        /// Sightings parsed since the last DispatchOtherData; both adding and draining lock on the
        /// list itself.
        /// </summary>
        private List<OtherAircraftSighting> aircraftSightings;

        public XPlaneGps(OtherAircraftService aircraftService)
        {
            this.aircraftService = aircraftService;

            aircraftSightings = new List<OtherAircraftSighting>();

            // Listening starts here, so a failure such as the port already being in use surfaces
            // from the UdpClient constructor.
            client = new UdpClient(49002);
            client.BeginReceive(new AsyncCallback(OnDataReceived), null);

            isOpen = true;

            // Seeds the position before any datagram arrives so OneSecondTimer and
            // ProcessGpsSentence have an object to work on.
            ResetPosition();
        }

        public NoLocationStatus GetNoLocationMessage(out string message, out string submessage)
        {
            message = "Waiting for Simulator";
            submessage = null;
            return NoLocationStatus.NoDevice;
        }

        /// <summary>
        /// The simulator lines carry no dilution values, so all three are fixed at 1.0 and marked
        /// valid; everything else starts from a new NativeGpsPosition.
        /// </summary>
        private void ResetPosition()
        {
            currentPosition = new NativeGpsPosition();
            currentPosition.HorizontalDilutionOfPrecisionValid = true;
            currentPosition.HorizontalDilutionOfPrecision = 1.0f;
            currentPosition.VerticalDilutionOfPrecisionValid = true;
            currentPosition.VerticalDilutionOfPrecision = 1.0f;
            currentPosition.PositionDilutionOfPrecisionValid = true;
            currentPosition.PositionDilutionOfPrecision = 1.0f;
        }

        protected virtual void OnPositionChanged(PositionChangedEventArgs e)
        {
            if (PositionChanged != null)
                PositionChanged(this, e);
        }

        /// <summary>
        /// Runs for each completed receive: reads one datagram, parses it, then rearms
        /// BeginReceive, so only one receive is outstanding at a time. After Close it returns
        /// without calling EndReceive or rearming.
        /// </summary>
        private void OnDataReceived(IAsyncResult result)
        {
            if (!isOpen)
            {
                return;
            }

            // this variable will hold the contents of the message
            string data = null;

            try
            {
                // points towards whoever had sent the message
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);

                // get the actual message and fill out the source:
                byte[] buffer = client.EndReceive(result, ref endPoint);

                if (buffer.Length > 0)
                {
                    // Convert data to ASCII
                    data = Encoding.ASCII.GetString(buffer) + "\r\n";
                }
            }
            catch
            {
                // Ignore read exceptions, NMEA may pick it up eventually.
            }

            if (data != null)
                AppendBuffer(data);

            // schedule the next receive operation once reading is done:
            try
            {
                // A failure to rearm the receive closes the provider and reports the exception
                // text as the loss reason; read errors caught above do not.
                if (isOpen)
                    client.BeginReceive(new AsyncCallback(OnDataReceived), null);
            }
            catch (Exception ex)
            {
                Close();

                OnConnectionLost(new ConnectionLostEventArgs(ex.Message));
            }
        }

        private void AppendBuffer(string data)
        {
            buffer = buffer + data;
            ProcessBuffer();
        }

        /// <summary>
        /// Uses the same CRLF splitting as the NMEA parser: each complete line goes to
        /// ProcessSentence and an unterminated tail stays in the buffer.
        /// </summary>
        private void ProcessBuffer()
        {
            int lastIndex = 0;
            while (true)
            {
                int nextSentenceIndex = buffer.IndexOf("\r\n", lastIndex);
                if (nextSentenceIndex == -1)
                {
                    buffer = buffer.Substring(lastIndex);
                    break;
                }

                string sentence = buffer.Substring(lastIndex, nextSentenceIndex - lastIndex);
                lastIndex = nextSentenceIndex + 2;
                try
                {
                    ProcessSentence(sentence);
                }
                catch
                {
                    throw;
                }
            }
        }

        private void ProcessSentence(string sentence)
        {
            // Prefix matching is case-sensitive, and lines with any other prefix are ignored.
            if (sentence.StartsWith("XGPS"))
                ProcessGpsSentence(sentence);
            else if (sentence.StartsWith("XTRAFFIC"))
                ProcessTrafficSentence(sentence);
        }

        /// <summary>
        /// Field map: 1 id, 2 longitude, 3 latitude, 4 altitude in feet, 5 heading, 7 speed, 8
        /// vertical speed, 9 call sign; word 6 is not read. A missing or malformed field drops the
        /// line without raising any event.
        /// </summary>
        private void ProcessTrafficSentence(string sentence)
        {
            // XTRAFFIC,1,-0.391874,50.747310,-169,347,556,3,160706
            try
            {
                string[] words = sentence.Split(new char[] { ',' });

                uint id = uint.Parse(words[1], CultureInfo.InvariantCulture);
                float latitude = float.Parse(words[3], CultureInfo.InvariantCulture);
                float longitude = float.Parse(words[2], CultureInfo.InvariantCulture);
                float altitudeFeet = float.Parse(words[4], CultureInfo.InvariantCulture);
                float heading = float.Parse(words[5], CultureInfo.InvariantCulture);
                float speed = float.Parse(words[7], CultureInfo.InvariantCulture);
                float verticalSpeed = float.Parse(words[8], CultureInfo.InvariantCulture);
                string callSign = words[9];

                // The numeric id is reported as an ADS-B ICAO identifier, and no symbol type is
                // set.
                OtherAircraftIdentifier identifier = new OtherAircraftIdentifier(
                    OtherAircraftIdentifierType.AdsBIcao,
                    id);

                AircraftSymbolType type = AircraftSymbolType.None;

                OtherAircraftSighting sighting = new OtherAircraftSighting(identifier, type,
                    altitudeFeet, heading, callSign,
                    new EarthPosition(longitude, latitude), speed, verticalSpeed);

                // Locked because DispatchOtherData reads and clears the same list.
                lock(aircraftSightings)
                {
                    aircraftSightings.Add(sighting);
                }
            }
            catch
            {
                // invalid sentence, but we'll assume it will resolve
                // itself in the next sentence
            }
        }

        /// <summary>
        /// Field map: 1 longitude, 2 latitude, 3 altitude in metres, 4 track, 5 speed in metres per
        /// second. Every field is parsed before any is stored, so a parse failure reports
        /// ConnectionLost with the line but leaves both the position and the socket as they were.
        /// </summary>
        private void ProcessGpsSentence(string sentence)
        {
            // XGPS,-0.386060,50.722112,76.9000,0.93,0.93
            try
            {
                string[] words = sentence.Split(new char[] { ',' });

                float longitude = float.Parse(words[1], CultureInfo.InvariantCulture);
                float latitude = float.Parse(words[2], CultureInfo.InvariantCulture);
                float altitude = float.Parse(words[3], CultureInfo.InvariantCulture);
                float track = float.Parse(words[4], CultureInfo.InvariantCulture);
                float speed = float.Parse(words[5], CultureInfo.InvariantCulture);

                // A zero longitude or latitude counts as no position, so both flags are false
                // anywhere on the equator or the prime meridian.
                currentPosition.LongitudeValid = longitude != 0 && latitude != 0;
                currentPosition.Longitude = longitude;
                currentPosition.LatitudeValid = longitude != 0 && latitude != 0;
                currentPosition.Latitude = latitude;
                currentPosition.AltitudeValid = true;
                currentPosition.AltitudeMetres = altitude;
                currentPosition.TrackValid = true;
                currentPosition.Track = track;
                currentPosition.SpeedValid = true;
                currentPosition.Speed = speed * 1.94384449f;  // convert from metres per second to knots
                // The time stored is the receive time in UTC, which OneSecondTimer uses to detect
                // a stalled feed; a 10 m/s speed above becomes 19.44 knots.
                currentPosition.DateTimeValid = true;
                currentPosition.DateTime = DateTime.UtcNow;
            }
            catch
            {
                OnConnectionLost(new ConnectionLostEventArgs("Invalid Sentence: " + sentence));
                return;
            }

            OnPositionChanged(new PositionChangedEventArgs(currentPosition));
        }

        protected virtual void OnConnectionLost(ConnectionLostEventArgs e)
        {
            if (ConnectionLost != null)
                ConnectionLost(this, e);
        }

        /// <summary>
        /// Errors from closing the socket are ignored; isOpen is cleared either way so the pending
        /// callback stops.
        /// </summary>
        public void Close()
        {
            try
            {
                client.Close();
            }
            catch
            {
            }

            isOpen = false;
        }

        public bool IsOpen
        {
            get { return isOpen; }
        }

        /// <summary>
        /// Once no XGPS line has arrived for 5 seconds, replaces the position with the reset one
        /// and announces it, so listeners see the fix drop.
        /// </summary>
        public void OneSecondTimer()
        {
            if ((DateTime.UtcNow - currentPosition.DateTime).TotalSeconds >= 5)
            {
                ResetPosition();
                OnPositionChanged(new PositionChangedEventArgs(currentPosition));
            }
        }

        /// <summary>
        /// Forwards all queued sightings between BeginChanges and EndChanges, then empties the
        /// queue; nothing is called when the queue is empty.
        /// </summary>
        public void DispatchOtherData()
        {
            lock(aircraftSightings)
            {
                if (aircraftSightings.Count > 0)
                {
                    aircraftService.BeginChanges();
                    foreach (OtherAircraftSighting sighting in aircraftSightings)
                    {
                        aircraftService.ReportPositionedTargetSighting(sighting);
                    }
                    aircraftSightings.Clear();
                    aircraftService.EndChanges();
                }
            }
        }
    }
}
