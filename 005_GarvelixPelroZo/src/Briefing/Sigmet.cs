/*
 * Keeps an in-memory set of SIGMETs together with a per-FIR "last updated" timestamp, and turns
 * SIGMET text into readable mixed case. SigmetContainer accepts single reports through Add and
 * Remove, replaces whole FIRs from another container, and round-trips everything through a
 * versioned binary stream. A background timer periodically drops reports that ShouldDiscard
 * reports as stale. Every mutating path raises SigmetsChanged, except Deserialize and CopyFrom.
 * SigmetCasing rewrites a report in repeated passes, expanding known abbreviations and
 * capitalizing codes, coordinates and sentence starts.
 */
using System;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace Garvelix.PelroZo.Briefing
{
	public class SigmetContainer
	{
		const int FourCc = 0x1C2099E3;
		const int Version = 2;

		readonly List<Sigmet> sigmets;
		readonly IndependentTimer refreshTimer;
		/// <summary>
		/// Maps each FIR to the time its data was last known good. The entry can outlive the FIR's
		/// SIGMETs, because Remove records the removal time, and a downloaded container can report
		/// a FIR as current with no reports at all.
		/// </summary>
		readonly Dictionary<IcaoEntity, DateTime> firLastUpdated;
		/// <summary>
		/// Starts at construction time, so the first Trim runs on the first 60-second tick more
		/// than five minutes after the container is created.
		/// </summary>
		DateTime lastRefreshTime = DateTime.UtcNow;

		public event EventHandler SigmetsChanged;
		
		public SigmetContainer()
		{
			sigmets = new List<Sigmet>();
			firLastUpdated = new Dictionary<IcaoEntity, DateTime>();
			refreshTimer = new IndependentTimer(TimeSpan.FromSeconds(60));
			refreshTimer.Tick += OnRefreshTimerTick;
			refreshTimer.Start();
		}

		protected virtual void OnSigmetsChanged(EventArgs e)
		{
			if (SigmetsChanged != null)
			{
				SigmetsChanged(this, e);
			}
		}

		void OnRefreshTimerTick(object sender, EventArgs e)
		{
			if (DateTime.UtcNow > lastRefreshTime.AddMinutes(5))
			{
				// Avoid recursion caused by Trim calling OnSigmetsChanged, which can cause the timer to tick
				lastRefreshTime = DateTime.UtcNow;
				Trim();
			}
		}

		/// <summary>
		/// Replaces this FIR's reports wholesale with the other container's reports and copies its
		/// timestamp, which is MinValue if the other side has none. The result is true whenever any
		/// old report was dropped or any new one added, so swapping two reports for the same two
		/// still counts as a change.
		/// </summary>
		public bool PopulateFirFromExistingContainer(SigmetContainer container, IcaoEntity fir)
		{
			bool changed = false;
			if (firLastUpdated.ContainsKey(fir))
			{
				firLastUpdated.Remove(fir);
			}

			// Iterates backwards so RemoveAt does not shift the items still to be visited.
			for (int i = sigmets.Count - 1; i >= 0; --i)
			{
				if (sigmets[i].TargetFir == fir)
				{
					sigmets.RemoveAt(i);
					changed = true;
				}
			}

			int countBefore = sigmets.Count;
			sigmets.AddRange(container.FindForFir(fir));
			firLastUpdated[fir] = container.GetValidityTimestamp(fir);
			if (sigmets.Count != countBefore)
			{
				changed = true;
			}
			
			if (changed)
			{
				OnSigmetsChanged(EventArgs.Empty);
			}

			return changed;
		}

		public DateTime GetValidityTimestamp(IcaoEntity fir)
		{
			DateTime lastUpdated;

			// Unknown FIRs report MinValue, which Serialize stores as 0 and
			// MergeFromDownloadedContainer treats as "no data".
			if (!firLastUpdated.TryGetValue(fir, out lastUpdated))
			{
				lastUpdated = DateTime.MinValue;
			}

			return lastUpdated;
		}

		/// <summary>
		/// Derives the timestamp from the reports instead of the stored table, taking the newest
		/// Header.Received among this FIR's reports. It yields MinValue when the FIR has none.
		/// </summary>
		public DateTime GetValidityTimestampLegacy(IcaoEntity fir)
		{
			DateTime maxTime = DateTime.MinValue;
			foreach (var sigmet in sigmets)
			{
				if (sigmet.TargetFir == fir && sigmet.Header.Received > maxTime)
				{
					maxTime = sigmet.Header.Received;
				}
			}
			return maxTime;
		}

		public IEnumerable<Sigmet> FindForFir(IcaoEntity fir)
		{
			foreach (var sigmet in sigmets)
			{
				if (sigmet.TargetFir == fir)
				{
					yield return sigmet;
				}
			}
		}

		public Sigmet Find(IcaoEntity issuingMwo, string sequenceNumber)
		{
			foreach (var sigmet in sigmets)
			{
				if (sigmet.Header.IssuingMwo == issuingMwo && sigmet.Header.SequenceNumber == sequenceNumber)
				{
					return sigmet;
				}
			}
			return null;
		}

		public int Count
		{
			get { return sigmets.Count; }
		}

		/// <summary>
		/// A report is removed only when issuer, sequence number and both validity bounds all
		/// match. Each removed report's FIR is stamped with instructionReceived, so the
		/// cancellation itself counts as an update for that FIR.
		/// </summary>
		public bool Remove(DateTime instructionReceived, IcaoEntity issuingMwo, string sequenceNumber, DateTime validFrom, DateTime validTo)
		{
			bool removedAnything = false;
			for (int i = sigmets.Count - 1; i >= 0; --i)
			{
				if (sigmets[i].Header.IssuingMwo == issuingMwo
					&& sigmets[i].Header.SequenceNumber == sequenceNumber
					&& sigmets[i].Header.ValidFrom == validFrom
					&& sigmets[i].Header.ValidTo == validTo)
				{
					var fir = sigmets[i].TargetFir;
					firLastUpdated[fir] = instructionReceived;
				
					sigmets.RemoveAt(i);
					removedAnything = true;
				}
			}

			if (removedAnything)
			{
				OnSigmetsChanged(EventArgs.Empty);
			}

			return removedAnything;
		}

		public bool Trim()
		{
			bool removedAnything = false;
			for (int i = sigmets.Count - 1; i >= 0; --i)
			{
				if (sigmets[i].ShouldDiscard())
				{
					sigmets.RemoveAt(i);
					removedAnything = true;
				}
			}

			if (removedAnything)
			{
				OnSigmetsChanged(EventArgs.Empty);
			}

			return removedAnything;
		}

		/// <summary>
		/// Returns false without raising the event when the incoming report is already discardable.
		/// Otherwise it always returns true and notifies, even when the report is identical to the
		/// one it replaces.
		/// </summary>
		public bool Add(Sigmet newSigmet)
		{
			bool changes = false;
			if (newSigmet.ShouldDiscard())
			{
				return changes;
			}

			// Remove any old ones that are now superseded
			for (int i = sigmets.Count - 1; i >= 0; --i)
			{
				// Issuer plus sequence number identify a report, so a reissue with new validity
				// times replaces the old entry.
				if (sigmets[i].Header.IssuingMwo == newSigmet.Header.IssuingMwo
					&& sigmets[i].Header.SequenceNumber == newSigmet.Header.SequenceNumber)
				{
					sigmets.RemoveAt(i);
					changes = true;
				}
			}

			sigmets.Add(newSigmet);
			// Overwrites the FIR timestamp with this report's received time, even when the stored
			// value is later.
			firLastUpdated[newSigmet.TargetFir] = newSigmet.Header.Received;
			changes = true;
			if (changes)
			{
				OnSigmetsChanged(EventArgs.Empty);
			}

			return changes;
		}

		/// <summary>
		/// Expects the format written by Serialize: marker, 16-bit version, 16-bit report count,
		/// the reports, then an optional FIR timestamp table. A wrong marker throws before anything
		/// is cleared.
		/// </summary>
		public void Deserialize(Stream stream)
		{
			var reader = new BinaryReader(stream, Encoding.UTF8);
			if (reader.ReadInt32() != FourCc)
			{
				throw new InvalidOperationException();
			}

			int version = reader.ReadUInt16();

			// Clearing happens before the version check, so a stream from a newer format leaves
			// the container empty instead of half-filled.
			sigmets.Clear();
			firLastUpdated.Clear();

			if (version > Version)
			{
				return;
			}
			
			int sigmetCount = reader.ReadUInt16();
			sigmets.Capacity = sigmetCount;
			for (int i = 0; i < sigmetCount; ++i)
			{
				var sigmet = Sigmet.Deserialize(reader, version);
				// Stale reports are dropped while loading, so Count can be less than the count
				// stored in the stream.
				if (!sigmet.ShouldDiscard())
				{
					sigmets.Add(sigmet);
				}
			}

			// Version 1 streams, and streams that end after the reports, keep an empty timestamp
			// table.
			if (version >= 2 && stream.Position < stream.Length)
			{
				int lastUpdatedCount = reader.ReadUInt16();
				for (int i = 0; i < lastUpdatedCount; ++i)
				{
					IcaoEntity entity = IcaoEntity.FromBytes(reader.ReadBytes(3), 0);
					long entityTime = reader.ReadInt64();
					// A stored 0 stands for MinValue. Any other value is a UTC FILETIME, matching
					// what Serialize writes.
					DateTime dateTime = entityTime == 0 ? DateTime.MinValue : DateTime.FromFileTimeUtc(entityTime);
					firLastUpdated[entity] = dateTime;
				}
			}
		}

		/// <summary>
		/// The version is passed to each Sigmet.Serialize, but the timestamp table is written
		/// whatever version is given. Counts are stored as 16-bit values.
		/// </summary>
		public void Serialize(Stream stream, int version)
		{
			var writer = new BinaryWriter(stream, Encoding.UTF8);
			writer.Write(FourCc);
			writer.Write((ushort)version);
			
			writer.Write((ushort)sigmets.Count);
			foreach (var sigmet in sigmets)
			{
				sigmet.Serialize(writer, version);
			}

			writer.Write((ushort)firLastUpdated.Count);
			foreach (var pair in firLastUpdated)
			{
				writer.Write(pair.Key.ToBytes());
				writer.Write(pair.Value == DateTime.MinValue ? 0L : pair.Value.ToFileTimeUtc());
			}

			// Flushes without disposing the writer, so the caller's stream stays open and
			// positioned after the data.
			writer.Flush();
		}

		/// <summary>
		/// Replaces this container's contents with references to the same Sigmet objects as the
		/// source. No SigmetsChanged event is raised.
		/// </summary>
		public void CopyFrom(SigmetContainer serializedContainer)
		{
			sigmets.Clear();
			firLastUpdated.Clear();
			
			sigmets.AddRange(serializedContainer.sigmets);
			foreach (var kvp in serializedContainer.firLastUpdated)
			{
				firLastUpdated[kvp.Key] = kvp.Value;
			}
		}

		/// <summary>
		/// Only FIRs the download marks with a real timestamp are replaced; FIRs it knows nothing
		/// about keep their current reports. Each replaced FIR can raise its own SigmetsChanged
		/// event.
		/// </summary>
		public void MergeFromDownloadedContainer(SigmetContainer receivedData)
		{
			foreach (var kvp in receivedData.firLastUpdated)
			{
				if (kvp.Value != DateTime.MinValue)
				{
					PopulateFirFromExistingContainer(receivedData, kvp.Key);
				}
			}
		}

		/// <summary>
		/// Returns the live key collection, so it reflects later changes and must not be enumerated
		/// while the container is modified.
		/// </summary>
		public IEnumerable<IcaoEntity> GetAllFirsInLastUpdated()
		{
			return firLastUpdated.Keys;
		}
	}

	static class SigmetCasing
	{
		static readonly Dictionary<string, string> standardAbbreviations;

		/// <summary>
		/// Entries are separated by line breaks. "ABBR^EXPANSION" means expand, while a bare code
		/// has no expansion and is only upper-cased. SQL appears twice, and the later SQUALL LINE
		/// entry wins.
		/// </summary>
		static string otherAbbreviations =
			"FIR\r\nUIR\r\nFRQ^FREQUENT\r\nCTA\r\nPSN^POSITION\r\nISOL^ISOLATED\r\nBLW\r\nSQL\r\nOCNL" +
			"^OCCASIONAL\r\nCLD^CLOUD\r\nVA^VOLCANIC ASH\r\nOBSC^OBSCURED\r\nBTN\r\nSFC\r\nNE\r\nNW" +
			"\r\nSE\r\nSW\r\nNNE\r\nENE\r\nWSW\r\nSSW\r\nSSE\r\nESE\r\nNNW\r\nWNW\r\nFZRA\r\nSEV" +
			"^SEVERE\r\nTURB^TURBULENCE\r\nMTW^MOUNTAIN WAVES\r\nMOV^MOVING\r\nSTNR^STATIONARY" +
			"\r\nOBS^OBSERVED\r\nFCST^FORECAST\r\nINTSF^INTENSIFYING\r\nWKN^WEAKENING\r\nNC^NO CHANGE" +
			"\r\nEMBD^EMBEDDED\r\nTS^THUNDERSTORMS\r\nWI^WITHIN\r\nABV^ABOVE\r\nSQL^SQUALL LINE" +
			"\r\nTSGR^THUNDERSTORMS WITH HAIL";

		static SigmetCasing()
		{
			// Lookups ignore case, because words are matched after FixCase has lowercased them.
			standardAbbreviations = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

			foreach (string entry in otherAbbreviations.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				AbbreviationEntry ab = AbbreviationEntry.Parse(entry);
				standardAbbreviations[ab.Abbreviation] = ab.Expansion;
			}
		}

		struct AbbreviationEntry
		{
			public string Abbreviation;
			public string Expansion;

			public AbbreviationEntry(string abbreviation, string expansion)
			{
				Abbreviation = abbreviation;
				Expansion = expansion;
			}

			public AbbreviationEntry(string abbreviation)
				: this(abbreviation, null)
			{

			}

			/// <summary>
			/// Splits at the first '^'. Without one, Expansion stays null.
			/// </summary>
			public static AbbreviationEntry Parse(string entry)
			{
				int hat = entry.IndexOf('^');
				if (hat == -1)
				{
					return new AbbreviationEntry(entry);
				}

				return new AbbreviationEntry(entry.Substring(0, hat), entry.Substring(hat + 1));
			}
		}

		/// <summary>
		/// Flattens line breaks and repeated spaces, lowercases the text character by character,
		/// and fixes each word as it ends. For example, "VA OBS" becomes "Va OBS", then VA expands
		/// to "VOLCANIC ASH OBS" and the pass restarts; OBS expands next, and the final pass yields
		/// "Volcanic ash observed".
		/// </summary>
		public static string FixCase(string notam)
		{
			notam = notam.Replace("\r\n", "\n").Replace("\n", " ");
			while (notam.IndexOf("  ") != -1)
			{
				notam = notam.Replace("  ", " ");
			}

			StringBuilder output = new StringBuilder(notam);
			Dictionary<string, string> localAbbreviations = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

			bool retry;
			// Any fix that changes the text's length invalidates the indices, so the scan starts
			// over from the beginning until a pass makes no such change.
			do
			{
				retry = false;
				bool capitalizeAlpha = true;
				bool wordIsAllUppercase = false;

				int currentWordStart = -1;
				for (int i = 0; i < output.Length; ++i)
				{
					// Every character is lowercased as it is visited. Capitals survive only
					// through the capitalization steps, which run on earlier characters or after
					// the word has been written back.
					char c = char.ToLower(output[i]);
					if (char.IsWhiteSpace(c))
					{
						if (currentWordStart != -1)
						{
							bool expandTo = false;
							// A word "MT" starts a place name that runs up to the next " PSN" or "
							// POSITION". That span is title-cased, so "MT RAINIER PSN" gives "Mt
							// Rainier", and the scan jumps to the space before PSN.
							if (output.ToString(currentWordStart, i - currentWordStart).ToUpperInvariant() == "MT")
							{
								string str = output.ToString();
								int pos = str.IndexOf(" PSN", currentWordStart, StringComparison.InvariantCultureIgnoreCase);
								if (pos == -1)
								{
									pos = str.IndexOf(" POSITION", currentWordStart, StringComparison.InvariantCultureIgnoreCase);
								}

								if (pos != -1)
								{
									string substr = output.ToString(currentWordStart, pos - currentWordStart);
									string title = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(substr.ToLowerInvariant());

									output.Replace(substr, title, currentWordStart, pos - currentWordStart);
									i = pos;
									expandTo = true;
								}
							}

							if (!expandTo)
							{
								if (FixWordIfNecessary(output.ToString(currentWordStart, i - currentWordStart), currentWordStart, output, wordIsAllUppercase, localAbbreviations))
								{
									retry = true;
									break;
								}
							}

							currentWordStart = -1;
							wordIsAllUppercase = false;
						}
					}
					else if (char.IsLetter(c) || char.IsDigit(c))
					{
						if (currentWordStart == -1)
						{
							// Only the first letter of a sentence is upper-cased. The flag is set
							// again at the start of each pass and after a sentence-ending period.
							if (capitalizeAlpha)
							{
								c = char.ToUpper(c);
								capitalizeAlpha = false;
							}

							currentWordStart = i;
						}

						// A digit anywhere in a word marks it as a code, so "fl350" is capitalized
						// whole to "FL350".
						if (char.IsDigit(c))
						{
							wordIsAllUppercase = true;
						}
					}
					else if (char.IsPunctuation(c))
					{
						if (currentWordStart != -1)
						{
							if (FixWordIfNecessary(output.ToString(currentWordStart, i - currentWordStart), currentWordStart, output, wordIsAllUppercase, localAbbreviations))
							{
								retry = true;
								break;
							}
							currentWordStart = -1;
							wordIsAllUppercase = false;
						}

						if (c == '.')
						{
							// Only a period followed by whitespace or the end of the text ends a
							// sentence, so "3.5" does not capitalize what follows.
							if (i == output.Length - 1 || char.IsWhiteSpace(output[i + 1]))
							{
								capitalizeAlpha = true;
							}
						}
						

						if (c == ')')
						{
							// Upper-cases a lone letter just before ')', so "(a)" becomes "(A)".
							if (i >= 2 && char.IsLetter(output[i -1]) && !char.IsLetter(output[i - 2]))
							{
								output[i - 1] = char.ToUpper(output[i - 1]);
							}
						}
					}

					output[i] = c;
				}

				// The last word has no trailing separator, so it is fixed here after the scan
				// ends.
				if (!retry && currentWordStart != -1)
				{
					if (FixWordIfNecessary(output.ToString(currentWordStart, output.Length - currentWordStart), currentWordStart, output, wordIsAllUppercase, localAbbreviations))
					{
						retry = true;
					}
				}
			}
			while (retry);

			return output.ToString();
		}

		/// <summary>
		/// Returns true only when it changes the word's length, which tells FixCase to rescan.
		/// Capitalizing in place keeps indices valid and returns false.
		/// </summary>
		private static bool FixWordIfNecessary(string word, int wordStart, StringBuilder output, bool allUppercase, Dictionary<string, string> localAbbreviations)
		{
			if (word.Length == 1)
			{
				Capitalize(output, wordStart, word.Length);
				return false;
			}

			// Appends "00" to two-digit latitudes and three-digit longitudes, so "n45" becomes
			// "N4500" and "w123" becomes "W12300". The longer result no longer matches, so it is
			// not rewritten again on the rescan.
			if (word.Length == 3)
			{
				if (word[0] == 'N' || word[0] == 'n' || word[0] == 'S' || word[0] == 's')
				{
					if (Char.IsDigit(word, 1) && Char.IsDigit(word, 2))
					{
						output.Replace(word, word.ToUpperInvariant() + "00", wordStart, word.Length);
						return true;
					}
				}
			}
			if (word.Length == 4)
			{
				if (word[0] == 'W' || word[0] == 'w' || word[0] == 'E' || word[0] == 'e')
				{
					if (Char.IsDigit(word, 1) && Char.IsDigit(word, 2) && Char.IsDigit(word, 3))
					{
						output.Replace(word, word.ToUpperInvariant() + "00", wordStart, word.Length);
						return true;
					}
				}
			}

			if (allUppercase)
			{
				Capitalize(output, wordStart, word.Length);
				return false;
			}

			string expanded;
			if (IsAbbreviation(word, localAbbreviations, out expanded))
			{
				// Expands only when the expansion is longer. Codes with no expansion, such as
				// "fir", are upper-cased to "FIR" instead.
				if (expanded != null && expanded.Length > word.Length)
				{
					output.Replace(word, expanded, wordStart, word.Length);
					return true;
				}
				else
				{
					Capitalize(output, wordStart, word.Length);
				}

				return false;
			}

			return false;
		}

		private static bool IsAbbreviation(string word, Dictionary<string, string> localAbbreviations, out string expanded)
		{
			if (standardAbbreviations.TryGetValue(word, out expanded))
			{
				return true;
			}

			if (localAbbreviations.TryGetValue(word, out expanded))
			{
				return true;
			}

			return false;
		}

		private static void Capitalize(StringBuilder output, int wordStart, int wordLength)
		{
			for (int i = wordStart; i < wordStart + wordLength; ++i)
			{
				output[i] = char.ToUpper(output[i]);
			}
		}
	}
}
