/*
 * Holds the enroute chart printing settings as integer fields with defaults, each exposed through
 * a property whose setter clamps the new value into a fixed range before storing it. A setter
 * calls NotifyPropertyChanged only when the clamped value differs from the stored one, so
 * out-of-range input is corrected silently rather than rejected.
 */
using System;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Mapping
{
    public class EnrouteChartPrintingOptions : BufferedOptions
    {
        /// <summary>
        /// The defaults for the scale fields lie inside their setters' clamp ranges, so a freshly
        /// built instance already holds values a setter could have produced.
        /// </summary>
        private int scale = 500000;
        private int virtualRadarScale = 350000;
        private int showBelow = 3000;    // How far below SL should traffic be shown
        private int showAbove = 1000;    // How far above SL should traffic be shown
        private int virtualRadarVerticalScale = 40000;
        private int minimumIndexTrigger = 4;             // The minimum number of pages needed to be printed before an index page will be shown

        public EnrouteChartPrintingOptions()
        {
        }

        public int ShowBelow
        {
            get => showBelow;
            set
            {
                // Clamping is applied first to the lower and then to the upper bound: 500 becomes
                // 1000, 20000 becomes 10000, and 4000 is kept as is.
                var correctedValue = Math.Max(value, 1000); // Minimum is 1000
                correctedValue = Math.Min(correctedValue, 10000); // Maximum is 10000.
                // The comparison uses the clamped value, so assigning 50000 while 10000 is already
                // stored changes nothing and raises no notification.
                if (correctedValue == showBelow)
                {
                    return;
                }

                showBelow = correctedValue;
                NotifyPropertyChanged();
            }
        }

        public int ShowAbove
        {
            get => showAbove;
            set
            {
                var correctedValue = Math.Max(value, 1000); // Minimum is 1000
                correctedValue = Math.Min(correctedValue, 10000); // Maximum is 10000.
                if (correctedValue == showAbove)
                {
                    return;
                }

                showAbove = correctedValue;
                NotifyPropertyChanged();
            }
        }

        public int VirtualRadarScale
        {
            get => virtualRadarScale;
            set
            {
                // Scale values are clamped between 100000 and 1500000, the same range that Scale
                // uses: 50000 becomes 100000 and 2000000 becomes 1500000.
                var correctedValue = Math.Max(value, 100000); // Minimum is 100000.
                correctedValue = Math.Min(correctedValue, 1500000); // Maximum is 1500000.
                if (correctedValue == virtualRadarScale)
                {
                    return;
                }

                virtualRadarScale = correctedValue;
                NotifyPropertyChanged();
            }
        }

        public int VirtualRadarVerticalScale
        {
            get => virtualRadarVerticalScale;
            set
            {
                var correctedValue = Math.Max(value, 10000); // Minimum is 10000.
                correctedValue = Math.Min(correctedValue, 100000); // Maximum is 100000.
                if (correctedValue == virtualRadarVerticalScale)
                {
                    return;
                }

                virtualRadarVerticalScale = correctedValue;
                NotifyPropertyChanged();
            }
        }

        public int Scale
        {
            get => scale;
            set
            {
                var correctedValue = Math.Max(value, 100000); // Minimum is 100000.
                correctedValue = Math.Min(correctedValue, 1500000); // Maximum is 1500000.
                if (correctedValue == scale)
                {
                    return;
                }

                scale = correctedValue;
                NotifyPropertyChanged();
            }
        }

        public int MinimumIndexTrigger
        {
            get => minimumIndexTrigger;
            set
            {
                // The range 2 to 99 means a value of 0 or 1 is stored as 2, so a page count
                // threshold is never below two.
                var correctedValue = Math.Max(value, 2); // Minimum is 2.
                correctedValue = Math.Min(correctedValue, 99); // Maximum is 99.
                if (correctedValue == minimumIndexTrigger)
                {
                    return;
                }

                minimumIndexTrigger = correctedValue;
                NotifyPropertyChanged();
            }
        }
    }
}
