/*
 * Shows a given HTML string on a titled web view screen and can add a print button that sends the
 * web view's content to the Android print service.
 */
using System;
using Android.Content;
using Android.Print;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Analysis
{
	class RawHtmlScreen : SimpleWebViewController
	{
		private string html;

		public RawHtmlScreen (string title, string html, bool showPrintButton)
		{
			this.html = html;
			Title = title;
			if (showPrintButton)
			{
				RightButton = new TableViewButton(LanguageStrings.ButtonPrint, OnPrintButtonClick);
			}
		}

		private void OnPrintButtonClick(object sender, EventArgs e)
		{
			PrintManager printManager = (Android.Print.PrintManager) Context.GetSystemService(Context.PrintService);
			// The overload that takes a title needs API level 21, so earlier levels fall back to
			// the parameterless one.
			PrintDocumentAdapter printAdapter = (int)Android.OS.Build.VERSION.SdkInt >= 21 ? WebView.CreatePrintDocumentAdapter(Title) : WebView.CreatePrintDocumentAdapter();
			printManager.Print(Title, printAdapter, new PrintAttributes.Builder().Build());
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			// The HTML is loaded each time the screen appears, not in the constructor.
			LoadHtmlString(html, false, false);
		}
	}
}
