using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Web.WebView2.Core;

using Garvelix.Aviation;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo
{
    internal class ServerPageBrowser : SimpleWebViewController
    {
        ApplicationEnvironment environment;

        string url;
        IndefiniteProgressControl spinner;

        public ServerPageBrowser(ApplicationEnvironment environment, bool closeButton, string url)
        {
            this.environment = environment;
            this.url = url;
            Title = LanguageStrings.StatusPleaseWait;
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// async void, so nothing awaits this method. All failures must be shown inside it, and the
        /// two catch blocks do that by replacing the spinner with an error page.
        /// </summary>
        public override async void OnAppearing()
        {
            base.OnAppearing();

            ReplaceWebViewWithSpinningOrb();

            string authenticationUrl = InternetConnectivity.GetUrlForApi("Login/GetUICookie");
            ServerQuery query = new ServerQuery(authenticationUrl, null);

            ServerQueryFinishedEventArgs result;
            try
            {
                result = await query.ExecuteAsync(environment.InternetConnectivity, true);
            }
            catch
            {
                ReplaceSpinningOrbWithError("Failed to connect to server.");
                return;
            }

            // Assumes the request returned a result with downloaded bytes. Only an exception
            // thrown from ExecuteAsync is caught above.
            string response = System.Text.Encoding.UTF8.GetString(result.DownloadedBytes);

            Guid uiToken;
            try
            {
                // The token may come back as a JSON string in quotes, and these are stripped
                // before parsing. The Length > 2 test stops a bare `""` from becoming an empty
                // string here.
                if (response.StartsWith("\"") && response.EndsWith("\"") && response.Length > 2)
                {
                    response = response.Substring(1, response.Length - 2);
                }
                // Anything that is not a GUID throws, and this is reported as corrupt token data.
                uiToken = new Guid(response);
            }
            catch
            {
                ReplaceSpinningOrbWithError(string.Format(LanguageStrings.NoticeWebDataCorruption, "token"));
                return;
            }

            string url = this.Url;
            // The token is appended with '&' if the page URL already has a query string, and with
            // '?' otherwise.
            if (url.IndexOf('?') != -1)
            {
                url = url + "&uiguid=" + uiToken.ToString();
            }
            else
            {
                url = url + "?uiguid=" + uiToken.ToString();
            }

            // Add culture
            url = url + "&culture=" + (LanguageStrings.Culture?.Name ?? "en-GB");

            // The navigation handler must be attached before LoadUrl, so that the spinner is
            // removed when the page finishes.
            ReplaceSpinningOrbWithWebView();
            LoadUrl(url);
        }

        private void ReplaceSpinningOrbWithError(string errorMessage)
        {
            // The error page also goes through navigation completion, which removes the spinner
            // and shows the web view.
            ReplaceSpinningOrbWithWebView();
            Title = "Error";
            string html = HtmlOutput.CreateHtmlDocument(HtmlParts.GenerateEmpty(errorMessage), false);
            LoadHtmlString(html, false, false);
        }

        private void ReplaceSpinningOrbWithWebView()
        {
            // Each call adds another subscription. The handler itself copes with running more than
            // once, because it checks whether spinner is null.
            WebView.NavigationCompleted += OnNavigationCompleted;
        }

#if __ANDROID__
        private void ReplaceWebViewWithSpinningOrb()
        {
            // The page stays hidden until it has loaded.
            WebView.Visibility = Android.Views.ViewStates.Invisible;
        }

        private void OnNavigationCompleted(object sender, EventArgs e)
        {
            WebView.Visibility = Android.Views.ViewStates.Visible;

            // The screen title follows the loaded document.
            this.Title = WebView.Title;
        }
#else
        private void ReplaceWebViewWithSpinningOrb()
        {
            WebView.Visible = false;
            // Reading Handle forces the native control to be created while it is still hidden.
            IntPtr h = WebView.Handle; // Force creation

            spinner = new IndefiniteProgressControl()
            {
                Anchor = AnchorStyles.None,
                State = ProgressControlState.AnimatingLogo
            };
            this.Controls.Add(spinner);

            int diam = (int)ScaledRendering.MM(15);
            // The spinner is 15 mm across and centred in the client area. Its Anchor of None keeps
            // it centred when the control is resized.
            spinner.Bounds = new Rectangle(ClientRectangle.X + ClientRectangle.Width / 2 - diam / 2, ClientRectangle.Y + ClientRectangle.Height / 2 - diam / 2, diam, diam);
        }

        private void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (spinner != null)
            {
                spinner.Dispose();
                spinner = null;
                WebView.Visible = true;
            }

            // The screen title follows the loaded document. This replaces "please wait", and also
            // replaces "Error" after an error page loads.
            this.Title = WebView.CoreWebView2.DocumentTitle;
        }
#endif
    }
}
