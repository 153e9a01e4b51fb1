/*
 * Wraps a NOTAM with an explicit list of airspace entities, using the HideOriginal action. Its
 * description reports how many entities the list holds.
 */
using System.Collections.Generic;

namespace Garvelix.Aviation.Managers
{
	public class NotamAirspaceRepresentation : NotamGraphicalRepresentation
	{
		public override string Description
		{
			get { return "Explicit Airspace (" + airspace.Count.ToString() + ")"; }
		}

		public NotamAirspaceRepresentation(Notam notam, List<AirspaceEntity> airspace)
			: base(notam, GraphicalNotamOriginalAction.HideOriginal)
		{
			this.airspace = airspace;
		}

		public List<AirspaceEntity> Airspace
		{
			get { return airspace; }
		}

		private List<AirspaceEntity> airspace;
	}
}
