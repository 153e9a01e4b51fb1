using System;
using System.Linq;
using Android.Content;
using Android.Print;

namespace Garvelix.PelroZo.UI
{
    internal class HtmlViewer : DisplayViewGroup
    {
        public HtmlViewer(string title, string htmlOrUrl)
        {
            this.htmlOrUrl = htmlOrUrl;
            this.Title = title;

            // Set up web view (but don't add yet)
            try
            {
                // WebView creation can throw when the system WebView is unavailable; the catch
                // then shows a text message, and webView stays null.
                this.webView = new Android.Webkit.WebView(this.Context);
                this.webView.SetBackgroundColor(Android.Graphics.Color.White);
                this.webView.Settings.BuiltInZoomControls = true;
                this.webView.Settings.JavaScriptEnabled = true;
                this.webView.SetWebViewClient(new Android.Webkit.WebViewClient());
                this.webView.SetWebChromeClient(new Android.Webkit.WebChromeClient());

                this.Content = this.webView;
            }
            catch
            {
                string reason = "WebView is not available on this device.";
                Android.Widget.TextView text = new Android.Widget.TextView(this.Context) { Text = reason, Gravity = Android.Views.GravityFlags.Center, };
                text.TextAlignment = Android.Views.TextAlignment.Center;
                text.SetTextColor(Android.Graphics.Color.Black);
                this.Content = text;
            }

            // There is no system print framework in 18 and earlier...
            if ((int)Android.OS.Build.VERSION.SdkInt >= 19 && !htmlOrUrl.StartsWith("http") && webView != null)
            {
                this.printButton = new ToolBarButton(Properties.LanguageStrings.ButtonPrint, this.OnPrintButtonClick) { Alignment = ToolBarButtonAlignment.Right };
                this.ToolBar.AddView(this.printButton);
            }

            Populate();
        }

        void OnPrintButtonClick(object sender, EventArgs e)
        {
            PrintManager printManager = (PrintManager)this.Context.GetSystemService(Context.PrintService);
            // The print job is named after the viewer title, and so is the document where the platform allows it.
            PrintDocumentAdapter printAdapter = (int)Android.OS.Build.VERSION.SdkInt >= 21
                ? this.webView.CreatePrintDocumentAdapter(this.Title)
                : this.webView.CreatePrintDocumentAdapter();
            printManager.Print(this.Title, printAdapter, new PrintAttributes.Builder().Build());
        }

        private void Populate()
        {
            // With no WebView there is nothing to load; the fallback text is already shown.
            if (this.webView == null)
                return;

            // Toggle from Url to HTML
            if (htmlOrUrl.StartsWith("http"))
                this.webView.LoadUrl(htmlOrUrl);
            else
                this.webView.LoadDataWithBaseURL(null, htmlOrUrl, "text/html", null, null);

            // For some reason the webView disappears quantum tunnels into the past (or the future) after LoadDataWithBaseURL, you need to force a Reload or the map is blank :(
            this.webView.Reload();
        }

        #region Private fields
        string htmlOrUrl;
        Android.Webkit.WebView webView;
        ToolBarButton printButton;
        #endregion
    }
}
