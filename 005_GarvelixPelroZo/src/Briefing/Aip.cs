using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Represents an AIP entry in the AIP list.
    /// </summary>
    struct Aip
    {
        public IcaoCountry Country;
        public int PublisherID;

        public Aip(IcaoCountry country, int publisherID)
        {
            this.Country = country;
            this.PublisherID = publisherID;
        }

        /// <summary>
        /// The displayed description of the AIP.
        /// </summary>
        public string Description
        {
            get
            {
                string description = Country.Name;
                // Publisher 12 is labelled Military and 13 VFR; any other ID shows only the
                // country name.
                if (this.PublisherID == 12)
                    description += " (Military)";
                else if (this.PublisherID == 13)
                    description += " (VFR)";

                return description;
            }
        }
    }
}
