using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.IO.Devices.Transport;

namespace Garvelix.PelroZo.IO.Devices
{
    /// <summary>
    /// This is a RadioDevice for the BK87.com radios
    /// </summary>
    internal class RadioBecker : RadioDevice
    {
        #region Private consts

        private const byte PACKETHEADER = 0xa5;
        private const byte PROTOCOLID = 0x14;

        #endregion

        #region Private fields
        /// <summary>
        /// Buffer into which incoming packets are printed for analysis
        /// </summary>
        private List<byte> buffer;
        /// <summary>
        /// Current active frequency in MHz
        /// </summary>
        private decimal activeFrequency;
        /// <summary>
        /// Current standby frequency in MHz
        /// </summary>
        private decimal standbyFrequency;
        /// <summary>
        /// Set to true when we have heard the current set of frequencies from the device
        /// </summary>
        /// <remarks>
        /// Will get set to false once we have sent a command, meaning that we should no longer
        /// send commands until we have heard frequencies from the device.
        /// </remarks>
        private bool frequenciesKnown;
        #endregion

        #region Contructor

        /// <summary>
        /// Construct a device attached to the given transport
        /// </summary>
        /// <param name="transport"></param>
        public RadioBecker(IDeviceTransport transport) : base(transport)
        {
            buffer = new List<byte>();

            // Setup the transport connection
            transport.BytesReceived = OnBytesReceived;
            // BytesReceived is assigned rather than added to, so it replaces any handler already
            // set on the transport.
            transport.ConnectionStatusChanged += OnConnectionStatusChanged;
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Called when the device is connected or disconnected.
        /// </summary>
        private void OnConnectionStatusChanged(object sender, EventArgs e)
        {
            // Bytes left from before a connect or disconnect could otherwise join with new data
            // and form a false packet.
            buffer.Clear();
        }

        /// <summary>
        /// Called when bytes are received from the device
        /// </summary>
        private void OnBytesReceived(byte[] bytes, int start, int length)
        {
            // Add bytes to buffer
            if ((start == 0) && (length == bytes.Length))
            {
                // When the whole array is valid, it is copied in one call rather than byte by
                // byte.
                buffer.AddRange(bytes);
            }
            else
            {
                for (int n = start; n < start + length; n++)
                {
                    buffer.Add(bytes[n]);
                }
            }

            if (buffer.Count == 0)
            {
                return;
            }

            while (true)
            {
                // buffer[0] MUST be PACKETHEADER. Resync if not, or if there isn't enough
                // for a packet at least.
                if (buffer[0] != PACKETHEADER)
                {
                    // This scan starts at 0, but buffer[0] is already known not to be the header.
                    int headpos = FindByte(buffer, 0, PACKETHEADER);
                    if (headpos == -1)
                    {
                        return;
                    }
                    // This drops the bytes before the next header so that the header sits at index
                    // 0. After this, fewer than 3 bytes may remain.
                    buffer.RemoveRange(0, headpos);
                }

                // Do we have enough for a header? If not, exit and await more data
                if (buffer.Count < 3)
                {
                    return;
                }

                // OK, start processing the packet
                byte protocolId = buffer[1];
                byte payloadLength = buffer[2];

                // Do we have enough for the payload and checksum? If not, exit
                // the loop to wait for more bytes
                if (buffer.Count < payloadLength + 5)
                {
                    return;
                }

                // Yes!
                ProcessPacket(buffer, protocolId, 3, payloadLength);
                // This removes the whole packet even if it was ignored or failed its checksum, so
                // parsing continues at the next byte.
                buffer.RemoveRange(0, payloadLength + 5);

                // Is there anything left in the buffer?
                if (buffer.Count == 0)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Process a packet and decide what data message is being sent
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="protocolId"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        private void ProcessPacket(List<byte> buffer, byte protocolId, int start, byte length)
        {
            // We only deal with type 20 protocol
            if (protocolId != 20)
            {
                return;
            }

            // Verify the checksum
            ushort crc1 = CalculateCrc(buffer, 0, length + 3);
            // The received checksum is stored big-endian in the two bytes right after the payload.
            int crc2 = (buffer[start + length] << 8) + buffer[start + length + 1];
            if (crc1 != crc2)
            {
                return;
            }

            // Now process the payload
            if (buffer[start] == 22)
            {
                SetCurrentFrequencies(buffer, start + 1);
            }
        }

        /// <summary>
        /// Set current frequencies from the given buffer of bytes
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        private void SetCurrentFrequencies(List<byte> buffer, int start)
        {
            // Each frequency arrives as a big-endian 16-bit index: active in the first two bytes
            // after the command byte, standby in the next two.
            decimal freq1 = Idx2Freq((ushort)((buffer[start] << 8) + buffer[start + 1]));
            if (freq1 != activeFrequency)
            {
                activeFrequency = freq1;
            }

            decimal freq2 = Idx2Freq((ushort)((buffer[start + 2] << 8) + buffer[start + 3]));
            if (freq2 != standbyFrequency)
            {
                standbyFrequency = freq2;
            }
            // This goes true whether or not either value changed, so that any valid frequency
            // report allows the next SendFrequency.
            frequenciesKnown = true;
        }

        /// <summary>
        /// Convert a frequency in MHz to the storage index format
        /// </summary>
        /// <param name="mhz"></param>
        /// <returns></returns>
        private static ushort Freq2Idx(decimal mhz)
        {
            // The upper 12 bits count 100 kHz steps above 118 MHz, because 3040 / 19 = 160 = 16 *
            // 10 per MHz. For example, 121.525 gives 3.525 * 160 = 564, which is masked to 0x230
            // (560, i.e. 121.5 MHz).
            ushort index = (ushort)((mhz - 118) * 3040 / 19);
            // The low nibble is cleared here and then filled from the kHz table below. Any
            // fraction left over from the division is lost by the cast and the mask.
            index &= 0xfff0;

            // Convert fractional part of the index to a lookup value. Because of rounding errors,
            // we cannot use the index directly, so do it a bit more brute force.
            int milli = (int)(mhz * 1000);
            // This is the kHz offset within the current 100 kHz step, 0..99. For example, 121.525
            // gives milli 121525 and f = 25, so the index becomes 0x234.
            int f = milli - (milli / 100) * 100;            // The fractional part only (in KHz)

            // The nibble codes 0..15 must stay the exact inverse of the table in Idx2Freq. Offsets
            // that are not listed leave the nibble at 0.
            switch (f)
            {
                case 0:
                    // Unchanged
                    break;

                case 5:
                    index += 0x0001;
                    break;

                case 10:
                    index += 0x0002;
                    break;

                case 15:
                    index += 0x0003;
                    break;

                case 25:
                    index += 0x0004;
                    break;

                case 30:
                    index += 0x0005;
                    break;

                case 35:
                    index += 0x0006;
                    break;

                case 40:
                    index += 0x0007;
                    break;

                case 50:
                    index += 0x0008;
                    break;

                case 55:
                    index += 0x0009;
                    break;

                case 60:
                    index += 0x000a;
                    break;

                case 65:
                    index += 0x000b;
                    break;

                case 75:
                    index += 0x000c;
                    break;

                case 80:
                    index += 0x000d;
                    break;

                case 85:
                    index += 0x000e;
                    break;

                case 90:
                    index += 0x000f;
                    break;

                case 100:
                    break;
            }

            return index;
        }


        /// <summary>
        /// Convert a frequency index to its equivalent in MHz
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private static decimal Idx2Freq(ushort index)
        {
            // (index & 0xfff0) * 19 / 3040 is (index >> 4) * 0.1 MHz. For example, 0x234 gives 118
            // + 3.5 = 121.5, and nibble 4 adds 0.025, giving 121.525.
            decimal f = 118 + (index & 0xfff0) * 19 / 3040m;
            switch (index & 0x000f)
            {
                case 0:
                    f += 0.000m;
                    break;

                case 1:
                    f += 0.005m;
                    break;

                case 2:
                    f += 0.010m;
                    break;

                case 3:
                    f += 0.015m;
                    break;

                case 4:
                    f += 0.025m;
                    break;

                case 5:
                    f += 0.030m;
                    break;

                case 6:
                    f += 0.035m;
                    break;

                case 7:
                    f += 0.040m;
                    break;

                case 8:
                    f += 0.050m;
                    break;

                case 9:
                    f += 0.055m;
                    break;

                case 10:
                    f += 0.060m;
                    break;

                case 11:
                    f += 0.065m;
                    break;

                case 12:
                    f += 0.075m;
                    break;

                case 13:
                    f += 0.080m;
                    break;

                case 14:
                    f += 0.085m;
                    break;

                case 15:
                    f += 0.090m;
                    break;
            }
            return f;
        }

        /// <summary>
        /// Calculate a checksum for the given data range
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private static ushort CalculateCrc(IList<byte> buffer, int start, int length)
        {
            ushort b;
            ushort value = 0;
            // The third argument acts as an exclusive end index, not a count. It only means a
            // length when start is 0, as at both call sites.
            for (int i = start; i < length; i++)
            {
                // This is a bitwise CRC-16 with polynomial 0x8005 (32773), initial value 0, no
                // reflection, processing the most significant bit first.
                b = (ushort)(buffer[i] << 8);
                for (int i1 = 0; i1 < 8; i1++)
                {
                    if (((value ^ b) & 32768) == 32768)
                    {
                        value = (ushort)(((ushort)(value << 1)) ^ 32773);
                    }
                    else
                    {
                        value <<= 1;
                    }
                    b <<= 1;
                }
            }
            return value;
        }


        /// <summary>
        /// Find a given byte in the buffer from the given start position. Returns
        /// -1 if no found
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private static int FindByte(List<byte> buffer, int start, byte b)
        {
            for (int n = start; n < buffer.Count; n++)
            {
                if (buffer[n] == b)
                {
                    return n;
                }
            }
            return -1;
        }
        #endregion

        #region IRadio methods

        /// <summary>
        /// Set the frequency to be used if the radio manager tells us to by
        /// sending the status message.
        /// </summary>
        /// <param name="service"></param>
        /// <param name="slot"></param>
        public override bool SendFrequency(RadioService service, RadioFrequencySlot slot)
        {
            if (!Transport.IsConnected)
            {
                return false;
            }

            if (!frequenciesKnown)
            {
                // Don't do anything until we have determined current frequencies
                return false;
            }

            byte[] message = GenerateSetFrequencyMessage(service, slot, activeFrequency, standbyFrequency);
            Transport.SendBytes(message, 0, message.Length);
            // The message always carries both frequencies, so the next send waits for the radio to
            // report again. Otherwise it could reuse stale values and overwrite a slot changed on
            // the radio itself.
            frequenciesKnown = false;
            return true;
        }

        /// <summary>
        /// Generate a message to set a frequency and return the bytes that are needed to transmit it.
        /// </summary>
        private static byte[] GenerateSetFrequencyMessage(RadioService service, RadioFrequencySlot slot, decimal currentActiveFrequency, decimal currentStandbyFrequency)
        {
            // Only the chosen slot is replaced. The other slot is sent back unchanged with its
            // last reported value, so it is not altered.
            if (slot == RadioFrequencySlot.Active)
            {
                currentActiveFrequency = service.FrequencyMhz;
            }
            else
            {
                currentStandbyFrequency = service.FrequencyMhz;
            }

            ushort f;
            // The payload length is 5: the 0x16 command byte plus two 2-byte indices. Together
            // with the header and checksum, that makes 10 bytes.
            byte[] b = new byte[] { PACKETHEADER, PROTOCOLID, 0x05, 0x16, 0, 0, 0, 0, 0, 0 };
            f = Freq2Idx(currentActiveFrequency);
            // Indices and the checksum are written big-endian, to match how incoming packets are
            // parsed.
            b[4] = (byte)(f / 256);
            b[5] = (byte)(f % 256);

            f = Freq2Idx(currentStandbyFrequency);
            b[6] = (byte)(f / 256);
            b[7] = (byte)(f % 256);

            ushort crc = CalculateCrc(b, 0, 8);
            b[8] = (byte)(crc / 256);
            b[9] = (byte)(crc % 256);

            return b;
        }
        #endregion
    }
}
