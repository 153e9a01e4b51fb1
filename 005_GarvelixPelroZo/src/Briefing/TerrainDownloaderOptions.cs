/*
 * Holds the switch for automatic terrain downloads; the setter raises NotifyPropertyChanged only
 * when the value actually changes.
 */
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Briefing
{
	public class TerrainDownloaderOptions : BufferedOptions
	{
		private bool automaticDownloadEnabled;

		public TerrainDownloaderOptions()
		{
		}

		public bool AutomaticDownloadEnabled
		{
			get { return automaticDownloadEnabled; }
			set
			{
				if (value != automaticDownloadEnabled)
				{
					automaticDownloadEnabled = value;
					NotifyPropertyChanged();
				}
			}
		}
	}
}
