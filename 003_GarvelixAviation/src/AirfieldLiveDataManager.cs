using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Garvelix.Aviation
{
	/// <summary>Maintains aerodrome live data.</summary>
	public class AirfieldLiveDataManager
	{
		/// <summary>Indicates the date and time of when this data was last updated.</summary>
		private DateTime lastUpdated;

		/// <summary>Collection of all data entries that are in the manager.</summary>
		private List<AirfieldLiveData> entries;

		/// <summary>Raised when the data content of the manager changes.</summary>
		public event EventHandler DataChanged;

		/// <summary>Raise the DataChanged event.</summary>
		protected virtual void OnDataChanged(EventArgs e)
		{
			if(DataChanged != null) DataChanged(this, e);
		}

		/// <summary>Synchronisation object.</summary>
		private object sync = new object();

		/// <summary>Create an empty AirfieldLiveDataManager.</summary>
		public AirfieldLiveDataManager()
		{
			this.lastUpdated = DateTime.MinValue;
			this.entries = new List<AirfieldLiveData>();
		}

		/// <summary>The date and time of when this data was last refreshed in some manner.</summary>
		public DateTime LastUpdated
		{
			get{return lastUpdated;}
		}

		/// <summary>Remove references to cached airfield link lookups.</summary>
		public void ClearAerodromeCaches()
		{
			lock(sync)
			{
				foreach(var entry in entries)
					entry.ClearAerodromeCache();
			}
		}

		/// <summary>Completely replace all data in this manager.</summary>
		public void ReplaceAllData(AirfieldLiveDataManager manager)
		{
			lock(sync)
			{
				// The entries are copied, not shared, so later changes to the source manager do
				// not show up here.
				this.lastUpdated = manager.lastUpdated;
				this.entries.Clear();
				this.entries.AddRange(manager.Data);
			}

			// The event is raised outside the lock, so handlers can call back into the manager
			// without deadlocking.
			OnDataChanged(EventArgs.Empty);
		}

		/// <summary>Add a single piece of replacement data, replacing any existing airport entries at the same location.</summary>
		public void AddReplacementEntry(AirfieldLiveData liveData)
		{
			lock(sync)
			{
				var existing = FindLiveDataCore(liveData.AirfieldPosition);
				if(existing != null) entries.Remove(existing);
				entries.Add(liveData);
			}

			OnDataChanged(EventArgs.Empty);
		}

		/// <summary>Add a new raw entry during construction of this manager.</summary>
		public void AddRawEntry(AirfieldLiveData liveData)
		{
			// This takes no lock and raises no event, so it is only for filling a manager that no
			// other thread can see yet.
			entries.Add(liveData);
		}

		/// <summary>Refresh the <see cref="LastUpdated"/> property.</summary>
		public void RefreshLastUpdated()
		{
			// This takes no lock and raises no event.
			lastUpdated = DateTime.UtcNow;
		}

		/// <summary>Find the live data structure corresponding to an airport at the given position.</summary>
		public AirfieldLiveData FindLiveData(Mapping.EarthPosition position)
		{
			lock(sync)
			{
				return FindLiveDataCore(position);
			}
		}

		/// <summary>Find the live data structure corresponding to an airport at the given position.</summary>
		private AirfieldLiveData FindLiveDataCore(Mapping.EarthPosition position)
		{
			foreach(var e in entries)
			{
				if(Math.Abs(e.AirfieldPosition.LatitudeInDegrees - position.LatitudeInDegrees) < 0.1 &&
					Math.Abs(e.AirfieldPosition.LongitudeInDegrees - position.LongitudeInDegrees) < 0.1 &&
					Mapping.GreatCircle.CalculateDistance(e.AirfieldPosition, position) <= 0.5)
				{
					return e;
				}
			}

			return null;
		}

		/// <summary>
		/// The currency the live data of the airfield at the given position is given in, as the
		/// data holds it; CurrencyType.None when there is no live data there.
		/// </summary>
		public CurrencyType FindProbableCurrency(Mapping.EarthPosition position)
		{
			AirfieldLiveData liveData = FindLiveData(position);
			return liveData != null ? liveData.Currency : CurrencyType.None;
		}

		/// <summary>All data contained in the manager.</summary>
		public IEnumerable<AirfieldLiveData> Data
		{
			// This returns the live list without locking, so enumerating it while another thread
			// replaces entries can throw.
			get{return entries;}
		}

		/// <summary>Returns true if the data manager has data within it.</summary>
		public bool HasData
		{
			get
			{
				lock(sync)
				{
					return entries.Count != 0;
				}
			}
		}

		/// <summary>Deserialize an airfield live data manager from the given stream.</summary>
		public static AirfieldLiveDataManager Deserialize(Stream stream)
		{
			var result = new AirfieldLiveDataManager();

			// 21 bytes is the fixed header: 4 for the magic number, 1 for the version, 4 for the
			// length, 8 for the timestamp and 4 for the count.
			if(stream.Length < 21)
				throw new InvalidOperationException();

			var reader = new BinaryReader(stream, Encoding.UTF8);

			if(reader.ReadInt32() != 0x3621E6EE)
				throw new InvalidOperationException();

			// The version byte is read but not checked.
			var version = reader.ReadByte();

			var expectedLength = reader.ReadInt32();
			// The length stored in the header must match the whole stream exactly, so a truncated
			// or padded file is rejected.
			if(stream.Length != expectedLength)
				throw new InvalidOperationException();

			var lastUpdatedLong = reader.ReadInt64();
			result.lastUpdated = lastUpdatedLong == 0 ? DateTime.MinValue : DateTime.FromFileTimeUtc(lastUpdatedLong);
			var count = reader.ReadInt32();

			//each entry occupies at least 20 bytes (position, currency, rating, landing fees, flags, fuel price count, popularity)
			if(count < 0 || (long)count * 20 > stream.Length - stream.Position)
				throw new InvalidOperationException();

			//read latitude/longitude in batches
			var ll = new float[count*2];
			// Positions are stored as latitude, longitude pairs; for example 2 entries take 16
			// bytes.
			var data = reader.ReadBytes(ll.Length * 4);
			Buffer.BlockCopy(data, 0, ll, 0, data.Length);

			//read currencies
			var currencies = reader.ReadBytes(count);

			//read ratings
			var ratings = reader.ReadBytes(count);

			//read landing fee ranges in batches
			var landingFeeRanges = new UInt16[count*2];
			data = reader.ReadBytes(landingFeeRanges.Length * 2);
			Buffer.BlockCopy(data, 0, landingFeeRanges, 0, data.Length);

			//read flags in batches
			var flags = new UInt32[count];
			data = reader.ReadBytes(flags.Length * 4);
			Buffer.BlockCopy(data, 0, flags, 0, data.Length);

			//create entries
			result.entries.Clear();
			result.entries.Capacity = count;

			// Popularity is passed as 0 here and filled in after the loop, because its bytes come
			// after all fuel-price records.
			for(var i=0; i<count; i++)
			{
				//deserialize this entry individually
				var entry = new AirfieldLiveData(new Mapping.EarthPosition(ll[i*2+1], ll[i*2+0]), (CurrencyType)currencies[i], ratings[i], 0, landingFeeRanges[i*2+0], landingFeeRanges[i*2+1], flags[i]);
				var fuelPriceCount = reader.ReadByte();
				for(var j=0; j<fuelPriceCount; j++)
				{
					var fuelType = (FuelType)reader.ReadByte();
					var fuelPrice = CurrencyInformation.DeserializeCurrencyValue(entry.Currency, reader.ReadUInt16());
					// Recorded dates are whole days after DateDatum; a value of 365 gives 1
					// January 2018.
					var recorded = AirfieldFuelPrice.DateDatum + TimeSpan.FromDays(reader.ReadUInt16());

					entry.FuelPrices.Add(new AirfieldFuelPrice(){FuelType=fuelType, Price=fuelPrice, Recorded=recorded});
				}

				result.entries.Add(entry);
			}

			//read popularity/reservation bytes in batches
			var arr = reader.ReadBytes(count);
			for(var i=0; i<result.entries.Count; i++)
				result.entries[i].PopularityAndReserved = arr[i];

			return result;
		}

		/// <summary>Serialize this data structure into an array of bytes.</summary>
		public byte[] Serialize()
		{
			lock(sync)
			using(var resultStream = new MemoryStream())
			using(var writer = new BinaryWriter(resultStream, Encoding.UTF8))
			{
				writer.Write(0x3621E6EE);
				writer.Write((byte)1);
				// This is a placeholder length, overwritten once the final size is known.
				writer.Write((int)0);
				writer.Write(lastUpdated == DateTime.MinValue ? 0L : lastUpdated.ToFileTimeUtc());
				writer.Write(entries.Count);

				for(var i=0; i<entries.Count; i++)
				{
					// Converting to float loses precision, but it stays well inside the 0.5
					// distance used to match airfields.
					writer.Write((float)entries[i].AirfieldPosition.LatitudeInDegrees);
					writer.Write((float)entries[i].AirfieldPosition.LongitudeInDegrees);
				}

				for(var i=0; i<entries.Count; i++)
					writer.Write((byte)entries[i].Currency);

				for(var i=0; i<entries.Count; i++)
					writer.Write(entries[i].Rating);

				for(var i=0; i<entries.Count; i++)
				{
					writer.Write(entries[i].LandingFeeLower);
					writer.Write(entries[i].LandingFeeUpper);
				}

				for(var i=0; i<entries.Count; i++)
					writer.Write((UInt32)entries[i].Flags);

				//fuel prices are the only variable-size record it contains, so we write these just serially.
				for(var i=0; i<entries.Count; i++)
				{
					// The count is written as a byte, so more than 255 fuel prices per entry would
					// be cut off.
					writer.Write((byte)(entries[i].HasFuelPrices ? entries[i].FuelPrices.Count : 0));
				
					if(entries[i].HasFuelPrices)
					{
						for(var j=0; j<entries[i].FuelPrices.Count; j++)
						{
							var fuelPrice = entries[i].FuelPrices[j];

							writer.Write((byte)fuelPrice.FuelType);

							var rawPrice = CurrencyInformation.SerializeCurrencyValue(entries[i].Currency, fuelPrice.Price);
							// Prices must fit in 16 bits after currency scaling; the cast silently
							// truncates larger values.
							writer.Write((UInt16)rawPrice);

							var recordedAge = fuelPrice.Recorded - AirfieldFuelPrice.DateDatum;
							// Only dates from DateDatum up to about 179 years later fit into 16
							// bits; an earlier date wraps around.
							writer.Write((UInt16)(int)recordedAge.TotalDays);
						}
					}
				}

				for(var i=0; i<entries.Count; i++)
					writer.Write(entries[i].PopularityAndReserved);

				writer.Flush();

				//set real data size from start
				resultStream.Seek(5, SeekOrigin.Begin);
				writer.Write((int)resultStream.Length);

				writer.Flush();
				return resultStream.ToArray();
			}
		}
	}
}
