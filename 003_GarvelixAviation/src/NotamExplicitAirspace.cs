using System;

using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// NOTAMs that contain an explicit JOINED GEO AREA item E will have an NotamExplicitAirspace,
    /// which is very like an AirspaceEntity.
    /// </summary>
    public class NotamExplicitAirspace : AirspaceEntity
    {
        Notam notam;

        public NotamExplicitAirspace(Notam notam, AirspaceType type, AirspaceClassification classification, AirspaceActive active,
            AirspaceApplicability applicability, string name, string identifier, string subtype,
            string radioContact, string phoneContact, string notes, AreaGeometry geometry, VerticalGeometry verticalGeometry)
            : base(type, classification, active, applicability, name, identifier, subtype,
            radioContact, phoneContact, notes, geometry, verticalGeometry)
        {
            this.notam = notam;
            // Only NotamDefaultAirspace and HitTestNotam use AirspaceType.Notam, so explicit
            // airspace must carry its real type. This check runs after the base constructor.
            if (type == AirspaceType.Notam) throw new InvalidOperationException();
        }

        public Notam Notam { get { return notam; } }
    }
}
