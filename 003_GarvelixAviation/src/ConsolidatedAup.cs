/*
 * Gathers airspace changes for a date range and writes them as one length-checked binary record.
 * Serialize builds the whole record in memory so the total length can be patched into the header
 * before anything reaches the target stream. Deserialize returns null for input whose signature or
 * length does not match. Each change stores its times relative to startDate, which is written
 * before the changes and read back first, so both directions use the same epoch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Represents a set of airspace changes.
	/// </summary>
	public class ConsolidatedAup
    {
		private DateTime timestamp;

        private DateTime startDate;
		
        private DateTime endDate;

		/// <summary>
		/// Keeps insertion order; AddChange appends without checking for duplicates.
		/// </summary>
		private List<AupAirspaceChange> changes;


		/// <summary>
		/// Initializes a new instance of the <see cref="ConsolidatedAup"/> class.
		/// </summary>
		/// <param name="timestamp">The timestamp.</param>
		/// <param name="startDate">The date from which these changes are effective.</param>
		/// <param name="endDate">The last effective date.</param>
		public ConsolidatedAup(DateTime timestamp, DateTime startDate, DateTime endDate)
		{
			this.timestamp = timestamp;
			this.startDate = startDate;
			this.endDate = endDate;
			changes = new List<AupAirspaceChange>();
		}


		public void AddChange(AupAirspaceChange change)
		{
			changes.Add(change);
		}


		public IEnumerable<AupAirspaceChange> Changes
		{
			// Enumerates in AddChange order, which is also the order the changes are serialized
			// in.
			get { return this.changes; }
		}


		/// <summary>
		/// Gets the timestamp.
		/// </summary>
		/// <value>The timestamp.</value>
		public DateTime Timestamp
		{
			get { return timestamp; }
		}


        /// <summary>
        /// Serializes to stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public void Serialize(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                var w = new BinaryWriter(memory, Encoding.UTF8);
                w.Write(ChangeSignature);
                // Placeholder for the total byte length, overwritten once the size is known.
                w.Write(0u);
                w.Write(timestamp.ToFileTimeUtc());
                w.Write(startDate.ToFileTimeUtc());
                w.Write(endDate.ToFileTimeUtc());
                // The header before this count is 32 bytes: signature, length, and three FILETIME
                // values; the count brings it to 36, and the changes follow.
                w.Write((uint)changes.Count);
                foreach (var c in changes)
                    c.Serialize(w, startDate);
                w.Flush();

                // Offset 4 is just after the signature. The length written there covers the whole
                // record, header and all changes.
                memory.Seek(4, SeekOrigin.Begin);
                w.Write((uint)memory.Length);
                w.Flush();
                memory.Seek(0, SeekOrigin.Begin);
                memory.CopyTo(stream);
            }
        }


        /// <summary>
        /// Deserializes from stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public static ConsolidatedAup Deserialize(Stream stream)
        {
            // Anything shorter than the signature plus the length field cannot be a record.
            if (stream.Length < 8)
                return null;
            var reader = new BinaryReader(stream, Encoding.UTF8);
            var signature1 = reader.ReadUInt32();
            if (signature1 != ChangeSignature) 
                return null;
            var length = reader.ReadUInt32();
            // The stored length is compared with the whole stream, so the record has to fill the
            // stream exactly and be read from its start.
            if (length != stream.Length)
                return null;
            var timestamp = DateTime.FromFileTimeUtc(reader.ReadInt64());
            var startDate = DateTime.FromFileTimeUtc(reader.ReadInt64());
            var endDate = DateTime.FromFileTimeUtc(reader.ReadInt64());
            var aup = new ConsolidatedAup(timestamp, startDate, endDate);
            var count = reader.ReadUInt32();
            // A stream that ends before count changes have been read throws from the reader here
            // instead of returning null.
            for (var i = 0; i < count; i ++)
            {
                var change = AupAirspaceChange.Deserialize(reader, startDate);
                aup.AddChange(change);
            }
            return aup;
        }


		private const uint ChangeSignature = 0xFF79A815;
	}
}
