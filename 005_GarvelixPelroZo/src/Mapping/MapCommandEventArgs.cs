using System;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Carries the command of a map view button the user pressed.
	/// </summary>
	internal class MapCommandEventArgs : EventArgs
	{
		public MapCommandEventArgs(MapCommands command)
		{
			Command = command;
		}

		public MapCommands Command { get; private set; }
	}
}
