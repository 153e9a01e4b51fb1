using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
    /// <summary>
    /// A document (chart, plate or text) published for an airfield, a country or a product, as
    /// listed in the plate index that AirfieldPlateContainer reads and writes.
    /// </summary>
    public class AirfieldPlate
    {
        private int id;
        private AirfieldPlatePublisher publisher;
        private IcaoEntity icao;
        private long position;
        private string name;
        private string originalFilename;
        private string category;
        private int size;
        private Guid productCode;
        private DateTime effectiveDate;
        private DateTime expiresDate;
        private AirfieldDocumentType type;
        private bool withdrawn;
        private List<GeoReferencingInformation> geoReferencedPages;

        public AirfieldPlate(int id, AirfieldPlatePublisher publisher, IcaoEntity icao, long position, string name, string originalFilename, string category, int size, Guid productCode, DateTime effectiveDate, DateTime expiresDate, AirfieldDocumentType type, bool withdrawn)
        {
            this.id = id;
            this.publisher = publisher;
            this.icao = icao;
            this.position = position;
            this.name = name;
            this.originalFilename = originalFilename;
            this.category = category;
            this.size = size;
            this.productCode = productCode;
            this.effectiveDate = effectiveDate;
            this.expiresDate = expiresDate;
            this.type = type;
            this.withdrawn = withdrawn;
            this.geoReferencedPages = new List<GeoReferencingInformation>();
        }

        public int ID { get { return id; } }
        public AirfieldPlatePublisher Publisher { get { return publisher; } }
        public IcaoEntity Icao { get { return icao; } }

        /// <summary>
        /// The airfield position packed by EarthPosition.ConvertToLong, or long.MinValue when the
        /// plate is not filed by position.
        /// </summary>
        public long Position { get { return position; } }
        public string Name { get { return name; } }
        public string OriginalFilename { get { return originalFilename; } }
        public string Category { get { return category; } }

        /// <summary>
        /// The size of the document file, in bytes.
        /// </summary>
        public int Size { get { return size; } }
        public Guid ProductCode { get { return productCode; } }
        public DateTime EffectiveDate { get { return effectiveDate; } }

        /// <summary>
        /// DateTime.MaxValue when the plate does not expire.
        /// </summary>
        public DateTime ExpiresDate { get { return expiresDate; } }
        public AirfieldDocumentType Type { get { return type; } }
        public bool Withdrawn { get { return withdrawn; } }

        /// <summary>
        /// The pages of the document that carry geo-referencing, filled while the index is read.
        /// </summary>
        public List<GeoReferencingInformation> GeoReferencedPages { get { return geoReferencedPages; } }

        public bool HasGeoReferencedPages { get { return geoReferencedPages.Count != 0; } }

        /// <summary>
        /// Free for the application to attach its own data to the plate.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Puts instrument approach plates in name order ("ILS RWY 09" before "NDB RWY 27"),
        /// ignoring case; plates with the same name keep their ID order.
        /// </summary>
        public static void SortInstrumentApproachPlates(List<AirfieldPlate> plates)
        {
            plates.Sort(delegate (AirfieldPlate p1, AirfieldPlate p2)
            {
                int result = string.Compare(p1.Name, p2.Name, StringComparison.InvariantCultureIgnoreCase);
                return result != 0 ? result : p1.ID.CompareTo(p2.ID);
            });
        }
    }
}
