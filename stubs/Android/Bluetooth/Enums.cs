// Part of the stand-in for the Android platform (Mono.Android): the Android.Bluetooth values the app uses.
using System;

namespace Android.Bluetooth
{
	public enum State
	{
		Off = 10,
		TurningOn = 11,
		On = 12,
		TurningOff = 13
	}

	public enum BluetoothTransports
	{
		Auto = 0,
		Bredr = 1,
		Le = 2
	}

	[Flags]
	public enum GattProperty
	{
		Write = 8,
		WriteNoResponse = 4,
		Notify = 16
	}

	public enum GattStatus
	{
		Success = 0,
		Failure = 257
	}

	public enum GattWriteType
	{
		NoResponse = 1,
		Default = 2
	}

	public enum ProfileState
	{
		Disconnected = 0,
		Connecting = 1,
		Connected = 2,
		Disconnecting = 3
	}
}
