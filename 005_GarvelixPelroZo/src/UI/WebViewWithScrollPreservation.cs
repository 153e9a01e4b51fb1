/*
 * Wraps WebView2 so callers can load HTML or a URL at any time: loads requested before the core
 * exists are stored and replayed once initialization succeeds. NavigationStarting splits "ios:"
 * URIs into a command and decoded parameters and passes them to HtmlCommandHandler on a later
 * message-loop turn. WebResourceRequested answers "pelrozo:" requests with the stream that
 * CustomSchemeRequest provides. LoadString can read the current scroll offset and inject a script
 * that restores it after the new page loads.
 */
using System;
using System.Globalization;

using System.Web;

using System.Windows.Forms;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace Garvelix.PelroZo.UI.Primitives
{
    /// <summary>
    /// A WebView2 that queues loads requested before the core is ready and routes "ios:"
    /// navigations to HtmlCommandHandler. It also sends outside http(s) links to the system and
    /// serves "pelrozo:" requests through CustomSchemeRequest. This is the desktop form; the
    /// Android program uses Garvelix.PelroZo.UI.WebViewWithScrollPreservation
    /// (WebViewWithScrollPreservation.Mobile.cs).
    /// </summary>
    internal class WebViewWithScrollPreservation : WebView2
    {
        /// <summary>
        /// If both are set when the core becomes ready, only pendingHtml is loaded.
        /// </summary>
        private string pendingHtml;
        private string pendingUrl;

        public WebViewWithScrollPreservation()
        {
            Dock = DockStyle.Fill;

            CoreWebView2InitializationCompleted += OnCoreWebView2InitializationCompleted;
            NavigationStarting += OnNavigationStarting;
        }

        public HandleHtmlCommand HtmlCommandHandler { get; set; }

        public HandleCustomSchemeRequest CustomSchemeRequest { get; set; }

        private void OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            if (e.Uri.StartsWith("ios:"))
            {
                string command = e.Uri.Substring(4);
                string parameters = string.Empty;

                // Example: "ios:open(a%20b)" gives command "open" and parameters "a b". Without
                // both a "(" and a trailing ")", the whole rest is the command and the parameters
                // stay empty.
                if (command.EndsWith(")") && command.IndexOf('(') != -1)
                {
                    parameters = command.Substring(command.IndexOf('(') + 1);
                    parameters = parameters.Substring(0, parameters.Length - 1);
                    parameters = HttpUtility.UrlDecode(parameters);

                    command = command.Substring(0, command.IndexOf('('));
                }

                // Cancelled so the page does not change; the command only goes to the handler.
                e.Cancel = true;

                // Messing about with the mouse cursor inside the navigation event can result 
                // in nasty exceptions being thrown. So instead we fire the event sometime in the future.
                BeginInvoke(new EventHandler(delegate
                {
                    // The handler is checked when the deferred call runs, so a handler set or
                    // cleared in the meantime is the one that counts.
                    if (HtmlCommandHandler != null)
                    {
                        HtmlCommandHandler(
                            command,
                            parameters,
                            PointToClient(Cursor.Position));
                    }
                }));
            }
            else if (e.Uri.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) || e.Uri.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
            {
                // Addresses containing these host texts load inside the view; every other http(s)
                // address is cancelled here and opened by the system.
                if (e.Uri.IndexOf("localhost") != -1 || e.Uri.IndexOf(".nav-planner.example", StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    return;
                }

                e.Cancel = true;
                UserInterfaceServices.Instance.OpenUrl(e.Uri);
            }
        }

        private void OnCoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // On failure nothing is set up, and any pending load stays stored.
            if (!e.IsSuccess)
            {
                return;
            }

            CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            CoreWebView2.Settings.IsStatusBarEnabled = false;

            // Without this filter, WebResourceRequested is not raised for the custom scheme.
            CoreWebView2.AddWebResourceRequestedFilter("pelrozo:*", CoreWebView2WebResourceContext.All);
            CoreWebView2.WebResourceRequested += OnWebResourceRequested;

            if (pendingHtml != null)
            {
                // Replayed without saving or restoring the scroll position.
                LoadString(pendingHtml, false, false);
            }
            else if (pendingUrl != null)
            {
                LoadUrl(pendingUrl);
            }
        }

        private async void OnWebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            if (!e.Request.Uri.StartsWith("pelrozo:") || CustomSchemeRequest == null)
            {
                return;
            }

            // Eight is the length of "pelrozo:".
            string customSchemePath = e.Request.Uri.Substring(8);

            // The deferral keeps the request open across the await; WebView2 reads e.Response only
            // after Complete.
            CoreWebView2Deferral deferral = e.GetDeferral();

            // CustomSchemeRequest runs on a thread-pool thread, and the rest of this handler
            // resumes on the UI thread that raised the event.
            CustomSchemeResourceProvider resourceProvider = await System.Threading.Tasks.Task.Run<CustomSchemeResourceProvider>(() => CustomSchemeRequest(customSchemePath));
            // With no provider, or once the core is gone, no response is set and the request gets
            // the default handling.
            if (resourceProvider != null && CoreWebView2 != null)
            {
                e.Response = CoreWebView2.Environment.CreateWebResourceResponse(resourceProvider.GetStream(), 200, "OK", $"Content-Type: {resourceProvider.ContentType}");
            }

            deferral.Complete();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            if (CoreWebView2 == null)
            {
                // Initialization starts once a window handle exists, using the shared environment
                // held by Program.
                EnsureCoreWebView2Async(Program.WebView2Environment);
            }
        }

        private static async System.Threading.Tasks.Task<float> GetScrollPosition(WebView2 webView)
        {
            try
            {
                // ExecuteScriptAsync returns the result as JSON text, so a plain number parses
                // directly.
                if (float.TryParse(await webView.ExecuteScriptAsync("document.documentElement.scrollTop"), NumberStyles.Float, CultureInfo.InvariantCulture, out float result))
                {
                    return result;
                }
            }
            catch
            {
            }
            // Any failure or unparsable result counts as the top of the page.
            return 0;
        }

        public void LoadUrl(string url)
        {
            if (CoreWebView2 == null)
            {
                // Kept until OnCoreWebView2InitializationCompleted calls back into this method.
                pendingUrl = url;
                return;
            }

            pendingUrl = null;
            Source = new Uri(url);
        }

        public async void LoadString(string html, bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
        {
            if (CoreWebView2 == null)
            {
                pendingHtml = html;
                return;
            }

            pendingHtml = null;

            float scrollTop = 0.0f;
            if (shouldSaveScrollPosition)
            {
                scrollTop = await GetScrollPosition(this);
            }

            // Restoring uses the value just saved, so a restore without a save does nothing.
            // Example: a saved scrollTop of 240.5 injects a script that sets 240.5 when the page
            // loads.
            if (shouldRestoreScrollPosition && scrollTop != 0.0f)
            {
                // One decimal place in the invariant culture, so the script always gets "." as the
                // decimal separator.
                string javascript = "<script type='text/javascript'>\r\nfunction restoreScrollPosition()\r\n{\r\n    document.documentElement.scrollTop = " + scrollTop.ToString("f1", CultureInfo.InvariantCulture) + ";\r\n}\r\nwindow.addEventListener('load', restoreScrollPosition);\r\n</script>";
                // If the HTML has no "</body>", the script is not added.
                html = html.Replace("</body>", javascript + "</body>");
            }

            NavigateToString(html);
        }
    }
}
