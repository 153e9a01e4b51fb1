/*
 * Holds the user's favourite airfields in a WeakAirfieldCollection and relays that collection's
 * change event as AirfieldsChanged, with this object as sender. Saving writes one Airfield element
 * per entry, holding its position and, when known, its ICAO identifier. Loading clears the
 * collection and rebuilds it from those elements through AddAirfieldFromSerialization.
 */
using System;
using System.Xml;

using Garvelix.Mapping;
using Garvelix.Aviation;

namespace Garvelix.PelroZo
{
    public class FavouriteAirfieldOptions : CustomSerializedOptions
    {
        public event EventHandler AirfieldsChanged;

        public FavouriteAirfieldOptions()
        { 
            airfields = new WeakAirfieldCollection();
            // Subscribed once here. The collection is only assigned in this constructor, so the
            // relay stays attached for the life of this object.
            airfields.ResolvedAirfieldsChanged += OnResolvedAirfieldsChanged;;
        }

        private void OnResolvedAirfieldsChanged(object sender, EventArgs e)
        {
            if (this.AirfieldsChanged != null)
                this.AirfieldsChanged(this, e);
        }

        private WeakAirfieldCollection airfields;
        public WeakAirfieldCollection Airfields
        {
            get { return airfields; }
        }
 
        internal override void Serialize(ApplicationEnvironment environment, XmlTextWriter writer)
        {
            foreach (WeakAirfieldReference weakAirfield in airfields.AirfieldReferences)
            {
                writer.WriteStartElement("Airfield");
                // ICAO is written only for airfields that have one. Position is always written, so
                // an entry can be rebuilt without an identifier.
                if (weakAirfield.Icao != null)
                {
                    writer.WriteAttributeString("ICAO", weakAirfield.Icao.Identifier);
                }

                writer.WriteAttributeString("Position", weakAirfield.Position.ToPlainString());

                writer.WriteEndElement();
            }
        }

        internal override void Deserialize(ApplicationEnvironment environment, XmlNode node)
        {
            // Cleared first, so loading replaces the list rather than merging into it.
            airfields.Clear();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name == "Airfield")
                {
                    // Each Airfield element is expected to carry Position. ICAO is looked up only
                    // when that attribute is present, and is otherwise left null.
                    EarthPosition position = EarthPosition.Parse(child.Attributes["Position"].Value);
                    IcaoEntity icao = null;

                    if (child.Attributes["ICAO"] != null)
                    {
                        string icaoIdentifier = child.Attributes["ICAO"].Value;
                        icao = IcaoEntity.GetIcaoEntity(icaoIdentifier);
                    }

                    airfields.AddAirfieldFromSerialization(position, icao);
                }
            }
        }
    }
}
