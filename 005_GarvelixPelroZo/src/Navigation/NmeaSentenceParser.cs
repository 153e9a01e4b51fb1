/*
 * Turns text chunks from a GPS receiver into position updates. Subclasses own the transport and
 * feed raw text through AppendBuffer. ProcessBuffer cuts that text into CRLF-terminated sentences,
 * IsValidSentence checks the leading '$', the length and the XOR checksum, and ProcessSentence
 * dispatches on the first field to the RMC, GGA, GSA and GSV parsers. All parsers update one
 * shared position and raise PositionChanged after each sentence (GSV only after its last part), so
 * later sentences overwrite fields set by earlier ones. ResetBuffer must run before data arrives,
 * because it creates that position, and a periodic timer call raises ConnectionLost when data
 * stops.
 */
using System;
using System.Globalization;
using System.IO;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Base for NMEA receivers: implementers supply IsOpen, Open and Close, and may override the
    /// virtual hooks to handle extra sentence types or to change the no-fix message.
    /// </summary>
    abstract class NmeaSentenceParser : IGpsProviderRequiringGeoidCorrection
    {
        public abstract bool IsOpen { get; }
        public abstract void Close();
        public abstract void Open(string portName, int baud);
        public event EventHandler<PositionChangedEventArgs> PositionChanged;
        public event EventHandler<ConnectionLostEventArgs> ConnectionLost;
        public event EventHandler<CorrectAltitudeEventArgs> CorrectGpsAltitude;

        /// <summary>
        /// Text received but not yet ending in CRLF, which carries a partial sentence over to the
        /// next AppendBuffer call.
        /// </summary>
        private string buffer;
        /// <summary>
        /// Accumulated fix state that every parser updates in place; fields a sentence does not
        /// touch keep their earlier values.
        /// </summary>
        private NativeGpsPosition position;
        private StreamWriter debugWriter;
        /// <summary>
        /// Number of consecutive timer calls with no data; reset to zero whenever data was seen
        /// since the previous call.
        /// </summary>
        private int missedDataSlots;
        /// <summary>
        /// Set by AppendBuffer and cleared by OneSecondTimer; volatile so that a write made on
        /// another thread is seen by the timer without caching.
        /// </summary>
        private volatile bool hasDataArrived;

        protected NmeaSentenceParser()
        {
        }

        /// <summary>
        /// Default text shown while there is no fix; subclasses can override it to report
        /// device-specific states.
        /// </summary>
        public virtual NoLocationStatus GetNoLocationMessage(out string message, out string submessage)
        {
            submessage = null;
            message = "Seeking GPS Satellites";
            return NoLocationStatus.NoFix;
        }

        /// <summary>
        /// Counts calls with no data since the previous call and raises the loss exactly once, on
        /// the tenth consecutive silent call. Further silent calls keep counting past 10 without
        /// raising again. Any data seen resets the count and rearms the flag, so silent, silent,
        /// data, silent gives counts 1, 2, 0, 1.
        /// </summary>
        public virtual void OneSecondTimer()
        {
            // GPSQuality.TimeConstant = 5 seconds, but we sample in 0.5 second slots. This equals 10 slots.
            if (hasDataArrived == false)
            {
                ++missedDataSlots;
                if (missedDataSlots == 10) // we equal or exceed the GPSQuality.TimeConstant
                    OnConnectionLossDetected();
            }
            else
            {
                missedDataSlots = 0;
                hasDataArrived = false;
            }

        }

        /// <summary>
        /// Overridable reaction to the data timeout; by default it raises ConnectionLost with the
        /// localized timeout notice but does not close the connection.
        /// </summary>
        protected virtual void OnConnectionLossDetected()
        {
            OnConnectionLost(new ConnectionLostEventArgs(LanguageStrings.NoticeGpsTimedOut));
        }

        /// <summary>
        /// Empty hook for providers that queue extra data to hand out on the caller's schedule.
        /// </summary>
        public virtual void DispatchOtherData()
        {
        }

        /// <summary>
        /// Lets a handler replace the GPS altitude with a geoid-corrected one by changing the event
        /// args; see ParseGPGGA.
        /// </summary>
        protected virtual void OnCorrectGpsAltitude(CorrectAltitudeEventArgs e)
        {
            if (this.CorrectGpsAltitude != null)
                this.CorrectGpsAltitude(this, e);
        }

        protected virtual void OnConnectionEstablished()
        {
        }

        private void OpenDebugWriter()
        {
        }

        /// <summary>
        /// Releases the debug writer if one is set; subclasses that override this should call the
        /// base version so the writer is closed.
        /// </summary>
        protected virtual void OnConnectionClosed()
        {
            if (this.debugWriter != null)
            {
                this.debugWriter.Close();
                this.debugWriter = null;
            }
        }

        protected virtual void OnPositionChanged(PositionChangedEventArgs e)
        {
            if (this.PositionChanged != null)
                this.PositionChanged(this, e);
        }

        protected virtual void OnConnectionLost(ConnectionLostEventArgs e)
        {
            if (this.ConnectionLost != null)
                this.ConnectionLost(this, e);
        }

        /// <summary>
        /// Entry point for subclasses: marks data as arrived for the timeout check, then parses
        /// every complete sentence now in the buffer. A null buffer before ResetBuffer concatenates
        /// as empty, but the position only exists after ResetBuffer has run.
        /// </summary>
        protected void AppendBuffer(string data)
        {
            // ensure we record data is being received
            this.hasDataArrived = true;

            this.buffer = this.buffer + data;

            ProcessBuffer();
        }

        /// <summary>
        /// Clears pending text and starts a fresh position; this must run before the first
        /// AppendBuffer because the parsers dereference the position.
        /// </summary>
        protected void ResetBuffer()
        {
            this.buffer = string.Empty;
            this.position = new NativeGpsPosition();
        }

        /// <summary>
        /// Walks the buffer sentence by sentence, with lastIndex marking the start of the next
        /// unread sentence, then keeps only the unterminated tail. Example: '$A*41\r\n$B' yields
        /// '$A*41' for processing and leaves '$B' in the buffer.
        /// </summary>
        private void ProcessBuffer()
        {
            int lastIndex = 0;
            while (true)
            {
                int nextSentenceIndex = this.buffer.IndexOf("\r\n", lastIndex);
                if (nextSentenceIndex == -1)
                {
                    this.buffer = this.buffer.Substring(lastIndex);
                    break;
                }

                string sentence = this.buffer.Substring(lastIndex, nextSentenceIndex - lastIndex);
                // Skips the two CRLF characters so the next search starts at the following
                // sentence.
                lastIndex = nextSentenceIndex + 2;
                try
                {
                    ProcessSentence(sentence);
                }
                catch
                {
                    // Any exception from parsing ends the connection and reports the offending
                    // sentence, for example a missing field, a bad number or a character above 255
                    // in the checksum. The loop then stops, so no later sentence in this chunk is
                    // parsed.
                    this.Close();

                    string message = "Unexpected GPS data encountered: " + sentence;
                    this.OnConnectionLost(new ConnectionLostEventArgs(message));

                    break;
                }
            }
        }

        private void ProcessSentence(string sentence)
        {
            // When a debug writer is set, each raw sentence is logged with a UTC yyMMddHHmmss
            // stamp and flushed at once so the log keeps up with the stream.
            if (this.debugWriter != null)
            {
                this.debugWriter.WriteLine(DateTime.UtcNow.ToString("yyMMddHHmmss") + " " + sentence);
                this.debugWriter.Flush();
            }

            string finalSentence;
            // Sentences that fail the format or checksum check are dropped silently and do not
            // count as an error.
            if (IsValidSentence(sentence, out finalSentence))
            {
                // Fields are split from the text between '$' and '*', so words[0] is the talker
                // and type (for example 'GPRMC') and the checksum is not among the words.
                string[] words = finalSentence.Split(',');
                ProcessSentence(words);
            }
        }

        protected virtual void ProcessSentence(string[] words)
        {
            // Only GP-talker sentences are parsed here; every other type goes to
            // ProcessUnknownSentence, which subclasses can override.
            switch (words[0])
            {
                case "GPRMC":
                    this.ParseGPRMC(words);
                    break;
                case "GPGGA":
                    this.ParseGPGGA(words);
                    break;
                case "GPGSA":
                    this.ParseGPGSA(words);
                    break;
                case "GPGSV":
                    this.ParseGPGSV(words);
                    break;
                case "GPHDT":
                    //bearing/heading as referred to North - eg $GPHDT,274.07,T*03
                    break;
                default:
                    this.ProcessUnknownSentence(words);
                    break;
            }
        }

        /// <summary>
        /// Hook for sentence types the base class does not parse; an exception thrown here closes
        /// the connection like any other parse error.
        /// </summary>
        protected virtual void ProcessUnknownSentence(string[] words)
        {
            // does nothing
        }

        /// <summary>
        /// Builds the satellites-in-view list across a multi-part GSV group: words[1] is the part
        /// count, words[2] is this part's number and words[3] is the total number of satellites.
        /// Each part carries up to four satellites in blocks of four words starting at words[4]
        /// (id, elevation, azimuth, SNR), and part n writes from slot (n-1)*4. Example: 10
        /// satellites in 3 parts fill slots 0-3, 4-7 and 8-9, and any blocks beyond the array are
        /// dropped.
        /// </summary>
        private void ParseGPGSV(string[] words)
        {
            int messageCount = int.Parse(words[1], CultureInfo.InvariantCulture);
            int messageIndex = int.Parse(words[2], CultureInfo.InvariantCulture);
            int satellitesInView = words[3].Length == 0 ? 0 : int.Parse(words[3], CultureInfo.InvariantCulture);

            // Marks the list incomplete while a new group is being filled, so it only becomes
            // valid once the group's last part arrives.
            if (messageIndex == 1)
                this.position.SatellitesInViewValid = false;

            // Reuses the array when the count is unchanged, so slots that are not rewritten keep
            // older entries; an empty count field gives an empty array.
            if (this.position.SatellitesInView == null || this.position.SatellitesInView.Length != satellitesInView)
                this.position.SatellitesInView = new NativeGpsSatellite[satellitesInView];

            int wordIndex = (messageIndex - 1) * 4;
            for (int wordOffset = 4; wordOffset < words.Length; wordOffset += 4)
            {
                // Needs id, elevation and azimuth; a missing signal-to-noise field reads as zero.
                if (words.Length >= wordOffset + 3)
                {
                    int id = words[wordOffset] == string.Empty ? 0 : int.Parse(words[wordOffset], CultureInfo.InvariantCulture);
                    int elevation = words[wordOffset + 1] == string.Empty ? 0 : int.Parse(words[wordOffset + 1], CultureInfo.InvariantCulture);
                    int azimuth = words[wordOffset + 2] == string.Empty ? 0 : int.Parse(words[wordOffset + 2], CultureInfo.InvariantCulture);
                    int signalNoiseRatio = words.Length <= wordOffset + 3 || words[wordOffset + 3] == string.Empty ? 0 : int.Parse(words[wordOffset + 3], CultureInfo.InvariantCulture);

                    // Guards against parts that carry more satellites than words[3] announced.
                    if (wordIndex < this.position.SatellitesInView.Length)
                    {
                        this.position.SatellitesInView[wordIndex++] = new NativeGpsSatellite
                        {
                            Identifier = id,
                            Elevation = elevation,
                            Azimuth = azimuth,
                            SignalNoiseRatio = signalNoiseRatio
                        };
                    }
                }
            }

            // Only the final part marks the list valid and raises PositionChanged.
            if (messageIndex == messageCount)
            {
                this.position.SatellitesInViewValid = true;
                OnPositionChanged(new PositionChangedEventArgs(this.position));
            }
        }

        /// <summary>
        /// Reads fix quality, satellite count, HDOP and altitude from fixed positions 6 to 12;
        /// fewer fields than that throws and ends the connection through ProcessBuffer. HDOP from
        /// here and from GSA is written to the same field, so whichever sentence came last wins.
        /// </summary>
        private void ParseGPGGA(string[] words)
        {
            // $GPGGA,092724.34,5231.9081,N,00055.5054,W,2,10,0.89,31.2,M,47.3,M,,0000*63
            if (words[6].Length != 0)
            {
                int qualityIndicator = int.Parse(words[6]);
                // Quality 1 maps to plain GPS and 2 to differential; 0 and every other value map
                // to Unknown.
                if (qualityIndicator == 1)
                    this.position.FixQuality = GpsFixQuality.Gps;
                else if (qualityIndicator == 2)
                    this.position.FixQuality = GpsFixQuality.DGps;
                else
                    this.position.FixQuality = GpsFixQuality.Unknown;
            }
            else
                this.position.FixQuality = GpsFixQuality.Unknown;

            this.position.SatelliteCountValid = words[7].Length != 0;
            if (this.position.SatelliteCountValid)
                this.position.SatelliteCount = int.Parse(words[7], CultureInfo.InvariantCulture);

            if (words[8].Length != 0)
            {
                this.position.HorizontalDilutionOfPrecision = float.Parse(words[8], CultureInfo.InvariantCulture);
                this.position.HorizontalDilutionOfPrecisionValid = true;
            }
            else
                this.position.HorizontalDilutionOfPrecisionValid = false;

            this.position.AltitudeValid = words[9].Length != 0;
            if (this.position.AltitudeValid)
            {
                this.position.AltitudeMetres = float.Parse(words[9], CultureInfo.InvariantCulture);

                // Apply geoid correction if the receiver has not supplied a geoid separation:
                if (words[11].Length == 0 || words[12].Length == 0 || float.Parse(words[11], CultureInfo.InvariantCulture) == 0.0f)
                {
                    // Uses the latitude and longitude from the latest RMC, and the handler is
                    // called only when both are valid; otherwise the altitude stays uncorrected.
                    // In the sample sentence above the separation 47.3 is present, so no
                    // correction is requested.
                    CorrectAltitudeEventArgs args = new CorrectAltitudeEventArgs(position.Longitude, position.Latitude, position.AltitudeMetres);

                    if (this.position.LongitudeValid && this.position.LatitudeValid)
                        OnCorrectGpsAltitude(args);

                    // Takes whatever altitude the handler left in the args; args left unchanged
                    // keep the GPS value.
                    if (args.AltitudeMetres != this.position.AltitudeMetres)
                        this.position.AltitudeMetres = args.AltitudeMetres;
                }
            }

            // Raised after every GGA, whether or not there is a fix.
            OnPositionChanged(new PositionChangedEventArgs(this.position));
        }

        /// <summary>
        /// Takes PDOP, HDOP and VDOP from words 15 to 17; an empty field clears only its own valid
        /// flag.
        /// </summary>
        private void ParseGPGSA(string[] words)
        {
            // With fewer than 18 words the dilution fields are absent, so the sentence is ignored
            // rather than ending the connection.
            if (words.Length < 18)
                return; // invalid packet
            // Count 15 = PDOP, 16 = HDOP, 17 = VDOP
            if (words[15].Length != 0)
            {
                this.position.PositionDilutionOfPrecision = float.Parse(words[15], CultureInfo.InvariantCulture);
                this.position.PositionDilutionOfPrecisionValid = true;
            }
            else
                this.position.PositionDilutionOfPrecisionValid = false;

            if (words[16].Length != 0)
            {
                this.position.HorizontalDilutionOfPrecision = float.Parse(words[16], CultureInfo.InvariantCulture);
                this.position.HorizontalDilutionOfPrecisionValid = true;
            }
            else
                this.position.HorizontalDilutionOfPrecisionValid = false;

            if (words[17].Length != 0)
            {
                this.position.VerticalDilutionOfPrecision = float.Parse(words[17], CultureInfo.InvariantCulture);
                this.position.VerticalDilutionOfPrecisionValid = true;
            }
            else
                this.position.VerticalDilutionOfPrecisionValid = false;

            OnPositionChanged(new PositionChangedEventArgs(this.position));
        }

        /// <summary>
        /// Handles the recommended-minimum sentence. If words[2] is 'A' the fix is valid; anything
        /// else, such as 'V', clears date, position, track and speed. The fields are time
        /// hhmmss[.ss] in words[1], date ddmmyy in words[9], latitude ddmm.mmmm with N/S in
        /// words[3] and [4], longitude dddmm.mmmm with E/W in words[5] and [6], speed in words[7]
        /// and track in words[8].
        /// </summary>
        private void ParseGPRMC(string[] words)
        {
            if (words[2] == "A")
            {
                // The non-short-circuit & has no side effect here because each operand is only a
                // length check.
                if (words[1].Length > 0 & words[9].Length > 0)
                {
                    // Fractional seconds start at index 7, after the dot, and are padded or cut to
                    // three digits: '092724.34' gives 340 ms and '092724.3456' gives 345 ms.
                    int hours = int.Parse(words[1].Substring(0, 2), CultureInfo.InvariantCulture);
                    int mins = int.Parse(words[1].Substring(2, 2), CultureInfo.InvariantCulture);
                    int secs = int.Parse(words[1].Substring(4, 2), CultureInfo.InvariantCulture);
                    // Milliseconds not always output, so check to avoid exception:
                    int msecs = words[1].Length >= 8 ? int.Parse(words[1].Substring(7).PadRight(3, '0').Substring(0, 3), CultureInfo.InvariantCulture) : 0;

                    int day = int.Parse(words[9].Substring(0, 2), CultureInfo.InvariantCulture);
                    int month = int.Parse(words[9].Substring(2, 2), CultureInfo.InvariantCulture);
                    // Two-digit years are taken as 2000 to 2099; an impossible date or time makes
                    // the DateTime constructor throw, which ends the connection.
                    int year = int.Parse(words[9].Substring(4, 2), CultureInfo.InvariantCulture) + 2000;

                    this.position.DateTime = new DateTime(year, month, day, hours, mins, secs, msecs);
                    this.position.DateTimeValid = true;
                }
                else
                    this.position.DateTimeValid = false;

                if (words[3].Length > 0 & words[4].Length == 1 & words[5].Length > 0 & words[6].Length == 1)
                {
                    int latDegs = int.Parse(words[3].Substring(0, 2), CultureInfo.InvariantCulture);
                    int latMins = int.Parse(words[3].Substring(2, 2), CultureInfo.InvariantCulture);
                    // Substring(4) starts at the decimal point, so latSecs holds fractional
                    // minutes, not seconds: '5231.9081' gives 52 + (31 + 0.9081) / 60 = 52.5318
                    // degrees.
                    double latSecs = double.Parse(words[3].Substring(4), CultureInfo.InvariantCulture);
                    double lat = latDegs + (latMins + latSecs) / 60d;
                    if (words[4] == "S")
                        lat = -lat;

                    // Longitude has three degree digits: '00055.5054' with W gives -(0 + 55.5054 /
                    // 60) = -0.92509 degrees.
                    int longDegs = int.Parse(words[5].Substring(0, 3), CultureInfo.InvariantCulture);
                    int longMins = int.Parse(words[5].Substring(3, 2), CultureInfo.InvariantCulture);
                    double longSecs = double.Parse(words[5].Substring(5), CultureInfo.InvariantCulture);
                    double lng = longDegs + (longMins + longSecs) / 60d;
                    if (words[6] == "W")
                        lng = -lng;

                    this.position.Longitude = lng;
                    this.position.Latitude = lat;
                    this.position.LongitudeValid = true;
                    this.position.LatitudeValid = true;
                }
                else
                {
                    this.position.LongitudeValid = false;
                    this.position.LatitudeValid = false;
                }

                if (words[8].Length > 0)
                {
                    this.position.Track = float.Parse(words[8], CultureInfo.InvariantCulture);
                    this.position.TrackValid = true;
                }
                else
                {
                    // According to Navman:  "Heading is set to magnetic north when the receiver isn't moving,
                    // the speed is less than 1 knot."  This seems to conflict with NMEA which says that the field
                    // will be empty in this situation.  And with unknown cause, it sometimes has a value when
                    // speed is zero, but doesn't if both latitude and longitude are valid.  It seems safe to assume
                    // heading is zero if we have a valid longitude but no heading.
                    if (this.position.LongitudeValid)
                    {
                        // An earlier valid track is kept unchanged; only a missing track is set to
                        // zero.
                        if (!this.position.TrackValid)
                        {
                            this.position.Track = 0;
                            this.position.TrackValid = true;
                        }
                    }
                    else
                        this.position.TrackValid = false;
                }

                if (words[7].Length > 0)
                {
                    // Speed is copied as sent; in RMC it is in knots.
                    this.position.Speed = float.Parse(words[7], CultureInfo.InvariantCulture);
                    this.position.SpeedValid = true;
                }
                else if (position.LongitudeValid == true)
                {
                    // For valid finer resolution at strandstill, where NMEA would return null.
                    this.position.Speed = 0;
                    this.position.SpeedValid = true;
                }
                else
                    this.position.SpeedValid = false;
            }
            else // invalid
            {
                this.position.DateTimeValid = false;
                this.position.LongitudeValid = false;
                this.position.LatitudeValid = false;
                this.position.TrackValid = false;
                this.position.SpeedValid = false;
            }

            // Raised after every RMC, including the invalid case, so listeners learn when the fix
            // is lost.
            OnPositionChanged(new PositionChangedEventArgs(this.position));
        }

        /// <summary>
        /// Accepts only sentences that start with '$', are at most 82 characters long (the NMEA
        /// limit, here counted after the CRLF was removed) and contain '*'. The content is the text
        /// between '$' and the first '*', and everything after '*' must equal the checksum.
        /// </summary>
        private bool IsValidSentence(string sentence, out string content)
        {
            content = null;

            // Verify if $ otherwise return false.
            if (sentence == null || sentence.Length == 0 || sentence[0] != '$')
                return false;

            if (sentence.Length > 82)
                return false;

            // Find index of delimiter.
            int delimiter = sentence.IndexOf('*');

            // Extract content and checksum.
            if (delimiter == -1)
                return false;

            // A '*' right after '$' gives empty data, whose checksum is 0 and must therefore read
            // '00'.
            string data = sentence.Substring(1, delimiter - 1);
            string checksum = sentence.Substring(delimiter + 1);
            content = data;
            return Checksum(data, checksum);
        }

        #region Checksum Functions

        /// <summary>
        /// Generates the checksum for SentenceData
        /// </summary>
        /// <param name="data">Message</param>
        /// <param name="start">Start index</param>
        /// <param name="length">Length of the data to check</param>
        public static int GenerateChecksum(string data, int start, int length)
        {
            // XORs each character's code over the range from start up to but not including
            // start+length; a character above 255 makes Convert.ToByte throw. Example: 'A,B' gives
            // 0x41 ^ 0x2C ^ 0x42 = 0x2F.
            int checksum = 0;
            for (int index = start; index < start + length; index++)
                checksum ^= System.Convert.ToByte(data[index]);
            return checksum;
        }

        /// <summary>
        /// Verifies Checksum
        /// </summary>
        private bool Checksum(string data, string checksum)
        {
            // Formats the result as two uppercase hex digits, so a lowercase checksum such as
            // '2f', or any trailing text after it, fails the comparison.
            return (GenerateChecksum(data, 0, data.Length).ToString("X2") == checksum);
        }
        #endregion
    }
}
