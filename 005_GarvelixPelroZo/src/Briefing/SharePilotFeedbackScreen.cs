/*
 * Shows the server's airfield feedback page for one aerodrome, prefilled through its query string,
 * and refreshes that aerodrome's feedback when the page reports "done".
 */
using System;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Properties;

using Android.Graphics;
using Android.App;
using Android.Content.Res;

namespace Garvelix.PelroZo.Briefing
{
	class SharePilotFeedbackScreen : ServerPageBrowser2
	{
		ApplicationEnvironment environment;
		Aerodrome airfield;

		public SharePilotFeedbackScreen( ApplicationEnvironment environment, Aerodrome airfield ) : base( environment, false, null )
		{
			this.environment = environment;
			this.airfield = airfield;
			Title = LanguageStrings.ButtonSharePilotFeedback;

			string countryCode = environment.DataManager.GeographyManager.GetCountryCodeFromPosition( airfield.Position );
			CurrencyType currency = environment.AirfieldFeedbackManager.FindProbableCurrency( airfield.Position );
			// An undefined value from FindProbableCurrency falls back to the currency of the
			// country the aerodrome lies in.
			if ( !Enum.IsDefined( typeof( CurrencyType ), currency ) )
				currency = CurrencyInformation.GetCurrencyFromCountry( countryCode );

			// The page gets the sign-in token, so it uses the scheme of the token request (https unless the
			// local server is set).
			string server = InternetConnectivity.ServerScheme + "://" + InternetConnectivity.ServerAddress + "/ui/airfieldfeedback.aspx";
			// Every number is written in invariant culture: the position packed as a long, plus
			// the integer values of the aircraft fuel type, currency and liquid volume type.
			string url = server + "?action=submitfeedback" +
				"&position=" + EarthPosition.ConvertToLong( airfield.Position ).ToString( System.Globalization.CultureInfo.InvariantCulture ) +
				"&fueltype=" + ( (int)environment.Trip.Aircraft.FuelType ).ToString( System.Globalization.CultureInfo.InvariantCulture ) +
				"&currency=" + ( (int)currency ).ToString( System.Globalization.CultureInfo.InvariantCulture ) +
				"&lvt=" + ( (int)FormattingOptions.Default.LiquidVolumeType ).ToString( System.Globalization.CultureInfo.InvariantCulture );

			Url = url;
			UrlHandler = new UI.HandleUrlClick( HandleShareInformationUrl );
		}

		private bool HandleShareInformationUrl( string url )
		{
			// Returning true marks the link as handled; any other link returns false.
			if ( url == "done" )
			{
				environment.AirfieldFeedbackService.TriggerIndividualDownload( airfield );
				return true;
			}

			return false;
		}
	}
}
