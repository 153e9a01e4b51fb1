/*
 * Reads a composite file of many flight paths. FromFile checks the header, reads its date range,
 * flight count and initial position, and records where the path records begin.
 * EnumerateCompositePaths reopens the file, seeks to that offset and lazily yields each record as
 * a polyline, reporting whole-percent progress against the header's flight count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Analysis
{
	internal class LogCompositeFile
	{
		/// <summary>
		/// Byte offset of the first path record, just after the header string.
		/// </summary>
		private int logStartPointer;

		private LogCompositeFile()
		{
		}

		public static LogCompositeFile FromFile(string file)
		{
			var result = new LogCompositeFile()
			{
				File = file
			};

			using (FileStream stream = System.IO.File.OpenRead(file))
			{
				var reader = new BinaryReader(stream, Encoding.UTF8);
				// Files below this minimum length, or without the expected leading value, throw
				// FormatException.
				if (reader.BaseStream.Length < 24 + 8 + 8 + 4 + 8 + 4 || reader.ReadUInt32() != 1499783267)
				{
					throw new FormatException();
				}

				result.FromDate = DateTime.FromFileTimeUtc(reader.ReadInt64());
				result.ToDate = DateTime.FromFileTimeUtc(reader.ReadInt64());
				// Skips 32 header bytes that are not read.
				stream.Seek(32, SeekOrigin.Current);
				result.FlightCount = reader.ReadInt32();
				result.InitialPosition = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());
				// The length-prefixed string is read only to move past it.
				reader.ReadString();
				result.logStartPointer = (int)stream.Position;
			}
			return result;
		}

		public IEnumerable<PolylineGeometry> EnumerateCompositePaths(IProgress<int> progress, CancellationToken cancellationToken)
		{
			using (var stream = System.IO.File.OpenRead(this.File))
			{
				var reader = new BinaryReader(stream, Encoding.UTF8);
				stream.Seek(this.logStartPointer, SeekOrigin.Begin);
				byte[] byteBuffer = new byte[0];
				int counter = 0;
				int shownPercentage = 0;
				while (stream.Position < stream.Length)
				{
					int segments = reader.ReadInt32();
					// A count below 2 ends the whole enumeration, not just this record.
					if (segments < 2) // required for proper geometry.
					{
						yield break;
					}
					// Each position is two floats, so 8 bytes; 100 positions need 800 bytes after
					// the count.
					if (stream.Length < stream.Position + (segments * 8)) // data truncated
					{
						yield break;
					}

					// The buffer only grows and is reused across records.
					if (byteBuffer.Length < segments * 8)
					{
						byteBuffer = new byte[segments * 8];
					}
					stream.Read(byteBuffer, 0, segments * 8);
					// The bytes are reinterpreted as floats in memory order; pair k becomes the
					// two EarthPosition arguments.
					Span<float> floats = MemoryMarshal.Cast<byte, float>(byteBuffer.AsSpan());

					var positions = new EarthPosition[segments];
					for (int k = 0; k < positions.Length; k++)
					{
						positions[k] = new EarthPosition(floats[k * 2], floats[(k * 2) + 1]);
					}

					if (cancellationToken.IsCancellationRequested)
					{
						yield break;
					}

					yield return new PolylineGeometry(positions);
					// Progress is reported only when the whole percentage changes; with 200
					// flights, the second path reports 1%.
					int newPercentage = (int)(((float)++counter / this.FlightCount) * 100);
					if (newPercentage != shownPercentage)
					{
						shownPercentage = newPercentage;
						progress.Report(shownPercentage);
					}
				}
			}
		}

		public string FriendlyPeriod
		{
			get
			{
				// ToDate is treated as exclusive: stepping back one day makes a period ending on
				// the first of a month show the previous month.
				return this.FromDate.ToString("MMM yyyy", CultureInfo.InvariantCulture)
					+ " - " +
					this.ToDate.AddDays(-1).ToString("MMM yyyy", CultureInfo.InvariantCulture);
			}
		}

		public string File { get; private set; }
		public DateTime FromDate { get; private set; }
		public DateTime ToDate { get; private set; }
		public EarthPosition InitialPosition { get; private set; }
		public int FlightCount { get; private set; }
	}
}
