using System;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Provides a single pricing entry.
	/// </summary>
	public class FuelPriceEntry
	{
		/// <summary>
		/// The position of the reported fuel price.
		/// </summary>
		public EarthPosition Position;
		/// <summary>
		/// The type of fuel being recorded.
		/// </summary>
		public FuelType FuelType;
		/// <summary>
		/// The price of the fuel per volume unit.
		/// </summary>
		public decimal Price;
		/// <summary>
		/// The type of currency used in reporting the price.
		/// </summary>
		public CurrencyType Currency;
		/// <summary>
		/// The date on which the price was officially recorded
		/// </summary>
		public DateTime Recorded;

		/// <summary>
		/// Cached aerodrome for speed of lookup.
		/// </summary>
		private Aerodrome aerodrome;
		/// <summary>
		/// Indicates whether we have yet cached the lookup of the aerodrome.
		/// </summary>
		private bool cachedAerodrome;

		/// <summary>
		/// The datum for the Recorded day serialization mode.
		/// </summary>
		public static readonly DateTime DateDatum = DateTime.SpecifyKind(new DateTime(2013, 8, 1), DateTimeKind.Utc);

		/// <summary>
		/// Clears any local cache held relative to the manager.
		/// </summary>
		internal void ClearAerodromeCache()
		{
			this.aerodrome = null;
			this.cachedAerodrome = false;
		}

		/// <summary>
		/// Gets the aerodrome closest to the location for the price.
		/// </summary>
		/// <remarks>
		/// The aerodrome is stored so don't come back and try to alter the aerodromeManager with the intent of getting a new aerodrome.  Sorry.
		/// </remarks>
		/// <param name="aerodromeManager">The aerodrome manager from which to query the aerodrome.</param>
		public Aerodrome GetAerodrome(AerodromeManager aerodromeManager)
		{
			// A flag is kept apart from the field because a null result is also a valid cached
			// answer.
			if (!cachedAerodrome)
			{
				// Whatever manager is passed first decides the result until ClearAerodromeCache is
				// called.
				this.aerodrome = aerodromeManager.FindNearest(this.Position, 1);
				cachedAerodrome = true;
			}
			return aerodrome;
		}
	}
}
