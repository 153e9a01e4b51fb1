using System;

namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// The text describing what a cloud sync is doing now.
	/// </summary>
	internal class SyncStatusEventArgs : EventArgs
	{
		public SyncStatusEventArgs(string status)
		{
			Status = status;
		}

		public string Status { get; private set; }
	}
}
