using System;
using System.Collections.Generic;

using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>Represents live data on an airfield</summary>
	public class AirfieldLiveData
	{
		/// <summary>Position of the airfield that owns this data.</summary>
		private EarthPosition airfieldPosition;

		/// <summary>Currency in which the following values should be interpreted.</summary>
		private CurrencyType currency;

		/// <summary>Rating of the airfield between 0 and 100.</summary>
		private byte rating;

		/// <summary>Popularity of the airfield between 0 and 127 (encoding logarithmic usage numbers with max of 255, high bit is a reservation bit for a later data format).</summary>
		private byte popularityAndReserved;

		/// <summary>Lower bound of landing fees in currency units using localised decimal information (if present).</summary>
		private ushort landingFeeLower;

		/// <summary>Upper bound of landing fees in currency units using localised decimal information (if present).</summary>
		private ushort landingFeeUpper;

		/// <summary>Flags for whether this airfield is ever open and other ratings.</summary>
		private AirfieldLiveDataFlags flags;

		/// <summary>Fuel prices at this airfield, if any.</summary>
		private List<AirfieldFuelPrice> fuelPrices;

		/// <summary>Cached aerodrome link for AirfieldPosition.</summary>
		private Aerodrome aerodrome;

		/// <summary>True if the aerodrome has been cached.</summary>
		private bool cachedAerodrome = false;

		public AirfieldLiveData(EarthPosition airfieldPosition, CurrencyType currency, byte rating, byte popularityAndReserved, ushort landingFeeLower, ushort landingFeeUpper, UInt32 flags)
		{
			// 100 is the highest rating allowed, apart from a serialized 255 meaning "no ratings".
			if(rating > 100 && rating != 255)
				throw new ArgumentException();

			this.airfieldPosition = airfieldPosition;
			this.currency = currency;
			this.rating = rating;
			this.popularityAndReserved = popularityAndReserved;
			this.landingFeeLower = landingFeeLower;
			this.landingFeeUpper = landingFeeUpper;
			this.flags = (AirfieldLiveDataFlags)flags;
		}

		/// <summary>Position of the airfield that this data is for.</summary>
		public EarthPosition AirfieldPosition
		{
			get{return airfieldPosition;}
		}

		/// <summary>Currency type.</summary>
		public CurrencyType Currency
		{
			get{return currency;}
		}

		//
		// VALUE RATINGS
		//

		/// <summary>Rating between 0 and 100 of the value of fuel at this airfield. 255 is returned if no ratings exist.</summary>
		public byte Rating
		{
			get{return rating;}
		}

		/// <summary>Number of ratings included in <see cref="Rating"/>.</summary>
		public UInt32 RatingCount
		{
			// The top 6 bits of the flags hold the rating count, from 0 to 63.
			get{return (((UInt32)Flags >> 26) & 0x3F);}
		}
		 
		/// <summary>Airfield popularity value, including reserved bit, between 0 and 127 (i.e., log maximum is 255 uses).</summary>
		public byte PopularityAndReserved
		{
			get{return popularityAndReserved;}
			set{popularityAndReserved = value;}
		}

		/// <summary>Airfield popularity, between 0 and 127 (i.e., log maximum is 255 uses).</summary>
		public byte Popularity
		{
			// Bit 7 is masked off because it is reserved.
			get{return (byte)(popularityAndReserved & 0x7F);}
		}

		//
		// LANDING FEES
		//

		/// <summary>Lower value of landing fees at this airfield, 0xFFFF is returned if no landing fees are available.</summary>
		public UInt16 LandingFeeLower
		{
			get{return landingFeeLower;}
		}

		/// <summary>Return true if landing fees are available.</summary>
		public bool HasLandingFees
		{
			get
			{
				// 0xFFFF in either bound marks fees as unavailable.
				if(LandingFeeLower == 0xFFFF || LandingFeeUpper == 0xFFFF)
					return false;
				else
					return true;
			}
		}

		/// <summary>Lower value of landing fees, expressed in a pseudo-real way that can be converted to UI strings with appropriate separation of currency and decimal separation styles. This property will contain undefined values if <see cref="HasLandingFees"/> returns false.</summary>
		public decimal LandingFeeLowerValue
		{
			get{return CurrencyInformation.DeserializeCurrencyValue(Currency, LandingFeeLower);}
		}

		/// <summary>Upper value of landing fees at this airfield, 0xFFFF is returned if no landing fees are available.</summary>
		public UInt16 LandingFeeUpper
		{
			get{return landingFeeUpper;}
		}

		/// <summary>Upper value of landing fees, expressed in a pseudo-real way that can be converted to UI strings with appropriate separation of currency and decimal separation styles. This property will contain undefined values if <see cref="HasLandingFees"/> returns false.</summary>
		public decimal LandingFeeUpperValue
		{
			get{return CurrencyInformation.DeserializeCurrencyValue(Currency, LandingFeeUpper);}
		}

		/// <summary>Flags for whether this airfield is ever open and other ratings.</summary>
		public AirfieldLiveDataFlags Flags
		{
			get{return flags;}
		}

		/// <summary>Retrieve fuel price information for a certain type of fuel, or null if not available.</summary>
		public AirfieldFuelPrice GetFuelPrice(FuelType fuelType)
		{
			if(!HasFuelPrices) return null;

			foreach(var p in FuelPrices) 
				if(p.FuelType == fuelType) return p;

			return null;
		}

		/// <summary>Fuel prices at this airfield, or null if not available.</summary>
		public bool HasFuelPrices
		{
			// An empty list counts as having no prices, and the serializer then writes a zero
			// count.
			get{return fuelPrices != null && fuelPrices.Count != 0;}
		}

		/// <summary>Fuel prices at this airfield, or null if not available.</summary>
		public List<AirfieldFuelPrice> FuelPrices
		{
			get
			{
				if(fuelPrices == null)
					fuelPrices = new List<AirfieldFuelPrice>();

				return fuelPrices;
			}
		}

		//
		// CACHED PROPERTIES
		//

		/// <summary>Remove references to the cached airfield lookup.</summary>
		internal void ClearAerodromeCache()
		{
			aerodrome = null;
			cachedAerodrome = false;
		}

		/// <summary>Retrieve the cached aerodrome link for <see cref="AirfieldPosition"/>.</summary>
		public Aerodrome GetAerodrome(AerodromeManager aerodromeManager)
		{
			if(!cachedAerodrome)
			{
				aerodrome = aerodromeManager.FindNearest(airfieldPosition, 1.0);
				cachedAerodrome = true;
			}

			return aerodrome;
		}
	}
}
