using System;
using System.Collections.Generic;
using System.IO;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Contains a number of SIGMETs.
	/// </summary>
	public class SigmetContainer
	{
		private const int SigmetMagic = 471898595;
		private const int SigmetRevision = 1;

		private List<Sigmet> sigmets;

		/// <summary>
		/// Occurs if the SIGMETs in this container change.
		/// </summary>
		public event EventHandler SigmetsChanged;
		/// <summary>
		/// Creates a new SigmetContainer.
		/// </summary>
		public SigmetContainer()
		{
			sigmets = new List<Sigmet>();
		}
		/// <summary>
		/// Raises the SigmetsChanged event.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnSigmetsChanged(EventArgs e)
		{
			if (SigmetsChanged != null)
				SigmetsChanged(this, e);
		}
		/// <summary>
		/// Returns a DateTime for the specified FIR such that all SIGMETs received before this time are guaranteed
		/// to have been replaced by newer SIGMETs.
		/// </summary>
		/// <param name="fir">The FIR to look for.</param>
		public DateTime GetValidityTimestamp(IcaoEntity fir)
		{
			// Stays MinValue when no SIGMET targets the FIR, meaning no time is yet known to be
			// superseded.
			DateTime result = DateTime.MinValue;
			foreach (Sigmet sigmet in sigmets)
			{
				if (sigmet.TargetFir == fir)
				{
					if (sigmet.Header.Received > result)
						result = sigmet.Header.Received;
				}
			}
			return result;
		}
		/// <summary>
		/// Returns all SIGMETs that target the specified FIR.
		/// </summary>
		/// <param name="fir">The FIR to look for.</param>
		public IEnumerable<Sigmet> FindForFir(IcaoEntity fir)
		{
			foreach (Sigmet sigmet in sigmets)
			{
				if (sigmet.TargetFir == fir)
					yield return sigmet;
			}
		}
		/// <summary>
		/// Finds the SIGMET issued by the specified MWO with the specified sequence number, or null if no such SIGMET exist.
		/// </summary>
		/// <param name="issuingMwo">The MWO which issued the SIGMET.</param>
		/// <param name="sequenceNumber">The sequence number.</param>
		public Sigmet Find(IcaoEntity issuingMwo, string sequenceNumber)
		{
			foreach (Sigmet sigmet in sigmets)
			{
				// A SIGMET is identified by issuing MWO plus sequence number; Merge relies on this
				// pair to replace older issues.
				if (sigmet.Header.IssuingMwo == issuingMwo && sigmet.Header.SequenceNumber == sequenceNumber)
					return sigmet;
			}
			return null;
		}
		/// <summary>
		/// Gets the number of SIGMETs in this container.
		/// </summary>
		public int Count
		{
			get { return sigmets.Count; }
		}
		/// <summary>
		/// Checks all SIGMETs in the container to see if any should be discarded.
		/// </summary>
		public bool Trim()
		{
			bool changed = false;
			// Walks backwards so RemoveAt does not shift entries not yet checked.
			for (int i = sigmets.Count - 1; i >= 0; i--)
			{
				if (sigmets[i].ShouldDiscard() == true)
				{
					sigmets.RemoveAt(i);
					changed = true;
				}
			}
			if (changed)
				OnSigmetsChanged(EventArgs.Empty);
			return changed;
		}
		/// <summary>
		/// Merges the current SIGMETs in this container with those supplied in the specified enumerable.
		/// </summary>
		/// <param name="newSigmets">The new SIGMETs.</param>
		public bool Merge(IEnumerable<Sigmet> newSigmets)
		{
			bool changed = false;
			foreach (Sigmet sigmet in newSigmets)
			{
				// Incoming SIGMETs already due for discard are skipped and never replace a stored
				// one.
				if (sigmet.ShouldDiscard() == false)
				{
					Sigmet old = Find(sigmet.Header.IssuingMwo, sigmet.Header.SequenceNumber);
					// A newer SIGMET with the same MWO and sequence number replaces the old one
					// instead of adding a duplicate.
					if (old != null)
						sigmets.Remove(old);
					sigmets.Add(sigmet);
					// Set for every accepted SIGMET, even one that replaces an identical entry, so
					// the event can fire without a visible difference.
					changed = true;
				}
			}
			if (changed)
				OnSigmetsChanged(EventArgs.Empty);
			return changed;
		}
		/// <summary>
		/// Deserializes the SIGMETs from a stream.
		/// </summary>
		/// <param name="stream">The stream to read from.</param>
		public static List<Sigmet> Deserialize(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8);

			// The magic number marks the stream format; any other leading value aborts with an
			// exception.
			if (reader.ReadInt32() != SigmetMagic)
				throw new InvalidOperationException();

			int revision = reader.ReadUInt16();

			List<Sigmet> result = new List<Sigmet>();

			// Revisions newer than this reader knows yield an empty list rather than an error, so
			// the remaining bytes are not parsed.
			if (revision > 1)
			{
				return result;
			}
			
			int count = reader.ReadUInt16();
			result.Capacity = count;

			for (int i = 0; i < count; i++)
			{
				Sigmet sigmet = Sigmet.Deserialize(reader, revision);
				// Expired SIGMETs are dropped while loading, so the result can be shorter than the
				// stored count.
				if (sigmet.ShouldDiscard() == false)
					result.Add(sigmet);
			}

			return result;
		} 
		/// <summary>
		/// Serializes the SIGMETs to a stream.
		/// </summary>
		/// <param name="stream">The stream to write to.</param>
		public void Serialize(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.UTF8);

			writer.Write(SigmetMagic);
			writer.Write((ushort)SigmetRevision);
			// The count is written as a 16-bit value and must match the number of SIGMETs written;
			// the revision is passed to each SIGMET so reader and writer agree on layout.
			writer.Write((ushort)sigmets.Count);

			foreach (Sigmet sigmet in sigmets)
			{
				sigmet.Serialize(writer, SigmetRevision);
			}

			// Flushes without closing, so the caller keeps ownership of the stream.
			writer.Flush();
		}
	}
}
