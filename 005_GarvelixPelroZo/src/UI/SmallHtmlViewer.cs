/*
 * Shows a short HTML page or a web address in a WebView, falling back to a centred message when
 * the view cannot be created. Commands that the DetectionClient reports go to HandleCommand, which
 * defers to the caller's UrlHandler.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using Android.Widget;
using Garvelix.PelroZo.Briefing;
using Android.Views;
using Android.OS;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A DisplayViewGroup designed to display a small set of HTML content, for example
	/// an information panel or license.
	/// </summary>
    class SmallHtmlViewer: DisplayViewGroup
    {
		WebView webView;
		DetectionClient webViewClient;

		public HandleUrlClick UrlHandler;

		/// <summary>
		/// Shorthand with showActionButton true and openUrlsInBrowser false.
		/// </summary>
		public SmallHtmlViewer(string title, string htmlOrUrl) : this(title, htmlOrUrl, true, false)
		{
		}

		public SmallHtmlViewer(string title, string htmlOrUrl, bool showActionButton, bool openUrlsInBrowser) : base(UserInterfaceHelpers.CurrentActivity)
		{
			this.Title = title;

			try
			{
				webView = new WebView(this.Context);
				webView.SetBackgroundColor(Android.Graphics.Color.White);
				webView.Settings.JavaScriptEnabled = true;

				webViewClient = new DetectionClient() { OpenUrlsInBrowser = openUrlsInBrowser };
				webViewClient.OnCommand = HandleCommand;

				webView.SetWebViewClient(webViewClient);
				webView.SetWebChromeClient(new Android.Webkit.WebChromeClient());

				Content = webView;
			}
			catch
			{
				string text = "WebView is not available on this device.";

				TextView textView = new TextView(Context);
				textView.Text = text;
				textView.TextAlignment = Android.Views.TextAlignment.Center;
				textView.Gravity = GravityFlags.Center;
				textView.SetTextColor(Android.Graphics.Color.Black);

				Content = textView;
			}

			if (htmlOrUrl != null)
			{
				// Any text starting with "http" in any case, so both http and https addresses, is
				// loaded as a URL; anything else is treated as markup.
				if (htmlOrUrl.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
				{
					SetUrl(htmlOrUrl);
				}
				else
				{
					SetHtml(htmlOrUrl);
				}
			}
		}

		private bool HandleCommand(string url)
		{
            // With no handler set, every command reports false, meaning unhandled.
            return this.UrlHandler != null && this.UrlHandler(url);
		}

		protected WebView WebView
		{
			get
			{
				return webView;
			}
		}

		public void SetUrl(string url)
		{
			// Both setters do nothing when only the fallback text is shown.
			if (webView == null) return;

			webView.LoadUrl(url);
		}

		public void SetHtml(string html)
		{
			if (webView == null) return;

			webView.LoadDataWithBaseURL(null, html, "text/html", null, null);
		}
	}
}
