/*
 * Shows a server web page inside a progress screen. When the screen appears, it first fetches a UI
 * token from the server, parses it as a GUID and appends it to the page URL; only then does it
 * create the WebView and load the page. Each stage that fails ends the progress display with an
 * error message, and a device without a working WebView gets centred placeholder text instead. The
 * loaded page's title replaces the waiting title.
 */
using System;
using System.Text;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Webkit;

namespace Garvelix.PelroZo.Briefing
{
	internal delegate bool HandleUrlClick(string url);

	internal class ServerPageBrowser2 : ProgressViewController
	{
		private ApplicationEnvironment environment;
		private string url;
		private WebView webBrowser;
		public UI.HandleUrlClick UrlHandler;

		public ServerPageBrowser2(ApplicationEnvironment environment, bool closeButton, string url)
		{
			this.environment = environment;
			this.Url = url;

			this.Title = LanguageStrings.StatusPleaseWait;
		}

		public string Url
		{
			get { return url; }
			set { url = value; }
		}

		public override async void OnAppearing()
		{
			base.OnAppearing();

			Status = "Preparing...";

			// Do as much as we can before we display the web page
			string cookieUrl = InternetConnectivity.GetUrlForApi("Login/GetUICookie");
			ServerQuery query = new ServerQuery(cookieUrl, null);
			ServerQueryFinishedEventArgs queryResult;
			try
			{
				queryResult = await query.ExecuteAsync(environment.InternetConnectivity, true);
			}
			catch
			{
				ShowFinishedWithError("Unable to proceed.");
				return;
			}

			string identifier = Encoding.UTF8.GetString(queryResult.DownloadedBytes);
			Guid guid;
			try
			{
				// The token may arrive as a quoted JSON string, so surrounding quotes are
				// stripped. A body of just two quotes is left unchanged and then fails to parse.
				if (identifier.StartsWith("\"") && identifier.EndsWith("\"") && identifier.Length > 2)
					identifier = identifier.Substring(1, identifier.Length - 2);
				guid = new Guid(identifier);
			}
			catch
			{
				ShowFinishedWithError(string.Format(LanguageStrings.NoticeWebDataCorruption, "token"));
				return;
			}

			string url = Url;
			// The token is added with an ampersand when the URL already has a query and with a
			// question mark otherwise. For example, LogSummary?distanceType=1 becomes
			// LogSummary?distanceType=1&uiguid= followed by the GUID.
			if (url.IndexOf('?') != -1)
				url = url + "&uiguid=" + guid.ToString();
			else
				url = url + "?uiguid=" + guid.ToString();

			this.CreateWebBrowser(url);
			ShowFinishedWithSuccess(string.Empty);
		}

		private void CreateWebBrowser(string url)
		{
			try
			{
				webBrowser = new WebView(Context);
				webBrowser.SetBackgroundColor(global::Android.Graphics.Color.White);
				webBrowser.Settings.JavaScriptEnabled = true;
				DetectionClient client = new DetectionClient();
				// UrlHandler is copied into the client here, so it must be assigned before the
				// page is created; any later assignment is not seen.
				client.OnCommand = UrlHandler;
				webBrowser.SetWebViewClient(client);
				webBrowser.SetWebChromeClient(new ChromeClient());
				// PageFinished is hooked up before LoadUrl so the first load is not missed.
				client.PageFinished += this.OnWebViewPageFinished;
				webBrowser.LoadUrl(url);
				Content = webBrowser;
			}
			catch
			{
				// Web view not available, either because it's not compatible with the device or because the webkit component is not installed
				string text = "WebView is not available on this device.";
				TextView placeholderTextView = new TextView(Context) { Text = text, Gravity = GravityFlags.Center, TextAlignment = TextAlignment.Center };
				placeholderTextView.SetTextColor(global::Android.Graphics.Color.Black);
				Content = placeholderTextView;
			}
		}

		void OnWebViewPageFinished()
		{
			if (webBrowser.Title != null && webBrowser.Title.Length > 0)
				Title = webBrowser.Title;

			if (Content != webBrowser)
			{
				ShowFinishedWithSuccess(string.Empty);
			}
		}

        /// <summary>
        /// Null until CreateWebBrowser has constructed the view, so callers must check it before
        /// use.
        /// </summary>
        public WebView WebView
        {
            get { return webBrowser; }
        }
    }
}
