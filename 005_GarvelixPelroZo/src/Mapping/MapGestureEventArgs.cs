using System;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// A gesture the user made on the map, and the overlay or map that took it.
	/// </summary>
	internal class MapGestureEventArgs : EventArgs
	{
		public MapGestureEventArgs(MapGestureType type, ITouchRecipient recipient)
		{
			Type = type;
			Recipient = recipient;
		}

		public MapGestureType Type { get; private set; }

		public ITouchRecipient Recipient { get; private set; }
	}
}
