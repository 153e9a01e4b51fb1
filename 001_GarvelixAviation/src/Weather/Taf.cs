/*
 * Builds a forecast record from raw TAF text. Parse locates the station, issue time and validity
 * period, and returns null unless it finds all three. The stored text has NULs removed and is
 * trimmed, and a leading timestamp line is dropped when one parses. Full decoding runs lazily
 * through Decode, and ShouldDiscard ages a forecast out by its validity end.
 */
using System;
using System.Globalization;

namespace Garvelix.Aviation.Weather
{
	public class Taf
	{
		IcaoEntity entity;
		DateTime forecast;
		DateTime fromDate;
		DateTime toDate;
		string rawBulletin;

		TafDecode decode;

		/// <summary>
		/// Private, so instances come only from Parse, which has already checked every value.
		/// </summary>
		private Taf( IcaoEntity entity, DateTime forecast, DateTime fromDate, DateTime toDate, string rawBulletin )
		{
			this.entity = entity;
			this.forecast = forecast;
			this.fromDate = fromDate;
			this.toDate = toDate;
			this.rawBulletin = rawBulletin;
		}

		/// <summary>
		/// Parses a TAF raw bulletin. Returns null if the station, issue time or validity period cannot be found.
		/// </summary>
		/// <param name="rawBulletin">Raw TAF formatted bulletin to parse.</param>
		public static Taf Parse( string rawBulletin )
		{
			if( rawBulletin.IndexOf( '\0' ) != -1 )
				rawBulletin = rawBulletin.Replace( "\0", string.Empty );

			rawBulletin = rawBulletin.Trim();

			IcaoEntity entity = null;
			DateTime bulletinIssueDateTime = DateTime.MinValue;
			DateTime fromDate = DateTime.MinValue;
			DateTime toDate = DateTime.MinValue;
			int position = 0;
			string token = "";

			// Looks for an optional first line "yyyy/MM/dd HH:mm" followed by CRLF. It needs more
			// than 18 characters so that something remains after that line.
			if( rawBulletin.Length > 16 + 2 )
			{
				if( rawBulletin[ 16 ] == '\r' && rawBulletin[ 17 ] == '\n' )
				{
					string rawBulletinIssueDateTime = rawBulletin.Substring( 0, 16 );
					if( DateTime.TryParseExact(
						rawBulletinIssueDateTime,			// string to parse
						"yyyy/MM/dd HH:mm",					// format
						CultureInfo.InvariantCulture,		// formatprovider
						DateTimeStyles.None, out bulletinIssueDateTime ) )
					{
						bulletinIssueDateTime = DateTime.SpecifyKind( bulletinIssueDateTime, DateTimeKind.Utc );
						// The timestamp line is dropped only when it parses. Otherwise the text is
						// kept whole and the issue time must come from a DDHHMMZ token.
						rawBulletin = rawBulletin.Substring( 16 + 2 );
					}
					else
						bulletinIssueDateTime = DateTime.MinValue;
				}
			}

			// Tokens are scanned until all four values are known or an empty token ends the text.
			// Each value keeps the first match found; later matches are ignored.
			do
			{
				token = SigmetHeader.GetNextToken( rawBulletin, ref position );
				if( token.Length == 0 )
					break;

				if( token.Length == 4 && entity == null )
				{
					if( IcaoEntity.IsValidIdentifier( token ) )
						entity = IcaoEntity.GetIcaoEntity( token );
				}

				if( bulletinIssueDateTime == DateTime.MinValue && token.Length == 7 &&
					char.IsDigit( token, 0 ) && char.IsDigit( token, 1 ) && char.IsDigit( token, 2 ) &&
					char.IsDigit( token, 3 ) && char.IsDigit( token, 4 ) && char.IsDigit( token, 5 ) &&
					token[ 6 ] == 'Z' )
				{
					bulletinIssueDateTime = MetarDecode.ParseWeatherReportMonthHourMinute( token.Substring( 0, token.Length - 1 ) );
				}

				if( fromDate == DateTime.MinValue && toDate == DateTime.MinValue && token.Length == 9 &&
					char.IsDigit( token, 0 ) && char.IsDigit( token, 1 ) && char.IsDigit( token, 2 ) &&
					char.IsDigit( token, 3 ) && token[ 4 ] == '/' && char.IsDigit( token, 5 ) &&
					char.IsDigit( token, 6 ) && char.IsDigit( token, 7 ) && char.IsDigit( token, 8 ) )
				{
					int fromDay = int.Parse( token.Substring( 0, 2 ) );
					int fromHour = int.Parse( token.Substring( 2, 2 ) );
					int toDay = int.Parse( token.Substring( 5, 2 ) );
					int toHour = int.Parse( token.Substring( 7, 2 ) );
					// An hour of 24 becomes 00 on the next day, wrapping by the length of the
					// issue month. For example, 3018/3024 in a 30-day month gives an end of day 1,
					// hour 0.
					if( fromHour == 24 )
					{
						fromDay++;
						if( fromDay > DateTime.DaysInMonth( bulletinIssueDateTime.Year, bulletinIssueDateTime.Month ) )
							fromDay = 1;
						fromHour = 0;
					}
					if( toHour == 24 )
					{
						toDay++;
						if( toDay > DateTime.DaysInMonth( bulletinIssueDateTime.Year, bulletinIssueDateTime.Month ) )
							toDay = 1;
						toHour = 0;
					}

					// After the rollover, this rejects hours from 25 to 99 and days of 0 or above
					// 31.
					if( fromHour >= 0 && fromHour <= 24 && toHour >= 0 && toHour <= 24 &&
						fromDay >= 1 && fromDay <= 31 && toDay >= 1 && toDay <= 31 )
					{
						// TafDecode.GetForwardDateTime resolves each day and hour against the
						// issue time.
						fromDate = TafDecode.GetForwardDateTime( bulletinIssueDateTime, fromDay, fromHour );
						toDate = TafDecode.GetForwardDateTime( bulletinIssueDateTime, toDay, toHour );
					}
				}

				if( entity != null && bulletinIssueDateTime != DateTime.MinValue && fromDate != DateTime.MinValue && toDate != DateTime.MinValue )
					break;
			}
			while( true );

			if( entity != null && bulletinIssueDateTime != DateTime.MinValue && fromDate != DateTime.MinValue && toDate != DateTime.MinValue )
				return new Taf( entity, bulletinIssueDateTime, fromDate, toDate, rawBulletin );

			return null;
		}

		public IcaoEntity Entity
		{
			get { return this.entity; }
		}

		public DateTime Forecast
		{
			get { return this.forecast; }
		}

		public DateTime FromDate
		{
			get { return this.fromDate; }
		}

		public DateTime ToDate
		{
			get { return this.toDate; }
		}

		public string RawBulletin
		{
			get { return this.rawBulletin; }
		}

		public override string ToString()
		{
			return RawBulletin;
		}

		/// <summary>
		/// Decodes the Taf and returns an object containing the information extracted from it.
		/// </summary>
		public TafDecode Decode
		{
			get
			{
				// The lock object is static, so every instance shares it and only one decode runs
				// at a time across all forecasts.
				lock( decodeSync )
				{
					if( decode == null )
					{
						decode = new TafDecode();
						try
						{
							// If HydrateFrom throws, the partly filled decode is still cached and
							// returned on every later call, unless a debugger is attached.
							decode.HydrateFrom( this, rawBulletin );
						}
						catch
						{
							if( System.Diagnostics.Debugger.IsAttached )
								throw;
						}
					}
				}
				return decode;
			}
		}

		public bool ShouldDiscard()
		{
			// This is true from one hour after the validity end onward.
			return ( DateTime.UtcNow - ToDate ).TotalHours >= 1;
		}

		private static object decodeSync = new object();
	}
}
