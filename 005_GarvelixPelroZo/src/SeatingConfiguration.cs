/*
 * Cabin seating layouts, each with a display label held in its Description attribute.
 */
using System.ComponentModel;

namespace Garvelix.PelroZo;

internal enum SeatingConfiguration
	{
		[Description("One Seat")]
		OneSeat,
		[Description("Two Seats (Tandem)")]
		TwoSeatsTandem,
		[Description("Two Seats (Side by Side)")]
		TwoSeatsSideBySide,
		[Description("Four Seats")]
		FourSeats
	}
