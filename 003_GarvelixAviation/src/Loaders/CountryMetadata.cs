using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// What a chart package says about a country it covers, read from its .metadata.xml file:
    /// <code>
    /// &lt;CountryMetadata Name="" IsoCode="" IcaoCode="" WorthShowing="true"&gt;
    ///   &lt;Flag&gt;base64 PNG&lt;/Flag&gt;
    ///   &lt;Publication PublisherId="" /&gt;
    ///   &lt;OnlineResource Href="" Title="" Description="" /&gt;
    ///   &lt;InclusionGeometry&gt;&lt;Point Longitude="" Latitude="" /&gt;...&lt;/InclusionGeometry&gt;
    ///   &lt;AirfieldPopularity Type="General|InternationalArrival|InternationalDeparture"&gt;
    ///     &lt;Airfield Name="" Longitude="" Latitude="" Movement="" /&gt;...
    ///   &lt;/AirfieldPopularity&gt;
    /// &lt;/CountryMetadata&gt;
    /// </code>
    /// Everything but the attributes of the root element may be left out.
    /// </summary>
    public class CountryMetadata
    {
        private List<CountryOnlineResource> onlineResources = new List<CountryOnlineResource>();

        private CountryMetadata()
        {
        }

        public string Name { get; private set; }
        public string IsoCode { get; private set; }

        /// <summary>
        /// The ICAO prefix of the country's locations and FIRs, for example "EG".
        /// </summary>
        public string IcaoCode { get; private set; }

        /// <summary>
        /// The country's flag as PNG bytes, or null.
        /// </summary>
        public byte[] FlagImage { get; private set; }
        public CountryAip[] Publications { get; private set; }
        public bool WorthShowing { get; private set; }

        /// <summary>
        /// Where a route must pass to count as crossing the country, when the FIR prefix alone
        /// would say too much; or null.
        /// </summary>
        public AreaGeometry InclusionGeometry { get; private set; }
        public CountryAirfieldLeagueTable GeneralAirfieldPopularity { get; private set; }
        public CountryAirfieldLeagueTable InternationalArrivalAirfieldPopularity { get; private set; }
        public CountryAirfieldLeagueTable InternationalDepartureAirfieldPopularity { get; private set; }
        public IReadOnlyCollection<CountryOnlineResource> OnlineResources { get { return onlineResources; } }

        /// <summary>
        /// Returns null when the stream holds no CountryMetadata element.
        /// </summary>
        public static CountryMetadata FromStream(Stream stream)
        {
            XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true });
            if (!reader.ReadToFollowing("CountryMetadata"))
                return null;

            CountryMetadata metadata = new CountryMetadata
            {
                Name = reader.GetAttribute("Name"),
                IsoCode = reader.GetAttribute("IsoCode"),
                IcaoCode = reader.GetAttribute("IcaoCode"),
                WorthShowing = reader.GetAttribute("WorthShowing") != null && bool.Parse(reader.GetAttribute("WorthShowing")),
            };
            List<CountryAip> publications = new List<CountryAip>();
            if (!reader.IsEmptyElement)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "CountryMetadata")
                        break;
                    if (reader.NodeType != XmlNodeType.Element)
                        continue;

                    switch (reader.Name)
                    {
                        case "Flag":
                            metadata.FlagImage = Convert.FromBase64String(reader.ReadElementContentAsString());
                            break;
                        case "Publication":
                            publications.Add(new CountryAip(int.Parse(reader.GetAttribute("PublisherId"), CultureInfo.InvariantCulture)));
                            break;
                        case "OnlineResource":
                            metadata.onlineResources.Add(new CountryOnlineResource(reader.GetAttribute("Href"), reader.GetAttribute("Title"), reader.GetAttribute("Description")));
                            break;
                        case "InclusionGeometry":
                            List<EarthPosition> points = new List<EarthPosition>();
                            ReadChildren(reader, "InclusionGeometry", delegate { points.Add(ReadPosition(reader)); });
                            metadata.InclusionGeometry = new PolygonGeometry(points.ToArray());
                            break;
                        case "AirfieldPopularity":
                            string type = reader.GetAttribute("Type");
                            List<AirfieldLeagueTableEntry> entries = new List<AirfieldLeagueTableEntry>();
                            ReadChildren(reader, "AirfieldPopularity", delegate
                            {
                                string movement = reader.GetAttribute("Movement");
                                entries.Add(new AirfieldLeagueTableEntry(reader.GetAttribute("Name"), ReadPosition(reader), movement != null ? int.Parse(movement, CultureInfo.InvariantCulture) : 0));
                            });
                            CountryAirfieldLeagueTable table = new CountryAirfieldLeagueTable(entries.ToArray());
                            if (type == "General")
                                metadata.GeneralAirfieldPopularity = table;
                            else if (type == "InternationalArrival")
                                metadata.InternationalArrivalAirfieldPopularity = table;
                            else if (type == "InternationalDeparture")
                                metadata.InternationalDepartureAirfieldPopularity = table;
                            break;
                    }
                }
            }
            metadata.Publications = publications.ToArray();
            return metadata;
        }

        /// <summary>
        /// Calls read for each child element of the current element, up to its end tag.
        /// </summary>
        private static void ReadChildren(XmlReader reader, string elementName, Action read)
        {
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == elementName)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                    read();
            }
        }

        private static EarthPosition ReadPosition(XmlReader reader)
        {
            return new EarthPosition(double.Parse(reader.GetAttribute("Longitude"), CultureInfo.InvariantCulture), double.Parse(reader.GetAttribute("Latitude"), CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// An aeronautical information publication of a country, by the publisher of its plates.
    /// </summary>
    public class CountryAip
    {
        public CountryAip(int publisherId)
        {
            PublisherId = publisherId;
        }

        /// <summary>
        /// The AirfieldPlatePublisher ID of the plates of the publication.
        /// </summary>
        public int PublisherId { get; private set; }
    }

    /// <summary>
    /// A link to an official web page about a country.
    /// </summary>
    public class CountryOnlineResource
    {
        public CountryOnlineResource(string linkHref, string linkTitle, string description)
        {
            LinkHref = linkHref;
            LinkTitle = linkTitle;
            Description = description;
        }

        public string LinkHref { get; private set; }
        public string LinkTitle { get; private set; }

        /// <summary>
        /// Null when the link has no description.
        /// </summary>
        public string Description { get; private set; }
    }

    /// <summary>
    /// A country's airfields ranked by popularity, most popular first.
    /// </summary>
    public class CountryAirfieldLeagueTable
    {
        public CountryAirfieldLeagueTable(AirfieldLeagueTableEntry[] entries)
        {
            Entries = entries;
        }

        public AirfieldLeagueTableEntry[] Entries { get; private set; }
    }

    /// <summary>
    /// An airfield of a league table, with the places it rose (positive) or fell (negative) since
    /// twelve months before.
    /// </summary>
    public class AirfieldLeagueTableEntry
    {
        public AirfieldLeagueTableEntry(string name, EarthPosition position, int movement)
        {
            Name = name;
            Position = position;
            Movement = movement;
        }

        public string Name { get; private set; }
        public EarthPosition Position { get; private set; }
        public int Movement { get; private set; }
    }
}
