using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.IO.Devices.Transport;

namespace Garvelix.PelroZo.IO.Devices
{
  /// <summary>
  /// The f.u.n.k.e. ATR833 radio. A frame is STX, 'r', the message id and its data, then the XOR of
  /// every byte after STX; an STX inside the frame is sent twice.
  /// </summary>
  internal class RadioAtr833 : RadioDevice
  {
    private const byte STX = 0x02;
    private const byte SYNC = (byte)'r';
    private const byte SETSTANDBY = 0x12;
    private const byte SETACTIVE = 0x13;

    public RadioAtr833(IDeviceTransport transport)
      : base(transport)
    {
    }

    public override bool SendFrequency(RadioService service, RadioFrequencySlot slot)
    {
      if (!this.Transport.IsConnected)
      {
        return false;
      }
      if (service.FrequencyMhz < 118.0M || service.FrequencyMhz >= 137.0M)
      {
        return false;
      }
      byte[] bytes = GenerateFrequencyMessage(service.FrequencyMhz, slot);
      this.Transport.SendBytes(bytes, 0, bytes.Length);
      return true;
    }

    /// <summary>
    /// The data is the whole MHz and the kHz in 5 kHz steps.
    /// </summary>
    public static byte[] GenerateFrequencyMessage(decimal frequencyMhz, RadioFrequencySlot slot)
    {
      int khz = (int)(frequencyMhz * 1000);
      byte mhz = (byte)(khz / 1000);
      byte channel = (byte)((khz % 1000) / 5);

      List<byte> message = new List<byte>();
      message.Add(STX);
      byte checksum = 0;
      foreach (byte b in new byte[] { SYNC, slot == RadioFrequencySlot.Active ? SETACTIVE : SETSTANDBY, mhz, channel })
      {
        Put(message, b);
        checksum ^= b;
      }
      Put(message, checksum);
      return message.ToArray();
    }

    private static void Put(List<byte> message, byte b)
    {
      message.Add(b);
      if (b == STX)
      {
        message.Add(STX);
      }
    }
  }
}
