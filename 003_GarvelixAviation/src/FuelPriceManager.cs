using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Manages fuel prices around the globe.
	/// </summary>
	public class FuelPriceManager
	{
		/// <summary>
		/// The collection of price entries.
		/// </summary>
		private List<FuelPriceEntry> prices;

		/// <summary>
		/// Raised when the prices are changed.
		/// </summary>
		public event EventHandler PricesChanged;

		/// <summary>
		/// Initializes the fuel price manager.
		/// </summary>
		public FuelPriceManager()
		{
			prices = new List<FuelPriceEntry>();
		}

		/// <summary>
		/// Raises the PricesChanged event.
		/// </summary>
		/// <param name="e">Provides argument for the event.</param>
		protected virtual void OnPricesChanged(EventArgs e)
		{
			if (this.PricesChanged != null)
				this.PricesChanged(this, e);
		}

		/// <summary>
		/// Clears any local caches held relative to the aerodromes registered in the price manager.
		/// </summary>
		public void ClearAerodromeCaches()
		{
			foreach (FuelPriceEntry fp in prices)
				fp.ClearAerodromeCache();
		}

		/// <summary>
		/// Merges a set of new fuel prices into this data.
		/// </summary>
		/// <param name="manager">The new prices to merge.</param>
		public void MergeNewFuelPrices(FuelPriceManager manager)
		{
			foreach (FuelPriceEntry fp in manager.Prices)
			{
				List<FuelPriceEntry> delete = new List<FuelPriceEntry>();
				// FindPrices yields lazily from prices, so the matches are collected first and
				// removed afterwards to avoid changing the list during enumeration.
				foreach (FuelPriceEntry existing in FindPrices(fp.Position))
				{
					// Only an entry with the same fuel and currency near the same place is
					// replaced; other fuels or currencies there are kept.
					if (existing.FuelType == fp.FuelType && existing.Currency == fp.Currency)
						delete.Add(existing);
				}
				foreach (FuelPriceEntry del in delete)
					prices.Remove(del);

				// The incoming entry object is added itself, so both managers then hold the same
				// instance.
				prices.Add(fp);
			}

			OnPricesChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Adds a raw fuel price entry.
		/// </summary>
		public void AddRawFuelPrice(FuelPriceEntry fuelPrice)
		{
			// No duplicate check and no PricesChanged event here.
			prices.Add(fuelPrice);
		}

		/// <summary>
		/// Registers a fuel price that has been reported locally.
		/// </summary>
		/// <param name="position">The position at which the fuel price was reported.</param>
		/// <param name="fuelType">The fuel type in question.</param>
		/// <param name="currency">The currency with which the price was reported.</param>
		/// <param name="price">The reported price (per volume).</param>
		public void FuelPriceReported(EarthPosition position, FuelType fuelType, CurrencyType currency, decimal price)
		{
			// Remove any local duplicates.
			for (int i = prices.Count - 1; i >= 0; i--)
			{
				FuelPriceEntry fpe = prices[i];
				if (fpe.FuelType != fuelType)
					continue;
				if (fpe.Currency != currency)
					continue;
				// The cheap latitude and longitude window of 0.1 degrees rules out most entries
				// before the great-circle distance is worked out.
				if (Math.Abs(fpe.Position.LatitudeInDegrees - position.LatitudeInDegrees) >= 0.1)
					continue;
				if (Math.Abs(fpe.Position.LongitudeInDegrees - position.LongitudeInDegrees) >= 0.1)
					continue;
				// Entries within 0.5 of the position count as the same place, in whatever unit
				// GreatCircle.CalculateDistance returns.
				if (GreatCircle.CalculateDistance(fpe.Position, position) > 0.5)
					continue;

				prices.RemoveAt(i);
			}

			prices.Add(new FuelPriceEntry { Position = position, FuelType = fuelType, Currency = currency, Price = price, Recorded = DateTime.UtcNow });

			OnPricesChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Finds all price entries at a given location.
		/// </summary>
		/// <param name="position">The location to search.</param>
		/// <returns>All price entries found for the location.</returns>
		public IEnumerable<FuelPriceEntry> FindPrices(EarthPosition position)
		{
			foreach (FuelPriceEntry fp in prices)
			{
				if (Math.Abs(fp.Position.LatitudeInDegrees - position.LatitudeInDegrees) >= 0.1)
					continue;
				if (Math.Abs(fp.Position.LongitudeInDegrees - position.LongitudeInDegrees) >= 0.1)
					continue;
				if (GreatCircle.CalculateDistance(fp.Position, position) > 0.5)
					continue;
				yield return fp;
			}
		}

		/// <summary>
		/// Finds the probable currency based on a set of already available pricing information.
		/// </summary>
		/// <param name="position">The position under consideration.</param>
		/// <returns>The most likely currency to be used.</returns>
		public CurrencyType FindProbableCurrency(EarthPosition position)
		{
			// The first nearby entry wins, whatever its age or fuel type.
			foreach (FuelPriceEntry fp in prices)
			{
				if (Math.Abs(fp.Position.LatitudeInDegrees - position.LatitudeInDegrees) >= 0.1)
					continue;
				if (Math.Abs(fp.Position.LongitudeInDegrees - position.LongitudeInDegrees) >= 0.1)
					continue;
				if (GreatCircle.CalculateDistance(fp.Position, position) > 0.5)
					continue;
				return fp.Currency;
			}
			return CurrencyType.None;
		}

		/// <summary>
		/// Finds a price at a given position.
		/// </summary>
		/// <param name="position">The position to find a price for.</param>
		/// <param name="fuelType">The type of fuel.</param>
		/// <param name="currency">The currency in question.</param>
		/// <returns>The first matching entry for the location; or Zero if not found.</returns>
		public decimal FindPrice(EarthPosition position, FuelType fuelType, CurrencyType currency)
		{
			foreach (FuelPriceEntry entry in FindPrices(position))
			{
				if (entry.FuelType == fuelType && entry.Currency == currency)
					return entry.Price;
			}
			// Zero also stands for "not found", so a price recorded as zero cannot be told apart
			// from a missing one.
			return decimal.Zero;
		}

		/// <summary>
		/// Gets the complete list of price entries.
		/// </summary>
		public IEnumerable<FuelPriceEntry> Prices
		{
			get
			{
				// The live list is returned, so enumerating it while a price is added or merged
				// throws.
				return prices;
			}
		}

		/// <summary>
		/// Deserializes the fuel price manager data from a stream.
		/// </summary>
		/// <param name="stream">The input stream.</param>
		public void Deserialize(Stream stream)
		{
			// 16 bytes is the header: a 4-byte magic number, an 8-byte timestamp and a 4-byte
			// count.
			if (stream.Length < 16)
				throw new InvalidOperationException();

			BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);

			if (reader.ReadInt32() != 0x3621E6ED)
				throw new InvalidOperationException();

			DateTime timestamp = DateTime.FromFileTimeUtc(reader.ReadInt64());
			int itemCount = reader.ReadInt32();

			// Each entry takes 14 bytes: 8 for two floats, 1 fuel type, 2 price, 1 currency, 2
			// days; for example 10 entries need at least 156 bytes.
			if (itemCount < 0 || stream.Length < 16L + (long)itemCount * 14L)
				throw new InvalidOperationException();

			// Data is stored column by column, in the same order as Serialize writes it, so both
			// methods must change together.
			float[] positions = new float[itemCount * 2];
			byte[] p = reader.ReadBytes(positions.Length * 4);
			// BlockCopy uses the machine's byte order, while BinaryWriter writes little-endian, so
			// the two match only on little-endian hardware.
			Buffer.BlockCopy(p, 0, positions, 0, p.Length);
			byte[] fuelTypes = reader.ReadBytes(itemCount);
			ushort[] prices1 = new ushort[itemCount];
			p = reader.ReadBytes(itemCount * 2);
			Buffer.BlockCopy(p, 0, prices1, 0, p.Length);
			byte[] currency = reader.ReadBytes(itemCount);
			ushort[] dates = new ushort[itemCount];
			p = reader.ReadBytes(itemCount * 2);
			Buffer.BlockCopy(p, 0, dates, 0, p.Length);

			// The list is cleared only after every read has succeeded, so a truncated stream
			// leaves the old prices in place.
			prices.Clear();
			prices.Capacity = itemCount;
			for (int i = 0; i < itemCount; i++)
			{
				CurrencyInformation ci = CurrencyInformation.GetCurrency((CurrencyType)currency[i]);
				int multiplier = ci != null ? ci.SerializationMultiplier : (int)100;

				FuelPriceEntry fpe = new FuelPriceEntry {
					Position = new EarthPosition(positions[i * 2 + 1], positions[i * 2]),
					FuelType = (FuelType)fuelTypes[i],
					Price = (decimal)prices1[i] / (decimal)multiplier,
					Currency = (CurrencyType)currency[i], 
					Recorded = FuelPriceEntry.DateDatum + TimeSpan.FromDays(dates[i])
				};
				prices.Add(fpe);
			}
			OnPricesChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Serializes the fuel price manager data into the given stream.
		/// </summary>
		/// <param name="stream">the output stream.</param>
		public void Serialize(Stream stream)
		{
			// Disposing the writer also closes the stream passed in.
			using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
			{
				writer.Write(0x3621E6ED); //magic number
				writer.Write(DateTime.UtcNow.ToFileTimeUtc());
				writer.Write(prices.Count);

				// Output positions.
				for (int i = 0; i < prices.Count; i++)
				{
					writer.Write((float)prices[i].Position.LatitudeInDegrees);
					writer.Write((float)prices[i].Position.LongitudeInDegrees);
				}

				// Output fuel types.
				for (int i = 0; i < prices.Count; i++)
				{
					writer.Write((byte)prices[i].FuelType);
				}

				// Output prices by fuel type.
				for (int i = 0; i < prices.Count; i++)
				{
					CurrencyInformation ci = CurrencyInformation.GetCurrency(prices[i].Currency);
					int multiplier = ci != null ? ci.SerializationMultiplier : (int)100;

					// The cast to ushort wraps without error, so a scaled price over 65535 is
					// stored wrongly; with a multiplier of 100 the most that fits is 655.35.
					ushort price = (ushort)(int)Math.Round(prices[i].Price * multiplier);
					writer.Write(price);
				}

				// Output currencies.
				for (int i = 0; i < prices.Count; i++)
				{
					writer.Write((byte)prices[i].Currency);
				}

				// Output recorded.
				for (int i = 0; i < prices.Count; i++)
				{
					TimeSpan span = prices[i].Recorded - FuelPriceEntry.DateDatum;
					// Days are truncated, so the time of day is lost and Recorded reads back as
					// midnight UTC; dates before DateDatum wrap.
					writer.Write((ushort)(int)span.TotalDays);
				}
			}
		}
	}
}
