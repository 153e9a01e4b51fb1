using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
    /// <summary>
    /// The plates filed under one key of the plate index: an airfield's ICAO code, an airfield
    /// position, a product or a country. Unused keys hold null, long.MinValue or Guid.Empty.
    /// </summary>
    public class AirfieldPlateResults
    {
        private IcaoEntity icao;
        private long position;
        private Guid productCode;
        private string countryCode;
        private DateTime validityTime;
        private List<AirfieldPlate> results;

        public AirfieldPlateResults(IcaoEntity icao, long position, Guid productCode, string countryCode, DateTime validityTime)
        {
            this.icao = icao;
            this.position = position;
            this.productCode = productCode;
            this.countryCode = countryCode;
            this.validityTime = validityTime;
            this.results = new List<AirfieldPlate>();
        }

        public IcaoEntity Icao { get { return icao; } }
        public long Position { get { return position; } }
        public Guid ProductCode { get { return productCode; } }
        public string CountryCode { get { return countryCode; } }

        /// <summary>
        /// The UTC time at which the results were produced.
        /// </summary>
        public DateTime ValidityTime { get { return validityTime; } }
        public List<AirfieldPlate> Results { get { return results; } }
    }
}
