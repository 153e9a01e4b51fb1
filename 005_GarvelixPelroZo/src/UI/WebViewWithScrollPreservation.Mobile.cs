using System;
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using Garvelix.PelroZo.Briefing;
using Android.Views;
using Android.OS;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Handles a WebView with restoring scroll position control.
	/// </summary>
	class WebViewWithScrollPreservation : WebView
	{
		private	int scrollY;
		private bool restoreScrollPosition;

		public WebViewWithScrollPreservation(Context context, HandleUrlClick onCommand)
			: base(context)
		{
			this.SetBackgroundColor(Android.Graphics.Color.White);

			webViewClient = new DetectionClient(this) {
				OnCommand = onCommand,
				PageFinished = OnPageFinished
			};

			this.SetWebViewClient(webViewClient);
		}

		DetectionClient webViewClient;

		/// <summary>
		/// Serves the page's "pelrozo:" requests (see DetectionClient.ShouldInterceptRequest).
		/// </summary>
		public HandleCustomSchemeRequest CustomSchemeRequest { get; set; }

		public bool OpenUrlsInBrowser
		{
			get { return webViewClient.OpenUrlsInBrowser; }
			set { webViewClient.OpenUrlsInBrowser = value; }
		}

		/// <summary>
		/// Raised each time a page has finished loading.
		/// </summary>
		public event EventHandler NavigationCompleted;

		private void OnPageFinished()
		{
			NavigationCompleted?.Invoke(this, EventArgs.Empty);

			// There is nothing to restore at the top of the page, and ScrollY can only be set from
			// API level 14.
			if (this.restoreScrollPosition && (int)Android.OS.Build.VERSION.SdkInt >= 14 && this.scrollY != 0)
			{
				// Defer while UI settles down.
				PostDelayed(() =>
					{
						// Set after a 50 ms delay because directly after the load the new content
						// may not be laid out yet, and the scroll would not take effect.
						this.ScrollY = this.scrollY;
					}, 50);
			}
		}

		public void SaveScrollPosition()
		{
			this.scrollY = this.ScrollY;
		}

		/// <summary>
		/// The position has to be saved before the load starts, because loading resets the scroll.
		/// </summary>
		public void LoadHtmlString(string html, bool saveScrollPosition, bool restoreScrollPosition)
		{
			if (saveScrollPosition)
			{
				this.scrollY = this.ScrollY;
			}

			this.restoreScrollPosition = restoreScrollPosition;

			try
			{
				// A null base URL gives the page no origin of its own; if loading throws, a blank
				// page is shown instead.
				LoadDataWithBaseURL(null, html, "text/html", "UTF-8", null);
			}
			catch
			{
				LoadUrl("about:blank");
			}
		}

		public void PopulateWithHtml(string html)
		{
			LoadHtmlString(html, true, true);
		}

		/// <summary>
		/// The window that shows the view (the host's first window), for a desktop menu opened from its page.
		/// </summary>
		public static implicit operator System.Windows.Forms.Control(WebViewWithScrollPreservation view)
		{
			return System.Windows.Forms.Application.OpenForms[0];
		}

		
	}


#if false // Second copies of ChromeClient and DetectionClient (WebViewWithOnJs.cs), out of the build: the view uses those.
	class ChromeClient : Android.Webkit.WebChromeClient
    {
		public ChromeClient() : base() { }

		public override bool OnJsAlert(WebView view, string url, string message, JsResult result)
		{
			UserInterfaceServices.Instance.ShowMessage(message, () => result.Confirm());

			return true;
		}

		public override bool OnJsConfirm(WebView view, string url, string message, JsResult result)
		{
			UserInterfaceServices.Instance.ShowYesNo(message, () => result.Confirm(), () => result.Cancel());

			return true;
		}
	}

	class DetectionClient : WebViewClient
	{
		public bool OpenUrlsInBrowser;
		public HandleUrlClick OnCommand;
		public Action PageFinished;

		public DetectionClient() : base() { }

		public override void OnPageFinished(WebView view, string url)
		{
			base.OnPageFinished(view, url);

			if (this.PageFinished != null)
			{
				PageFinished();
			}
		}

		/// <summary>
		/// Returning true stops the WebView from navigating. "ios:" commands are only marked
		/// handled when the handler accepts them; otherwise they drop through to the default
		/// behaviour.
		/// </summary>
		public override bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			// Handle ios: commands.
			if (url.StartsWith("ios:", StringComparison.InvariantCultureIgnoreCase))
			{
				string command = url.Substring(4);
				if (this.OnCommand != null && this.OnCommand(command))
				{
					// Handled.
					return true;
				}
			}
			// Handle tel: and mailto: handlers.
			else if (url.StartsWith("tel:", StringComparison.InvariantCultureIgnoreCase) ||
				url.StartsWith("mailto:", StringComparison.InvariantCultureIgnoreCase))
			{
				try
				{
					// Launch failures, such as no app being available, are ignored, and the link
					// still counts as handled so the WebView does not try to open it.
					Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(url));
					UserInterfaceHelpers.CurrentActivity.StartActivity(intent);
				}
				catch
				{
					// Ignore errors.
				}
				return true;
			}
			// Handle general external URLs.
			else if (this.OpenUrlsInBrowser && 
				(url.StartsWith("http:", StringComparison.InvariantCultureIgnoreCase) || url.StartsWith("https:", StringComparison.InvariantCultureIgnoreCase)))
			{
				try
				{
					Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(url));
					UserInterfaceHelpers.CurrentActivity.StartActivity(intent);
				}
				catch
				{
					// Ignore errors.
				}
				return true;
			}

			return base.ShouldOverrideUrlLoading(view, url);
		}
	}
#endif
}
