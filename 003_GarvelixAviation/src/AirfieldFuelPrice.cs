/*
 * Holds one fuel price reading with its fuel kind and recording time.
 */
using System;

namespace Garvelix.Aviation
{
	public class AirfieldFuelPrice
	{
		/// <summary>
		/// Recorded is serialized as whole days since this UTC date.
		/// </summary>
		public static readonly DateTime DateDatum = new DateTime(2017, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public FuelType FuelType;
		public decimal Price;
		public DateTime Recorded;
	}
}
