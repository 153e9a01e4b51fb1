/*
 * Shows a given HTML string under a title in a web view with built-in zoom controls, loading it as
 * UTF-8 text with no base URL.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Android.Graphics;

namespace Garvelix.PelroZo.UI
{
	internal class SimpleHtmlViewer : DisplayViewGroup
	{
		public SimpleHtmlViewer(Context context, string title, string html)
			: base(context)
		{
			this.Title = title;
			WebView webView = new WebView(context);
			webView.Settings.BuiltInZoomControls = true;
			this.Content = webView;
			webView.LoadDataWithBaseURL(null, html, "text/html", "UTF-8", null);
		}
	}
}
