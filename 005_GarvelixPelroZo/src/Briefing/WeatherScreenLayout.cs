/*
 * Hosts one web view that fills the whole group and lets callers reach it. The constructor creates
 * the view, fixes text zoom on newer SDKs, enables scripts and sets a chrome client before adding
 * it as the only child. Measuring claims the full offered size, and layout gives the web view all
 * of it.
 */
using System.Drawing;

using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;

using Garvelix.Aviation.Weather;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	class WeatherScreenLayout : ViewGroup
	{
		ApplicationEnvironment environment;
		WeatherWarningOptions weatherOptions;
		WebViewWithScrollPreservation webView;

		public WeatherScreenLayout(ApplicationEnvironment environment, WeatherWarningOptions weatherOptions, UI.HandleUrlClick onCommand)
			: base (UserInterfaceHelpers.CurrentActivity)
		{
			this.environment = environment;
			this.weatherOptions = weatherOptions;

			// setup the webview
			webView = new WebViewWithScrollPreservation (Context, onCommand);

			// Text zoom is pinned only on SDK level 14 or above; older devices keep their default
			// text scaling.
			if ((int) Build.VERSION.SdkInt >= 14)
				webView.Settings.TextZoom = 100;

			// allow JS scripts
			webView.Settings.JavaScriptEnabled = true;

			// some urls call scripts to open windows or display alerts
			// override default behaviour by setting a WebChromeClient
			webView.SetWebChromeClient (new WebChromeClient ());

			AddView (webView);
		}

		protected override void OnLayout (bool changed, int l, int t, int r, int b)
		{
			var wd = r-l;
			var ht = b-t;
			// Child bounds are relative to this group, so edges 10, 20, 330, 500 give the web view
			// 0, 0, 320, 480.
			var subBounds = new Rectangle (0, 0, wd, ht);
			webView.Layout (subBounds);
		}

		protected override void OnMeasure (int widthMeasureSpec, int heightMeasureSpec)
		{
			// The spec mode is ignored, so the group always takes the full offered size.
			int wd = MeasureSpec.GetSize (widthMeasureSpec);
			int ht = MeasureSpec.GetSize (heightMeasureSpec);

			for (int i = 0; i < ChildCount; ++i) {
				var child = GetChildAt (i);
				MeasureChild (child, widthMeasureSpec, heightMeasureSpec);
			}

			SetMeasuredDimension (wd, ht);
		}

		public WebViewWithScrollPreservation WebView {
			get { return webView; }
		}
	}
}
