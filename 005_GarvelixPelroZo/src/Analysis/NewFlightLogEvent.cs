/*
 * Defines log events as a millisecond offset from the log start plus a type, with two subclasses
 * that carry either a text note or a fuel-tank reading as an extra binary payload.
 * FlightLogEvent.Deserialize rebuilds the matching subclass from a type and a payload. Each
 * subclass reads its payload back in the same field order that its SerializeExtraData writes it.
 */
namespace Garvelix.PelroZo.Analysis
{
	using System;
	using System.IO;
	using System.Text;

	internal class FlightLogTextEvent : FlightLogEvent
	{
		private string value;

		public FlightLogTextEvent(uint elapsedTime, string value)
			: base(elapsedTime, FlightLogEventType.Text)
		{
			this.value = value;
		}

		public string Value
		{
			get { return this.value; }
		}

		public override byte[] SerializeExtraData()
		{
			// The writer's using block closes the memory stream before ToArray runs; MemoryStream
			// still allows ToArray after closing, so the flushed bytes are returned.
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
				{
					// BinaryWriter writes the string as a length prefix followed by its UTF-8
					// bytes, which is the form ReadString in Deserialize expects.
					writer.Write(this.Value);
					writer.Flush();
				}

				return stream.ToArray();
			}
		}

		public static FlightLogTextEvent Deserialize(uint elapsedTime, byte[] data)
		{
			using (MemoryStream stream = new MemoryStream(data))
			{
				BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
				string value = reader.ReadString();
				return new FlightLogTextEvent(elapsedTime, value);
			}
		}
	}

	internal class FlightLogFuelRecordedEvent : FlightLogEvent
	{
		private string fuelTank;
		private float value;

		public FlightLogFuelRecordedEvent(uint elapsedTime, string fuelTank, float value)
			: base(elapsedTime, FlightLogEventType.FuelRecorded)
		{
			this.fuelTank = fuelTank;
			this.value = value;
		}

		public string FuelTank
		{
			get { return this.fuelTank; }
		}

		public float Value
		{
			get { return this.value; }
		}

		public override byte[] SerializeExtraData()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
				{
					// The tank name goes first, then the value as a 4-byte float; Deserialize
					// reads them back in this same order.
					writer.Write(this.FuelTank);
					writer.Write((float)this.Value);
					writer.Flush();
				}

				return stream.ToArray();
			}
		}

		public static FlightLogFuelRecordedEvent Deserialize(uint elapsedTime, byte[] data)
		{
			using (MemoryStream stream = new MemoryStream(data))
			{
				BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
				string fuelTank = reader.ReadString();
				float value = reader.ReadSingle();
				return new FlightLogFuelRecordedEvent(elapsedTime, fuelTank, value);
			}
		}
	}

	internal class FlightLogEvent
	{
		private uint elapsedTime;
		private FlightLogEventType type;

		public FlightLogEvent(uint elapsedTime, FlightLogEventType type)
		{
			this.elapsedTime = elapsedTime;
			this.type = type;
		}

		public static FlightLogEvent Deserialize(uint elapsedTime, FlightLogEventType eventType, byte[] data)
		{
			// Only Text and FuelRecorded carry a payload; every other type becomes a plain event,
			// and its data is ignored.
			switch (eventType)
			{
				case FlightLogEventType.Text:
					return FlightLogTextEvent.Deserialize(elapsedTime, data);
				case FlightLogEventType.FuelRecorded:
					return FlightLogFuelRecordedEvent.Deserialize(elapsedTime, data);
			}

			return new FlightLogEvent(elapsedTime, eventType);
		}
		
		public TimeSpan ElapsedTimeSpan
		{
			get { return TimeSpan.FromMilliseconds(this.ElapsedTime); }
		}

		public uint ElapsedTime
		{
			get { return this.elapsedTime; }
			set { this.elapsedTime = value; }
		}

		public FlightLogEventType Type
		{
			get { return this.type; }
		}

		/// <summary>
		/// The base type has no payload and returns null.
		/// </summary>
		public virtual byte[] SerializeExtraData()
		{
			return null;
		}

		public override string ToString()
		{
			return this.Type.ToString() + " at " + TimeSpan.FromMilliseconds(this.ElapsedTime).ToString();
		}
	}
}
