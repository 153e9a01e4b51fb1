/*
 * Requests a GAR job from the server for the journey and takeoff time, shows the returned page in
 * a WebView, and closes itself once the page navigates to a close address. OnAppearing runs the
 * whole sequence: status text, query, error-header check, then content swap. DetectionClient
 * passes page navigation back to CloseWindow on this screen.
 */
using System;
using System.Drawing;
using System.Text;
using Android.Content.PM;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
  /// <summary>
  /// Implements a form submission screen for Android.
  /// </summary>
  class GarScreen : ProgressViewController
  {
    private DataManager dataManager;
    private Journey journey;
    private InternetConnectivity connectivity;
    private Options options;
    private DateTime takeoffTime;
    private WebView webView;

    /// <summary>
    /// Creates a new form submission screen.
    /// </summary>
    public GarScreen(DataManager dataManager, Journey journey, InternetConnectivity connectivity, Options options, DateTime takeoffTime)
    {
      this.dataManager = dataManager;
      this.journey = journey;
      this.connectivity = connectivity;
      this.options = options;
      this.takeoffTime = takeoffTime;
      this.Title = "Submit GAR";
    }

    public async override void OnAppearing()
    {
      base.OnAppearing();

      this.Status = "Preparing GAR...";

      // There is no guard here, so each appearance submits a new job.
      ServerQuery sq = Gar.CreateGarJob(this.dataManager, this.journey, this.options, this.takeoffTime);

      ServerQueryFinishedEventArgs eventArgs;
      try
      {
        eventArgs = await sq.ExecuteAsync(this.connectivity, true);
      }
      catch (Exception ex)
      {
        this.ShowFinishedWithError(ex.Message);
        return;
      }

      // A server-side failure arrives as a response header rather than an exception, and the
      // header's value becomes the error text.
      if (eventArgs.Headers["X-PelroZo-Error"] != null)
      {
        this.ShowFinishedWithError(eventArgs.Headers["X-PelroZo-Error"]);
      }
      else
      {
        this.ShowFinishedWithSuccess(string.Empty);

        // The whole response body is read as UTF-8 text holding the address to load.
        string url = Encoding.UTF8.GetString(eventArgs.DownloadedBytes, 0, eventArgs.DownloadedBytes.Length);
        try
        {
          this.webView = new WebView(this.Context);
          this.webView.Settings.BuiltInZoomControls = true;
          this.webView.Settings.JavaScriptEnabled = true;
          this.webView.SetWebViewClient(new DetectionClient(this));
          this.webView.SetWebChromeClient(new WebChromeClient());
          this.webView.LoadUrl(url);
          this.Content = this.webView;
        }
        catch
        {
          string error = "WebView is not available on this device.";
          TextView tv = new TextView(this.Context);
          tv.Text = error;
          tv.Gravity = GravityFlags.Center;
          tv.TextAlignment = TextAlignment.Center;
          tv.SetTextColor(Android.Graphics.Color.Black);
          this.Content = tv;
        }
      }
    }

    protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
    {
      base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

        // Takes the full size offered by both measure specs, replacing the size set by the base
        // call.
        int w = Android.Views.View.MeasureSpec.GetSize(widthMeasureSpec);
        int h = Android.Views.View.MeasureSpec.GetSize(heightMeasureSpec);
        SetMeasuredDimension(w, h);
    }
    
    private static bool IsCloseUrl(string url)
    {
      // Case-insensitive substring match anywhere in the address; for example,
      // ".../CLOSE.ASPX?id=1" matches.
      return url.IndexOf("close.aspx", StringComparison.InvariantCultureIgnoreCase) != -1
        || url.IndexOf("close.olg", StringComparison.InvariantCultureIgnoreCase) != -1;
    }

    private class DetectionClient : WebViewClient
    {
      private GarScreen parent;

      public DetectionClient(GarScreen parent)
      {
        this.parent = parent;
      }

      public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
      {
        base.OnPageStarted(view, url, favicon);

        // Checked when a page starts loading, so the screen closes as soon as navigation to a
        // close page begins.
        if (IsCloseUrl(url))
        {
          this.parent.CloseWindow();
        }
      }
    }
  }
}
