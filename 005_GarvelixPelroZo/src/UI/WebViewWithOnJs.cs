/*
 * Adapts WebView callbacks to the app. ChromeClient shows JavaScript alert and confirm dialogs
 * through UserInterfaceServices and completes each JsResult from the dialog's callbacks.
 * DetectionClient reports page start and finish to optional actions and answers custom-scheme
 * requests with streams from its parent's CustomSchemeRequest. It also passes command links to
 * OnCommand, sends phone and mail links to other apps and, when OpenUrlsInBrowser is set, opens
 * web links in the browser.
 */
using System;
using Android.App;
using Android.Webkit;

namespace Garvelix.PelroZo.UI
{
	class ChromeClient : WebChromeClient
	{
		public ChromeClient()
		{
		}

		public override bool OnJsAlert(WebView view, string url, string message, JsResult result)
		{
			UserInterfaceServices.Instance.ShowMessage(message, () => result.Confirm());
			// Returning true tells the WebView the dialog is handled here, so the script waits
			// until Confirm or Cancel is called.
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
		/// <summary>
		/// When true, http and https links open outside the app instead of in this view.
		/// </summary>
		public bool OpenUrlsInBrowser;
		WebViewWithScrollPreservation parent;
		public HandleUrlClick OnCommand;
		public Action PageStarted;
		public Action PageFinished;

		public DetectionClient()
		{
		}

		public DetectionClient(WebViewWithScrollPreservation parent)
		{
			this.parent = parent;
		}

		public override void OnPageFinished(WebView view, string url)
		{
			base.OnPageFinished(view, url);
			if (PageFinished != null)
			{
				PageFinished();
			}
		}

		public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
		{
			base.OnPageStarted(view, url, favicon);
			if (PageStarted != null)
			{
				PageStarted();
			}
		}

		public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
		{
			string url = request.Url.ToString();
			if (url.StartsWith("pelrozo:") && parent != null && parent.CustomSchemeRequest != null)
			{
				// Strips the 8-character "pelrozo:" prefix; the rest names the resource the host
				// provides.
				string resource = url.Substring(8);
				CustomSchemeResourceProvider provider = parent.CustomSchemeRequest(resource);

				// With no provider, the request falls through to normal loading.
				if (provider != null)
				{
					return new WebResourceResponse(provider.ContentType, "binary", provider.GetStream());
				}
			}
			
			return base.ShouldInterceptRequest(view, request);
		}

		public override bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			if (url.StartsWith("ios:", StringComparison.InvariantCultureIgnoreCase))
			{
				string command = url.Substring(4);
				// An unhandled command, or a missing handler, falls through to the base behaviour.
				if (OnCommand != null && OnCommand(command))
				{
					return true;
				}
			}
			else if (url.StartsWith("tel:", StringComparison.InvariantCultureIgnoreCase) ||
					url.StartsWith("mailto:", StringComparison.InvariantCultureIgnoreCase))
			{
				// A failed launch is ignored, yet the link is still reported as handled so the
				// WebView does not load it.
				try
				{
					Android.Content.Intent i = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(url));
					UserInterfaceHelpers.CurrentActivity.StartActivity(i);
				}
				catch
				{
				}

				return true;
			}
			else if (OpenUrlsInBrowser)
			{
				if (url.StartsWith("http:", StringComparison.InvariantCultureIgnoreCase) ||
					url.StartsWith("https:", StringComparison.InvariantCultureIgnoreCase))
				{
					try
					{
						Android.Content.Intent i = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(url));
						UserInterfaceHelpers.CurrentActivity.StartActivity(i);
					}
					catch
					{
					}

					return true;
				}
			}

			return base.ShouldOverrideUrlLoading(view, url);
		}
	}
}
