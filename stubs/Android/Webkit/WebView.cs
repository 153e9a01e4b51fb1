// Part of the stand-in for the Android platform (Mono.Android): Android.Webkit.WebView. The stand-in
// has no web engine: a page is neither fetched nor shown, and no script runs. Each load still tells
// the WebViewClient that the (empty) page started and finished, as Android does once a load is done,
// so screens that wait for a page carry on.
using System.IO;
using Android.Content;
using Android.Print;

namespace Android.Webkit
{
	public class WebView : Android.Views.View
	{
		WebViewClient webViewClient;
		WebSettings settings = new WebSettings();
		string url;

		public WebView(Context context) : base(context)
		{
		}

		public WebSettings Settings
		{
			get { return settings; }
		}

		/// <summary>Always null: no page is shown, so none has a title.</summary>
		public string Title
		{
			get { return null; }
		}

		public void SetWebViewClient(WebViewClient client)
		{
			webViewClient = client;
		}

		public void SetWebChromeClient(WebChromeClient client)
		{
		}

		public void LoadUrl(string url)
		{
			Load(url);
		}

		public void LoadData(string data, string mimeType, string encoding)
		{
			Load("data:" + mimeType + "," + data);
		}

		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
		{
			Load(baseUrl ?? "about:blank");
		}

		public void Reload()
		{
			if (url != null)
				Load(url);
		}

		/// <summary>No script runs; the callback, if any, gets no value.</summary>
		public void EvaluateJavascript(string script, IValueCallback resultCallback)
		{
		}

		public PrintDocumentAdapter CreatePrintDocumentAdapter(string documentName)
		{
			return new PrintDocumentAdapter();
		}

		void Load(string url)
		{
			this.url = url;
			Post(() =>
			{
				if (webViewClient == null || this.url != url)
					return;
				webViewClient.OnPageStarted(this, url, null);
				webViewClient.OnPageFinished(this, url);
			});
		}
	}

	public sealed class WebSettings : Java.Lang.Object
	{
		internal WebSettings()
		{
			TextZoom = 100;
		}

		public bool JavaScriptEnabled { get; set; }
		public bool BuiltInZoomControls { get; set; }
		public int TextZoom { get; set; }
	}

	public interface IValueCallback
	{
		void OnReceiveValue(Java.Lang.Object value);
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
		{
		}

		public virtual void OnPageFinished(WebView view, string url)
		{
		}

		public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			return false;
		}

		public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
		{
			return null;
		}
	}

	public class WebChromeClient : Java.Lang.Object
	{
		public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result)
		{
			return false;
		}

		public virtual bool OnJsConfirm(WebView view, string url, string message, JsResult result)
		{
			return false;
		}
	}

	/// <summary>The answer a page waits for after an alert or confirm; none is ever asked here.</summary>
	public sealed class JsResult : Java.Lang.Object
	{
		JsResult()
		{
		}

		public void Confirm()
		{
		}

		public void Cancel()
		{
		}
	}

	public interface IWebResourceRequest
	{
		Android.Net.Uri Url { get; }
	}

	public class WebResourceResponse : Java.Lang.Object
	{
		public WebResourceResponse(string mimeType, string encoding, Stream data)
		{
		}
	}
}
