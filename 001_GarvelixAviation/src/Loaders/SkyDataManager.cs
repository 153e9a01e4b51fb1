/*
 * Reads .sky chart files: it decodes headers, lists the packed entries that follow them, and opens
 * one entry as a stream. GetLatestCharts reads the header of each path through
 * ReadHeadersOrNullFromStream and keeps only the newest chart for each country and part.
 * ReadFilesFromStream builds the SkyDataPackedFile offsets that ReadFileFromStream later seeks to,
 * so both must be given the same stream. Compressed entries are decompressed with GZip into
 * memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

using Garvelix.Aviation;

namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// This class allows to read .sky files containing chart information
	/// </summary>
	public class SkyDataManager
	{
		/// <summary>
		/// The format version that is being read or written
		/// </summary>
		public const int FORMATVERSION = 7;


		/// <summary>
		/// Returns the headers of the latest charts
		/// </summary>
		public static IEnumerable<SkyDataHeaders> GetLatestCharts(IEnumerable<string> chartFiles)
		{
			// Groups headers under a key built from country and part, so different files of the
			// same chart end up in one list.
			Dictionary<int, List<SkyDataHeaders>> charts = new Dictionary<int, List<SkyDataHeaders>>();
			foreach ( string chartFile in chartFiles )
			{
				try
				{
					using( Stream stream = FileSystem.OpenReadStream( chartFile ) )
					{
						// A null stream or an unreadable header skips the file, as do the file
						// errors caught below.
						SkyDataHeaders headers = ( stream != null ) ? ReadHeadersOrNullFromStream( chartFile, stream ) : null;
						if ( headers != null )
						{
							List<SkyDataHeaders> list;
							// For example, Country 49 and Part 3 give the key 49003.
							int key = headers.Country * 1000 + headers.Part;
							if ( charts.TryGetValue( key, out list ) )
							{
								list.Add( headers );
							}
							else
							{
								list = new List<SkyDataHeaders>( new[] { headers } );
								charts[ key ] = list;
							}
						}
					}
				}
				catch ( FileNotFoundException )
				{
				}
				catch ( IOException )
				{
				}
				catch ( UnauthorizedAccessException )
				{
				}
			}

			// Now iterate over the charts and take the newest one
			List<SkyDataHeaders> retCharts = new List<SkyDataHeaders>();
			foreach ( int key in charts.Keys )
			{
				List<SkyDataHeaders> list = charts[ key ];
				SkyDataHeaders newest = null;
				// FromFileTimeUtc only yields dates from 1601 on, so every header beats MinValue
				// and newest is never null; on equal Produced times the first file read wins.
				DateTime latest = DateTime.MinValue;
				foreach ( SkyDataHeaders header in list )
				{
					if ( header.Produced > latest )
					{
						newest = header;
						latest = header.Produced;
					}
				}

				retCharts.Add( newest );
			}

			// If any kept chart has Country 49, every chart with Country 2 is removed; the loop
			// runs backwards so RemoveAt does not shift entries not yet checked.
			bool gb = false;
			foreach ( SkyDataHeaders header in retCharts )
				if ( header.Country == 49 )
					gb = true;
			if ( gb )
			{
				for ( int i = retCharts.Count - 1; i >= 0; i-- )
				{
					if ( retCharts[ i ].Country == 2 )
					{
						retCharts.RemoveAt( i );
					}
				}
			}

			return retCharts;
		}

		/// <summary>
		/// Reads the headers from a stream, or returns null if they cannot be read
		/// </summary>
		public static SkyDataHeaders ReadHeadersOrNullFromStream( string filename, Stream stream )
		{
			// Only a stream that ends too early gives null; other errors, such as a bad product
			// code, are thrown to the caller.
			try
			{
				BinaryReader reader = new BinaryReader( stream, System.Text.Encoding.UTF8 );
				int majorFormat = reader.ReadInt32();
				// A file whose first four bytes do not hold this value is not read as a chart.
				if ( majorFormat != 858030012 )
					return null;

				int formatVersion = reader.ReadInt32();
				int country = reader.ReadInt32();
				int part = reader.ReadInt32();
				// The three dates are stored as 64-bit Windows file times.
				DateTime produced = DateTime.SpecifyKind( DateTime.FromFileTimeUtc( reader.ReadInt64() ), DateTimeKind.Utc );
				DateTime validFrom = DateTime.SpecifyKind( DateTime.FromFileTimeUtc( reader.ReadInt64() ), DateTimeKind.Utc );
				DateTime validTo = DateTime.SpecifyKind( DateTime.FromFileTimeUtc( reader.ReadInt64() ), DateTimeKind.Utc );
				string name = reader.ReadString();
				SkyDataQuality quality = ( SkyDataQuality ) reader.ReadByte();
				string category = string.Empty;
				string codeStr = string.Empty;
				Guid code = Guid.Empty;

				// Category and product code exist only from format version 7 on; older files keep
				// an empty category and Guid.Empty.
				if ( formatVersion >= 7 )
				{
					category = reader.ReadString();
					codeStr = reader.ReadString();
					if ( !string.IsNullOrEmpty( codeStr ) )
					{
						// Only the text before the first '|' is parsed as the Guid.
						if ( codeStr.IndexOf( "|" ) != -1 )
						{
							codeStr = codeStr.Substring( 0, codeStr.IndexOf( "|" ) );
						}

						try
						{
							code = new Guid( codeStr );
						}
						catch ( System.Exception e )
						{
							// The new message includes the string and its length to show which
							// text failed to parse.
							throw new System.Exception( codeStr + ", " + codeStr.Length, e );
						}
					}
				}

				return new SkyDataHeaders {Filename = filename, MajorFormat = majorFormat, FormatVersion = formatVersion, Country = country, Part = part, Produced = produced, ValidFrom = validFrom, ValidTo = validTo, Name = name, Quality = quality, HeaderSize = ( int ) stream.Position, Category = category, ProductCode = code};
			}
			catch ( EndOfStreamException )
			{
				return null;
			}
		}

		/// <summary>
		/// Read files from stream
		/// </summary>
		public static IEnumerable<SkyDataPackedFile> ReadFilesFromStream( Stream inputStream, object parent )
		{
			// Each entry is a bool compressed flag, a length-prefixed name and a 32-bit content
			// length, followed by the content bytes. The stream must be seekable and report its
			// Length.
			List<SkyDataPackedFile> filesInSky = new List<SkyDataPackedFile>();
			BinaryReader reader = new BinaryReader( inputStream, System.Text.Encoding.UTF8 );
			while ( inputStream.Position < inputStream.Length )
			{
				SkyDataPackedFile file = new SkyDataPackedFile( parent );
				filesInSky.Add( file );
				file.Compressed = reader.ReadBoolean();
				file.Filename = reader.ReadString();
				file.ContentLength = reader.ReadInt32();
				// A length that is negative or runs past the end of the stream stops the listing
				// with an exception.
				if ( file.ContentLength < 0 || file.ContentLength > inputStream.Length - inputStream.Position )
					throw new InvalidDataException( "Invalid content length for packed file " + file.Filename );
				// For example, an entry at position 0 named "a" takes 1 + 2 + 4 bytes of fields,
				// so its content starts at offset 7.
				file.Offset = ( int ) inputStream.Position;
				inputStream.Seek( file.ContentLength, System.IO.SeekOrigin.Current );
			}

			return filesInSky;
		}

		/// <summary>
		/// Uncompress functions
		/// </summary>
		public static Stream UncompressData( byte[] compressedData )
		{
			// Empty input yields an empty stream and is never passed to GZipStream.
			if ( compressedData.Length == 0 )
				return new MemoryStream( new byte[0] );

			MemoryStream destStream = new MemoryStream();
			using ( MemoryStream inputStream = new MemoryStream( compressedData ) )
			using ( GZipStream decompressionStream = new GZipStream( inputStream, CompressionMode.Decompress ) )
			{
				const int readBlockSize = 8192;
				byte[] transferBuffer = new byte[readBlockSize];
				while ( true )
				{
					int bytesRead = decompressionStream.Read( transferBuffer, 0, transferBuffer.Length );

					if ( bytesRead == 0 )
						break;

					destStream.Write( transferBuffer, 0, bytesRead );
				}
			}

			// The caller gets the stream rewound to the start and owns it.
			destStream.Seek( 0, System.IO.SeekOrigin.Begin );
			return destStream;
		}

		/// <summary>
		/// Read file from stream
		/// </summary>
		public static Stream ReadFileFromStream( Stream inputStream, SkyDataPackedFile file, PackedFileStreamType streamType )
		{
			// Checks the stored range against the actual stream length before seeking.
			if ( file.Offset < 0 || file.ContentLength < 0 || file.Offset > inputStream.Length || file.ContentLength > inputStream.Length - file.Offset )
				throw new InvalidDataException( "Invalid content range for packed file " + file.Filename );

			inputStream.Seek( file.Offset, SeekOrigin.Begin );

			// Compressed entries always load into memory, even when Disk is asked for, because
			// they must be decompressed.
			if ( streamType == PackedFileStreamType.Memory || file.Compressed )
			{
				// Accessing a memory-stream
				byte[] content = new byte[file.ContentLength];
				inputStream.Read( content, 0, content.Length );

				Stream stream;
				if ( file.Compressed )
					stream = UncompressData( content );
				else
					stream = new MemoryStream( content );

				stream.Seek( 0, System.IO.SeekOrigin.Begin );
				return stream;
			}
			else
			{
				// Accessing a disk-stream
				return new SubStream( inputStream, file.Offset, file.ContentLength, false );
			}
		}
	}

	/// <summary>
	/// Chooses whether ReadFileFromStream copies an uncompressed entry into memory or returns a
	/// SubStream over the input stream.
	/// </summary>
	public enum PackedFileStreamType
	{
		Memory,

		Disk
	}
}
