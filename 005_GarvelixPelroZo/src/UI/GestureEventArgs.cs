/*
 * Carries the direction of a recognised swipe to handlers of a view's Gesture event.
 */
using System;

namespace Garvelix.PelroZo.UI
{
	internal class GestureEventArgs : EventArgs
	{
		private SwipeDirection type;

		public GestureEventArgs(SwipeDirection type)
		{
			this.type = type;
		}

		public SwipeDirection Type
		{
			get
			{
				return this.type;
			}
		}
	}
}
