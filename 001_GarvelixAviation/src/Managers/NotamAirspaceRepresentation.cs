using System.Collections.Generic;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a NOTAM by containing airspace entities which are called into life as a direct result of the NOTAM.
	/// </summary>
	public class NotamAirspaceRepresentation : NotamGraphicalRepresentation
	{
		/// <summary>
		/// The list is held by reference. Description reads its current Count, so it must not be
		/// null.
		/// </summary>
		private List<AirspaceEntity> airspace;

		public NotamAirspaceRepresentation(Notam notam, List<AirspaceEntity> airspace)
			: base(notam, GraphicalNotamOriginalAction.HideOriginal)
		{
			this.airspace = airspace;
		}

		public override string Description
		{
			get { return "Explicit Airspace (" + airspace.Count + ")"; }
		}

		public List<AirspaceEntity> Airspace
		{
			get { return airspace; }
		}
	}
}
