using System;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.PelroZo.Drawing;
using System.Globalization;
using Microsoft.Web.WebView2.Core;

namespace Garvelix.PelroZo.UI.Primitives
{
	/// <summary>
	/// Represents a control that contains a WebView to be used for simple HTML pages (not for map display).
	/// This is the desktop form; the Android program uses Garvelix.PelroZo.UI.SimpleWebViewController
	/// (SimpleWebViewController.Mobile.cs).
	/// </summary>
	internal class SimpleWebViewController : AppearanceAwareControl, IDesiredPCWindowSize
	{
		private ToolStrip toolBar;
		private WebViewWithScrollPreservation webView;
		private int htmlHeight;

		/// <summary>
		/// Instantiates a SimpleWebViewController.
		/// </summary>
		public SimpleWebViewController()
		{
			this.webView = new WebViewWithScrollPreservation();
			this.webView.HtmlCommandHandler = this.OnWebViewCommand;
			this.webView.NavigationCompleted += this.OnNavigationCompleted;
			this.Controls.Add(this.webView);
			this.webView.BringToFront();
			this.toolBar = new ToolStrip() { GripStyle = ToolStripGripStyle.Hidden };
			this.Controls.Add(this.toolBar);
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			// A toolbar with no items is hidden so that it takes no space.
			if (this.toolBar.Items.Count == 0)
				this.toolBar.Visible = false;
		}

        /// <summary>
        /// The height is measured only once; later navigations keep the first measured value.
        /// </summary>
        private async void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
			if (this.htmlHeight != 0)
				return;

			// Failures are swallowed here so that none escape this async void handler, and a
			// failed measurement leaves the height at 0.
			try
			{
				float fHeightInCSSPixels;
				// The script result is JSON text and is parsed with the invariant culture. A
				// result that is not a number also leaves the height at 0.
				if (float.TryParse(
                    await this.WebView.ExecuteScriptAsync("document.getElementById('bodyContent').getBoundingClientRect().height"),
                    NumberStyles.Float,
					CultureInfo.InvariantCulture,
					out fHeightInCSSPixels))
				{
					// convert to device independent pixels by applying the scale factor
					this.htmlHeight = (int)Math.Ceiling(fHeightInCSSPixels * ScaledRendering.Scale)
						// add 16pt for the border
						+ (int)(16f * ScaledRendering.Scale);

					// Example: 300 CSS px at a scale of 1.5 gives 450 + 24 = 474, plus the toolbar
					// height when the toolbar is visible.
					if (this.ToolBar.Visible)
						this.htmlHeight += this.ToolBar.Height;
					// The floating host then asks GetDesiredFloatingSize again, which now sees the
					// new height.
					var fwh = this.FindForm() as FloatingWindowHost;
					if (fwh != null)
						fwh.NotifyChildDesiredSizeChanged();
				}
			}
			catch
			{
			}
		}

        /// <summary>
        /// Gets the height in PCSU pixels of the document that was last loaded, or 0 if either no document has been
        /// loaded or it's currently loading.
        /// </summary>
        public int LastHtmlRequiredHeight
		{
			get { return this.htmlHeight; }
		}

		/// <summary>
		/// Only YesButtonClicked gets a size: 80 mm wide, and either the measured height or 50 mm
		/// until a height is known. Every other method returns Size.Empty.
		/// </summary>
		public virtual Size GetDesiredFloatingSize(WindowShowMethod showMethod)
		{
			switch (showMethod)
			{
				case WindowShowMethod.YesButtonClicked:
					var width = (int)ScaledRendering.MM(80);
					var height = (this.LastHtmlRequiredHeight != 0)
						? this.LastHtmlRequiredHeight : (int)ScaledRendering.MM(50);
					return new Size(width, height);
			}
			return Size.Empty;
		}

		/// <summary>
		/// Gets the actual webview control.
		/// </summary>
		public WebViewWithScrollPreservation WebView
		{
			get { return this.webView; }
		}

		public HandleCustomSchemeRequest CustomSchemeRequest
		{
			get { return this.WebView.CustomSchemeRequest; }
			set { this.WebView.CustomSchemeRequest = value; }
		}

		protected virtual void OnWebViewCommand(string command, string parameters, PointF point)
		{
		}

		/// <summary>
		/// Gets or sets the title of this control.
		/// </summary>
		public string Title
		{
			get { return this.Text; }
			set { this.Text = value; } 
		}

		/// <summary>
		/// Gets the view's toolbar.
		/// </summary>
		public ToolStrip ToolBar
		{
			get { return this.toolBar; }
		}

		public void LoadHtmlString(string html, bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
		{
			this.webView.LoadString(html, shouldSaveScrollPosition, shouldRestoreScrollPosition);
		}

        public void LoadUrl(string url)
        {
            this.WebView.LoadUrl(url);
        }
    }
}
