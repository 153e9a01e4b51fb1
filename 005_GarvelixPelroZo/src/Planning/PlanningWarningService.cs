/*
 * Holds the current warning list and raises WarningsChanged only when a new list actually differs
 * from it.
 */
namespace Garvelix.PelroZo.Planning
{
    using System;
    using System.Collections.Generic;

    internal class PlanningWarningService
    {
        private List<PlanningWarning> warnings;

        public event EventHandler WarningsChanged;

        public PlanningWarningService()
        {
            this.warnings = new List<PlanningWarning>();
        }

        protected virtual void OnWarningsChanged(EventArgs e)
        {
            if (this.WarningsChanged != null)
            {
                this.WarningsChanged(this, e);
            }
        }

        public IEnumerable<PlanningWarning> Warnings
        {
            // Returns the live list; SetWarnings replaces it with the caller's own list rather
            // than a copy.
            get { return this.warnings; }
        }

        public void SetWarnings(List<PlanningWarning> newWarnings)
        {
            // When nothing differs, the old list is kept and no event fires.
            if (this.AreWarningsDifferent(newWarnings, this.warnings))
            {
                this.warnings = newWarnings;
                this.OnWarningsChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Lists differ if their counts differ or if any pair at the same index fails IsTheSameAs,
        /// so the same warnings in a different order count as changed.
        /// </summary>
        private bool AreWarningsDifferent(List<PlanningWarning> w1, List<PlanningWarning> w2)
        {
            if (w1.Count != w2.Count)
            {
                return true;
            }

            for (int a = 0; a < w1.Count; a++)
            {
                if (!w1[a].IsTheSameAs(w2[a]))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
