using System;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// A background render that finished without being cancelled.
	/// </summary>
	internal class AsyncRenderCompletedEventArgs : EventArgs
	{
		public AsyncRenderCompletedEventArgs(MapRenderResult result)
		{
			Result = result;
		}

		public MapRenderResult Result { get; private set; }
	}
}
