using System;
using System.IO;
using Garvelix.Mapping;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Garvelix.Aviation.Weather
{
	public class SigmetHeader
	{
		DateTime received;
		IcaoEntity atsUnit, issuingMwo;
		string sequenceNumber;
		DateTime validFrom;
		DateTime validTo;

		public SigmetHeader( DateTime received, IcaoEntity atsUnit, string sequenceNumber, DateTime validFrom, DateTime validTo, IcaoEntity issuingMwo )
		{
			this.received = received;
			this.atsUnit = atsUnit;
			this.sequenceNumber = sequenceNumber;
			this.validFrom = validFrom;
			this.validTo = validTo;
			this.issuingMwo = issuingMwo;
		}

		/// <summary>
		/// Parses a SIGMET header such as:
		/// YUCC SIGMET 4 VALID 121645/130045 CWAO-
		/// </summary>
		public static SigmetHeader Parse( DateTime received, string header )
		{
			int position = 0;

			string token;

			token = GetNextToken( header, ref position );
			if( ! IcaoEntity.IsValidIdentifier( token ) )
				throw new FormatException( "No ATS unit." );
			IcaoEntity atsUnit = IcaoEntity.GetIcaoEntity( token );

			token = GetNextToken( header, ref position );
			if( token != "SIGMET" )
				throw new FormatException( "No SIGMET token." );

			string sequenceNumber = GetNextToken( header, ref position );

			token = GetNextToken( header, ref position );
			if( token != "VALID" )
				throw new FormatException( "No VALID token." );

			// The time group can be pretty much anywhere; eg. in KWNO SIGMETs throughout 2015
			//EGTT SIGMET VALID 671430/082030 EGPX-
			//KWNO 050045 SIGMET 2 VALID 050100/050500 KWBC-
			// ******* DHM ** DHM
			string timegroup = GetTimegroupToken( header, ref position );

			// We have what is basically a DHM, but we assign a full DateTime anyway.
			// We're really guessing on the year, since the various computers at the ATS / MWO can be out of time by quite
			// a big margin, and the year isn't reported anyway.
			DateTime validFrom = MetarDecode.ParseWeatherReportMonthHourMinute( received, timegroup.Substring( 0, 6 ) );
			validFrom = DateTime.SpecifyKind( validFrom, DateTimeKind.Utc );

 			// The end time has only a day, hour and minute, so it is resolved forward from
 			// validFrom; e.g. from 30th 22:00, "010300" lands on the 1st of the next month at
 			// 03:00.
 			DateTime validUntil = GetValidUntilDateTimeDHM( validFrom, timegroup.Substring( 7, 6 ) );

			// verify that validUntil is after validFrom, otherwise swap
			if( validUntil <= validFrom )
			{
				DateTime temp = validUntil;
				validUntil = validFrom;
				validFrom = temp;
			}

			// An unrecognised issuing office is recorded as XXXX
			IcaoEntity issuingMwo;
			token = GetNextToken( header, ref position ).TrimEnd( '-' );
			if( !IcaoEntity.IsValidIdentifier( token ) )
				token = "XXXX";
			issuingMwo = IcaoEntity.GetIcaoEntity( token );

			return new SigmetHeader( received, atsUnit, sequenceNumber, validFrom, validUntil, issuingMwo );
		}

		/// <summary>
		/// Rejoins a timegroup split around the slash into the 13-character form "DDHHMM/DDHHMM",
		/// and advances position past every token it consumed.
		/// </summary>
		public static string GetTimegroupToken( string header, ref int position )
		{
			// This token the trickier one to get right when errors are involved.
			// Here are the forms we're looking for:
			// 020005/020355 --  A plain, unbroken timegroup
			// 020005 / 020355 -- Broken around the slash
			// 020005 /020355 -- Who knows

			string token = GetNextToken( header, ref position );
			// A 6-character token is only the first half; any other length must already be the
			// full group or the check below throws.
			if( token.Length == 6 )
			{
				string next = GetNextToken( header, ref position );
				if( next == "/" )
				{
					token = token + next;
					next = GetNextToken( header, ref position );
					if( next.Length == 6 )
						token = token + next;
					else
						throw new FormatException( "Broken valid from/to." );
				}
				else if( next.Length == 7 && next[ 0 ] == '/' )
				{
					token = token + next;
				}
				else
					throw new FormatException( "Broken valid from/to." );
			}

			// Parse relies on this check, since it takes Substring(0, 6) and Substring(7, 6)
			// without testing the length again.
			if( token.Length != 13 || token[ 6 ] != '/' )
				throw new FormatException( "No timegroup token." );

			return token;
		}

		public static DateTime GetValidUntilDateTimeDHM( DateTime validFrom, string timegroupDayHourMinute )
		{
			if( timegroupDayHourMinute.Length != 6 )
				throw new ArgumentException();

			int day = int.Parse( timegroupDayHourMinute.Substring( 0, 2 ), CultureInfo.InvariantCulture );
			if( day < 1 || day > 31 )
				throw new InvalidOperationException();

			int hour = int.Parse( timegroupDayHourMinute.Substring( 2, 2 ), CultureInfo.InvariantCulture );
			// Hour 24 is allowed here because it is turned into 00 on the following day below.
			if( hour < 0 || hour > 24 )
				throw new InvalidOperationException();
			int minute = int.Parse( timegroupDayHourMinute.Substring( 4, 2 ), CultureInfo.InvariantCulture );
			if( minute < 0 || minute > 59 )
				throw new InvalidOperationException();

			// If end time is "24", make it into "00" the next day
			bool nextDay = false;
			if( hour == 24 )
			{
				nextDay = true;
				hour = 0;
			}

			DateTime result = validFrom;
			// Steps forward a day at a time until the day of month matches, so the result is never
			// before validFrom's date. A day the calendar never reaches, such as 31, makes this
			// loop run until AddDays throws.
			for( ; result.Day != day; result = result.AddDays( 1 ) )
			{
			}

			// Rebuilt from its parts so the time of day comes only from the token; seconds are
			// always zero.
			result = new DateTime( result.Year, result.Month, result.Day, hour, minute, 0 );
			if( nextDay )
				result = result.AddDays( 1 );
			result = DateTime.SpecifyKind( result, DateTimeKind.Utc );

			return result;
		}

		/// <summary>
		/// Splits on space, CR and LF, and also ends a token at '=' so a trailing bulletin
		/// terminator is not part of the last word. Returns an empty string once the text is used
		/// up.
		/// </summary>
		internal static string GetNextToken( string s, ref int position )
		{
			if( position >= s.Length )
				return string.Empty;

			while( position < s.Length && ( s[ position ] == ' ' || s[ position ] == '\r' || s[ position ] == '\n' ) )
				position++;

			int next = s.IndexOfAny( new char[] { ' ', '\r', '\n', '=' }, position );
			if( next == -1 )
				next = s.Length;

			string result = s.Substring( position, next - position );
			// Skips the delimiter itself, so position can go one past the end; the check at the
			// top then returns empty.
			position = next + 1;
			return result;
		}

		public DateTime Received
		{
			get { return this.received; }
		}

		public IcaoEntity AtsUnit
		{
			get { return this.atsUnit; }
		}


		public string SequenceNumber
		{
			get { return this.sequenceNumber; }
		}

		public DateTime ValidFrom
		{
			get { return this.validFrom; }
		}

		public DateTime ValidTo
		{
			get { return this.validTo; }
		}

		public IcaoEntity IssuingMwo
		{
			get { return this.issuingMwo; }
		}
	}

	public class Sigmet
	{
		public static DateTime Datum = DateTime.SpecifyKind( new DateTime( 2015, 1, 1 ), DateTimeKind.Utc );

		public static DateTime Datum2 = DateTime.SpecifyKind( new DateTime( 2016, 1, 1 ), DateTimeKind.Utc );

		private SigmetHeader header;
		private IcaoEntity targetFir;
		private string affectedAreaName, body;

		public Sigmet( SigmetHeader header, IcaoEntity targetFir, string affectedAreaName, string body )
		{
			this.header = header;
			this.targetFir = targetFir;
			this.affectedAreaName = affectedAreaName;
			this.body = body;
		}

		/// <summary>
		/// True if this SIGMET is so out of date it should be discarded.
		/// </summary>
		public bool ShouldDiscard()
		{
			// A one-hour grace period after ValidTo before the SIGMET counts as expired.
			return this.header.ValidTo < DateTime.UtcNow.AddHours( -1 );
		}

		/// <summary>
		/// Field order must match Deserialize exactly. ICAO identifiers are read back as 3 bytes
		/// each, so ToBytes must produce 3 bytes.
		/// </summary>
		public void Serialize( BinaryWriter writer, int version )
		{
			writer.Write( header.Received.ToFileTimeUtc() );
			writer.Write( header.AtsUnit.ToBytes() );
			writer.Write( header.SequenceNumber );
			writer.Write( header.ValidFrom.ToFileTimeUtc() );
			writer.Write( header.ValidTo.ToFileTimeUtc() );
			writer.Write( header.IssuingMwo.ToBytes() );
			writer.Write( TargetFir.ToBytes() );

			if( version == 1 )
			{
				// Version 1 has no separate area field, so the FIR and area name are folded into
				// the body text.
				if( AffectedAreaName.Length == 0 )
					writer.Write( Body );
				else
					writer.Write( targetFir.Identifier + " " + AffectedAreaName + " " + Body );
			}
			else if( version >= 2 )
			{
				writer.Write( AffectedAreaName );
				writer.Write( Body );
			}
		}

		public static Sigmet Deserialize( BinaryReader reader, int version )
		{
			DateTime received = DateTime.FromFileTimeUtc( reader.ReadInt64() );
			IcaoEntity atsUnit = IcaoEntity.FromBytes( reader.ReadBytes( 3 ), 0 );
			string sequenceNumber = reader.ReadString();
			DateTime validFrom = DateTime.FromFileTimeUtc( reader.ReadInt64() );
			DateTime validTo = DateTime.FromFileTimeUtc( reader.ReadInt64() );
			IcaoEntity issuingFir = IcaoEntity.FromBytes( reader.ReadBytes( 3 ), 0 );
			SigmetHeader header = new SigmetHeader( received, atsUnit, sequenceNumber, validFrom, validTo, issuingFir );

			IcaoEntity targetFir = IcaoEntity.FromBytes( reader.ReadBytes( 3 ), 0 );

			// Version 1 data comes back with an empty area name, since the name was merged into
			// the body when it was written.
			if( version == 1 )
			{
				string body = reader.ReadString();
				return new Sigmet( header, targetFir, string.Empty, body );
			}
			else if( version >= 2 )
			{
				string affectedAreaName = reader.ReadString();
				string body = reader.ReadString();
				return new Sigmet( header, targetFir, affectedAreaName, body );
			}

			// Reached for version 0 or below, which neither write branch handles.
			throw new NotSupportedException();
		}

		public SigmetHeader Header
		{
			get { return this.header; }
		}


		/// <summary>
		/// The Flight Information Region that this SIGMET covered.
		/// </summary>
		public IcaoEntity TargetFir
		{
			get { return this.targetFir; }
		}

		public string AffectedAreaName
		{
			get { return this.affectedAreaName; }
		}

		public string Body
		{
			get { return this.body; }
		}

		/// <summary>
		/// Splits the original body into a more elegant board with a heading and body.
		/// The heading is a nice version of the phenomenon reported, if it fails to extract,
		/// returns null.
		/// </summary>
		public static void GetFriendlyParts( string originalBody, out string decodedPhenomenon, out string decodedBody )
		{
			decodedBody = originalBody;

			int index = decodedBody.IndexOf( " FORECAST ", StringComparison.OrdinalIgnoreCase );
			if( index == -1 )
				index = decodedBody.IndexOf( " OBSERVED ", StringComparison.OrdinalIgnoreCase );

			if( index == -1 )
			{
				decodedPhenomenon = null;
				return;
			}

			decodedPhenomenon = decodedBody.Substring( 0, index );
			decodedPhenomenon = CultureInfo.InvariantCulture.TextInfo.ToTitleCase( decodedPhenomenon.ToLowerInvariant() );

			// Skips the leading space so the body starts with FORECAST or OBSERVED.
			decodedBody = decodedBody.Substring( index + 1 );
			if( char.IsLower( decodedBody, 0 ) )
				decodedBody = char.ToUpper( decodedBody[ 0 ] ) + decodedBody.Substring( 1 );
		}

		/// <summary>
		/// Retrieve any vertical geometry information included in the raw bulletin.
		/// If none can be found, returns null.
		/// </summary>
		/// <param name="defaultToSurfaceToUnlimited">If true, if the parser fails to find any hit for vertical
		/// geometry, it defaults to SFC-UNL instead of returning null.</param>
		public VerticalGeometry GetVerticalGeometry( bool defaultToSurfaceToUnlimited )
		{
			// Valid positions:
			// abbrev:	FL ###  (##M) ###M (##FT) ###FT
			// regex:	FL[0-9]{1,3}|[0-9]{1,4}M|[0-9]{1,5}FT
			// so...
			// FL170
			// FL170/240
			// FL180 AND FL270
			// SFC/FL200
			// FL020/350
			// FL90/160
			// SFC/FL180
			//ABV FL250
			//950FT-FL150
			//BLW FL130
			//FL290/FL360
			//FL190 TOP FL230
			//FL170-350
			//3500FT FL310
			//FL310-FL340
			//FL350 /FL370
			// I doubt we will be able to catch all. Regex it is then.
			string text = body.Replace( "\r\n", "\n" );
			try
			{
				VerticalGeometry geometry = null;
				// Group 1 holds flight level digits, group 2 metres and group 3 feet; SFC has no
				// group. The \b anchors apply only to SFC and to the FT alternative.
				MatchCollection m = Regex.Matches( text, @"\bSFC|FL([0-9]{1,3})|([0-9]{1,4})M|([0-9]{1,5})FT\b" );
				// Case: unbroken usage, 2 hits
				if( m.Count == 2 )
				{
					// Unbroken
					bool unbroken = m[ 1 ].Index == m[ 0 ].Index + m[ 0 ].Length + 1;

					// Besides the single-separator case, an exact " AND " between the two hits (as
					// in "FL180 AND FL270") is also accepted as a range.
					bool spaces = text.Substring( m[ 0 ].Index + m[ 0 ].Length, m[ 1 ].Index - m[ 0 ].Index - m[ 0 ].Length ) == " AND ";

					if( unbroken || spaces )
					{
						VerticalPosition vp1 = VerticalPosition.Parse( m[ 0 ].Value );
						VerticalPosition vp2 = VerticalPosition.Parse( m[ 1 ].Value );

						geometry = CorrectLowerAndUpper( vp1, vp2 );
					}
				}
				// Case: Flight level usage, 1 hit, FL followed by /.
				else if( m.Count == 1 && m[ 0 ].Value.StartsWith( "FL" ) && text.Length > m[ 0 ].Index + m[ 0 ].Value.Length && text[ m[ 0 ].Index + m[ 0 ].Value.Length ] == '/' )
				{
					// Then we search for the next whitespace and hope that we got the lvl...
					int end = text.IndexOfAny( new char[] { ' ', '\r', '\n', '\t' }, m[ 0 ].Index );
					if( end == -1 )
						end = text.Length;

					// First extract the full bit to see if it parses:
					string bit = text.Substring( m[ 0 ].Index + m[ 0 ].Length + 1, end - m[ 0 ].Index - m[ 0 ].Length - 1 );
					int i;
					if( int.TryParse( bit, NumberStyles.Integer, CultureInfo.InvariantCulture, out i ) )
					{
						VerticalPosition vp1 = VerticalPosition.Parse( m[ 0 ].Value );
						VerticalPosition vp2 = VerticalPosition.FlightLevel( i );

						geometry = CorrectLowerAndUpper( vp1, vp2 );
					}
				}
				// Case: 1 hit, with a number and a slash before it, eg. 3000/5500M.
				else if( m.Count == 1 )
				{
					bool handled = false;

					// If unit glued to the number
					if( ( m[ 0 ].Value.EndsWith( "FT" ) || m[ 0 ].Value.EndsWith( "M" ) ) )
					{
						// Check that there's a going to be a space and a slash as well:
						if( m[ 0 ].Index >= 10 && text[ m[ 0 ].Index - 1 ] == '/' )
						{
							handled = true;
							int spaceIndex = text.LastIndexOfAny( new char[] { ' ', '\r', '\n', '\t' }, m[ 0 ].Index - 2 );
							if( spaceIndex != -1 )
							{
								string bit = text.Substring( spaceIndex + 1, m[ 0 ].Index - spaceIndex - 2 );
								int i;
								if( int.TryParse( bit, NumberStyles.Integer, CultureInfo.InvariantCulture, out i ) )
								{
									VerticalPosition vp1 = VerticalPosition.Parse( m[ 0 ].Value );
									VerticalPosition vp2;
									if( m[ 0 ].Value.EndsWith( "M" ) )
										vp2 = VerticalPosition.Parse( bit + "M" );
									else
										vp2 = VerticalPosition.Altitude( i );
									geometry = CorrectLowerAndUpper( vp2, vp1 );
								}
							}
						}
					}

					// Another case, 1 hit, ABV or TOP coming before it.
					if( !handled && m[ 0 ].Index >= 2 )
					{
						int start = text.LastIndexOfAny( new char[] { ' ', '\r', '\n', '\t' }, m[ 0 ].Index - 2 );
						if( start != -1 )
						{
							string bit = text.Substring( start + 1, m[ 0 ].Index - start - 2 );
							if( bit == "ABV" )
								geometry = new VerticalGeometry( VerticalPosition.Parse( m[ 0 ].Value ), VerticalPosition.Unlimited );
							else if( bit == "TOP" || bit == "BLW" )
								geometry = new VerticalGeometry( VerticalPosition.Surface, VerticalPosition.Parse( m[ 0 ].Value ) );
							else if( text.Length > m[ 0 ].Index + m[ 0 ].Length && char.IsWhiteSpace( text, m[ 0 ].Index + m[ 0 ].Length ) || text.Length == m[ 0 ].Index + m[ 0 ].Length )
							{
								if( m[ 0 ].Index > 0 && char.IsWhiteSpace( text, m[ 0 ].Index - 1 ) )
								{
									VerticalPosition vp = VerticalPosition.Parse( m[ 0 ].Value );
									geometry = new VerticalGeometry( vp, vp );
								}
							}
						}
					}
				}

				// Only when no pattern matched does the caller's choice to fall back to surface to
				// unlimited apply.
				if( geometry == null && defaultToSurfaceToUnlimited )
					geometry = new VerticalGeometry( VerticalPosition.Surface, VerticalPosition.Unlimited );

				return geometry;
			}
			catch( Exception ex )
			{
				// Wraps any parse error with the normalised body text so the failing input shows
				// up in the exception.
				throw new Exception( text, ex );
			}
		}

		private static VerticalGeometry CorrectLowerAndUpper( VerticalPosition vp1, VerticalPosition vp2 )
		{
			// Orders by altitude computed with 0 passed in, so the lower value is always first
			// whatever order the text used.
			if( vp1.GetAltitude( 0 ) < vp2.GetAltitude( 0 ) )
				return new VerticalGeometry( vp1, vp2 );
			else
				return new VerticalGeometry( vp2, vp1 );
		}
	}
}
