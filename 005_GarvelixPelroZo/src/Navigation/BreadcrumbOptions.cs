/*
 * Holds one setting, whether breadcrumbs are shown, and raises a change notification only when a
 * different value is assigned.
 */
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Navigation
{
	public class BreadcrumbOptions : BufferedOptions
	{
		#region Regular members

		public BreadcrumbOptions()
		{
		}

		private bool showBreadcrumbs = true;
		public bool ShowBreadcrumbs
		{
			get
			{
				return showBreadcrumbs;
			}
			set
			{
				if (value != showBreadcrumbs)
				{
					showBreadcrumbs = value;
					NotifyPropertyChanged();
				}
			}
		}

		#endregion
	}
}
