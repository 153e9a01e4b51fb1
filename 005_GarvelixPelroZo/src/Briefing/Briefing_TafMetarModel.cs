/*
 * Event argument types for weather-report updates. One carries a set of METAR changes, each
 * pairing an ICAO entity with its previous and new METAR. The other carries a set of newly added
 * TAFs. Each keeps the sequence it is given and returns it unchanged through a read-only property.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.IO.Compression;
using Garvelix.Aviation.Weather;
using Garvelix.Aviation;
using System.Xml.Serialization;

namespace Garvelix.PelroZo.Briefing
{
    class MetarChangesEventArgs : EventArgs
    {
        IEnumerable<MetarChange> metar;

        public MetarChangesEventArgs(IEnumerable<MetarChange> metar)
        {
            this.metar = metar;
        }

        public IEnumerable<MetarChange> MetarChanges { get { return this.metar; } }
    }

    class MetarChange
    {
        public MetarChange(IcaoEntity entity, Metar oldMetar, Metar newMetar)
        {
            this.Entity = entity;
            this.OldMetar = oldMetar;
            this.NewMetar = newMetar;
        }

        public IcaoEntity Entity { get; private set; }
        public Metar OldMetar { get; private set; }
        public Metar NewMetar { get; private set; }
    }

    class TafAddedEventArgs : EventArgs
    {
        IEnumerable<Taf> taf;

        public TafAddedEventArgs(IEnumerable<Taf> taf)
        {
            this.taf = taf;
        }

        public IEnumerable<Taf> Taf { get { return this.taf; } }
    }
}
