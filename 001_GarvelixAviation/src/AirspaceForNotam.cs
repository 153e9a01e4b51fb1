/*
 * Extends the airspace entity with a linked NOTAM: the constructor passes every airspace argument
 * unchanged to the base constructor and keeps the Notam object, which callers read back through a
 * get-only property.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class AirspaceForNotam : AirspaceEntity
	{
		public AirspaceForNotam(AirspaceType type,
		                        AirspaceClassification classification,
		                        AirspaceActive active,
		                        AirspaceApplicability applicability,
		                        string name,
		                        string identifier,
		                        string subtype,
		                        string radioContact,
		                        string phoneContact,
		                        string notes,
		                        AreaGeometry geometry,
		                        VerticalGeometry verticalGeometry,
		                        Notam notam)
			: base(type,
			       classification,
			       active,
			       applicability,
			       name,
			       identifier,
			       subtype,
			       radioContact,
			       phoneContact,
			       notes,
			       geometry,
			       verticalGeometry)
		{
			// Stored as given with no null check, so Notam returns null if null was passed in.
			this.notam = notam;
		}

		private Notam notam;
		/// <summary>
		/// There is no setter, so the linked notice is fixed once the object is constructed.
		/// </summary>
		public Notam Notam
		{
			get
			{
				return notam;
			}
		}
	}
}
