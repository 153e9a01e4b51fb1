/*
 * Holds one plate product, made up of its identifying Guid, display name and plate count. It also
 * parses a list of such products from the server's XML.
 */
namespace Garvelix.PelroZo.Briefing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    class PlateProduct
    {
        private Guid productCode;
        private string name;
        private int plateCount;

        public PlateProduct(Guid productCode, string name, int plateCount)
        {
            this.productCode = productCode;
            this.name = name;
            this.plateCount = plateCount;
        }

        /// <summary>
        /// Scans forward to the first AirfieldPlateProducts element and throws ArgumentException
        /// when there is none. It then reads each PlateProduct element's attributes until the
        /// root's end tag. Elements with other names are skipped. A missing ProductCode or
        /// PlateCount attribute reaches the Guid constructor or int.Parse as null and throws.
        /// PlateCount is parsed with the invariant culture, so the digits are read the same way in
        /// any locale.
        /// </summary>
        public static List<PlateProduct> Deserialize(Stream stream)
        {
            XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings() { IgnoreWhitespace = true });
            if (!reader.ReadToFollowing("AirfieldPlateProducts"))
                throw new ArgumentException("stream");

            List<PlateProduct> products = new List<PlateProduct>();

            // If there are no contents, return an empty list.
            if (reader.IsEmptyElement)
                return products;

            while (reader.Read())
            {
                // Stopping at the root's end tag leaves anything after it unread.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "AirfieldPlateProducts")
                    break;

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "PlateProduct")
                {
                    Guid productCode = new Guid(reader.GetAttribute("ProductCode"));
                    string name = reader.GetAttribute("Name");
                    int plateCount = int.Parse(reader.GetAttribute("PlateCount"), System.Globalization.CultureInfo.InvariantCulture);
                    PlateProduct product = new PlateProduct(productCode, name, plateCount);
                    products.Add(product);
                }
            }
            return products;
        }

        /// <summary>
        /// The Guid used to identify the product.
        /// </summary>
        public Guid ProductCode
        { get { return productCode; } }

        /// <summary>
        /// The human-readable name of the product.
        /// </summary>
        public string Name
        { get { return name; } }

        /// <summary>
        /// How many plates are supported for that product.
        /// </summary>
        public int PlateCount
        { get { return plateCount; } }
    }
}
