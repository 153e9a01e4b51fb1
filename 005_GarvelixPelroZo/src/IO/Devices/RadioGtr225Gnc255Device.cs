/*
 * Drives a radio over a device transport by writing ASCII PGRMC sentences: frequency changes built
 * by GeneratePgrmc, and a fixed status request sent from Heartbeat. Neither send does anything
 * while the transport is disconnected.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.IO.Devices.Transport;

namespace Garvelix.PelroZo.IO.Devices
{
  internal class RadioGtr225Gnc255Device : RadioDevice
  {
    private int heartbeatCount;

    public RadioGtr225Gnc255Device(IDeviceTransport transport)
      : base(transport)
    {
    }

    public override void Heartbeat()
    {
      base.Heartbeat();
      this.heartbeatCount++;

      // Sends on the 1st, 11th, 21st heartbeat and so on, once every ten calls starting with the
      // first.
      if (this.heartbeatCount % 10 == 1)
      {
        this.SendRadioStatusRequest();
      }
    }

    private void SendRadioStatusRequest()
    {
      if (!this.Transport.IsConnected)
      {
        return;
      }
      string command = "0613000";
      string buffer = "$PGRMC" + command + GarminRadios.GenerateChecksum(command, 0, command.Length) + "\r\n";
      byte[] bytes = System.Text.Encoding.ASCII.GetBytes(buffer);
      this.Transport.SendBytes(bytes, 0, bytes.Length);
    }

    public override bool SendFrequency(RadioService service, RadioFrequencySlot slot)
    {
      if (!this.Transport.IsConnected)
      {
        return false;
      }
      // The range is inclusive from 118 to 162 MHz. Outside it nothing is sent and false is
      // returned, the same as when disconnected.
      if (service.FrequencyMhz < 118.0M || service.FrequencyMhz > 162.0M)
      {
        return false;
      }
      string pgrmcString = GeneratePgrmc(service, slot, GarminRadioTransceiverFunction.NoChange);
      byte[] bytes = System.Text.Encoding.ASCII.GetBytes(pgrmcString);
      this.Transport.SendBytes(bytes, 0, bytes.Length);
      return true;
    }

    public static string GeneratePgrmc(RadioService service, RadioFrequencySlot slot, GarminRadioTransceiverFunction transceiverFunction)
    {
      string function = slot == RadioFrequencySlot.Active ? "00" : "01";
      // Integer megahertz minus the code of '0' (48): 121.5 gives 121 - 48 = 73, the character
      // 'I'.
      string m = new string((char)((int)service.FrequencyMhz - '0'), 1);
      // The kilohertz part is split into 25 kHz steps and a remainder. For example, 121.530 gives
      // 530, step 21 ('0' + 21 = 'E') and remainder 5, which FormatKhzOffset turns into "1".
      int khzRemainder = (int)((service.FrequencyMhz * 1000) % 1000);
      int khzMajor = khzRemainder / 25;
      string k = new string((char)(khzMajor + '0'), 1);
      string t = GarminRadios.FormatTransceiverFunction(transceiverFunction);
      string p = GarminRadios.FormatKhzOffset(khzRemainder - (khzMajor * 25));
      string sentence = function + m + k + t + p;
      // The checksum covers only the sentence body, not the "$PGRMC" prefix.
      string c = GarminRadios.GenerateChecksum(sentence, 0, sentence.Length);
      return "$PGRMC" + sentence + c + "\r\n";
    }
  }
}
