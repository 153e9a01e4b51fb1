/*
 * Two screens that load server web pages through ServerPageBrowser2: one for updating the logbook,
 * one for the log summary with a print button. Each subclass only picks the API path and sets up
 * its title, window or toolbar. The base class creates the WebView asynchronously, so printing
 * must cope with it not existing yet.
 */
using System;
using Android.Print;
using Android.Runtime;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Garvelix.Aviation;
using System.Globalization;

namespace Garvelix.PelroZo.Analysis
{
	/// <summary>Screen containing the web page that allows updating the digital logbook</summary>
	internal class LogbookScreen : ServerPageBrowser2
	{
		private ApplicationEnvironment environment;

		public LogbookScreen(ApplicationEnvironment environment)
			: base(environment, false, InternetConnectivity.GetUrlForApi("Logbook"))
		{
			this.environment = environment;
			this.Title = LanguageStrings.ButtonUpdateDigitalLogbook;
		}
		
		/// <summary>
		/// Sets the window to resize when the soft keyboard opens, before the base class starts
		/// loading, so the page's input fields are shrunk into view rather than covered. The
		/// interface object must be an Activity or the cast throws.
		/// </summary>
		public override void OnAppearing()
		{
			((Activity)environment.Interface).Window.SetSoftInputMode(SoftInput.AdjustResize);
			base.OnAppearing();
		}
	}

	internal class LogSummary : ServerPageBrowser2
	{
		private ApplicationEnvironment environment;
		private ToolBarButton printButton;

		/// <summary>
		/// The distance unit is sent as the enum's integer value, formatted with the invariant
		/// culture so the digits never depend on the device locale.
		/// </summary>
		public LogSummary(ApplicationEnvironment environment)
			: base(environment, false, InternetConnectivity.GetUrlForApi("LogSummary?distanceType=" + ((int) FormattingOptions.Default.DistanceType).ToString(CultureInfo.InvariantCulture)))
		{
			this.environment = environment;
			// PrintManager exists only from API level 19, so older devices get no print button.
			if (((int) Build.VERSION.SdkInt) >= 19) // KitKat
			{
				printButton = new ToolBarButton(LanguageStrings.ButtonPrint, OnPrintButtonClick);
				printButton.Alignment = ToolBarButtonAlignment.Right;
				this.ToolBar.AddView(printButton);
			}
		}

		private void OnPrintButtonClick(object sender, EventArgs e)
		{
			if (WebView == null)
				return;

			PrintManager printManager = (PrintManager) this.Context.GetSystemService(Context.PrintService);
			// From API level 21 the adapter overload takes a document name, here taken from a
			// language string; older levels use the overload without a name.
			PrintDocumentAdapter containerForPrint = ((int) Build.VERSION.SdkInt) >= 21 ? WebView.CreatePrintDocumentAdapter(LanguageStrings.ButtonViewAllFlightTimes) : WebView.CreatePrintDocumentAdapter();
			string jobName = "SkyDemon Log Summary";
			printManager.Print(jobName, containerForPrint, new PrintAttributes.Builder().Build());
		}
	}
}
