namespace Garvelix.PelroZo.IO.Devices
{
  /// <summary>
  /// The transceiver-function character of a Garmin $PGRMC frequency sentence.
  /// </summary>
  internal enum GarminRadioTransceiverFunction
  {
    NoChange,
    NormalReceive,
    EnableMonitor
  }
}
