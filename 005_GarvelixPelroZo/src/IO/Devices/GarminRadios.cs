/*
 * Builds the text fields of the PGRMC sentences sent to the radio: a two-character checksum and
 * one-character codes for the transceiver function and the kilohertz offset.
 */
using System;
using System.Drawing.Imaging;

namespace Garvelix.PelroZo.IO.Devices
{
  internal static class GarminRadios
  {
    /// <summary>
    /// Sums the byte values of data from start for length characters, keeps the sum modulo 256, and
    /// writes the high nibble then the low nibble as '0' plus the nibble, so 10 to 15 come out as
    /// ':' to '?'. For "0613000" the sum is 346, and 346 % 256 = 90 = 0x5A, which gives "5:".
    /// </summary>
    public static string GenerateChecksum(string data, int start, int length)
    {
      int totalCharacterCount = 0;
      for (int i = start; i < start + length; i++)
      {
        totalCharacterCount += Convert.ToByte(data[i]);
      }

      byte xorChecksum = (byte)(totalCharacterCount % 256);
      int lowNibble = xorChecksum & 0xf;
      int highNibble = (xorChecksum & 0xf0) >> 4;

      int lowCharacter = lowNibble + '0';
      int highCharacter = highNibble + '0';

      return new string(new char[] { (char)highCharacter, (char)lowCharacter });
    }

    public static string FormatTransceiverFunction(GarminRadioTransceiverFunction transceiverFunction)
    {
      switch (transceiverFunction)
      {
        case GarminRadioTransceiverFunction.NormalReceive:
          return "N";
        case GarminRadioTransceiverFunction.EnableMonitor:
          return "M";
        default:
        case GarminRadioTransceiverFunction.NoChange:
          return "0";
      }
    }

    public static string FormatKhzOffset(int khzOffset)
    {
      switch (khzOffset)
      {
        default:
        case 0: return "0";
        case 5: return "1";
        case 10: return "2";
        case 15: return "3";
      }
    }
  }
}
