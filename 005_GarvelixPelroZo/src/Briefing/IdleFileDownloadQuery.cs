/*
 * Adds a FinishedUIThread event to a file download query. TriggerFinishedUIThread lets code in the
 * assembly raise it through the virtual OnFinishedUIThread, which subclasses can override.
 */
#region Using directives

using System;

#endregion

namespace Garvelix.PelroZo.Briefing
{
	internal class IdleFileDownloadQuery : ServerDownloadFileQuery
	{
		public IdleFileDownloadQuery(string url) : base(url) {}

		public IdleFileDownloadQuery(string url, string expectedMimeType) : base(url, expectedMimeType) {}

		protected virtual void OnFinishedUIThread(IdleFileDownloadFinishedEventArgs e)
		{
			// With no handler attached, raising the event does nothing.
			if (FinishedUIThread != null)
				FinishedUIThread(this, e);
		}

		public event EventHandler<IdleFileDownloadFinishedEventArgs> FinishedUIThread;
		
		internal void TriggerFinishedUIThread(IdleFileDownloadFinishedEventArgs e)
		{
			OnFinishedUIThread(e);
		}
	}
}
