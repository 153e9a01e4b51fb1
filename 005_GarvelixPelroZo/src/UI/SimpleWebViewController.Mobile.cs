using System;
using System.Drawing;
using System.Web;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A screen that shows a simple HTML page (not a map) under its toolbar; the Android form of the
	/// desktop Primitives.SimpleWebViewController. "ios:command(parameters)" links in the page go to
	/// OnWebViewCommand with the point of the view that was last touched.
	/// </summary>
	internal class SimpleWebViewController : DisplayViewGroup, System.Windows.Forms.IWin32Window
	{
		private WebViewWithTouch webView;
		private NavigationController navigationController;

		public SimpleWebViewController()
		{
			this.webView = new WebViewWithTouch(this.Context, this.OnCommand);
			this.webView.Settings.JavaScriptEnabled = true;
			this.webView.SetWebChromeClient(new ChromeClient());
			this.Content = this.webView;
		}

		/// <summary>
		/// A screen titled title that shows the page at url.
		/// </summary>
		public SimpleWebViewController(string title, string url) : this()
		{
			this.Title = title;
			this.LoadUrl(url);
		}

		/// <summary>
		/// Gets the actual webview control.
		/// </summary>
		public WebViewWithScrollPreservation WebView
		{
			get { return this.webView; }
		}

		/// <summary>
		/// Strips the parameters from the command: "zoom(a%20b)" gives command "zoom" and
		/// parameters "a b". Without both a '(' and a closing ')' the whole text is the command.
		/// Every "ios:" command counts as handled.
		/// </summary>
		private bool OnCommand(string command)
		{
			string parameters = string.Empty;

			if (command.EndsWith(")") && command.IndexOf('(') != -1)
			{
				parameters = command.Substring(command.IndexOf('(') + 1);
				parameters = parameters.Substring(0, parameters.Length - 1);
				parameters = HttpUtility.UrlDecode(parameters);

				command = command.Substring(0, command.IndexOf('('));
			}

			OnWebViewCommand(command, parameters, this.webView.LastTouchPoint);
			return true;
		}

		protected virtual void OnWebViewCommand(string command, string parameters, PointF point)
		{
		}

		/// <summary>
		/// Only YesButtonClicked gets a size, 80 mm by 50 mm, as the desktop screen before it has
		/// measured its page. Every other method returns Size.Empty.
		/// </summary>
		public virtual Size GetDesiredFloatingSize(WindowShowMethod showMethod)
		{
			switch (showMethod)
			{
				case WindowShowMethod.YesButtonClicked:
					return new Size((int)ScaledRendering.MM(80), (int)ScaledRendering.MM(50));
			}
			return Size.Empty;
		}

		/// <summary>
		/// The nearest navigation controller above this screen. A screen covered by another is taken
		/// out of the controller, so the last one seen is remembered.
		/// </summary>
		private NavigationController FindNavigationController()
		{
			for (var parent = this.Parent; parent != null; parent = parent.Parent)
			{
				if (parent is NavigationController controller)
					return this.navigationController = controller;
			}
			return this.navigationController;
		}

		/// <summary>
		/// The screen on top of the navigation controller, or null when this screen is in none.
		/// </summary>
		protected Android.Views.View DisplayingViewInNavigationController
		{
			get
			{
				var navController = this.FindNavigationController();
				if (navController != null)
					return navController.DisplayingView;
				return null;
			}
		}

		public void PushScreen(Android.Views.View screen)
		{
			this.PushScreen(screen, true);
		}

		/// <summary>
		/// Nothing happens when this screen is in no navigation controller.
		/// </summary>
		public void PushScreen(Android.Views.View screen, bool animated)
		{
			var navController = this.FindNavigationController();
			if (navController != null)
				navController.Push(screen, animated);
		}

		public void PopToScreen(Android.Views.View screen, bool animated)
		{
			var navController = this.FindNavigationController();
			if (navController != null)
				navController.PopTo(screen, animated);
		}

		public void LoadHtmlString(string html, bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
		{
			this.webView.LoadHtmlString(html, shouldSaveScrollPosition, shouldRestoreScrollPosition);
		}

		public void LoadUrl(string url)
		{
			this.webView.LoadUrl(url);
		}

		/// <summary>
		/// A screen on the navigation stack is in no desktop form.
		/// </summary>
		public System.Windows.Forms.Form FindForm()
		{
			return null;
		}

		/// <summary>
		/// Desktop dialogs opened from the page belong to the window that shows the screen.
		/// </summary>
		IntPtr System.Windows.Forms.IWin32Window.Handle
		{
			get { return ((System.Windows.Forms.Control)this.webView).Handle; }
		}
	}
}
