using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents an arbitrary set of positions in graphical form.
	/// </summary>
	public class NotamPositionsRepresentation : NotamGraphicalRepresentation
	{
		EarthPosition[] positions;
		UInt32 data;

		/// <summary>
		/// Creates a new instance of the NOTAM position representation, showing the selected positions in
		/// their original order.
		/// This constructor gives one a direct access to encoding all the data relevant for visualization
		/// in one UInt32 value.
		/// </summary>
		/// <param name="notam"></param>
		/// <param name="positions"></param>
		/// <param name="data"></param>
		public NotamPositionsRepresentation( Notam notam, EarthPosition[] positions, UInt32 data )
			: base( notam, GraphicalNotamOriginalAction.HideOriginal )
		{
			this.positions = positions;
			this.data = data;
		}

		/// <summary>
		/// Creates a new instance of the NOTAM position representation, representing the
		/// given position array in its original order.
		/// This constructor is intended for client-side applications wanting to display their own
		/// visualization.
		/// </summary>
		/// <param name="notam"></param>
		/// <param name="positions"></param>
		/// <param name="showRadius"></param>
		public NotamPositionsRepresentation( Notam notam, EarthPosition[] positions, bool showRadius )
			: base( notam, GraphicalNotamOriginalAction.HideOriginal )
		{
			this.positions = positions;
			// The data field starts at zero here, so the radius bit is the only option set.
			ShowRadius = showRadius;
		}

		/// <summary>
		/// Positions that in this representation
		/// </summary>
		public EarthPosition[] Positions { get { return positions; } }
		public override string Description
		{
			get
			{
				// Throws if positions is null, since Length is read without a check.
				return "Positions (" + positions.Length.ToString() + ")";
			}
		}

		/// <summary>
		/// Switches showing the radius on and off.
		/// Stored in the highest bit of the data value.
		/// </summary>
		public bool ShowRadius
		{
			get { return ( data & ( 1u << 31 ) ) == ( 1u << 31 ); }
			// Only bit 31 is cleared and set; the other 31 bits of data keep their values.
			set { data = ( data & ( ~( 1u << 31 ) ) ) | ( UInt32 )( ( value ? 1 : 0 ) << 31 ); }
		}

		/// <summary>
		/// Exposes the packed value so it can be passed back into the UInt32 constructor.
		/// </summary>
		internal UInt32 Data { get { return data; } }
	}
}
