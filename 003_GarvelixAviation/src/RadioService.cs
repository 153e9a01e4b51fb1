using System.Globalization;

namespace Garvelix.Aviation
{
    /// <summary>Represents a service to a pilot defined by a designation, optional callsign and a frequency.</summary>
    public class RadioService
    {
        /// <summary>Creates a new instance of the <see cref="T:Garvelix.Aviation.RadioService" /> class with the specified service designation (such as 'Tower'), callsign (such as 'Lydd') and frequency.</summary>
        public RadioService(string designation, string callsign, decimal frequencyMhz)
        {
            this.Designation = designation;
            this.Callsign = callsign;
            this.FrequencyMhz = frequencyMhz;
        }

        /// <summary>The designation of this station, such as 'Tower', 'Approach' or 'AWIS'.</summary>
        public string Designation
        {
            get;
            private set;
        }

        /// <summary>The callsign of this service, such as 'Lydd', 'Thames Radar' or 'London Information'.</summary>
        public string Callsign
        {
            get;
            private set;
        }

        /// <summary>The frequency of this service in megahertz.</summary>
        public decimal FrequencyMhz
        {
            get;
            private set;
        }

        /// <summary>
        /// Always gives three digits on each side of the point: 118.5 gives "118.500" and 5.5 gives
        /// "005.500". The separator follows the current culture.
        /// </summary>
        public static string FormatFrequency(decimal frequencyMhz)
        {
            return frequencyMhz.ToString("000.000", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Formats a frequency; a radio aid's frequency is given as its own information shows it
        /// (three decimals, as in 113.900), any other as FormatFrequency(decimal) does.
        /// </summary>
        public static string FormatFrequency(decimal frequencyMhz, bool radioAid)
        {
            return radioAid ? frequencyMhz.ToString("n3", CultureInfo.CurrentCulture) : FormatFrequency(frequencyMhz);
        }

        /// <summary>
        /// The name to call the service by: "ATIS" for an ATIS, else its callsign, or its
        /// designation where it has no callsign.
        /// </summary>
        public static string GetCallsign(RadioService radioService)
        {
            if (radioService.Designation == "ATIS" || string.IsNullOrEmpty(radioService.Callsign))
                return radioService.Designation;
            return radioService.Callsign;
        }

        public virtual string ToFriendlyString()
        {
            // Without a callsign, only the frequency is shown.
            if (!string.IsNullOrEmpty(this.Callsign))
                return this.Callsign + " on " + FormatFrequency(this.FrequencyMhz);
            return FormatFrequency(this.FrequencyMhz);
        }

        public override string ToString()
        {
            return this.ToFriendlyString();
        }
    }
}
