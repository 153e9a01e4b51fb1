using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a route connecting a series of given positions, in order of insert.
	/// </summary>
	public class NotamRouteRepresentation : NotamGraphicalRepresentation
	{
		PolylineGeometry geometry;
		UInt32 data;

		/// <summary>
		/// Constructor encoding all the rendering data in one UInt32 variable.
		/// </summary>
		/// <param name="notam"></param>
		/// <param name="geometry"></param>
		/// <param name="data"></param>
		public NotamRouteRepresentation( Notam notam, PolylineGeometry geometry, UInt32 data )
			: base( notam, GraphicalNotamOriginalAction.HideOriginal )
		{
			this.geometry = geometry;
			this.data = data;
		}

		/// <summary>
		/// Constructor creating a route with the selected options.
		/// </summary>
		/// <param name="notam"></param>
		/// <param name="geometry"></param>
		/// <param name="directionArrows"></param>
		public NotamRouteRepresentation( Notam notam, PolylineGeometry geometry, bool directionArrows )
			: base( notam, GraphicalNotamOriginalAction.HideOriginal )
		{
			this.geometry = geometry;
			// The data field starts at zero here, so width is 0 and no width appears in the
			// description.
			DirectionArrows = directionArrows;
		}
		public PolylineGeometry Geometry { get { return geometry; } }
		public override string Description
		{
			get
			{
				string s = "Route (" + Geometry.Points.Length.ToString() + " positions";
				if( DirectionArrows ) s += ", arrows";
				// A zero raw width counts as unset and is left out of the text.
				if( WidthRaw != 0 ) s += ", width " + WidthNm.ToString( "f1" ) + "nm";
				s += ")";
				return s;
			}
		}

		/// <summary>
		/// Width of the route in Nautical miles.
		/// </summary>
		public float WidthNm
		{
			get { return WidthRaw / 1000f; }
			set
			{
				// Only the upper bound is checked; 25 nm gives a raw value of 25000, which fits in
				// the 16-bit width field.
				if( value > 25 ) throw new ArgumentOutOfRangeException();
				// Rounds to thousandths of a nautical mile, so 1.2345 nm becomes 1235 and reads
				// back as 1.235.
				WidthRaw = ( UInt16 )Math.Round( value * 1000 );
			}
		}

		/// <summary>
		/// Returns the width parameter back in form of an integer.
		/// Simple upcast to WidthNm * 1000
		/// </summary>
		public UInt16 WidthRaw
		{
			// The width occupies the upper 16 bits of data; the lower half holds the flags,
			// including the arrow bit.
			get { return ( UInt16 )( ( data & 0xffff0000 ) >> 16 ); }
			// Clears the upper 16 bits before OR-ing the new width so the lower flag bits are
			// kept.
			private set { data = ( data & ( ~0xffff0000u ) ) | ( ( UInt32 )value << 16 ); }
		}
		/// <summary>
		/// Switches direction arrows on and off.
		/// </summary>
		public bool DirectionArrows
		{
			get { return ( data & ( 1u << 15 ) ) == ( 1u << 15 ); }
			// Only bit 15 is rewritten; the width in the upper half is left as it was.
			set { data = ( data & ( ~( 1u << 15 ) ) ) | ( UInt32 )( ( value ? 1 : 0 ) << 15 ); }
		}
		
		internal UInt32 Data { get { return data; } }
	}
}
