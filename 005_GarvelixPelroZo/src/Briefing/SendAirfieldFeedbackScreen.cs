/*
 * Shows the server's airfield feedback form in a browser screen. The form's URL is built before
 * the base class is constructed, from the airfield position, the trip aircraft's fuel type and the
 * user's liquid volume unit. When the page sends "done", fresh feedback for that airfield is
 * downloaded.
 */
using System.Drawing;
using System.Windows.Forms;
using Garvelix.PelroZo.UI;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// For report airfield feedback. Create a new instance of this screen when
	/// requested, and dispose of it when finished.
	/// </summary>
	internal class SendAirfieldFeedbackScreen : ServerPageBrowser, IDesiredPCWindowSize
	{
		Aerodrome airfield;
		ApplicationEnvironment environment;

		public SendAirfieldFeedbackScreen(Aerodrome airfield, ApplicationEnvironment environment)
			: base(environment, true, GetUrl(airfield, environment))
		{
			this.airfield = airfield;
			this.environment = environment;
		}

		public override Size GetDesiredFloatingSize(WindowShowMethod showMethod)
		{
			// The floating window size is given in millimetres and turned into scaled pixels, so
			// it is the same physical size at any display density.
			return new Size((int)ScaledRendering.MM(150), (int)ScaledRendering.MM(200));
		}

		protected override void OnWebViewCommand(string command, string parameters, PointF point)
		{
			if (command == "done")
			{
				// Both feedback sources are refreshed for this airfield only, so the user's new
				// report can appear without a full download.
				this.environment.AirfieldFeedbackService.TriggerIndividualDownload(this.airfield);
				this.environment.AirfieldExtendedFeedbackDownloader.TriggerIndividualDownload(this.airfield, true);
			}
		}

		private static string GetUrl(Aerodrome airfield, ApplicationEnvironment environment)
		{
			// Numbers are formatted with the invariant culture, so the URL does not change with
			// the device's locale.
			string url = InternetConnectivity.GetUrlForApi("AirfieldFeedbackUI/" + EarthPosition.ConvertToLong(airfield.Position).ToString(System.Globalization.CultureInfo.InvariantCulture) + "/SubmitUser?FuelType=" + ((int)environment.Trip.Aircraft.FuelType).ToString(System.Globalization.CultureInfo.InvariantCulture) + "&LiquidVolumeType=" + ((int)FormattingOptions.Default.LiquidVolumeType).ToString(System.Globalization.CultureInfo.InvariantCulture));
			// The aircraft name is added only for a real aircraft, and it is URL-encoded because
			// it is free text.
			if (!environment.Trip.Aircraft.IsPlaceholder)
				url += "&LandingAircraft=" + InternetConnectivity.UrlEncode(environment.Trip.Aircraft.Name);
			return url;
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.SendFeedback);
		}
	}
}
