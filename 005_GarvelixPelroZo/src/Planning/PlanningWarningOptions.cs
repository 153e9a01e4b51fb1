namespace Garvelix.PelroZo.Planning
{
    using Garvelix.Aviation.Managers;

    /// <summary>
    /// Options pertaining to SkyDemon flight planning warnings.
    /// </summary>
    public class PlanningWarningOptions : BufferedOptions
    {
        private bool warnAboutClassE;
        private bool warnAboutMsa = true;
        private bool warnAboutMatz = true;
        private bool warnAboutAtz = true;
        private bool warnAboutSporting = true;
        private bool warnAboutTmz = true;
        private bool warnAboutRmz = true;
        private bool warnAboutClassBCD = true;
        private bool warnAboutParachuteDropzones = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningWarningOptions"/> class.
        /// </summary>
        public PlanningWarningOptions()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the planning system should warn about when the route enters a "Transponder Mandatory Zone".
        /// </summary>
        public bool WarnAboutTmz
        {
            get
            {
                return this.warnAboutTmz;
            }

            set
            {
                if (value != this.warnAboutTmz)
                {
                    this.warnAboutTmz = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the planning system should warn about when the route enters a "Radio Mandatory Zone".
        /// </summary>
        public bool WarnAboutRmz
        {
            get
            {
                return this.warnAboutRmz;
            }

            set
            {
                if (value != this.warnAboutRmz)
                {
                    this.warnAboutRmz = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the planning system should warn about when the route enters sporting airspace.
        /// </summary>
        public bool WarnAboutSporting
        {
            get
            {
                return this.warnAboutSporting;
            }

            set
            {
                if (value != this.warnAboutSporting)
                {
                    this.warnAboutSporting = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the planning system should warn about when the route enters parachute dropzone airspace.
        /// </summary>
        public bool WarnAboutParachuteDropzones
        {
            get
            {
                return this.warnAboutParachuteDropzones;
            }

            set
            {
                if (value != this.warnAboutParachuteDropzones)
                {
                    this.warnAboutParachuteDropzones = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the planning system should warn about ATZ airspaces.
        /// </summary>
        public bool WarnAboutAtz
        {
            get
            {
                return this.warnAboutAtz;
            }

            set
            {
                if (value != this.warnAboutAtz)
                {
                    this.warnAboutAtz = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the planning system should warn about MATZ airspaces.
        /// </summary>
        public bool WarnAboutMatz
        {
            get
            {
                return this.warnAboutMatz;
            }

            set
            {
                if (value != this.warnAboutMatz)
                {
                    this.warnAboutMatz = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the planning system should warn about when the route passes below the MSA.
        /// </summary>
        public bool WarnAboutMsa
        {
            get
            {
                return this.warnAboutMsa;
            }

            set
            {
                if (value != this.warnAboutMsa)
                {
                    this.warnAboutMsa = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the planning system should warn about Class B, C, or D airspace.
        /// </summary>
        public bool WarnAboutClassBCD
        {
            get
            {
                return this.warnAboutClassBCD;
            }

            set
            {
                if (value != this.warnAboutClassBCD)
                {
                    this.warnAboutClassBCD = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the planning system should warn about Class E airspace.
        /// </summary>
        public bool WarnAboutClassE
        {
            get
            {
                return this.warnAboutClassE;
            }

            set
            {
                if (value != this.warnAboutClassE)
                {
                    this.warnAboutClassE = value;
                    this.NotifyPropertyChanged();
                }
            }
        }
    }
}
