/*
 * Holds the route-sync switch. It is on by default and raises a change notification only when its
 * value actually changes.
 */
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.IO
{
	class SyncDataOptions : BufferedOptions
	{
		bool syncRoutes = true;
		public SyncDataOptions()
		{
		}

		public bool SyncRoutes
		{
			get { return syncRoutes; }
			set
			{
				if (value != syncRoutes)
				{
					syncRoutes = value;
					NotifyPropertyChanged();
				}
			}
		}
	}
}
