using System;
using System.Text;
using Garvelix.Aviation;
using Garvelix.PelroZo.IO.Devices.Transport;

namespace Garvelix.PelroZo.IO.Devices
{
  /// <summary>
  /// The TQ KRT2 radio. A frequency is sent as STX, 'U' (active) or 'R' (standby), the MHz, the kHz
  /// in 5 kHz steps, an 8-character station name and the XOR of MHz and channel.
  /// </summary>
  internal class RadioKrt2 : RadioDevice
  {
    private const byte STX = 0x02;
    private const int NAMELENGTH = 8;

    public RadioKrt2(IDeviceTransport transport)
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
      byte[] bytes = GenerateFrequencyMessage(service.FrequencyMhz, RadioService.GetCallsign(service), slot);
      this.Transport.SendBytes(bytes, 0, bytes.Length);
      return true;
    }

    /// <summary>
    /// The name is cut or space-padded to 8 characters; characters outside printable ASCII become
    /// spaces.
    /// </summary>
    public static byte[] GenerateFrequencyMessage(decimal frequencyMhz, string name, RadioFrequencySlot slot)
    {
      int khz = (int)(frequencyMhz * 1000);
      byte mhz = (byte)(khz / 1000);
      byte channel = (byte)((khz % 1000) / 5);

      byte[] message = new byte[4 + NAMELENGTH + 1];
      message[0] = STX;
      message[1] = (byte)(slot == RadioFrequencySlot.Active ? 'U' : 'R');
      message[2] = mhz;
      message[3] = channel;
      string upper = (name ?? String.Empty).ToUpperInvariant();
      for (int i = 0; i < NAMELENGTH; i++)
      {
        char c = i < upper.Length ? upper[i] : ' ';
        message[4 + i] = (byte)(c >= ' ' && c < 127 ? c : ' ');
      }
      message[4 + NAMELENGTH] = (byte)(mhz ^ channel);
      return message;
    }
  }
}
