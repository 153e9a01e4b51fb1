/*
 * Turns the NOTAM date range into a weekend mode flag and writes it to the mapping options'
 * WeekendView. The range is checked again at construction and whenever NOTAM mapping or planning
 * options change. A separate handler tracks WeekendView changes on the mapping options by
 * comparing them against a mirrored copy.
 */
using System;

using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Planning
{
    internal class WeekendViewService
    {
        private NotamMappingOptions notamMappingOptions;
        private MappingOptions mappingOptions;
        private PlanningOptions planningOptions;
        private bool weekendMode;
        private bool mirroredWeekendView;

        public WeekendViewService(NotamMappingOptions notamMappingOptions, MappingOptions mappingOptions, PlanningOptions planningOptions)
        {
            this.notamMappingOptions = notamMappingOptions;
            this.mappingOptions = mappingOptions;
            this.planningOptions = planningOptions;
            
            notamMappingOptions.OptionsChanged += this.OnDependentItemChanged;
            planningOptions.OptionsChanged += this.OnDependentItemChanged;
            mappingOptions.OptionsChanged += OnMappingOptionsChanged;

            // Mirrored before the first check, so a later WeekendView change can be detected by
            // comparison.
            mirroredWeekendView = mappingOptions.WeekendView;

            OnDependentItemChanged(null, EventArgs.Empty);
        }

        private void OnMappingOptionsChanged(object sender, EventArgs e)
        {
            if (mappingOptions.WeekendView != mirroredWeekendView)
            {
                mirroredWeekendView = mappingOptions.WeekendView;
                this.OnUserChangedWeekendView();
            }
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            this.WeekendMode = IsWeekend(notamMappingOptions.MinDate, notamMappingOptions.MaxDate);
        }

        private static bool IsWeekend(DateTime minDate, DateTime maxDate)
        {
            // A range counts as weekend when it starts on a Saturday and ends that day or on
            // Sunday, or starts and ends on one Sunday. Only the dates of maxDate count, so
            // Saturday 09:00 to Sunday 23:00 is true, while Saturday to Monday or Friday to
            // Saturday is false.
            if (minDate.DayOfWeek == DayOfWeek.Saturday && (maxDate.Date == minDate.Date || maxDate.Date == minDate.Date.AddDays(1)))
            {
                return true;
            } 
            if (minDate.DayOfWeek == DayOfWeek.Sunday && maxDate.Date == minDate.Date)
            {
                return true;
            }
            return false;
        }

        public bool WeekendMode
        {
            get { return this.weekendMode; }
            set 
            {
                // Only a real change is pushed to WeekendView; since weekendMode starts false, a
                // non-weekend range at construction writes nothing.
                if (value != this.weekendMode)
                {
                    this.weekendMode = value;
                    this.OnWeekendModeChanged();
                }
            }
        }

        private void OnUserChangedWeekendView()
        {
        }

        private void OnWeekendModeChanged()
        {
            mappingOptions.WeekendView = this.WeekendMode;
        }
    }
}
