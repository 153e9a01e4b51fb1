/*
 * Holds the horizontal and vertical clearances used for terrain and obstacle warnings. Each setter
 * keeps its value within a fixed range and reports a real change through the base class's
 * NotifyPropertyChanged.
 */
using Garvelix.Aviation.Managers;
using System;

namespace Garvelix.Aviation
{
    public class WarningThresholdOptions : BufferedOptions
    {
        /// <summary>
        /// The field initializers give the defaults: obstacle clearance 1000 vertical and 5
        /// horizontal, terrain clearance 800 vertical and 4 horizontal. They run before this body,
        /// so the in-flight values replace them. These direct field writes raise no notification.
        /// </summary>
        public WarningThresholdOptions(bool inFlight)
        {
            if (inFlight)
            {
                this.verticalObstacleClearance = 800;
                this.horizontalObstacleClearance = 2;
                this.verticalTerrainClearance = 800;
                this.horizontalTerrainClearance = 1;
            }
        }

        public double HorizontalTerrainClearance
        {
            get { return this.horizontalTerrainClearance; }
            set
            {
                // Clamped to 0.2..10, so 0.1 becomes 0.2. Because the comparison happens after
                // clamping, setting an out-of-range value while the limit is already stored raises
                // nothing.
                value = Math.Max(value, 0.2);
                value = Math.Min(value, 10);

                if (value != this.horizontalTerrainClearance)
                {
                    this.horizontalTerrainClearance = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public double VerticalTerrainClearance
        {
            get { return this.verticalTerrainClearance; }
            set
            {
                // Clamped to 300..2000, the same range as the vertical obstacle clearance.
                value = Math.Max(value, 300);
                value = Math.Min(value, 2000);

                if (value != this.verticalTerrainClearance)
                {
                    this.verticalTerrainClearance = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public double HorizontalObstacleClearance
        {
            get { return this.horizontalObstacleClearance; }
            set
            {
                // Clamped to 1..10, a higher lower limit than the horizontal terrain clearance's
                // 0.2.
                value = Math.Max(value, 1);
                value = Math.Min(value, 10);

                if (value != this.horizontalObstacleClearance)
                {
                    this.horizontalObstacleClearance = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public double VerticalObstacleClearance
        {
            get { return this.verticalObstacleClearance; }
            set
            {
                value = Math.Max(value, 300);
                value = Math.Min(value, 2000);

                if (value != this.verticalObstacleClearance)
                {
                    this.verticalObstacleClearance = value;
                    NotifyPropertyChanged();
                }
            }
        }

        #region Fields
        private double verticalObstacleClearance = 1000;
        private double horizontalObstacleClearance = 5;

        private double verticalTerrainClearance = 800;
        private double horizontalTerrainClearance = 4;
        #endregion
    }
}
