/*
 * Event data telling an HTML refresh handler whether to record the scroll position beforehand and
 * whether to return to it afterwards; both flags are fixed at construction.
 */
using System;

namespace Garvelix.PelroZo.Briefing
{
	class HtmlRefreshEventArgs : EventArgs
	{
		private bool shouldSaveScrollPosition;
		private bool shouldRestoreScrollPosition;

		public HtmlRefreshEventArgs(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
		{
			this.shouldSaveScrollPosition = shouldSaveScrollPosition;
			this.shouldRestoreScrollPosition = shouldRestoreScrollPosition;
		}

		public bool ShouldSaveScrollPosition => shouldSaveScrollPosition;
		public bool ShouldRestoreScrollPosition => shouldRestoreScrollPosition;
	}
}
