/*
 * Holds the plate download strategy; the setter notifies only when the value actually differs, so
 * assigning the current strategy again raises nothing.
 */
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Briefing
{
    public class PlateDownloaderOptions : BufferedOptions
    {
        private PlateDownloadStrategy downloadStrategy;

        public PlateDownloaderOptions()
        {
        }

        public PlateDownloadStrategy DownloadStrategy
        {
            get { return downloadStrategy; }
            set
            {
                if (value != downloadStrategy) {
                    downloadStrategy = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }
}
